namespace TEC3700;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;
using Newport.USBComm;



public partial class MainForm: System.Windows.Forms.Form
{
    public Button B_Download;

    private IContainer components;
    
    private ProgressBar PB_Firm;

    private Label label1;

    private NotifyIcon notifyIcon1;

    private RichTextBox updateText;

    private Command command;

    private unsafe sbyte *numCom;

    private int baudRate;

    public MainForm()
    {
        this.InitializeComponent();
        this.command = new Command(this, this.PB_Firm, this.updateText);
    }
    
    protected override void Dispose(bool disposing)
    {
        // While the erase thread runs, disposal is skipped completely, including base.Dispose, so
        // the form's resources are left alive for that thread.
        if (!command.threadActive)
        {
            ((System.IDisposable) command).Dispose();
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
    
    private void InitializeComponent()
    {
        components = new Container();
        PB_Firm = new ProgressBar();
        B_Download = new Button();        
        notifyIcon1 = new NotifyIcon(components);
        label1 = new Label();
        updateText = new RichTextBox();
        ((System.Windows.Forms.Control) this).SuspendLayout();
        PB_Firm.Dock = System.Windows.Forms.DockStyle.Bottom;
        ((System.Windows.Forms.Control) PB_Firm).Location = new Point(0, 214);
        ((System.Windows.Forms.Control) PB_Firm).Name = "PB_Firm";
        ((System.Windows.Forms.Control) PB_Firm).Size = new Size(466, 22);
        PB_Firm.Step = 1;
        ((System.Windows.Forms.Control) PB_Firm).TabIndex = 0;
        ((System.Windows.Forms.Control) B_Download).Font = new Font("Arial", (float) 8.25, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        ((System.Windows.Forms.Control) B_Download).Location = new Point(148, 78);
        ((System.Windows.Forms.Control) B_Download).Name = "B_Download";
        ((System.Windows.Forms.Control) B_Download).Size = new Size(166, 29);
        ((System.Windows.Forms.Control) B_Download).TabIndex = 1;
        B_Download.Text = "Update";
        B_Download.Click += new EventHandler(this.B_Download_Click);
        ((System.Windows.Forms.Control) label1).AutoSize = true;
        ((System.Windows.Forms.Control) label1).BackColor = Color.Transparent;
        ((System.Windows.Forms.Control) label1).Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, (byte) 0);
        ((System.Windows.Forms.Control) label1).Location = new Point(27, 25);
        ((System.Windows.Forms.Control) label1).Name = "label1";
        ((System.Windows.Forms.Control) label1).Size = new Size(409, 19);
        ((System.Windows.Forms.Control) label1).TabIndex = 8;
        ((System.Windows.Forms.Control) label1).Text = "TLB-6700 Tunable Laser Controller Firmware Update";
        ((System.Windows.Forms.Control) updateText).BackColor = SystemColors.ButtonFace;
        updateText.BorderStyle = BorderStyle.None;
        ((System.Windows.Forms.Control) updateText).Font = new Font("Arial", 12f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        ((System.Windows.Forms.Control) updateText).Location = new Point(29, 142);
        ((System.Windows.Forms.Control) updateText).Name = "updateText";
        updateText.ReadOnly = true;
        ((System.Windows.Forms.Control) updateText).Size = new Size(405, 28);
        ((System.Windows.Forms.Control) updateText).TabIndex = 12;
        updateText.Text = "";
        ((System.Windows.Forms.Form) this).AutoScaleBaseSize = new Size(5, 13);
        ((System.Windows.Forms.Control) this).ClientSize = new Size(466, 236);
        ((System.Windows.Forms.Control) this).Controls.Add((Control) updateText);
        ((System.Windows.Forms.Control) this).Controls.Add((Control) label1);
        ((System.Windows.Forms.Control) this).Controls.Add((Control) PB_Firm);
        ((System.Windows.Forms.Control) this).Controls.Add((Control) B_Download);
        ((System.Windows.Forms.Control) this).Cursor = Cursors.Default;
        ((System.Windows.Forms.Form) this).FormBorderStyle = FormBorderStyle.FixedSingle;
        ((System.Windows.Forms.Form) this).MaximizeBox = false;
        ((System.Windows.Forms.Control) this).Name = "MainForm";
        ((System.Windows.Forms.Form) this).Text = "TLB-6700 - Firmware Update";
        ((System.Windows.Forms.Form) this).Load += new EventHandler(this.MainForm_Load);
        ((System.Windows.Forms.Control) this).ResumeLayout(false);
        ((System.Windows.Forms.Control) this).PerformLayout();
    }

    private void MainForm_Load(object sender, System.EventArgs e)
    {
        this.B_Download.Select();
    }

    private void B_Download_Click(object sender, System.EventArgs e)
    {
        if (!this.command.TestUSBComm())
        {
            this.updateText.Text = "No device found.";
            return;
        }
        OpenFileDialog dialog = new OpenFileDialog();
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            this.command.fileName = dialog.FileName;
            this.command.eraseAll();
        }
    }
}
