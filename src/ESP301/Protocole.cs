using System;

namespace ESP301 {
	public partial class Protocole {
		private int          sum;
		private int          count;

		// -----------------------------------------------------------------------
		// Frame: 0x02, the command, the data size (high byte first), the data, then
		// the low byte of the sum of the command, the two size bytes and the data.
		public unsafe int send(sbyte cmd, byte *buffer, int size) {
			byte        *frame=stackalloc byte[size+5];
			uint         written=0;
			int          i, total;

			frame[0]     =0x02;
			frame[1]     =(byte)cmd;
			frame[2]     =(byte)(size>>8);
			frame[3]     =(byte)size;
			total        =frame[1]+frame[2]+frame[3];
			for(i=0;i<size;i++) total+=frame[4+i]=buffer[i];
			frame[4+size]=(byte)total;

			return(write(frame, (uint)(size+5), &written));
		}

		// -----------------------------------------------------------------------
		// 'B': the step, then the rate in 4 bytes, high byte first.
		public unsafe int changeBaudRate(int step, int rate) {
			byte        *buffer=stackalloc byte[5];

			buffer[0]    =(byte)step;
			buffer[1]    =(byte)(rate>>24);
			buffer[2]    =(byte)(rate>>16);
			buffer[3]    =(byte)(rate>>8);
			buffer[4]    =(byte)rate;

			return(send((sbyte)'B', buffer, 5));
		}

		// -----------------------------------------------------------------------
		// Runs what has come through the frame state machine until a whole frame
		// with a good checksum is in (commandReady) or nothing more has come. A
		// frame with a bad checksum is dropped.
		public unsafe void receive() {
			byte         c;
			uint         n=0;

			while(commandReady==false && read(&c, 1, &n)!=0 && n==1) {
				switch(state) {
					case 0: if(c==0x02) state=1; break;
					case 1: command=(sbyte)c; sum=c; state=2; break;
					case 2: dataSize=c<<8; sum+=c; state=3; break;
					case 3: dataSize|=c; sum+=c; count=0; state=(sbyte)(dataSize==0 ? 5 : 4); break;
					case 4: data[count++]=(sbyte)c; sum+=c; if(count==dataSize) state=5; break;
					case 5: commandReady=(byte)sum==c; state=0; break;
				}
			}
		}

		// -----------------------------------------------------------------------
		protected new unsafe void Finalize() {
			NativeMethods.delete(data);
			base.Finalize();
		}
	} // FIN CLASSE PROTOCOLE
}
