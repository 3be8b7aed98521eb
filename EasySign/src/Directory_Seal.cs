/*
 * Runs a window that watches an input folder tree and signs the files it finds, writing the
 * results under an output folder. Load reads the saved settings, proxy and licence rows, then
 * fills the certificate combo from the personal store. Start arms Main_Timer, and each tick starts
 * a worker thread that runs Work. Work lists every file recursively, sorts the list by last access
 * time and hands the oldest files to ConstruiesteIesirea, which signs PDFs, co-signs .p7m files,
 * signs everything else and moves failures into Output\Errors. In the PtIE mode the folders come
 * from the constructor, and one batch is signed on Start before the form closes. The Optiune_*
 * fields are copied from the checkboxes and steer logging and timestamping across these methods.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using log4net;
using System.Timers;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using SBX509;
using SBMessages;
using SBUtils;
using SBPKCS7;
using SBWinCertStorage;
using SBConstants;

namespace EasySign
{
	/// <summary>
	/// The form keeps the designer controls and the signing state together. Directory_Seal_Started,
	/// the Optiune_* flags, the folder paths and SigningCertificate are written on the UI thread
	/// and read by the worker thread during a cycle.
	/// </summary>
	public class Directory_Seal : System.Windows.Forms.Form
	{
        #region Campuri

        /// <summary>
        /// Holds the thread started by the latest timer tick. It stays null until the first tick,
        /// and both Stop and Close abort it.
        /// </summary>
        private System.Threading.Thread Worker;
    // Numarul maxim de fisiere semnate intr-un ciclu
		private int NUMAR_OPERATII = 5;
    // Aplicatia a fost apelata PtIE
		private bool ApelatPtIE;
    // Se efectueaza semnari de tip PDF
		private bool SemnarePDF;
    // Setari daca se efectueaza
    // jurnalizarile evenimentelor
    private bool Optiune_LogStartStop = true;
		/// <summary>
		/// Optiune_LogStartStop and these two error flags start as true, and nothing in this class
		/// reassigns them. Start, stop and error entries are therefore written whenever the
		/// matching text or Windows log option is on.
		/// </summary>
		private bool Optiune_LogEroriApp = true;
		private bool Optiune_LogEroriSemnare = true;
		/// <summary>
		/// Set in Load only when all three add-on licence rows are counted. It switches the
		/// interval step from 30 s to 0.5 s, both in Start and in TimeIntervalToString.
		/// </summary>
		private bool licentaFull;
    // Setari proxy
		private string Proxy_IP = "";
		/// <summary>
		/// Filled in Load. All four proxy values are passed unchanged to each signing call in
		/// ConstruiesteIesirea, and they stay empty when the settings choose a direct connection.
		/// </summary>
		private string Proxy_Port = "";
		private string Proxy_Username = "";
		private string Proxy_Password = "";
    // Certificatul de semnare
		private SBX509.TElX509Certificate SigningCertificate;
		/// <summary>
		/// Replaced by the constructor argument in the two constructors that take one. It supplies
		/// the licence DataSet, the maximum file size, the silent-mode flag and the expected
		/// certificate issuer and serial.
		/// </summary>
		private ApplicationData _ApplicationData = new ApplicationData(true);
    // Optiuni
		private bool Optiune_Cosemnare;
		/// <summary>
		/// Optiune_FisierLogTxt and Optiune_LogInWindowsEvents stay false until
		/// Application_Start_Click copies the checkboxes. Log calls made before any Start, for
		/// example from btnInchide_Click, therefore write nothing.
		/// </summary>
		private bool Optiune_FisierLogTxt;
		private bool Optiune_LogInWindowsEvents;
		/// <summary>
		/// These two are set only in chkTimestamp_CheckedChanged. The PKCS#7 flag goes to SignFile
		/// and CoSignFile, and the PDF flag goes to SignPDFFile.
		/// </summary>
		private bool Optiune_Timestamp_PKCS7;
		private bool Optiune_Rimestamp_PDF;
    // Variabile
		private string Imput_Directory = "";
		/// <summary>
		/// Holds the full path. The text box shows a lower-cased and possibly shortened copy, so
		/// signing and the saved settings use these fields and not the boxes.
		/// </summary>
		private string Output_Directory = "";
		/// <summary>
		/// True while the Menu key (Alt) is held down. KeyUp clears it, and KeyDown reads it to
		/// detect Alt+X.
		/// </summary>
		private bool Menu_Key;
		/// <summary>
		/// True from a successful Start until Stop. It drives Refresh_Controls_Enable_State and
		/// blocks closing in Directory_Seal_FormClosing.
		/// </summary>
		private bool Directory_Seal_Started = false;
    // Certificate store
		private SBWinCertStorage.TElWinCertStorage SystemStore;

        #region Jurnale de evenimente
	    
        // Jurnaleaza date
        protected log4net.ILog log;

        #endregion

        #endregion

        private System.Windows.Forms.StatusBarPanel stpMain;
		private System.Windows.Forms.GroupBox grpMain;
		private System.Windows.Forms.PictureBox pcbBanner;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.StatusBar stbMain;
		private System.Windows.Forms.TextBox txtImputFile;
		private System.Windows.Forms.TextBox txtOutputFile;
		private System.Windows.Forms.Button btnInputFile;
		private System.Windows.Forms.Button btnOutputFile;
		private System.Windows.Forms.Label lblInputFile;
		private System.Windows.Forms.Label lblOutputFile;
		private System.Windows.Forms.Label lblCertificat;
		private System.Windows.Forms.ComboBox cmbCertificate;
		private System.Windows.Forms.Button btnVCertificat;
		private System.Windows.Forms.Button btnInchide;
		private System.Windows.Forms.NotifyIcon Main_Notify_Icon;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip Main_Tool_Tip;
		private System.Timers.Timer Main_Timer;
		private System.Windows.Forms.Button Application_Start;
		private System.Windows.Forms.Button Application_Stop;
		private System.Windows.Forms.TrackBar Interval_Track_Bar;
		private System.Windows.Forms.Label lblInterval;
		private System.Windows.Forms.Label lblIntergab_B;
		private System.Windows.Forms.Label lblInterval_Valoare;
		private System.Windows.Forms.Button Application_Hide;
		private System.Windows.Forms.FolderBrowserDialog Imput_Folder;
		private System.Windows.Forms.FolderBrowserDialog Output_Folder;
        // Impartire ecran
        // optiuni
		private System.Windows.Forms.Label lblOptiuni;
		private System.Windows.Forms.Label lblOptiuniB;
		private System.Windows.Forms.CheckBox chkCosemnare;
		private System.Windows.Forms.CheckBox chkLogWindowsEvents;
		private System.Windows.Forms.CheckBox chkLogTXT;
		private System.Windows.Forms.CheckBox chkTimestamp;
        #region Resurse GUI

        /// <summary>
        /// Set by InitializeLanguageManager in every constructor. Every user-facing message in the
        /// class is looked up through it, so it must exist before Load or any click handler runs.
        /// </summary>
        private System.Resources.ResourceManager rm;

        #endregion
        private System.ComponentModel.Container Components;
        
        // Constructorul care va fi apelat
        // atunci cand aplicatia e apelata PtIE
        public Directory_Seal(ApplicationData ApplicationData, string Input_Directory, string Output_Directory)
        {
            // InitializeLanguageManager must come after InitializeComponent, because it writes
            // texts and tooltips into the controls that the designer creates.
            InitializeComponent();
            InitializeLanguageManager();

            // The library key is set in every constructor, before Load creates the certificate
            // store and before any signing call.
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX-LICENSE-KEY>");

            _ApplicationData = ApplicationData;

            // The paths given by the caller are shown unshortened. Load does not replace them with
            // saved settings in this mode.
            txtImputFile.Text = this.Imput_Directory = Input_Directory;
            txtOutputFile.Text = this.Output_Directory = Output_Directory;

            // The folder pickers and the interval are locked, because this mode signs the given
            // pair of folders once and never uses the timer.
            btnInputFile.Enabled = false;
            btnOutputFile.Enabled = false;
            Interval_Track_Bar.Enabled = false;

            // ApelatPtIE makes Load skip the saved settings and makes Application_Start_Click sign
            // one batch and close. It also keeps btnInchide_Click and Directory_Seal_Closed from
            // saving settings.
            ApelatPtIE = true;
            // PtIE runs one batch only, so it handles up to 10 files instead of the per-tick limit
            // of 5.
            NUMAR_OPERATII = 10;
        }

        /// <summary>
        /// Normal mode: the folders, the interval and the options are read from the saved settings
        /// in Load.
        /// </summary>
        public Directory_Seal(ApplicationData ApplicationData)
        {
            InitializeComponent();
            InitializeLanguageManager();

            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX-LICENSE-KEY>");

            _ApplicationData = ApplicationData;
        }

        /// <summary>
        /// The parameterless constructor keeps the default ApplicationData created by the field
        /// initialiser.
        /// </summary>
        public Directory_Seal()
        {
            InitializeComponent();
            InitializeLanguageManager();

            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX-LICENSE-KEY>");
        }

		/// <summary>
		/// Disposes the designer container, which holds the notify icon and the tooltip.
		/// base.Dispose then releases the controls on the form.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
            if (Disposing && components != null)
			{
                components.Dispose();
			}
            base.Dispose(Disposing);
		}

        #region Component Designer generated code

        /// <summary>
        /// Builds the designer layout. Main_Timer has SynchronizingObject set to the form, so
        /// Elapsed is raised on the UI thread. Application_Start and Application_Stop sit in the
        /// same spot, and Refresh_Controls_Enable_State shows only one of them. The track bar range
        /// starts at 1..120.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EasySign.Directory_Seal));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.Application_Hide = new System.Windows.Forms.Button();
            this.btnInchide = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.chkTimestamp = new System.Windows.Forms.CheckBox();
            this.chkLogWindowsEvents = new System.Windows.Forms.CheckBox();
            this.chkLogTXT = new System.Windows.Forms.CheckBox();
            this.chkCosemnare = new System.Windows.Forms.CheckBox();
            this.lblOptiuni = new System.Windows.Forms.Label();
            this.lblOptiuniB = new System.Windows.Forms.Label();
            this.lblInterval_Valoare = new System.Windows.Forms.Label();
            this.lblInterval = new System.Windows.Forms.Label();
            this.Interval_Track_Bar = new System.Windows.Forms.TrackBar();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.lblInputFile = new System.Windows.Forms.Label();
            this.txtImputFile = new System.Windows.Forms.TextBox();
            this.btnInputFile = new System.Windows.Forms.Button();
            this.txtOutputFile = new System.Windows.Forms.TextBox();
            this.btnOutputFile = new System.Windows.Forms.Button();
            this.lblCertificat = new System.Windows.Forms.Label();
            this.cmbCertificate = new System.Windows.Forms.ComboBox();
            this.btnVCertificat = new System.Windows.Forms.Button();
            this.lblOutputFile = new System.Windows.Forms.Label();
            this.lblIntergab_B = new System.Windows.Forms.Label();
            this.Application_Start = new System.Windows.Forms.Button();
            this.Application_Stop = new System.Windows.Forms.Button();
            this.Main_Notify_Icon = new System.Windows.Forms.NotifyIcon(this.components);
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            this.Main_Timer = new System.Timers.Timer();
            this.Imput_Folder = new System.Windows.Forms.FolderBrowserDialog();
            this.Output_Folder = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.grpMain.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Interval_Track_Bar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Main_Timer)).BeginInit();
            this.SuspendLayout();
            // 
            // stbMain
            // 
            this.stbMain.Location = new System.Drawing.Point(0, 340);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new System.Drawing.Size(484, 22);
            this.stbMain.TabIndex = 0;
            this.stbMain.Text = "stbMain";
            // 
            // stpMain
            // 
            this.stpMain.Name = "stpMain";
            this.stpMain.Width = 1000;
            // 
            // grpMain
            // 
            this.grpMain.Controls.Add(this.Application_Hide);
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Controls.Add(this.Application_Start);
            this.grpMain.Controls.Add(this.Application_Stop);
            this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpMain.Location = new System.Drawing.Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new System.Drawing.Size(484, 340);
            this.grpMain.TabIndex = 1;
            this.grpMain.TabStop = false;
            // 
            // Application_Hide
            // 
            this.Application_Hide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Application_Hide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Application_Hide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.Application_Hide.Image = ((System.Drawing.Image)(resources.GetObject("Application_Hide.Image")));
            this.Application_Hide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Application_Hide.Location = new System.Drawing.Point(315, 304);
            this.Application_Hide.Name = "Application_Hide";
            this.Application_Hide.Size = new System.Drawing.Size(30, 30);
            this.Application_Hide.TabIndex = 10;
            this.Application_Hide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.Application_Hide, "Apasa pentru a muta aplicatia in system tray");
            this.Application_Hide.Click += new System.EventHandler(this.Application_Hide_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((System.Drawing.Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new System.Drawing.Point(351, 304);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(120, 30);
            this.btnInchide.TabIndex = 11;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide aplicatia");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.chkTimestamp);
            this.pnlMain.Controls.Add(this.chkLogWindowsEvents);
            this.pnlMain.Controls.Add(this.chkLogTXT);
            this.pnlMain.Controls.Add(this.chkCosemnare);
            this.pnlMain.Controls.Add(this.lblOptiuni);
            this.pnlMain.Controls.Add(this.lblOptiuniB);
            this.pnlMain.Controls.Add(this.lblInterval_Valoare);
            this.pnlMain.Controls.Add(this.lblInterval);
            this.pnlMain.Controls.Add(this.Interval_Track_Bar);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.lblInputFile);
            this.pnlMain.Controls.Add(this.txtImputFile);
            this.pnlMain.Controls.Add(this.btnInputFile);
            this.pnlMain.Controls.Add(this.txtOutputFile);
            this.pnlMain.Controls.Add(this.btnOutputFile);
            this.pnlMain.Controls.Add(this.lblCertificat);
            this.pnlMain.Controls.Add(this.cmbCertificate);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.lblOutputFile);
            this.pnlMain.Controls.Add(this.lblIntergab_B);
            this.pnlMain.Location = new System.Drawing.Point(12, 15);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(460, 283);
            this.pnlMain.TabIndex = 0;
            // 
            // chkTimestamp
            // 
            this.chkTimestamp.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkTimestamp.Location = new System.Drawing.Point(66, 225);
            this.chkTimestamp.Name = "chkTimestamp";
            this.chkTimestamp.Size = new System.Drawing.Size(156, 17);
            this.chkTimestamp.TabIndex = 9;
            this.chkTimestamp.Text = "Adauga marca temporala";
            this.chkTimestamp.CheckedChanged += new System.EventHandler(this.chkTimestamp_CheckedChanged);
            // 
            // chkLogWindowsEvents
            // 
            this.chkLogWindowsEvents.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkLogWindowsEvents.Location = new System.Drawing.Point(278, 205);
            this.chkLogWindowsEvents.Name = "chkLogWindowsEvents";
            this.chkLogWindowsEvents.Size = new System.Drawing.Size(168, 18);
            this.chkLogWindowsEvents.TabIndex = 8;
            this.chkLogWindowsEvents.Text = "Jurnalizare Windows Events";
            // 
            // chkLogTXT
            // 
            this.chkLogTXT.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkLogTXT.Checked = true;
            this.chkLogTXT.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLogTXT.Location = new System.Drawing.Point(156, 205);
            this.chkLogTXT.Name = "chkLogTXT";
            this.chkLogTXT.Size = new System.Drawing.Size(116, 18);
            this.chkLogTXT.TabIndex = 7;
            this.chkLogTXT.Text = "Jurnalizare tip text";
            // 
            // chkCosemnare
            // 
            this.chkCosemnare.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkCosemnare.Location = new System.Drawing.Point(66, 205);
            this.chkCosemnare.Name = "chkCosemnare";
            this.chkCosemnare.Size = new System.Drawing.Size(84, 18);
            this.chkCosemnare.TabIndex = 6;
            this.chkCosemnare.Text = "Cosemnare";
            // 
            // lblOptiuni
            // 
            this.lblOptiuni.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOptiuni.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOptiuni.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOptiuni.Location = new System.Drawing.Point(0, 203);
            this.lblOptiuni.Name = "lblOptiuni";
            this.lblOptiuni.Size = new System.Drawing.Size(60, 40);
            this.lblOptiuni.TabIndex = 24;
            this.lblOptiuni.Text = "Optiuni";
            // 
            // lblOptiuniB
            // 
            this.lblOptiuniB.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOptiuniB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOptiuniB.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOptiuniB.Location = new System.Drawing.Point(60, 203);
            this.lblOptiuniB.Name = "lblOptiuniB";
            this.lblOptiuniB.Size = new System.Drawing.Size(399, 40);
            this.lblOptiuniB.TabIndex = 25;
            this.lblOptiuniB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInterval_Valoare
            // 
            this.lblInterval_Valoare.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblInterval_Valoare.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInterval_Valoare.ForeColor = System.Drawing.Color.DarkRed;
            this.lblInterval_Valoare.Location = new System.Drawing.Point(412, 171);
            this.lblInterval_Valoare.Name = "lblInterval_Valoare";
            this.lblInterval_Valoare.Size = new System.Drawing.Size(48, 20);
            this.lblInterval_Valoare.TabIndex = 10;
            this.lblInterval_Valoare.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInterval
            // 
            this.lblInterval.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblInterval.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInterval.ForeColor = System.Drawing.Color.DarkRed;
            this.lblInterval.Location = new System.Drawing.Point(0, 171);
            this.lblInterval.Name = "lblInterval";
            this.lblInterval.Size = new System.Drawing.Size(60, 20);
            this.lblInterval.TabIndex = 9;
            this.lblInterval.Text = "Interval S.";
            this.lblInterval.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblInterval, "Intervalul de timp la care se verifica daca au aparut fisiere noi");
            // 
            // Interval_Track_Bar
            // 
            this.Interval_Track_Bar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Interval_Track_Bar.AutoSize = false;
            this.Interval_Track_Bar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Interval_Track_Bar.LargeChange = 1;
            this.Interval_Track_Bar.Location = new System.Drawing.Point(60, 173);
            this.Interval_Track_Bar.Maximum = 120;
            this.Interval_Track_Bar.Minimum = 1;
            this.Interval_Track_Bar.Name = "Interval_Track_Bar";
            this.Interval_Track_Bar.Size = new System.Drawing.Size(350, 18);
            this.Interval_Track_Bar.TabIndex = 5;
            this.Interval_Track_Bar.TickFrequency = 60;
            this.Interval_Track_Bar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.Interval_Track_Bar.Value = 1;
            this.Interval_Track_Bar.Scroll += new System.EventHandler(this.Interval_Track_Bar_Scroll);
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcbBanner.Image = ((System.Drawing.Image)(resources.GetObject("pcbBanner.Image")));
            this.pcbBanner.Location = new System.Drawing.Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new System.Drawing.Size(460, 60);
            this.pcbBanner.TabIndex = 0;
            this.pcbBanner.TabStop = false;
            this.pcbBanner.Click += new System.EventHandler(this.pcbBanner_Click);
            // 
            // lblInputFile
            // 
            this.lblInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblInputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblInputFile.Location = new System.Drawing.Point(0, 72);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(60, 20);
            this.lblInputFile.TabIndex = 0;
            this.lblInputFile.Text = "D. Intrare";
            this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblInputFile, "Directorul de intrare");
            // 
            // txtImputFile
            // 
            this.txtImputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtImputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtImputFile.Location = new System.Drawing.Point(60, 73);
            this.txtImputFile.Name = "txtImputFile";
            this.txtImputFile.ReadOnly = true;
            this.txtImputFile.Size = new System.Drawing.Size(375, 20);
            this.txtImputFile.TabIndex = 0;
            this.txtImputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtImputFile, "Calea directorului de intrare");
            this.txtImputFile.Enter += new System.EventHandler(this.txtImputFile_Enter);
            this.txtImputFile.Leave += new System.EventHandler(this.txtImputFile_Leave);
            // 
            // btnInputFile
            // 
            this.btnInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnInputFile.Image")));
            this.btnInputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnInputFile.Location = new System.Drawing.Point(434, 73);
            this.btnInputFile.Name = "btnInputFile";
            this.btnInputFile.Size = new System.Drawing.Size(25, 20);
            this.btnInputFile.TabIndex = 1;
            this.Main_Tool_Tip.SetToolTip(this.btnInputFile, "Apasa pentru a selecta directorul de intrare");
            this.btnInputFile.Click += new System.EventHandler(this.btnInputFile_Click);
            // 
            // txtOutputFile
            // 
            this.txtOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtOutputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtOutputFile.Location = new System.Drawing.Point(60, 105);
            this.txtOutputFile.Name = "txtOutputFile";
            this.txtOutputFile.ReadOnly = true;
            this.txtOutputFile.Size = new System.Drawing.Size(375, 20);
            this.txtOutputFile.TabIndex = 0;
            this.txtOutputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtOutputFile, "Calea directorului de iesire");
            this.txtOutputFile.Enter += new System.EventHandler(this.txtOutputFile_Enter);
            this.txtOutputFile.Leave += new System.EventHandler(this.txtOutputFile_Leave);
            // 
            // btnOutputFile
            // 
            this.btnOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOutputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOutputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnOutputFile.Image")));
            this.btnOutputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOutputFile.Location = new System.Drawing.Point(435, 105);
            this.btnOutputFile.Name = "btnOutputFile";
            this.btnOutputFile.Size = new System.Drawing.Size(25, 20);
            this.btnOutputFile.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, "Apasa pentru a selecta directorul de iesire");
            this.btnOutputFile.Click += new System.EventHandler(this.btnOutputFile_Click);
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCertificat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCertificat.Location = new System.Drawing.Point(0, 137);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(60, 22);
            this.lblCertificat.TabIndex = 0;
            this.lblCertificat.Text = "Certificat";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul folosit la semnarea documentelor");
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbCertificate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new System.Drawing.Point(60, 137);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new System.Drawing.Size(375, 22);
            this.cmbCertificate.TabIndex = 3;
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat.Image")));
            this.btnVCertificat.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat.Location = new System.Drawing.Point(435, 138);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new System.Drawing.Size(25, 20);
            this.btnVCertificat.TabIndex = 4;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new System.EventHandler(this.btnVCertificat_Click);
            // 
            // lblOutputFile
            // 
            this.lblOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOutputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOutputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOutputFile.Location = new System.Drawing.Point(0, 105);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new System.Drawing.Size(60, 20);
            this.lblOutputFile.TabIndex = 0;
            this.lblOutputFile.Text = "D. Iesire";
            this.lblOutputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblOutputFile, "Directorul de iesire");
            // 
            // lblIntergab_B
            // 
            this.lblIntergab_B.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblIntergab_B.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblIntergab_B.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblIntergab_B.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.lblIntergab_B.Location = new System.Drawing.Point(60, 171);
            this.lblIntergab_B.Name = "lblIntergab_B";
            this.lblIntergab_B.Size = new System.Drawing.Size(357, 20);
            this.lblIntergab_B.TabIndex = 8;
            // 
            // Application_Start
            // 
            this.Application_Start.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Application_Start.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Application_Start.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.Application_Start.Image = ((System.Drawing.Image)(resources.GetObject("Application_Start.Image")));
            this.Application_Start.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Application_Start.Location = new System.Drawing.Point(219, 304);
            this.Application_Start.Name = "Application_Start";
            this.Application_Start.Size = new System.Drawing.Size(90, 30);
            this.Application_Start.TabIndex = 0;
            this.Application_Start.Text = "Start";
            this.Application_Start.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.Application_Start, "Apasa pentru a porni procesul de semnare");
            this.Application_Start.Click += new System.EventHandler(this.Application_Start_Click);
            // 
            // Application_Stop
            // 
            this.Application_Stop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Application_Stop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Application_Stop.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.Application_Stop.Image = ((System.Drawing.Image)(resources.GetObject("Application_Stop.Image")));
            this.Application_Stop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Application_Stop.Location = new System.Drawing.Point(220, 304);
            this.Application_Stop.Name = "Application_Stop";
            this.Application_Stop.Size = new System.Drawing.Size(90, 30);
            this.Application_Stop.TabIndex = 8;
            this.Application_Stop.Text = "Stop";
            this.Application_Stop.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.Application_Stop, "Apasa pentru a opri procesul de semnare");
            this.Application_Stop.Visible = false;
            this.Application_Stop.Click += new System.EventHandler(this.Application_Stop_Click);
            // 
            // Main_Notify_Icon
            // 
            this.Main_Notify_Icon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.Main_Notify_Icon.BalloonTipText = "Directory Seal s-a mutat in system tray!";
            this.Main_Notify_Icon.BalloonTipTitle = "ATENTIE!";
            this.Main_Notify_Icon.Icon = ((System.Drawing.Icon)(resources.GetObject("Main_Notify_Icon.Icon")));
            this.Main_Notify_Icon.Text = "EasySign ( Directory Seal )";
            this.Main_Notify_Icon.DoubleClick += new System.EventHandler(this.Main_Notify_Icon_DoubleClick);
            // 
            // Main_Timer
            // 
            this.Main_Timer.Interval = 1000;
            this.Main_Timer.SynchronizingObject = this;
            this.Main_Timer.Elapsed += new ElapsedEventHandler(this.Main_Timer_Elapsed);
            // 
            // Directory_Seal
            // 
            this.AcceptButton = this.Application_Start;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnInchide;
            this.ClientSize = new System.Drawing.Size(484, 362);
            this.Controls.Add(this.grpMain);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(500, 400);
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "Directory_Seal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign ( Directory Seal )";
            this.Closed += new System.EventHandler(this.Directory_Seal_Closed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Directory_Seal_FormClosing);
            this.Load += new System.EventHandler(this.Directory_Seal_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Directory_Seal_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Directory_Seal_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Interval_Track_Bar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Main_Timer)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private void Directory_Seal_Load(object Sender, System.EventArgs E)
		{
			// Logging is set up first, so every later step in Load, and in the rest of the form,
			// can write errors to log4net.
			CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
			this.log = LogManager.GetLogger(typeof(Directory_Seal));
			this.log.Info("Directory Seal started.\r\n");

			FMessage frmMessage;
			// If anything in this block throws, for example a missing setting, the
			// corrupt-configuration message is shown. Load still goes on with whatever values were
			// assigned before the failure.
			try
			{
				// The saved folders and options are loaded only in normal mode. In PtIE mode the
				// folders come from the constructor and are left as given.
				if (!ApelatPtIE)
				{
					// The saved paths are shown unshortened here. The Leave handlers shorten them
					// only after the boxes have had focus.
					txtImputFile.Text = this.Imput_Directory = EasySign.Properties.Settings.Default.Directory_Seal_Input_Folder;
					txtOutputFile.Text = this.Output_Directory = EasySign.Properties.Settings.Default.Directory_Seal_Output_Folder;
					Imput_Folder.SelectedPath = this.Imput_Directory;
					Output_Folder.SelectedPath = this.Output_Directory;
					// A value above the designer range is set again once the full licence widens it.
					Interval_Track_Bar.Value = Math.Min(EasySign.Properties.Settings.Default.Directory_Seal_Time_Period, Interval_Track_Bar.Maximum);
					chkCosemnare.Checked = EasySign.Properties.Settings.Default.Directory_Seal_Cosign;
					chkLogTXT.Checked = EasySign.Properties.Settings.Default.Directory_Seal_Log_Txt;
					chkLogWindowsEvents.Checked = EasySign.Properties.Settings.Default.Directory_Seal_Log_Windows_Events;
					// Setting Checked raises chkTimestamp_CheckedChanged only when the saved value
					// differs from the current state. That event is what sets the two timestamp
					// flags.
					chkTimestamp.Checked = EasySign.Properties.Settings.Default.Directory_Seal_TimeStamp;
				}
				// The proxy fields stay empty unless a direct connection is turned off in the
				// settings.
				if (!EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
				{
					// This setting is compared as the string "true", not read as a bool.
					if (EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
					{
						// The system proxy is resolved for a fixed address. If the proxy returns
						// that same host, no proxy is configured, so both fields are cleared.
						Proxy_IP = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.ca-provider.example")).Host;
						// The system proxy is asked twice for the same address, once for the host
						// and once for the port. An empty result from the first call clears both
						// fields in the branch below.
						Proxy_Port = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.ca-provider.example")).Port.ToString();
						if (Proxy_IP.Equals("www.ca-provider.example"))
						{
							Proxy_IP = "";
							Proxy_Port = "";
						}
					}
					else
					{
						Proxy_IP = EasySign.Properties.Settings.Default.Proxy_IP;
						Proxy_Port = EasySign.Properties.Settings.Default.Proxy_Port;
					}
					// The proxy credentials are taken from the settings in both branches,
					// including when the system proxy turns out to be none.
					Proxy_Username = EasySign.Properties.Settings.Default.Proxy_Username;
					Proxy_Password = EasySign.Properties.Settings.Default.Proxy_Password;
				}
			}
			catch (Exception ex)
			{
                frmMessage = new FMessage(rm.GetString("Corrupt_ConfigFile"), "Accepta");
                frmMessage.ShowDialog();
                this.log.Error("Fisierul de configurare este corupt!", ex);
		}

			// This text is computed before the licence check, so it uses the 30 s step. It is
			// computed again below if the full licence is found.
			this.lblInterval_Valoare.Text = TimeIntervalToString();

			// If the licence scan throws, for example because the table or a column is missing,
			// PDF signing is turned off and the error is logged.
			try
			{               
                    string App_De_Verificat;
                    bool App_Gasita = false;
                    // PDF signing is enabled only when a row in LICENTA_SUPLIMENTARA names
                    // "EasySign PDF". Any error while reading the licence turns it off.
                    for (int i = 0; i < _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; i++)
                    {
                        App_De_Verificat = _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[i]["APLICATIE"].ToString();
                        if (App_De_Verificat.Equals("EasySign PDF"))
                        {
                            App_Gasita = true;
                            break;
                        }
                    }
                    if (!App_Gasita)
                    {
                        SemnarePDF = false;
                    }
                    else
                    {
                        SemnarePDF = true;

                        // The add-on rows are counted only when the PDF row is present, so the
                        // full licence always implies PDF signing.
                        int Indicator_Licenta_Ful = 0;
                        string App_De_Verificat_Full = "";
                        for (int i2 = 0; i2 < _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; i2++)
                        {
                            App_De_Verificat_Full = _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[i2]["APLICATIE"].ToString();
                            if (App_De_Verificat_Full.Equals("EasySign Time Stamp"))
                            {
                                Indicator_Licenta_Ful++;
                            }
                            if (App_De_Verificat_Full.Equals("EasySign Directory Seal"))
                            {
                                Indicator_Licenta_Ful++;
                            }
                            if (App_De_Verificat_Full.Equals("EasySign Directory Lock"))
                            {
                                Indicator_Licenta_Ful++;
                            }
                        }
                        // The full licence needs all three add-on rows to be present. A duplicate
                        // row counts again, so one name listed three times also reaches 3.
                        if (Indicator_Licenta_Ful == 3)
                        {
                            licentaFull = true;
                            // The maximum is multiplied once, on load. Because the full licence
                            // also halves the step to 0.5 s, the longest interval stays one hour.
                            // If Load ran twice, the range would keep growing.
                            Interval_Track_Bar.Maximum *= 60;
                            // In the PtIE mode the value stays at the designer default of 1, which
                            // means 0.5 s on the widened scale.
                            if (!ApelatPtIE)
                                Interval_Track_Bar.Value = EasySign.Properties.Settings.Default.Directory_Seal_Time_Period;
                            this.lblInterval_Valoare.Text = TimeIntervalToString();
                        }
                    }
                
            }
			catch (Exception ex)
			{
                this.SemnarePDF = false;
                this.log.Error("", ex);
			}
			
			// The store must be created before GetCertificatesList, which loads it and builds the
			// combo from it.
			SystemStore = new TElWinCertStorage();

			GetCertificatesList();
		}

		/// <summary>
		/// Close button. It aborts any running cycle, logs the stop, disables the timer and, in
		/// normal mode, saves the settings before it ends the whole application.
		/// </summary>
		private void btnInchide_Click(object Sender, System.EventArgs E)
		{
			try
			{
				if (Worker != null)
				{
					// The worker is aborted in the middle of a file if one is being signed. After
					// that, the timer is stopped and the settings are saved before the application
					// exits.
					Worker.Abort();
				}
			}
			catch (Exception ex)
			{
				this.log.Error("", ex);
			}
			// The flag is cleared before Application.Exit, so Directory_Seal_FormClosing does not
			// cancel the close.
			Directory_Seal_Started = false;
			Refresh_Controls_Enable_State();

			if (Optiune_LogStartStop)
			{
				if (Optiune_FisierLogTxt)
				{
					JurnalizeazaOperatie(" " + rm.GetString("Stop_Application"));
				}
				if (Optiune_LogInWindowsEvents)
				{
					WriteToSystemLog(rm.GetString("Stop_Application"), EventLogEntryType.Information);
				}
			}
			// These are the same timer shutdown steps as in Application_Stop_Click.
			Main_Timer.AutoReset = false;
			Main_Timer.Enabled = false;

			if (!ApelatPtIE)
			{
				EasySign.Properties.Settings.Default.Directory_Seal_Input_Folder = Imput_Directory;
				EasySign.Properties.Settings.Default.Directory_Seal_Output_Folder = Output_Directory;
				EasySign.Properties.Settings.Default.Directory_Seal_Time_Period = Interval_Track_Bar.Value;
				EasySign.Properties.Settings.Default.Directory_Seal_Cosign = chkCosemnare.Checked;
				EasySign.Properties.Settings.Default.Directory_Seal_Log_Txt = chkLogTXT.Checked;
				EasySign.Properties.Settings.Default.Directory_Seal_Log_Windows_Events = chkLogWindowsEvents.Checked;
				EasySign.Properties.Settings.Default.Directory_Seal_TimeStamp = chkTimestamp.Checked;
				EasySign.Properties.Settings.Default.Save();
				// Reload re-reads what was just saved. Directory_Seal_Closed saves the same values again.
				EasySign.Properties.Settings.Default.Reload();
			}
            // Application.Exit closes every open form, which also raises Directory_Seal_Closed.
            Application.Exit();
		}

		private void btnInputFile_Click(object Sender, System.EventArgs E)
		{
			// The dialog result is not checked. If the dialog is cancelled, SelectedPath keeps its
			// old value: an empty string after an earlier pick, so nothing changes, or the saved
			// folder set in Load, which is then applied again.
			Imput_Folder.ShowDialog();
			if (Imput_Folder.SelectedPath != "")
			{
				Imput_Directory = Imput_Folder.SelectedPath.ToString();
				// Paths longer than 50 characters are shown as the first 20 and the last 25
				// characters, with " ... " between them. Imput_Directory itself keeps the full
				// path.
				if (Imput_Directory.Length > 50)
				{
					// For example, a 60-character path becomes 20 + 5 + 25 = 50 characters on
					// screen.
					txtImputFile.Text = Imput_Directory.Substring(0, 20).ToLower() + " ... " + Imput_Directory.Substring(Imput_Directory.Length - 25).ToLower();
				}
				else
				{
					txtImputFile.Text = Imput_Directory.ToLower();
				}
				// Clearing SelectedPath means a later cancelled dialog leaves Imput_Directory
				// unchanged.
				Imput_Folder.SelectedPath = "";
			}
		}

		private void btnOutputFile_Click(object Sender, System.EventArgs E)
		{
			// The output folder can only be chosen after an input folder has been set.
			if (Imput_Directory != "")
			{
				// The same cancel rule applies here as in btnInputFile_Click.
				Output_Folder.ShowDialog();
				if (Output_Folder.SelectedPath != "")
				{
					Output_Directory = Output_Folder.SelectedPath.ToString();
					if (Output_Directory.Length > 50)
					{
						txtOutputFile.Text = Output_Directory.Substring(0, 20).ToLower() + " ... " + Output_Directory.Substring(Output_Directory.Length - 25).ToLower();
					}
					else
					{
						txtOutputFile.Text = Output_Directory.ToLower();
					}
					Output_Folder.SelectedPath = "";
				}
			}
			else
			{
				FMessage frmMessage = new FMessage(rm.GetString("Error_Input_Directory"), "Accepta");
				frmMessage.ShowDialog();
			}
		}

		private void btnVCertificat_Click(object Sender, System.EventArgs E)
		{
			// The value -1 belongs to the blank row and the error row, so neither of them opens a
			// certificate.
			if (cmbCertificate.SelectedValue.ToString() != "-1")
			{
				// The combo value is a store index, so it is passed straight to get_Certificates
				// without going through the table rows.
				TElX509Certificate Certificatul_Selectat = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));
				if (Certificatul_Selectat != null)
				{
					FCertificate frmCertificate = new FCertificate(_ApplicationData, Certificatul_Selectat, this);
					frmCertificate.ShowDialog();
				}
				else
				{
					FMessage frmMessage = new FMessage(rm.GetString("Missing_Certificate"), "Accepta");
					frmMessage.ShowDialog();
				}
			}
			else
			{
				FMessage frmMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
				frmMessage.ShowDialog();
			}
		}

		/// <summary>
		/// Entering the box shows the full lower-cased path, and Leave shortens it again. In silent
		/// mode both handlers show only "...", so the path is never displayed.
		/// </summary>
		private void txtImputFile_Enter(object Sender, System.EventArgs E)
		{
			if (this._ApplicationData.SilentMode)
			{
				txtImputFile.Text = "...";
			}
			else
			{
				txtImputFile.Text = Imput_Directory.ToLower();
			}
		}

		/// <summary>
		/// Uses the same 20 + " ... " + 25 shortening rule as the folder pickers.
		/// </summary>
		private void txtImputFile_Leave(object Sender, System.EventArgs E)
		{
			if (this._ApplicationData.SilentMode)
			{
				txtImputFile.Text = "...";
			}
			else
			{
				if (Imput_Directory.Length > 50)
				{
					txtImputFile.Text = Imput_Directory.Substring(0, 20).ToLower() + " ... " + Imput_Directory.Substring(Imput_Directory.Length - 25).ToLower();
				}
				else
				{
					txtImputFile.Text = Imput_Directory.ToLower();
				}
			}
		}

		private void txtOutputFile_Enter(object Sender, System.EventArgs E)
		{
			if (this._ApplicationData.SilentMode)
			{
				txtOutputFile.Text = "...";
			}
			else
			{
				txtOutputFile.Text = Output_Directory.ToLower();
			}
		}

		private void txtOutputFile_Leave(object Sender, System.EventArgs E)
		{
			if (this._ApplicationData.SilentMode)
			{
				txtOutputFile.Text = "...";
			}
			else
			{
				if (Output_Directory.Length > 50)
				{
					txtOutputFile.Text = Output_Directory.Substring(0, 20).ToLower() + " ... " + Output_Directory.Substring(Output_Directory.Length - 25).ToLower();
				}
				else
				{
					txtOutputFile.Text = Output_Directory.ToLower();
				}
			}
		}

		/// <summary>
		/// Releasing Alt clears the flag that Directory_Seal_KeyDown checks. Because KeyPreview is
		/// on, both handlers fire whichever control has focus.
		/// </summary>
		private void Directory_Seal_KeyUp(object Sender, System.Windows.Forms.KeyEventArgs E)
		{
            if (E.KeyCode.ToString().Equals("Menu"))
            {
                Menu_Key = false;
            }
        }

		private void Directory_Seal_KeyDown(object Sender, System.Windows.Forms.KeyEventArgs E)
		{
			if (E.KeyCode.ToString().Equals("Menu"))
			{
				Menu_Key = true;
			}
			// Menu_Key stays set until Alt is released, so Alt+X exits the application without the
			// shutdown steps that btnInchide runs.
			if (Menu_Key == true)
			{
				// While Alt is down, any key other than X is ignored here.
				switch (E.KeyCode.ToString())
				{
					case "X":
                        Application.Exit();
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Runs after the form has closed, whatever the path. In normal mode it stores the current
		/// folders, interval and checkboxes so that Load can restore them next time.
		/// </summary>
		private void Directory_Seal_Closed(object Sender, System.EventArgs E)
		{
			try
			{
				if (!ApelatPtIE)
				{
					EasySign.Properties.Settings.Default.Directory_Seal_Input_Folder = Imput_Directory;
					EasySign.Properties.Settings.Default.Directory_Seal_Output_Folder = Output_Directory;
					// The raw track bar value is stored. How many seconds it means depends on
					// whether the full licence is present when Load reads it back.
					EasySign.Properties.Settings.Default.Directory_Seal_Time_Period = Interval_Track_Bar.Value;
					EasySign.Properties.Settings.Default.Directory_Seal_Cosign = chkCosemnare.Checked;
					EasySign.Properties.Settings.Default.Directory_Seal_Log_Txt = chkLogTXT.Checked;
					EasySign.Properties.Settings.Default.Directory_Seal_Log_Windows_Events = chkLogWindowsEvents.Checked;
					EasySign.Properties.Settings.Default.Directory_Seal_TimeStamp = chkTimestamp.Checked;
					EasySign.Properties.Settings.Default.Save();
					EasySign.Properties.Settings.Default.Reload();
				}
			}
			catch (Exception ex)
			{
                this.log.Error("", ex);
			}
		}

		/// <summary>
		/// Opens the product page in the default browser. If that fails, a message is shown and the
		/// error is logged.
		/// </summary>
		private void pcbBanner_Click(object Sender, System.EventArgs E)
		{
			try
			{
				Process.Start("http://www.product-site.example");
			}
			catch (Exception ex)
			{
                FMessage frmMessage = new FMessage(rm.GetString("pEasySign"), "Accepta");
                frmMessage.ShowDialog();
                this.log.Error("", ex);
			}
		}

		/// <summary>
		/// Undoes Application_Hide_Click: the tray icon is hidden and the form is shown again.
		/// </summary>
		private void Main_Notify_Icon_DoubleClick(object sender, System.EventArgs e)
		{
			Main_Notify_Icon.Visible = false;
			this.Show();
		}

		/// <summary>
		/// Because SynchronizingObject is the form, this handler runs on the UI thread. The signing
		/// is therefore moved to a separate thread, so the UI thread is not held during a cycle.
		/// </summary>
		private void Main_Timer_Elapsed(object Sender, ElapsedEventArgs E)
		{
            // A new STA thread is started for each tick, and Worker only keeps the latest one. The
            // thread needs STA because it may show FMessage dialogs.
            this.Worker = new Thread(new ThreadStart(Work));
            this.Worker.SetApartmentState(ApartmentState.STA);
            this.Worker.Start();
		}

		private void Work()
		{
			try
			{
				// The timer is stopped while a cycle runs and restarted only on success. That way
				// a long cycle does not overlap the next tick.
				this.Main_Timer.Stop();

				// Daca directorul de intrare nu exista
				// anuleaza operatie
				FMessage frmMessage;
				if (!System.IO.Directory.Exists(this.Imput_Directory))
				{
					// The dialog blocks this worker thread until it is dismissed. The timer is
					// already stopped, so no other cycle starts in the meantime.
					frmMessage = new FMessage(this.rm.GetString("Error_InputDirectory_I") + this.Imput_Directory + this.rm.GetString("Error_InputDirectory_II"), "Accepta");
					frmMessage.ShowDialog();
					// Throwing here sends control to the catch, which calls
					// Application_Stop_Click. A missing folder therefore stops the whole watch.
					throw new Exception("!");
				}

				// Daca directorul de iesire nu exista
				if (!System.IO.Directory.Exists(this.Output_Directory))
				{
					frmMessage = new FMessage(this.rm.GetString("Error_OutputDirectory_I") + this.Output_Directory + this.rm.GetString("Error_InputDirectory_II"), "Accepta");
					frmMessage.ShowDialog();
					throw new Exception("!");
				}

				// Lista fisierelor
				ArrayList Fisiere = new ArrayList();

				// Cauta fisierele
				CautaFisiere(this.Imput_Directory, Fisiere);

				// Sorteaza lista
				SorteazaLista(Fisiere);

				// Semneaza fisierele
				ConstruiesteIesirea(Fisiere);

				// Porneste timerul
				this.Main_Timer.Start();
			}
			catch (Exception ex)
			{
				// This runs on the worker thread, so the stop is posted to the form's thread.
                this.log.Error("", ex);
				// BeginInvoke does not wait, so this thread finishes and the stop runs later on
				// the form's thread.
				this.BeginInvoke(new EventHandler(this.Application_Stop_Click), null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Switches the form between its idle and running layouts from Directory_Seal_Started.
		/// Start and Stop swap places, and every input control is locked while running. Stopping
		/// enables cmbCertificate again even if GetCertificatesList locked it after an automatic
		/// match.
		/// </summary>
		private void Refresh_Controls_Enable_State()
		{
			Application_Start.Enabled = !Directory_Seal_Started;
			Application_Start.Visible = !Directory_Seal_Started;
			Application_Stop.Enabled = Directory_Seal_Started;
			Application_Stop.Visible = Directory_Seal_Started;
			btnInputFile.Enabled = !Directory_Seal_Started;
			txtImputFile.Enabled = !Directory_Seal_Started;
			btnOutputFile.Enabled = !Directory_Seal_Started;
			txtOutputFile.Enabled = !Directory_Seal_Started;
			cmbCertificate.Enabled = !Directory_Seal_Started;
			Interval_Track_Bar.Enabled = !Directory_Seal_Started;
			lblInterval_Valoare.Enabled = !Directory_Seal_Started;
			btnVCertificat.Enabled = !Directory_Seal_Started;
			chkCosemnare.Enabled = !Directory_Seal_Started;
			chkLogTXT.Enabled = !Directory_Seal_Started;
			chkLogWindowsEvents.Enabled = !Directory_Seal_Started;
			chkTimestamp.Enabled = !Directory_Seal_Started;
		}

		/// <summary>
		/// Checks the certificate, the folders and the timestamp server in that order, and each
		/// failed check shows a message and returns before the watch starts. After that it copies
		/// the options, forces a PIN prompt and either signs one batch or starts the timed watch.
		/// </summary>
		private void Application_Start_Click(object sender, System.EventArgs e)
		{
			// Index 0 is the blank row that GetCertificatesList adds first, with value -1. It
			// counts as no selection, just like -1.
			if (cmbCertificate.SelectedIndex == 0 || cmbCertificate.SelectedIndex == -1)
			{
				FMessage frmMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
				frmMessage.ShowDialog();
				return;
			}
			// The combo value is the index into SystemStore, not a row index, because expired and
			// non-signing certificates are left out of the table.
			SigningCertificate = SystemStore.get_Certificates(System.Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));

			if (!System.IO.Directory.Exists(Imput_Directory))
			{
				FMessage frmMessage = new FMessage(rm.GetString("Error_InputDirectory_NotExist"), "Accepta");
				frmMessage.ShowDialog();
				return;
			}

			// Verifica existenta directorului de iesire
			if (!System.IO.Directory.Exists(Output_Directory))
			{
				FMessage frmMessage = new FMessage(rm.GetString("Error_OutputDirectory_NotExist"), "Accepta");
				frmMessage.ShowDialog();
				return;
			}

			// Verifica din nou daca cele doua directoare sunt diferite
			if (Imput_Directory.Equals(Output_Directory))
			{
				FMessage frmMessage = new FMessage(rm.GetString("Error_InputOutputDirectory_Identical"), "Accepta");
				frmMessage.ShowDialog();
				return;
			}

			// Verifica ca directorul de iesire sa nu fie intr-unul de intrare
			if (!VerificaCaIesireaNuEInIntrare(Imput_Directory, Output_Directory))
			{
				FMessage frmMessage = new FMessage(rm.GetString("Error_InputOutputDirectory_Subdirectory"), "Accepta");
				frmMessage.ShowDialog();
				return;
			}

			// Daca nu s-a precizat un TSA
			if (chkTimestamp.Checked &&  EasySign.Properties.Settings.Default.Timestamp_Server.Equals(""))
			{
				FMessage frmMessage = new FMessage(rm.GetString("Sign_Missing_Timestamp"), "Accepta");
				frmMessage.ShowDialog();
				return;
			}
			// Optiunile
			if (chkCosemnare.Checked)
			{
				// The signing and logging code reads these copies. The checkboxes are disabled
				// during a run, so the copies match the boxes until Stop.
				Optiune_Cosemnare = true;
			}
			else
			{
				Optiune_Cosemnare = false;
			}
			if (chkLogTXT.Checked)
			{
				Optiune_FisierLogTxt = true;
			}
			else
			{
				Optiune_FisierLogTxt = false;
			}
			if (chkLogWindowsEvents.Checked)
			{
				Optiune_LogInWindowsEvents = true;
			}
			else
			{
				Optiune_LogInWindowsEvents = false;
			}

			// Forteaza cererea codului PIN
			if (EasySign.PKCS7.PKCS7_Helper.SignBytes("fortare cerere pin", "", SigningCertificate, EasySign.Properties.Settings.Default.Signature_Hash_Algorithm) == "")
			{
				// If the test signature returns an empty string, Start is abandoned.
				// Directory_Seal_Started is still false, so the form stays idle.
				return;
			}

			this.Directory_Seal_Started = true;
			this.Refresh_Controls_Enable_State();

			// Daca s-a apelat aplicatia in modul
			// silentios de la alta parte
			if (ApelatPtIE)
			{
				// In the PtIE mode at most NUMAR_OPERATII (10) files are signed, on the UI thread,
				// with no timer and no repeat. Any files beyond the first ten are left in place.
				ArrayList Fisiere = new ArrayList();
				CautaFisiere(Imput_Directory, Fisiere);

				SorteazaLista(Fisiere);

				ConstruiesteIesirea(Fisiere);

				// The flag is cleared before Close, so Directory_Seal_FormClosing lets the form
				// close.
				this.Directory_Seal_Started = false;
				this.Close();
			}
			else
			{
				// In normal mode, Start arms the timer, and the first cycle runs only after one
				// full interval.
				Start();
			}
		}

		/// <summary>
		/// Called by the Stop button and, through BeginInvoke, by Work after a failed cycle. It
		/// runs the same shutdown steps as btnInchide_Click, but does not save settings or exit.
		/// </summary>
		private void Application_Stop_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (Worker != null)
				{
					Worker.Abort();
				}
			}
			catch (Exception ex)
			{
				this.log.Error("", ex);
			}
			Directory_Seal_Started = false;
			Refresh_Controls_Enable_State();

            if (Optiune_LogStartStop)
			{
				if (Optiune_FisierLogTxt)
				{
					JurnalizeazaOperatie(" " + rm.GetString("Stop_Application"));
				}
				if (Optiune_LogInWindowsEvents)
				{
					WriteToSystemLog(rm.GetString("Stop_Application"), EventLogEntryType.Information);
				}
			}
			// AutoReset is turned off first, so an Elapsed event that is already queued does not
			// start a new cycle.
			Main_Timer.AutoReset = false;
			Main_Timer.Enabled = false;
		}

		/// <summary>
		/// Keeps the label in step while the bar is dragged. The value becomes a timer period only
		/// in Start.
		/// </summary>
		private void Interval_Track_Bar_Scroll(object sender, System.EventArgs e)
		{
			lblInterval_Valoare.Text = TimeIntervalToString();
		}

		/// <summary>
		/// The form is only hidden, so a running watch keeps going. Double-clicking the tray icon
		/// shows the form again.
		/// </summary>
		private void Application_Hide_Click(object sender, System.EventArgs e)
		{
			FMessage frmMessage = new FMessage(rm.GetString("Move_To_Tray"), "Accepta");
			frmMessage.ShowDialog();

			Main_Notify_Icon.Visible = true;
			// The argument 500 is the balloon timeout in milliseconds.
			Main_Notify_Icon.ShowBalloonTip(500);

			this.Hide();
		}

		/// <summary>
		/// A depth-first walk that appends the full path of every file in start and in all its
		/// subfolders to lista. The files of a folder come before those of its subfolders. An
		/// unreadable folder throws, and in Work that ends the whole watch through its catch.
		/// </summary>
		private void CautaFisiere(string start, ArrayList lista)
		{
			string[] SubDirectories;

			string[] Files = Directory.GetFiles(start);

			for (int i = 0; i < Files.Length; i++)
			{
				lista.Add(Files[i]);
			}
			SubDirectories = Directory.GetDirectories(start);
			for (int x = 0; x < SubDirectories.Length; x++)
			{
				CautaFisiere(SubDirectories[x], lista);
			}
		}

		/// <summary>
		/// Sorts in place by File.GetLastAccessTime, in ascending order. Equal times keep their
		/// order, because only strictly greater times swap. The sort makes Count - 1 passes of
		/// Count - 1 comparisons and reads both times each time, so 100 files cost 99 * 99 * 2 =
		/// 19,602 time lookups.
		/// </summary>
		private void SorteazaLista(ArrayList fisiere)
		{
			int i;
			DateTime d1, d2;

			// A bubble sort by last access time, so the first NUMAR_OPERATII entries are the
			// oldest.
			for (int Trecere = 1; Trecere < fisiere.Count; Trecere++)
			for (i = 0; i < fisiere.Count - 1; i++)
			{
				d1 = File.GetLastAccessTime((string)fisiere[i]);
				d2 = File.GetLastAccessTime((string)fisiere[i + 1]);
				if (d1 > d2)
				{
					string aux;
					aux = (string)fisiere[i];
					fisiere[i] = fisiere[i + 1];
					fisiere[i + 1] = aux;
				}
			}
		}

		/// <summary>
		/// Signs the files at the front of the sorted list one at a time. Each file's failure is
		/// caught on its own, logged, and the file is moved to Errors, so one bad file does not
		/// stop the rest of the batch.
		/// </summary>
		private void ConstruiesteIesirea(ArrayList lista)
		{
            // At most NUMAR_OPERATII files are handled per tick: 5 when the form is run normally,
            // 10 in the PtIE mode. The rest are picked up on later ticks, because only the
            // processed files leave the input tree.
            int numar_obiecte_procesate = (lista.Count > NUMAR_OPERATII) ? NUMAR_OPERATII : lista.Count;


            // For example, with 12 files found the loop handles 5 in normal mode and 10 in the
            // PtIE mode. An empty list skips the loop.
            for (int i = 0; i < numar_obiecte_procesate; i++)
            {
                // This path is built before the try and may create output subfolders. An exception
                // here is not handled per file, so it ends the cycle in Work.
                String calea_fisierului_semnat = ConstruiesteCaleFisierIesire((string)(lista[i]), Imput_Directory, Output_Directory);
                try
                {
                    // Daca fisierul e pdf si este sa semnam
                    if ((calea_fisierului_semnat.Substring(calea_fisierului_semnat.Length - 3, 3).ToLower() == "pdf") && (SemnarePDF == true))
                    {
                        // The type is read from the last three characters of the output path,
                        // compared case-insensitively. The logo is passed only when it is enabled
                        // and the file exists. Without the PDF licence, a PDF falls through to the
                        // p7m test and then to SignFile.
                        if (EasySign.PKCS7.PKCS7_Helper.SignPDFFile((string)(lista[i]), calea_fisierului_semnat, SigningCertificate, Optiune_Rimestamp_PDF, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, EasySign.Properties.Settings.Default.Timestamp_Server, EasySign.Properties.Settings.Default.Signature_Hash_Algorithm, (EasySign.Properties.Settings.Default.PDFSig_Logo_Is_Used && File.Exists(EasySign.Properties.Settings.Default.PDFSig_Logo_Path)) ? EasySign.Properties.Settings.Default.PDFSig_Logo_Path : null, EasySign.Properties.Settings.Default.PDFSig_Position_First_Page, EasySign.Properties.Settings.Default.PDFSig_Position_Last_Page, EasySign.Properties.Settings.Default.PDFSig_Position_Left, EasySign.Properties.Settings.Default.PDFSig_Position_Up, EasySign.Properties.Settings.Default.PDFSig_Widget_Height, EasySign.Properties.Settings.Default.PDFSig_Widget_Width))
                        {
                            // Aici nu mai are rost sa stiu daca e semnat sau nu
                        }
                    }
                    // Daca se cere cosemnare
                    else if ((calea_fisierului_semnat.Substring(calea_fisierului_semnat.Length - 3, 3).ToLower() == "p7m") && (this.Optiune_Cosemnare == true))
                    {
                        // Co-signing applies only to names ending in p7m while the option is on.
                        // Otherwise a .p7m goes to the else branch and is signed as a new file.
                        // The fourth argument of SalveazaFisierIesireSemnare is true here and
                        // false there.
                        if (EasySign.PKCS7.PKCS7_Helper.SalveazaFisierIesireSemnare(EasySign.PKCS7.PKCS7_Helper.CoSignFile((string)(lista[i]), "", SigningCertificate, Optiune_Timestamp_PKCS7, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, EasySign.Properties.Settings.Default.Timestamp_Server, _ApplicationData.MaximumFilesSize, EasySign.Properties.Settings.Default.Mod_Compatibil, EasySign.Properties.Settings.Default.Signature_Hash_Algorithm), calea_fisierului_semnat, (string)(lista[i]), true, EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate))
                        {
                        }
                    }
                    else
                    {
                        // SignFile receives the bare file name from NumeFisier as well as the full
                        // path. The result is saved with both the output path and the original
                        // path.
                        EasySign.PKCS7.PKCS7_Helper.SalveazaFisierIesireSemnare(EasySign.PKCS7.PKCS7_Helper.SignFile((string)(lista[i]), EasySign.PKCS7.PKCS7_Helper.NumeFisier((string)(lista[i])), SigningCertificate, Optiune_Timestamp_PKCS7, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, EasySign.Properties.Settings.Default.Timestamp_Server, _ApplicationData.MaximumFilesSize, EasySign.Properties.Settings.Default.Mod_Compatibil, EasySign.Properties.Settings.Default.Signature_Hash_Algorithm), calea_fisierului_semnat, (string)(lista[i]), false, EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate);
                    }

                    // This success line is written whenever the branch above did not throw,
                    // whatever its helper returned.
                    if (this.Optiune_FisierLogTxt)
                    {
                        JurnalizeazaOperatie(" " + rm.GetString("Sign_Log") + " " + (string)(lista[i]));
                    }
                    if (this.Optiune_LogInWindowsEvents)
                    {
                        WriteToSystemLog(" " + rm.GetString("Sign_Log") + " " + (string)(lista[i]), EventLogEntryType.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Daca fisierul depaseste dimensiunea maxima, fisierul e gol,
                    // nu se poate salva fisierul semnat sau nu se poate sterge originalul
                    if (ex.Message.Equals("Fisierul e gol") || ex.Message.Equals("Fisierul depaseste dimensiunea maxima") || ex.Message.Equals("Eroare la salvarea documentului semnat") || ex.Message.Equals("Eroare la stergerea fisierului original"))
                    {
                        // The helpers' exceptions are told apart only by their exact message text,
                        // so these strings must match the ones thrown by the helpers. Any other
                        // message is logged as a general signing error.
                        string MesajLog = "";
                        if (ex.Message.Equals("Fisierul e gol"))
                        {
                            MesajLog = rm.GetString("File_is_Empty");
                        }
                        else if (ex.Message.Equals("Fisierul depaseste dimensiunea maxima"))
                        {
                            MesajLog = rm.GetString("File_is_Too_Large");
                        }
                        else if (ex.Message.Equals("Eroare la salvarea documentului semnat"))
                        {
                            MesajLog = rm.GetString("File_Not_Saved");
                        }
                        else if (ex.Message.Equals("Eroare la stergerea fisierului original"))
                        {
                            MesajLog = rm.GetString("File_Not_Deleted");
                        }
                        if (this.Optiune_LogEroriApp)
                        {
                            if (this.Optiune_FisierLogTxt)
                            {
                                JurnalizeazaOperatie(" ERROR " + MesajLog + " " + (string)(lista[i]));
                            }
                            if (this.Optiune_LogInWindowsEvents)
                            {
                                WriteToSystemLog(MesajLog + " " + (string)(lista[i]), EventLogEntryType.Error);
                            }
                        }
                    }
                    else
                    {
                        if (this.Optiune_LogEroriSemnare)
                        {
                            if (this.Optiune_FisierLogTxt)
                            {
                                JurnalizeazaOperatie(" ERROR " + rm.GetString("Error_Sign") + " " + (string)(lista[i]));
                            }
                            if (this.Optiune_LogInWindowsEvents)
                            {
                                WriteToSystemLog(rm.GetString("Error_Sign") + " " + (string)(lista[i]), EventLogEntryType.Error);
                            }
                        }
                    }
                    // The full exception goes to log4net whichever branch was taken above.
                    this.log.Error("", ex);
                    // Pun fisierul in folderul de erori
                    try
                    {
                        // Errors lies inside the output folder, which Start keeps outside the
                        // input tree, so moved files are never listed again.
                        if (!System.IO.Directory.Exists(Output_Directory + "\\Errors"))
                        {
                            System.IO.Directory.CreateDirectory(Output_Directory + "\\Errors");
                        }
                        // A file that fails is moved out of the input tree into Output\Errors, so
                        // the next tick does not retry it. The folder is flat, so files with the
                        // same name from different subfolders collide here.
                        String calea_fisierului_cu_eroare = Output_Directory + "\\Errors\\" + EasySign.PKCS7.PKCS7_Helper.NumeFisier((string)(lista[i]));
                        if (System.IO.File.Exists(calea_fisierului_cu_eroare))
                        {
                            // On a name clash the file's last access time is added to the name,
                            // for example "a_2020-01-02-03-04-05_.pdf". If that name also exists,
                            // the Move throws and the file stays in the input folder.
                            String Data_Mod_Fisier = System.IO.File.GetLastAccessTime((string)(lista[i])).ToString("yyyy-MM-dd-HH-mm-ss");
                            String[] Nume_Extensie = EasySign.PKCS7.PKCS7_Helper.NumeSiExtensieFisier((string)(lista[i]));

                            calea_fisierului_cu_eroare = Output_Directory + "\\Errors\\" + Nume_Extensie[0] + "_" + Data_Mod_Fisier + "_." + Nume_Extensie[1];
                        }
                        System.IO.File.Move((string)(lista[i]), calea_fisierului_cu_eroare);
                        // The .error file sits next to the moved file and holds only the exception
                        // message. If ScrieEroare fails, it throws again into the catch below, so
                        // the move has already happened.
                        ScrieEroare(calea_fisierului_cu_eroare + ".error", ex.Message);
                    }
                    catch (Exception ex2)
                    {
                        // If the move itself failed, the file stays in the input tree and is
                        // picked up again on a later tick. Either way, only a log entry is
                        // written.
                        if (this.Optiune_LogEroriApp)
                        {
                            if (this.Optiune_FisierLogTxt)
                            {
                                JurnalizeazaOperatie(" ERROR " + rm.GetString("Error_Build_OutputErrors") + " " + (string)(lista[i]));
                            }
                            if (this.Optiune_LogInWindowsEvents)
                            {
                                WriteToSystemLog(rm.GetString("Error_Build_OutputErrors") + " " + (string)(lista[i]), EventLogEntryType.Error);
                            }
                        }
                        this.log.Error("", ex2);
                    }
                }
            }
		}

		/// <summary>
		/// Returns true when iesire lies outside intrare. Adding the separator to both sides stops
		/// a sibling with a shared prefix from matching. For example, C:\in with C:\input checks
		/// whether "C:\input\" starts with "C:\in\", which it does not, so the result is true.
		/// C:\in with C:\in\out gives false.
		/// </summary>
		private Boolean VerificaCaIesireaNuEInIntrare(string intrare, string iesire)
		{
			// Toate caile vor fi de modul c:\\abc\\def\\ghk
            String Separator = "\\";

			// The output is refused only when it is the input folder or lies inside it.
			return !(iesire + Separator).StartsWith(intrare + Separator, StringComparison.Ordinal);
		}

		private string ConstruiesteCaleFisierIesire(string intrare, string cale_intrare, string cale_iesire)
		{
			// Only the last segment of this split is used, as the output file name.
			String[] NumeFisierIntrare = intrare.Split('\\');
			// The input root plus a backslash is stripped to get the relative path. Every level
			// except the file name is then recreated under the output root. For example,
			// In\a\b\f.txt becomes Out\a\b\f.txt, and Out\a and Out\a\b are created on demand.
			String RestIntrare = intrare.Replace(cale_intrare + "\\", "");
			String[] Cai_Intermediare = RestIntrare.Split('\\');

			// The loop stops one short of the end, so the file name itself never becomes a folder.
			// A file directly in the input root gives one segment, so no folders are created.
			String Iesire_Temporar = cale_iesire + "\\";

			for (int i = 0; i < Cai_Intermediare.Length - 1; i++)
			{
				Iesire_Temporar = Iesire_Temporar + Cai_Intermediare[i] + "\\";
				if (!Directory.Exists(Iesire_Temporar))
				{
					Directory.CreateDirectory(Iesire_Temporar);
				}
			}
			return Iesire_Temporar + NumeFisierIntrare[NumeFisierIntrare.Length - 1];
		}

		/// <summary>
		/// Appends one timestamped line to the day's text log in the Logs folder under the user's
		/// local application data, creating the folder and the file when they are missing. Each
		/// call opens and closes the file. Callers start mesaj with a space, because it follows the
		/// timestamp directly.
		/// </summary>
		private void JurnalizeazaOperatie(string mesaj)
		{
			StreamWriter a_Fisier_Log;

            DateTime zi = DateTime.Today;

            // DateTime.Today has no time part, so the name always ends in 00-00-00. The result is
            // one log file per day, which is appended to.
            string dmy = zi.ToString("yyyy-MM-dd-HH-mm-ss");

			if (!Directory.Exists(Application.LocalUserAppDataPath + "\\Logs"))
			{
				Directory.CreateDirectory(Application.LocalUserAppDataPath + "\\Logs");
			}

			// Deschidem un fisier pentru log pentru
			// scrierea mesajelor de eroare
            String Nume_Fisier_Logs = "Directory_Seal_Log_" + dmy + ".log";


            // Either branch leaves a writer positioned at the end of the day's file.
            if (File.Exists(Application.LocalUserAppDataPath + "\\Logs\\" + Nume_Fisier_Logs))
			{
                a_Fisier_Log = File.AppendText(Application.LocalUserAppDataPath + "\\Logs\\" + Nume_Fisier_Logs);
			}
			else
			{
                a_Fisier_Log = File.CreateText(Application.LocalUserAppDataPath + "\\Logs\\" + Nume_Fisier_Logs);
			}

			// Scrierea mesajului de log
			a_Fisier_Log.WriteLine("Time :" + System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + mesaj);
			a_Fisier_Log.Close();
		}

		/// <summary>
		/// Writes text as the whole content of fisier. File.CreateText replaces any earlier note
		/// with the same name.
		/// </summary>
		private void ScrieEroare(string fisier, string text)
		{
			try
			{
				StreamWriter a_Fisier;
				a_Fisier = File.CreateText(fisier);
				a_Fisier.WriteLine(text);
				a_Fisier.Flush();
				a_Fisier.Close();
			}
			catch (Exception ex)
			{
				this.log.Error("", ex);
				// The error is thrown again with an empty message, so the caller's catch logs
				// Error_Build_OutputErrors.
				throw new Exception("");
			}
		}

		/// <summary>
		/// Writes one entry to the Windows Application event log. Callers pass Information for
		/// start, stop and success, and Error for failures.
		/// </summary>
		public void WriteToSystemLog(string mesaj, EventLogEntryType tip)
		{
			try
			{
				// Writing needs the event source "EasySign Directory Seal" to exist or be
				// creatable. A failure is only logged to log4net.
				using (EventLog El = new EventLog("Application"))
				{
					El.Source = "EasySign Directory Seal";
					El.WriteEntry(mesaj, tip);
				}
			}
			catch (Exception ex)
			{
				this.log.Error("", ex);
			}
		}

        /// <summary>
        /// Loads the personal store into SystemStore and binds cmbCertificate to a table of labels
        /// and store indexes, with a blank first row. The first certificate that matches the
        /// expected issuer and serial is preselected and the combo is locked.
        /// </summary>
        private void GetCertificatesList()
        {
            cmbCertificate.Items.Clear();

            // The finally makes sure EndUpdate runs even if Clear or Add throws.
            SystemStore.SystemStores.BeginUpdate();
            try
            {
                SystemStore.SystemStores.Clear();
                // Only the current user's "MY" personal store is loaded.
                SystemStore.SystemStores.Add("MY");
            }
            finally
            {
                SystemStore.SystemStores.EndUpdate();
            }


            // Value holds the store index, and Selected marks a row for the automatic selection
            // below.
            DataTable CertificatesTable = new DataTable();
            CertificatesTable.Columns.Add("Text", System.Type.GetType("System.String"));
            CertificatesTable.Columns.Add("Value", System.Type.GetType("System.Int32"));
            CertificatesTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));

            DataRow EmptyRow;
            // The blank row always comes first, so index 0 and value -1 both mean that no
            // certificate was chosen.
            EmptyRow = CertificatesTable.NewRow();
            EmptyRow["Text"] = "";
            EmptyRow["Value"] = -1;
            EmptyRow["Selected"] = false;
            CertificatesTable.Rows.Add(EmptyRow);

            try
            {
                if (SystemStore.Count > 0)
                {
                    TElX509Certificate Certificate;
                    DataRow Row;

                    for (int i = 0; i < SystemStore.Count; i++)
                    {
                        Certificate = SystemStore.get_Certificates(i);


                        Row = CertificatesTable.NewRow();

                        // This placeholder text is always overwritten by the line that follows.
                        Row["Text"] = rm.GetString("Unidentified");


                        // For example, a 25-character subject CN becomes its first 17 characters
                        // plus "...", 20 in total, and a 12-character CN gets 8 trailing spaces.
                        Row["Text"] = Certificate.SubjectName.CommonName;
                        // The subject CN is padded or cut to exactly 20 characters. That way the
                        // issuer names line up in the monospaced combo, and the whole text is
                        // capped at 50.
                        if (Row["Text"].ToString().Length > 20)
                        {
                            Row["Text"] = Row["Text"].ToString().Substring(0, 17) + "...";
                        }
                        else
                        {
                            for (int j = Row["Text"].ToString().Length; j < 20; j++)
                            {
                                Row["Text"] += " ";
                            }
                        }

                        // The issuer CN is appended, or the issuer's organisational unit when the
                        // CN is empty.
                        if (!Certificate.IssuerName.CommonName.Equals("")) Row["Text"] += Certificate.IssuerName.CommonName;
                        else Row["Text"] += Certificate.IssuerName.OrganizationUnit;

                        // For example, 20 characters plus a 35-character issuer gives 55, which is
                        // cut to 47 characters plus "...".
                        if (Row["Text"].ToString().Length > 50)
                        {
                            Row["Text"] = Row["Text"].ToString().Substring(0, 47) + "...";
                        }

                        // Daca emitentul si seria certificatului corespund celor asteptate
                        if ((Certificate.IssuerName.CommonName.ToLower().IndexOf(_ApplicationData.Certificate_Issuer.ToString().ToLower()) >= 0) && ((EasySign.PKCS7.PKCS7_Helper.BytesToHex(Certificate.SerialNumber).ToLower()).Equals(_ApplicationData.Certificate_SN.ToString().ToLower())))
                        {
                            // The issuer test is a case-insensitive substring match. The serial,
                            // written as hex, must match the expected one exactly apart from case.
                            Row["Selected"] = true;
                        }
                        else
                        {
                            Row["Selected"] = false;
                        }
                        // For example, if store entries 0 and 1 are expired and entry 2 is valid,
                        // entry 2 becomes table row 1 with Value 2.
                        Row["Value"] = i;
                        DateTime Time_Stamp_Validitate = Certificate.ValidTo;
                        TimeSpan Diferenta = (Time_Stamp_Validitate - DateTime.Now.ToUniversalTime());
                        // A certificate is listed only if it is still valid, compared in UTC, and
                        // can sign. The row index and the store index therefore drift apart.
                        if ((Diferenta > new TimeSpan(0, 0, 0, 0)) && (Certificate.CanSign == true)) CertificatesTable.Rows.Add(Row);
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure, the full exception is shown in a message box, and an error row
                // with value -1 is added after any rows already added.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                DataRow NoCertRow;
                NoCertRow = CertificatesTable.NewRow();
                NoCertRow["Text"] = rm.GetString("Error_Load_List");
                NoCertRow["Value"] = -1;
                NoCertRow["Selected"] = false;
                CertificatesTable.Rows.Add(NoCertRow);
                this.log.Error("", ex);
            }
            cmbCertificate.BeginUpdate();
            // DataSource is cleared before Items.Clear, because the items of a combo bound to a
            // data source cannot be cleared directly.
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();
            cmbCertificate.DataSource = CertificatesTable;
            cmbCertificate.DisplayMember = "Text";
            cmbCertificate.ValueMember = "Value";
            int Index = 0;
            try
            {
                // Picks the first row marked Selected. If there is none, Index stays 0, the blank
                // row.
                for (int i = 0; i < CertificatesTable.Rows.Count; i++)
                {
                    if (Convert.ToBoolean(CertificatesTable.Rows[i]["Selected"].ToString()))
                    {
                        Index = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.Error("", ex);
            }
            cmbCertificate.SelectedIndex = Index;
            // Index 0 is the blank row, so the combo stays editable unless a certificate was
            // matched automatically.
            if (Index > 0)
            {
                cmbCertificate.Enabled = false;
            }
            cmbCertificate.EndUpdate();
        }

        /// <summary>
        /// Arms Main_Timer from the track bar and logs the start. If anything here throws, the
        /// error is logged, but Directory_Seal_Started stays true from Application_Start_Click.
        /// </summary>
        private void Start()
        {
            try
            {
                // Stabilire interval operatie
                if (licentaFull)
                {
                    // With the full licence the track bar maximum is 120 * 60 = 7200 and each step
                    // is half a second, so the period runs from 500 ms up to 3,600,000 ms (one
                    // hour).
                    Main_Timer.Interval = (Interval_Track_Bar.Value) * 500;
                }
                else
                {
                    // Without the full licence each step is 30 seconds, so the track bar range
                    // 1..120 gives 30 s up to 3600 s. For example, a value of 4 gives 120000 ms.
                    Main_Timer.Interval = (Interval_Track_Bar.Value) * 30000;
                }

                // Stabilire retriggering sa se porneasca
                Main_Timer.AutoReset = true;
                // AutoReset true makes the ticks repeat. Work still stops the timer during each
                // cycle and starts it again afterwards.
                Main_Timer.Enabled = true;
                // Pornire aplicatie
                Main_Timer.Start();

                // Daca a fost selectata optiunea de Jurnalizare
                // se jurnalizeaza evenimentul de pornire aplicatie
                if (this.Optiune_LogStartStop)
                {
                    // The start entry records both folders and the signing certificate's subject
                    // CN, e-mail, issuer CN and hex serial.
                    String Mesaj = " " + rm.GetString("Start_Application") + " " + rm.GetString("Input_Directory") + this.Imput_Directory + "; " + rm.GetString("Output_Directory") + " " + this.Output_Directory + "; " + rm.GetString("Certificate") + " " + SigningCertificate.SubjectName.CommonName + " " + SigningCertificate.SubjectName.EMailAddress + "; Issuer: " + SigningCertificate.IssuerName.CommonName + "; SN: " + EasySign.PKCS7.PKCS7_Helper.BytesToHex(SigningCertificate.SerialNumber);

                    if (this.Optiune_FisierLogTxt)
                    {
                        JurnalizeazaOperatie(Mesaj);
                    }
                    if (this.Optiune_LogInWindowsEvents)
                    {
                        WriteToSystemLog(Mesaj, EventLogEntryType.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Daca exista erori la pornirea aplicatiei
                // si e selctat in optiuni jurnalizarea erorilor
                // se va jurnaliza acel eveniment
                if (this.Optiune_LogEroriApp)
                {
                    if (this.Optiune_FisierLogTxt)
                    {
                        JurnalizeazaOperatie(" ERROR " + rm.GetString("Error_Start_Application"));
                    }
                    if (this.Optiune_LogInWindowsEvents)
                    {
                        WriteToSystemLog(rm.GetString("Error_Start_Application"), EventLogEntryType.Error);
                    }
                }
                this.log.Error("", ex);
            }
        }

		private string TimeIntervalToString()
		{
			if (licentaFull)
			{
				// With the full licence each step is half a second, so a value of 7 shows as
				// "3.5". It must stay in step with the * 500 used in Start.
				return (((double)(Interval_Track_Bar.Value) * 0.5)).ToString();
			}
			else
			{
                // This shows minutes and seconds, not a decimal. For example, a value of 3 gives
                // 90 s, which shows as "1.30", and a value of 4 shows as "2.00". It must stay in
                // step with the multiplier used in Start.
                string TimeInterval = (Interval_Track_Bar.Value * 30 / 60).ToString() + ".";
				// The seconds part can only be 0 or 30, because each step is 30 s.
				if ((Interval_Track_Bar.Value * 30 % 60).ToString().Equals("0"))
				{
					TimeInterval += "00";
				}
				else
				{
                    TimeInterval += (Interval_Track_Bar.Value * 30 % 60).ToString();
				}
				return TimeInterval;
			}
		}

		private void Directory_Seal_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing is blocked while the watch runs. The user has to press Stop first, and Stop
			// clears the flag.
			if (this.Directory_Seal_Started == true)
			{
				FMessage frmMessage = new FMessage(rm.GetString("Error_Close_SealApplication"), "Accepta");
				frmMessage.ShowDialog();
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Runs on every change of the box, including the one made in Load from the saved settings.
		/// Clearing the box sets both timestamp flags back to false.
		/// </summary>
		private void chkTimestamp_CheckedChanged(object sender, EventArgs e)
		{
			if (chkTimestamp.Checked == true)
			{
				// The PDF timestamp follows the checkbox alone. The PKCS#7 timestamp also needs
				// the "EasySign Time Stamp" licence row.
				Optiune_Rimestamp_PDF = true;
				try
				{
					string App_De_Verificat;
					Boolean Optiune_Valida = false;
					// If reading the licence table fails, only the PKCS#7 timestamp is turned off.
					// The PDF flag set above stays true.
					for (int i = 0; i < _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; i++)
					{
						App_De_Verificat = _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[i]["APLICATIE"].ToString();
						if (App_De_Verificat.Equals("EasySign Time Stamp"))
						{
							Optiune_Valida = true;
							break;
						}
					}
					if (Optiune_Valida)
					{
						Optiune_Timestamp_PKCS7 = true;
					}
					else
					{
						Optiune_Timestamp_PKCS7 = false;
					}
				}
				catch (Exception ex)
				{
					Optiune_Timestamp_PKCS7 = false;
					this.log.Error("", ex);
				}
			}
			else
			{
				Optiune_Rimestamp_PDF = Optiune_Timestamp_PKCS7 = false;
			}
		}


		/// <summary>
		/// Loads the resource set for the configured language and overwrites the designer texts and
		/// tooltips. The Stop button and the notify icon keep their designer texts.
		/// </summary>
		private void InitializeLanguageManager()
		{
            this.rm = CApplication.InitializaLanguageManager(EasySign.Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());

            this.lblInputFile.Text = rm.GetString("lblInput");
            this.lblOutputFile.Text = rm.GetString("lblOutput");
            this.lblCertificat.Text = rm.GetString("lblCertificate");
            this.lblInterval.Text = rm.GetString("lblInterval");
            this.lblOptiuni.Text = rm.GetString("lblOptions");
            this.chkLogTXT.Text = rm.GetString("lblTextLogType");
            this.chkLogWindowsEvents.Text = rm.GetString("lblWindowsEventsLog");
            this.chkCosemnare.Text = rm.GetString("lblCosign");
            this.chkTimestamp.Text = rm.GetString("lblTimestamp");
            this.Application_Start.Text = rm.GetString("btnStart");
            this.btnInchide.Text = rm.GetString("btnClose");

            Main_Tool_Tip.SetToolTip(this.lblInputFile, rm.GetString("ttlblInput"));
            Main_Tool_Tip.SetToolTip(this.txtImputFile, rm.GetString("tttxtInput"));
            Main_Tool_Tip.SetToolTip(this.btnInputFile, rm.GetString("ttbtnInput"));
            Main_Tool_Tip.SetToolTip(this.lblOutputFile, rm.GetString("ttlblOutput"));
            Main_Tool_Tip.SetToolTip(this.txtOutputFile, rm.GetString("tttxtOutput"));
            Main_Tool_Tip.SetToolTip(this.btnOutputFile, rm.GetString("ttbtnOutput"));
            Main_Tool_Tip.SetToolTip(this.lblCertificat, rm.GetString("ttlblCertificateSign"));
            Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString("ttbtnCetificate"));
            Main_Tool_Tip.SetToolTip(this.lblInterval, rm.GetString("ttlblInterval"));
            Main_Tool_Tip.SetToolTip(this.Application_Start, rm.GetString("ttbtnStartSign"));
            Main_Tool_Tip.SetToolTip(this.Application_Hide, rm.GetString("ttbtnHide"));
            Main_Tool_Tip.SetToolTip(this.btnInchide, rm.GetString("ttbtnCloseApp"));
		}

	}
}
