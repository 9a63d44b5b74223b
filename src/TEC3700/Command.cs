/*
 * Runs a firmware update on a USB device on a background thread and reports to controls owned by
 * the form. TestUSBComm only checks that a device opens. eraseAll starts a worker that reopens the
 * connection, erases the device, sends the file in blocks tagged with their address, then closes.
 * Each open replaces the shared protocole field, and fileName must be set before eraseAll.
 */
namespace TEC3700;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

public partial class Command: System.IDisposable {
    public string fileName;
    public bool threadActive;
    public bool connected;
    public bool connectionDone;
    private Protocole protocole;
    private ProgressBar progressBar;
    private RichTextBox L_Info;
    private Form mainForm;
    private Thread trd;
    
    public Command(Form mainForm, ProgressBar pb, RichTextBox linf){
        this.progressBar = pb;
        this.L_Info = linf;
        this.mainForm = mainForm;
        this.threadActive = false;
        this.connected = false;
        this.connectionDone = true;
    }
    
    /// <summary>
    /// Returns false when no device opens. A failed Protocole is disposed at once, so closeCom runs
    /// only after a successful open.
    /// </summary>
    public bool TestUSBComm(){
        bool result = true;
        this.protocole = new Protocole();
        if (this.protocole.error){
            
            ((IDisposable)this.protocole).Dispose();
            result = false;

        }
        if (result)
        {
            result = closeCom();
        }
        return result;
    }
    
    private bool openCom()
    {
        bool result = true;
        this.protocole = new Protocole();
        if (protocole.error)
        {
            ((IDisposable) protocole).Dispose();
            result = false;
        }
        return result;
    }
    
    private bool closeCom()
    {
        bool result = true;
        if (protocole != null)
        {
            ((IDisposable) protocole).Dispose();
        }
        return result;
    }
    
    public void eraseAll()
    {
        // A call made while the worker is running is ignored.
        if (!this.threadActive)
        {
            ThreadStart threadStart = new ThreadStart(ThreadEraseAll);
            this.trd = new Thread(threadStart);
            this.trd.IsBackground = true;
            this.trd.Start();
        }
    }

    /// <summary>
    /// Erases the device, then writes the file to it in 256-byte blocks at rising addresses, each
    /// block prefixed by its 4-byte address (high byte first).
    /// </summary>
    private unsafe void ThreadEraseAll()
    {
        this.threadActive = true;
        string status = "No device found.";
        if (this.openCom())
        {
            byte[] file = File.ReadAllBytes(this.fileName);
            // This rounds up: a 600-byte file gives 3 blocks of 256, 256 and 88 bytes. The count
            // is the progress bar maximum, so one PerformStep per block fills the bar.
            int blocks = (file.Length + 255) / 256;
            // Holds the 4 address bytes plus up to 256 data bytes.
            byte *block = stackalloc byte[260];
            this.mainForm.Invoke(new Action(() =>
            {
                this.progressBar.Value = 0;
                this.progressBar.Maximum = blocks;
            }));
            this.protocole.send((byte)'E', null, 0);
            for (int address = 0; address < file.Length; address += 256)
            {
                int size = Math.Min(256, file.Length - address);
                // Address 0x1200 gives the bytes 00 00 12 00.
                block[0] = (byte)(address >> 24);
                block[1] = (byte)(address >> 16);
                block[2] = (byte)(address >> 8);
                block[3] = (byte)address;
                Marshal.Copy(file, address, (IntPtr)(block + 4), size);
                this.protocole.send((byte)'W', block, size + 4);
                this.mainForm.Invoke(new Action(this.progressBar.PerformStep));
            }
            this.closeCom();
            status = "Update done.";
        }
        // The status stays "No device found." when openCom failed.
        this.mainForm.Invoke(new Action(() => this.L_Info.Text = status));
        this.threadActive = false;
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
