/*
 * Hosts the update window. Its button first checks for a device, then asks for a file and hands it
 * to a Command. The Command runs the update in the background and writes progress and status back
 * into this form's progress bar and text box.
 */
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
        // While the update thread is running, nothing is disposed, the base form included.
        if (!command.threadActive)
        {
            command.Dispose();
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
        this.SuspendLayout();
        PB_Firm.Dock = System.Windows.Forms.DockStyle.Bottom;
        PB_Firm.Location = new Point(0, 214);
        PB_Firm.Name = "PB_Firm";
        PB_Firm.Size = new Size(466, 22);
        PB_Firm.Step = 1;
        PB_Firm.TabIndex = 0;
        B_Download.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        B_Download.Location = new Point(148, 78);
        B_Download.Name = "B_Download";
        B_Download.Size = new Size(166, 29);
        B_Download.TabIndex = 1;
        B_Download.Text = "Update";
        B_Download.Click += new EventHandler(this.B_Download_Click);
        label1.AutoSize = true;
        label1.BackColor = Color.Transparent;
        label1.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, (byte) 0);
        label1.Location = new Point(27, 25);
        label1.Name = "label1";
        label1.Size = new Size(409, 19);
        label1.TabIndex = 8;
        label1.Text = "TLB-6700 Tunable Laser Controller Firmware Update";
        updateText.BackColor = SystemColors.ButtonFace;
        updateText.BorderStyle = BorderStyle.None;
        updateText.Font = new Font("Arial", 12f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        updateText.Location = new Point(29, 142);
        updateText.Name = "updateText";
        updateText.ReadOnly = true;
        updateText.Size = new Size(405, 28);
        updateText.TabIndex = 12;
        updateText.Text = "";
        this.AutoScaleBaseSize = new Size(5, 13);
        // Control's ClientSize, not the one Form hides it with, which sizes the window differently.
        ((System.Windows.Forms.Control) this).ClientSize = new Size(466, 236);
        this.Controls.Add(updateText);
        this.Controls.Add(label1);
        this.Controls.Add(PB_Firm);
        this.Controls.Add(B_Download);
        this.Cursor = Cursors.Default;
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.Name = "MainForm";
        this.Text = "TLB-6700 - Firmware Update";
        this.Load += new EventHandler(this.MainForm_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void MainForm_Load(object sender, System.EventArgs e)
    {
        this.B_Download.Select();
    }

    private void B_Download_Click(object sender, System.EventArgs e)
    {
        // The device is checked before the file dialog opens, so no file is asked for when none is
        // connected.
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
