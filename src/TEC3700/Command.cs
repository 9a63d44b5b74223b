namespace TEC3700;

using System;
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
    /// Opens a connection only to see whether a device answers, then closes it; returns false when
    /// no device was opened.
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
    
    /// <summary>
    /// A call made while threadActive is true starts no thread. The thread is a background thread,
    /// so it does not keep the process alive when the window closes.
    /// </summary>
    public void eraseAll()
    {
        if (!this.threadActive)
        {
            ThreadStart threadStart = new ThreadStart(ThreadEraseAll);
            this.trd = new Thread(threadStart);
            this.trd.IsBackground = true;
            this.trd.Start();
        }
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
