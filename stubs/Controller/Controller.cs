// Stand-in for the ESP301 controller: opens its end of the serial link (a pty pair that socat
// makes) through ESP301's own Protocole, answers 'E' and 'W' with 'A', and keeps the written image
// in the file named on its command line. Usage: mono Controller.exe <port> <image file>
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ESP301;

static class Controller {
	static unsafe void Main(string[] args) {
		MemoryStream image=new MemoryStream();
		byte[]       block;
		Protocole    protocole;

		fixed(byte *port=Encoding.ASCII.GetBytes(args[0]+"\0")) protocole=new Protocole((sbyte*)port, 115200);
		if(protocole.error) throw new IOException(args[0]+" could not be opened.");
		protocole.timeOut(100);
		Console.WriteLine(args[0]+" open.");

		for(;;) {
			protocole.commandReady=false;
			protocole.receive();
			if(protocole.commandReady==false || (protocole.command!='E' && protocole.command!='W')) continue;

			if(protocole.command=='E') image.SetLength(0);
			else {
				block=new byte[protocole.dataSize-4];
				Marshal.Copy((IntPtr)(protocole.data+4), block, 0, block.Length);
				image.Position=(byte)protocole.data[0]<<24 | (byte)protocole.data[1]<<16 | (byte)protocole.data[2]<<8 | (byte)protocole.data[3];
				image.Write(block, 0, block.Length);
			}
			File.WriteAllBytes(args[1], image.ToArray());
			protocole.send((sbyte)'A', null, 0);
		}
	}
}
