/*
 * Windows Forms tool that drives a serial link to an ESP301 through native handles and buffers.
 * RS232 wraps the port handle with reads, writes and read timeouts, and Protocole adds a receive
 * buffer and command state on top of it. Command keeps the chosen port name and baud rate, and
 * opens and closes a Protocole per step. MainForm fills the port and link lists, and its selection
 * handlers push those choices into Command. Native memory comes from NativeMethods and is released
 * in the Dispose methods.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO.Ports;
using System.Threading;


// ---------------------------------------------------------------------
// ---------------------------------------------------------------------
// ---------------------------------------------------------------------
namespace ESP301 {
	public partial class RS232 {
		/// <summary>
		/// Checked by Command right after each Protocole is built; true means the port could not be
		/// opened, and the object is then only disposed.
		/// </summary>
		public bool          error;

		private unsafe _DCB         *dcb;
		private unsafe _COMMTIMEOUTS*lpCommTimeouts;
		private unsafe void*         hCom;
		private unsafe sbyte*       pcCommPort;

		// ---------------------------------------------------------------------
		public unsafe int read(void *data, uint nNumberOfBytesToRead, uint *lpNumberOfBytesRead) {
			int         res=0;
			void       *com=hCom;

			// A handle of -1 is the Win32 invalid handle value; the read is skipped and 0 is
			// returned. Otherwise ReadFile runs synchronously (no overlapped argument), and its
			// nonzero-on-success result is passed through.
			if(com!=(void *)-1) res=NativeMethods.ReadFile(com, data, nNumberOfBytesToRead, lpNumberOfBytesRead, 0);
			return res;
		}

		// ---------------------------------------------------------------------
		public unsafe int write(void *data, uint nNumberOfBytesToWrite, uint *lpNumberOfBytesWritten) {
			int         res=0;
			void       *com=hCom;

			if(com!=(void *)-1) res=NativeMethods.WriteFile(com, data, nNumberOfBytesToWrite, lpNumberOfBytesWritten, 0);
			return res;
		}

		// ---------------------------------------------------------------------
		public unsafe void timeOut(int val) {
			// Only the three read fields are set; the write timeouts keep whatever the structure
			// already held. The constant is in milliseconds, so timeOut(1) from Command bounds a
			// read at about 1 ms, and a zero multiplier keeps that bound from growing with the
			// request size.
			lpCommTimeouts->ReadIntervalTimeout        =0xFFFFFFFF;
			lpCommTimeouts->ReadTotalTimeoutMultiplier =0;
			lpCommTimeouts->ReadTotalTimeoutConstant   =(uint)val;

			NativeMethods.SetCommTimeouts(hCom, lpCommTimeouts);
		}
		
		public void Dispose() {
			// Suppressing the finalizer first means the cleanup in Finalize runs here once, not
			// again from the garbage collector.
			GC.SuppressFinalize(this);
			Finalize();
		}
	} // FIN CLASSE RS232

	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	public partial class Protocole : RS232 {
		public bool          commandReady;
		public sbyte         command;
		public int           dataSize;
		public unsafe sbyte *data;

		/// <summary>
		/// Starts at 0 and is reset together with the other command fields, so a new object begins
		/// with no command pending.
		/// </summary>
		private sbyte        state;

		// -----------------------------------------------------------------------
		public unsafe Protocole(sbyte *ComPort, int BaudRate) : base(ComPort, BaudRate) {
			try {
				// 16384-byte receive buffer. If anything below throws, base.Dispose releases what the base
				// constructor opened and the exception is rethrown.
				data         =(sbyte *)NativeMethods.@new(16384);

				purge();
				commandReady=false;
				command     =0;
				dataSize    =0;
				state       =0;
			} catch {
				base.Dispose();
				throw;
			}
		}
		
		public new void Dispose() {
			GC.SuppressFinalize(this);
			Finalize();
		}
	} // FIN CLASSE PROTOCOLE

	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	// CLASSE COMMAND
	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	// -----------------------------------------------------------------------
	public partial class Command {
		public         string            fileName;
		public         bool              threadActive;
		public         bool              connected;
		public         bool              connectionDone;

		private unsafe sbyte            *comPort;
		private        int               BaudRate;
		private        Protocole         protocole;
		private        ProgressBar       progressBar;
		private        RichTextBox       L_Info;
		private        System.Windows.Forms.Form         mainForm;

		private        System.Threading.Thread  trd;

		// -----------------------------------------------------------------------
		public unsafe Command(sbyte *ComPort, int BaudRate, System.Windows.Forms.Form mainForm, ProgressBar pb, RichTextBox linf) {
			// Command keeps its own 64-byte copy of the port name, so a caller may free its buffer
			// right away; the comBox handler does just that.
			comPort       =(sbyte*)NativeMethods.@new(64);

			NativeMethods.strcpy_s(comPort, 64, ComPort);

			this.BaudRate =BaudRate;
			progressBar   =pb;
			L_Info        =linf;
			this.mainForm =mainForm;

			threadActive    =false;
			connected       =false;
			// Starts true while connected starts false, so before any exchange no connection is up
			// and none is in progress.
			connectionDone  =true;
		}

		// ----------
		public unsafe void changeComPort(sbyte *ComPort) {
			// The name must fit in 64 bytes including its terminator; list entries such as "COM10"
			// need 6.
			NativeMethods.strcpy_s(comPort, 64, ComPort);
		}

		// ----------
		public void setBaudRate(int BaudRate) {
			this.BaudRate=BaudRate;
		}

		// ----------
		public unsafe bool changeBaudRate() {
			bool ret=true;
			
			// First pass: open at the current rate and send step 1 asking for 115200. If this open
			// fails, ret becomes false and step 2 is never sent.
			protocole=new Protocole(comPort, BaudRate);

			if(protocole.error==false) {
				protocole.timeOut(1);
				// The result of the request is not checked; only the two opens decide the return
				// value.
				protocole.changeBaudRate(1, 115200);
				protocole.Dispose();

				ret=true;
			} else {
				protocole.Dispose();
				ret=false;
			}

			// Trace: RS-232 sets 19200, so step 1 goes out at 19200 and the port is reopened at
			// 115200 for step 2. USB sets 921600, so both passes use 921600.
			if(BaudRate==19200) BaudRate=115200;

			protocole=new Protocole(comPort, BaudRate);

			if(protocole.error==false) {
				protocole.timeOut(1);

				if(ret==true) {
					protocole.changeBaudRate(2, 115200);
					ret=true;
				}
				protocole.Dispose();
			} else {
				protocole.Dispose();
				ret=false;
			}

			// After either path the stored rate is 115200, so later openCom calls use the new
			// speed.
			BaudRate=115200;

			return(ret);
		}

		// ----------
		unsafe bool openCom() {
			bool      ret=true;

			// On success the port stays open in the protocole field until closeCom. On failure the
			// field still refers to the disposed object, so callers must check the return before
			// using it.
			protocole=new Protocole(comPort, BaudRate);

			if(protocole.error==false) {
				protocole.timeOut(1);
			} else {
				protocole.Dispose();
				ret=false;
			}

			return(ret);
		}

		// ---------------------------------------------------------------------
		bool closeCom() {
			Protocole protocole=this.protocole;
			
			// The field is not cleared, so a later closeCom without a new openCom disposes the
			// same object again.
			if(protocole!=null) protocole.Dispose();

			return(true);
		}

		// ---------------------------------------------------------------------
		public void eraseAll() {
			// threadActive is read here but not set, so repeat clicks are only blocked once the
			// worker sets it. As a background thread, the worker does not keep the process alive
			// when the form closes.
			if(threadActive==false) {
				trd=new Thread(new ThreadStart(ThreadEraseAll));
				trd.IsBackground=true;
				trd.Start();
			}
		}
		
		// ---------------------------------------------------------------------
		public void Dispose() {
			GC.SuppressFinalize(this);
			Finalize();
		}
		
	} // FIN CLASSE COMMAND

	// ---------------------------------------------------------------------
	// ---------------------------------------------------------------------
	// ---------------------------------------------------------------------
	// ---------------------------------------------------------------------
	// MAINFORM
	// ---------------------------------------------------------------------
	// ---------------------------------------------------------------------
	// ---------------------------------------------------------------------
	// ---------------------------------------------------------------------
	public partial class MainForm : Form{
		private unsafe sbyte    *numCom;
		private        RichTextBox    updateText;
		private        int      baudRate;

		private IContainer           components;

		private ProgressBar          PB_Firm;
		public Button                B_Download;
		private NotifyIcon           notifyIcon1;

		private ComboBox                 wireBox;
		private Label                    label1;
		private Label                    label2;
		private ComboBox                 comBox;

		private Command                  command;

		protected override void Dispose(bool disposing) {
			Command command =this.command;

			// While the worker is running, nothing is released, not even the base form, so the
			// worker can keep using command and the controls.
			if(command.threadActive==false) {
				command.Dispose();

				if(disposing) {
					if(components!=null) {
						components.Dispose();
					}
				}

				base.Dispose(disposing);
			}
		}

		#region Code généré par le Concepteur Windows Form

		// ---------------------------------------------------------------------
		private void InitializeComponent() {
			this.components       =new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.PB_Firm           =new System.Windows.Forms.ProgressBar();
			this.B_Download        =new System.Windows.Forms.Button();
			this.notifyIcon1       =new System.Windows.Forms.NotifyIcon(this.components);
			this.wireBox=new System.Windows.Forms.ComboBox();
			this.label1=new System.Windows.Forms.Label();
			this.label2=new System.Windows.Forms.Label();
			this.comBox=new System.Windows.Forms.ComboBox();
			this.updateText=new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// PB_Firm
			// 
			this.PB_Firm.Dock=System.Windows.Forms.DockStyle.Bottom;
			this.PB_Firm.Location=new System.Drawing.Point(0, 306);
			this.PB_Firm.Name="PB_Firm";
			this.PB_Firm.Size=new System.Drawing.Size(568, 22);
			this.PB_Firm.Step=1;
			this.PB_Firm.TabIndex=0;
			// 
			// B_Download
			// 
			this.B_Download.Location=new System.Drawing.Point(257, 104);
			this.B_Download.Name="B_Download";
			this.B_Download.Size=new System.Drawing.Size(166, 21);
			this.B_Download.TabIndex=1;
			this.B_Download.Text="Update";
			this.B_Download.Click += new System.EventHandler(this.B_Download_Click);
			// 
			// wireBox
			// 
			this.wireBox.FormattingEnabled=true;
			this.wireBox.Location=new System.Drawing.Point(57, 112);
			this.wireBox.Name="wireBox";
			this.wireBox.Size=new System.Drawing.Size(79, 21);
			this.wireBox.TabIndex=7;
			this.wireBox.SelectedIndexChanged += new System.EventHandler(this.wireBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize=true;
			this.label1.BackColor=System.Drawing.Color.Transparent;
			this.label1.Font=new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location=new System.Drawing.Point(403, 18);
			this.label1.Name="label1";
			this.label1.Size=new System.Drawing.Size(138, 20);
			this.label1.TabIndex=8;
			this.label1.Text="ESP301 Update";
			// 
			// label2
			// 
			this.label2.AutoSize=true;
			this.label2.BackColor=System.Drawing.Color.Transparent;
			this.label2.Location=new System.Drawing.Point(42, 90);
			this.label2.Name="label2";
			this.label2.Size=new System.Drawing.Size(115, 13);
			this.label2.TabIndex=10;
			this.label2.Text="Connection information";
			// 
			// comBox
			// 
			this.comBox.FormattingEnabled=true;
			this.comBox.Location=new System.Drawing.Point(57, 139);
			this.comBox.Name="comBox";
			this.comBox.Size=new System.Drawing.Size(79, 21);
			this.comBox.TabIndex=9;
			this.comBox.SelectedIndexChanged += new System.EventHandler(this.comBox_SelectedIndexChanged);
			// 
			// updateText
			// 
			this.updateText.BorderStyle=System.Windows.Forms.BorderStyle.None;
			this.updateText.Font=new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.updateText.Location=new System.Drawing.Point(235, 147);
			this.updateText.Name="updateText";
			this.updateText.Size=new System.Drawing.Size(279, 45);
			this.updateText.TabIndex=12;
			this.updateText.Text="";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize=new System.Drawing.Size(5, 13);
			this.BackgroundImage=((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize=new System.Drawing.Size(568, 328);
			this.Controls.Add(this.updateText);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.wireBox);
			this.Controls.Add(this.PB_Firm);
			this.Controls.Add(this.B_Download);
			this.Cursor=System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon=((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox=false;
			this.Name="MainForm";
			this.Text=" ESP301 - Firmware Update";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		// ---------------------------------------------------------------------
		private void MainForm_Load(object sender, System.EventArgs e) {
			wireBox.Items.Add("RS-232");
			wireBox.Items.Add("USB");
			// Setting the index raises SelectedIndexChanged, so Command gets 19200 here and gets
			// "COM1" two statements below without any user input.
			wireBox.SelectedIndex=0;

			comBox.Items.Add("COM1");
			comBox.Items.Add("COM2");
			comBox.Items.Add("COM3");
			comBox.Items.Add("COM4");
			comBox.Items.Add("COM5");
			comBox.Items.Add("COM6");
			comBox.Items.Add("COM7");
			comBox.Items.Add("COM8");
			comBox.Items.Add("COM9");
			comBox.Items.Add("COM10");
			comBox.SelectedIndex=0;

			B_Download.Select();
		}

		// ---------------------------------------------------------------------
		private void wireBox_SelectedIndexChanged(object sender, EventArgs e) {
			// Index 0 is "RS-232" (19200 baud) and any other index is "USB" (921600), in the order
			// MainForm_Load adds them.
			if(wireBox.SelectedIndex==0) command.setBaudRate(19200);else command.setBaudRate(921600);
		}
		
		// ---------------------------------------------------------------------
		private unsafe void comBox_SelectedIndexChanged(object sender, EventArgs e) {
			sbyte  *anum=(sbyte*)NativeMethods.malloc(64);
			int       i;

			// Each char is narrowed to one byte, and a NUL is added so the name is a C string;
			// "COM10" takes 6 of the 64 bytes.
			for(i=0;i<comBox.SelectedItem.ToString().Length;i++) anum[i]=(sbyte)comBox.SelectedItem.ToString()[i];
			anum[comBox.SelectedItem.ToString().Length]=0;

			command.changeComPort(anum);
			// The temporary can go at once, because changeComPort has already copied the name into
			// Command's own buffer.
			NativeMethods.delete(anum);
		}

	} // FIN FORM PRINCIPAL
} // FIN NAMESPACE
