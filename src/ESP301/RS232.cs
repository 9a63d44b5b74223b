using System;

namespace ESP301 {
	public partial class RS232 {
		// ---------------------------------------------------------------------
		public unsafe RS232(sbyte *ComPort, int BaudRate) {
			dcb            =(_DCB *)NativeMethods.@new(sizeof(_DCB));
			lpCommTimeouts =(_COMMTIMEOUTS *)NativeMethods.@new(sizeof(_COMMTIMEOUTS));
			pcCommPort     =ComPort;
			dcb->DCBlength =(uint)sizeof(_DCB);

			// GENERIC_READ|GENERIC_WRITE, not shared, OPEN_EXISTING.
			hCom           =NativeMethods.CreateFileA(pcCommPort, 0xC0000000, 0, null, 3, 0, null);
			error          =hCom==(void *)-1 || NativeMethods.GetCommState(hCom, dcb)==0;

			if(error==false) {
				dcb->BaudRate =(uint)BaudRate;
				dcb->ByteSize =8;
				dcb->Parity   =0;	// NOPARITY
				dcb->StopBits =0;	// ONESTOPBIT
				error         =NativeMethods.SetCommState(hCom, dcb)==0;
			}
		}

		// ---------------------------------------------------------------------
		protected unsafe void Finalize() {
			if(hCom!=(void *)-1) NativeMethods.CloseHandle(hCom);
			NativeMethods.delete(dcb);
			NativeMethods.delete(lpCommTimeouts);
		}

		// ---------------------------------------------------------------------
		// PURGE_TXABORT|PURGE_RXABORT|PURGE_TXCLEAR|PURGE_RXCLEAR: drops what waits
		// in both directions. Protocole's constructor then sets its receive state
		// back to its start.
		public unsafe void purge() {
			NativeMethods.PurgeComm(hCom, 0x0F);
		}
	} // FIN CLASSE RS232
}
