/*
 * Wraps a Newport USB device handle. The constructor opens the devices and keeps the key of the
 * first one found, and write sends raw bytes to that key.
 */
namespace TEC3700;

using System;
using System.Collections;
using Newport.USBComm;


public class USBComm: System.IDisposable{

    public bool error;
    private USB m_USB;
    private String m_pDeviceKey;
    private int m_nIOStatus;

    public USBComm(){
        // Stays true unless OpenDevices succeeds. An empty device table still clears it, leaving
        // the key null.
        error = true;
        m_USB = new USB();
        IEnumerator enumerator = null;

        Hashtable Devices = null;
        if (m_USB.OpenDevices(0, true))
        {
            Devices = m_USB.GetDeviceTable();

            // Name of first device
            enumerator = Devices.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                m_pDeviceKey = enumerator.Current.ToString();
                if (m_pDeviceKey != null)
                    break;
            }
            enumerator.Reset();

            error = false;
        }
    }

    // data must not be null
    public unsafe int write(byte *data, UInt32 nNumberOfBytesToWrite, UInt32* lpNumberOfBytesWritten){
        int ret = 0;
        // A zero count sends nothing and returns 0.
        if(m_USB != null && nNumberOfBytesToWrite > 0){
            IntPtr pData = (IntPtr)data;

            // The count is cast to Int32, so a value above Int32.MaxValue turns negative.
            ret = m_USB.WriteBinary(m_pDeviceKey, pData, (Int32)nNumberOfBytesToWrite);
        }
        // The written count is optional: ret is stored through the pointer only when one is given.
        if(lpNumberOfBytesWritten != null)
            *lpNumberOfBytesWritten = (UInt32)ret;
        return ret;
    }

    public void Dispose(){
        m_USB.CloseDevices();
        GC.SuppressFinalize(this);
    }
}
