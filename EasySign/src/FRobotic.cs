/*
 * Runs a form that polls an input folder and signs every file found under it with a certificate
 * picked from the current user's personal store, placing each result at the matching relative path
 * under an output folder. Start checks the folders and the certificate, signs a dummy text, and
 * then starts a timer. Each tick starts a worker thread that runs Work, which collects the files,
 * orders them by last-access time and signs one capped batch through PKCS7_Helper. Files that fail
 * are moved into an Errors subfolder together with a note. Robotic_Started is the shared flag that
 * locks the controls and refuses closing while signing runs. With the two-folder constructor the
 * form signs a single batch and closes instead of polling.
 */
namespace EasySign {
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Resources;
    using System.Windows.Forms;
    using System.IO;	// Input - Output files
    using System.Data;	// DataSet, DataRow, DataColum,DataTable
    using System.Text;
    using log4net;
  
    using System.Reflection;
    using System.Diagnostics;
    using System.Threading;

    using System.Timers;

    using SBX509;
    using SBWinCertStorage;
    using SBConstants;

    using EasySign.PKCS7;

    /// <summary>
    /// All state lives on this form. The UI thread and the worker thread started by the timer both
    /// read the folder fields, the certificate and the option flags.
    /// </summary>
    public class FRobotic : System.Windows.Forms.Form {
     
		/// <summary>
		/// Leaves _ApplicationData at its field default and takes both folders from the saved
		/// settings in FRobotic_Load.
		/// </summary>
		public  FRobotic(){
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, because it sets text, tooltips and the banner on
			// controls created there, and it assigns rm, which every later message uses.
			InitializeLanguageManager();

            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
        }

        /// <summary>
        /// Same as the default constructor, but with caller-supplied application data, which drives
        /// silent mode, the maximum file size and the certificate preselection.
        /// </summary>
        public FRobotic(ApplicationData ApplicationData){
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitializeLanguageManager();

            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");

            _ApplicationData = ApplicationData;
		}

		/// <summary>
		/// This constructor fixes both folders and locks the folder buttons and the slider.
		/// ApelatPtIE makes FRobotic_Load skip the saved settings, and it makes Start sign one batch
		/// and close.
		/// </summary>
		public FRobotic(ApplicationData ApplicationData, string Input_Directory, string Output_Directory) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitializeLanguageManager();

            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
            
            _ApplicationData = ApplicationData;

			// The chained assignment stores the full path both in the field and in the text box,
			// unshortened, until an Enter or Leave event reformats it.
			txtImputFile.Text = Imput_Directory = Input_Directory;
			txtOutputFile.Text = this.Output_Directory = Output_Directory;
			// The folder buttons stay locked for the life of the form.
			// Refresh_Controls_Enable_State unlocks them only after Robotic_Started has been
			// cleared, and in this mode Start closes the form straight away.
			btnInputFile.Enabled = false;
			btnOutputFile.Enabled = false;
			Interval_Track_Bar.Enabled = false;

			ApelatPtIE = true;
			// Raises the per-batch cap from its default of 5, because this mode signs only one
			// batch.
			NUMAR_OPERATII = 10;
		}
		
		//
		// Clean up any resources being used.
		//
		protected override void Dispose( bool Disposing ) {
			// Disposing is true for an explicit Dispose call and false from a finalizer. The
			// designer components are released only in the first case.
			if (Disposing){
				if (components != null)
					components.Dispose();
			}
			base.Dispose(Disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FRobotic));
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
			this.stbMain.Location = new System.Drawing.Point(0, 390);
			this.stbMain.Name = "stbMain";
			this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
			this.stbMain.ShowPanels = true;
			this.stbMain.Size = new System.Drawing.Size(582, 25);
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
			this.grpMain.Size = new System.Drawing.Size(582, 390);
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
			this.Application_Hide.Location = new System.Drawing.Point(379, 350);
			this.Application_Hide.Name = "Application_Hide";
			this.Application_Hide.Size = new System.Drawing.Size(36, 35);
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
			this.btnInchide.Location = new System.Drawing.Point(422, 350);
			this.btnInchide.Name = "btnInchide";
			this.btnInchide.Size = new System.Drawing.Size(144, 35);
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
			this.pnlMain.Location = new System.Drawing.Point(14, 17);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(554, 324);
			this.pnlMain.TabIndex = 0;
			// 
			// chkTimestamp
			// 
			this.chkTimestamp.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.chkTimestamp.Location = new System.Drawing.Point(80, 259);
			this.chkTimestamp.Name = "chkTimestamp";
			this.chkTimestamp.Size = new System.Drawing.Size(187, 20);
			this.chkTimestamp.TabIndex = 9;
			this.chkTimestamp.Text = "Adauga marca temporala";
			this.chkTimestamp.CheckedChanged += new System.EventHandler(this.chkTimestamp_CheckedChanged);
			// 
			// chkLogWindowsEvents
			// 
			this.chkLogWindowsEvents.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.chkLogWindowsEvents.Location = new System.Drawing.Point(334, 236);
			this.chkLogWindowsEvents.Name = "chkLogWindowsEvents";
			this.chkLogWindowsEvents.Size = new System.Drawing.Size(202, 21);
			this.chkLogWindowsEvents.TabIndex = 8;
			this.chkLogWindowsEvents.Text = "Jurnalizare Windows Events";
			// 
			// chkLogTXT
			// 
			this.chkLogTXT.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.chkLogTXT.Checked = true;
			this.chkLogTXT.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkLogTXT.Location = new System.Drawing.Point(188, 236);
			this.chkLogTXT.Name = "chkLogTXT";
			this.chkLogTXT.Size = new System.Drawing.Size(139, 21);
			this.chkLogTXT.TabIndex = 7;
			this.chkLogTXT.Text = "Jurnalizare tip text";
			// 
			// chkCosemnare
			// 
			this.chkCosemnare.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.chkCosemnare.Location = new System.Drawing.Point(80, 236);
			this.chkCosemnare.Name = "chkCosemnare";
			this.chkCosemnare.Size = new System.Drawing.Size(101, 21);
			this.chkCosemnare.TabIndex = 6;
			this.chkCosemnare.Text = "Cosemnare";
			// 
			// lblOptiuni
			// 
			this.lblOptiuni.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblOptiuni.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblOptiuni.ForeColor = System.Drawing.Color.DarkRed;
			this.lblOptiuni.Location = new System.Drawing.Point(1, 234);
			this.lblOptiuni.Name = "lblOptiuni";
			this.lblOptiuni.Size = new System.Drawing.Size(72, 46);
			this.lblOptiuni.TabIndex = 24;
			this.lblOptiuni.Text = "Optiuni";
			// 
			// lblOptiuniB
			// 
			this.lblOptiuniB.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblOptiuniB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblOptiuniB.ForeColor = System.Drawing.Color.DarkRed;
			this.lblOptiuniB.Location = new System.Drawing.Point(73, 234);
			this.lblOptiuniB.Name = "lblOptiuniB";
			this.lblOptiuniB.Size = new System.Drawing.Size(479, 46);
			this.lblOptiuniB.TabIndex = 25;
			this.lblOptiuniB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblInterval_Valoare
			// 
			this.lblInterval_Valoare.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblInterval_Valoare.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblInterval_Valoare.ForeColor = System.Drawing.Color.DarkRed;
			this.lblInterval_Valoare.Location = new System.Drawing.Point(495, 197);
			this.lblInterval_Valoare.Name = "lblInterval_Valoare";
			this.lblInterval_Valoare.Size = new System.Drawing.Size(58, 23);
			this.lblInterval_Valoare.TabIndex = 10;
			this.lblInterval_Valoare.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblInterval
			// 
			this.lblInterval.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblInterval.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblInterval.ForeColor = System.Drawing.Color.DarkRed;
			this.lblInterval.Location = new System.Drawing.Point(1, 197);
			this.lblInterval.Name = "lblInterval";
			this.lblInterval.Size = new System.Drawing.Size(72, 23);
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
			this.Interval_Track_Bar.Location = new System.Drawing.Point(73, 199);
			this.Interval_Track_Bar.Maximum = 120;
			this.Interval_Track_Bar.Minimum = 1;
			this.Interval_Track_Bar.Name = "Interval_Track_Bar";
			this.Interval_Track_Bar.Size = new System.Drawing.Size(420, 21);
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
			this.pcbBanner.Size = new System.Drawing.Size(554, 69);
			this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pcbBanner.TabIndex = 0;
			this.pcbBanner.TabStop = false;
			// 
			// lblInputFile
			// 
			this.lblInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblInputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblInputFile.ForeColor = System.Drawing.Color.DarkRed;
			this.lblInputFile.Location = new System.Drawing.Point(1, 82);
			this.lblInputFile.Name = "lblInputFile";
			this.lblInputFile.Size = new System.Drawing.Size(72, 24);
			this.lblInputFile.TabIndex = 0;
			this.lblInputFile.Text = "D. Intrare";
			this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Main_Tool_Tip.SetToolTip(this.lblInputFile, "Directorul de intrare");
			// 
			// txtImputFile
			// 
			this.txtImputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.txtImputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
			this.txtImputFile.Location = new System.Drawing.Point(73, 84);
			this.txtImputFile.Name = "txtImputFile";
			this.txtImputFile.ReadOnly = true;
			this.txtImputFile.Size = new System.Drawing.Size(450, 24);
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
			this.btnInputFile.Location = new System.Drawing.Point(522, 84);
			this.btnInputFile.Name = "btnInputFile";
			this.btnInputFile.Size = new System.Drawing.Size(30, 23);
			this.btnInputFile.TabIndex = 1;
			this.Main_Tool_Tip.SetToolTip(this.btnInputFile, "Apasa pentru a selecta directorul de intrare");
			this.btnInputFile.Click += new System.EventHandler(this.btnInputFile_Click);
			// 
			// txtOutputFile
			// 
			this.txtOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.txtOutputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
			this.txtOutputFile.Location = new System.Drawing.Point(73, 121);
			this.txtOutputFile.Name = "txtOutputFile";
			this.txtOutputFile.ReadOnly = true;
			this.txtOutputFile.Size = new System.Drawing.Size(450, 24);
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
			this.btnOutputFile.Location = new System.Drawing.Point(523, 121);
			this.btnOutputFile.Name = "btnOutputFile";
			this.btnOutputFile.Size = new System.Drawing.Size(30, 23);
			this.btnOutputFile.TabIndex = 2;
			this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, "Apasa pentru a selecta directorul de iesire");
			this.btnOutputFile.Click += new System.EventHandler(this.btnOutputFile_Click);
			// 
			// lblCertificat
			// 
			this.lblCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblCertificat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblCertificat.ForeColor = System.Drawing.Color.DarkRed;
			this.lblCertificat.Location = new System.Drawing.Point(1, 157);
			this.lblCertificat.Name = "lblCertificat";
			this.lblCertificat.Size = new System.Drawing.Size(72, 26);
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
			this.cmbCertificate.Location = new System.Drawing.Point(73, 157);
			this.cmbCertificate.Name = "cmbCertificate";
			this.cmbCertificate.Size = new System.Drawing.Size(450, 25);
			this.cmbCertificate.TabIndex = 3;
			// 
			// btnVCertificat
			// 
			this.btnVCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnVCertificat.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnVCertificat.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat.Image")));
			this.btnVCertificat.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnVCertificat.Location = new System.Drawing.Point(523, 159);
			this.btnVCertificat.Name = "btnVCertificat";
			this.btnVCertificat.Size = new System.Drawing.Size(30, 23);
			this.btnVCertificat.TabIndex = 4;
			this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
			this.btnVCertificat.Click += new System.EventHandler(this.btnVCertificat_Click);
			// 
			// lblOutputFile
			// 
			this.lblOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblOutputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblOutputFile.ForeColor = System.Drawing.Color.DarkRed;
			this.lblOutputFile.Location = new System.Drawing.Point(1, 121);
			this.lblOutputFile.Name = "lblOutputFile";
			this.lblOutputFile.Size = new System.Drawing.Size(72, 23);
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
			this.lblIntergab_B.Location = new System.Drawing.Point(73, 197);
			this.lblIntergab_B.Name = "lblIntergab_B";
			this.lblIntergab_B.Size = new System.Drawing.Size(428, 23);
			this.lblIntergab_B.TabIndex = 8;
			// 
			// Application_Start
			// 
			this.Application_Start.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.Application_Start.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Application_Start.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.Application_Start.Image = ((System.Drawing.Image)(resources.GetObject("Application_Start.Image")));
			this.Application_Start.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Application_Start.Location = new System.Drawing.Point(264, 350);
			this.Application_Start.Name = "Application_Start";
			this.Application_Start.Size = new System.Drawing.Size(108, 35);
			this.Application_Start.TabIndex = 0;
			this.Application_Start.Text = "Start";
			this.Application_Start.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Main_Tool_Tip.SetToolTip(this.Application_Start, "Apasa pentru a porni procesul de semnare");
			this.Application_Start.Click += new System.EventHandler(this.Application_Start_Click);
			// 
			// Application_Stop
			// 
			this.Application_Stop.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.Application_Stop.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Application_Stop.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.Application_Stop.Image = ((System.Drawing.Image)(resources.GetObject("Application_Stop.Image")));
			this.Application_Stop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Application_Stop.Location = new System.Drawing.Point(265, 350);
			this.Application_Stop.Name = "Application_Stop";
			this.Application_Stop.Size = new System.Drawing.Size(108, 35);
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
			this.Main_Notify_Icon.BalloonTipText = "EasySign Robotic s-a mutat in system tray!";
			this.Main_Notify_Icon.BalloonTipTitle = "ATENTIE!";
			this.Main_Notify_Icon.Icon = ((System.Drawing.Icon)(resources.GetObject("Main_Notify_Icon.Icon")));
			this.Main_Notify_Icon.Text = "EasySign ( Robotic )";
			this.Main_Notify_Icon.DoubleClick += new System.EventHandler(this.Main_Notify_Icon_DoubleClick);
			// 
			// Main_Timer
			// 
			this.Main_Timer.Interval = 1000;
			this.Main_Timer.SynchronizingObject = this;
			this.Main_Timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Main_Timer_Elapsed);
			// 
			// FRobotic
			// 
			this.AcceptButton = this.Application_Start;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnInchide;
			this.ClientSize = new System.Drawing.Size(582, 415);
			this.Controls.Add(this.grpMain);
			this.Controls.Add(this.stbMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(600, 462);
			this.MinimumSize = new System.Drawing.Size(600, 462);
			this.Name = "FRobotic";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EasySign ( Robotic )";
			this.Closed += new System.EventHandler(this.FRobotic_Closed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FRobotic_FormClosing);
			this.Load += new System.EventHandler(this.FRobotic_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FRobotic_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FRobotic_KeyUp);
			((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
			this.grpMain.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Interval_Track_Bar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Main_Timer)).EndInit();
			this.ResumeLayout(false);

		}
		#region Constants

		/// <summary>
		/// Read once from the settings when the form is built. ConstruiesteIesirea passes them to
		/// SignPDFFile as height first, then width.
		/// </summary>
		private readonly int Widget_Width = EasySign.Properties.Settings.Default.PDFSig_Widget_Width;
		private readonly int Widget_Height = EasySign.Properties.Settings.Default.PDFSig_Widget_Height;

		#endregion

		#region Members

		/// <summary>
		/// Holds only the most recent thread started by the timer. Both stop handlers abort this
		/// one thread.
		/// </summary>
		private System.Threading.Thread Worker;

		/// <summary>
		/// Set only by the two-folder constructor. It decides whether Load reads the saved
		/// settings, whether settings are saved on exit, and whether Start signs once or polls.
		/// </summary>
		private bool ApelatPtIE = false;
		/// <summary>
		/// PDFs get the PDF signing path only while this is true. Load sets it.
		/// </summary>
		private bool SemnarePDF = false;

		/// <summary>
		/// Selects the timer scale in Start and in TimeIntervalToString: 500 ms per slider step
		/// when true, 30 s per step otherwise.
		/// </summary>
		private bool licentaFull = false;

		/// <summary>
		/// Chosen in Application_Start_Click and then read by the worker thread for every file in
		/// the batch.
		/// </summary>
		private TElX509Certificate SigningCertificate;

        /// <summary>
        /// Cosign, text log and Windows log are copied from their checkboxes when Start is pressed.
        /// The two timestamp flags follow chkTimestamp as it changes. The three remaining flags
        /// gate the start/stop log entries, application errors and signing errors.
        /// </summary>
        private bool Optiune_Cosemnare = false;
        private bool Optiune_FisierLogTxt = false;
        private bool Optiune_LogStartStop = true;
        private bool Optiune_LogEroriApp = true;
        private bool Optiune_LogEroriSemnare = true;
        private bool Optiune_LogInWindowsEvents = false;
        private bool Optiune_Timestamp_PKCS7 = false;
        private bool Optiune_Rimestamp_PDF = false;

        /// <summary>
        /// True while Alt is held, tracked through KeyDown and KeyUp. KeyPreview lets the form see
        /// these keys before the focused control does.
        /// </summary>
        private bool Menu_Key = false;
        /// <summary>
        /// Drives Refresh_Controls_Enable_State and the close check in FRobotic_FormClosing.
        /// </summary>
        private bool Robotic_Started = false;
		/// <summary>
		/// Created in Load before the combo box is filled. Each combo Value is an index into this
		/// store's list.
		/// </summary>
		private TElWinCertStorage	SystemStore;
		private	ResourceManager		rm;

		/// <summary>
		/// Filled in Load unless the direct-connection setting is on, and passed unchanged to every
		/// signing call.
		/// </summary>
		private string Proxy_IP = "";
        private string Proxy_Port = "";
        private string Proxy_Username = "";
        private string Proxy_Password = "";

        /// <summary>
        /// Replaced by the value passed to the second and third constructors.
        /// </summary>
        private ApplicationData _ApplicationData = new ApplicationData(true);

        /// <summary>
        /// Full paths. The text boxes show them shortened, lower-cased or masked, so signing always
        /// reads these fields and never the text boxes.
        /// </summary>
        private string Imput_Directory = "";
        private string Output_Directory = "";

		/// <summary>
		/// Assigned in Load after the log4net configuration.
		/// </summary>
		protected ILog log;

		/// <summary>
		/// The most files one call to ConstruiesteIesirea signs. The rest stay in the input folder
		/// for later ticks.
		/// </summary>
		private int NUMAR_OPERATII = 5;
		#endregion

		private StatusBarPanel stpMain;
		private GroupBox grpMain;
		private Button Application_Start;
		private PictureBox pcbBanner;
		private Panel pnlMain;
		private StatusBar stbMain;
		private NotifyIcon Main_Notify_Icon;
		private IContainer components;
		private ToolTip Main_Tool_Tip;
		private System.Timers.Timer Main_Timer;
		private FolderBrowserDialog Output_Folder;
		private System.ComponentModel.Container Components;
		private TextBox txtImputFile;
		private TextBox txtOutputFile;
		private Button btnInputFile;
		private Button btnOutputFile;
		private Label lblInputFile;
		private Label lblOutputFile;
		private Label lblCertificat;
		private ComboBox cmbCertificate;
		private Button btnVCertificat;
		private Button btnInchide;
		private Button Application_Stop;
		private TrackBar Interval_Track_Bar;
		private Label lblInterval;
		private Label lblIntergab_B;
		private Label lblInterval_Valoare;
		private Button Application_Hide;
		private FolderBrowserDialog Imput_Folder;
		private Label lblOptiuni;
		private Label lblOptiuniB;
		private CheckBox chkCosemnare;
		private CheckBox chkLogWindowsEvents;
		private CheckBox chkLogTXT;
		private CheckBox chkTimestamp;

		#region Events

		/// <summary>
		/// Order matters here: logging first, then the slider range, then the saved values, then
		/// the label text, and last the certificate list, which needs SystemStore.
		/// </summary>
		private void FRobotic_Load(object Sender, System.EventArgs E) {
			// The configuration has to be applied before the logger is fetched, so that the logger
			// picks up the configured appenders.
			CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
			log = LogManager.GetLogger(typeof(FRobotic));
			log.Info("EasySign Robotic started.\r\n");

			// This must run exactly once per load, before the saved slider value is restored
			// below. It scales the designer range of 1..120 up to 1..7200. Running it again would
			// multiply the range a second time.
			Interval_Track_Bar.Maximum *= 60;

			try {
				if (!ApelatPtIE) {
					txtImputFile.Text = Imput_Directory = EasySign.Properties.Settings.Default.Directory_Seal_Input_Folder;
					txtOutputFile.Text = Output_Directory = EasySign.Properties.Settings.Default.Directory_Seal_Output_Folder;
					Imput_Folder.SelectedPath = Imput_Directory;
					Output_Folder.SelectedPath = Output_Directory;
					// Restored after the range is scaled, so saved values up to 7200 fit. A value
					// outside the range throws, and the catch below reports it as a corrupt
					// configuration file.
					Interval_Track_Bar.Value = EasySign.Properties.Settings.Default.Directory_Seal_Time_Period;
					chkCosemnare.Checked = EasySign.Properties.Settings.Default.Directory_Seal_Cosign;
					chkLogTXT.Checked = EasySign.Properties.Settings.Default.Directory_Seal_Log_Txt;
					chkLogWindowsEvents.Checked = EasySign.Properties.Settings.Default.Directory_Seal_Log_Windows_Events;
					chkTimestamp.Checked = EasySign.Properties.Settings.Default.Directory_Seal_TimeStamp;
				}

				// The proxy setting from the OS is looked up against a fixed URL. When the proxy
				// returned equals that URL's own host, there is no proxy and both fields are
				// cleared.
				if (!EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy) {
					// The setting is stored as text and is compared with "true" exactly, so a
					// different case counts as false.
					if (EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true")) {
						// Each line queries the system proxy separately for the same address.
						Proxy_IP = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Host;
						Proxy_Port = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Port.ToString();
						if (Proxy_IP.Equals("www.signing-vendor.example")) {
							Proxy_IP = "";
							Proxy_Port = "";
						}
					} else {
						Proxy_IP = EasySign.Properties.Settings.Default.Proxy_IP;
						Proxy_Port = EasySign.Properties.Settings.Default.Proxy_Port;
					}
					Proxy_Username = EasySign.Properties.Settings.Default.Proxy_Username;
					Proxy_Password = EasySign.Properties.Settings.Default.Proxy_Password;
				}
			} catch (Exception Ex) {
				// One catch covers every setting read. Fields after the line that failed keep
				// their earlier values.
				FMessage Message = new FMessage(rm.GetString("Corrupt_ConfigFile"), "Accepta");
				Message.ShowDialog();
				log.Error("Fisierul de configurare este corupt!", Ex);
			}

			// Both flags are set before TimeIntervalToString below, so the first label text
			// already uses the half-second scale.
			SemnarePDF = true;
			licentaFull = true;

			lblInterval_Valoare.Text = TimeIntervalToString();

			// Must exist before GetCertificatesList, which loads the "MY" store into it.
			SystemStore = new TElWinCertStorage();
			GetCertificatesList();
		}

		/// <summary>
		/// Stops the worker and the timer, logs the stop, and saves the settings before exiting.
		/// The flag is cleared first so that FormClosing lets the exit through.
		/// </summary>
		private void btnInchide_Click(object Sender, System.EventArgs E) {
			// The exit path runs the same stop steps as Application_Stop_Click.
			try {
				if (Worker != null)
					Worker.Abort();
			} catch (Exception Ex) {
				log.Error("", Ex);
			}

			Robotic_Started = false;
			Refresh_Controls_Enable_State();

			if (Optiune_LogStartStop) {
				if (Optiune_FisierLogTxt)
					JurnalizeazaOperatie(" " + rm.GetString("Stop_Application"));
				if (Optiune_LogInWindowsEvents)
					WriteToSystemLog(rm.GetString("Stop_Application"), EventLogEntryType.Information);
			}

			// With AutoReset false and Enabled false, no further Elapsed event is raised after the
			// stop.
			Main_Timer.AutoReset = false;
			Main_Timer.Enabled = false;

			if (!ApelatPtIE)
				SaveSettings();

			// Robotic_Started is already false at this point, so the closing check will not cancel
			// the exit.
			Application.Exit();
		}

		/// <summary>
		/// The dialog result is ignored. A Cancel keeps whatever SelectedPath holds, so the first
		/// Cancel reapplies the saved folder, and later ones see the cleared path and change
		/// nothing.
		/// </summary>
		private void btnInputFile_Click(object Sender, System.EventArgs E) {
			Imput_Folder.ShowDialog();
			if (Imput_Folder.SelectedPath != "") {
				Imput_Directory = Imput_Folder.SelectedPath.ToString();
				txtImputFile.Text = ShortPath(Imput_Directory);
				// Cleared so that a later Cancel leaves the chosen folder untouched.
				Imput_Folder.SelectedPath = "";
			}
		}

		private void btnOutputFile_Click(object Sender, System.EventArgs E) {
			// The output folder can be chosen only once an input folder exists in the field.
			if (Imput_Directory != "") {
				Output_Folder.ShowDialog();
				if (Output_Folder.SelectedPath != "") {
					Output_Directory = Output_Folder.SelectedPath.ToString();
					txtOutputFile.Text = ShortPath(Output_Directory);
					Output_Folder.SelectedPath = "";
				}
			} else {
				FMessage Message = new FMessage(rm.GetString("Error_Input_Directory"), "Accepta");
				Message.ShowDialog();
			}
		}

		private void btnVCertificat_Click(object Sender, System.EventArgs E) {
			// A Value of -1 marks the empty placeholder row or the error row. Any other value
			// indexes SystemStore directly.
			if (cmbCertificate.SelectedValue.ToString() != "-1") {
				TElX509Certificate Certificate = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));
				if (Certificate != null) {
					FCertificate CertificateForm = new FCertificate(_ApplicationData, Certificate, this);
					CertificateForm.ShowDialog();
					return;
				}
				FMessage MissingMessage = new FMessage(rm.GetString("Missing_Certificate"), "Accepta");
				MissingMessage.ShowDialog();
				return;
			}
			FMessage Message = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
			Message.ShowDialog();
		}

		/// <summary>
		/// In silent mode the real folder paths are never shown in the text boxes.
		/// </summary>
		private void txtImputFile_Enter(object Sender, System.EventArgs E) {
			// Outside silent mode, focus shows the full path in lower case, and Leave shrinks it
			// again through ShortPath.
			if (_ApplicationData.SilentMode)
				txtImputFile.Text = "...";
			else
				txtImputFile.Text = Imput_Directory.ToLower();
		}

		/// <summary>
		/// Restores the short form, or the mask in silent mode, when focus leaves.
		/// </summary>
		private void txtImputFile_Leave(object Sender, System.EventArgs E) {
			if (_ApplicationData.SilentMode)
				txtImputFile.Text = "...";
			else
				txtImputFile.Text = ShortPath(Imput_Directory);
		}

		/// <summary>
		/// Same as the input box, applied to the output path.
		/// </summary>
		private void txtOutputFile_Enter(object Sender, System.EventArgs E) {
			if (_ApplicationData.SilentMode)
				txtOutputFile.Text = "...";
			else
				txtOutputFile.Text = Output_Directory.ToLower();
		}

		/// <summary>
		/// Same as the input box, applied to the output path.
		/// </summary>
		private void txtOutputFile_Leave(object Sender, System.EventArgs E) {
			if (_ApplicationData.SilentMode)
				txtOutputFile.Text = "...";
			else
				txtOutputFile.Text = ShortPath(Output_Directory);
		}

		/// <summary>
		/// "Menu" is the key name .NET uses for Alt. Releasing Alt ends the Alt+X combination.
		/// </summary>
		private void FRobotic_KeyUp(object Sender, KeyEventArgs E) {
			if (E.KeyCode.ToString() == "Menu")
				Menu_Key = false;
		}

		/// <summary>
		/// Alt held down together with X exits at once, without the stop logging or the settings
		/// save.
		/// </summary>
		private void FRobotic_KeyDown(object Sender, KeyEventArgs E) {
			// Only the Alt key sets the flag, so X pressed alone does nothing here.
			if (E.KeyCode.ToString() == "Menu")
				Menu_Key = true;

			if (Menu_Key && E.KeyCode.ToString() == "X")
				Application.Exit();
		}

		/// <summary>
		/// Runs on every close that is not cancelled. A failed save is only logged.
		/// </summary>
		private void FRobotic_Closed(object Sender, System.EventArgs E) {
			try {
				if (!ApelatPtIE)
					SaveSettings();
			} catch (Exception Ex) {
				log.Error("", Ex);
			}
		}

		private void pcbBanner_Click(object Sender, System.EventArgs E) {
		}

		/// <summary>
		/// Shows the hidden form again and removes the tray icon that Application_Hide_Click
		/// displayed.
		/// </summary>
		private void Main_Notify_Icon_DoubleClick(object sender, System.EventArgs e) {
			Main_Notify_Icon.Visible = false;
			base.Show();
		}

		/// <summary>
		/// Every tick runs Work on a new STA thread. The STA apartment lets the signing library
		/// show its dialogs, such as a PIN prompt, from that thread. Work stops the timer first, so
		/// ticks do not pile up while a batch is running.
		/// </summary>
		private void Main_Timer_Elapsed(object Sender, ElapsedEventArgs E) {
			// The timer's SynchronizingObject is the form, so this handler runs on the UI thread,
			// and only Work moves off it. Each tick replaces Worker with the new thread.
			Worker = new System.Threading.Thread(new ThreadStart(Work));
			Worker.SetApartmentState(ApartmentState.STA);
			Worker.Start();
		}

		/// <summary>
		/// The checks run in order, and the first one that fails shows its message and returns
		/// before any state changes.
		/// </summary>
		private void Application_Start_Click(object sender, System.EventArgs e) {
			// Index 0 is the empty placeholder row added by GetCertificatesList, so it counts as
			// no selection, as does the error row (Value -1) of a list that failed to load.
			if (cmbCertificate.SelectedIndex == 0 || cmbCertificate.SelectedIndex == -1 || Convert.ToInt32(cmbCertificate.SelectedValue) == -1) {
				FMessage Message = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
				Message.ShowDialog();
				return;
			}

			// SelectedValue is the index in SystemStore, not the index in the combo box. Expired
			// or non-signing certificates are left out of the list, so the two indexes differ.
			SigningCertificate = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));

			if (!Directory.Exists(Imput_Directory)) {
				FMessage Message = new FMessage(rm.GetString("Error_InputDirectory_NotExist"), "Accepta");
				Message.ShowDialog();
				return;
			}
			// Both folders are checked here and again at the start of every Work run, because they
			// can disappear while polling.
			if (!Directory.Exists(Output_Directory)) {
				FMessage Message = new FMessage(rm.GetString("Error_OutputDirectory_NotExist"), "Accepta");
				Message.ShowDialog();
				return;
			}
			if (Imput_Directory.Equals(Output_Directory)) {
				FMessage Message = new FMessage(rm.GetString("Error_InputOutputDirectory_Identical"), "Accepta");
				Message.ShowDialog();
				return;
			}
			// For example, input C:\In with output C:\In\Out is refused, while output C:\Input is
			// accepted.
			if (!VerificaCaIesireaNuEInIntrare(Imput_Directory, Output_Directory)) {
				FMessage Message = new FMessage(rm.GetString("Error_InputOutputDirectory_Subdirectory"), "Accepta");
				Message.ShowDialog();
				return;
			}
			// A timestamp cannot be requested without a server address in the settings.
			if (chkTimestamp.Checked && EasySign.Properties.Settings.Default.Timestamp_Server.Equals("")) {
				FMessage Message = new FMessage(rm.GetString("Sign_Missing_Timestamp"), "Accepta");
				Message.ShowDialog();
				return;
			}

			// Copied at Start because the checkboxes are disabled while running, so the worker
			// always sees the values from this moment.
			Optiune_Cosemnare = chkCosemnare.Checked;
			Optiune_FisierLogTxt = chkLogTXT.Checked;
			Optiune_LogInWindowsEvents = chkLogWindowsEvents.Checked;

			// signing a dummy text forces the PIN prompt before the process starts
			if (PKCS7_Helper.SignBytes("fortare cerere pin", "", SigningCertificate, EasySign.Properties.Settings.Default.Signature_Hash_Algorithm) == "")
				return;

			// Locks every input control before the first batch, so neither the folders nor the
			// certificate can change while files are being signed.
			Robotic_Started = true;
			Refresh_Controls_Enable_State();

			// In this mode the form signs a single batch at once and closes, without starting the
			// timer. NUMAR_OPERATII is 10 here, set in the constructor, so at most 10 files are
			// signed.
			if (ApelatPtIE) {
				ArrayList Files = new ArrayList();
				// Same collect, sort and sign sequence as Work, run once on the UI thread.
				CautaFisiere(Imput_Directory, Files);
				SorteazaLista(Files);
				ConstruiesteIesirea(Files);
				// Cleared before Close so that FRobotic_FormClosing lets the form close.
				Robotic_Started = false;
				Close();
				return;
			}

			// In polling mode Start only arms the timer. The first batch runs when the first
			// interval elapses.
			Start();
		}

		/// <summary>
		/// Work also calls this after an error, through BeginInvoke on the form's thread.
		/// </summary>
		private void Application_Stop_Click(object sender, System.EventArgs e) {
			// Aborting an idle or finished thread is harmless here, and any exception from Abort
			// is only logged.
			try {
				if (Worker != null)
					Worker.Abort();
			} catch (Exception Ex) {
				log.Error("", Ex);
			}

			Robotic_Started = false;
			Refresh_Controls_Enable_State();

			if (Optiune_LogStartStop) {
				if (Optiune_FisierLogTxt)
					JurnalizeazaOperatie(" " + rm.GetString("Stop_Application"));
				if (Optiune_LogInWindowsEvents)
					WriteToSystemLog(rm.GetString("Stop_Application"), EventLogEntryType.Information);
			}

			// With AutoReset false and Enabled false, no later tick starts a new worker.
			Main_Timer.AutoReset = false;
			Main_Timer.Enabled = false;
		}

		/// <summary>
		/// Keeps the label in step with the slider. The value itself is read again when Start
		/// computes the interval.
		/// </summary>
		private void Interval_Track_Bar_Scroll(object sender, System.EventArgs e) {
			lblInterval_Valoare.Text = TimeIntervalToString();
		}

		/// <summary>
		/// The message is shown before the form hides. Double-clicking the tray icon brings the
		/// form back.
		/// </summary>
		private void Application_Hide_Click(object sender, System.EventArgs e) {
			FMessage Message = new FMessage(rm.GetString("Move_To_Tray"), "Accepta");
			Message.ShowDialog();
			Main_Notify_Icon.Visible = true;
			Main_Notify_Icon.ShowBalloonTip(500);
			this.Hide();
		}

		/// <summary>
		/// Closing is refused while signing is running. The user has to press Stop or Inchide
		/// first, and those clear Robotic_Started.
		/// </summary>
		private void FRobotic_FormClosing(object sender, FormClosingEventArgs e) {
			// A close that starts while the form is hidden still shows this message and is
			// cancelled.
			if (Robotic_Started) {
				FMessage Message = new FMessage(rm.GetString("Error_Close_SealApplication"), "Accepta");
				Message.ShowDialog();
				e.Cancel = true;
			}
		}

		/// <summary>
		/// A single checkbox controls both the PDF timestamp flag and the PKCS#7 timestamp flag.
		/// </summary>
		private void chkTimestamp_CheckedChanged(object sender, System.EventArgs e) {
			// Both flags are read when each file is signed, so the checkbox controls PDF and
			// PKCS#7 timestamps alike.
			Optiune_Rimestamp_PDF = Optiune_Timestamp_PKCS7 = chkTimestamp.Checked;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Save persists the user settings and Reload reads them back from storage.
		/// </summary>
		private void SaveSettings() {
			// Saves the full paths and the raw slider value, not the text box contents.
			EasySign.Properties.Settings.Default.Directory_Seal_Input_Folder = Imput_Directory;
			EasySign.Properties.Settings.Default.Directory_Seal_Output_Folder = Output_Directory;
			EasySign.Properties.Settings.Default.Directory_Seal_Time_Period = Interval_Track_Bar.Value;
			EasySign.Properties.Settings.Default.Directory_Seal_Cosign = chkCosemnare.Checked;
			EasySign.Properties.Settings.Default.Directory_Seal_Log_Txt = chkLogTXT.Checked;
			EasySign.Properties.Settings.Default.Directory_Seal_Log_Windows_Events = chkLogWindowsEvents.Checked;
			EasySign.Properties.Settings.Default.Directory_Seal_TimeStamp = chkTimestamp.Checked;
			EasySign.Properties.Settings.Default.Save();
			EasySign.Properties.Settings.Default.Reload();
		}

		/// <summary>
		/// Shortens paths longer than 50 characters to the first 20 characters, " ... " and the
		/// last 25, all in lower case.
		/// </summary>
		private string ShortPath(string Path) {
			// For example, a 60-character path becomes 20 + 5 + 25 = 50 characters.
			if (Path.Length > 50)
				return Path.Substring(0, 20).ToLower() + " ... " + Path.Substring(Path.Length - 25).ToLower();
			return Path.ToLower();
		}

		/// <summary>
		/// Processes one batch and restarts the timer only if it succeeds. Any exception, including
		/// a missing input or output folder, goes through Application_Stop_Click. That leaves the
		/// process stopped and the controls unlocked.
		/// </summary>
		private void Work() {
			// Runs on a worker thread and owns the whole batch. The timer stays stopped until the
			// batch ends.
			try {
				// Stopped first, so no new tick fires while this batch is running, however long it
				// takes.
				Main_Timer.Stop();

				if (!Directory.Exists(Imput_Directory)) {
					FMessage Message = new FMessage(rm.GetString("Error_InputDirectory_I") + Imput_Directory + rm.GetString("Error_InputDirectory_II"), "Accepta");
					Message.ShowDialog();
					// The throw sends control to the catch below, which logs the error and stops
					// polling.
					throw new Exception("!");
				}
				if (!Directory.Exists(Output_Directory)) {
					FMessage Message = new FMessage(rm.GetString("Error_OutputDirectory_I") + Output_Directory + rm.GetString("Error_InputDirectory_II"), "Accepta");
					Message.ShowDialog();
					throw new Exception("!");
				}

				// The file list is built fresh on every run, so files added or removed between
				// ticks are seen at once.
				ArrayList Files = new ArrayList();
				CautaFisiere(Imput_Directory, Files);
				SorteazaLista(Files);
				ConstruiesteIesirea(Files);

				// Reached only when the batch finishes without an uncaught exception. Errors on
				// single files are caught inside ConstruiesteIesirea and do not stop polling.
				Main_Timer.Start();
			} catch (Exception Ex) {
				log.Error("", Ex);
				// Queued on the UI thread, because Application_Stop_Click changes controls and the
				// timer.
				BeginInvoke(new EventHandler(Application_Stop_Click), null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each control gets the opposite of Robotic_Started, except that the Stop button gets the
		/// flag itself. So only one of Start and Stop is visible at a time.
		/// </summary>
		private void Refresh_Controls_Enable_State() {
			Application_Start.Enabled = !Robotic_Started;
			Application_Start.Visible = !Robotic_Started;
			Application_Stop.Enabled = Robotic_Started;
			Application_Stop.Visible = Robotic_Started;
			btnInputFile.Enabled = !Robotic_Started;
			txtImputFile.Enabled = !Robotic_Started;
			btnOutputFile.Enabled = !Robotic_Started;
			txtOutputFile.Enabled = !Robotic_Started;
			cmbCertificate.Enabled = !Robotic_Started;
			Interval_Track_Bar.Enabled = !Robotic_Started;
			lblInterval_Valoare.Enabled = !Robotic_Started;
			btnVCertificat.Enabled = !Robotic_Started;
			chkCosemnare.Enabled = !Robotic_Started;
			chkLogTXT.Enabled = !Robotic_Started;
			chkLogWindowsEvents.Enabled = !Robotic_Started;
			chkTimestamp.Enabled = !Robotic_Started;
		}

		/// <summary>
		/// Depth first: the files of a folder are added before anything from its subfolders.
		/// Forward slashes become backslashes, so that later prefix matching sees one separator.
		/// </summary>
		private void CautaFisiere(string start, ArrayList lista) {
			foreach (string File in Directory.GetFiles(start))
				lista.Add(File.Replace('/', '\\'));

			foreach (string SubDirectory in Directory.GetDirectories(start))
				CautaFisiere(SubDirectory, lista);
		}

		/// <summary>
		/// Sorts by last-access time with adjacent swaps, oldest first.
		/// </summary>
		private void SorteazaLista(ArrayList fisiere) {
			// Runs Count - 1 full passes, each comparing every neighbouring pair. Only a strictly
			// later time swaps, so equal times keep their found order. For example, access times
			// 3, 1, 2 become 1, 3, 2 after the first pass and 1, 2, 3 after the second.
			for (int Pass = 1; Pass < fisiere.Count; Pass++)
			for (int i = 0; i < fisiere.Count - 1; i++) {
				DateTime Current = File.GetLastAccessTime((string)fisiere[i]);
				DateTime Next = File.GetLastAccessTime((string)fisiere[i + 1]);
				if (Current > Next) {
					object Temp = fisiere[i];
					fisiere[i] = fisiere[i + 1];
					fisiere[i + 1] = Temp;
				}
			}
		}

		/// <summary>
		/// Returns null when the logo is turned off or its file is missing, so the PDF signature is
		/// drawn without an image.
		/// </summary>
		private string GetPDFSigLogoFilePath() {
			// Both conditions are checked on each call, so a change to the logo settings applies
			// from the next file on.
			if (EasySign.Properties.Settings.Default.PDFSig_Logo_Is_Used && File.Exists(EasySign.Properties.Settings.Default.PDFSig_Logo_Path))
				return EasySign.Properties.Settings.Default.PDFSig_Logo_Path;
			return null;
		}

		/// <summary>
		/// Signs at most NUMAR_OPERATII files per call, taking them from the front of the list; the
		/// rest wait for later ticks. Each file is handled on its own. A failure moves that file
		/// into Output\Errors and the loop goes on with the next file.
		/// </summary>
		private void ConstruiesteIesirea(ArrayList lista) {
			// For example, 12 files with a cap of 5 sign only the 5 oldest this time.
			int Count = lista.Count > NUMAR_OPERATII ? NUMAR_OPERATII : lista.Count;

			for (int i = 0; i < Count; i++) {
				string InputFile = (string)lista[i];
				// Computed outside the try. A failure while building the path or creating the
				// folders escapes to Work, which stops polling.
				string OutputFile = ConstruiesteCaleFisierIesire(InputFile, Imput_Directory, Output_Directory);

				try {
					// The extension test uses the last three characters of the output path, in
					// any case. A name shorter than three characters throws here and is treated
					// as a failed file.
					if (OutputFile.Substring(OutputFile.Length - 3, 3).ToLower() == "pdf" && SemnarePDF) {
						PKCS7_Helper.SignPDFFile(InputFile, OutputFile, SigningCertificate, Optiune_Rimestamp_PDF,
							Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password,
							EasySign.Properties.Settings.Default.Timestamp_Server,
							EasySign.Properties.Settings.Default.Signature_Hash_Algorithm,
							GetPDFSigLogoFilePath(),
							EasySign.Properties.Settings.Default.PDFSig_Position_First_Page,
							EasySign.Properties.Settings.Default.PDFSig_Position_Last_Page,
							EasySign.Properties.Settings.Default.PDFSig_Position_Left,
							EasySign.Properties.Settings.Default.PDFSig_Position_Up,
							Widget_Height, Widget_Width);
					} else if (OutputFile.Substring(OutputFile.Length - 3, 3).ToLower() == "p7m" && Optiune_Cosemnare) {
						// Co-signing reads the existing p7m as its input. The true flag passed to
						// SalveazaFisierIesireSemnare marks this as the co-sign path, while plain
						// signing passes false.
						PKCS7_Helper.SalveazaFisierIesireSemnare(
							PKCS7_Helper.CoSignFile(InputFile, "", SigningCertificate, Optiune_Timestamp_PKCS7,
								Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password,
								EasySign.Properties.Settings.Default.Timestamp_Server,
								_ApplicationData.MaximumFilesSize,
								EasySign.Properties.Settings.Default.Mod_Compatibil,
								EasySign.Properties.Settings.Default.Signature_Hash_Algorithm),
							OutputFile, InputFile, true,
							EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate);
					} else {
						// The input file's name is passed to SignFile with its content.
						PKCS7_Helper.SalveazaFisierIesireSemnare(
							PKCS7_Helper.SignFile(InputFile, PKCS7_Helper.NumeFisier(InputFile), SigningCertificate, Optiune_Timestamp_PKCS7,
								Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password,
								EasySign.Properties.Settings.Default.Timestamp_Server,
								_ApplicationData.MaximumFilesSize,
								EasySign.Properties.Settings.Default.Mod_Compatibil,
								EasySign.Properties.Settings.Default.Signature_Hash_Algorithm),
							OutputFile, InputFile, false,
							EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate);
					}

					// Success is logged only after the signed result has been saved.
					if (Optiune_FisierLogTxt)
						JurnalizeazaOperatie(" " + rm.GetString("Sign_Log") + " " + InputFile);
					if (Optiune_LogInWindowsEvents)
						WriteToSystemLog(" " + rm.GetString("Sign_Log") + " " + InputFile, EventLogEntryType.Information);
				} catch (Exception Ex) {
					// These four exact message texts are the only ones mapped to specific
					// localized errors. They are controlled by Optiune_LogEroriApp. Any other
					// exception counts as a signing error and is controlled by
					// Optiune_LogEroriSemnare.
					if (Ex.Message.Equals("Fisierul e gol") || Ex.Message.Equals("Fisierul depaseste dimensiunea maxima") || Ex.Message.Equals("Eroare la salvarea documentului semnat") || Ex.Message.Equals("Eroare la stergerea fisierului original")) {
						string ErrorText = "";
						if (Ex.Message.Equals("Fisierul e gol"))
							ErrorText = rm.GetString("File_is_Empty");
						else if (Ex.Message.Equals("Fisierul depaseste dimensiunea maxima"))
							ErrorText = rm.GetString("File_is_Too_Large");
						else if (Ex.Message.Equals("Eroare la salvarea documentului semnat"))
							ErrorText = rm.GetString("File_Not_Saved");
						else if (Ex.Message.Equals("Eroare la stergerea fisierului original"))
							ErrorText = rm.GetString("File_Not_Deleted");

						if (Optiune_LogEroriApp) {
							if (Optiune_FisierLogTxt)
								JurnalizeazaOperatie(" ERROR " + ErrorText + " " + InputFile);
							if (Optiune_LogInWindowsEvents)
								WriteToSystemLog(ErrorText + " " + InputFile, EventLogEntryType.Error);
						}
					} else if (Optiune_LogEroriSemnare) {
						if (Optiune_FisierLogTxt)
							JurnalizeazaOperatie(" ERROR " + rm.GetString("Error_Sign") + " " + InputFile);
						if (Optiune_LogInWindowsEvents)
							WriteToSystemLog(rm.GetString("Error_Sign") + " " + InputFile, EventLogEntryType.Error);
					}
					// Every failure goes to log4net, whatever the option flags say.
					log.Error("", Ex);

					try {
						// Errors sits inside the output folder, which is never inside the input
						// folder, so moved files are not collected again.
						if (!Directory.Exists(Output_Directory + "\\Errors"))
							Directory.CreateDirectory(Output_Directory + "\\Errors");

						string ErrorFile = Output_Directory + "\\Errors\\" + PKCS7_Helper.NumeFisier(InputFile);
						if (File.Exists(ErrorFile)) {
							// The suffix has one-second resolution, so two collisions within the
							// same second give the same name. In that case File.Move throws and
							// the catch below handles it.
							string AccessTime = File.GetLastAccessTime(InputFile).ToString("yyyy-MM-dd-HH-mm-ss");
							string[] NameAndExtension = PKCS7_Helper.NumeSiExtensieFisier(InputFile);
							// The result is the name part, then an underscore, the last-access
							// time, an underscore, a dot and the extension part.
							ErrorFile = Output_Directory + "\\Errors\\" + NameAndExtension[0] + "_" + AccessTime + "_." + NameAndExtension[1];
						}
						// Moving the file takes it out of the input folder, so it is not retried
						// on the next tick.
						File.Move(InputFile, ErrorFile);
						// The note is written next to the moved file, with ".error" added to its
						// name. ScrieEroare rethrows when it fails, so that case ends in the catch
						// below even though the move succeeded.
						ScrieEroare(ErrorFile + ".error", Ex.Message);
					} catch (Exception MoveEx) {
						if (Optiune_LogEroriApp) {
							if (Optiune_FisierLogTxt)
								JurnalizeazaOperatie(" ERROR " + rm.GetString("Error_Build_OutputErrors") + " " + InputFile);
							if (Optiune_LogInWindowsEvents)
								WriteToSystemLog(rm.GetString("Error_Build_OutputErrors") + " " + InputFile, EventLogEntryType.Error);
						}
						log.Error("", MoveEx);
					}
				}
			}
		}

		/// <summary>
		/// The result is false only when the output folder is the input folder or lies inside it.
		/// </summary>
		private bool VerificaCaIesireaNuEInIntrare(string intrare, string iesire) {
			string Separator = "\\";
			intrare = intrare.Replace('/', '\\');
			iesire = iesire.Replace('/', '\\');

			// A trailing separator is added to both paths, so C:\In matches C:\In\Out but not
			// C:\Input. The ordinal comparison is case-sensitive.
			return !(iesire + Separator).StartsWith(intrare + Separator, StringComparison.Ordinal);
		}

		/// <summary>
		/// Mirrors the input subfolder structure under the output folder, creating each folder
		/// along the way. For example, In\a\b\f.pdf becomes Out\a\b\f.pdf. The prefix is removed
		/// with Replace, so the input path must match the file path exactly, including case.
		/// </summary>
		private string ConstruiesteCaleFisierIesire(string intrare, string cale_intrare, string cale_iesire) {
			cale_intrare = cale_intrare.Replace('/', '\\');
			// The last element of the full path is the file name, and it is appended after the
			// folder loop.
			string[] Parts = intrare.Split('\\');
			// After the input prefix is removed, every element but the last is a subfolder to
			// create under the output folder.
			string[] RelativeParts = intrare.Replace(cale_intrare + "\\", "").Split('\\');
			string OutputPath = cale_iesire + "\\";

			// Folders are created here, before any signing, so they remain even when the file
			// fails.
			for (int i = 0; i < RelativeParts.Length - 1; i++) {
				OutputPath = OutputPath + RelativeParts[i] + "\\";
				if (!Directory.Exists(OutputPath))
					Directory.CreateDirectory(OutputPath);
			}

			return OutputPath + Parts[Parts.Length - 1];
		}

		/// <summary>
		/// Writes to one log file per day under the local app data Logs folder. DateTime.Today has
		/// a time of midnight, so the name always ends in "-00-00-00". Each call opens, appends one
		/// line and closes the file.
		/// </summary>
		private void JurnalizeazaOperatie(string mesaj) {
			// Each line is "Time :", then the current time, then the message. Callers start the
			// message with a space.
			StreamWriter Writer;
			string Day = DateTime.Today.ToString("yyyy-MM-dd-HH-mm-ss");
			string LogDirectory = Application.LocalUserAppDataPath + "\\Logs";

			if (!Directory.Exists(LogDirectory))
				Directory.CreateDirectory(LogDirectory);

			string LogFile = LogDirectory + "\\" + "Directory_Seal_Log_" + Day + ".log";
			if (File.Exists(LogFile))
				Writer = File.AppendText(LogFile);
			else
				Writer = File.CreateText(LogFile);

			Writer.WriteLine("Time :" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + mesaj);
			Writer.Close();
		}

		/// <summary>
		/// Any failure is logged and then rethrown, so the caller's move handler reports it.
		/// </summary>
		private void ScrieEroare(string fisier, string text) {
			try {
				// Creates the note file, or overwrites it, and writes the exception message as a
				// single line.
				StreamWriter Writer = File.CreateText(fisier);
				Writer.WriteLine(text);
				Writer.Flush();
				Writer.Close();
			} catch (Exception Ex) {
				log.Error("", Ex);
				// The original exception goes to log4net. The caller sees only an empty message.
				throw new Exception("");
			}
		}

		/// <summary>
		/// Any failure, such as a missing event source or missing rights, is only logged to log4net
		/// and is otherwise ignored.
		/// </summary>
		public void WriteToSystemLog(string mesaj, EventLogEntryType tip) {
			try {
				// Every entry goes to the Application log under the source "EasySign Robotic".
				using (EventLog SystemLog = new EventLog("Application")) {
					SystemLog.Source = "EasySign Robotic";
					SystemLog.WriteEntry(mesaj, tip);
				}
			} catch (Exception Ex) {
				log.Error("", Ex);
			}
		}

		/// <summary>
		/// Fills the combo box from the current user's "MY" store. Row 0 is an empty entry with
		/// Value -1. Only certificates that have not expired (ValidTo compared in UTC) and that can
		/// sign are added.
		/// </summary>
		private void GetCertificatesList() {
			cmbCertificate.Items.Clear();

			// The store's list is swapped between BeginUpdate and EndUpdate, and the finally makes
			// sure EndUpdate runs even when the swap throws.
			SystemStore.SystemStores.BeginUpdate();
			try {
				SystemStore.SystemStores.Clear();
				SystemStore.SystemStores.Add("MY");
			} finally {
				SystemStore.SystemStores.EndUpdate();
			}

			DataTable Certificates = new DataTable();
			Certificates.Columns.Add("Text", typeof(string));
			Certificates.Columns.Add("Value", typeof(int));
			Certificates.Columns.Add("Selected", typeof(bool));

			try {
				DataRow EmptyRow = Certificates.NewRow();
				EmptyRow["Text"] = "";
				EmptyRow["Value"] = -1;
				EmptyRow["Selected"] = false;
				Certificates.Rows.Add(EmptyRow);

				// Iterates the whole store. Rows that fail the validity check are skipped, but the
				// indexes of the kept rows still point at their certificates.
				for (int i = 0; i < SystemStore.Count; i++) {
					TElX509Certificate Certificate = SystemStore.get_Certificates(i);
					DataRow Row = Certificates.NewRow();

					// The layout is the subject CN padded or cut to 20 characters, followed by the
					// issuer. The whole text is then capped at 50 characters, for example 47
					// characters plus "...".
					string Text = Certificate.SubjectName.CommonName ?? "";
					// For example, a 25-character CN becomes 17 characters plus "...", and an
					// 8-character CN is padded to 20. With the fixed-width font, the issuer names
					// then line up.
					if (Text.Length > 20)
						Text = Text.Substring(0, 17) + "...";
					else
						Text = Text.PadRight(20);

					// An issuer without a CN shows its organizational unit instead.
					if (!Certificate.IssuerName.CommonName.Equals(""))
						Text += Certificate.IssuerName.CommonName;
					else
						Text += Certificate.IssuerName.OrganizationUnit;

					if (Text.Length > 50)
						Text = Text.Substring(0, 47) + "...";

					Row["Text"] = Text;

					// Preselects the certificate whose issuer CN contains the configured issuer
					// and whose hex serial number equals the configured one. Both checks ignore
					// case. When a match is found, the combo box is locked further down.
					if (Certificate.IssuerName.CommonName.ToLower().IndexOf(_ApplicationData.Certificate_Issuer.ToString().ToLower()) >= 0
						&& PKCS7_Helper.BytesToHex(Certificate.SerialNumber).ToLower().Equals(_ApplicationData.Certificate_SN.ToString().ToLower()))
						Row["Selected"] = true;
					else
						Row["Selected"] = false;

					Row["Value"] = i;

					// Expiry is compared against the current UTC time, so this assumes ValidTo is
					// in UTC.
					if (Certificate.ValidTo > DateTime.Now.ToUniversalTime() && Certificate.CanSign)
						Certificates.Rows.Add(Row);
				}
			} catch (Exception Ex) {
				using (FMessage Message = new FMessage(rm.GetString("General_Error"), "Accepta")) {
					Message.ShowDialog();
				}
				// On any failure the list holds the placeholder row plus an error row with Value
				// -1. That makes the Start check refuse to run.
				DataRow ErrorRow = Certificates.NewRow();
				ErrorRow["Text"] = rm.GetString("Error_Load_List");
				ErrorRow["Value"] = -1;
				ErrorRow["Selected"] = false;
				Certificates.Rows.Add(ErrorRow);
				log.Error("", Ex);
			}

			cmbCertificate.BeginUpdate();
			// The data source is removed first, because Items cannot be cleared while the combo
			// box is bound.
			cmbCertificate.DataSource = null;
			cmbCertificate.Items.Clear();
			cmbCertificate.DataSource = Certificates;
			cmbCertificate.DisplayMember = "Text";
			cmbCertificate.ValueMember = "Value";

			// The first row marked Selected wins. With no match, row 0, the empty placeholder, is
			// selected.
			int SelectedIndex = 0;
			try {
				for (int i = 0; i < Certificates.Rows.Count; i++) {
					if (Convert.ToBoolean(Certificates.Rows[i]["Selected"].ToString())) {
						SelectedIndex = i;
						break;
					}
				}
			} catch (Exception Ex) {
				log.Error("", Ex);
			}

			cmbCertificate.SelectedIndex = SelectedIndex;
			// A preselected certificate locks the combo box, so the user cannot switch away from
			// it.
			if (SelectedIndex > 0)
				cmbCertificate.Enabled = false;
			cmbCertificate.EndUpdate();
		}

		/// <summary>
		/// Starts the repeating timer and logs the start. The interval is Value * 500 ms, so after
		/// the maximum is scaled to 7200, the slider spans 0.5 s to 3600 s. For example, a value of
		/// 120 gives 60000 ms. The other branch uses 30000 ms per step.
		/// </summary>
		private void Start() {
			try {
				// The interval is set before the timer is enabled, so the first tick already uses
				// the new value.
				if (licentaFull)
					Main_Timer.Interval = Interval_Track_Bar.Value * 500d;
				else
					Main_Timer.Interval = Interval_Track_Bar.Value * 30000d;

				// AutoReset keeps the timer repeating, although Work stops it during each batch
				// and restarts it afterwards.
				Main_Timer.AutoReset = true;
				Main_Timer.Enabled = true;
				Main_Timer.Start();

				if (Optiune_LogStartStop) {
					// The start entry records both folders, the signer's CN and email, the issuer
					// CN and the hex serial number.
					string Message = " " + rm.GetString("Start_Application") + " "
						+ rm.GetString("Input_Directory") + Imput_Directory + "; "
						+ rm.GetString("Output_Directory") + " " + Output_Directory + "; "
						+ rm.GetString("Certificate") + " " + SigningCertificate.SubjectName.CommonName + " " + SigningCertificate.SubjectName.EMailAddress
						+ "; Issuer: " + SigningCertificate.IssuerName.CommonName
						+ "; SN: " + PKCS7_Helper.BytesToHex(SigningCertificate.SerialNumber);

					if (Optiune_FisierLogTxt)
						JurnalizeazaOperatie(Message);
					if (Optiune_LogInWindowsEvents)
						WriteToSystemLog(Message, EventLogEntryType.Information);
				}
			} catch (Exception Ex) {
				// A failure here is logged, but Robotic_Started stays set, so the Stop button is
				// still needed to unlock the controls.
				if (Optiune_LogEroriApp) {
					if (Optiune_FisierLogTxt)
						JurnalizeazaOperatie(" ERROR " + rm.GetString("Error_Start_Application"));
					if (Optiune_LogInWindowsEvents)
						WriteToSystemLog(rm.GetString("Error_Start_Application"), EventLogEntryType.Error);
				}
				log.Error("", Ex);
			}
		}

		/// <summary>
		/// Formats the slider value for the label using the same scale as Start. With licentaFull
		/// set, the result is Value * 0.5; for example, 120 gives "60" and 3 gives "1.5". The other
		/// branch prints whole units and a remainder, so 3 gives "1.30".
		/// </summary>
		private string TimeIntervalToString() {
			if (licentaFull) {
				// For example, the default value 1 shows "0.5".
				return (Interval_Track_Bar.Value * 0.5).ToString();
			}

			// Integer arithmetic: for example, value 4 gives 120 / 60 = 2 with remainder 0, which
			// prints "2.00".
			string Result = (Interval_Track_Bar.Value * 30 / 60).ToString() + ".";
			if ((Interval_Track_Bar.Value * 30 % 60).ToString().Equals("0"))
				Result += "00";
			else
				Result += (Interval_Track_Bar.Value * 30 % 60).ToString();
			return Result;
		}

		private void InitializeLanguageManager() {
			// The language comes from the settings, and every message on this form is looked up
			// through rm.
			rm = CApplication.InitializaLanguageManager(EasySign.Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());

			pcbBanner.Image = (Image)rm.GetObject("pcbBanner");

			lblInputFile.Text = rm.GetString("lblInput");
			lblOutputFile.Text = rm.GetString("lblOutput");
			lblCertificat.Text = rm.GetString("lblCertificate");
			lblInterval.Text = rm.GetString("lblInterval");
			lblOptiuni.Text = rm.GetString("lblOptions");
			chkLogTXT.Text = rm.GetString("lblTextLogType");
			chkLogWindowsEvents.Text = rm.GetString("lblWindowsEventsLog");
			chkCosemnare.Text = rm.GetString("lblCosign");
			chkTimestamp.Text = rm.GetString("lblTimestamp");
			Application_Start.Text = rm.GetString("btnStart");
			btnInchide.Text = rm.GetString("btnClose");

			Main_Tool_Tip.SetToolTip(lblInputFile, rm.GetString("ttlblInput"));
			Main_Tool_Tip.SetToolTip(txtImputFile, rm.GetString("tttxtInput"));
			Main_Tool_Tip.SetToolTip(btnInputFile, rm.GetString("ttbtnInput"));
			Main_Tool_Tip.SetToolTip(lblOutputFile, rm.GetString("ttlblOutput"));
			Main_Tool_Tip.SetToolTip(txtOutputFile, rm.GetString("tttxtOutput"));
			Main_Tool_Tip.SetToolTip(btnOutputFile, rm.GetString("ttbtnOutput"));
			Main_Tool_Tip.SetToolTip(lblCertificat, rm.GetString("ttlblCertificateSign"));
			Main_Tool_Tip.SetToolTip(btnVCertificat, rm.GetString("ttbtnCetificate"));
			Main_Tool_Tip.SetToolTip(lblInterval, rm.GetString("ttlblInterval"));
			Main_Tool_Tip.SetToolTip(Application_Start, rm.GetString("ttbtnStartSign"));
			Main_Tool_Tip.SetToolTip(Application_Hide, rm.GetString("ttbtnHide"));
			Main_Tool_Tip.SetToolTip(btnInchide, rm.GetString("ttbtnCloseApp"));
		}

		#endregion
	}
}
