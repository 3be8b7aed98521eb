/*
 * Verifies a CMS/PKCS7 signed file and shows one row per signature, with the signer name,
 * timestamp flag, signing time and certificate validity, trust and revocation columns. Load reads
 * the proxy and CRL settings and starts Verify when a path came in through ApplicationData.
 * Otherwise btnInputFile picks the file and then calls Verify. Verify opens the file into
 * Verificator, keeping the input stream (and, for a detached signature, the original-file stream)
 * open. It validates each signature, fills OTable and Certificate_Semnatari, and sets _Result,
 * _Details and _Error_Message. The save, certificate, timestamp and co-sign handlers run
 * afterwards, and they read those fields and use the list's selected index into both Verificator's
 * signatures and Certificate_Semnatari.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using EasySign.PKCS7;
using SBUtils;
using SBStrUtils;
using SBPKICommon;
using SBMIME;
using SBX509;
using SBCryptoProv;
using SBCustomCertStorage;
using SBCMS;
using log4net;
using log4net.Appender;

namespace EasySign
{
	/// <summary>
	/// Form that verifies a CMS/PKCS7 signed file and lists one row per signature. From that list
	/// the user can view the signer or timestamp certificate, save the signed content, or start
	/// co-signing.
	/// </summary>
	public class FVerify : System.Windows.Forms.Form
	{
		/// <summary>
		/// Designer-created controls. The ones read at run time are lsbSemnatari, whose selected
		/// index drives the view, timestamp and save actions, and the labels and buttons whose
		/// texts InitializeLanguageManager replaces.
		/// </summary>
		private System.Windows.Forms.StatusBarPanel stpMain;
		private System.Windows.Forms.GroupBox grpMain;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.StatusBar stbMain;
		private System.Windows.Forms.TextBox txtInputFile;
		private System.Windows.Forms.Button btnInputFile;
		/// <summary>
		/// Filtered to .p7m and .p7s files. btnInputFile_Click resets its FileName after each use,
		/// so an empty FileName after the dialog means it was cancelled.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog ofdOpen;
		private System.Windows.Forms.Label lblInputFile;
		private System.Windows.Forms.SaveFileDialog sfdSave;
		private System.Windows.Forms.Button btnSalveaza;
		private System.Windows.Forms.Button btnInchide;
		private System.Windows.Forms.Label lblRVSemnatura;
		/// <summary>
		/// Bound to OTable by Verify, which shows each row's Text column. Its selected index is the
		/// only link from a row back to a signature and a certificate.
		/// </summary>
		private System.Windows.Forms.ListBox lsbSemnatari;
		private System.Windows.Forms.Label lblSemnatari;
		private System.Windows.Forms.Label lblCR;
		private System.Windows.Forms.Label lblCV;
		private System.Windows.Forms.Label lblCI;
		private System.Windows.Forms.LinkLabel llbCosemneaza;
		private System.Windows.Forms.Label lblData;
		private System.Windows.Forms.Button btnVCertificat;
        private System.Windows.Forms.Button btnDetails;
        private System.Windows.Forms.PictureBox pcbBanner;
		private System.Windows.Forms.Button btnVCertificat_TSA;
        private System.Windows.Forms.Label lblTS;
        /// <summary>
        /// Shown only by Verify for a detached signature, to let the user pick the file whose bytes
        /// were signed.
        /// </summary>
        private OpenFileDialog ofdChooseSignedFile;
            
		/// <summary>
		/// InitializeComponent must run before InitializeLanguageManager, because the localized
		/// texts and tooltips overwrite the ones the designer sets.
		/// </summary>
		public FVerify(ApplicationData ApplicationData)
		{
			InitializeComponent();
            InitializeLanguageManager();
			// Replaces the default ApplicationData created by the field initializer. From here on,
			// Load, Verify and the handlers read paths, the silent-mode flag and State from the
			// caller's object.
			_ApplicationData = ApplicationData;

            // Set before Certificate_Semnatari or any other SecureBlackbox object in this form is
            // created.
            SBUtils.__Global.SetLicenseKey("YOUR-SECUREBLACKBOX-LICENSE-KEY");

            // Created once per form and emptied with Clear before each verification, so it is
            // never null when a handler reads it.
            Certificate_Semnatari = new TElMemoryCertStorage();
		}

        /// <summary>
        /// Filled in Verify, in the order signatures are processed, and read back using the list
        /// box's selected index. It is cleared before each new file is verified.
        /// </summary>
        private TElMemoryCertStorage Certificate_Semnatari;
        /// <summary>
        /// The signed message currently loaded. SaveFile, SaveFileWithBrowseDialog and the
        /// timestamp view read signatures and content from it after Verify returns.
        /// </summary>
        private TElSignedCMSMessage Verificator;

        /// <summary>
        /// Left open after Verify so the message can still read its data when content is saved. The
        /// next Verify call closes and replaces it.
        /// </summary>
        private System.IO.FileStream sInput;
        /// <summary>
        /// Holds the user-chosen original file for a detached signature. It stays open for the same
        /// reason as sInput.
        /// </summary>
        private System.IO.FileStream sClearData;

        /// <summary>
        /// Placeholder value. The constructor overwrites it, so it is never the object the form
        /// actually works with.
        /// </summary>
        private ApplicationData _ApplicationData = new ApplicationData(true);
        /// <summary>
        /// Holds the last dialog shown by btnDetails_Click. Elsewhere, messages go through local
        /// FMessage variables.
        /// </summary>
        private FMessage _FMessage;

        // Variabile pentru log4net
        private bool ForceCRLDownload;
        /// <summary>
        /// Created by InitializeLanguageManager from the constructor. Every localized message and
        /// control text in this form is read through it, including _Result values compared in
        /// btnSalveaza_Click.
        /// </summary>
        private System.Resources.ResourceManager rm;
        /// <summary>
        /// Assigned in Load after log4net is configured. Handlers and Verify log their caught
        /// exceptions through it.
        /// </summary>
        protected ILog log;

        /// <summary>
        /// The file name taken from the selected signature's custom attribute, stripped of
        /// directories by NumeFaraDirector. It is a field, so a value found in one save stays until
        /// another signature supplies a new one.
        /// </summary>
        private string NumeFisierOriginal = "";
        /// <summary>
        /// Backs lsbSemnatari, with one row per signature. Load adds its Text and Value columns,
        /// and Verify clears and refills it on every run.
        /// </summary>
        private DataTable OTable = new DataTable();

        // Variabile ce arata cat de sigura a fost semnatura
        private string _Result = "";
        /// <summary>
        /// _Details holds the reason shown under _Result in the details dialog. _Result holds the
        /// localized outcome text shown in lblRVSemnatura; btnSalveaza_Click compares it with the
        /// localized "Signature_Valid" string to decide whether to warn before saving.
        /// </summary>
        private string _Details = "";
        /// <summary>
        /// An empty value means no error has been recorded. Verify uses it to decide whether to
        /// list signers, and co-signing is allowed only while it is empty.
        /// </summary>
        private string _Error_Message = "";

        // atributele ce ajuta la descarcarea CRL-ului
        private string Proxy_IP = "";
        /// <summary>
        /// The four proxy fields are filled in Load. They stay empty for a direct connection, and
        /// Proxy_IP and Proxy_Port are also emptied when the system proxy sends the probe request
        /// directly. Verify passes them to the online CRL and OCSP checks.
        /// </summary>
        private string Proxy_Port = "";
        private string Proxy_Username = "";
        private string Proxy_Password = "";
        /// <summary>
        /// An empty value makes Verify use the online CRL check with the proxy values. Any other
        /// value is passed as the local CRL folder.
        /// </summary>
        private string CRL_Directory = "";

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool Disposing )
		{
			// Controls and file streams are released only on an explicit dispose; when called with
			// false, only the base class runs.
			if( Disposing )
			{
				if(components != null)
					components.Dispose();
				// the verified file and its original stay open for saving until the form goes
				if (sInput != null)
					sInput.Close();
				if (sClearData != null)
					sClearData.Close();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FVerify));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.btnInchide = new System.Windows.Forms.Button();
            this.btnSalveaza = new System.Windows.Forms.Button();
            this.llbCosemneaza = new System.Windows.Forms.LinkLabel();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblTS = new System.Windows.Forms.Label();
            this.btnVCertificat_TSA = new System.Windows.Forms.Button();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.btnDetails = new System.Windows.Forms.Button();
            this.btnVCertificat = new System.Windows.Forms.Button();
            this.lblData = new System.Windows.Forms.Label();
            this.lblCI = new System.Windows.Forms.Label();
            this.lblCV = new System.Windows.Forms.Label();
            this.lblCR = new System.Windows.Forms.Label();
            this.lsbSemnatari = new System.Windows.Forms.ListBox();
            this.lblRVSemnatura = new System.Windows.Forms.Label();
            this.lblInputFile = new System.Windows.Forms.Label();
            this.txtInputFile = new System.Windows.Forms.TextBox();
            this.btnInputFile = new System.Windows.Forms.Button();
            this.lblSemnatari = new System.Windows.Forms.Label();
            this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
            this.sfdSave = new System.Windows.Forms.SaveFileDialog();
            this.ofdChooseSignedFile = new System.Windows.Forms.OpenFileDialog();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.grpMain.SuspendLayout();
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
            // grpMain
            // 
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Controls.Add(this.btnSalveaza);
            this.grpMain.Controls.Add(this.llbCosemneaza);
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpMain.Location = new System.Drawing.Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new System.Drawing.Size(582, 390);
            this.grpMain.TabIndex = 1;
            this.grpMain.TabStop = false;
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((System.Drawing.Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new System.Drawing.Point(423, 350);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(144, 35);
            this.btnInchide.TabIndex = 7;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // btnSalveaza
            // 
            this.btnSalveaza.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnSalveaza.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSalveaza.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnSalveaza.Image = ((System.Drawing.Image)(resources.GetObject("btnSalveaza.Image")));
            this.btnSalveaza.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSalveaza.Location = new System.Drawing.Point(272, 350);
            this.btnSalveaza.Name = "btnSalveaza";
            this.btnSalveaza.Size = new System.Drawing.Size(144, 35);
            this.btnSalveaza.TabIndex = 0;
            this.btnSalveaza.Text = "Salveaza";
            this.btnSalveaza.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnSalveaza, "Apasa pentru a salva documentul original");
            this.btnSalveaza.Click += new System.EventHandler(this.btnSalveaza_Click);
            // 
            // llbCosemneaza
            // 
            this.llbCosemneaza.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.llbCosemneaza.Location = new System.Drawing.Point(14, 346);
            this.llbCosemneaza.Name = "llbCosemneaza";
            this.llbCosemneaza.Size = new System.Drawing.Size(145, 41);
            this.llbCosemneaza.TabIndex = 6;
            this.llbCosemneaza.TabStop = true;
            this.llbCosemneaza.Text = "Cosemneaza";
            this.llbCosemneaza.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.llbCosemneaza.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llbCosemneaza_LinkClicked);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.lblTS);
            this.pnlMain.Controls.Add(this.btnVCertificat_TSA);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.btnDetails);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.lblData);
            this.pnlMain.Controls.Add(this.lblCI);
            this.pnlMain.Controls.Add(this.lblCV);
            this.pnlMain.Controls.Add(this.lblCR);
            this.pnlMain.Controls.Add(this.lsbSemnatari);
            this.pnlMain.Controls.Add(this.lblRVSemnatura);
            this.pnlMain.Controls.Add(this.lblInputFile);
            this.pnlMain.Controls.Add(this.txtInputFile);
            this.pnlMain.Controls.Add(this.btnInputFile);
            this.pnlMain.Controls.Add(this.lblSemnatari);
            this.pnlMain.Location = new System.Drawing.Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(553, 314);
            this.pnlMain.TabIndex = 2;
            // 
            // lblTS
            // 
            this.lblTS.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblTS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTS.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTS.ForeColor = System.Drawing.Color.DarkRed;
            this.lblTS.Location = new System.Drawing.Point(229, 154);
            this.lblTS.Name = "lblTS";
            this.lblTS.Size = new System.Drawing.Size(27, 23);
            this.lblTS.TabIndex = 12;
            this.lblTS.Text = "MT";
            this.lblTS.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblTS, "Semnatura este marcata temporal?");
            // 
            // btnVCertificat_TSA
            // 
            this.btnVCertificat_TSA.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat_TSA.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat_TSA.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat_TSA.Image")));
            this.btnVCertificat_TSA.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat_TSA.Location = new System.Drawing.Point(523, 179);
            this.btnVCertificat_TSA.Name = "btnVCertificat_TSA";
            this.btnVCertificat_TSA.Size = new System.Drawing.Size(30, 22);
            this.btnVCertificat_TSA.TabIndex = 5;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat_TSA, "Apasa pentru a vedea marca temporala a semnaturii selectate");
            this.btnVCertificat_TSA.Click += new System.EventHandler(this.btnVCertificat_TSA_Click);
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcbBanner.Image = ((System.Drawing.Image)(resources.GetObject("pcbBanner.Image")));
            this.pcbBanner.Location = new System.Drawing.Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new System.Drawing.Size(553, 69);
            this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pcbBanner.TabIndex = 5;
            this.pcbBanner.TabStop = false;
            // 
            // btnDetails
            // 
            this.btnDetails.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnDetails.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDetails.Image = ((System.Drawing.Image)(resources.GetObject("btnDetails.Image")));
            this.btnDetails.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnDetails.Location = new System.Drawing.Point(523, 116);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(30, 23);
            this.btnDetails.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.btnDetails, "Apasa pentru a afisa informatii suplimentare");
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat.Image")));
            this.btnVCertificat.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat.Location = new System.Drawing.Point(523, 154);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new System.Drawing.Size(30, 23);
            this.btnVCertificat.TabIndex = 4;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new System.EventHandler(this.btnVCertificat_Click);
            // 
            // lblData
            // 
            this.lblData.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblData.ForeColor = System.Drawing.Color.DarkRed;
            this.lblData.Location = new System.Drawing.Point(256, 154);
            this.lblData.Name = "lblData";
            this.lblData.Size = new System.Drawing.Size(160, 23);
            this.lblData.TabIndex = 0;
            this.lblData.Text = "Data";
            this.lblData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblCI
            // 
            this.lblCI.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCI.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCI.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCI.Location = new System.Drawing.Point(445, 154);
            this.lblCI.Name = "lblCI";
            this.lblCI.Size = new System.Drawing.Size(27, 23);
            this.lblCI.TabIndex = 0;
            this.lblCI.Text = "CI";
            this.lblCI.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCI, "Certificatul este de incredere?");
            // 
            // lblCV
            // 
            this.lblCV.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCV.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCV.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCV.Location = new System.Drawing.Point(416, 154);
            this.lblCV.Name = "lblCV";
            this.lblCV.Size = new System.Drawing.Size(29, 23);
            this.lblCV.TabIndex = 0;
            this.lblCV.Text = "CV";
            this.lblCV.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCV, "Certificatul este valid?");
            // 
            // lblCR
            // 
            this.lblCR.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCR.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCR.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCR.Location = new System.Drawing.Point(472, 154);
            this.lblCR.Name = "lblCR";
            this.lblCR.Size = new System.Drawing.Size(50, 23);
            this.lblCR.TabIndex = 0;
            this.lblCR.Text = "CR";
            this.lblCR.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCR, "Certificatul este revocat?");
            // 
            // lsbSemnatari
            // 
            this.lsbSemnatari.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lsbSemnatari.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lsbSemnatari.Font = new System.Drawing.Font("Courier New", 9F);
            this.lsbSemnatari.ItemHeight = 17;
            this.lsbSemnatari.Location = new System.Drawing.Point(1, 177);
            this.lsbSemnatari.Name = "lsbSemnatari";
            this.lsbSemnatari.ScrollAlwaysVisible = true;
            this.lsbSemnatari.Size = new System.Drawing.Size(521, 55);
            this.lsbSemnatari.TabIndex = 3;
            this.lsbSemnatari.DoubleClick += new System.EventHandler(this.lsbSemnatari_DoubleClick);
            // 
            // lblRVSemnatura
            // 
            this.lblRVSemnatura.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblRVSemnatura.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblRVSemnatura.Font = new System.Drawing.Font("Courier New", 9F);
            this.lblRVSemnatura.Location = new System.Drawing.Point(1, 116);
            this.lblRVSemnatura.Name = "lblRVSemnatura";
            this.lblRVSemnatura.Size = new System.Drawing.Size(521, 23);
            this.lblRVSemnatura.TabIndex = 0;
            this.lblRVSemnatura.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInputFile
            // 
            this.lblInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblInputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblInputFile.Location = new System.Drawing.Point(1, 79);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(72, 23);
            this.lblInputFile.TabIndex = 0;
            this.lblInputFile.Text = "D. Semnat";
            this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblInputFile, "Documentul semnat");
            // 
            // txtInputFile
            // 
            this.txtInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtInputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtInputFile.Location = new System.Drawing.Point(73, 79);
            this.txtInputFile.Name = "txtInputFile";
            this.txtInputFile.ReadOnly = true;
            this.txtInputFile.Size = new System.Drawing.Size(449, 24);
            this.txtInputFile.TabIndex = 0;
            this.txtInputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtInputFile, "Calea documentului semnat");
            this.txtInputFile.Enter += new System.EventHandler(this.txtImputFile_Enter);
            this.txtInputFile.Leave += new System.EventHandler(this.txtImputFile_Leave);
            // 
            // btnInputFile
            // 
            this.btnInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnInputFile.Image")));
            this.btnInputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnInputFile.Location = new System.Drawing.Point(523, 79);
            this.btnInputFile.Name = "btnInputFile";
            this.btnInputFile.Size = new System.Drawing.Size(30, 23);
            this.btnInputFile.TabIndex = 1;
            this.Main_Tool_Tip.SetToolTip(this.btnInputFile, "Apasa pentru a selecta documentul semnat");
            this.btnInputFile.Click += new System.EventHandler(this.btnInputFile_Click);
            // 
            // lblSemnatari
            // 
            this.lblSemnatari.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblSemnatari.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSemnatari.ForeColor = System.Drawing.Color.DarkRed;
            this.lblSemnatari.Location = new System.Drawing.Point(1, 154);
            this.lblSemnatari.Name = "lblSemnatari";
            this.lblSemnatari.Size = new System.Drawing.Size(228, 23);
            this.lblSemnatari.TabIndex = 0;
            this.lblSemnatari.Text = "Semnatari";
            this.lblSemnatari.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ofdOpen
            // 
            this.ofdOpen.Filter = "PKCS7 Signed Message ( *.p7m )|*.p7m|PKCS7 Signed Message ( *.p7s )|*.p7s";
            // 
            // sfdSave
            // 
            this.sfdSave.Filter = "All Files ( *.* )|*.*";
            // 
            // ofdChooseSignedFile
            // 
            this.ofdChooseSignedFile.Title = "Alegeti fisierul original:";
            // 
            // FVerify
            // 
            this.AcceptButton = this.btnSalveaza;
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
            this.Name = "FVerify";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Verifica semnatura)";
            this.Load += new System.EventHandler(this.FVerify_Load);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Created in InitializeComponent inside the components container.
        /// InitializeLanguageManager replaces most of the designer tooltips.
        /// </summary>
        private System.Windows.Forms.ToolTip Main_Tool_Tip;
        /// <summary>
        /// Owns the tooltip component and is disposed with the form in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.ComponentModel.Container Components;

        #region Events
        /// <summary>
        /// Logging is configured here, so log must not be used before Load runs. rm is already set
        /// by the constructor, so the catch below can use it.
        /// </summary>
        private void FVerify_Load(Object Sender, EventArgs E)
        {
            // Configures logging to the per-user application data folder before the logger is
            // fetched.
            CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
            log = log4net.LogManager.GetLogger(typeof(FVerify));
            log.Info("Verify started.\r\n");

            // Load runs once per form instance, so the columns are added only once. Verify later
            // calls Clear, which removes rows but keeps the columns.
            OTable.Columns.Add("Text", typeof(string));
            OTable.Columns.Add("Value", typeof(int));

            // Verify turns the link on only when it finishes with no error recorded.
            llbCosemneaza.Enabled = false;

            // The long-path display keeps the first 20 and the last 25 characters with " ... "
            // between them. For example, a 60-character path shows as 20 + 5 + 25 = 50 characters.
            // In silent mode the path is hidden behind "...".
            if (_ApplicationData.ImputFilePath != "")
            {
                if (_ApplicationData.SilentMode)
                {
                    txtInputFile.Text = "...";
                }
                else if (_ApplicationData.ImputFilePath.Length > 50)
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower()
                            + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                }
                else
                {
                    // Only the displayed text is lower-cased; ImputFilePath keeps its original
                    // case for opening and for co-signing.
                    txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
                }

                // A path given at startup cannot be replaced from this form.
                btnInputFile.Enabled = false;
            }

            // Co-signing would start another process and exit, so silent mode hides the link
            // instead of leaving it disabled.
            if (_ApplicationData.SilentMode)
            {
                llbCosemneaza.Visible = false;
            }

            // Cleared before the automatic verification below, so certificate indexes start at 0
            // and match the first list row.
            Certificate_Semnatari.Clear();

            // get configuration file parameters
            // proxy username and password will be null if they are not specified in the config file
            // in this case, the CRL component will ignore their existence
            try
            {
                // Proxy fields stay empty when a direct connection is configured.
                if (!Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
                {
                    // The direct-connection setting is a boolean, but this one and
                    // Force_CRL_Download are strings compared with the exact text "true".
                    if (Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {
                        // extract web proxy info
                        Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.proxy-probe.example")).Host;
                        // A second GetProxy call is made for the port. For a request the system
                        // proxy would not route, GetProxy returns the probe URI itself, so the
                        // host check below detects that case.
                        Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.proxy-probe.example")).Port.ToString();

                        // if cannot read settings, they are considered null
                        if (Proxy_IP.Equals("www.proxy-probe.example"))
                        {
                            Proxy_IP = "";
                            Proxy_Port = "";
                        }
                    }
                    else
                    {
                        // use proxy IP and proxy port to connect to the internet
                        Proxy_IP = Properties.Settings.Default.Proxy_IP;
                        Proxy_Port = Properties.Settings.Default.Proxy_Port;
                    }

                    // Credentials come from the settings in both proxy branches, including when
                    // host and port were taken from the system proxy.
                    Proxy_Username = Properties.Settings.Default.Proxy_Username;
                    Proxy_Password = Properties.Settings.Default.Proxy_Password;
                }

                // Exact, case-sensitive comparison: only the text "true" turns forced CRL download
                // on.
                if (Properties.Settings.Default.Force_CRL_Download.Equals("true"))
                {
                    ForceCRLDownload = true;
                }
                else
                {
                    ForceCRLDownload = false;
                }


                // get CRL local directory
                string CRL_Local_Directory = Properties.Settings.Default.CRL_Local_Directory;

                // An empty directory later selects online CRL checking with the proxy settings. A
                // non-empty one selects the local CRL overload.
                if (!CRL_Local_Directory.Equals(""))
                {
                    CRL_Directory = CRL_Local_Directory;
                }
                else
                {
                    CRL_Directory = "";
                }
            }
            catch (Exception pEx)
            {
                // If reading any setting throws, the fields not yet set keep their defaults (empty
                // proxy, no forced download, empty CRL folder). The message is shown, and
                // verification below still runs.
                FMessage FMsg = new FMessage(rm.GetString("Corrupt_ConfigFile"), "Accepta");
                FMsg.ShowDialog();
                log.Error("Fisierul de configurare este corupt!", pEx);
            }



            // Verification starts automatically only for a file passed in at startup. Otherwise it
            // waits for btnInputFile.
            if (_ApplicationData.ImputFilePath != "")
            {
                // Runs on the UI thread inside Load, so the form waits for the whole verification,
                // including any dialogs it opens.
                Verify();
            }
        }

        /// <summary>
        /// btnInchide is also the form's CancelButton, so pressing Escape takes this path too.
        /// </summary>
        private void btnInchide_Click(Object Sender, EventArgs E)
        {
            // Closes the whole application, not just this form.
            Application.Exit();
        }

        private void btnInputFile_Click(Object Sender, EventArgs E)
        {
            // Blocks picking a new file while State is set. Verify sets State during a run and
            // clears it only when it completes without an unhandled exception.
            if (_ApplicationData.State != "Verifing")
            {
                ofdOpen.ShowDialog();

                // FileName is empty when the dialog is cancelled. It is reset below so that a
                // later cancel is not mistaken for the previous choice.
                if (ofdOpen.FileName != "")
                {
                    // The new path goes into the shared ApplicationData, where Verify, the save
                    // methods and co-signing read it.
                    _ApplicationData.ImputFilePath = ofdOpen.FileName;

                    if (_ApplicationData.SilentMode)
                    {
                        txtInputFile.Text = "...";
                    }
                    else if (_ApplicationData.ImputFilePath.Length > 50)
                    {
                        txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower()
                                + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                    }
                    else
                    {
                        txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
                    }

                    ofdOpen.FileName = "";

                    // Previous signer certificates are dropped so indexes match the new list.
                    Certificate_Semnatari.Clear();

                    // Verify closes the streams and message from the previous file before opening
                    // this one.
                    Verify();
                }
            }
        }

        /// <summary>
        /// Shows the full path while the box has focus; Leave restores the shortened form.
        /// </summary>
        private void txtImputFile_Enter(Object Sender, EventArgs E)
        {
            // In silent mode the box shows "..." even with focus, so the path is never displayed.
            if (_ApplicationData.SilentMode)
            {
                txtInputFile.Text = "...";
            }
            else
            {
                txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
            }
        }

        /// <summary>
        /// Applies the same shortening rule as Load and btnInputFile_Click. For example, a
        /// 40-character path is shown whole in lower case.
        /// </summary>
        private void txtImputFile_Leave(Object Sender, EventArgs E)
        {
            if (_ApplicationData.SilentMode)
            {
                txtInputFile.Text = "...";
            }
            else
            {
                if (_ApplicationData.ImputFilePath.Length > 50)
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower()
                            + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                }
                else
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
                }
            }
        }

        // pastreaza doar numele fisierului, fara directoare
        private static string NumeFaraDirector(string Nume)
        {
            // A null or empty name gives "", which callers treat as no embedded file name.
            if (string.IsNullOrEmpty(Nume))
            {
                return "";
            }

            // Backslash, slash and colon all count as separators. For example, "C:\\dir\\a.pdf"
            // gives "a.pdf", and "C:a.pdf" also gives "a.pdf".
            int Pozitie = Nume.LastIndexOfAny(new char[] { '\\', '/', ':' });
            string Rezultat = Pozitie >= 0 ? Nume.Substring(Pozitie + 1) : Nume;

            // Names made only of dots and spaces, such as ".." or " . ", become "" so they cannot
            // point at the current or parent folder when joined to an output path.
            if (Rezultat.Trim().Trim('.').Length == 0)
            {
                return "";
            }

            return Rezultat;
        }

        /// <summary>
        /// Saves to OutputFilePath + "." + the file name embedded in the selected signature. If
        /// that attribute is absent, NumeFisierOriginal keeps its value from an earlier call, or
        /// "".
        /// </summary>
        private void SaveFile()
        {
            // Uses the selected list index as a signature index, so the list must have been built
            // from Verificator in signature order.
            TElCMSSignature verSignature = Verificator.get_Signatures(lsbSemnatari.SelectedIndex);
            // The text OID is converted to the binary form that FindAttribute compares against.
            byte[] attrOID = SBStrUtils.__Global.StrToOID("1.3.6.1.4.1.311.88.2.2");
            // A negative index means the signature has no such attribute, and NumeFisierOriginal
            // is left as it was.
            int index = verSignature.CustomSignedAttributes.FindAttribute(attrOID);
            if (index >= 0)
            {
                // Only the first value of the attribute is read. Its directories are stripped so
                // the saved path stays in the folder of OutputFilePath.
                NumeFisierOriginal = NumeFaraDirector(PKCS7.PKCS7_Helper.ExtrageAtributNumeFisier(verSignature.CustomSignedAttributes.get_Values(index)[0]));
            }

            try
            {
                // The embedded name is appended after a dot. For example, OutputFilePath
                // "C:\\out\\doc" and name "a.pdf" give "C:\\out\\doc.a.pdf".
                SCHelper.SaveContent(_ApplicationData.OutputFilePath + "." + NumeFisierOriginal, Verificator);

                FMessage FMsg = new FMessage(rm.GetString("Document_Saved"), "Accepta");
                FMsg.ShowDialog();

                // daca aplicatia este in modul silent, atunci se inchide automat
                // dupa salvarea continutului
                if (_ApplicationData.SilentMode)
                {
                    // Silent mode ends the application once the content is saved.
                    Application.Exit();
                }
            }
            catch (Exception pEx)
            {
                // Save errors are reported and logged here, so the catch in btnSalveaza_Click only
                // sees failures raised before this try, such as reading the selected signature.
                FMessage FMsg = new FMessage(rm.GetString("Document_Save_Error"), "Accepta");
                FMsg.ShowDialog();
                log.Error("Eroare la salvarea documentului!", pEx);
            }
        }


        /// <summary>
        /// Like SaveFile, but the user picks the target file. The suggested name is the embedded
        /// file name, or else the input name without its last extension.
        /// </summary>
        private void SaveFileWithBrowseDialog()
        {
            TElCMSSignature verSignature = Verificator.get_Signatures(lsbSemnatari.SelectedIndex);
            byte[] attrOID = SBStrUtils.__Global.StrToOID("1.3.6.1.4.1.311.88.2.2");
            int index = verSignature.CustomSignedAttributes.FindAttribute(attrOID);
            if (index >= 0)
            {
                NumeFisierOriginal = NumeFaraDirector(PKCS7.PKCS7_Helper.ExtrageAtributNumeFisier(verSignature.CustomSignedAttributes.get_Values(index)[0]));
            }

            // The dialog opens in the folder of the signed file.
            sfdSave.InitialDirectory = Path.GetDirectoryName(_ApplicationData.ImputFilePath);

            if (NumeFisierOriginal.Equals(""))
            {
                // Removes the last extension from the input name. For example, "doc.pdf.p7m" gives
                // "doc.pdf".
                sfdSave.FileName = _ApplicationData.ImputFileName.Substring(0, (_ApplicationData.ImputFileName.Length
                        - (_ApplicationData.ImputFileName.Length - _ApplicationData.ImputFileName.LastIndexOf('.'))));
            }
            else
            {
                sfdSave.FileName = NumeFisierOriginal;
            }

            // Cancelling the dialog saves nothing and shows no message.
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // Repaints after the dialog closes so the form is not left half-drawn while
                // saving.
                this.Refresh();
                // The wait cursor is put back by the finally block in btnSalveaza_Click, which
                // calls this method.
                this.Cursor = Cursors.WaitCursor;

                try
                {
                    SCHelper.SaveContent(sfdSave.FileName, Verificator);

                    FMessage FMsg = new FMessage(rm.GetString("Document_Saved"), "Accepta");
                    FMsg.ShowDialog();
                }
                catch (Exception pEx)
                {
                    FMessage FMsg = new FMessage(rm.GetString("Document_Save_Error"), "Accepta");
                    FMsg.ShowDialog();
                    log.Error("Eroare la salvarea documentului!", pEx);
                }
            }
        }

        /// <summary>
        /// btnSalveaza is the form's AcceptButton, so pressing Enter also starts a save.
        /// </summary>
        private void btnSalveaza_Click(Object Sender, EventArgs E)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // se salveaza continutul semnaturii selectate

                // daca am un output-file default, atunci salvez
                if (_ApplicationData.OutputFilePath != "")
                {
                    // daca semnatura este valida, atunci salvez automat
                    if (_Result.Equals(rm.GetString("Signature_Valid")))
                    {
                        SaveFile();
                    }
                    else
                    {
                        // daca semnatura nu este valida, pun userul in garda ca 
                        // datele de output pot fi corupte
                        FMessage FMsg = new FMessage(rm.GetString("Signature_Invalid_Save_File_Warning"), "Da/Nu");
                        FMsg.ShowDialog();

                        // Result is true only when the user answered yes; otherwise nothing is
                        // saved.
                        if (FMsg.Result)    // daca DA, salvez
                        {
                            SaveFile();
                        }
                    }
                }
                else
                {
                    // daca semnatura este valida, atunci salvez automat dar intreb userul de fisierul in care 
                    // vrea sa salveze
                    if (_Result.Equals(rm.GetString("Signature_Valid")))
                    {
                        SaveFileWithBrowseDialog();
                    }
                    else
                    {
                        // daca semnatura nu este valida, pun userul in garda ca 
                        // datele de output pot fi corupte
                        FMessage FMsg = new FMessage(rm.GetString("Signature_Invalid_Save_File_Warning"), "Da/Nu");
                        FMsg.ShowDialog();

                        if (FMsg.Result)    // daca DA, salvez
                        {
                            SaveFileWithBrowseDialog();
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                FMessage FMsg = new FMessage(rm.GetString("Document_Save_Error"), "Accepta");
                FMsg.ShowDialog();
                log.Error("Eroare la salvarea documentului!", pEx);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void llbCosemneaza_LinkClicked(Object Sender, LinkLabelLinkClickedEventArgs E)
        {
            // Co-signing requires a loaded file with no verification error. It starts EasySign.exe
            // with -s, passing the same path as both input and output, and then exits this
            // process.
            if (_ApplicationData.ImputFilePath != "" && _Error_Message == "")
            {
                // Both paths are wrapped in quotes so that paths with spaces reach the new process
                // as single arguments.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s \"" + _ApplicationData.ImputFilePath
                                                + "\" \"" + _ApplicationData.ImputFilePath + "\"");

                // This process ends right after starting the new one, so the streams held open for
                // saving are released.
                Application.Exit();
            }
            else
            {
                FMessage FMsg = new FMessage(rm.GetString("Select_Valid_Signature"), "Accepta");
                FMsg.ShowDialog();
            }
        }

        private void lsbSemnatari_DoubleClick(Object Sender, EventArgs E)
        {
            // The index is used both for the list row and for Certificate_Semnatari.
            if (lsbSemnatari.SelectedIndex != -1)
            {
                try
                {
                    // se face afisarea informatiilor (date, certificat)
                    TElX509Certificate Certificat = Certificate_Semnatari.get_Certificates(lsbSemnatari.SelectedIndex);

                    // The form passes itself as the third argument and shows the certificate
                    // dialog modally.
                    FCertificate _FCertificate = new FCertificate(_ApplicationData, Certificat, this);
                    _FCertificate.ShowDialog();
                }
                catch (Exception pEx)
                {
                    // A row whose signature reported an error has no certificate at its index, so
                    // reading it fails and this message is shown.
                    FMessage FMsg = new FMessage(rm.GetString("Certificate_Display_Error"), "Accepta");
                    FMsg.ShowDialog();
                    log.Error("Eroare de afisare a informatiilor!", pEx);
                }
            }
            else
            {
                FMessage FMsg = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
                FMsg.ShowDialog();
            }
        }

        /// <summary>
        /// Same action as double-clicking a row, but it also handles a null certificate, and its
        /// messages are fixed texts rather than localized ones.
        /// </summary>
        private void btnVCertificat_Click(object sender, EventArgs e)
        {
            if (lsbSemnatari.SelectedIndex != -1)
            {
                try
                {
                    TElX509Certificate Certificat = Certificate_Semnatari.get_Certificates(lsbSemnatari.SelectedIndex);

                    if (Certificat != null)
                    {
                        FCertificate _FCertificate = new FCertificate(_ApplicationData, Certificat, this);
                        _FCertificate.ShowDialog();
                    }
                    else
                    {
                        FMessage FMsg = new FMessage("Certificatul nu a putut fi extras!", "Accepta");
                        FMsg.ShowDialog();
                    }
                }
                catch (Exception pEx)
                {
                    FMessage FMsg = new FMessage("Eroare de afisare a informatiilor!", "Accepta");
                    FMsg.ShowDialog();
                    log.Error("Eroare de afisare a informatiilor!", pEx);
                }
            }
            else
            {
                FMessage FMsg = new FMessage("Selectati mai intai un certificat!", "Accepta");
                FMsg.ShowDialog();
            }
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            // Details are shown only after a result exists and no verification is running.
            // Repeated texts are shown once.
            if (_Result != "" && _ApplicationData.State == "")
            {
                string strMessage = "";

                if (_Result != "")
                {
                    strMessage = strMessage + _Result;
                }

                // Equal texts are not repeated. For example, _Result "X", _Details "X" and
                // _Error_Message "Y" give "X", a line break, then "Y".
                if (_Details != "" && _Details != _Result)
                {
                    strMessage = strMessage + "\r\n" + _Details;
                }

                if (_Error_Message != "" && _Error_Message != _Details && _Error_Message != _Result)
                {
                    strMessage = strMessage + "\r\n" + _Error_Message;
                }

                _FMessage = new FMessage(strMessage, "Accepta");
                _FMessage.ShowDialog();
            }
            else
            {
                // This path is also taken when no file has been verified yet, or when an earlier
                // Verify call ended with State still set.
                _FMessage = new FMessage(rm.GetString("No_Extra_Details"), "Accepta");
                _FMessage.ShowDialog();
            }
        }

        private void pcbBanner_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the certificate dialog with the selected signature and its signer certificate,
        /// through the FCertificate constructor that takes a signature.
        /// </summary>
        private void btnVCertificat_TSA_Click(object sender, EventArgs e)
        {
            if (lsbSemnatari.SelectedIndex != -1)
            {
                try
                {
                    // Both lookups use the same selected index, so a row whose signature failed
                    // validation has no certificate at that index and lands in the catch below.
                    TElCMSSignature Semnatura = Verificator.get_Signatures(lsbSemnatari.SelectedIndex);
                    TElX509Certificate Certificat = Certificate_Semnatari.get_Certificates(lsbSemnatari.SelectedIndex);

                    if (Semnatura != null && Certificat != null)
                    {
                        FCertificate _FCertificate = new FCertificate(Semnatura, Certificat, this);
                        _FCertificate.ShowDialog();
                    }
                    else
                    {
                        FMessage _FMessage = new FMessage(rm.GetString("Certificate_Information_Unavailable"), "Accepta");
                        _FMessage.ShowDialog();
                    }
                }
                catch (Exception pEx)
                {
                    FMessage FMsg = new FMessage(rm.GetString("Certificate_Display_Error"), "Accepta");
                    FMsg.ShowDialog();
                    log.Error("Eroare de afisare a informatiilor!", pEx);
                }
            }
            else
            {
                FMessage _FMessage = new FMessage(rm.GetString("Select_Signature"), "Accepta");
                _FMessage.ShowDialog();
            }
        }
        #endregion

        #region Functions
        private void VerifyThread()
        {
            // Verify touches controls and shows dialogs, so a background thread must marshal it
            // onto the UI thread.
            this.Invoke(new VerifyDelegate(Verify));
        }

        /// <summary>
        /// Clears the previous results and streams, then opens the input file and, for a detached
        /// signature, the original file. It validates each signature and builds its row, binds the
        /// list, and sets the result label and the co-sign link. Errors at each stage are written
        /// to _Result, _Details and _Error_Message and shown to the user, so the later stages are
        /// skipped.
        /// </summary>
        private void Verify()
        {
            try
            {
                // Makes the form visible before any message box appears, which matters when Verify
                // is called from Load.
                this.Show();

                // Results from the previous file are cleared before anything can fail.
                _Result = "";
                _Details = "";
                _Error_Message = "";

                // State stays non-empty until the end of the try block. If an exception reaches
                // the outer catch, it is not cleared, and btnDetails_Click keeps refusing details
                // until a later run completes.
                _ApplicationData.State = "Incarcare fisier";

                lsbSemnatari.BeginUpdate();
                // DataSource is cleared first because Items.Clear is not allowed on a data-bound
                // ListBox.
                lsbSemnatari.DataSource = null;
                lsbSemnatari.Items.Clear();
                lsbSemnatari.EndUpdate();
                // Removes the rows of the previous file while keeping the columns added in Load.
                OTable.Clear();

                // Each close is wrapped separately so that a failure in one still lets the others
                // be released and set to null.
                try
                {
                    if (sInput != null)
                    {
                        try { sInput.Close(); }
                        catch (Exception pEx) { log.Error("", pEx); }
                        sInput = null;
                    }
                }
                catch (Exception pEx) { log.Error("", pEx); }

                try
                {
                    if (sClearData != null)
                    {
                        try { sClearData.Close(); }
                        catch (Exception pEx) { log.Error("", pEx); }
                        sClearData = null;
                    }
                }
                catch (Exception pEx) { log.Error("", pEx); }

                try
                {
                    if (Verificator != null)
                    {
                        try { Verificator.Close(); }
                        catch (Exception pEx) { log.Error("", pEx); }
                        Verificator = null;
                    }
                }
                catch (Exception pEx) { log.Error("", pEx); }

                // Repaints the now-empty list before the file is opened and the cursor changes.
                this.Refresh();
                this.Cursor = Cursors.WaitCursor;

                if (_ApplicationData.ImputFilePath != "")
                {
                    try
                    {
                        // Opened read-only and left open after this method returns, because saving
                        // reads the content through Verificator later.
                        sInput = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open, FileAccess.Read);
                        Verificator = new TElSignedCMSMessage();

                        // Parses the CMS structure. A file that is not a signed message fails here
                        // and is reported by the catch below as a load error.
                        Verificator.Open(sInput);

                        // A detached signature carries no content, so the user must supply the
                        // original file before validation.
                        if (Verificator.Detached)
                        {
                            try
                            {
                                FMessage _FMessage = new FMessage(rm.GetString("Sign_Detached_Signature"), "Accepta");
                                _FMessage.ShowDialog();

                                this.Refresh();
                                this.Cursor = Cursors.WaitCursor;

                                // Cancelling empties FileName, which records "not verified"
                                // and skips the signer loop.
                                if (ofdChooseSignedFile.ShowDialog() != DialogResult.OK)
                                    ofdChooseSignedFile.FileName = "";

                                this.Refresh();
                                this.Cursor = Cursors.WaitCursor;

                                // A non-empty FileName here also covers a name left over from an
                                // earlier detached verification, because only a cancel empties it.
                                if (ofdChooseSignedFile.FileName != "")
                                {
                                    sClearData = new FileStream(ofdChooseSignedFile.FileName, FileMode.Open, FileAccess.Read);
                                    // The whole original file, from offset 0 to its length, is
                                    // used as the signed content.
                                    Verificator.Content.Init(sClearData, 0, sClearData.Length);
                                }
                                else
                                {
                                    FMessage _FMessage2 = new FMessage(rm.GetString("Verify_OriginalFile_Error"), "Accepta");
                                    _FMessage2.ShowDialog();

                                    // Setting _Error_Message here keeps the signer loop from
                                    // running, so the list stays empty for this file.
                                    _Result = rm.GetString("Signature_NotVerified");
                                    _Details = rm.GetString("Detached_File_Missing");
                                    _Error_Message = rm.GetString("Signature_NotVerified");
                                }
                            }
                            catch (Exception pEx)
                            {
                                // Covers failures opening or attaching the original file. _Details
                                // and _Error_Message get the same localized text.
                                _Result = rm.GetString("Signature_NotVerified");
                                _Details = _Error_Message = rm.GetString("Detached_File_NotLoaded");

                                FMessage _FMessage = new FMessage(rm.GetString("Detached_File_NotLoaded") + " " + rm.GetString("Verify_OriginalFile_Error"), "Accepta");
                                _FMessage.ShowDialog();

                                log.Error("Semnatura nu poate fi verificata!", pEx);
                            }
                        }
                    }
                    catch (Exception pEx)
                    {
                        // Any failure opening or parsing the input file ends up here, including
                        // one thrown inside the detached branch's own handling.
                        _Result = rm.GetString("Signature_NotVerified");
                        _Details = _Error_Message = rm.GetString("Load_InputFile_Error");

                        FMessage _FMessage = new FMessage(rm.GetString("Load_InputFile_Error"), "Accepta");
                        _FMessage.ShowDialog();

                        log.Error("Semnatura nu poate fi verificata!", pEx);
                    }
                }
                else
                {
                    // No path: only _Error_Message is set. _Result stays empty, so the result
                    // label is blank and the details button reports nothing extra.
                    _Error_Message = rm.GetString("No_Input_File");

                    FMessage _FMessage = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
                    _FMessage.ShowDialog();
                }

                // Signers are listed only when loading produced no error.
                if (_Error_Message == "")
                {
                    try
                    {
                        // A message with zero signatures adds no rows. The list is then bound
                        // empty with no selection, and _Result stays empty.
                        for (int i = 0; i < Verificator.SignatureCount; i++)
                        {
                            DataRow r = OTable.NewRow();

                            TElCMSSignature verSignature = Verificator.get_Signatures(i);
                            // Each signature is validated at the moment its signer certificate
                            // became valid, not at the current time.
                            TSBCMSAdvancedSignatureValidity verValid = verSignature.Validate(verSignature.Signer.ValidFrom);
                            // The result fields are overwritten for each signature. After the
                            // loop, _Result reflects the last signature, while _Error_Message
                            // keeps the last error that was set. An asvValid result does not clear
                            // an earlier error.
                            switch (verValid)
                            {
                                case TSBCMSAdvancedSignatureValidity.asvValid:
                                    // Only the valid case clears _Details; the row text is then
                                    // built from the certificate below.
                                    _Result = rm.GetString("Signature_Valid");
                                    _Details = "";
                                    break;

                                case TSBCMSAdvancedSignatureValidity.asvCorrupt:
                                    _Result = rm.GetString("Signature_Invalid");
                                    _Details = _Error_Message = rm.GetString("Signature_Corrupt");
                                    // A failed signature's row shows just the error text. No
                                    // certificate is added for it, so Certificate_Semnatari can be
                                    // shorter than the list.
                                    r["Text"] = rm.GetString("Signature_Corrupt");
                                    break;
                                case TSBCMSAdvancedSignatureValidity.asvNoSigner:
                                    _Result = rm.GetString("Signature_NotVerified");
                                    _Details = _Error_Message = rm.GetString("Signer_NotFound");
                                    r["Text"] = rm.GetString("Signer_NotFound");
                                    break;
                                case TSBCMSAdvancedSignatureValidity.asvCounterSignatureInvalid:
                                    _Result = rm.GetString("Signature_Invalid");
                                    _Details = _Error_Message = rm.GetString("Countersignature_Invalid");
                                    r["Text"] = rm.GetString("Countersignature_Invalid");
                                    break;
                                case TSBCMSAdvancedSignatureValidity.asvTimestampInvalid:
                                    _Result = rm.GetString("Signature_Invalid");
                                    _Details = _Error_Message = rm.GetString("Timestamp_Invalid");
                                    r["Text"] = rm.GetString("Timestamp_Invalid");
                                    break;
                                case TSBCMSAdvancedSignatureValidity.asvBrokenCertificateChain:
                                    _Result = rm.GetString("Signature_NotVerified");
                                    _Details = _Error_Message = rm.GetString("Certificate_Corrupt");
                                    r["Text"] = rm.GetString("Certificate_Corrupt");
                                    break;
                                case TSBCMSAdvancedSignatureValidity.asvUntrusted:
                                    _Result = rm.GetString("Signature_NotVerified");
                                    _Details = _Error_Message = rm.GetString("Untrusted");
                                    r["Text"] = rm.GetString("Untrusted");
                                    break;
                                case TSBCMSAdvancedSignatureValidity.asvGeneralFailure:
                                    _Result = rm.GetString("Signature_NotVerified");
                                    _Details = _Error_Message = rm.GetString("General_Failure");
                                    r["Text"] = rm.GetString("General_Failure");
                                    break;
                            }

                            // Certificate details are added only while no signature processed so
                            // far has reported an error.
                            if (_Error_Message == "")
                            {
                                int iIndex = -1;
                                TElCertificateLookup vCertificateLookup = new TElCertificateLookup();
                                // The signer certificate is identified by serial number and
                                // issuer. An expired one is found too: the CV column says so.
                                vCertificateLookup.Criteria = (int)(TSBCertificateLookupCriteria.clcSerialNumber | TSBCertificateLookupCriteria.clcIssuer);
                                // Serial number and issuer together are the identifiers the
                                // signature stores for its signer, so both criteria are set.
                                vCertificateLookup.SerialNumber = verSignature.Signer.SerialNumber;
                                vCertificateLookup.IssuerRDN.Assign(verSignature.Signer.Issuer);
                                // Searches only the certificates carried inside the signed
                                // message.
                                iIndex = Verificator.Certificates.FindFirst(vCertificateLookup);

                                TElX509Certificate cert = Verificator.Certificates.get_Certificates(iIndex);
                                // Added at the same position as the row, so the list index can
                                // find it later.
                                Certificate_Semnatari.Add(cert, false);

                                // Only the subject's common name is shown in the list.
                                r["Text"] = cert.SubjectName.CommonName;

                                // The name column is fixed at 27 characters to line up with the
                                // header labels. Names of 27 or more characters become 23
                                // characters plus "... ". Shorter names are padded with spaces.
                                if (r["Text"].ToString().Length >= 27)
                                {
                                    r["Text"] = r["Text"].ToString().Substring(0, 23) + "... ";
                                }
                                else
                                {
                                    // Pads with spaces up to 27 characters. For example, an
                                    // 11-character name gets 16 spaces.
                                    for (int j = r["Text"].ToString().Length; j < 27; j++)
                                    {
                                        r["Text"] = r["Text"] + " ";
                                    }
                                }

                                // se verifica valabilitatea, increderea si revocarea (CRL sau OCSP)
                                string Data = "";
                                string[] VectorData = null;

                                // ValidTo is compared against the current time in UTC. This gives
                                // the CV column.
                                if (cert.ValidTo > DateTime.Now.ToUniversalTime())
                                {
                                    Data = Data + " " + rm.GetString("YES");
                                }
                                else
                                {
                                    Data = Data + " " + rm.GetString("NO");
                                }

                                // The helper answers "DA", "NU" or something else. Anything else
                                // is shown as "??" in the CI column.
                                string Incredere = PKCS7_Helper.IsCertificateTrusted(cert);
                                if (Incredere.Equals("DA"))
                                {
                                    Data = Data + " " + rm.GetString("YES");
                                }
                                else if (Incredere.Equals("NU"))
                                {
                                    Data = Data + " " + rm.GetString("NO");
                                }
                                else
                                {
                                    Data = Data + " ??";
                                }

                                // CRL checking runs first when enabled, using the local directory
                                // if one is set and otherwise downloading through the proxy.
                                if (Properties.Settings.Default.Certificate_Validation_Method_CRL)
                                {
                                    if (CRL_Directory.Equals(""))
                                    {
                                        // Online check through the configured proxy. Empty proxy
                                        // values mean a direct connection, and ForceCRLDownload is
                                        // passed along.
                                        VectorData = PKCS7_Helper.CheckCertificateRevocationStatus(cert, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, ForceCRLDownload);
                                    }
                                    else
                                    {
                                        // Checks against CRL files in the configured local folder
                                        // instead of downloading.
                                        VectorData = PKCS7_Helper.CheckCertificateRevocationStatus(cert, CRL_Directory);
                                    }
                                }

                                if (Properties.Settings.Default.Certificate_Validation_Method_OCSP)
                                {
                                    TElX509Certificate _ClientCertificate = null;

                                    // When OCSP requests must be signed, the user picks a client
                                    // certificate. Cancelling leaves it null.
                                    if (Properties.Settings.Default.Sign_OCSP_Request)
                                    {
                                        FCertificateSelector _FCertificateSelector = new FCertificateSelector();
                                        _FCertificateSelector.ShowDialog();
                                        this.Refresh();

                                        if (_FCertificateSelector.DialogResult == DialogResult.OK)
                                        {
                                            _ClientCertificate = _FCertificateSelector.SelectedCertificate;
                                        }

                                        _FCertificateSelector.Dispose();
                                    }

                                    // OCSP is queried only if CRL checking was not done or could
                                    // not decide the status.
                                    if (VectorData == null || VectorData[0] == "nedeterminat")
                                    {
                                        // The helper result replaces any undetermined CRL result.
                                        // Validate_OCSP_Response and the possibly null client
                                        // certificate are passed through as configured.
                                        VectorData = PKCS7_Helper.CheckCertificateRevocationStatusOCSP(cert, Proxy_IP, Proxy_Port, Proxy_Username, Proxy_Password, Properties.Settings.Default.Validate_OCSP_Response, _ClientCertificate);

                                    }

                                    // The client certificate is released after its single use for
                                    // this signature.
                                    if (_ClientCertificate != null)
                                    {
                                        _ClientCertificate.Dispose();
                                        _ClientCertificate = null;
                                    }
                                }

                                // With no revocation method enabled, the status is undetermined
                                // and shows as "??".
                                if (VectorData == null)
                                {
                                    VectorData = new string[2];
                                    VectorData[0] = "nedeterminat";
                                }


                                // CR column: revoked shows YES and not revoked shows NO. Any other
                                // status adds nothing.
                                if (VectorData[0] == "revocat")
                                {
                                    Data = Data + " " + rm.GetString("YES");
                                }
                                else if (VectorData[0] == "nerevocat")
                                {
                                    Data = Data + " " + rm.GetString("NO");
                                }
                                else if (VectorData[0] == "nedeterminat")
                                {
                                    Data = Data + " ??";
                                }



                                // Row layout: name (27 characters), timestamp YES/NO, signing
                                // time, then the CV, CI and CR columns. This order must match the
                                // header labels.
                                if (verSignature.TimestampCount > 0)
                                {
                                    r["Text"] = r["Text"] + rm.GetString("YES") + " ";
                                }
                                else
                                {
                                    r["Text"] = r["Text"] + rm.GetString("NO") + " ";
                                }

                                // se dau valorile pentru data
                                string strSigningTime = "";
                                try
                                {
                                    // SigningTime is shown in local time as yyyy/MM/dd HH:mm:ss.
                                    // If reading it fails, the field stays empty.
                                    DateTime aux = verSignature.SigningTime.ToLocalTime();
                                    strSigningTime = aux.ToString("yyyy/MM/dd HH:mm:ss");
                                }
                                catch (Exception pEx)
                                {
                                    log.Error("", pEx);
                                }

                                if (strSigningTime != "")
                                {
                                    r["Text"] = r["Text"] + strSigningTime;
                                }
                                else
                                {
                                    // Nineteen spaces, the same width as a "yyyy/MM/dd HH:mm:ss"
                                    // time, so the columns after it stay aligned when no signing
                                    // time is read.
                                    r["Text"] = r["Text"] + "                   ";
                                }


                                // Each part of Data starts with a space. For example, a valid and
                                // trusted certificate with undetermined revocation adds the
                                // localized YES, a space, the localized YES, then " ??".
                                r["Text"] = r["Text"] + Data;
                            }

                            // A row is added even for a failed signature. In that case its text is
                            // the error message.
                            OTable.Rows.Add(r);
                        }
                    }
                    catch (Exception pEx)
                    {
                        // Rows already built before the failure stay in OTable and are still shown
                        // when the list is bound below.
                        _Result = rm.GetString("Signature_NotVerified");
                        _Details = _Error_Message = rm.GetString("Signers_Validation_Error");

                        FMessage _FMessage = new FMessage(rm.GetString("Signers_Validation_Error"), "Accepta");
                        _FMessage.ShowDialog();

                        log.Error("Semnatura nu a putut fi validata!", pEx);
                    }
                }


                // DataSource is reset to null before rebinding so the list picks up the refilled
                // table.
                lsbSemnatari.BeginUpdate();
                lsbSemnatari.DataSource = null;
                lsbSemnatari.Items.Clear();
                lsbSemnatari.DataSource = OTable;
                lsbSemnatari.DisplayMember = "Text";
                lsbSemnatari.ValueMember = "Value";

                // The first signer is preselected so the buttons work without a click. An empty
                // list leaves no selection.
                if (lsbSemnatari.Items.Count > 0)
                {
                    // Selecting index 0 lets the save, certificate and timestamp buttons act on
                    // the first signature without a click.
                    lsbSemnatari.SelectedIndex = 0;
                }
                else
                {
                    lsbSemnatari.SelectedIndex = -1;
                }

                lsbSemnatari.EndUpdate();

                // Shows the last outcome text. It is blank when nothing set _Result, such as for a
                // file with no signatures.
                lblRVSemnatura.Text = _Result;

                // An empty State re-enables file selection and details.
                _ApplicationData.State = "";

                // Co-signing is offered only when no stage of this run recorded an error.
                if (_Error_Message == "")
                {
                    llbCosemneaza.Enabled = true;
                }
                else
                {
                    llbCosemneaza.Enabled = false;
                }
            }
            catch (Exception pEx)
            {
                // On this path the list may be left cleared, State stays set, and the link keeps
                // whatever state it had.
                _Result = rm.GetString("Signature_NotVerified");
                _Details = "";

                FMessage _FMessage = new FMessage(rm.GetString("General_Error"), "Accepta");
                _FMessage.ShowDialog();

                log.Error("Semnatura nu a putut fi validata!", pEx);
            }
            finally
            {
                // Restores the cursor on every path, including the early failures that skip the
                // list rebinding.
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Called from the constructor, so rm exists before Load and before any event handler uses
        /// it. Texts set here replace the designer defaults.
        /// </summary>
        private void InitializeLanguageManager()
        {
            // create language manager to handle resource localization
            rm = CApplication.InitializaLanguageManager(EasySign.Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());

            this.Text = "EasySign ( " + rm.GetString("VerifyTitle") + " )";
            // The banner image also comes from the resource set, replacing the one embedded by the
            // designer.
            this.pcbBanner.Image = (Image)rm.GetObject("pcbBanner");
            this.lblInputFile.Text = rm.GetString("lblSignedDoc");
            Main_Tool_Tip.SetToolTip(this.lblInputFile, rm.GetString("ttlblSignedDocforVerification"));
            Main_Tool_Tip.SetToolTip(this.txtInputFile, rm.GetString("tttxtSignedDocforVerification"));
            Main_Tool_Tip.SetToolTip(this.btnInputFile, rm.GetString("ttbtnSignedDocforVerification"));
            Main_Tool_Tip.SetToolTip(this.btnDetails, rm.GetString("ttbtnViewExtraInfo"));
            this.lblSemnatari.Text = rm.GetString("lblSigners");
            this.lblTS.Text = rm.GetString("lblTS");
            Main_Tool_Tip.SetToolTip(this.lblTS, rm.GetString("ttlblTS"));
            this.lblData.Text = rm.GetString("lblDate");
            this.lblCV.Text = rm.GetString("lblIsCertificateValid");
            Main_Tool_Tip.SetToolTip(this.lblCV, rm.GetString("ttlblIsCertificateValid"));
            this.lblCI.Text = rm.GetString("lblIsCertificateTrusted");
            Main_Tool_Tip.SetToolTip(this.lblCI, rm.GetString("ttlblIsCertificateTrusted"));
            this.lblCR.Text = rm.GetString("lblIsCertificateRevocked");
            Main_Tool_Tip.SetToolTip(this.lblCR, rm.GetString("ttlblIsCertificateRevocked"));
            Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString("ttbtnCetificate"));
            Main_Tool_Tip.SetToolTip(this.btnVCertificat_TSA, rm.GetString("ttbtnViewTimestamp"));
            // Button texts are set here as well, so the designer's Romanian defaults are shown
            // only if a lookup returns them unchanged.
            this.llbCosemneaza.Text = rm.GetString("lblCosign");

            this.btnSalveaza.Text = rm.GetString("btnSave");
            Main_Tool_Tip.SetToolTip(this.btnSalveaza, rm.GetString("ttbtnSaveSignedDoc"));
            this.btnInchide.Text = rm.GetString("btnClose");
            Main_Tool_Tip.SetToolTip(this.btnInchide, rm.GetString("ttbtnClose"));
        }
        #endregion
    }
}
