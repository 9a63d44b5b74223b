/*
 * Declares the Windows serial-port structures and kernel32 calls, used through raw pointers. It
 * also gives C-style allocate, free and bounded string copy, built on Marshal's HGlobal calls, so
 * any block from @new or malloc is released with delete.
 */
using System;
using System.Runtime.InteropServices;

namespace ESP301 {
	// ---------------------------------------------------------------------
	// Windows' DCB and COMMTIMEOUTS, fields in Windows' order and sizes.
	// ---------------------------------------------------------------------
	public struct _DCB {
		/// <summary>
		/// Must hold sizeof(_DCB) before GetCommState is called; RS232's constructor sets it.
		/// </summary>
		public uint          DCBlength;
		public uint          BaudRate;
		/// <summary>
		/// Windows packs its DCB bit fields (fBinary, fParity and the rest) into this one 32-bit
		/// value, because C# has no bit fields.
		/// </summary>
		public uint          Flags;
		public ushort        wReserved;
		public ushort        XonLim;
		public ushort        XoffLim;
		public byte          ByteSize;
		public byte          Parity;
		public byte          StopBits;
		public sbyte         XonChar;
		public sbyte         XoffChar;
		public sbyte         ErrorChar;
		public sbyte         EofChar;
		public sbyte         EvtChar;
		public ushort        wReserved1;
	}

	public struct _COMMTIMEOUTS {
		public uint          ReadIntervalTimeout;
		public uint          ReadTotalTimeoutMultiplier;
		public uint          ReadTotalTimeoutConstant;
		public uint          WriteTotalTimeoutMultiplier;
		public uint          WriteTotalTimeoutConstant;
	}

	// ---------------------------------------------------------------------
	// Windows' serial calls and the C runtime's memory calls.
	// ---------------------------------------------------------------------
	public static unsafe class NativeMethods {
		/// <summary>
		/// Returns INVALID_HANDLE_VALUE, (void*)-1, on failure; the int-returning calls below
		/// return 0 on failure.
		/// </summary>
		[DllImport("kernel32.dll")] public static extern void* CreateFileA(sbyte *lpFileName, uint dwDesiredAccess, uint dwShareMode, void *lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void *hTemplateFile);
		[DllImport("kernel32.dll")] public static extern int   GetCommState(void *hFile, _DCB *lpDCB);
		[DllImport("kernel32.dll")] public static extern int   SetCommState(void *hFile, _DCB *lpDCB);
		[DllImport("kernel32.dll")] public static extern int   SetCommTimeouts(void *hFile, _COMMTIMEOUTS *lpCommTimeouts);
		/// <summary>
		/// lpOverlapped is a plain nint, so passing 0 makes the call synchronous.
		/// </summary>
		[DllImport("kernel32.dll")] public static extern int   ReadFile(void *hFile, void *lpBuffer, uint nNumberOfBytesToRead, uint *lpNumberOfBytesRead, nint lpOverlapped);
		[DllImport("kernel32.dll")] public static extern int   WriteFile(void *hFile, void *lpBuffer, uint nNumberOfBytesToWrite, uint *lpNumberOfBytesWritten, nint lpOverlapped);
		[DllImport("kernel32.dll")] public static extern int   PurgeComm(void *hFile, uint dwFlags);
		[DllImport("kernel32.dll")] public static extern int   CloseHandle(void *hObject);

		// ---------------------------------------------------------------------
		public static void* @new(int size) {
			// Same allocator as malloc, so delete frees the result of either.
			return((void *)Marshal.AllocHGlobal(size));
		}

		// ---------------------------------------------------------------------
		public static void* malloc(int size) {
			return((void *)Marshal.AllocHGlobal(size));
		}

		// ---------------------------------------------------------------------
		public static void delete(void *ptr) {
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		// ---------------------------------------------------------------------
		// Copies src into dest, at most size-1 characters and the terminator.
		public static int strcpy_s(sbyte *dest, int size, sbyte *src) {
			int         i;

			// With size 64 and "COM1", four characters are copied and dest[4] becomes 0; a longer
			// source is cut at 63 characters and dest[63] becomes 0.
			for(i=0;i<size-1 && src[i]!=0;i++) dest[i]=src[i];
			dest[i]=0;
			// Returns 0 every time, even when the source was cut short.
			return(0);
		}
	}
}
