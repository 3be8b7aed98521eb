/*
 * Signs a PDF file with a certificate chosen from the current user's personal Windows certificate
 * store, and adds a visible signature widget and, if asked, a timestamp. Load reads the
 * command-line paths and the proxy settings, then fills the certificate combo box; each combo
 * row's Value is an index back into SystemStore.Certificates. The sign button checks the input,
 * copies the input to a temporary file, signs that copy in place through the SecureBlackBox PDF
 * classes, then copies the result to the output path and exits the application. _ApplicationData
 * holds the input and output paths shared by every handler, and rm must be loaded before any
 * handler shows a localized message.
 */
#region

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using EasySign.Properties;
using log4net;
using Microsoft.Win32;
using SBCustomCertStorage;
using SBHTTPSClient;
using SBHTTPTSPClient;
using SBPDF;
using SBPDFSecurity;
using SBSimpleSSL;
using SBSocketClient;
using SBStrUtils;
using SBTSPClient;
using SBUtils;
using SBWinCertStorage;
using SBX509;

#endregion

namespace EasySign
{
    /// <summary>
    /// Dialog window that runs the whole PDF signing flow; its handlers read and write the paths
    /// kept in _ApplicationData.
    /// </summary>
    public class FSign_PDF : Form
    {
        #region Private Fields

        /// <summary>
        /// Signing objects rebuilt on every click of the sign button; any instance left from an
        /// earlier click is closed or disposed first, with errors only logged.
        /// </summary>
        private TElPDFDocument Document;
        private TElPDFPublicKeySecurityHandler PublicKeyHandler;
        private TElMemoryCertStorage CertStorage;
        private TElWinCertStorage SystemStore;
        private TElX509Certificate Cert;
        private TElHTTPSClient HTTPClient;
        private TElHTTPTSPClient TSPClient;
        /// <summary>
        /// Replaced by the constructor that takes an ApplicationData; the parameterless constructor
        /// keeps this instance.
        /// </summary>
        private ApplicationData _ApplicationData = new ApplicationData(true);
        /// <summary>
        /// Set while the Alt key (Keys.Menu) is held down and cleared when it is released, through
        /// the form-level key handlers.
        /// </summary>
        private bool MenuKey;
        /// <summary>
        /// Path of the logo image drawn behind the widget, or null when the logo setting is off or
        /// the file does not exist, as returned by GetPDFSigLogoFilePath.
        /// </summary>
        private string Imagine_Semnatura = "";
        /// <summary>
        /// Proxy values are filled in by FSign_PDF_Load and used only when a timestamp is
        /// requested; an empty Proxy_IP means a direct connection.
        /// </summary>
        private string Proxy_IP = "";
        private string Proxy_Port = "";
        private string Proxy_Username = "";
        private string Proxy_Password = "";
        /// <summary>
        /// Timestamp server URL from the settings; when it is empty, signing with the timestamp box
        /// checked is refused.
        /// </summary>
        private string TSSURL = "";

        //Folosesc un ressource manager externa 
        private ResourceManager rm;
        /// <summary>
        /// Widget size read from the settings once, when the type is initialized; changing the
        /// settings later does not affect a form that is already loaded.
        /// </summary>
        private static int Widget_Width = Settings.Default.PDFSig_Widget_Width;
        private static int Widget_Height = Settings.Default.PDFSig_Widget_Height;
        protected ILog log;
        private StatusBarPanel stpMain;
        private Panel pnlMain;
        private StatusBar stbMain;
        private TextBox txtInputFile;
        private TextBox txtOutputFile;
        private Button btnInputFile;
        private Button btnOutputFile;
        private Button btnSemneaza;
        private OpenFileDialog ofdOpen;
        private Label lblInputFile;
        private Label lblOutputFile;
        private Label lblCertificat;
        private ComboBox cmbCertificate;
        private Button btnVCertificat;
        private SaveFileDialog sfdSave;
        private Button btnInchide;
        private GroupBox group;
        private CheckBox chkTimestamp;
        private PictureBox pcbBanner;
        private OpenFileDialog ofdOpenImagine;
        private Label lblOptiuni;
        private Label lblOptiuniB;
        private ToolTip Main_Tool_Tip;
        private IContainer components;
        private Container Components;

        #endregion

        #region Constructor


        /// <summary>
        /// Builds the form with a fresh default ApplicationData, so no input or output path is
        /// preset.
        /// </summary>
        public FSign_PDF()
        {
            // The designer controls must exist before InitializeLanguageManager writes localized
            // texts onto them.
            InitializeComponent();

            InitializeLanguageManager();

            //setarea licentei
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
            // The license key is registered before the PDF and PDF security units are initialized.
            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();

            SystemStore = new TElWinCertStorage();
        }


        /// <summary>
        /// Builds the form for the paths and flags carried in ApplicationData, such as command-line
        /// input and output files, silent mode and license state.
        /// </summary>
        public FSign_PDF(ApplicationData ApplicationData)
        {
            InitializeComponent();

            InitializeLanguageManager();

            // From here on every handler reads and writes this shared instance, so the paths
            // picked in this form are visible to the caller that passed it.
            _ApplicationData = ApplicationData;

            //setarea licentei
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();

            SystemStore = new TElWinCertStorage();
        }

        #endregion

        #region Metode Curente

        /// <summary>
        ///     Eliberarea resurselor utilizate de aplicatie
        /// </summary>
        /// <param name="Disposing"></param>
        protected override void Dispose(bool Disposing)
        {
            // Only the designer container is disposed here; the signing objects are not released
            // by this override.
            if (Disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(Disposing);
        }

        /// <summary>
        ///     Metoda apelata de catre initializareComponent()
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FSign_PDF));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.group = new System.Windows.Forms.GroupBox();
            this.btnInchide = new System.Windows.Forms.Button();
            this.btnSemneaza = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblOptiuni = new System.Windows.Forms.Label();
            this.chkTimestamp = new System.Windows.Forms.CheckBox();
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
            this.lblOptiuniB = new System.Windows.Forms.Label();
            this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
            this.sfdSave = new System.Windows.Forms.SaveFileDialog();
            this.ofdOpenImagine = new System.Windows.Forms.OpenFileDialog();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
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
            this.group.Controls.Add(this.btnInchide);
            this.group.Controls.Add(this.btnSemneaza);
            this.group.Controls.Add(this.pnlMain);
            this.group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.group.Location = new System.Drawing.Point(0, 0);
            this.group.Name = "group";
            this.group.Size = new System.Drawing.Size(582, 390);
            this.group.TabIndex = 1;
            this.group.TabStop = false;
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
            this.btnInchide.TabIndex = 13;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // btnSemneaza
            // 
            this.btnSemneaza.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnSemneaza.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSemneaza.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnSemneaza.Image = ((System.Drawing.Image)(resources.GetObject("btnSemneaza.Image")));
            this.btnSemneaza.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSemneaza.Location = new System.Drawing.Point(263, 348);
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
            this.pnlMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlMain.Controls.Add(this.lblOptiuni);
            this.pnlMain.Controls.Add(this.chkTimestamp);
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
            this.pnlMain.Controls.Add(this.lblOptiuniB);
            this.pnlMain.Location = new System.Drawing.Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(553, 324);
            this.pnlMain.TabIndex = 0;
            // 
            // lblOptiuni
            // 
            this.lblOptiuni.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOptiuni.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOptiuni.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOptiuni.Location = new System.Drawing.Point(0, 199);
            this.lblOptiuni.Name = "lblOptiuni";
            this.lblOptiuni.Size = new System.Drawing.Size(72, 23);
            this.lblOptiuni.TabIndex = 18;
            this.lblOptiuni.Text = "Optiuni";
            this.lblOptiuni.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkTimestamp
            // 
            this.chkTimestamp.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkTimestamp.Location = new System.Drawing.Point(78, 202);
            this.chkTimestamp.Name = "chkTimestamp";
            this.chkTimestamp.Size = new System.Drawing.Size(187, 19);
            this.chkTimestamp.TabIndex = 12;
            this.chkTimestamp.Text = "Adauga marca temporala";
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
            this.pcbBanner.TabIndex = 8;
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
            this.lblInputFile.Text = "Document";
            this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtInputFile
            // 
            this.txtInputFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtInputFile.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtInputFile.Location = new System.Drawing.Point(73, 82);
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
            this.btnInputFile.Image = ((System.Drawing.Image)(resources.GetObject("btnInputFile.Image")));
            this.btnInputFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnInputFile.Location = new System.Drawing.Point(523, 82);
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
            this.txtOutputFile.Location = new System.Drawing.Point(73, 123);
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
            this.btnOutputFile.Location = new System.Drawing.Point(523, 123);
            this.btnOutputFile.Name = "btnOutputFile";
            this.btnOutputFile.Size = new System.Drawing.Size(30, 23);
            this.btnOutputFile.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, "Apasa pentru a selecta unde va fi salvat documentul semnat");
            this.btnOutputFile.Click += new System.EventHandler(this.btnOutputFile_Click);
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCertificat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCertificat.Location = new System.Drawing.Point(1, 161);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(72, 25);
            this.lblCertificat.TabIndex = 0;
            this.lblCertificat.Text = "Semnatar";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbCertificate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new System.Drawing.Point(73, 161);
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
            this.btnVCertificat.Location = new System.Drawing.Point(523, 162);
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
            this.lblOutputFile.Location = new System.Drawing.Point(1, 123);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new System.Drawing.Size(72, 23);
            this.lblOutputFile.TabIndex = 0;
            this.lblOutputFile.Text = "D. Semnat";
            this.lblOutputFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblOptiuniB
            // 
            this.lblOptiuniB.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOptiuniB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOptiuniB.ForeColor = System.Drawing.Color.DarkRed;
            this.lblOptiuniB.Location = new System.Drawing.Point(73, 199);
            this.lblOptiuniB.Name = "lblOptiuniB";
            this.lblOptiuniB.Size = new System.Drawing.Size(450, 23);
            this.lblOptiuniB.TabIndex = 19;
            this.lblOptiuniB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ofdOpen
            // 
            this.ofdOpen.Filter = "Documente PDF ( *.pdf )|*.pdf";
            // 
            // sfdSave
            // 
            this.sfdSave.Filter = "PDF Document ( *.pdf )|*.pdf";
            this.sfdSave.OverwritePrompt = false;
            // 
            // ofdOpenImagine
            // 
            this.ofdOpenImagine.Filter = "Fisiere JPEG (JPG)|*.jpg|Toate fisierele|*.*";
            // 
            // FSign_PDF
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
            this.Name = "FSign_PDF";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Semneaza document PDF)";
            this.Closed += new System.EventHandler(this.FSign_PDF_Closed);
            this.Load += new System.EventHandler(this.FSign_PDF_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FSign_PDF_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FSign_PDF_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.group.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);

        }

        #region ListBox/Combobox-Datatabes

        /// <summary>
        /// Returns true only when certCN exactly matches one of the fixed issuer common names; the
        /// match is case-sensitive, and a null argument throws.
        /// </summary>
        private bool IsDradavelIssued(string certCN)
        {
            if (certCN.Equals("Trans Sped QCA") ||
                certCN.Equals("Trans Sped QCA G2") ||
                certCN.Equals("Trans Sped Mobile eIDAS QCA G2") ||
                certCN.Equals("Trans Sped Root CA G3") ||
                certCN.Equals("Trans Sped QCA G3") ||
                certCN.Equals("Trans Sped Mobile eIDAS QCA G3") ||
                certCN.Equals("Trans Sped Advanced eIDAS CA G3"))
                return true;
            else
                return false;
            
        }

        /// <summary>
        ///     Metoda ce incarca lista de certificate valide din sistem
        /// </summary>
        private void GetCertificatesList()
        {
            // Combo index to preselect; it stays 0, the blank row, unless a listed certificate's
            // serial matches the default signer serial in the settings.
            int DefaultPDFSigner_SelectedIndex = 0;

            cmbCertificate.Items.Clear();

            // Limits the store to the current user's personal store; BeginUpdate and EndUpdate
            // bracket the change, and the finally block makes sure EndUpdate runs.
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


            // Backing table for the combo: Text is shown, Value is the certificate's index in
            // SystemStore.Certificates, and Selected records a match with the issuer and serial
            // number carried in _ApplicationData.
            DataTable DT = new DataTable();
            DT.Columns.Add("Text", typeof(string));
            DT.Columns.Add("Value", typeof(int));
            DT.Columns.Add("Selected", typeof(bool));
            try
            {
                // Row 0 is always a blank entry with Value 0; the sign and view handlers treat
                // SelectedIndex 0 as no certificate chosen.
                DataRow DR = DT.NewRow();
                DR["Text"] = "";
                DR["Value"] = 0;
                DR["Selected"] = false;
                DT.Rows.Add(DR);

                //In vederea citirii listei de certificate de pe sistem, trebuie sa i se paseze userului intreg, si nu un pointer
                //Pentru ca acesta pointeaza catre o variabila interna a clasei, variabila ce e suprascrisa de fiecare data cand userul apeleaza returnarea unui anumit element
                if (SystemStore.Count > 0)
                    for (int I = 0; I < SystemStore.Count; I++)
                    {
                        // This local shadows the Cert field; the field is assigned only when
                        // signing.
                        TElX509Certificate Cert = SystemStore.Certificates[I];




                        //Daca nu avem licenta se vor afisa in lista de semnare doar certificate emise de DradaVel

                        if (_ApplicationData.Licensed || IsDradavelIssued(Cert.IssuerName.CommonName))
                        { 
                            

                            // Without a license, only certificates whose issuer common name passes
                            // IsDradavelIssued reach this row-building step.
                            DataRow DR1 = DT.NewRow();
                            //Denumitor e in cazul in care userul nu are acest camp completat, astfel vor aparea lacune fara acesta denumire
                            DR1["Text"] = rm.GetString("Unidentified");

                            //Obtin denumirea CN-ului
                            if (!String.IsNullOrEmpty(Cert.SubjectName.CommonName))
                                DR1["Text"] = Cert.SubjectName.CommonName;

                            //Fac denumirile egale ca si lungime pentru a putea face o lista perfecta
                            if (DR1["Text"].ToString().Length > 20)
                            {
                                // Keeps the subject part at 20 characters: a 25-character name
                                // becomes its first 17 characters plus "...". Shorter names are
                                // padded with spaces up to 20 below, so the issuer column lines up
                                // in the monospaced Courier New font.
                                DR1["Text"] = DR1["Text"].ToString().Substring(0, 17) + "...";
                            }
                            else
                            {
                                for (int k = DR1["Text"].ToString().Length; k < 20; k++)
                                    DR1["Text"] += " ";
                            }

                            // The issuer common name is used when present, otherwise the issuer
                            // organizational unit; the whole text is then cut to 47 characters
                            // plus "..." once it passes 50.
                            if (!Cert.IssuerName.CommonName.Equals(""))
                                DR1["Text"] += Cert.IssuerName.CommonName;
                            else
                                DR1["Text"] += Cert.IssuerName.OrganizationUnit;
                            //Fac denumirile egale ca si lungime pentru a putea face o lista perfecta
                            if (DR1["Text"].ToString().Length > 50)
                                DR1["Text"] = DR1["Text"].ToString().Substring(0, 47) + "...";

                            // Issuer match is a case-insensitive substring test, while the serial
                            // number must match exactly as lowercase hex.
                            if (Cert.IssuerName.CommonName.ToLower().IndexOf(_ApplicationData.Certificate_Issuer.ToString().ToLower()) >= 0 && PKCS7.PKCS7_Helper.BytesToHex(Cert.SerialNumber).ToLower().Equals(_ApplicationData.Certificate_SN.ToString().ToLower()))
                                DR1["Selected"] = true;
                            else
                                DR1["Selected"] = false;

                            // The store index is stored, not the row position, because expired
                            // certificates and certificates that cannot sign are skipped, so row
                            // positions and store indexes differ.
                            DR1["Value"] = I;

                            // Only certificates still valid now (ValidTo compared with UTC time)
                            // and able to sign are added; the others are built and then dropped.
                            if (Cert.ValidTo > DateTime.Now.ToUniversalTime() && Cert.CanSign)
                            {
                                DT.Rows.Add(DR1);

                                // The settings serial is compared with lowercase hex as it stands,
                                // so it only matches if stored in lowercase. Rows.Count - 1 is the
                                // position of the row just added, which is also its combo index.
                                if (PKCS7.PKCS7_Helper.BytesToHex(Cert.SerialNumber).ToLower().Equals(Settings.Default.DefaultPDFSigner_Cert_SN))
                                    DefaultPDFSigner_SelectedIndex = DT.Rows.Count - 1;
                            }
                        }
                    }
            }
            catch (Exception E)
            {
                //Afisez eroarea generata de aplicatie
                using (FMessage FM = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    FM.ShowDialog();
                // On any failure an error row with Value 0 is appended after the rows already
                // added, so the combo still shows the entries built so far.
                DataRow DR = DT.NewRow();
                DR["Text"] = rm.GetString("Error_Load_List");
                DR["Value"] = 0;
                DR["Selected"] = false;
                DT.Rows.Add(DR);
                log.Error("", E);
            }

            // The data source is cleared before it is rebound, so the old items are dropped before
            // the new table is attached.
            cmbCertificate.BeginUpdate();
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();
            cmbCertificate.DataSource = DT;
            cmbCertificate.DisplayMember = "Text";
            cmbCertificate.ValueMember = "Value";
            try
            {
                // Setting an index outside the list throws; the exception is swallowed and the
                // combo keeps its default selection.
                cmbCertificate.SelectedIndex = DefaultPDFSigner_SelectedIndex;
            }
            catch (Exception)
            {
            }

            cmbCertificate.EndUpdate();
        }

        #endregion

        #endregion

        #region Actiunile ferestrei FSign_PDF

        #region Load-ul Formularului

        /// <summary>
        ///     Metoda apelata la incarcarea formularului de catre WindowsForm
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void FSign_PDF_Load(object Sender, EventArgs E)
        {

            // Logging is configured here, not in the constructor, so log is null until Load runs;
            // the handlers that log rely on Load having run first.
            CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
            log = LogManager.GetLogger(typeof(FSign_PDF));

            log.Info("Sign PDF started.\r\n");


            //Populez campurile cu date obtinute din linia de comanda
            if (_ApplicationData.ImputFilePath != "")
            {
                // Silent mode hides the path behind "...". Otherwise a path longer than 50
                // characters shows its first 20 and last 25 characters around " ... ", for a total
                // of 50: an 80-character path keeps characters 0 to 19 and 55 to 79.
                if (_ApplicationData.SilentMode)
                    txtInputFile.Text = "...";
                else if (_ApplicationData.ImputFilePath.Length > 50)
                {
                    // The display is lowercased, but _ApplicationData keeps the original casing
                    // used for file access.
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " +
                                        _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                }
                else txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
                // A path given by the caller locks the matching browse button.
                btnInputFile.Enabled = false;
            }
            if (_ApplicationData.OutputFilePath != "")
            {
                // The suffix test is case-sensitive, so "x.PDF" becomes "x.PDF.pdf".
                if (!_ApplicationData.OutputFilePath.EndsWith(".pdf"))
                    _ApplicationData.OutputFilePath = _ApplicationData.OutputFilePath + ".pdf";
                if (_ApplicationData.SilentMode)
                    txtOutputFile.Text = "...";
                else if (_ApplicationData.OutputFilePath.Length > 50)
                {
                    txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " +
                                         _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                }
                else txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                btnOutputFile.Enabled = false;
            }
            else if (!_ApplicationData.ImputFilePath.Equals(""))
            {
                // With no output path given, the signed file targets the input file itself; the
                // overwrite question in btnSemneaza then applies.
                _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath;
                if (_ApplicationData.SilentMode)
                    txtOutputFile.Text = "...";
                else if (_ApplicationData.OutputFilePath.Length > 50)
                {
                    txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " +
                                         _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                }
                else txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
                btnOutputFile.Enabled = false;
            }


            //preiau URL-ul pentru Timestamp
            try
            {
                // Any exception while reading these settings is reported as a corrupt
                // configuration, and the certificate list is still loaded afterwards.
                TSSURL = Settings.Default.Timestamp_Server;

                // Proxy values are read only when the direct-connection setting is off; otherwise
                // they stay empty and timestamp requests go direct.
                if (!Settings.Default.Direct_Internet_Connection_No_Proxy)
                {
                    // This setting is compared as the exact string "true".
                    if (Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {

                       
                            // GetSystemWebProxy returns the destination URI itself when no proxy
                            // applies to it, so a host equal to the probe host means no proxy and
                            // the values are cleared below.
                            Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.dradavel.ro")).Host;
                            Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.dradavel.ro")).Port.ToString();

                            if (Proxy_IP.Equals("www.dradavel.ro"))
                            {
                                Proxy_IP = "";
                                Proxy_Port = "";
                            }
                        
                    }
                    else
                    {
                        // Manually configured proxy; the port stays a string and is parsed only
                        // when a timestamp request is prepared.
                        Proxy_IP = Settings.Default.Proxy_IP;
                        Proxy_Port = Settings.Default.Proxy_Port;
                    }

                    // Credentials come from the settings whether the proxy was detected or entered
                    // by hand.
                    Proxy_Username = Settings.Default.Proxy_Username;
                    Proxy_Password = Settings.Default.Proxy_Password;
                }
            }
            catch (Exception E1)
            {
                // Unlike the other dialogs in this form, this FMessage is not disposed after it
                // closes.
                FMessage FM = new FMessage(rm.GetString("Corrupt_ConfigFile"), "Accepta");
                FM.ShowDialog();
                log.Error("Fisierul de configurare este corupt!", E1);
            }

            //Populez combobox-ul cu certificatele de pe sistem
            GetCertificatesList();
        }

        #endregion

        #region Button-ul "Inchide"

        /// <summary>
        ///     Metoda apelata la click pe butonul btnInchide
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void btnInchide_Click(object Sender, EventArgs E)
        {
            //Inchide Aplicatia
            Application.Exit();
        }

        #endregion

        #region Button-ul "Deschide Fisier Intrare"

        /// <summary>
        ///     Metoda apelata la click pe butonul btnInputFile
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void btnInputFile_Click(object Sender, EventArgs E)
        {

            // The dialog result is not checked; a cancel leaves FileName empty because it is reset
            // after every pick, so the block below is skipped.
            ofdOpen.ShowDialog();
            if (ofdOpen.FileName != "")
            {
                _ApplicationData.ImputFilePath = ofdOpen.FileName;

                if (_ApplicationData.ImputFilePath.Length > 50)
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " +
                                        _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                }
                else txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();

                // Clearing FileName lets the next cancel be detected by the empty-string test
                // above.
                ofdOpen.FileName = "";

                // Picking an input file always resets the output to that same file, dropping any
                // output chosen before.
                _ApplicationData.OutputFilePath = _ApplicationData.ImputFilePath;
                if (_ApplicationData.OutputFilePath.Length > 50)
                {
                    txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " +
                                         _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                }
                else txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
            }
        }

        #endregion

        #region Button-ul "Alege locatia unde se va salva documentul semnat"

        /// <summary>
        ///     Metoda apelata la click pe butonul btnOutputFile
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void btnOutputFile_Click(object Sender, EventArgs E)
        {
            // An output location can be chosen only after an input file; otherwise the user gets
            // the Select_Input_File message.
            if (_ApplicationData.ImputFilePath != "")
            {
                sfdSave.ShowDialog();
                if (sfdSave.FileName != "")
                {
                    FileInfo ImportPathFI = new FileInfo(_ApplicationData.ImputFilePath);
                    FileInfo ExportPathFI = new FileInfo(sfdSave.FileName);

                    // OverwritePrompt is off on sfdSave; whether to overwrite an existing file is
                    // asked only after signing.
                    _ApplicationData.OutputFilePath = ExportPathFI.FullName;
                    if (_ApplicationData.OutputFilePath.Length > 50)
                    {
                        txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " +
                                             _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                    }
                    else txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();

                    sfdSave.FileName = "";
                }
            }
            else
            {
                FMessage FM = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
                FM.ShowDialog();
            }
        }

        #endregion

        /// <summary>
        /// Returns the logo path only when the logo setting is on and the file exists; otherwise it
        /// returns null, which the sign handler treats as no background.
        /// </summary>
        private string GetPDFSigLogoFilePath()
        {
            if (Settings.Default.PDFSig_Logo_Is_Used && File.Exists(Settings.Default.PDFSig_Logo_Path))
                return Settings.Default.PDFSig_Logo_Path;
            else return null;
        }

        #region Button-ul "Semneaza"

        /// <summary>
        ///     Metoda apelata la click pe butonul btnSemneaza
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void btnSemneaza_Click(object Sender, EventArgs E)
        {
            try
            {
                // Placement flags are read on every click, so a settings change takes effect on
                // the next signature.
                bool Position_Up = 
                    Settings.Default.PDFSig_Position_Up;
                bool Position_Left = 
                    Settings.Default.PDFSig_Position_Left;
                bool Position_Last_Page =
                    Settings.Default.PDFSig_Position_Last_Page;
                bool Position_First_Page =
                    Settings.Default.PDFSig_Position_First_Page;

                // Resolved before the checks so the value is current even when the checks return
                // early.
                Imagine_Semnatura = GetPDFSigLogoFilePath();

                //Verific daca userul a selectat macar fisierul de intrare, daca nu atunci ii afisez un mesaj de eroare
                if (_ApplicationData.ImputFilePath.Equals(""))
                {
                    FMessage FM = new FMessage(rm.GetString("Select_Input_File"), "Accepta");
                    FM.ShowDialog();
                    return;
                }
                //Verific daca userul a selectat si locatia unde trebuie salvat documentul semnat
                if (_ApplicationData.OutputFilePath.Equals(""))
                {
                    FMessage FM = new FMessage(rm.GetString("Select_Output_File"), "Accepta");
                    FM.ShowDialog();
                    return;
                }

                //Verific daca userul a selectat un certificat pentru semnare
                if (cmbCertificate.SelectedIndex - 1 == -1)
                {
                    // SelectedIndex 0 is the blank first row built by GetCertificatesList, so the
                    // index minus one equals -1 exactly when that row is chosen.
                    FMessage FM = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
                    FM.ShowDialog();
                    return;
                }

                // A requested timestamp with no server URL is rejected before any file work
                // starts.
                if(chkTimestamp.Checked && TSSURL.Equals(""))
                {
                    FMessage FM = new FMessage(rm.GetString("Sign_Missing_Timestamp"), "Accepta");
                    FM.ShowDialog();
                    return;
                }

                // The outer finally block restores the default cursor on every path out of this
                // method.
                Cursor = Cursors.WaitCursor;

                //Initializez obiectele necesare de inceput de semnare



                //Adaug un obiect de tip TElPDFDocument
                if (Document != null)
                {
                    try
                    {
                        // Close(false) drops any unsaved state of a document left from an earlier
                        // click before a new one replaces it.
                        Document.Close(false);
                        Document.Dispose();
                        Document = null;
                    }
                    catch (Exception E1)
                    {
                        log.Error("", E1);
                    }
                }
                // Each click works with new signing objects, so no state from an earlier attempt
                // carries over.
                Document = new TElPDFDocument();

                //Adaug un obiect de tip TElPDFPublicKeySecurityHandler
                if (PublicKeyHandler != null)
                {
                    try
                    {
                        PublicKeyHandler.Dispose();
                        PublicKeyHandler = null;
                    }
                    catch (Exception E1)
                    {
                        log.Error("", E1);
                    }
                }
                PublicKeyHandler = new TElPDFPublicKeySecurityHandler();

                //Adaug un obiect de tip ElMemoryCertStorage
                if (CertStorage != null)
                {
                    try
                    {
                        CertStorage.Dispose();
                        CertStorage = null;
                    }
                    catch (Exception E1)
                    {
                        log.Error("", E1);
                    }
                }
                CertStorage = new TElMemoryCertStorage();

                if (HTTPClient != null)
                {
                    try
                    {
                        // Close(true) is used here in place of Dispose; the old client is then
                        // dropped and a new one created.
                        HTTPClient.Close(true);
                        HTTPClient = null;
                    }
                    catch (Exception E1)
                    {
                        log.Error("", E1);
                    }
                }
                //Adaug un obiect de tip TElHTTPSClient
                HTTPClient = new TElHTTPSClient();

                //Adaug un obiect de tip TElHTTPTSPClient
                if (TSPClient != null)
                {
                    try
                    {
                        TSPClient.Dispose();
                        TSPClient = null;
                    }
                    catch (Exception E1)
                    {
                        log.Error("", E1);
                    }
                }
                TSPClient = new TElHTTPTSPClient();



                //Semnez documentul PDF
                string path = Path.GetTempFileName();
                // Becomes true only after the whole signature setup finishes; it decides whether
                // Close saves the document and whether the copy to the output runs.
                bool Success = false;
                try
                {
                    // The signature is written into a temporary copy, so the input file is
                    // untouched until the final copy, even when the output path equals the input
                    // path.
                    File.Copy(_ApplicationData.ImputFilePath, path, true);
                    // Opened read-write because the signed document is saved back into this same
                    // stream when the document is closed.
                    FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
                    try
                    {
                        // An input that cannot be opened as a PDF throws here; the outer catch
                        // sets Success to false and the user gets Sign_Error.
                        Document.Open(stream);
                        try
                        {

                            //Verific daca documentul PDF este encriptat
                            if (Document.Encrypted)
                            {
                                FMessage FM = new FMessage(rm.GetString("Sign_Document_Encripted"), "Accepta");
                                FM.ShowDialog();
                                Cursor = Cursors.Default;
                                // The return runs through the finally blocks, so the document is
                                // closed unsaved and the stream is released; the copy goes first.
                                stream.Close();
                                File.Delete(path);
                                return;
                            }
                            //Setez permisiunile documentului ca si permisiunea de semnare
                            Document.AssemblyOptions = 2;

                            //Adaug un element de semnatura
                            int Index = Document.AddSignature();
                            // The new signature is appended after any existing ones, so it is the
                            // last entry; the overlap scan below relies on that.
                            TElPDFSignature Signature = Document.Signatures[Index];
                            //Setez tipul securitatii de semnare. In acest caz este un obiect de tip ElPDFPublicKeySecurityHandler
                            Signature.Handler = PublicKeyHandler;

                            //Setez campul AuthorName pentru semnatura. Acest camp de obicei este completat cu numele userului ce semneaza, insa poate contine orice sir de caractere userul doreste.
                            Signature.AuthorName = "";
                            //Setez data semnarii documentului
                            Signature.SigningTime = DateTime.Now;
                            //Setez motivul semnarii documentului
                            Signature.Reason = "";


                            //Se afiseaza imaginea obiectului unde se va pune semnatura
                            Signature.Invisible = false;

                            //Obtin certificatul utilizat la semnare
                            Cert = SystemStore.Certificates[Convert.ToInt32(cmbCertificate.SelectedValue.ToString())];

                            // The memory storage holds only the chosen certificate, so the handler
                            // has exactly one certificate to sign with.
                            CertStorage.Clear();
                            CertStorage.Add(Cert, true);

                            //Asociez certificatul cu securitatea semnaturii
                            PublicKeyHandler.CertStorage = CertStorage;

                            //Setez tipul semnaturii
                            PublicKeyHandler.SignatureType = TSBPDFPublicKeySignatureType.pstX509RSASHA1;
                            //La semnare fisierul va contine si numele aplicatiei
                            PublicKeyHandler.CustomName = "EasySign";
                            // The hash algorithm comes from the settings as an integer constant
                            // passed straight to the handler.
                            PublicKeyHandler.HashAlgorithm = (int)Settings.Default.Signature_Hash_Algorithm;

                            // With automatic text and font sizing off, the widget shows only the
                            // captions and sizes set here.
                            Signature.WidgetProps.AutoText = false;
                            Signature.WidgetProps.AlgorithmCaption = "";

                            // Fixed sizes in points: 10 for title and timestamp text, 7 for
                            // section text.
                            Signature.WidgetProps.AutoFontSize = false;
                            Signature.WidgetProps.TimestampFontSize = 10;
                            Signature.WidgetProps.SectionTextFontSize = 7;
                            Signature.WidgetProps.SectionTitleFontSize = 10;
                            Signature.WidgetProps.TitleFontSize = 10;

                            Signature.WidgetProps.SignerCaption = "";

                            // SignerInfo is built in three steps (country, organization,
                            // organizational unit), each on its own line; each step has its own
                            // catch, so a missing part does not stop the parts after it.
                            try
                            {                                    
                                    Signature.WidgetProps.SignerInfo = Cert.SubjectName.Country;
                            }
                            catch (Exception ex)
                            {
                                Signature.WidgetProps.SignerInfo = "";
                                log.Error("", ex);

                            }
                            finally
                            { 
                           
                                try
                                {
                               
                                        Signature.WidgetProps.SignerInfo += Environment.NewLine +
                                                                        Encoding.ASCII.GetString(Cert.SubjectRDN.Values[Cert.SubjectRDN.IndexOf(SBStrUtils.__Global.StrToOID("2.5.4.10"))]);
                                }
                                catch (Exception ex)
                                {
                                    // The null-coalescing assignment keeps SignerInfo a string, so
                                    // the next step's += still has text to append to.
                                    Signature.WidgetProps.SignerInfo = Signature.WidgetProps.SignerInfo ?? "";
                                    log.Info("User cert does not contain Organization:" + ex.Message);
                                }
                                finally
                                {
                                    try
                                    {
                                        Signature.WidgetProps.SignerInfo += Environment.NewLine +
                                                                            Cert.SubjectName.OrganizationUnit;
                                    }
                                    catch (Exception ex)
                                    {
                                        Signature.WidgetProps.SignerInfo = Signature.WidgetProps.SignerInfo ?? "";
                                        log.Info("User cert does not contain OrganizationUnit:" + ex.Message);
                                    }
                                }
                            }

                            // The header shows the subject common name, or stays empty if reading
                            // it throws.
                            try
                            { 
                                Signature.WidgetProps.Header = Cert.SubjectName.CommonName;
                            }
                            catch (Exception ex)
                            {
                                Signature.WidgetProps.Header = "";
                                log.Error("", ex);
                            }

                            //Precizez dimensiunile de afisare
                            Signature.WidgetProps.AutoSize = false;

                            //Retin pozitia inferior stanga (cea implicita)
                            Signature.WidgetProps.AutoPos = false;
                            // Offsets are in PDF page units measured from the bottom-left corner,
                            // so Y = 0 is the bottom of the page.
                            int Current_X = 0;
                            int Current_Y = 0;
                            // The widget is always placed at the configured size, since AutoSize
                            // is off.
                            Signature.WidgetProps.Height = Widget_Height;
                            Signature.WidgetProps.Width = Widget_Width;
                            TElPDFPageInfo NewPageInfo = null;

                             //Retin coordonatele X si Y ale widget-ului
                            if (Position_First_Page)
                            {
                                // First-page placement leaves Signature.Page at its default. For
                                // example, with a 595 by 842 page and a 200 by 80 widget, top
                                // right gives X = 395 and Y = 762.
                                NewPageInfo = Document.PageInfos[0];
                                if (Position_Up)
                                    Current_Y = NewPageInfo.Height - Widget_Height;
                                else
                                    Current_Y = 0;

                                if (Position_Left)
                                    Current_X = 0;
                                else
                                    Current_X = NewPageInfo.Width - Widget_Width;
                            }
                            else
                            {
                                // Every case other than first-page placement goes to the last
                                // page, whatever Position_Last_Page says.
                                Signature.Page = Document.PageInfoCount - 1;
                                NewPageInfo = Document.PageInfos[Document.PageInfoCount - 1];

                                if (Position_Up)
                                    Current_Y = NewPageInfo.Height - Widget_Height;
                                else
                                    Current_Y = 0;

                                if (Position_Left)
                                    Current_X = 0;
                                else
                                    Current_X = NewPageInfo.Width - Widget_Width;
                            }


                                
                            // Moves the new widget so it does not sit exactly on an earlier widget
                            // on the same page. Each pass checks every earlier signature. The new
                            // one is last, hence SignatureCount - 1. On the first clash the widget
                            // shifts and the scan starts over. The loop ends when a pass finds no
                            // clash, or when a clash can be moved neither right nor down a second
                            // time on the bottom row.
                            bool Wrapped = false;
                            while (true)
                                {
                                    bool Succes = true;
                                    for (int i = 0; i < Document.SignatureCount - 1; i++)
                                    {
                                        TElPDFSignature PreviousSignature = Document.Signatures[i];
                                        // Earlier signatures on other pages cannot collide, so
                                        // they are skipped; the page filter follows the same flags
                                        // that chose the target page.
                                        if (Position_First_Page && PreviousSignature.Page != 0)
                                            continue;
                                        if ((Position_Last_Page && PreviousSignature.Page != Document.PageInfoCount - 1))
                                            continue;

                                        // Only an exact match of both offsets counts as a clash;
                                        // widgets that overlap partly, or that used automatic
                                        // placement, are ignored.
                                        if (!PreviousSignature.WidgetProps.AutoPos &&
                                            PreviousSignature.WidgetProps.OffsetX == Current_X &&
                                            PreviousSignature.WidgetProps.OffsetY == Current_Y)
                                        {
                                            // Moves right by one widget width while two widths
                                            // still fit. With width 200 on a 595-wide page: X = 0
                                            // goes to 200, because 0 + 400 < 595; a clash at 200
                                            // then wraps, because 600 is not less than 595.
                                            if (Current_X + Widget_Width * 2 < NewPageInfo.Width)
                                            {
                                                Current_X += Widget_Width;
                                                Succes = false;
                                                break;
                                            }
                                            else
                                            {
                                                Current_X = 0;
                                                // After wrapping to X = 0, the widget drops one row
                                                // only if two heights still fit above zero. If not,
                                                // no move is recorded and the pass continues with X =
                                                // 0; a second such wrap ends the search, and the
                                                // widget keeps that spot.
                                                if (Current_Y - Widget_Height * 2 >= 0)
                                                {
                                                    Current_Y -= Widget_Height;
                                                    Succes = false;
                                                    break;
                                                }
                                                if (Wrapped)
                                                    break;
                                                Wrapped = true;
                                            }
                                        }
                                    }
                                    if (Succes)
                                        break;
                                }
                              

                            // These are the last coordinates reached by the loop above.
                            Signature.WidgetProps.OffsetX = Current_X;
                            Signature.WidgetProps.OffsetY = Current_Y;

                            // With the logo setting off there is no background; with it on, every
                            // failure below also falls back to no background.
                            if (!Settings.Default.PDFSig_Logo_Is_Used)
                                Signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                            else
                            {
                                try
                                {
                                    // Null here means the logo setting is on but the file is
                                    // missing.
                                    if(Imagine_Semnatura == null)
                                        Signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                                    else
                                    {
                                        // The whole file is read into memory and tagged as JPEG,
                                        // whatever its extension.
                                        FileStream fileStream = new FileStream(Imagine_Semnatura, FileMode.Open);
                                        byte[] value = new byte[fileStream.Length];
                                        fileStream.Read(value, 0, (int)fileStream.Length);
                                        fileStream.Close();
                                        fileStream.Dispose();
                                        fileStream = null;

                                        Signature.WidgetProps.BackgroundStyle =
                                            TSBPDFWidgetBackgroundStyle.pbsCustom;
                                        // The raw bytes go in first, then the helper's output from
                                        // the decoded image replaces them below.
                                        Signature.WidgetProps.Background.ImageType = TSBPDFImageType.itJPEG;
                                        Signature.WidgetProps.Background.Data = value;

                                        // Default pixel size, used only when the image cannot be
                                        // decoded; in that case the background is switched off
                                        // anyway.
                                        int ImageHeight = 450;
                                        int ImageWidth = 900;

                                        try
                                        {
                                            using (Image imgPhoto = Image.FromStream(new MemoryStream(value)))
                                            {
                                                ImageHeight = imgPhoto.Height;
                                                ImageWidth = imgPhoto.Width;
                                                // The MemoryStream and Image exist only for this
                                                // block; the using statement disposes the image.
                                                Signature.WidgetProps.Background.Data = PKCS7.PKCS7_Helper.LogoJpegData(imgPhoto, value);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Signature.WidgetProps.BackgroundStyle =
                                                TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                                            log.Error("", e);
                                        }
                                        // The pixel size is recorded on the background, and
                                        // AutoStretchBackground fits the image to the fixed widget
                                        // box.
                                        Signature.WidgetProps.Background.Height = ImageHeight;
                                        Signature.WidgetProps.Background.Width = ImageWidth;
                                        Signature.WidgetProps.AutoStretchBackground = true;
                                    }
                                }
                                catch (Exception E1)
                                {
                                    Signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                                    log.Error("", E1);
                                }
                            }

                            // All timestamp setup happens before Close, so the request to the
                            // server is made when the document is saved, not here.
                            if (chkTimestamp.Checked)
                            {
                                //Activez afisarea marcii temporale
                                Signature.WidgetProps.ShowTimestamp = true;

                                //Initializez obioectul ce se va ocupa cu adunarea informatiilor necesare marcii temporale
                                HTTPClient.OnCertificateValidate += HTTPClient_OnCertificateValidate;
                                HTTPClient.Versions = 6;

                                // The timestamp client sends its request through this HTTP client,
                                // so the certificate check and the proxy settings set on it apply
                                // to the timestamp request.
                                TSPClient.HTTPClient = HTTPClient;
                                // The timestamp request uses SHA-256, set on its own and separate
                                // from the signature hash taken from the settings.
                                TSPClient.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
                                TSPClient.URL = TSSURL;
                                TSPClient.IncludeCertificates = true;

                                //Activez folosirea proxy serverului
                              

                                if (Proxy_IP != null && !Proxy_IP.Equals(""))
                                {
                                    // Plain HTTP servers go through an HTTP proxy, while HTTPS
                                    // servers use web tunneling through the same host and port.
                                    if (!TSPClient.URL.StartsWith("https://"))
                                    {
                                        TSPClient.HTTPClient.UseHTTPProxy = true;
                                        TSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                                        // A port that is not a number throws here; the outer catch
                                        // then marks the signing as failed.
                                        TSPClient.HTTPClient.HTTPProxyPort = int.Parse(Proxy_Port);
                                        TSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                                        TSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;
                                    }
                                    else
                                    {
                                        TSPClient.HTTPClient.UseWebTunneling = true;
                                        TSPClient.HTTPClient.WebTunnelAddress = Proxy_IP;
                                        TSPClient.HTTPClient.WebTunnelPort = int.Parse(Proxy_Port);
                                        TSPClient.HTTPClient.WebTunnelUserId = Proxy_Username;
                                        TSPClient.HTTPClient.WebTunnelPassword = Proxy_Password;
                                    }
                                }
                                PublicKeyHandler.TSPClient = TSPClient;
                                // A failed timestamp does not fail the signature, so the document
                                // can be saved with no timestamp.
                                PublicKeyHandler.IgnoreTimestampFailure = true;
                                
                            }

                            // Reached only when every step above completed; an exception leaves it
                            // false, so Close discards the changes.
                            Success = true;
                        }
                        finally
                        {
                            // Close(Success) saves the signed document into the temporary stream
                            // only on success; the finally makes sure the document is closed on
                            // every path.
                            Document.Close(Success);
                        }
                    }
                    finally
                    {
                        // The stream is closed after the document, so the temporary file is
                        // complete before it is copied.
                        stream.Close();
                    }
                }
                catch (Exception E1)
                {
                    // Every open, setup or save error ends here and is reported to the user as
                    // Sign_Error.
                    Success = false;
                    log.Error("", E1);
                }

                // Copying is the last step; the temporary file is deleted afterwards whether or
                // not the copy worked.
                if (Success)
                {
                    try
                    {
                        // An existing output is overwritten only after a yes answer; a no answer
                        // asks for another path through sfdSave.
                        if (File.Exists(_ApplicationData.OutputFilePath))
                        {
                            FMessage FM =
                                new FMessage(
                                    rm.GetString("Document_Already_Exist_I") + _ApplicationData.OutputFilePath +
                                    rm.GetString("Document_Already_Exist_II"), "Da/Nu");
                            FM.ShowDialog();
                            Refresh();
                            Cursor = Cursors.WaitCursor;
                            // The dialog can reset the cursor, so after it closes the window is
                            // repainted and the wait cursor set again.
                            if (FM.Result)
                                File.Copy(path, _ApplicationData.OutputFilePath, true);
                            else
                            {
                                sfdSave.ShowDialog();
                                Refresh();
                                Cursor = Cursors.WaitCursor;
                                // Cancelling the save dialog throws, which is caught below and
                                // reported as signed but not saved.
                                if (sfdSave.FileName != "")
                                    File.Copy(path, sfdSave.FileName, true);
                                else
                                    throw new Exception("Nu s-a ales nici un fisier de iesire!");
                            }
                        }
                        else
                            File.Copy(path, _ApplicationData.OutputFilePath, true);

                        FMessage FM1 = new FMessage(rm.GetString("Sign_Signed"), "Accepta");
                        FM1.ShowDialog();
                        // A successful save ends the whole application, not only this form.
                        Application.Exit();
                    }
                    catch (Exception E1)
                    {
                        // The file was signed but the copy to the output failed; the temporary
                        // file is still deleted below, so the signed copy is lost.
                        FMessage FM1 = new FMessage(rm.GetString("Sign_Signed_CouldNotSave"), "Accepta");
                        FM1.ShowDialog();
                        log.Error("Documentul a fost semnat dar nu a putut fi salvat!", E1);
                    }
                }
                else
                {
                    // Also reached when the timestamp or logo steps throw before Success is set.
                    FMessage FM1 = new FMessage(rm.GetString("Sign_Error"), "Accepta");
                    FM1.ShowDialog();
                }
                // Not reached on the application-exit path if Application.Exit stops the program
                // before this line.
                File.Delete(path);
                return;
            }
            catch (Exception E1)
            {
                // Catches failures outside the inner signing block, such as a failed
                // temporary-file creation or a bad combo value.
                FMessage FM = new FMessage(rm.GetString("Sign_Error"), "Accepta");
                FM.ShowDialog();
                log.Error("Documentul nu a fost semnat! Operatia a generat o eroare!", E1);
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns for missing input, output,
                // certificate or timestamp URL.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        ///     Metoda apelata la validarea certificatului serverului de marca temporala
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Certificate"></param>
        /// <param name="Validity"></param>
        /// <param name="Reason"></param>
        private void HTTPClient_OnCertificateValidate(object Sender, TElX509Certificate Certificate,
            ref TSBCertificateValidity Validity, ref int Reason)
        {
            try
            {
                // Whether to trust the server certificate is decided entirely by the helper, given
                // the raw certificate and the configured timestamp URL; cvOk accepts it and
                // cvInvalid rejects it.
                if (PKCS7.PKCS7_Helper.IsTimestampServerCertificateTrusted(Certificate.CertificateBinary, TSSURL))
                    Validity = TSBCertificateValidity.cvOk;
                else
                    Validity = TSBCertificateValidity.cvInvalid;
            }
            catch (Exception)
            {
                // Any exception while checking makes the certificate invalid.
                Validity = TSBCertificateValidity.cvInvalid;
            }
        }

        /// <summary>
        ///     Metoda apelata la primirea unui raspuns la cererea catre TSP
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Buffer"></param>
        private void HTTPClient_OnData(object Sender, byte[] Buffer)
        {
            int BufferLen = Buffer.Length;
        }

        #endregion

        #region Button-ul "Mergi la locatia unde e stocat certificatul selectat"

        /// <summary>
        ///     Metoda apelata la click pe butonul btnVCertificat
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void btnVCertificat_Click(object Sender, EventArgs E)
        {
            // The same blank-row test as in the sign handler: index 0 means no certificate chosen.
            if (cmbCertificate.SelectedIndex - 1 != -1)
            {
                // SelectedValue holds the store index saved in the Value column.
                TElX509Certificate Cert = SystemStore.Certificates[Convert.ToInt32(cmbCertificate.SelectedValue.ToString())];
                // A null certificate shows Missing_Certificate in place of the details window.
                if (Cert != null)
                {
                    //Construiesc um obiect de tip FCertificate, obiect ce poate vedea informatii relevante despre un certificat
                    FCertificate FC = new FCertificate(_ApplicationData, Cert, this);
                    FC.ShowDialog();
                }
                else
                {
                    FMessage FM = new FMessage(rm.GetString("Missing_Certificate"), "Accepta");
                    FM.ShowDialog();
                }
            }
            else
            {
                FMessage FM1 = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
                FM1.ShowDialog();
            }
        }

        #endregion

        #region TextBoxurile cu Locatii

        /// <summary>
        ///     Metoda apelata la intrarea unui mouse peste objectul txtImputFile
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void txtImputFile_Enter(object Sender, EventArgs E)
        {
            // On focus, the full path is shown without shortening, lowercased; silent mode keeps
            // it hidden.
            if (_ApplicationData.SilentMode)
                txtInputFile.Text = "...";
            else
                txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
        }

        /// <summary>
        ///     Metoda apelata la iesirea mouse-ului peste objectul txtImputFile
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void txtImputFile_Leave(object Sender, EventArgs E)
        {
            // On leaving, the path goes back to the 50-character shortened form used by Load.
            if (_ApplicationData.SilentMode)
                txtInputFile.Text = "...";
            else
            {
                if (_ApplicationData.ImputFilePath.Length > 50)
                {
                    txtInputFile.Text = _ApplicationData.ImputFilePath.Substring(0, 20).ToLower() + " ... " +
                                        _ApplicationData.ImputFilePath.Substring(_ApplicationData.ImputFilePath.Length - 25).ToLower();
                }
                else txtInputFile.Text = _ApplicationData.ImputFilePath.ToLower();
            }
        }

        /// <summary>
        ///     Metoda apelata la intrarea unui mouse peste objectul txtOutputFile
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void txtOutputFile_Enter(object Sender, EventArgs E)
        {
            // Same full-path display as for the input box, applied to the output path.
            if (_ApplicationData.SilentMode)
                txtOutputFile.Text = "...";
            else
                txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
        }

        /// <summary>
        ///     Metoda apelata la iesirea mouse-ului peste objectul txtOutputFile
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void txtOutputFile_Leave(object Sender, EventArgs E)
        {
            // Restores the shortened output path, or "..." in silent mode.
            if (_ApplicationData.SilentMode)
                txtOutputFile.Text = "...";
            else
            {
                if (_ApplicationData.OutputFilePath.Length > 50)
                {
                    txtOutputFile.Text = _ApplicationData.OutputFilePath.Substring(0, 20).ToLower() + " ... " +
                                         _ApplicationData.OutputFilePath.Substring(_ApplicationData.OutputFilePath.Length - 25).ToLower();
                }
                else txtOutputFile.Text = _ApplicationData.OutputFilePath.ToLower();
            }
        }

        #endregion

        #region KeyUp & KeyDown

        /// <summary>
        ///     Metoda apelata la eliberarea tastei KeyUp
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void FSign_PDF_KeyUp(object Sender, KeyEventArgs E)
        {
            // Keys.Menu is the Alt key; KeyPreview on the form routes these keys here before the
            // focused control.
            if (E.KeyCode.ToString() == "Menu") MenuKey = false;
        }

        /// <summary>
        ///     Metoda apelata la apasarea tastei KeyDown
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void FSign_PDF_KeyDown(object Sender, KeyEventArgs E)
        {
            // Pairs with KeyUp to keep MenuKey true only while Alt is held.
            if (E.KeyCode.ToString() == "Menu") MenuKey = true;
        }

        #endregion

        #region Actiunile FSign_PDF_Closed

        /// <summary>
        ///     Metoda apelata la inchiderea ferestei FSign de catre WindowsForms.
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void FSign_PDF_Closed(object Sender, EventArgs E)
        {
            // Closing this window by any means ends the whole application.
            Application.Exit();
        }

        #endregion

        #endregion

        #region Actiuni referitoare la elemente specifice

        #region GroupBox-ul "Optiuni"

        /// <summary>
        ///     Metoda apelata la click pe butonul pcbBanner
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void pcbBanner_Click(object Sender, EventArgs E)
        {
        }

        #endregion

        #endregion

        private void InitializeLanguageManager()
        {
            // The resource set is chosen from the language setting; every later rm.GetString call
            // in this form depends on this assignment.
            rm = CApplication.InitializaLanguageManager(Settings.Default.Language, Assembly.GetExecutingAssembly());

            // Replaces the designer title and texts with localized ones; the constructors call
            // this after InitializeComponent so the controls exist.
            Text = "EasySign ( " + rm.GetString("SignPDFTitle") + " )";

            // The banner image is also localized, replacing the one loaded by the designer.
            pcbBanner.Image = (Image) rm.GetObject("pcbBanner");


            lblInputFile.Text = rm.GetString("lblDocument");
            Main_Tool_Tip.SetToolTip(lblInputFile, rm.GetString("ttlblDocument"));


            Main_Tool_Tip.SetToolTip(txtInputFile, rm.GetString("tttxtDocument"));


            Main_Tool_Tip.SetToolTip(btnInputFile, rm.GetString("ttbtnChoseDocument"));


            lblOutputFile.Text = rm.GetString("lblSignedDoc");
            Main_Tool_Tip.SetToolTip(lblOutputFile, rm.GetString("ttlblSignedDoc"));


            Main_Tool_Tip.SetToolTip(txtOutputFile, rm.GetString("tttxtSignedDocument"));


            Main_Tool_Tip.SetToolTip(btnOutputFile, rm.GetString("ttbtnSignedDoc"));


            lblCertificat.Text = rm.GetString("lblSigner");
            Main_Tool_Tip.SetToolTip(lblCertificat, rm.GetString("ttlblCertificateSign"));


            Main_Tool_Tip.SetToolTip(cmbCertificate, rm.GetString("ttcmbSelectSignerCertificate"));


            Main_Tool_Tip.SetToolTip(btnVCertificat, rm.GetString("ttbtnCetificate"));


            lblOptiuni.Text = rm.GetString("lblOptions");


            chkTimestamp.Text = rm.GetString("lblTimestamp");


            btnSemneaza.Text = rm.GetString("btnSign");
            Main_Tool_Tip.SetToolTip(btnSemneaza, rm.GetString("ttbtnSign"));


            btnInchide.Text = rm.GetString("btnClose");
            Main_Tool_Tip.SetToolTip(btnInchide, rm.GetString("ttbtnClose"));
        }
    }
}
