/*
 * Starts the ESP301 updater window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace ESP301 {
	static class Program {
		[STAThread]
		static void Main() {
			Application.Run(new MainForm());
		}
	}
}
