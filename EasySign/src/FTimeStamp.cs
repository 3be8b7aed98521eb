/*
 * Adds a timestamp-server token to a document, either inside a chosen signature of a .p7m/.p7s CMS
 * file or as a separate CMS file for any other input. Load reads the server URL, proxy and
 * revocation settings into fields and fills in any preset paths. Choosing or presetting a signed
 * file runs Verify, which parses it, validates its signatures, fills OTable and the signer
 * certificate store, and records the first problem in _Error_Message. The stamp button checks the
 * paths, _Error_Message and the server URL, hashes either the selected signer's signature value or
 * the whole file, asks TimeStamp_Helper for the token and writes the result, going through a
 * temporary file when the target exists. The list row, the signer index in the file and the
 * certificate store index are assumed to line up, so Verify must have run on the current input
 * before stamping or viewing certificates.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Reflection;
using log4net;
using SBPKCS7;
using SBPKCS7Utils;
using SBUtils;
using SBCustomCertStorage;
using SBX509;
using SBCMS;
using SBHashFunction;
using SBPKICommon;
using SBCryptoProv;
using SBStrUtils;
using System.Net;
using System.Data;
using EasySign.PKCS7;

namespace EasySign
{
	/// <summary>
	/// Handlers share state through the fields below rather than parameters. The working order is
	/// constructor, then Load, then Verify for a signed input, then the stamp click.
	/// </summary>
	public class FTimeStamp : System.Windows.Forms.Form
	{
        private System.Windows.Forms.StatusBarPanel stpMain;
		private System.Windows.Forms.StatusBar stbMain;
		private System.Windows.Forms.OpenFileDialog ofdOpen;
		private System.Windows.Forms.SaveFileDialog sfdSave;
		private System.Windows.Forms.GroupBox group;
		private System.Windows.Forms.Button btnInchide;
		private System.Windows.Forms.Button btnSemneaza;
		private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Label lblInputFile;
        private System.Windows.Forms.TextBox txtInputFile;
        private System.Windows.Forms.Button btnInputFile;
        private System.Windows.Forms.TextBox txtOutputFile;
        private System.Windows.Forms.Button btnOutputFile;
        private System.Windows.Forms.Label lblOutputFile;
        private System.Windows.Forms.ListBox lsbSemnatari;
		private System.Windows.Forms.Button btnVCertificat_Semnatar;
        private System.Windows.Forms.Button btnVCertificat_TSA;
		private System.Windows.Forms.PictureBox pcbBanner;
        private System.Windows.Forms.Label lblTS;
        private System.Windows.Forms.Label lblData;
        private System.Windows.Forms.Label lblCI;
        private System.Windows.Forms.Label lblCV;
        private System.Windows.Forms.Label lblCR;
        private System.Windows.Forms.Label lblSemnatari;
        private System.Windows.Forms.ToolTip Main_Tool_Tip;
		/// <summary>
		/// Container that owns the tool tip, so Dispose releases the tool tip along with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Used only by Verify, to let the user point at the original content when the loaded
        /// signature is detached.
        /// </summary>
        private OpenFileDialog ofdChooseSignedFile;

        /// <summary>
        /// Verify appends one signer certificate per signature that passed validation, in signature
        /// order. It is cleared whenever a new input file is picked, so its indexes restart at 0
        /// for the new file.
        /// </summary>
        private SBCustomCertStorage.TElMemoryCertStorage Certificate_Semnatari;
        /// <summary>
        /// Created in both constructors and cleared together with Certificate_Semnatari when a new
        /// input file is picked.
        /// </summary>
        private SBCustomCertStorage.TElMemoryCertStorage Certificate_TSA;

        /// <summary>
        /// Holds the CMS message parsed by the latest Verify call. It is null until Verify has
        /// opened a file, and each call replaces it with a new instance.
        /// </summary>
        private SBCMS.TElSignedCMSMessage Verificator;

        /// <summary>
        /// Empty proxy fields stand for a direct connection. Load fills them from settings, and
        /// they are passed unchanged to TimeStamp_Helper and to the revocation checks in Verify.
        /// </summary>
        private String Proxy_IP = "";
        private String Proxy_Port = "";
        private String Proxy_Username = "";
        private String Proxy_Password = "";

        /// <summary>
        /// Set in Load from a string setting and passed only to the download variant of the CRL
        /// check.
        /// </summary>
        private bool ForceCRLDownload;
        /// <summary>
        /// An empty value makes Verify download CRLs; a non-empty value makes it read CRLs from
        /// this directory instead.
        /// </summary>
        private String CRL_Directory = "";

        /// <summary>
        /// Rows are bound to lsbSemnatari, one per signature. The columns are added in Load, so
        /// Verify, which clears and refills the rows, must not run before Load.
        /// </summary>
        private DataTable OTable = new DataTable();

        /// <summary>
        /// Empty means the current input may be stamped. Verify resets it and sets it on the first
        /// failure; an unsigned input clears it in btnInputFile_Click.
        /// </summary>
        private String _Error_Message = "";

        /// <summary>
        /// Every user message and localized caption is fetched through this manager with GetString
        /// or GetObject.
        /// </summary>
        System.Resources.ResourceManager rm;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container Components = null;

        /// <summary>
        /// Holds the input and output paths, the silent-mode flag and a State text. The handlers
        /// read and write its paths directly, so it is the single source for which files are used.
        /// </summary>
        private ApplicationData _ApplicationData = new ApplicationData(true);
        /// <summary>
        /// Empty until Load reads the setting. btnSemneaza_Click refuses to stamp while it stays
        /// empty.
        /// </summary>
        private String TSSURL = "";

        /// <summary>
        /// Assigned in FTimeStamp_Load, so any logging call before Load would fail on a null
        /// reference.
        /// </summary>
        protected ILog log;
  
        /// <summary>
        /// InitializeComponent must run first because InitializeLanguageManager writes captions and
        /// tool tips onto the controls it creates.
        /// </summary>
        public FTimeStamp()
        {
			InitializeComponent();

            InitializeLanguageManager();

            // The license key is set in both constructors before any SecureBlackbox object is
            // created.
            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");

            // The stores are created after the license key is set, following the rule stated
            // above.
            Certificate_Semnatari = new SBCustomCertStorage.TElMemoryCertStorage();
            Certificate_TSA = new SBCustomCertStorage.TElMemoryCertStorage();
		}

        /// <summary>
        /// This overload takes the caller's ApplicationData, replacing the default one created in
        /// the field initializer, so paths and silent mode come from the caller.
        /// </summary>
        public FTimeStamp( ApplicationData ApplicationData )
        {
            InitializeComponent();

            InitializeLanguageManager();

            // The assignment comes after InitializeLanguageManager, which does not read
            // _ApplicationData, so the caller's object is in place before Load reads the preset
            // paths.
            _ApplicationData = ApplicationData;

            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");

            Certificate_Semnatari = new SBCustomCertStorage.TElMemoryCertStorage();
            Certificate_TSA = new SBCustomCertStorage.TElMemoryCertStorage();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool Disposing )
		{
			// Child components are released only on an explicit Dispose; during finalization only
			// the base class cleanup runs.
			if( Disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( Disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTimeStamp));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.group = new System.Windows.Forms.GroupBox();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblTS = new System.Windows.Forms.Label();
            this.lblData = new System.Windows.Forms.Label();
            this.lblCI = new System.Windows.Forms.Label();
            this.lblCV = new System.Windows.Forms.Label();
            this.lblCR = new System.Windows.Forms.Label();
            this.lblSemnatari = new System.Windows.Forms.Label();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.btnVCertificat_TSA = new System.Windows.Forms.Button();
            this.lsbSemnatari = new System.Windows.Forms.ListBox();
            this.lblInputFile = new System.Windows.Forms.Label();
            this.txtInputFile = new System.Windows.Forms.TextBox();
            this.btnInputFile = new System.Windows.Forms.Button();
            this.txtOutputFile = new System.Windows.Forms.TextBox();
            this.btnOutputFile = new System.Windows.Forms.Button();
            this.lblOutputFile = new System.Windows.Forms.Label();
            this.btnVCertificat_Semnatar = new System.Windows.Forms.Button();
            this.btnInchide = new System.Windows.Forms.Button();
            this.btnSemneaza = new System.Windows.Forms.Button();
            this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
            this.sfdSave = new System.Windows.Forms.SaveFileDialog();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            this.ofdChooseSignedFile = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.group.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).BeginInit();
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
            // group
            // 
            this.group.Controls.Add(this.pnlMain);
            this.group.Controls.Add(this.btnInchide);
            this.group.Controls.Add(this.btnSemneaza);
            this.group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.group.Location = new System.Drawing.Point(0, 0);
            this.group.Name = "group";
            this.group.Size = new System.Drawing.Size(582, 390);
            this.group.TabIndex = 1;
            this.group.TabStop = false;
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.lblTS);
            this.pnlMain.Controls.Add(this.lblData);
            this.pnlMain.Controls.Add(this.lblCI);
            this.pnlMain.Controls.Add(this.lblCV);
            this.pnlMain.Controls.Add(this.lblCR);
            this.pnlMain.Controls.Add(this.lblSemnatari);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.btnVCertificat_TSA);
            this.pnlMain.Controls.Add(this.lsbSemnatari);
            this.pnlMain.Controls.Add(this.lblInputFile);
            this.pnlMain.Controls.Add(this.txtInputFile);
            this.pnlMain.Controls.Add(this.btnInputFile);
            this.pnlMain.Controls.Add(this.txtOutputFile);
            this.pnlMain.Controls.Add(this.btnOutputFile);
            this.pnlMain.Controls.Add(this.lblOutputFile);
            this.pnlMain.Controls.Add(this.btnVCertificat_Semnatar);
            this.pnlMain.Location = new System.Drawing.Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(554, 314);
            this.pnlMain.TabIndex = 10;
            // 
            // lblTS
            // 
            this.lblTS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTS.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTS.ForeColor = System.Drawing.Color.DarkRed;
            this.lblTS.Location = new System.Drawing.Point(229, 164);
            this.lblTS.Name = "lblTS";
            this.lblTS.Size = new System.Drawing.Size(28, 23);
            this.lblTS.TabIndex = 18;
            this.lblTS.Text = "MT";
            this.lblTS.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTS.Visible = false;
            // 
            // lblData
            // 
            this.lblData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblData.ForeColor = System.Drawing.Color.DarkRed;
            this.lblData.Location = new System.Drawing.Point(257, 164);
            this.lblData.Name = "lblData";
            this.lblData.Size = new System.Drawing.Size(161, 23);
            this.lblData.TabIndex = 17;
            this.lblData.Text = "Data";
            this.lblData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblData.Visible = false;
            // 
            // lblCI
            // 
            this.lblCI.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCI.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCI.Location = new System.Drawing.Point(446, 164);
            this.lblCI.Name = "lblCI";
            this.lblCI.Size = new System.Drawing.Size(27, 23);
            this.lblCI.TabIndex = 16;
            this.lblCI.Text = "CI";
            this.lblCI.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCI.Visible = false;
            // 
            // lblCV
            // 
            this.lblCV.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCV.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCV.Location = new System.Drawing.Point(418, 164);
            this.lblCV.Name = "lblCV";
            this.lblCV.Size = new System.Drawing.Size(28, 23);
            this.lblCV.TabIndex = 13;
            this.lblCV.Text = "CV";
            this.lblCV.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCV.Visible = false;
            // 
            // lblCR
            // 
            this.lblCR.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCR.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCR.Location = new System.Drawing.Point(473, 164);
            this.lblCR.Name = "lblCR";
            this.lblCR.Size = new System.Drawing.Size(49, 23);
            this.lblCR.TabIndex = 14;
            this.lblCR.Text = "CR";
            this.lblCR.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCR.Visible = false;
            // 
            // lblSemnatari
            // 
            this.lblSemnatari.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSemnatari.ForeColor = System.Drawing.Color.DarkRed;
            this.lblSemnatari.Location = new System.Drawing.Point(0, 164);
            this.lblSemnatari.Name = "lblSemnatari";
            this.lblSemnatari.Size = new System.Drawing.Size(229, 23);
            this.lblSemnatari.TabIndex = 15;
            this.lblSemnatari.Text = "Semnatari";
            this.lblSemnatari.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblSemnatari.Visible = false;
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
            this.pcbBanner.TabIndex = 10;
            this.pcbBanner.TabStop = false;
            // 
            // btnVCertificat_TSA
            // 
            this.btnVCertificat_TSA.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat_TSA.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat_TSA.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat_TSA.Image")));
            this.btnVCertificat_TSA.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat_TSA.Location = new System.Drawing.Point(523, 185);
            this.btnVCertificat_TSA.Name = "btnVCertificat_TSA";
            this.btnVCertificat_TSA.Size = new System.Drawing.Size(30, 23);
            this.btnVCertificat_TSA.TabIndex = 5;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat_TSA, "Apasa pentru a vedea marca temporala a semnaturii selectate");
            this.btnVCertificat_TSA.Visible = false;
            this.btnVCertificat_TSA.Click += new System.EventHandler(this.btnVCertificat_TSA_Click);
            // 
            // lsbSemnatari
            // 
            this.lsbSemnatari.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lsbSemnatari.Font = new System.Drawing.Font("Courier New", 9F);
            this.lsbSemnatari.ItemHeight = 17;
            this.lsbSemnatari.Location = new System.Drawing.Point(0, 187);
            this.lsbSemnatari.Name = "lsbSemnatari";
            this.lsbSemnatari.ScrollAlwaysVisible = true;
            this.lsbSemnatari.Size = new System.Drawing.Size(522, 72);
            this.lsbSemnatari.TabIndex = 3;
            this.lsbSemnatari.Visible = false;
            // 
            // lblInputFile
            // 
            this.lblInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblInputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblInputFile.Location = new System.Drawing.Point(1, 81);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(72, 23);
            this.lblInputFile.TabIndex = 0;
            this.lblInputFile.Text = "Document";
            this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtInputFile
            // 
            this.txtInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtInputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtInputFile.Location = new System.Drawing.Point(73, 81);
            this.txtInputFile.Name = "txtInputFile";
            this.txtInputFile.ReadOnly = true;
            this.txtInputFile.Size = new System.Drawing.Size(450, 24);
            this.txtInputFile.TabIndex = 0;
            this.txtInputFile.TabStop = false;
            this.txtInputFile.Enter += new System.EventHandler(this.txtImputFile_Enter);
            this.txtInputFile.Leave += new System.EventHandler(this.txtImputFile_Leave);
            // 
            // btnInputFile
            // 
            this.btnInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInputFile.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnInputFile.Image")));
            this.btnInputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnInputFile.Location = new System.Drawing.Point(523, 81);
            this.btnInputFile.Name = "btnInputFile";
            this.btnInputFile.Size = new System.Drawing.Size(30, 23);
            this.btnInputFile.TabIndex = 1;
            this.Main_Tool_Tip.SetToolTip(this.btnInputFile, "Apasa pentru a selecta documentul original");
            this.btnInputFile.Click += new System.EventHandler(this.btnInputFile_Click);
            // 
            // txtOutputFile
            // 
            this.txtOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtOutputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtOutputFile.Location = new System.Drawing.Point(73, 118);
            this.txtOutputFile.Name = "txtOutputFile";
            this.txtOutputFile.ReadOnly = true;
            this.txtOutputFile.Size = new System.Drawing.Size(450, 24);
            this.txtOutputFile.TabIndex = 0;
            this.txtOutputFile.TabStop = false;
            this.txtOutputFile.Enter += new System.EventHandler(this.txtOutputFile_Enter);
            this.txtOutputFile.Leave += new System.EventHandler(this.txtOutputFile_Leave);
            // 
            // btnOutputFile
            // 
            this.btnOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOutputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOutputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnOutputFile.Image")));
            this.btnOutputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOutputFile.Location = new System.Drawing.Point(523, 118);
            this.btnOutputFile.Name = "btnOutputFile";
            this.btnOutputFile.Size = new System.Drawing.Size(30, 23);
            this.btnOutputFile.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, "Apasa pentru a selecta unde va fi salvat documentul marcat");
            this.btnOutputFile.Click += new System.EventHandler(this.btnOutputFile_Click);
            // 
            // lblOutputFile
            // 
            this.lblOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOutputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOutputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOutputFile.Location = new System.Drawing.Point(1, 118);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new System.Drawing.Size(72, 23);
            this.lblOutputFile.TabIndex = 0;
            this.lblOutputFile.Text = "D. TS";
            this.lblOutputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnVCertificat_Semnatar
            // 
            this.btnVCertificat_Semnatar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat_Semnatar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat_Semnatar.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat_Semnatar.Image")));
            this.btnVCertificat_Semnatar.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat_Semnatar.Location = new System.Drawing.Point(523, 162);
            this.btnVCertificat_Semnatar.Name = "btnVCertificat_Semnatar";
            this.btnVCertificat_Semnatar.Size = new System.Drawing.Size(30, 23);
            this.btnVCertificat_Semnatar.TabIndex = 4;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat_Semnatar, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat_Semnatar.Visible = false;
            this.btnVCertificat_Semnatar.Click += new System.EventHandler(this.btnVCertificat_Semnatar_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((System.Drawing.Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new System.Drawing.Point(423, 351);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(144, 34);
            this.btnInchide.TabIndex = 6;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // btnSemneaza
            // 
            this.btnSemneaza.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSemneaza.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSemneaza.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnSemneaza.Image = ((System.Drawing.Image)(resources.GetObject("btnSemneaza.Image")));
            this.btnSemneaza.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSemneaza.Location = new System.Drawing.Point(273, 351);
            this.btnSemneaza.Name = "btnSemneaza";
            this.btnSemneaza.Size = new System.Drawing.Size(144, 34);
            this.btnSemneaza.TabIndex = 0;
            this.btnSemneaza.Text = "Marcare";
            this.btnSemneaza.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, "Apasa pentru a marca documentul");
            this.btnSemneaza.Click += new System.EventHandler(this.btnSemneaza_Click);
            // 
            // ofdOpen
            // 
            this.ofdOpen.Filter = "PKCS7 Signed Message (*.p7m)|*.p7m|PKCS7 Signed Message (*.p7s)|*.p7s|All files|*" +
                ".*";
            // 
            // sfdSave
            // 
            this.sfdSave.Filter = "PKCS7 Signed Message (*.p7m)|*.p7m|PKCS7 Signed Message (*.p7s)|*.p7s";
            this.sfdSave.OverwritePrompt = false;
            // 
            // ofdChooseSignedFile
            // 
            this.ofdChooseSignedFile.Title = "Alegeti fisierul original:";
            // 
            // FTimeStamp
            // 
            this.AcceptButton = this.btnSemneaza;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnInchide;
            this.ClientSize = new System.Drawing.Size(582, 415);
            this.Controls.Add(this.group);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 462);
            this.MinimumSize = new System.Drawing.Size(600, 462);
            this.Name = "FTimeStamp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Marcheaza temporal document)";
            this.Load += new System.EventHandler(this.FTimeStamp_Load);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.group.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
       
        #region Evenimente
        
        /// <summary>
        /// btnInchide is also the form's CancelButton, so pressing Escape reaches this handler too.
        /// </summary>
        private void btnInchide_Click(object sender, System.EventArgs e)
        {
            // Closing exits the whole application, not just this form.
            Application.Exit();
        }

		/// <summary>
		/// btnSemneaza is the form's AcceptButton, so Enter runs this handler as well. After the
		/// shared checks it splits on the input extension: signed files get the token inside the
		/// selected signer, other files get a separate token file.
		/// </summary>
		private void btnSemneaza_Click(object sender, System.EventArgs e)
		{
            // The checks run in order: input path, output path, verification error, server URL.
            // Only the first failed check is reported.
            if ( _ApplicationData.ImputFilePath.Equals( "" ) )
			{
                FMessage Mesaj = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
                Mesaj.ShowDialog();
                return;
			}

            if ( _ApplicationData.OutputFilePath.Equals( "" ) )
			{
                FMessage Mesaj = new FMessage(rm.GetString("Select_Output_File"), "Accepta");
                Mesaj.ShowDialog();
                return;
			}

            // _Error_Message is set by Verify. Any non-empty value blocks timestamping, so a
            // signature that failed validation is never stamped.
            if (!_Error_Message.Equals(""))
            {
                FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Invalid_Signature"), "Accepta");
                Mesaj.ShowDialog();
                return;
            }

            // TSSURL is read from settings in FTimeStamp_Load. It stays empty if the settings
            // could not be read.
            if (TSSURL.Equals(""))
            {
                FMessage Mesaj = new FMessage(rm.GetString("Sign_Missing_Timestamp"), "Accepta");
                Mesaj.ShowDialog();
                return;
            }

            // The extension check is case-sensitive. A file ending in ".P7M" takes the unsigned
            // branch and gets a separate timestamp file.
            if (_ApplicationData.ImputFilePath.EndsWith(".p7m") || _ApplicationData.ImputFilePath.EndsWith(".p7s"))
            {
                // Verify selects row 0 whenever it added rows, so this mostly triggers when the
                // file yielded no signatures, for example a CMS message with zero signers.
                if (lsbSemnatari.SelectedIndex == -1)
                {
                    FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Select_Signer"), "Accepta");
                    Mesaj.ShowDialog();
                    return;
                }

                // Both streams stay null until opened; the finally blocks below close them.
                FileStream fis = null;
                FileStream fiso = null;
                // Stays empty unless the user agrees to overwrite an existing target. The inner
                // finally block uses this to decide whether to replace the target from the
                // temporary file.
                String nume_fisier = "";

                try
                {
                    // Repaint before the wait cursor so closed dialogs do not leave stale areas on
                    // screen while the file loads and the timestamp server is contacted.
                    this.Refresh();
                    this.Cursor = Cursors.WaitCursor;

                    // The signed file is reopened and parsed here rather than reusing Verificator,
                    // because the modified signer attributes must be written back through
                    // TElPKCS7Message.SaveToStream.
                    fis = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open);
                    TElPKCS7Message Semnaturi = new TElPKCS7Message();
                    // The whole file is read, with its length passed as the byte count.
                    Semnaturi.LoadFromStream(fis, (int)fis.Length);

                    TElCustomCryptoProvider Provider = null;
                    // The hash is taken over the selected signer's EncryptedDigest, the signature
                    // value itself, not over the document. The timestamp therefore binds to that
                    // one signature, and the list selection decides which signer is stamped.
                    TElHashFunction Functie = new TElHashFunction(SBConstants.Unit.SB_ALGORITHM_DGST_SHA256, Provider);
                    // The index from lsbSemnatari is used directly as the signer index in the
                    // file. This relies on the list rows being in the same order as the signers
                    // that Verify read from the same file.
                    int Lungime_Semnatura = Semnaturi.SignedData.get_Signers(lsbSemnatari.SelectedIndex).EncryptedDigest.Length;

                    // One Update over the full EncryptedDigest, from offset 0 to its length,
                    // followed by a single Finish in the next call.
                    Functie.Update(Semnaturi.SignedData.get_Signers(lsbSemnatari.SelectedIndex).EncryptedDigest, 0, Lungime_Semnatura);

                    // This step goes over the network. If the server or proxy fails, the exception
                    // skips the attribute changes below and reaches the outer catch, so nothing is
                    // written to the output file.
                    Byte[] Timestamp = TimeStamp_Helper.TimeStamp(Functie.Finish(), TSSURL, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password);

                    // Post-increment: De_Unde receives the old count and the count grows by one,
                    // so the new attribute gets the next free slot. For example, with 2 existing
                    // attributes, De_Unde is 2 and Count becomes 3.
                    int De_Unde = Semnaturi.SignedData.get_Signers(lsbSemnatari.SelectedIndex).UnauthenticatedAttributes.Count++;
                    // The new slot is first given its attribute type OID, and only then receives
                    // the token as a value. The slot must exist before get_Values(De_Unde) can be
                    // used.
                    Semnaturi.SignedData.get_Signers(lsbSemnatari.SelectedIndex).UnauthenticatedAttributes.set_Attributes(De_Unde, SBStrUtils.__Global.StrToOID("1.2.840.113549.1.9.16.2.14"));
                    // The raw token bytes returned by TimeStamp_Helper become the value of the new
                    // attribute, in memory only; nothing is written until SaveToStream.
                    Semnaturi.SignedData.get_Signers(lsbSemnatari.SelectedIndex).UnauthenticatedAttributes.get_Values(De_Unde).Add(Timestamp);

                    // This inner try covers only saving. Errors here report that the token was
                    // obtained but not saved, while loading, hashing and the server request fail
                    // into the outer catch with Timestamp_Error.
                    try
                    {
                        // The output defaults to the input path for .p7m/.p7s files, so this
                        // branch usually runs. Overwriting means writing over the same file that
                        // fis still holds open.
                        if (File.Exists(_ApplicationData.OutputFilePath))
                        {
                            // The message is built from two resource pieces around the full output
                            // path. Result is read after the dialog closes to decide whether to
                            // overwrite.
                            FMessage Mesaj = new FMessage(rm.GetString("Document_Already_Exist_I") + _ApplicationData.OutputFilePath + rm.GetString("Document_Already_Exist_II"), "Da/Nu");
                            Mesaj.ShowDialog();

                            // After each modal dialog the form is repainted and the wait cursor
                            // set again before the remaining work.
                            this.Refresh();
                            this.Cursor = Cursors.WaitCursor;

                            if (Mesaj.Result)
                            {
                                // When overwriting, the result is first written to a temporary
                                // file in the user's local app data. The file name is a hash of
                                // the target path, so repeated runs for the same target reuse one
                                // temporary name. The target is replaced only in the finally
                                // block, after the streams are closed.
                                nume_fisier = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(_ApplicationData.OutputFilePath);

                                fiso = new FileStream(nume_fisier, FileMode.Create, FileAccess.Write);
                                // SaveToStream writes the whole modified message, including the
                                // new attribute, to the temporary file.
                                Semnaturi.SaveToStream(fiso);
                            }
                            else
                            {
                                // If the user declines the overwrite, a save dialog offers another
                                // name. An empty name means the timestamp was obtained but nothing
                                // was saved.
                                sfdSave.ShowDialog();

                                this.Refresh();
                                this.Cursor = Cursors.WaitCursor;

                                if (!sfdSave.FileName.Equals(""))
                                {
                                    // The designer sets OverwritePrompt to false, so the save
                                    // dialog does not ask again; FileMode.Create truncates an
                                    // existing file of that name.
                                    fiso = new FileStream(sfdSave.FileName, FileMode.Create, FileAccess.Write);
                                    Semnaturi.SaveToStream(fiso);

                                    FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Success"), "Accepta");
                                    Mesaj2.ShowDialog();

                                    // The application closes after a successful save. The form is
                                    // not meant to stamp a second document in the same run.
                                    Application.Exit();
                                }
                                else
                                {
                                    FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Timestamped_NotSaved"), "Accepta");
                                    Mesaj2.ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            // The target does not exist yet, so it is written directly with no
                            // temporary file.
                            fiso = new FileStream(_ApplicationData.OutputFilePath, FileMode.Create, FileAccess.Write);
                            Semnaturi.SaveToStream(fiso);

                            FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Success"), "Accepta");
                            Mesaj.ShowDialog();

                            Application.Exit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Nothing was saved, so the target is left as it is.
                        nume_fisier = "";
                        FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Timestamped_CouldNotSave"), "Accepta");
                        Mesaj.ShowDialog();

                        // The logged text says the timestamp was added but the document could not
                        // be saved.
                        log.Error("Marca temporala a fost adaugata cu succes, dar documentul nu a putut fi salvat!", ex);
                    }
                    finally
                    {
                        try
                        {
                            fis.Close();
                            fiso.Close();
                        }
                        catch (Exception ex)
                        {
                            log.Error("", ex);
                        }

                        // The temporary file is copied over the target only after fis and fiso are
                        // closed, because the target may be the open input file. nume_fisier is
                        // non-empty only on the overwrite path.
                        if (nume_fisier != "")
                        {
                            // Delete then Copy then Delete: the target is removed before the copy
                            // because File.Copy without the overwrite flag throws when the
                            // destination exists.
                            File.Delete(_ApplicationData.OutputFilePath);
                            // Copy and the final Delete run only on the overwrite path, after both
                            // streams above have been closed.
                            File.Copy(nume_fisier, _ApplicationData.OutputFilePath);
                            File.Delete(nume_fisier);

                            FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Success"), "Accepta");
                            Mesaj.ShowDialog();

                            Application.Exit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Calling ToString on the exception has no effect; the message and the log
                    // entry below are what report the failure.
                    ex.ToString();

                    FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Error"), "Accepta");
                    Mesaj.ShowDialog();

                    // The logged text says adding the timestamp failed with an error.
                    log.Error("Adaugarea marcii temporale a esuat! Operatia a generat o eroare!", ex);
                }
                finally
                {
                    try
                    {
                        // Closing fis here also covers failures that happen before the inner try
                        // is reached, such as a server error.
                        fis.Close();
                    }
                    catch (Exception ex)
                    {
                        log.Error("", ex);
                    }

                    // The cursor is reset on every path, including validation failures that happen
                    // after the wait cursor was set.
                    this.Cursor = Cursors.Default;
                }
            }
            else
            {
                // For any extension other than .p7m or .p7s, no signer selection is needed and the
                // input file is only read.
                try
                {
                    this.Refresh();
                    this.Cursor = Cursors.WaitCursor;

                    // An unsigned input is not changed. The timestamp covers the hash of the whole
                    // file, and the token is saved as a separate CMS file at the output path.
                    Byte[] Timestamp = TimeStamp_Helper.TimeStamp(TimeStamp_Helper.ComputeHash(_ApplicationData.ImputFilePath), TSSURL, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password);

                    // Same role as in the signed branch: non-empty only when overwriting through a
                    // temporary file.
                    String nume_fisier = "";

                    if (File.Exists(_ApplicationData.OutputFilePath))
                    {
                        FMessage Mesaj = new FMessage(rm.GetString("Document_Already_Exist_I") + _ApplicationData.OutputFilePath + rm.GetString("Document_Already_Exist_II"), "Da/Nu");
                        Mesaj.ShowDialog();

                        this.Refresh();
                        this.Cursor = Cursors.WaitCursor;

                        if (Mesaj.Result)
                        {
                            // The same temporary-file scheme is used as in the signed branch, so
                            // an existing output is replaced only after SalveazaCMS reports
                            // success.
                            nume_fisier = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(_ApplicationData.OutputFilePath);

                            // SalveazaCMS reports success as a bool; the existing target is
                            // deleted and replaced only when it returns true.
                            if (TimeStamp_Helper.SalveazaCMS(nume_fisier, Timestamp))
                            {
                                File.Delete(_ApplicationData.OutputFilePath);
                                File.Copy(nume_fisier, _ApplicationData.OutputFilePath);
                                File.Delete(nume_fisier);

                                FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Success"), "Accepta");
                                Mesaj2.ShowDialog();
                            }
                            else
                            {
                                FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Timestamped_CouldNotSave"), "Accepta");
                                Mesaj2.ShowDialog();
                            }
                        }
                        else
                        {
                            // Only FileName is checked after the dialog, not the dialog result.
                            sfdSave.ShowDialog();

                            this.Refresh();
                            this.Cursor = Cursors.WaitCursor;

                            if (!sfdSave.FileName.Equals(""))
                            {
                                if (TimeStamp_Helper.SalveazaCMS(sfdSave.FileName, Timestamp))
                                {
                                    FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Success"), "Accepta");
                                    Mesaj2.ShowDialog();
                                }
                                else
                                {
                                    FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Timestamped_CouldNotSave"), "Accepta");
                                    Mesaj2.ShowDialog();
                                }
                            }
                            else
                            {
                                FMessage Mesaj2 = new FMessage(rm.GetString("Timestamp_Timestamped_NotSaved"), "Accepta");
                                Mesaj2.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        // No file exists at the output path, so the token file is written there
                        // directly.
                        if (TimeStamp_Helper.SalveazaCMS(_ApplicationData.OutputFilePath, Timestamp))
                        {
                            FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Success"), "Accepta");
                            Mesaj.ShowDialog();
                        }
                        else
                        {
                            FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Timestamped_CouldNotSave"), "Accepta");
                            Mesaj.ShowDialog();
                        }
                    }

                    // The application exits after any completed attempt in this branch, even when
                    // saving failed or was cancelled. Errors thrown before this line keep the form
                    // open.
                    Application.Exit();
                }
                catch (Exception ex)
                {
                    // Reached for failures in hashing, the server request or the file operations
                    // above; the form stays open so the user can retry.
                    FMessage Mesaj = new FMessage(rm.GetString("Timestamp_Error"), "Accepta");
                    Mesaj.ShowDialog();

                    log.Error("Crearea marcii temporale a esuat! Operatia a generat o eroare", ex);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }
		}

		/// <summary>
		/// The dialog result is not checked. FileName is reset to "" after every accepted pick, so
		/// cancelling leaves it empty and nothing changes.
		/// </summary>
		private void btnInputFile_Click(object sender, System.EventArgs e)
		{
			ofdOpen.ShowDialog();

			if ( ofdOpen.FileName != "" )
			{
                _ApplicationData.ImputFilePath = ofdOpen.FileName;

                // Long paths are shown as the first 20 characters, " ... ", and the last 25. A
                // 60-character path is shown as 50 characters. The full path stays in
                // _ApplicationData.
                if (_ApplicationData.ImputFilePath.Length > 50)
				{
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
				}
				else
				{
                    txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
				}

				// The dialog name is reset so that cancelling the next dialog yields an empty
				// FileName instead of the previous choice.
				ofdOpen.FileName = "";

                // Clearing here keeps the store indexes in step with the list rows of the new
                // file, since Verify only appends.
                Certificate_Semnatari.Clear();
                Certificate_TSA.Clear();

                // Same case-sensitive test as in btnSemneaza_Click, so both handlers agree on
                // which branch a file takes.
                if (_ApplicationData.ImputFilePath.EndsWith(".p7m") || _ApplicationData.ImputFilePath.EndsWith(".p7s"))
                {
                    // A signed input is stamped in place by default: the output path equals the
                    // input path.
                    _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath;

                    if (_ApplicationData.OutputFilePath.Length > 50)
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                    }
                    else
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                    }

                    // The signer list, its column labels and both certificate buttons are shown
                    // only for signed inputs.
                    lblSemnatari.Visible = true;
                    lblData.Visible = true;
                    lblTS.Visible = true;
                    lblCI.Visible = true;
                    lblCR.Visible = true;
                    lblCV.Visible = true;
                    lsbSemnatari.Visible = true;
                    btnVCertificat_Semnatar.Visible = true;
                    btnVCertificat_TSA.Visible = true;

                    // Verify refreshes the signer list and _Error_Message for the newly chosen
                    // file.
                    Verify();
                }
                else
                {
                    // An unsigned input has no signature to fail, so an earlier file's error goes.
                    _Error_Message = "";

                    // For an unsigned input, the output extension follows the setting, for example
                    // "a.pdf" becomes "a.pdf.p7s".
                    if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                    {
                        _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath + ".p7s";
                    }
                    else
                    {
                        _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath + ".p7m";
                    }

                    if (_ApplicationData.OutputFilePath.Length > 50)
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                    }
                    else
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                    }

                    // Hiding the signer controls keeps the list of a previously chosen signed file
                    // from being used with this input.
                    lblSemnatari.Visible = false;
                    lblData.Visible = false;
                    lblTS.Visible = false;
                    lblCI.Visible = false;
                    lblCR.Visible = false;
                    lblCV.Visible = false;
                    lsbSemnatari.Visible = false;
                    btnVCertificat_Semnatar.Visible = false;
                    btnVCertificat_TSA.Visible = false;
                }
			}
		}

        /// <summary>
        /// Splits on backslashes only. For example "C:\docs\a.p7s" gives "a.p7s", and "a.p7s" alone
        /// is returned unchanged.
        /// </summary>
        private String NumeFisier(String cale)
        {
            // The name is taken after the last backslash. A path with no backslash is returned
            // whole.
            String[] cale_arr = cale.Split(new Char[] { '\\' });

            return cale_arr[cale_arr.Length - 1];
        }

		private void btnOutputFile_Click(object sender, System.EventArgs e)
		{
            if (_ApplicationData.ImputFilePath != "")
			{
				// The name is taken from the lowercased display text, so the suggested name is
				// lowercase. For a shortened display, the part after the last backslash in the
				// kept 25-character tail is used.
				sfdSave.FileName = NumeFisier(txtOutputFile.Text);

				// Unlike the other dialogs, this one checks the result, so Cancel leaves the
				// output path unchanged.
				if ( sfdSave.ShowDialog() == DialogResult.OK && sfdSave.FileName != "" )
				{
					FileInfo Fisier = new FileInfo(_ApplicationData.ImputFilePath);
					FileInfo Fisier2 = new FileInfo(sfdSave.FileName);
					// FullName turns the chosen name into an absolute path before it is stored.
					_ApplicationData.OutputFilePath = Fisier2.FullName;

					if ( _ApplicationData.OutputFilePath.Length > 50 )
					{
						txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring( 0, 20 ).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring( _ApplicationData.OutputFilePath.Length - 25 ).ToLower();
					}
					else
					{
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                    }

					// Reset so the next dialog does not start from this choice.
					sfdSave.FileName = "";
				}
			}
			else
			{
                // An output can only be chosen after an input, since the suggested name and the
                // defaults depend on it.
                FMessage Mesaj = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
                Mesaj.ShowDialog();
			}
		}

		/// <summary>
		/// Focus shows the full path and leaving restores the shortened form. Both forms are
		/// lowercased for display only; the stored path keeps its case.
		/// </summary>
		private void txtImputFile_Enter(object sender, System.EventArgs e)
		{
            // In silent mode the path is never shown; the box always reads "...".
            if (_ApplicationData.SilentMode)
            {
                txtInputFile.Text = "...";
                return;
            }
			
			// The full path is shown while the box has focus, however long it is.
			txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
        }

		/// <summary>
		/// Restores the same shortened display used after picking a file: over 50 characters
		/// becomes the first 20, " ... " and the last 25.
		/// </summary>
		private void txtImputFile_Leave(object sender, System.EventArgs e)
		{
            if (_ApplicationData.SilentMode)
            {
                txtInputFile.Text = "...";
                return;
            }
			
			if ( _ApplicationData.ImputFilePath.Length > 50 )
			{
                txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
			}
			else
			{
                txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
			}
		}

        /// <summary>
        /// Same focus behavior as the input box, applied to the output path.
        /// </summary>
        private void txtOutputFile_Enter(object sender, System.EventArgs e)
        {
            if (_ApplicationData.SilentMode)
            {
                txtOutputFile.Text = "...";
                return;
            }
            
            txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
        }

        /// <summary>
        /// Mirrors txtImputFile_Leave for the output path, including the silent-mode "..." display.
        /// </summary>
        private void txtOutputFile_Leave(object sender, System.EventArgs e)
        {
            if (_ApplicationData.SilentMode)
            {
                txtOutputFile.Text = "...";
                return;
            }
            
            if (_ApplicationData.OutputFilePath.Length > 50)
            {
                txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
            }
            else
            {
                txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
            }
        }

        /// <summary>
        /// rm is already set by the constructor, so the error message in the catch below can be
        /// localized. Logging must be configured before anything here writes to log.
        /// </summary>
        private void FTimeStamp_Load(object sender, System.EventArgs e)
        {
            // Logging is configured here, so log is null until Load runs. Code that logs must run
            // after this point.
            CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
            // The logger is named after this form's type.
            log = LogManager.GetLogger(typeof(FTimeStamp));

            log.Info("Timestamp started.\r\n");

            try
            {
                // All settings are read inside one try. If any read throws, the fields after it
                // keep their defaults; for example a failure reading Timestamp_Server leaves
                // TSSURL empty and stamping is refused.
                TSSURL = Properties.Settings.Default.Timestamp_Server;

                // With a direct connection the proxy fields keep their empty initial values,
                // including the credentials.
                if (Properties.Settings.Default.Direct_Internet_Connection_No_Proxy == false)
                {
                    // This setting is compared as the exact string "true", so any other spelling
                    // falls back to the configured proxy address.
                    if (Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {
                        // The system proxy is resolved for a fixed URL. When the result is that
                        // URL's own host, no proxy applies and the fields are cleared.
                        Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Host;
                        // The port comes from a second system-proxy lookup for the same URL.
                        Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Port.ToString();

                        // The comparison is exact and case-sensitive against the host used in the
                        // lookup above.
                        if (Proxy_IP.Equals("www.signing-vendor.example"))
                        {
                            Proxy_IP = "";
                            Proxy_Port = "";
                        }
                    }
                    else
                    {
                        // The configured address and port are used as stored, possibly empty.
                        Proxy_IP = Properties.Settings.Default.Proxy_IP;
                        Proxy_Port = Properties.Settings.Default.Proxy_Port;
                    }

                    // Proxy credentials are used with both the imported and the configured proxy
                    // address.
                    Proxy_Username = Properties.Settings.Default.Proxy_Username;
                    Proxy_Password = Properties.Settings.Default.Proxy_Password;
                }

                // Another string setting compared exactly: "true" enables forced download and
                // every other value disables it.
                if (Properties.Settings.Default.Force_CRL_Download.Equals("true"))
                {
                    ForceCRLDownload = true;
                }
                else
                {
                    ForceCRLDownload = false;
                }

                // Either way CRL_Directory ends up equal to this setting; an empty value selects
                // the download path in Verify.
                String CRL_Local_Directory = Properties.Settings.Default.CRL_Local_Directory;

                if (!CRL_Local_Directory.Equals(""))
                {
                    CRL_Directory = CRL_Local_Directory;
                }
                else
                {
                    CRL_Directory = "";
                }
            }
            catch (Exception ex)
            {
                // The form keeps loading after this message, with whatever settings were read
                // before the failure.
                FMessage Message = new FMessage(rm.GetString("Corrupt_ConfigFile"), "Accepta");
                Message.ShowDialog();

                log.Error("Fisierul de configuratie este corupt!", ex);
            }

            // The "Text" and "Value" columns are the display and value members that Verify binds
            // to lsbSemnatari.
            OTable.Columns.Add("Text", typeof(String));
            // Verify fills only the "Text" column of each row.
            OTable.Columns.Add("Value", typeof(int));

            // A path passed in through ApplicationData locks the matching browse button, so the
            // caller's choice cannot be changed in the form.
            if (_ApplicationData.ImputFilePath != "")
            {
                // In silent mode the box shows "..." instead of the path, but the button is still
                // disabled below.
                if (_ApplicationData.SilentMode)
                {
                    txtInputFile.Text = "...";
                }
                else if (_ApplicationData.ImputFilePath.Length > 50)
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                }
                else
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
                }

                // A preset input path cannot be replaced from this form.
                btnInputFile.Enabled = false;
            }

            // A preset output path is shown the same way and its button disabled.
            if (_ApplicationData.OutputFilePath != "")
            {
                if (_ApplicationData.SilentMode)
                {
                    txtOutputFile.Text = "...";
                }
                else if (_ApplicationData.OutputFilePath.Length > 50)
                {
                    txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                }
                else
                {
                    txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                }

                // The output chosen by the caller is locked just like the input.
                btnOutputFile.Enabled = false;
            }
            else
            {
                // Without an explicit output, the same defaults as in btnInputFile_Click are used:
                // in place for .p7m/.p7s, otherwise the input path plus an extension chosen by the
                // setting.
                if (!_ApplicationData.ImputFilePath.Equals(""))
                {
                    if (_ApplicationData.ImputFilePath.EndsWith(".p7m") || _ApplicationData.ImputFilePath.EndsWith(".p7s"))
                    {
                        _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath;
                    }
                    else
                    {
                        if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                        {
                            _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath + ".p7s";
                        }
                        else
                        {
                            _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath + ".p7m";
                        }
                    }

                    if (_ApplicationData.SilentMode)
                    {
                        txtOutputFile.Text = "...";
                    }
                    else if (_ApplicationData.OutputFilePath.Length > 50)
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                    }
                    else
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                    }

                    // A derived output is locked too, so with a preset input neither path can be
                    // changed in the form.
                    btnOutputFile.Enabled = false;
                }
            }

            // Same show or hide rule as btnInputFile_Click, applied once for a preset input.
            if (!_ApplicationData.ImputFilePath.Equals(""))
            {
                if (_ApplicationData.ImputFilePath.EndsWith(".p7m") || _ApplicationData.ImputFilePath.EndsWith(".p7s"))
                {
                    lblSemnatari.Visible = true;
                    lblData.Visible = true;
                    lblTS.Visible = true;
                    lblCI.Visible = true;
                    lblCR.Visible = true;
                    lblCV.Visible = true;
                    lsbSemnatari.Visible = true;
                    btnVCertificat_Semnatar.Visible = true;
                    btnVCertificat_TSA.Visible = true;

                    // Verify runs during Load, so a preset signed file is validated before the
                    // form is shown.
                    Verify();
                }
                else
                {
                    lblSemnatari.Visible = false;
                    lblData.Visible = false;
                    lblTS.Visible = false;
                    lblCI.Visible = false;
                    lblCR.Visible = false;
                    lblCV.Visible = false;
                    lsbSemnatari.Visible = false;
                    btnVCertificat_Semnatar.Visible = false;
                    btnVCertificat_TSA.Visible = false;
                }
            }
        }

        /// <summary>
        /// The list index is used directly as the store index, which relies on the store holding
        /// one certificate per row in the same order.
        /// </summary>
        private void btnVCertificat_Semnatar_Click( object sender, System.EventArgs e )
        {
            if (lsbSemnatari.SelectedIndex != -1)
            {
                // The certificate comes from the store filled by Verify, not from the file.
                TElX509Certificate Certificat = Certificate_Semnatari.get_Certificates(lsbSemnatari.SelectedIndex);

                if (Certificat != null)
                {
                    // This FCertificate overload receives the application data and the single
                    // certificate.
                    FCertificate Certificat_Page = new FCertificate(_ApplicationData, Certificat, this);
                    Certificat_Page.ShowDialog();
                }
                else
                {
                    FMessage Mesaj = new FMessage(rm.GetString("Missing_Certificate"), "Accepta");
                    Mesaj.ShowDialog();
                }
            }
            else
            {
                FMessage Mesaj = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
                Mesaj.ShowDialog();
            }
        }

        /// <summary>
        /// Any exception, including one raised while Verificator is still null, ends in the
        /// Certificate_Display_Error message and a log entry.
        /// </summary>
        private void btnVCertificat_TSA_Click(object sender, System.EventArgs e)
        {
            if (lsbSemnatari.SelectedIndex != -1)
            {
                try
                {
                    // The signature and certificate are both picked by the list index. Verificator
                    // is set only after Verify has opened a file.
                    TElCMSSignature Signature = Verificator.get_Signatures(lsbSemnatari.SelectedIndex);
                    TElX509Certificate Certificat = Certificate_Semnatari.get_Certificates(lsbSemnatari.SelectedIndex);

                    if (Signature != null && Certificat != null)
                    {
                        // This overload receives the CMS signature together with the signer
                        // certificate, unlike the certificate-only view.
                        FCertificate Certificat_Page = new FCertificate(Signature, Certificat, this);
                        Certificat_Page.ShowDialog();
                    }
                    else
                    {
                        FMessage Mesaj = new FMessage(rm.GetString("Certificate_Information_Unavailable"), "Accepta");
                        Mesaj.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    FMessage Mesaj = new FMessage(rm.GetString("Certificate_Display_Error"), "Accepta");
                    Mesaj.ShowDialog();

                    log.Error("Eroare de afisare a informatiilor!", ex);
                }
            }
            else
            {
                // Without a selected row there is no signature to show.
                FMessage Mesaj = new FMessage(rm.GetString("Select_Signature"), "Accepta");
                Mesaj.ShowDialog();
            }
        }

        private void pcbBanner_Click(object sender, EventArgs e)
        {

        }

        #endregion

        #region Metode

        /// <summary>
        /// Verify reloads the input as CMS, fills OTable with one row per signature, and sets
        /// _Error_Message to the first problem found. btnSemneaza_Click refuses to continue while
        /// that message is non-empty.
        /// </summary>
        private void Verify()
        {
            // Both streams stay null unless opened, and the finally block closes only the ones
            // that were opened.
            FileStream fs = null;
            FileStream fs2 = null;

            #region Execution

            try
            {
                this.Refresh();
                this.Cursor = Cursors.WaitCursor;
                
                // Clearing the message first lets a newly chosen file be accepted after an earlier
                // file failed.
                _Error_Message = "";
                // State carries a loading text while Verify runs.
                _ApplicationData.State = "Incarcare fisier";

                lsbSemnatari.BeginUpdate();
                // DataSource must be detached before Items.Clear. A bound ListBox does not allow
                // direct changes to its Items.
                lsbSemnatari.DataSource = null;
                lsbSemnatari.Items.Clear();
                lsbSemnatari.EndUpdate();

                // Clear removes the rows but keeps the columns added in Load.
                OTable.Clear();

                if (_ApplicationData.ImputFilePath != "")
                {
                    try
                    {
                        // FileAccess.Read is used, so the file is only read here.
                        fs = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open, FileAccess.Read);//citim documentul care trebuie verificat

                        // A new message object per call, so nothing from an earlier file carries
                        // over.
                        Verificator = new TElSignedCMSMessage();
                        // Opening only parses the structure. For a detached signature, the signed
                        // content is supplied separately below before validation.
                        Verificator.Open(fs, null, 0, 0);

                        if (Verificator.Detached)
                        {
                            try
                            {
                                // The user is told first that the signature is detached, then
                                // asked for the original content.
                                FMessage Mesaj = new FMessage(rm.GetString("Sign_Detached_Signature"), "Accepta");
                                Mesaj.ShowDialog();

                                this.Refresh();
                                this.Cursor = Cursors.WaitCursor;

                                // Any result other than OK clears FileName, so the check below
                                // treats it as no file chosen.
                                if (ofdChooseSignedFile.ShowDialog() != DialogResult.OK)
                                    ofdChooseSignedFile.FileName = "";

                                this.Refresh();
                                this.Cursor = Cursors.WaitCursor;

                                // Only a chosen file is opened; an empty name records the error
                                // instead.
                                if (ofdChooseSignedFile.FileName != "")
                                {
                                    fs2 = new FileStream(ofdChooseSignedFile.FileName, FileMode.Open, FileAccess.Read);

                                    // The original file stays open in fs2 until the finally block,
                                    // because Validate reads the content from it later.
                                    Verificator.Content.Init(fs2, 0, fs2.Length);
                                }
                                else
                                {
                                    FMessage Mesaj2 = new FMessage(rm.GetString("Verify_OriginalFile_Error"), "Accepta");
                                    Mesaj2.ShowDialog();

                                    // Setting _Error_Message here skips the signature loop,
                                    // leaving the list empty.
                                    _Error_Message = rm.GetString("Signature_NotVerified") + " " + rm.GetString("Detached_File_Missing");
                                }
                            }
                            catch (Exception ex)
                            {
                                FMessage Mesaj = new FMessage(rm.GetString("Signature_NotVerified") + " " + rm.GetString("Detached_File_Missing"), "Accepta");
                                Mesaj.ShowDialog();

                                _Error_Message = rm.GetString("Signature_NotVerified") + " " + rm.GetString("Detached_File_Missing"); ;

                                log.Error("Semnatura nu poate fi verificata! Semnatura este detasata si originalul nu a putut fi incarcat.", ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures to open or parse the input, for example a file that is not a
                        // CMS message, end here and also skip the signature loop.
                        FMessage Mesaj = new FMessage(rm.GetString("Load_InputFile_Error"), "Accepta");
                        Mesaj.ShowDialog();

                        _Error_Message = rm.GetString("Load_InputFile_Error");

                        log.Error("Eroare la deschiderea fisierului de verificat!",ex);
                    }
                }
                else
                {
                    // Reached only when Verify is called with no input path set.
                    FMessage Mesaj = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
                    Mesaj.ShowDialog();

                    _Error_Message = rm.GetString("Select_Input_File");
                }

                // The signature loop runs only when the file opened cleanly and any detached
                // content was supplied.
                if (_Error_Message == "")
                {
                    try
                    {
                        // A message with zero signatures adds no rows, so the list ends with no
                        // selection and stamping asks for a signer.
                        for ( int Index = 0; Index < Verificator.SignatureCount; Index++ )
                        {
                            DataRow Linie_Noua = OTable.NewRow();

                            // Signatures are read by the same index that the list rows and the
                            // store use later.
                            TElCMSSignature Semnatura = Verificator.get_Signatures(Index);

                            // Each failure case stores its text both in the row and in
                            // _Error_Message. Once a failure is recorded, later signatures skip
                            // the certificate details because the check below stays false.
                            switch (Semnatura.Validate(1))
                            {
                                case TSBCMSAdvancedSignatureValidity.csvSignatureCorrupted:
                                    _Error_Message = rm.GetString("Signature_Corrupt");
                                    Linie_Noua["Text"] = rm.GetString("Signature_Corrupt");
                                    break;

                                case TSBCMSAdvancedSignatureValidity.csvSignerNotFound:
                                    _Error_Message = rm.GetString("Signer_NotFound");
                                    Linie_Noua["Text"] = rm.GetString("Signer_NotFound");
                                    break;

                                case TSBCMSAdvancedSignatureValidity.csvBadCountersignature:
                                    _Error_Message = rm.GetString("Countersignature_Invalid");
                                    Linie_Noua["Text"] = rm.GetString("Countersignature_Invalid");
                                    break;

                                case TSBCMSAdvancedSignatureValidity.csvBadTimestamp:
                                    _Error_Message = rm.GetString("Timestamp_Invalid");
                                    Linie_Noua["Text"] = rm.GetString("Timestamp_Invalid");
                                    break;

                                case TSBCMSAdvancedSignatureValidity.csvCertificateCorrupted:
                                    _Error_Message = rm.GetString("Certificate_Corrupt");
                                    Linie_Noua["Text"] = rm.GetString("Certificate_Corrupt");
                                    break;

                                case TSBCMSAdvancedSignatureValidity.csvFailure:
                                    _Error_Message = rm.GetString("General_Failure");
                                    Linie_Noua["Text"] = rm.GetString("General_Failure");
                                    break;

                                // Any other result, including a valid one, leaves _Error_Message
                                // untouched so the detail columns are built.
                                default:
                                    break;
                            }

                            if (_Error_Message == "")
                            {
                                // The signer certificate is looked up in the message's embedded
                                // certificates by serial number and issuer.
                                int SignerIndex = -1;

                                // The criteria combine serial number and issuer, the pair that
                                // identifies the signer certificate.
                                TElCertificateLookup CertLookupInfo = new TElCertificateLookup();
                                CertLookupInfo.Criteria = (int)(TSBCertificateLookupCriteria.clcSerialNumber | TSBCertificateLookupCriteria.clcIssuer);
                                CertLookupInfo.SerialNumber = Semnatura.Signer.SerialNumber;
                                CertLookupInfo.IssuerRDN.Assign(Semnatura.Signer.Issuer);
                                CertLookupInfo.Options = 3;

                                // The found index is used directly to read the certificate from
                                // the message's own certificate list.
                                SignerIndex = Verificator.Certificates.FindFirst(CertLookupInfo);

                                TElX509Certificate Semnatar = Verificator.Certificates.get_Certificates(SignerIndex);
                                // Certificates are appended in signature order. The certificate
                                // buttons index this storage with the list selection.
                                Certificate_Semnatari.Add(Semnatar, false);

                                // The row text starts with the subject's common name, then gets
                                // padded or cut to the fixed width below.
                                Linie_Noua["Text"] = Semnatar.SubjectName.CommonName;

                                // Names are fixed to 27 characters so the columns line up under
                                // the labels in the monospaced list. A name of 27 or more
                                // characters becomes its first 23 characters plus "... " (27 in
                                // total). A 3-character name gets 24 spaces.
                                if (Linie_Noua["Text"].ToString().Length >= 27)
                                {
                                    Linie_Noua["Text"] = Linie_Noua["Text"].ToString().Substring(0, 23) + "... ";
                                }
                                else
                                {
                                    for (int i = Linie_Noua["Text"].ToString().Length; i < 27; i++)
                                        Linie_Noua["Text"] = Linie_Noua["Text"] + " ";
                                }

                                // vec collects the three status columns, each preceded by a space.
                                // Only ValidTo is compared, against the current time in UTC, so a
                                // certificate whose end date lies ahead shows YES.
                                String vec = "";

                                //Certificatul este in timpul perioadei de valabilitate
                                if (Semnatar.ValidTo > DateTime.Now.ToUniversalTime())
                                {
                                    vec = vec + " " + rm.GetString("YES");
                                }
                                else
                                {
                                    vec = vec + " " + rm.GetString("NO");
                                }

                                //Certificatul Semnatarului este de incredere
                                String cieste = PKCS7_Helper.IsCertificateTrusted(Semnatar);

                                // The helper returns the literal "DA" or "NU". Any other value is
                                // shown as "??".
                                if (cieste.Equals("DA"))
                                {
                                    vec = vec + " " + rm.GetString("YES");
                                }
                                else if (cieste.Equals("NU"))
                                {
                                    vec = vec + " " + rm.GetString("NO");
                                }
                                else
                                {
                                    vec = vec + " ??";
                                }

                                // After the checks, element 0 holds "revocat", "nerevocat" or
                                // "nedeterminat"; null means no check ran.
                                String[] cerevocat = null;

                                // A local CRL directory, when configured, replaces the download.
                                // ForceCRLDownload only affects the download path.
                                if (Properties.Settings.Default.Certificate_Validation_Method_CRL)
                                {
                                    // The download variant also receives the proxy settings and
                                    // ForceCRLDownload.
                                    if (CRL_Directory.Equals(""))
                                    {
                                        // The downloaded-CRL result is kept unless it is
                                        // undetermined, in which case OCSP may replace it.
                                        cerevocat = PKCS7_Helper.CheckCertificateRevocationStatus(Semnatar, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, ForceCRLDownload);
                                    }
                                    else
                                    {
                                        //Sursa: CRL
                                        cerevocat = PKCS7_Helper.CheckCertificateRevocationStatus(Semnatar, CRL_Directory);
                                    }
                                }

                                if (Properties.Settings.Default.Certificate_Validation_Method_OCSP)
                                {
                                    // Stays null unless the user picks a certificate, and is then
                                    // passed to the OCSP check as is.
                                    TElX509Certificate SigningCertificate = null;

                                    // When OCSP requests must be signed, the user picks a signing
                                    // certificate once per signer. The certificate is disposed
                                    // after use.
                                    if (Properties.Settings.Default.Sign_OCSP_Request)
                                    {
                                        // The selector dialog is shown once for every signature
                                        // that reaches this point.
                                        FCertificateSelector Certificates = new FCertificateSelector();
                                        Certificates.ShowDialog();

                                        this.Refresh();

                                        // Cancelling the selector leaves SigningCertificate null.
                                        if (Certificates.DialogResult == DialogResult.OK)
                                        {
                                            SigningCertificate = Certificates.SelectedCertificate;
                                        }

                                        Certificates.Dispose();
                                    }

                                    // OCSP is consulted only when CRL checking was not done or
                                    // returned "nedeterminat", so a definite CRL answer takes
                                    // priority.
                                    if (cerevocat == null || cerevocat[0] == "nedeterminat")
                                    {
                                        // The OCSP response check follows the
                                        // Validate_OCSP_Response setting.
                                        cerevocat = PKCS7_Helper.CheckCertificateRevocationStatusOCSP(Semnatar, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, Properties.Settings.Default.Validate_OCSP_Response, SigningCertificate);
                                    }

                                    if (SigningCertificate != null)
                                    {
                                        // Disposed after the OCSP call, so a picked certificate is
                                        // not reused for the next signature.
                                        SigningCertificate.Dispose();
                                        SigningCertificate = null;
                                    }
                                }

                                // A missing result is treated as undetermined, so the column
                                // always gets "??" instead of failing on a null array.
                                if (cerevocat == null)
                                {
                                    // The second element is left null because only element 0 is
                                    // read below.
                                    cerevocat = new String[2];
                                    cerevocat[0] = "nedeterminat";
                                }

                                // Any status string other than these three adds nothing to vec.
                                if (cerevocat[0] == "revocat")
                                {
                                    vec = vec + " " + rm.GetString("YES");
                                }
                                else if (cerevocat[0] == "nerevocat")
                                {
                                    vec = vec + " " + rm.GetString("NO");
                                }
                                else if (cerevocat[0] == "nedeterminat")
                                {
                                    vec = vec + " ??";
                                }

                                // Column order in the row: name, timestamp present (YES/NO),
                                // signing time, then valid, trusted, revoked. This matches the
                                // label order above the list.
                                if (Semnatura.TimestampCount > 0)
                                {
                                    Linie_Noua["Text"] = Linie_Noua["Text"] + rm.GetString("YES") + " ";
                                }
                                else
                                {
                                    Linie_Noua["Text"] = Linie_Noua["Text"] + rm.GetString("NO") + " ";
                                }

                                // Stays empty if SigningTime cannot be read, which selects the
                                // blank fallback below.
                                String tstamp = "";

                                // If reading the signing time fails, it is logged and tstamp stays
                                // empty, so the row continues without a date.
                                try
                                {
                                    DateTime ts = Semnatura.SigningTime;
                                    // The signing time is shown in local time.
                                    ts = ts.ToLocalTime();

                                    // The format yields 19 characters, matching the 19 spaces used
                                    // when no time is available, so the status columns stay
                                    // aligned.
                                    tstamp = ts.ToString("yyyy/MM/dd HH:mm:ss");
                                }
                                catch (Exception ex)
                                {
                                    log.Error("", ex);
                                }

                                if (tstamp != "")
                                {
                                    Linie_Noua["Text"] = Linie_Noua["Text"] + tstamp;
                                }
                                else
                                {
                                    // 19 spaces, the width of a formatted time.
                                    Linie_Noua["Text"] = Linie_Noua["Text"] + "                   ";
                                }

                                // A full row is the 27-character name, the timestamp flag and a
                                // space, the 19-character time, then the three statuses from vec.
                                Linie_Noua["Text"] = Linie_Noua["Text"] + vec;
                            }

                            // A row is added even for a failed signature, carrying the failure
                            // text, so the user sees which entry failed.
                            OTable.Rows.Add(Linie_Noua);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception stops the loop; rows added before it stay in OTable and are
                        // still bound below.
                        FMessage Mesaj = new FMessage(rm.GetString("Signers_Validation_Error"), "Accepta");
                        Mesaj.ShowDialog();

                        _Error_Message = rm.GetString("Signers_Validation_Error");

                        log.Error("Eroare la validarea semnaturilor!", ex);
                    }
                }

                // Rebinding after detaching makes the list show the rows just built.
                lsbSemnatari.BeginUpdate();
                lsbSemnatari.DataSource = null;
                lsbSemnatari.Items.Clear();
                // OTable is bound as the source with "Text" shown. The first row is selected by
                // default so that stamping and the certificate buttons work without a click.
                lsbSemnatari.DataSource = OTable;
                lsbSemnatari.DisplayMember = "Text";
                lsbSemnatari.ValueMember = "Value";

                // With no rows the selection is set to -1, so the stamp and view buttons report
                // that nothing is selected.
                if (lsbSemnatari.Items.Count > 0)
                {
                    lsbSemnatari.SelectedIndex = 0;
                }
                else
                {
                    lsbSemnatari.SelectedIndex = -1;
                }

                lsbSemnatari.EndUpdate();

                // State is cleared only on success. On an exception it keeps the loading text.
                _ApplicationData.State = "";
            }
            catch (Exception ex)
            {
                // Errors outside the inner try blocks, for example while clearing the list, end
                // here and may skip the binding above.
                FMessage Mesaj = new FMessage(rm.GetString("General_Error"), "Accepta");
                Mesaj.ShowDialog();

                _Error_Message = rm.GetString("General_Error");

                log.Error("Eroare la validarea semnaturilor!", ex);
            }
            finally
            {
                try
                {
                    // Close failures are only logged, so one failing stream does not keep the
                    // other from being closed.
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("", ex);
                }

                try
                {
                    if (fs2 != null)
                    {
                        fs2.Close();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("", ex);
                }

                // The cursor is reset on every path through Verify.
                this.Cursor = Cursors.Default;
            }

            #endregion
        }

        /// <summary>
        /// VectoriEgali compares lengths first, then bytes in order, and stops at the first
        /// difference. Passing null for either array throws.
        /// </summary>
        private Boolean VectoriEgali(Byte[] a, Byte[] b)
        {
            // Arrays of different lengths are unequal without looking at the bytes.
            if (a.Length != b.Length)
            {
                return false;
            }

            // For {1,2,3} and {1,2,4}, indexes 0 and 1 match and index 2 returns false.
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The language comes from the Language setting. Captions, tool tips and the banner image
        /// set here replace the ones assigned in InitializeComponent.
        /// </summary>
        private void InitializeLanguageManager()
        {
            // rm must be set before any handler calls GetString. Both constructors call this
            // method right after InitializeComponent.
            rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());
        
            //Text

            this.Text = "EasySign ( " + rm.GetString("TimestampTitle") + " )";

            //Banner

            pcbBanner.Image = (Image)rm.GetObject("pcbBanner");

            //Document

            lblInputFile.Text = rm.GetString("lblDocument");
            // SetToolTip on a control that already has a tool tip replaces the earlier text, so
            // these localized texts override the designer ones.
            Main_Tool_Tip.SetToolTip(lblInputFile, rm.GetString("ttlblDocument"));

            Main_Tool_Tip.SetToolTip(txtInputFile, rm.GetString("tttxtDocument"));

            Main_Tool_Tip.SetToolTip(btnInputFile, rm.GetString("ttbtnChoseDocument"));

            //Fisier TS

            lblOutputFile.Text = rm.GetString("lblTSDocument");
            Main_Tool_Tip.SetToolTip(lblOutputFile, rm.GetString("ttlblTSDocument"));

            Main_Tool_Tip.SetToolTip(txtOutputFile, rm.GetString("tttxtTSDocument"));

            Main_Tool_Tip.SetToolTip(btnOutputFile, rm.GetString("ttbtnChoseTSDocument"));

            //Semnaturi

            lblSemnatari.Text = rm.GetString("lblSigners");

            // The column labels sit left to right at x 229, 257, 418, 446 and 473: timestamp,
            // date, valid, trusted, revoked. This is the order in which Verify builds each row.
            lblTS.Text = rm.GetString("lblTS");
            Main_Tool_Tip.SetToolTip(lblTS, rm.GetString("ttlblTS"));

            lblData.Text = rm.GetString("lblDate");

            lblCV.Text = rm.GetString("lblIsCertificateValid");
            Main_Tool_Tip.SetToolTip(lblCV, rm.GetString("ttlblIsCertificateValid"));

            lblCI.Text = rm.GetString("lblIsCertificateTrusted");
            Main_Tool_Tip.SetToolTip(lblCI, rm.GetString("ttlblIsCertificateTrusted"));

            lblCR.Text = rm.GetString("lblIsCertificateRevocked");
            Main_Tool_Tip.SetToolTip(lblCR, rm.GetString("ttlblIsCertificateRevocked"));

            // The two view buttons get separate tool tips: signer certificate and timestamp view.
            Main_Tool_Tip.SetToolTip(btnVCertificat_Semnatar, rm.GetString("ttbtnCetificate"));

            Main_Tool_Tip.SetToolTip(btnVCertificat_TSA, rm.GetString("ttbtnViewTimestamp"));

            //Timestamp

            btnSemneaza.Text = rm.GetString("btnTimestamp");
            // The stamp button's caption and tool tip come from the resources, replacing the
            // designer's "Marcare".
            Main_Tool_Tip.SetToolTip(btnSemneaza, rm.GetString("ttbtnTimestamp"));

            //Close

            btnInchide.Text = rm.GetString("btnClose");
            // The close button's caption and tool tip are localized the same way.
            Main_Tool_Tip.SetToolTip(btnInchide, rm.GetString("ttbtnClose"));
        }
        #endregion
    }
}
