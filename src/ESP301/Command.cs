/*
 * Uploads a firmware file to the controller over a serial link. After the baud rate is changed and
 * the port opened, an 'E' erase is sent, then 'W' blocks of the file, and each must be answered by
 * an 'A' before the next is sent. The progress bar and status text are set through
 * mainForm.Invoke, and threadActive is true while the upload runs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ESP301 {
	public partial class Command {
		// ---------------------------------------------------------------------
		// Waits up to ms milliseconds for the controller's acknowledgement 'A'.
		bool waitAck(int ms) {
			// Subtracting TickCount values stays correct across its wraparound, because the
			// difference stays small.
			int          start=Environment.TickCount;

			do {
				// Cleared before each pass so that a frame from an earlier pass is not seen again;
				// a frame other than 'A' just means another pass until ms runs out.
				protocole.commandReady=false;
				protocole.receive();
				if(protocole.commandReady && protocole.command=='A') return(true);
			} while(Environment.TickCount-start<ms);

			return(false);
		}

		// ---------------------------------------------------------------------
		// Erases the controller, then writes the file in 256-byte blocks, each
		// prefixed by its 4-byte address (high byte first) and acknowledged.
		unsafe void ThreadEraseAll() {
			// 4 address bytes plus one full 256-byte block.
			byte        *block=stackalloc byte[260];
			byte[]       file;
			int          address, size, blocks;
			bool         ok;
			string       status;

			threadActive=true;

			if(changeBaudRate()==false || openCom()==false) {
				status=new string(comPort)+" could not be opened.";
			} else {
				file   =File.ReadAllBytes(fileName);
				// Rounds up: 1000 bytes give (1000+255)/256 = 4 blocks, the last holding 232
				// bytes.
				blocks =(file.Length+255)/256;
				mainForm.Invoke(new Action(() => { progressBar.Value=0; progressBar.Maximum=blocks; }));

				protocole.send((sbyte)'E', null, 0);
				// The erase gets 10 s to answer; each block below gets 1 s.
				ok=waitAck(10000);

				// The loop ends at the first block that gets no answer, and ok stays false.
				for(address=0;ok && address<file.Length;address+=256) {
					size    =Math.Min(256, file.Length-address);
					// Address 512 goes out as 00 00 02 00.
					block[0]=(byte)(address>>24);
					block[1]=(byte)(address>>16);
					block[2]=(byte)(address>>8);
					block[3]=(byte)address;
					Marshal.Copy(file, address, (IntPtr)(block+4), size);

					protocole.send((sbyte)'W', block, size+4);
					ok=waitAck(1000);
					if(ok) mainForm.Invoke(new Action(progressBar.PerformStep));
				}

				closeCom();
				status=ok ? "Update done." : "The controller did not answer.";
			}

			mainForm.Invoke(new Action(() => L_Info.Text=status));
			threadActive=false;
		}

		// ---------------------------------------------------------------------
		protected unsafe void Finalize() {
			NativeMethods.delete(comPort);
		}
	} // FIN CLASSE COMMAND
}
