namespace TEC3700;

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class Protocole: USBComm, System.IDisposable
{
    public unsafe Protocole()
    {
        bool flag = false;

        // flag turns true only once the buffer is allocated and the fields are set, so the finally
        // block disposes the base only when that setup throws.
        try
        {
            sbyte *ptr;
            // The 16384-byte unmanaged block is the only storage behind data.
            ptr = (sbyte *)Marshal.AllocHGlobal(16384);
            data = ptr;
            commandReady = false;
            command = 0;
            dataSize = 0;
            state = 0;
            flag = true;        
        }
        finally
        {
            if (!flag)
            {
                base.Dispose();
            }
        }
    }
    
    public bool commandReady;
    public sbyte command;
    public int dataSize;
    public unsafe sbyte *data;
    private sbyte state;

    /// <summary>
    /// Sends one frame: 0x02, the command, the data size (high byte first), the data, then the low
    /// byte of the sum of the command, the two size bytes and the data.
    /// </summary>
    public unsafe int send(byte cmd, byte *buffer, int size)
    {
        byte[] frame = new byte[size + 5];
        frame[0] = 0x02;
        frame[1] = cmd;
        frame[2] = (byte)(size >> 8);
        frame[3] = (byte)size;
        int sum = frame[1] + frame[2] + frame[3];
        for (int i = 0; i < size; i++)
        {
            frame[4 + i] = buffer[i];
            sum += buffer[i];
        }
        frame[4 + size] = (byte)sum;
        fixed (byte *ptr = frame)
        {
            return this.write(ptr, (uint)frame.Length, null);
        }
    }

    public new unsafe void Dispose()
    {
        Marshal.FreeHGlobal((IntPtr)this.data);
        base.Dispose();
        GC.SuppressFinalize(this);
    }
}
