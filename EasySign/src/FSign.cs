/*
 * Builds a PKCS#7/CMS signed file from a user-chosen document and a signing certificate taken from
 * the current user's Windows personal store, either as a new signature or as a co-signature added
 * to an already signed file. Signing can optionally be detached and can carry a time-stamp token
 * fetched over HTTP(S). The constructor loads localized texts, and FSign_Load then fills the input
 * and output paths from _ApplicationData, checks whether the input is already signed, reads the
 * time-stamp and proxy settings, and fills the certificate list. btnSemneaza_Click goes through
 * load, validate, sign, time-stamp and save stages, with the Error string as the flag that lets
 * each stage run. The certificate combo's Value column holds indexes into SystemStore, so the
 * store must stay unchanged between GetCertificatesList and signing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using SBCMS;
using SBX509;
using SBPKCS7;
using SBWinCertStorage;
using SBCustomCertStorage;
using SBUtils;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;
using System.Net;
using log4net;
using System.Resources;
using EasySign.PKCS7;
using SBTSPClient;
using SBHTTPTSPClient;
using SBUtilsCore;
using SBStrUtils;
using SBAttributes;
using System.Reflection;
using SBHTTPSClient;
using SBSimpleSSL;

namespace  EasySign
{
	/// <summary>
	/// Summary description for FSign.
	/// </summary>
	public class FSign : System.Windows.Forms.Form
	{
		//Aplication data
		private ApplicationData _ApplicationData = new ApplicationData(true);

		/// <summary>
		/// Created in FSign_Load. Its certificate indexes are the Values stored in the certificate
		/// combo, so they are read back through get_Certificates when signing or viewing.
		/// </summary>
		private TElWinCertStorage SystemStore;
		/// <summary>
		/// Holds the message being built by a single sign click. It is either created over the
		/// plain input or opened from an existing signed input, and it is closed in that click's
		/// save stage.
		/// </summary>
		private TElSignedCMSMessage CoSigner;

		/// <summary>
		/// Receives the text typed after the Menu+D key combination; it is replaced only by a
		/// non-empty, accepted entry.
		/// </summary>
		private string DDescription = "";
		/// <summary>
		/// Path of the temporary file used when the user agrees to overwrite an existing output.
		/// Each sign click resets it to empty, and the save stage's finally block copies it over
		/// the output only when it is non-empty.
		/// </summary>
		private string TemporaryOutput = "";

		/// <summary>
		/// True while the Menu key is held, set by FSign_KeyDown and cleared by FSign_KeyUp, so
		/// that a following D key opens the description prompt.
		/// </summary>
		private bool MenuKey = false;

		//
		// Diverse
		//
		private ResourceManager rm;
		// Log4NET
		protected log4net.ILog log;

		//
		// Proxy pentru serverul TSS
		//
		private string Proxy_IP = "";
		/// <summary>
		/// The port is kept as text and parsed with Int32.Parse only when a proxy host is set at
		/// time-stamp time. A non-numeric value fails there and is handled as a time-stamp error.
		/// </summary>
		private string Proxy_Port = "";
		/// <summary>
		/// The credentials are read from settings whenever a direct connection is not configured,
		/// whether the proxy host comes from Windows or from settings.
		/// </summary>
		private string Proxy_Username = "";
		private string Proxy_Password = "";

		//
		// URL Server TSS
		//
		private string TSSURL = "";		

		private System.Windows.Forms.StatusBarPanel stpMain;
		private System.Windows.Forms.GroupBox grpMain;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.StatusBar stbMain;
		private System.Windows.Forms.TextBox txtInputFile;
		private System.Windows.Forms.TextBox txtOutputFile;
		private System.Windows.Forms.Button btnInputFile;
		private System.Windows.Forms.Button btnOutputFile;
		private System.Windows.Forms.OpenFileDialog ofdOpen;
		private System.Windows.Forms.Label lblInputFile;
		private System.Windows.Forms.Label lblOutputFile;
		private System.Windows.Forms.Label lblCertificat;
		private System.Windows.Forms.ComboBox cmbCertificate;
		private System.Windows.Forms.Button btnVCertificat;
		private System.Windows.Forms.SaveFileDialog sfdSave;
		private System.Windows.Forms.ToolTip Main_Tool_Tip;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pcbBanner;
		private System.Windows.Forms.OpenFileDialog ofdChooseSignedFile;
		private System.Windows.Forms.Label lblOptiuni;
		private System.Windows.Forms.Label lblOptiuniB;
		private System.Windows.Forms.CheckBox chkTimeStamp;
		private System.Windows.Forms.CheckBox ckbCosign;
		private System.Windows.Forms.CheckBox chkDetachedSinature;
		private System.Windows.Forms.Button btnInchide;
		private System.Windows.Forms.Button btnSemneaza;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container Components = null;

		/// <summary>
		/// Uses the field-initialized ApplicationData. InitializeLanguageManager must follow
		/// InitializeComponent because it writes texts and tooltips onto the controls created
		/// there.
		/// </summary>
		public FSign()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitializeLanguageManager();

			// The license key is set in the constructor, before FSign_Load creates any library
			// object such as the certificate store or the CMS messages.
			SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
		}

		/// <summary>
		/// Same start-up as the default constructor, but the caller's ApplicationData replaces the
		/// default instance. Its paths, size limits, license flag and preselected certificate then
		/// drive FSign_Load.
		/// </summary>
		public FSign ( ApplicationData ApplicationData )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitializeLanguageManager();

			SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");

			_ApplicationData = ApplicationData;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container (which owns the tooltip) is disposed here. The file
			// streams and library objects are closed inside the sign handler.
			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FSign));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.btnInchide = new System.Windows.Forms.Button();
            this.btnSemneaza = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.chkDetachedSinature = new System.Windows.Forms.CheckBox();
            this.chkTimeStamp = new System.Windows.Forms.CheckBox();
            this.ckbCosign = new System.Windows.Forms.CheckBox();
            this.lblOptiuni = new System.Windows.Forms.Label();
            this.lblOptiuniB = new System.Windows.Forms.Label();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.lblInputFile = new System.Windows.Forms.Label();
            this.txtInputFile = new System.Windows.Forms.TextBox();
            this.btnInputFile = new System.Windows.Forms.Button();
            this.txtOutputFile = new System.Windows.Forms.TextBox();
            this.btnOutputFile = new System.Windows.Forms.Button();
            this.lblCertificat = new System.Windows.Forms.Label();
            this.cmbCertificate = new System.Windows.Forms.ComboBox();
            this.btnVCertificat = new System.Windows.Forms.Button();
            this.lblOutputFile = new System.Windows.Forms.Label();
            this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
            this.sfdSave = new System.Windows.Forms.SaveFileDialog();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            this.ofdChooseSignedFile = new System.Windows.Forms.OpenFileDialog();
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
            this.grpMain.Controls.Add(this.btnSemneaza);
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
            this.btnInchide.Location = new System.Drawing.Point(422, 348);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(145, 37);
            this.btnInchide.TabIndex = 8;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // btnSemneaza
            // 
            this.btnSemneaza.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnSemneaza.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSemneaza.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnSemneaza.Image = ((System.Drawing.Image)(resources.GetObject("btnSemneaza.Image")));
            this.btnSemneaza.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSemneaza.Location = new System.Drawing.Point(267, 348);
            this.btnSemneaza.Name = "btnSemneaza";
            this.btnSemneaza.Size = new System.Drawing.Size(148, 37);
            this.btnSemneaza.TabIndex = 0;
            this.btnSemneaza.Text = "Semneaza";
            this.btnSemneaza.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, "Apasa pentru a semna documentul");
            this.btnSemneaza.Click += new System.EventHandler(this.btnSemneaza_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.chkDetachedSinature);
            this.pnlMain.Controls.Add(this.chkTimeStamp);
            this.pnlMain.Controls.Add(this.ckbCosign);
            this.pnlMain.Controls.Add(this.lblOptiuni);
            this.pnlMain.Controls.Add(this.lblOptiuniB);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.lblInputFile);
            this.pnlMain.Controls.Add(this.txtInputFile);
            this.pnlMain.Controls.Add(this.btnInputFile);
            this.pnlMain.Controls.Add(this.txtOutputFile);
            this.pnlMain.Controls.Add(this.btnOutputFile);
            this.pnlMain.Controls.Add(this.lblCertificat);
            this.pnlMain.Controls.Add(this.cmbCertificate);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.lblOutputFile);
            this.pnlMain.Location = new System.Drawing.Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(553, 314);
            this.pnlMain.TabIndex = 0;
            // 
            // chkDetachedSinature
            // 
            this.chkDetachedSinature.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkDetachedSinature.AutoSize = true;
            this.chkDetachedSinature.Location = new System.Drawing.Point(364, 196);
            this.chkDetachedSinature.Name = "chkDetachedSinature";
            this.chkDetachedSinature.Size = new System.Drawing.Size(162, 21);
            this.chkDetachedSinature.TabIndex = 7;
            this.chkDetachedSinature.Text = " Semnatura detasata";
            this.chkDetachedSinature.UseVisualStyleBackColor = true;
            // 
            // chkTimeStamp
            // 
            this.chkTimeStamp.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkTimeStamp.AutoSize = true;
            this.chkTimeStamp.Location = new System.Drawing.Point(181, 196);
            this.chkTimeStamp.Name = "chkTimeStamp";
            this.chkTimeStamp.Size = new System.Drawing.Size(189, 21);
            this.chkTimeStamp.TabIndex = 6;
            this.chkTimeStamp.Text = "Adauga marca temporala";
            this.chkTimeStamp.UseVisualStyleBackColor = true;
            // 
            // ckbCosign
            // 
            this.ckbCosign.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ckbCosign.AutoSize = true;
            this.ckbCosign.Location = new System.Drawing.Point(79, 196);
            this.ckbCosign.Name = "ckbCosign";
            this.ckbCosign.Size = new System.Drawing.Size(102, 21);
            this.ckbCosign.TabIndex = 5;
            this.ckbCosign.Text = "Cosemnare";
            this.ckbCosign.UseVisualStyleBackColor = true;
            // 
            // lblOptiuni
            // 
            this.lblOptiuni.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOptiuni.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOptiuni.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOptiuni.Location = new System.Drawing.Point(1, 194);
            this.lblOptiuni.Name = "lblOptiuni";
            this.lblOptiuni.Size = new System.Drawing.Size(72, 22);
            this.lblOptiuni.TabIndex = 10;
            this.lblOptiuni.Text = "Optiuni";
            this.lblOptiuni.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblOptiuniB
            // 
            this.lblOptiuniB.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOptiuniB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOptiuniB.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOptiuniB.Location = new System.Drawing.Point(73, 194);
            this.lblOptiuniB.Name = "lblOptiuniB";
            this.lblOptiuniB.Size = new System.Drawing.Size(450, 22);
            this.lblOptiuniB.TabIndex = 13;
            this.lblOptiuniB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcbBanner.Image = ((System.Drawing.Image)(resources.GetObject("pcbBanner.Image")));
            this.pcbBanner.Location = new System.Drawing.Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new System.Drawing.Size(553, 60);
            this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pcbBanner.TabIndex = 7;
            this.pcbBanner.TabStop = false;
            // 
            // lblInputFile
            // 
            this.lblInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblInputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblInputFile.Location = new System.Drawing.Point(1, 80);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(72, 24);
            this.lblInputFile.TabIndex = 0;
            this.lblInputFile.Text = "Document";
            this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblInputFile, "Documentul original");
            // 
            // txtInputFile
            // 
            this.txtInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtInputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtInputFile.Location = new System.Drawing.Point(73, 80);
            this.txtInputFile.Name = "txtInputFile";
            this.txtInputFile.ReadOnly = true;
            this.txtInputFile.Size = new System.Drawing.Size(450, 24);
            this.txtInputFile.TabIndex = 0;
            this.txtInputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtInputFile, "Calea documentului original");
            this.txtInputFile.Enter += new System.EventHandler(this.txtImputFile_Enter);
            this.txtInputFile.Leave += new System.EventHandler(this.txtImputFile_Leave);
            // 
            // btnInputFile
            // 
            this.btnInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnInputFile.Image")));
            this.btnInputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnInputFile.Location = new System.Drawing.Point(523, 80);
            this.btnInputFile.Name = "btnInputFile";
            this.btnInputFile.Size = new System.Drawing.Size(30, 24);
            this.btnInputFile.TabIndex = 1;
            this.Main_Tool_Tip.SetToolTip(this.btnInputFile, "Apasa pentru a selecta documentul original");
            this.btnInputFile.Click += new System.EventHandler(this.btnInputFile_Click);
            // 
            // txtOutputFile
            // 
            this.txtOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtOutputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtOutputFile.Location = new System.Drawing.Point(73, 117);
            this.txtOutputFile.Name = "txtOutputFile";
            this.txtOutputFile.ReadOnly = true;
            this.txtOutputFile.Size = new System.Drawing.Size(450, 24);
            this.txtOutputFile.TabIndex = 0;
            this.txtOutputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtOutputFile, "Calea documentului rezultat in urma semnarii");
            this.txtOutputFile.Enter += new System.EventHandler(this.txtOutputFile_Enter);
            this.txtOutputFile.Leave += new System.EventHandler(this.txtOutputFile_Leave);
            // 
            // btnOutputFile
            // 
            this.btnOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOutputFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOutputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnOutputFile.Image")));
            this.btnOutputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOutputFile.Location = new System.Drawing.Point(523, 117);
            this.btnOutputFile.Name = "btnOutputFile";
            this.btnOutputFile.Size = new System.Drawing.Size(30, 23);
            this.btnOutputFile.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, "Apasa pentru a selecta unde va fi salvat documentul rezultat in urma semarii");
            this.btnOutputFile.Click += new System.EventHandler(this.btnOutputFile_Click);
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCertificat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCertificat.Location = new System.Drawing.Point(1, 154);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(72, 27);
            this.lblCertificat.TabIndex = 0;
            this.lblCertificat.Text = "Semnatar";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul cu care se va semna");
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbCertificate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new System.Drawing.Point(73, 154);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new System.Drawing.Size(450, 25);
            this.cmbCertificate.TabIndex = 3;
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, "Apasa pentru a selecta certificatul cu care se va semna");
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat.Image")));
            this.btnVCertificat.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat.Location = new System.Drawing.Point(523, 155);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new System.Drawing.Size(30, 24);
            this.btnVCertificat.TabIndex = 4;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new System.EventHandler(this.btnVCertificat_Click_1);
            // 
            // lblOutputFile
            // 
            this.lblOutputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOutputFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOutputFile.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOutputFile.Location = new System.Drawing.Point(1, 117);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new System.Drawing.Size(72, 23);
            this.lblOutputFile.TabIndex = 0;
            this.lblOutputFile.Text = "D. Semnat";
            this.lblOutputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblOutputFile, "Documentul rezultat in urma semnarii");
            // 
            // ofdOpen
            // 
            this.ofdOpen.Filter = "All Files ( *.* )|*.*";
            // 
            // sfdSave
            // 
            this.sfdSave.Filter = "PKCS7 Signed Message ( *.p7m )|*.p7m|PKCS7 Signed Message ( *.p7s )|*.p7s";
            this.sfdSave.OverwritePrompt = false;
            // 
            // ofdChooseSignedFile
            // 
            this.ofdChooseSignedFile.Title = "Alegeti fisierul original:";
            // 
            // FSign
            // 
            this.AcceptButton = this.btnSemneaza;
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
            this.Name = "FSign";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Semneaza document)";
            this.Load += new System.EventHandler(this.FSign_Load);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Returns true only when the issuer common name exactly matches one of a fixed list, using
		/// case-sensitive Equals. GetCertificatesList uses it to limit the certificates offered
		/// when the application is not licensed. A null name would throw here, not return false.
		/// </summary>
		private bool IsDradavelIssued ( string certCN )
		{
			if ( certCN.Equals ( "Trans Sped QCA" ) || certCN.Equals ( "Trans Sped QCA G2" ) || certCN.Equals ( "Trans Sped Mobile eIDAS QCA G2" ) || certCN.Equals ( "Trans Sped Mobile eIDAS QCA G2" ) || certCN.Equals ( "Trans Sped Root CA G3" ) || certCN.Equals ( "Trans Sped QCA G3" ) || certCN.Equals ( "Trans Sped Mobile eIDAS QCA G3" ) || certCN.Equals ( "Trans Sped Advanced eIDAS CA G3" ) )
				return true;

			return false;
		}

		/// <summary>
		/// Rebuilds the certificate combo from scratch. Row 0 is an empty placeholder with Value
		/// -1, and each usable store certificate becomes a row whose Value is its store index. The
		/// first row flagged Selected becomes the default, and that locks the combo. A failure
		/// while reading the store adds an error row with Value -1, so the sign and view buttons
		/// refuse it like the placeholder.
		/// </summary>
		private void GetCertificatesList()
		{
			// Stays 0, the placeholder row, when no certificate matches the preconfigured issuer
			// and serial number.
			int Selected = 0;
			cmbCertificate.DataSource = null;
			cmbCertificate.Items.Clear();

			// Narrows the store to the "MY" system store. The loop indexes below, and therefore
			// every combo Value, refer to this store's contents.
			SystemStore.SystemStores.BeginUpdate();
			try
			{
				SystemStore.SystemStores.Clear();
				SystemStore.SystemStores.Add("MY");
			}
			finally
			{
				SystemStore.SystemStores.EndUpdate();
			}
			// Text is what the combo shows, Value is the store index (or -1), and Selected marks
			// the row to preselect.
			DataTable Certificates = new DataTable();
			Certificates.Columns.Add("Text", typeof(string));
			Certificates.Columns.Add("Value", typeof(int));
			Certificates.Columns.Add("Selected", typeof(bool));

			try
			{
				// Placeholder row with Value -1. btnSemneaza_Click and btnVCertificat_Click_1
				// treat this value as "no certificate chosen".
				DataRow Certificate = Certificates.NewRow();
				Certificate["Text"]  = "";
				Certificate["Value"] = -1;
				Certificate["Selected"] = false;
				Certificates.Rows.Add(Certificate);

				//Adaugat numai certificatele emitentilor cunoscuti
				if ( SystemStore.Count > 0 )
					for (int i = 0; i < SystemStore.Count; i++)
					{
						// Shows a certificate when the application is licensed, or when it comes
						// from one of the issuers listed in IsDradavelIssued.
						TElX509Certificate _Certificate = SystemStore.get_Certificates(i);
						if (_ApplicationData.Licensed || IsDradavelIssued ( _Certificate.IssuerName.CommonName ) )
						{
							{
								DataRow Certificate_New = Certificates.NewRow();

								Certificate_New["Text"] = rm.GetString("Unidentified");
								Certificate_New["Text"] = _Certificate.SubjectName.CommonName;
								// Fits the subject name to a 20-character column. A 25-character
								// name becomes its first 17 characters plus "..." (20), while an
								// 11-character name gets 9 trailing spaces. The combo uses the
								// monospaced Courier New font, so the issuer part then starts in
								// the same column on every row.
								if (Certificate_New["Text"].ToString().Length > 20)
									Certificate_New["Text"] = Certificate_New["Text"].ToString().Substring(0, 17) + "...";
								else
								{
									for ( int i2 = Certificate_New["Text"].ToString().Length; i2 < 20; i2++ )
										Certificate_New["Text"] = Certificate_New["Text"] + " ";
								}

                                // The issuer's organizational unit is shown instead when the
                                // issuer has no common name.
                                if ( !_Certificate.IssuerName.CommonName.Equals(""))
                                    Certificate_New["Text"] = Certificate_New["Text"] + _Certificate.IssuerName.CommonName;
                                else
                                    Certificate_New["Text"] = Certificate_New["Text"] + _Certificate.IssuerName.OrganizationUnit;

								// Caps the row at 50 characters. With the 20-character subject
								// column, an issuer name longer than 30 characters is cut so the
								// row becomes 47 characters plus "...".
								if (Certificate_New["Text"].ToString().Length > 50)
									Certificate_New["Text"] = Certificate_New["Text"].ToString().Substring(0, 47) + "...";

								// Preselects the certificate configured in ApplicationData. The
								// issuer common name must contain Certificate_Issuer,
								// case-insensitively, and the serial number, rendered as hex, must
								// equal Certificate_SN, ignoring case.
								if (_Certificate.IssuerName.CommonName.ToLower().IndexOf(_ApplicationData.Certificate_Issuer.ToString().ToLower()) >= 0 &&
									EasySign.PKCS7.PKCS7_Helper.BytesToHex(_Certificate.SerialNumber).ToLower().Equals(_ApplicationData.Certificate_SN.ToString().ToLower()))
								{
									Certificate_New["Selected"] = true;
								}

								else
									Certificate_New["Selected"] = false;

								// Stores the store index, not a row number. Rows for skipped
								// certificates are never added, so combo positions and store
								// indexes differ.
								Certificate_New["Value"] = i;

								// The row is built in every case but added only when the
								// certificate has not expired, comparing ValidTo with the current
								// UTC time, and when CanSign is true.
								if (_Certificate.ValidTo > DateTime.Now.ToUniversalTime() && _Certificate.CanSign)
									Certificates.Rows.Add(Certificate_New);
							}
						}
					}


			}
			catch (Exception ex)
			{
				// Rows added before the failure stay in the table. The error row is appended after
				// them.
				DataRow Certificate_Error = Certificates.NewRow();
				Certificate_Error["Text"] = rm.GetString("Error_Load_List");
				Certificate_Error["Value"] = -1;
				Certificate_Error["Selected"] = false;
				Certificates.Rows.Add(Certificate_Error);
				log.Error("", ex);
			}

			// DataSource is cleared before binding, so an earlier table is replaced rather than
			// merged when the list is rebuilt.
			cmbCertificate.BeginUpdate();
			cmbCertificate.DataSource = null;
			cmbCertificate.Items.Clear();
			cmbCertificate.DataSource = Certificates;
			cmbCertificate.DisplayMember = "Text";
			cmbCertificate.ValueMember = "Value";

			// Iau elementul care este bifat selected si il fac default

			try
			{
				// Stops at the first row whose Selected flag reads "True". If several certificates
				// match, the one earliest in store order wins.
				for (int i = 0; i < Certificates.Rows.Count; i++)
				{
					if (Convert.ToBoolean(Certificates.Rows[i]["Selected"].ToString()))
					{
						Selected = i;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
			}

			// With no match this selects the placeholder row, so the user must pick a certificate.
			cmbCertificate.SelectedIndex = Selected;

			// An index above 0 can only be a matched certificate, because row 0 is the
			// placeholder. Disabling the combo keeps the signer fixed to the preconfigured one.
			if ( Selected > 0 )
				cmbCertificate.Enabled = false;

			cmbCertificate.EndUpdate();


		}

		/// <summary>
		/// Runs once when the form loads. The logger is created first because every later catch
		/// block writes to log. SystemStore must exist before GetCertificatesList, which is called
		/// last, after the paths and the cosign and detached state are set.
		/// </summary>
		private void FSign_Load( object Sender, System.EventArgs E)
		{
			// Points log4net configuration at the per-user local application data folder before
			// the logger for this form is obtained.
			CApplication.log4netConfiguration( Application.LocalUserAppDataPath );
			// Log - Begin Program
			log = LogManager.GetLogger(typeof(FSign));
			log.Info("Sign started.\r\n");

			SystemStore = new TElWinCertStorage();

			// Cosign starts off and disabled. Only a successful CMS parse of the input below turns
			// it on.
			ckbCosign.Checked = false;
			ckbCosign.Enabled = false;

			// An input path supplied through ApplicationData is shown but cannot be changed,
			// because btnInputFile is disabled.
			if (_ApplicationData.ImputFilePath != "")
			{
				// Silent mode hides the path behind "...". Otherwise a path longer than 50
				// characters is shown lower-cased as its first 20 characters, " ... ", and its
				// last 25 characters, for example 80 characters shrink to 20 + 5 + 25 = 50.
				if (_ApplicationData.SilentMode)
					txtInputFile.Text = "...";
				else
					if (_ApplicationData.ImputFilePath.Length > 50)
						txtInputFile.Text = _ApplicationData.ImputFilePath.Substring (0, 20).ToLower () + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length-25, 25).ToLower();
				else
					txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
				btnInputFile.Enabled = false;
				// Check out if Document is/are already Signed
				try
				{
					// Checks whether the input is already a CMS signed message. If Open succeeds,
					// cosigning is forced on and the detached checkbox is set to match the
					// existing message and locked. If Open throws, the exception is only logged,
					// and the file is treated as unsigned with cosign left disabled.
					TElSignedCMSMessage CheckSigning = new TElSignedCMSMessage();
					if (File.Exists(_ApplicationData.ImputFilePath))
					{
						FileStream InputFile = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open, FileAccess.Read);
						try
						{
							CheckSigning.Open(InputFile, null, 0, 0);
							// The stream is closed here and closed again in the finally block, so
							// it is released even when Open throws.
							InputFile.Close();
							ckbCosign.Enabled = true;
							ckbCosign.Checked = true;
							if (CheckSigning.Detached)
							{
								chkDetachedSinature.Checked = true;
								chkDetachedSinature.Enabled = false;
							}
							else
							{
								chkDetachedSinature.Checked = false;
								chkDetachedSinature.Enabled = false;
							}
						}
						finally
						{
							CheckSigning.Close();
							InputFile.Close();
						}

					}

				}
				catch (Exception ex)
				{
					log.Error("", ex);
				}
			}

			// A supplied output path is shown the same way and locked, because btnOutputFile is
			// disabled.
			if (_ApplicationData.OutputFilePath != "")
			{
				if (_ApplicationData.SilentMode)
					txtOutputFile.Text = "...";
				else
					if (_ApplicationData.OutputFilePath.Length > 50)
						txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring (0, 20).ToLower () + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length-25).ToLower();
				else
					txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
				btnOutputFile.Enabled = false;
			}
			else
			{
				// Derives a default output from the input. An input already ending in .p7m or .p7s
				// (case-sensitive) is written back to its own path, and any other input gets .p7s
				// or .p7m appended according to the setting, for example "a.pdf" becomes
				// "a.pdf.p7s". With no input path, the output stays empty.
				if (!_ApplicationData.ImputFilePath.Equals(""))
				{
					if (_ApplicationData.ImputFilePath.EndsWith(".p7m") || _ApplicationData.ImputFilePath.EndsWith(".p7s"))
                        _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath;
					else
					{
						if (EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
							_ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath + ".p7s";
						else
							_ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath + ".p7m";
					}

					if (_ApplicationData.SilentMode)
						txtOutputFile.Text = "...";
					else
						if (_ApplicationData.OutputFilePath.Length > 50)
							txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring (0, 20).ToLower () + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length-25).ToLower();
					else
						txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
				}
			}

			//
			// Get Timestamp settings
			//

			TSSURL = EasySign.Properties.Settings.Default.Timestamp_Server;

			//
			// Get Timestamp Server Proxy settings
			//


			if ( EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy )
			{
				// With a direct connection, the proxy fields keep their empty defaults, so the
				// time-stamp client connects without a proxy.
				;
			}
			else
			{
				// This setting is compared as the string "true". The Windows proxy is looked up
				// for a fixed probe address. When GetProxy returns the probe host itself, no proxy
				// applies to that address, and the fields are cleared.
				if ( EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals ( "true" ) )
				{
					Proxy_IP = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new System.Uri("http://www.signing-vendor.example")).Host;
					Proxy_Port = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new System.Uri("http://www.signing-vendor.example")).Port.ToString();		
					if ( Proxy_IP.Equals ( "www.signing-vendor.example" ) )
					{
						Proxy_IP = "";
						Proxy_Port = "";
					}
				}
				else
				{
					// Manual proxy host and port come straight from the application settings.
					Proxy_IP = EasySign.Properties.Settings.Default.Proxy_IP;
					Proxy_Port = EasySign.Properties.Settings.Default.Proxy_Port;
				}

				Proxy_Username = EasySign.Properties.Settings.Default.Proxy_Username;
				Proxy_Password = EasySign.Properties.Settings.Default.Proxy_Password;
			}

			//GetCertificatesList
			GetCertificatesList();
		}

		/// <summary>
		/// Exits the whole application, not just this form.
		/// </summary>
		private void btnInchide_Click(object Sender, System.EventArgs E)
		{
			Application.Exit ();
		}

		/// <summary>
		/// Resets cosign and detached to their defaults and then lets the user pick a new input.
		/// The CMS check after the dialog runs even when the dialog was cancelled, so it re-applies
		/// the checkbox state for whichever input path is current.
		/// </summary>
		private void btnInputFile_Click(object Sender, System.EventArgs E)
		{
			ckbCosign.Checked = false;
			ckbCosign.Enabled = false;

			chkDetachedSinature.Enabled = true;
			chkDetachedSinature.Checked = false;


			ofdOpen.ShowDialog();

			// FileName is cleared at the end of each accepted pick, so an empty name here means
			// the dialog was cancelled and the current paths are kept.
			if (ofdOpen.FileName != "")
			{
				_ApplicationData.ImputFilePath = ofdOpen.FileName;

				// Same default-output rule as in FSign_Load. The textbox is used as the staging
				// value before OutputFilePath is copied from it.
				if (!_ApplicationData.ImputFilePath.EndsWith(".p7m") && !_ApplicationData.ImputFilePath.EndsWith(".p7s"))
				{
					if (EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
						txtOutputFile.Text = _ApplicationData.ImputFilePath + ".p7s";
					else
						txtOutputFile.Text = _ApplicationData.ImputFilePath + ".p7m";
				}
				else
					txtOutputFile.Text = _ApplicationData.ImputFilePath;

				// Copied before the textbox is shortened below, so OutputFilePath keeps the full
				// path and only the display is abbreviated.
				_ApplicationData.OutputFilePath = txtOutputFile.Text;

				if (_ApplicationData.ImputFilePath.Length > 50)
					txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25, 25).ToLower();
                else
					txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();

				if (txtOutputFile.Text.Length > 50)
					txtOutputFile.Text = txtOutputFile.Text.Substring(0, 20).ToLower() + " ... " + txtOutputFile.Text.Substring(txtOutputFile.Text.Length - 25, 25).ToLower();
				else
					txtOutputFile.Text = txtOutputFile.Text.ToLower();

				ofdOpen.FileName = "";
			}

			try
			{

				// Same signed-input check as in FSign_Load. A parse failure is logged and leaves
				// cosign off and the detached option free, as reset at the top of this handler.
				TElSignedCMSMessage CheckSigning = new TElSignedCMSMessage();

				if (File.Exists(_ApplicationData.ImputFilePath))
				{
					FileStream InputFile = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open, FileAccess.Read);
					try
					{
						CheckSigning.Open(InputFile, null, 0, 0);
						InputFile.Close();

						//
						// Ao sa fie Signed
						//
						ckbCosign.Enabled = true;
						ckbCosign.Checked = true;


						if (CheckSigning.Detached)
						{
							chkDetachedSinature.Checked = true;
							chkDetachedSinature.Enabled = false;
						}
						else
						{
							chkDetachedSinature.Checked = false;
							chkDetachedSinature.Enabled = false;
						}

					}

					finally
					{
						CheckSigning.Close();
						InputFile.Close();
					}

				}
			}
			catch ( Exception ex )
			{
				log.Error("", ex);
			}

		}

		/// <summary>
		/// Lets the user choose where the signed file goes, but then normalizes the chosen name so
		/// it keeps the input's extension and ends in a signed-message extension. The suggested
		/// name is the text after the last backslash of the displayed output text.
		/// </summary>
		private void btnOutputFile_Click(object Sender, System.EventArgs E)
		{
			if (_ApplicationData.ImputFilePath != "")
			{
				sfdSave.FileName = NumeFisier(txtOutputFile.Text);
				if (sfdSave.ShowDialog() == DialogResult.OK && sfdSave.FileName != "")
				{
					FileInfo InputFile = new FileInfo(_ApplicationData.ImputFilePath);
					FileInfo OutputFile = new FileInfo(sfdSave.FileName);

					// The chosen name already ends in .p7m or .p7s. An input that is itself .p7m
					// or .p7s keeps its own extension, for example input "x.p7m" with chosen
					// "C:\out\y.p7s" gives "C:\out\y.p7m".
					if (OutputFile.Extension.ToString ().ToLower () == ".p7m" || OutputFile.Extension.ToString ().ToLower () == ".p7s")
					{

						if ( InputFile.Extension.ToString ().ToLower () == ".p7m" || InputFile.Extension.ToString ().ToLower () == ".p7s" )
							_ApplicationData.OutputFilePath = OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length) + InputFile.Extension;
						else
						{
							// Compares the input extension with the end of the chosen name minus
							// its signed extension. For input "a.pdf", chosen "C:\out\b.pdf.p7s"
							// has the base "C:\out\b.pdf" ending in ".pdf", so it becomes base +
							// ".p7s" (or ".p7m"). Chosen "C:\out\b.p7m" has the base "C:\out\b",
							// so it becomes "C:\out\b.pdf.p7s".
							if ( InputFile.Extension.ToLower () != OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length).Substring(OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length).Length - InputFile.Extension.Length).ToLower())
							{
								if ( EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate )
									_ApplicationData.OutputFilePath = OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length) + InputFile.Extension + ".p7s";
								else
									_ApplicationData.OutputFilePath = OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length) + InputFile.Extension + ".p7m";
							}
							else
							{
								if ( EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate )
									_ApplicationData.OutputFilePath = OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length) + ".p7s";
								else
									_ApplicationData.OutputFilePath = OutputFile.FullName.Substring(0, OutputFile.FullName.Length - OutputFile.Extension.Length) + ".p7m";
							}
						}
					}
					else
					{
						// The chosen name has no signed extension. For input "a.pdf", chosen
						// "C:\out\b.pdf" becomes "C:\out\b.pdf.p7s", while "C:\out\b.txt" becomes
						// "C:\out\b.txt.pdf.p7s", with the setting choosing .p7s or .p7m.
						if ( InputFile.Extension.ToString ().ToLower () == OutputFile.Extension.ToString ().ToLower () )
						{
							if (OutputFile.Extension.ToString ().ToLower () == ".p7m" || OutputFile.Extension.ToString ().ToLower () == ".p7s")
								_ApplicationData.OutputFilePath = OutputFile.FullName;
							else
							{
								if ( EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate )
									_ApplicationData.OutputFilePath = OutputFile.FullName + ".p7s";
								else
									_ApplicationData.OutputFilePath = OutputFile.FullName + ".p7m";
							}
						}
						else	
						{
							if ( EasySign.Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate )
								_ApplicationData.OutputFilePath = OutputFile.FullName + InputFile.Extension + ".p7s";
							else
								_ApplicationData.OutputFilePath = OutputFile.FullName + InputFile.Extension + ".p7m";
						}
					}

					// The full path stays in OutputFilePath, and the textbox gets the 20 + " ... "
					// + 25 lower-cased form when the path is longer than 50 characters.
					if (_ApplicationData.OutputFilePath.Length > 50)
						txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25, 25).ToLower();
					else
						txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
					// Cleared so the save dialog does not carry this name into the overwrite
					// prompt used during signing.
					sfdSave.FileName = "";
				}
			}
			else
			{
				FMessage fMessage = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
				fMessage.ShowDialog();
			}
		}

		/// <summary>
		/// Signs the current input with the selected certificate. The checks are nested: a
		/// time-stamp URL when time-stamping is requested, then an input path, an existing input
		/// file, an output path, and a real certificate row. Each later stage (load, sign,
		/// time-stamp, save) runs only while Error is still empty. A failing stage has already
		/// shown its own message. The outer finally closes any stream still open and restores the
		/// cursor.
		/// </summary>
		private void btnSemneaza_Click(object Sender, System.EventArgs E)
		{
			string Error = "";
			FileStream InputFile = null;
			FileStream OutputFile = null;
			FileStream OriginalInputFile = null;
			TElCMSSignature _Signature = null;
			// Cleared so the copy-over step in the save stage acts only on a temporary file
			// written during this click.
			TemporaryOutput = "";


			try
			{
				// Checked before the wait cursor is set, so returning here leaves the cursor
				// unchanged. The outer finally still resets it.
				if ( chkTimeStamp.Checked && TSSURL.Equals(""))
				{
					FMessage fMessage = new FMessage(rm.GetString("Sign_Missing_Timestamp"), "Accepta");
					fMessage.ShowDialog();
					return;
				}

				this.Cursor = Cursors.WaitCursor;

				if (_ApplicationData.ImputFilePath != "")
				{
					if (File.Exists(_ApplicationData.ImputFilePath))
					{
						if (_ApplicationData.OutputFilePath != "")
						{
							// "-1" is the Value of both the placeholder row and the error row from
							// GetCertificatesList.
							if (cmbCertificate.SelectedValue.ToString() != "-1")
							{
								try
								{
									// This stream stays open through signing and saving, because
									// the new or opened message reads its content from it. It is
									// closed in the save stage and again, with a null check, in
									// the outer finally.
									InputFile = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open, FileAccess.Read);
									CoSigner = new TElSignedCMSMessage();
									CoSigner.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
									CoSigner.ContentVersion = 1;

									CoSigner.UseUndefSize = false;

									if ( !ckbCosign.Checked )
									{
										// The size checks use ImputFileSize from ApplicationData,
										// not the stream's length. Zero bytes or more than
										// MaximumFilesSize sets Error and skips signing. At
										// 524288000 bytes or more, a warning is shown but signing
										// continues.
										if (_ApplicationData.ImputFileSize > 0)
										{
											if (_ApplicationData.ImputFileSize <= _ApplicationData.MaximumFilesSize)
											{
												if (_ApplicationData.ImputFileSize >= 524288000 )
												{
													FMessage fMessage2 = new FMessage(rm.GetString("Size_Warning"), "Accepta");
													fMessage2.ShowDialog();
													// After each modal message, the form is repainted
													// and the wait cursor is set again, because the
													// dialog may have changed it.
													this.Refresh();
													this.Cursor = Cursors.WaitCursor;
												}
												CoSigner.CreateNew(InputFile, 0, 0);
											}
											else
											{
												Error = "Documentul nu a fost semnat!\n\rMarimea documentului depaseste " + _ApplicationData.MaximumFilesSize.ToString() + " bytes.";
												FMessage fMessage = new FMessage(rm.GetString("Sign_Size_Error") + _ApplicationData.MaximumFilesSize.ToString() + " bytes.", "Accepta");
												fMessage.ShowDialog();
											}
										}
										else
										{
											Error = "Documentul nu a fost semnat!\n\rMarimea documentului este 0 bytes.";
											FMessage fMessage = new FMessage(rm.GetString("Sign_Size_0_Error"), "Accepta");
											fMessage.ShowDialog();
										}
									}
									else
									{
										if (_ApplicationData.ImputFileSize > 0)
										{
											if (_ApplicationData.ImputFileSize <= _ApplicationData.MaximumFilesSize)
											{
												if (_ApplicationData.ImputFileSize >= 524288000 )
												{
													FMessage fMessage = new FMessage(rm.GetString("Size_Warning"), "Accepta");
													fMessage.ShowDialog();
													this.Refresh();
													this.Cursor = Cursors.WaitCursor;
												}

												// A second, separate stream is used to validate the
												// existing signatures, so that InputFile is still
												// unread when CoSigner opens it afterwards.
												FileStream FileCheck = null;

												try
												{

													TElSignedCMSMessage CheckSigning = new TElSignedCMSMessage();
													FileCheck = new FileStream(_ApplicationData.ImputFilePath, FileMode.Open, FileAccess.Read);
													// If the input does not parse as a signed message,
													// the exception lands in the catch below, which
													// reports invalid previous signatures.
													CheckSigning.Open(FileCheck, null, 0, 0);

													// A detached signature cannot be checked without its
													// content, so the user is asked for the original
													// file. That stream is kept in OriginalInputFile and
													// reused for CoSigner below, so the user is asked
													// only once.
													if (CheckSigning.Detached)
													{
														try
														{
															//Load Original File
															FMessage fMessage = new FMessage(rm.GetString("Sign_Detached_Signature"), "Accepta");
															fMessage.ShowDialog();
															this.Refresh();
															this.Cursor = Cursors.WaitCursor;

															// A cancelled dialog is normalized to an empty
															// FileName, which the next check turns into an
															// error.
															if (ofdChooseSignedFile.ShowDialog() != DialogResult.OK)
																ofdChooseSignedFile.FileName = "";
															this.Refresh();
															this.Cursor = Cursors.WaitCursor;

															if (ofdChooseSignedFile.FileName != "")
															{
																OriginalInputFile = new FileStream(ofdChooseSignedFile.FileName, FileMode.Open, FileAccess.Read);
																CheckSigning.Content.Init(OriginalInputFile, 0, OriginalInputFile.Length);

															}
															else
															{
																FMessage fMessage2 = new FMessage(rm.GetString("Sign_OriginalFile_Error"), "Accepta");
																fMessage2.ShowDialog();
																Error = "Semnatura este detasata si originalul nu a putut fi incarcat!";
															}
														}
														catch (Exception ex)
														{
															FMessage fMessage2 = new FMessage(rm.GetString("Sign_OriginalFile_Load_Error"), "Accepta");
															fMessage2.ShowDialog();
															Error = "Semnatura este detasata si originalul nu a putut fi incarcat!";
															log.Error("Semnatura este detasata si originalul nu a putut fi incarcat!", ex);
														}

													}

													// Every existing signature must validate as
													// csvValid. Any other result stops the loop at the
													// first bad signature and sets Error. A message with
													// zero signatures passes, because the loop never
													// runs.
													if (Error.Equals(""))
													{
														bool SignaturesValid = true;
														for (int _SignId = 0; _SignId < CheckSigning.SignatureCount; _SignId++)
														{
															switch (CheckSigning.get_Signatures(_SignId).Validate())
															{
																case TSBCMSSignatureValidity.csvInvalid:
																	SignaturesValid = false;
																	break;
																case TSBCMSSignatureValidity.csvSignerNotFound:
																	SignaturesValid = false;
																	break;
																case TSBCMSSignatureValidity.csvGeneralFailure:
																	SignaturesValid = false;
																	break;
																case TSBCMSSignatureValidity.csvValid:
																	break;
																default:
																	SignaturesValid = false;
																	break;
															}

															if (!SignaturesValid)
															{
																Error = "Semnatura/Semnaturile precedente sunt invalide.";
																FMessage fMessage = new FMessage(rm.GetString("Sign_PreviousSignatureInvalid"), "Accepta");
																fMessage.ShowDialog();
																break;
															}

														}
													}
												}
												catch (Exception ex)
												{
													FMessage fMessage = new FMessage(rm.GetString("Sign_PreviousSignature_Error"), "Accepta");
													fMessage.ShowDialog();
													Error = "Semnatura/Semnaturile precedente sunt invalide.";
													log.Error("Semnatura/Semnaturile precedente sunt invalide.", ex);
												}
												finally
												{
													// Closes the validation stream whatever the outcome,
													// before the same file is opened a second time by
													// CoSigner.
													FileCheck.Close();

												}

												if (Error == "")
												{
													// Cosigning continues by opening the signed input
													// into CoSigner. A detached message needs its
													// content attached. The stream from the validation
													// step is reused when it exists, and the user is
													// asked again only when it does not.
													CoSigner.Open(InputFile, null, 0, 0);

													if (CoSigner.Detached)
													{
														if (OriginalInputFile == null)
														{
															//Load Original File
															FMessage fMessage = new FMessage(rm.GetString("Sign_Detached_Signature"), "Accepta");
															fMessage.ShowDialog();
															this.Refresh();
															this.Cursor = Cursors.WaitCursor;

															if (ofdChooseSignedFile.ShowDialog() != DialogResult.OK)
																ofdChooseSignedFile.FileName = "";
															this.Refresh();
															this.Cursor = Cursors.WaitCursor;

															if (ofdChooseSignedFile.FileName != "")
															{
																OriginalInputFile = new FileStream(ofdChooseSignedFile.FileName, FileMode.Open, FileAccess.Read);
																CoSigner.Content.Init(OriginalInputFile, 0, OriginalInputFile.Length);
															}
															else
															{
																FMessage fMessage2 = new FMessage(rm.GetString("Sign_Cosign_Error"), "Accepta");
																fMessage2.ShowDialog();
																Error = "Cosemnarea nu poate fi realizata!";
															}
														}
														else
														{
															CoSigner.Content.Init(OriginalInputFile, 0, OriginalInputFile.Length);
														}
													}
												}
											}
											else
											{
												Error = "Documentul nu a fost semnat!\n\rMarimea documentului depaseste " + _ApplicationData.MaximumFilesSize.ToString() + " bytes.";
												FMessage fMessage = new FMessage(rm.GetString("Sign_Size_Error") + _ApplicationData.MaximumFilesSize.ToString() + " bytes.", "Accepta");
												fMessage.ShowDialog();
											}
										}
										else
										{
											Error = "Documentul nu a fost cosemnat!\n\rMarimea documentului este 0 bytes.";
											FMessage fMessage = new FMessage(rm.GetString("Sign_Size_0_Error"), "Accepta");
											fMessage.ShowDialog();
										}

									}

								}
								catch ( Exception ex )
								{
									// Catches any failure from the load stage, including stream
									// opening and CreateNew or Open, and stops the later stages.
									Error = "Eroare la incarcarea fisierului de semnat!";
									FMessage fMessage2 = new FMessage(rm.GetString("Sign_LoadFile_Error"), "Accepta");
									fMessage2.ShowDialog();
									log.Error("Eroare la incarcarea fisierului de semnat!" , ex);
								}


								if (Error == "")
								{
									//Sign Code
									try
									{

										// The checkbox can only add detachment. When cosigning, it
										// is locked to the opened message's own Detached flag.
										if (chkDetachedSinature.Checked)
											CoSigner.Detached = true;

										// Turns the combo Value back into the SystemStore index
										// that was recorded when the list was built.
										TElX509Certificate Cert = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));

										// A store holding only the signer certificate is passed to
										// Sign as the certificate set for this signature.
										TElMemoryCertStorage InlineCertStore = new TElMemoryCertStorage();
										InlineCertStore.Add(Cert, false);

										// AddSignature returns the new signature's index. When
										// cosigning, the existing signatures come first, so
										// _SignerID - 1 is the last previous signature.
										int _SignerID = CoSigner.AddSignature();
										_Signature = CoSigner.get_Signatures(_SignerID);

										_Signature.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;

										// The digest algorithm comes from the settings value, cast
										// to the library's int algorithm identifier.
										_Signature.DigestAlgorithm = (int )EasySign.Properties.Settings.Default.Signature_Hash_Algorithm;

										//Custom attribute - description
										try
										{
											// Builds a description attribute under a fixed OID. A
											// cosignature copies the first value from the previous
											// signature when that signature has the attribute. A
											// new signature BER-encodes a text holding the input's
											// name and extension as returned by
											// NumeSiExtensieFisier.
											byte[] Attribute_OID = SBStrUtils.__Global.StrToOID ( "1.3.6.1.4.1.311.88.2.2" );
											byte[] Attribute_Value = null;

											if ( ckbCosign.Checked )
											{
												int Attribute_Index = CoSigner.get_Signatures(_SignerID-1).CustomSignedAttributes.FindAttribute ( Attribute_OID );

												if ( Attribute_Index >= 0 )
													Attribute_Value = CoSigner.get_Signatures(_SignerID-1).CustomSignedAttributes.get_Values  ( Attribute_Index )[0];
											}
											else
											{
												Attribute_Value = EasySign.PKCS7.PKCS7_Helper.ASN1BEREncode ("Easy_Sign_Document_Description?FileName=" + EasySign.PKCS7.PKCS7_Helper.NumeSiExtensieFisier( _ApplicationData.ImputFileName )[0] + "." + EasySign.PKCS7.PKCS7_Helper.NumeSiExtensieFisier( _ApplicationData.ImputFileName )[1]);
											}

											// In compatible mode the signature carries no
											// description attribute. If the cosign lookup found
											// nothing, Attribute_Value is still null when it is
											// added here.
											if ( !EasySign.Properties.Settings.Default.Mod_Compatibil )
											{
												// The post-increment grows the list and returns the
												// old count, which is the new last slot. For
												// example, a count of 2 gives index 2 and leaves the
												// count at 3.
												int index = _Signature.CustomSignedAttributes.Count++;
												_Signature.CustomSignedAttributes.set_Attributes ( index , Attribute_OID );
												_Signature.CustomSignedAttributes.get_Values ( index ).Add ( Attribute_Value );
											}

										}
										catch (Exception ex)
										{
											// A failure while building the attribute is only
											// logged, and the signature is still made without it.
											log.Error("", ex);
										}

										_Signature.SigningOptions = 32 | 4 | 2 | 1;

										// The signing time is recorded in UTC.
										_Signature.SigningTime = DateTime.Now.ToUniversalTime();

										// Any failure here, including one raised while the private
										// key is used, is caught just below as a signing error, so
										// it does not reach the outer cancel check.
										_Signature.Sign(Cert, InlineCertStore);
									}
									catch (Exception ex)
									{
										Error = "Eroare la semnarea fisierului!";
										FMessage fMessage = new FMessage(rm.GetString("Sign_Error"), "Accepta");
										fMessage.ShowDialog();
										log.Error("Eroare la semnarea fisierului!", ex);
									}
								}

								if ( Error == "" )
								{
									// Adds a time-stamp token to the new signature through an HTTP
									// time-stamp client with SHA-256 hashing and embedded
									// certificates. Server certificates for HTTPS pass through
									// HTTPClient_OnCertificateValidate. Any failure, including an
									// unparsable proxy port, lets the user either keep the untimed
									// signature or abandon the save.
									if ( chkTimeStamp.Checked )
									{
										TElHTTPTSPClient TSPClient = null;

										try
										{
											TSPClient = new TElHTTPTSPClient();
											// SHA-256
											TSPClient.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
											TSPClient.IncludeCertificates = true;
											TSPClient.URL = TSSURL;


											TElHTTPSClient _HTTPClient = new TElHTTPSClient();
											_HTTPClient.OnCertificateValidate += new TSBCertificateValidateEvent ( HTTPClient_OnCertificateValidate );
											TSPClient.HTTPClient = _HTTPClient;

											if (Proxy_IP != null && Proxy_IP != "")
											{
												if ( !TSPClient.URL.StartsWith ( "https://" ))
												{
													TSPClient.HTTPClient.UseHTTPProxy = true;
													TSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
													TSPClient.HTTPClient.HTTPProxyPort = Int32.Parse ( Proxy_Port );
													TSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;	
													TSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;
												}
												else
												{
													TSPClient.HTTPClient.UseWebTunneling = true;
													TSPClient.HTTPClient.WebTunnelAddress = Proxy_IP;
													TSPClient.HTTPClient.WebTunnelPort = Int32.Parse ( Proxy_Port );
													TSPClient.HTTPClient.WebTunnelUserId = Proxy_Username;	
													TSPClient.HTTPClient.WebTunnelPassword = Proxy_Password;
												}
											}

											// Sends the request to TSSURL. Network or server
											// errors surface in the catch below.
											_Signature.AddTimestamp(TSPClient);

										}
										catch ( Exception ex )
										{
											FMessage fMessage = new FMessage(rm.GetString("Sign_Timestamp_Error"), "Da/Nu");
											fMessage.ShowDialog();
											this.Refresh();
											this.Cursor = Cursors.WaitCursor;
											// "Yes" clears Error so the signature is saved without
											// a time-stamp. "No" keeps the error, so nothing is
											// written. The failure is logged either way.
											if (fMessage.Result)
												//Ignora
												Error = "";
											else
											{
												Error = "Eroare la marcarea temporala a semnaturii!";
												FMessage fMessage2 = new FMessage(rm.GetString("Sign_NotSigned"), "Accepta");
												fMessage2.ShowDialog();
											}

											log.Error("Eroare la marcarea temporala a semnaturii!" , ex);
										}
									}
								}

								// Writes the signed message. When the output already exists, the
								// user chooses between overwriting and picking another name in the
								// save dialog. When it does not exist, the message is written
								// directly and the application exits.
								if ( Error == "" )
								{
									try
									{
										if ( File.Exists ( _ApplicationData.OutputFilePath ) )
										{
											FMessage fMessage = new FMessage(rm.GetString("Document_Already_Exist_I") + _ApplicationData.OutputFilePath + rm.GetString("Document_Already_Exist_II"), "Da/Nu");
											fMessage.ShowDialog();
											this.Refresh();
											this.Cursor = Cursors.WaitCursor;
											if ( fMessage.Result )
											{
												// Writing goes first to a temporary file in the
												// local application data folder, named by the SHA-1
												// hash of the output path. The output can be the
												// same file as InputFile (a .p7m or .p7s input
												// defaults to itself), and that file is still open
												// for reading here. The finally block below copies
												// the temporary file over the output after the
												// streams are closed.
												TemporaryOutput = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(_ApplicationData.OutputFilePath);
												OutputFile = new FileStream(TemporaryOutput, FileMode.Create, FileAccess.Write);
												CoSigner.Save(OutputFile);
											}
											else
											{
												// The name picked here is used as-is, without the
												// extension normalization from btnOutputFile_Click.
												// An empty name leaves the signature unsaved.
												sfdSave.ShowDialog();
												this.Refresh();
												this.Cursor = Cursors.WaitCursor;
												if ( !sfdSave.FileName.Equals ( "" ) )
												{
													OutputFile = new FileStream(sfdSave.FileName, FileMode.Create, FileAccess.Write);
													CoSigner.Save(OutputFile);
													FMessage fMessage2 = new FMessage(rm.GetString("Sign_Signed"), "Accepta");
													fMessage2.ShowDialog();
													// Application.Exit does not stop this method: the
													// finally blocks below still run and close the
													// streams.
													Application.Exit ();
												}
												else
												{
													FMessage fMessage2 = new FMessage(rm.GetString("Sign_Signed_NotSaved"), "Accepta");
													fMessage2.ShowDialog();
												}
											}

										}
										else
										{
											OutputFile = new FileStream(_ApplicationData.OutputFilePath, FileMode.Create, FileAccess.Write);
											CoSigner.Save(OutputFile);
											FMessage fMessage = new FMessage(rm.GetString("Sign_Signed"), "Accepta");
											fMessage.ShowDialog();
											Application.Exit ();
										}
									
									}
									catch ( Exception ex )
									{
										// Nothing was saved, so the output is left as it is.
										TemporaryOutput = "";
										FMessage fMessage = new FMessage(rm.GetString("Sign_Signed_CouldNotSave"), "Accepta");
										fMessage.ShowDialog();
										log.Error("Documentul a fost semnat dar nu a putut fi salvat!" , ex);
									}
									finally
									{
										// The closes here are best effort. An exception from one
										// skips the rest of this block and is only logged. The
										// outer finally closes the three streams again, each
										// guarded by a null check.
										try
										{
											CoSigner.Close();
											OutputFile.Close();
											InputFile.Close();
											OriginalInputFile.Close();
										}
										catch ( Exception ex )
										{
											log.Error ( "" , ex );
										}

										// Runs only after the overwrite choice produced a
										// temporary file and the streams are closed, so the
										// output, possibly the input file itself, is no longer
										// locked. The old file is deleted, the temporary file is
										// copied in its place and then removed.
										if ( TemporaryOutput != "" )
										{
											//Stergem fisierul temporal si copiem datele
											File.Delete ( _ApplicationData.OutputFilePath );
											File.Copy ( TemporaryOutput , _ApplicationData.OutputFilePath );
											File.Delete ( TemporaryOutput );

											FMessage fMessage2 = new FMessage(rm.GetString("Sign_Signed"), "Accepta");
											fMessage2.ShowDialog();
											Application.Exit ();

										}
									}
								}
							}
							else
							{
								// Shown for the placeholder or error row (Value -1).
								FMessage fMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
								fMessage.ShowDialog();
							}
						}
						else
						{
							FMessage fMessage = new FMessage(rm.GetString("Select_Output_File"), "Accepta");
							fMessage.ShowDialog();
						}

					}
					else
					{
						FMessage fMessage = new FMessage(rm.GetString("SourceFile_Not_found"), "Accepta");
						fMessage.ShowDialog();
					}

				}
				else
				{
					FMessage fMessage = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
					fMessage.ShowDialog();
				}

			}
			catch ( Exception ex )
			{
				// The cancellation note is added only when the exception text contains that exact
				// English phrase. Any other failure shows just the generic "not signed" message.
				string CancelMessage = "";
				if ( ex.Message.IndexOf ( "The operation was canceled by the user" ) > -1 )
				{
					CancelMessage = rm.GetString("User_Canceled_Operation");
				}
				FMessage fMessage2 = new FMessage(rm.GetString("Sign_NotSigned") + "\r\n" + CancelMessage, "Accepta");
				fMessage2.ShowDialog();
				log.Error ( "" , ex );
			}
			finally
			{
				// Each stream is closed in its own try block, so a failure on one does not leave
				// the others open. Setting them to null marks them as released.
				this.Cursor = Cursors.Default;

				try
				{
					if ( OriginalInputFile != null )
					{
						OriginalInputFile.Close();
						OriginalInputFile = null;
					}
				}
				catch (Exception ex)
				{
					log.Error("", ex);
				}

				try
				{
					if ( InputFile != null )
					{
						InputFile.Close();
						InputFile = null;
					}
				}
				catch (Exception ex)
				{
					log.Error("", ex);
				}
				try
				{
					if (OutputFile != null)
					{
						OutputFile.Close();
						OutputFile = null;
					}
	
				}
				catch (Exception ex)
				{
					log.Error("", ex);
				}

			}
		}

		/// <summary>
		/// Reason is reset together with Validity so the connection no longer carries the library's
		/// rejection reason. An exception from the trust check is logged and leaves the library's
		/// verdict in place.
		/// </summary>
		private void HTTPClient_OnCertificateValidate(System.Object Sender, SBX509.TElX509Certificate Certificate, ref SBX509.TSBCertificateValidity Validity, ref int Reason)
		{
			// Certificates the library already accepts are left unchanged. Others are accepted if
			// Windows can build a chain for them, none of it revoked, and the certificate names the
			// time-stamp server's host.
			if (Validity == SBX509.TSBCertificateValidity.cvOk)
				return;

			try
			{
				if (PKCS7_Helper.IsTimestampServerCertificateTrusted(Certificate.CertificateBinary, TSSURL))
				{
					Validity = SBX509.TSBCertificateValidity.cvOk;
					Reason = 0;
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
			}
		}		

		/// <summary>
		/// Flips the checkbox from code, which works even when the checkbox is disabled.
		/// </summary>
		private void llbCosemneaza_LinkClicked(object Sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs E)
		{
			ckbCosign.Checked = !ckbCosign.Checked;
		}

		private void lblCosemneaza_Click(object Sender, System.EventArgs E)
		{
			ckbCosign.Checked = !ckbCosign.Checked;
		}

		/// <summary>
		/// Gray background while the checkbox has focus, cleared again in ckbCosign_Leave.
		/// </summary>
		private void ckbCosign_Enter(object Sender, System.EventArgs E)
		{
			ckbCosign.BackColor = Color.Gray;
		}

		private void ckbCosign_Leave(object Sender, System.EventArgs E)
		{
			ckbCosign.BackColor = Color.Transparent;
		}

		/// <summary>
		/// While focused, the read-only box shows the full lower-cased input path, and on leaving
		/// it goes back to the shortened form. Silent mode keeps "..." in both cases.
		/// </summary>
		private void txtImputFile_Enter(object Sender, System.EventArgs E)
		{
			if (_ApplicationData.SilentMode)
				txtInputFile.Text = "...";
			else
				txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
		}

		private void txtImputFile_Leave(object Sender, System.EventArgs E)
		{
			if (_ApplicationData.SilentMode)
				txtInputFile.Text = "...";
			else
				if (_ApplicationData.ImputFilePath.Length > 50)
					txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25, 25).ToLower();
			else
				txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();

		}

		private void txtOutputFile_Enter(object Sender, System.EventArgs E)
		{
			if (_ApplicationData.SilentMode)
				txtOutputFile.Text = "...";
			else
				txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
		}

		/// <summary>
		/// Same 20 + " ... " + 25 shortening as everywhere else, applied to the full OutputFilePath
		/// rather than to the current text.
		/// </summary>
		private void txtOutputFile_Leave(object Sender, System.EventArgs E)
		{
			if (_ApplicationData.SilentMode)
				txtOutputFile.Text = "...";
			else
				if (_ApplicationData.OutputFilePath.Length > 50)
					txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " + _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25, 25).ToLower();
			else
				txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
		}

		private void FSign_KeyUp(object Sender, System.Windows.Forms.KeyEventArgs E)
		{
			if (E.KeyCode.ToString() == "Menu")
				MenuKey = false;
		}

		/// <summary>
		/// With KeyPreview on, the form sees keys before its controls. Menu followed by D, while
		/// Menu is held, opens a text prompt, and an accepted non-empty entry becomes DDescription.
		/// </summary>
		private void FSign_KeyDown(object Sender, System.Windows.Forms.KeyEventArgs E)
		{
			if (E.KeyCode.ToString() == "Menu")
				MenuKey = true;

			if (MenuKey == true)
			{
				if (E.KeyCode.ToString() == "D")
				{
					FMessage fMessage = new FMessage(rm.GetString("Sign_Insert_DocumentDescription"), "Accepta/Renunta","TextBox" );
					fMessage.ShowDialog();

					if (fMessage.Result && fMessage.InputText != "")					
						DDescription = fMessage.InputText;
				}
			}
		}

		/// <summary>
		/// Closing the form exits the whole application, the same as the close button.
		/// </summary>
		private void FSign_Closed(object Sender, System.EventArgs E)
		{
			Application.Exit ();
		}

		private void pcbBanner_Click_1(object sender, System.EventArgs e)
		{        
        
		}

		/// <summary>
		/// Returns the text after the last backslash, for example "c:\docs\a.pdf.p7s" gives
		/// "a.pdf.p7s". Text without a backslash comes back whole, and text ending in a backslash
		/// gives an empty string.
		/// </summary>
		private string NumeFisier ( string cale )
		{
			string[] _Split = cale.Split ( '\\' );

			return _Split[ _Split.Length - 1 ];
		}


		/// <summary>
		/// Shows details of the certificate selected in the combo. It uses the same -1 check as
		/// signing, then reads the certificate back from SystemStore by its stored index.
		/// </summary>
		private void btnVCertificat_Click_1(object sender, System.EventArgs e)
		{
			if (cmbCertificate.SelectedValue.ToString() != "-1" )
			{
				TElX509Certificate _Certificate = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));

				if (_Certificate != null)
				{
					FCertificate fCertificate = new FCertificate(_ApplicationData, _Certificate, this);
					fCertificate.ShowDialog();
				}
				else
				{
					FMessage fMessage = new FMessage(rm.GetString("Missing_Certificate"), "Accepta");
					fMessage.ShowDialog();
				}
			}	
			else
			{
				FMessage fMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
				fMessage.ShowDialog();			
			}
		}

		/// <summary>
		/// Loads the resource manager for the configured language and overwrites the designer's
		/// texts, tooltips and banner. rm is used later for every message and the certificate list,
		/// so this must run in the constructor, before FSign_Load.
		/// </summary>
		private void InitializeLanguageManager ()
		{
			//////////////
			// Language //
			//////////////

			rm = CApplication.InitializaLanguageManager(EasySign.Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());

			this.Text = "EasySign ( " + rm.GetString ( "SignTitle" ) + " )";
			this.pcbBanner.Image = ((System.Drawing.Image)(rm.GetObject ( "pcbBanner" ) ) );
			this.lblInputFile.Text = rm.GetString ( "lblDocument" );
			this.Main_Tool_Tip.SetToolTip(this.lblInputFile, rm.GetString ( "ttlblDocument" ));
			this.Main_Tool_Tip.SetToolTip(this.txtInputFile, rm.GetString ( "tttxtDocument" ));
			this.Main_Tool_Tip.SetToolTip(this.btnInputFile, rm.GetString ( "ttbtnChoseDocument" ));
			this.lblOutputFile.Text = rm.GetString ( "lblSignedDoc" );
			this.Main_Tool_Tip.SetToolTip(this.lblOutputFile, rm.GetString ( "ttlblSignedDoc" ));
			this.Main_Tool_Tip.SetToolTip(this.txtOutputFile, rm.GetString ( "tttxtSignedDocument" ));
			this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, rm.GetString ( "ttbtnSignedDoc" ));
			this.lblCertificat.Text = rm.GetString ( "lblSigner" );
			this.Main_Tool_Tip.SetToolTip(this.lblCertificat, rm.GetString ( "ttlblCertificateSign" ));
			this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, rm.GetString ( "ttcmbSelectSignerCertificate" ));
			this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString ( "ttbtnCetificate" ));
			this.lblOptiuni.Text = rm.GetString ( "lblOptions" );
			this.ckbCosign.Text = rm.GetString ( "lblCosign" );
			this.chkTimeStamp.Text = rm.GetString ( "lblTimestamp" );
			this.chkDetachedSinature.Text = rm.GetString("lblDetachedSignature");
			this.btnSemneaza.Text = rm.GetString ( "btnSign" );
			this.Main_Tool_Tip.SetToolTip ( btnSemneaza, rm.GetString ( "ttbtnSign" ) );
			this.btnInchide.Text = rm.GetString ( "btnClose" );
			this.Main_Tool_Tip.SetToolTip ( btnInchide, rm.GetString ( "ttbtnClose" ) );
		}

	}


}
