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

    public new void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
