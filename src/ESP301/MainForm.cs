/*
 * Builds the main window: the port name sits in 64 bytes of unmanaged memory, which go with the
 * baud rate to Command, and picking a file starts the update.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace ESP301 {
	public partial class MainForm {
		// ---------------------------------------------------------------------
		public unsafe MainForm() {
			numCom   =(sbyte*)NativeMethods.malloc(64);
			// strcpy_s copies COM1 and writes the zero after it.
			fixed(byte *com=Encoding.ASCII.GetBytes("COM1\0")) NativeMethods.strcpy_s(numCom, 64, (sbyte*)com);
			baudRate =19200;

			InitializeComponent();

			// Created after InitializeComponent, which makes the PB_Firm and updateText controls
			// it receives.
			command  =new Command(numCom, baudRate, this, PB_Firm, updateText);
		}

		// ---------------------------------------------------------------------
		private void B_Download_Click(object sender, EventArgs e) {
			OpenFileDialog dialog=new OpenFileDialog();

			if(dialog.ShowDialog()==DialogResult.OK) {
				command.fileName=dialog.FileName;
				command.eraseAll();
			}
		}
	} // FIN FORM PRINCIPAL
}
