// Stand-in for the device maker's USB driver and the device behind it, neither of which can be
// had here. A device is attached when USBCOMM_DEVICE names a file that plays it; what is written
// to the device is appended to that file.
namespace Newport.USBComm;

using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

public class USB
{
    private Hashtable devices = new Hashtable();

    public bool OpenDevices(int productId, bool useUSBAddress)
    {
        string file = Environment.GetEnvironmentVariable("USBCOMM_DEVICE");
        this.devices.Clear();
        if (!string.IsNullOrEmpty(file))
        {
            this.devices[file] = file;
        }
        return this.devices.Count > 0;
    }

    public void CloseDevices()
    {
        this.devices.Clear();
    }

    public Hashtable GetDeviceTable()
    {
        return this.devices;
    }

    public int WriteBinary(string deviceKey, IntPtr buffer, int length)
    {
        byte[] bytes = new byte[length];
        Marshal.Copy(buffer, bytes, 0, length);
        using (FileStream stream = new FileStream((string)this.devices[deviceKey], FileMode.Append))
        {
            stream.Write(bytes, 0, length);
        }
        return length;
    }
}
