/*
 * Signs every PDF found under an input folder, and in its subfolders, with a cloud signing
 * credential picked by phone number and card alias, and writes the signed copies into a mirrored
 * tree under an output folder. The form lists credentials through CSC_API_Client, checks the
 * inputs, collects and sorts the files, and then hands the work to a BackgroundWorker. The worker
 * signs in two passes. First it pre-signs temporary copies and collects one hash per file. Then,
 * after a single OTP and PIN authorization that covers all the hashes, it gets each remote
 * signature and writes it into the final file. Shared fields link the two passes: the file lists,
 * the gathered hashes and the authorization token. CleanAllSigninigData clears them when the run
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Text;
using System.Drawing;
using SBPDF;
using SBPAdES;
using SBSimpleSSL;
using SBHTTPSClient;
using SBSocketClient;
using SBX509;
using SBUtils;
using SBRDN;
using SBDCServer;
using SBDC;
using SBCustomCertStorage;
using System.ComponentModel;
using SBASN1Tree;
using SBCMSStructure;
using SBTSPCommon;
using SBTSPClient;
using SBHTTPTSPClient;
using SBDCCMS;
using SBCertValidator;
using SBWinCertStorage;
using SBCRLStorage;
using log4net;
using SBTSPParams;
using System.Net;
using System.Reflection;
using System.Resources;
using SBStrUtils;
using EasySign.Properties;
using SBPDFSecurity;
using SBCMSSM;
using SBBaseClasses;
using System.Net.Http;
using System.Runtime.Serialization.Json;

namespace EasySign
{
    public class FBulkSign : Form
    {
        /// <summary>
        /// Created anew by each click on the sign button; StopWorkerThread and the progress reports
        /// of the worker methods reach the current run through this field.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Base64 hashes gathered in the first signing pass, in the order the gathering server
        /// handled the states; AuthorizeAllSignatures sends them all in one request.
        /// </summary>
        private List<string> Hashes = new List<string>();

        /// <summary>
        /// Count of files completed in the current run; DoWork resets it and the completion handler
        /// shows it against the total.
        /// </summary>
        private int SuccessfulySigned;

        /// <summary>
        /// Cloud certificate used for the widget text and the storages; SetSigningCertificate
        /// replaces it at the start of each run and CleanAllSigninigData disposes it.
        /// </summary>
        private TElX509Certificate SigningCertificate;

        /// <summary>
        /// Proxy host used by the timestamp client; an empty value means a direct connection.
        /// </summary>
        private string Proxy_IP = "";

        /// <summary>
        /// Port text for the proxy; GetTimestampClient parses it with Int32.Parse whenever Proxy_IP
        /// is not empty.
        /// </summary>
        private string Proxy_Port = "";

        private string Proxy_Username = "";

        private string Proxy_Password = "";

        /// <summary>
        /// Timestamp server address loaded from settings when the form loads.
        /// </summary>
        private String TSSURL = "";

        private ApplicationData _ApplicationData = new ApplicationData(true);

        /// <summary>
        /// Full input folder path; the text box may show only a shortened form of it.
        /// </summary>
        private string Imput_Directory = "";

        /// <summary>
        /// Full output folder path; signed files, temporary files and Errors.txt all go under it.
        /// </summary>
        private string Output_Directory = "";

        /// <summary>
        /// PDF paths found under the input folder and sorted by last access time; the temporary and
        /// signed lists share its indices.
        /// </summary>
        private List<string> ListaFisiere = new List<string>();

        /// <summary>
        /// Widget size read once from settings at construction.
        /// </summary>
        private readonly int Widget_Width = EasySign.Properties.Settings.Default.PDFSig_Widget_Width;

        private readonly int Widget_Height = EasySign.Properties.Settings.Default.PDFSig_Widget_Height;

        /// <summary>
        /// Credential of the cloud certificate listed last in the combo; every CSC call during
        /// signing uses it.
        /// </summary>
        private string CredentialId;

        /// <summary>
        /// Temporary .tmp copies, index-aligned with ListaFisiere; pre-signing changes them in
        /// place.
        /// </summary>
        private List<string> ListaFisiereTemporare;

        /// <summary>
        /// Final output paths, index-aligned with ListaFisiere; a name that already exists gets a
        /// date-time suffix.
        /// </summary>
        private List<string> ListaFisiereSemnate;

        /// <summary>
        /// Mirrors the timestamp checkbox and is passed to InsertSignatureWidget when pre-signing.
        /// </summary>
        private bool Optiune_Timestamp_PDF;

        /// <summary>
        /// True from StartGUIBulkSignature until StopGUIBulkSignature; the close and stop handlers
        /// ask for confirmation while it is set.
        /// </summary>
        private bool Bulk_Sign_Started;

        private TElWinCertStorage SystemStore;

        /// <summary>
        /// Info of the last credential whose description matched the alias, with its position in
        /// the credential list; the view button loads the certificate from it.
        /// </summary>
        private Tuple<Credentials_Info_Response, Int32> Cloud_Certificates;

        private string[] Cloud_Certificates_IDs;

        /// <summary>
        /// Signature activation data returned by the authorization call; Handler_OnRemoteSign
        /// replaces it after each extension call and cleanup nulls it.
        /// </summary>
        private string SAD = null;

        private TElMemoryCRLStorage KnownCRLs;

        /// <summary>
        /// Memory storage that holds only the signing certificate; both DC operation handlers and
        /// the signing PDF handler read it.
        /// </summary>
        private TElMemoryCertStorage CertStorage;        

        /// <summary>
        /// Localized strings for every message box and label; set in each constructor before any
        /// handler can run.
        /// </summary>
        private ResourceManager rm;

        protected ILog log;

        public FBulkSign()
        {
            InitializeComponent();
            InitializeLanguageManager();
            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
        }

        public FBulkSign(ApplicationData ApplicationData)
        {
            InitializeComponent();
            InitializeLanguageManager();
            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
            _ApplicationData = ApplicationData;
        }

        /// <summary>
        /// Used when the caller fixes both folders: the picker buttons are disabled, and the load
        /// handler keeps these paths instead of the saved ones.
        /// </summary>
        public FBulkSign(ApplicationData ApplicationData, string Input_Directory, string Output_Directory)
        {
            InitializeComponent();
            InitializeLanguageManager();
            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
            _ApplicationData = ApplicationData;
            txtImputFile.Text = this.Imput_Directory = Input_Directory;
            txtOutputFile.Text = this.Output_Directory = Output_Directory;
            btnInputFile.Enabled = false;
            btnOutputFile.Enabled = false;
        }
        
        #region Codul hibrid designer

        /// <summary>
        /// Frees the designer's component container, which owns the tooltip, and then the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(Disposing);
        }
        
        private StatusBar stbMain;

        private StatusBarPanel stpMain;

        private GroupBox grpMain;

        private PictureBox pcbBanner;

        private Panel pnlMain;

        private TextBox txtImputFile;

        private TextBox txtOutputFile;

        private Button btnInputFile;

        private Button btnOutputFile;

        private Label lblInputFile;

        private Label lblOutputFile;

        private IContainer components;

        private ToolTip Main_Tool_Tip;

        private FolderBrowserDialog Imput_Folder;

        private FolderBrowserDialog Output_Folder;

        private Button btnInchide;

        private Label lblOptions;

        private CheckBox chkTimestamp;

        private Label label2;

        private Button btnReincarcaCertificateCloud;

        private Label lblCertificat;

        private ComboBox cmbCertificate;

        private Button btnVCertificat;

        private TextBox txtAlias;

        private TextBox txtPhoneNumber;

        private Label lblAlias;

        private Label lblPhoneNumber;

        private Button btnSemneaza;

        private ProgressBar progBar;

        private Button btnStop;

        private Container Components;

        /// <summary>
        /// Builds the layout of the form. btnStop and btnInchide share one spot, and only one of
        /// them is visible at a time. The form's CancelButton is btnInchide, so Escape routes to
        /// its handler even while signing. The path text boxes are read-only and filled by the
        /// folder pickers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FBulkSign));
            this.stbMain = new StatusBar();
            this.stpMain = new StatusBarPanel();
            this.grpMain = new GroupBox();
            this.btnStop = new Button();
            this.btnSemneaza = new Button();
            this.btnInchide = new Button();
            this.pnlMain = new Panel();
            this.progBar = new ProgressBar();
            this.btnReincarcaCertificateCloud = new Button();
            this.lblCertificat = new Label();
            this.cmbCertificate = new ComboBox();
            this.btnVCertificat = new Button();
            this.txtAlias = new TextBox();
            this.txtPhoneNumber = new TextBox();
            this.lblAlias = new Label();
            this.lblPhoneNumber = new Label();
            this.lblOptions = new Label();
            this.chkTimestamp = new CheckBox();
            this.label2 = new Label();
            this.pcbBanner = new PictureBox();
            this.lblInputFile = new Label();
            this.txtImputFile = new TextBox();
            this.btnInputFile = new Button();
            this.txtOutputFile = new TextBox();
            this.btnOutputFile = new Button();
            this.lblOutputFile = new Label();
            this.Main_Tool_Tip = new ToolTip(this.components);
            this.Imput_Folder = new FolderBrowserDialog();
            this.Output_Folder = new FolderBrowserDialog();
            ((ISupportInitialize)this.stpMain).BeginInit();
            this.grpMain.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((ISupportInitialize)this.pcbBanner).BeginInit();
            this.SuspendLayout();
            // 
            // stbMain
            // 
            this.stbMain.Location = new Point(0, 384);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new StatusBarPanel[] { this.stpMain });
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new Size(582, 31);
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
            this.grpMain.Controls.Add(this.btnStop);
            this.grpMain.Controls.Add(this.btnSemneaza);
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Dock = DockStyle.Fill;
            this.grpMain.Location = new Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new Size(582, 384);
            this.grpMain.TabIndex = 1;
            this.grpMain.TabStop = false;
            // 
            // btnStop
            // 
            this.btnStop.AllowDrop = true;
            this.btnStop.Anchor = AnchorStyles.None;
            this.btnStop.Cursor = Cursors.Hand;
            this.btnStop.DialogResult = DialogResult.Cancel;
            this.btnStop.Font = new Font("Microsoft Sans Serif", 10F);
            this.btnStop.Image = (Image)resources.GetObject("btnStop.Image");
            this.btnStop.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnStop.Location = new Point(422, 347);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(144, 35);
            this.btnStop.TabIndex = 13;
            this.btnStop.Text = "Stop";
            this.btnStop.TextAlign = ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnStop, "Apasa pentru a opri semnarea");
            this.btnStop.Visible = false;
            this.btnStop.Click += new EventHandler(this.buttonStop_Click);
            // 
            // btnSemneaza
            // 
            this.btnSemneaza.Anchor = AnchorStyles.Right;
            this.btnSemneaza.Cursor = Cursors.Hand;
            this.btnSemneaza.Font = new Font("Microsoft Sans Serif", 10F);
            this.btnSemneaza.Image = (Image)resources.GetObject("btnSemneaza.Image");
            this.btnSemneaza.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnSemneaza.Location = new Point(262, 347);
            this.btnSemneaza.Name = "btnSemneaza";
            this.btnSemneaza.Size = new Size(144, 35);
            this.btnSemneaza.TabIndex = 12;
            this.btnSemneaza.Text = "Semneaza";
            this.btnSemneaza.TextAlign = ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, "Apasa pentru a semna documentul");
            this.btnSemneaza.Click += new EventHandler(this.btnSemneaza_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = AnchorStyles.None;
            this.btnInchide.Cursor = Cursors.Hand;
            this.btnInchide.DialogResult = DialogResult.Cancel;
            this.btnInchide.Font = new Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = (Image)resources.GetObject("btnInchide.Image");
            this.btnInchide.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new Point(422, 347);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new Size(144, 35);
            this.btnInchide.TabIndex = 11;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide aplicatia");
            this.btnInchide.Click += new EventHandler(this.btnInchide_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlMain.Controls.Add(this.progBar);
            this.pnlMain.Controls.Add(this.btnReincarcaCertificateCloud);
            this.pnlMain.Controls.Add(this.lblCertificat);
            this.pnlMain.Controls.Add(this.cmbCertificate);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.txtAlias);
            this.pnlMain.Controls.Add(this.txtPhoneNumber);
            this.pnlMain.Controls.Add(this.lblAlias);
            this.pnlMain.Controls.Add(this.lblPhoneNumber);
            this.pnlMain.Controls.Add(this.lblOptions);
            this.pnlMain.Controls.Add(this.chkTimestamp);
            this.pnlMain.Controls.Add(this.label2);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.lblInputFile);
            this.pnlMain.Controls.Add(this.txtImputFile);
            this.pnlMain.Controls.Add(this.btnInputFile);
            this.pnlMain.Controls.Add(this.txtOutputFile);
            this.pnlMain.Controls.Add(this.btnOutputFile);
            this.pnlMain.Controls.Add(this.lblOutputFile);
            this.pnlMain.Location = new Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(554, 318);
            this.pnlMain.TabIndex = 0;
            // 
            // progBar
            // 
            this.progBar.Anchor = AnchorStyles.None;
            this.progBar.BackColor = SystemColors.Control;
            this.progBar.ForeColor = Color.Green;
            this.progBar.Location = new Point(0, 287);
            this.progBar.Name = "progBar";
            this.progBar.Size = new Size(523, 31);
            this.progBar.Style = ProgressBarStyle.Continuous;
            this.progBar.TabIndex = 37;
            this.progBar.Visible = false;
            // 
            // btnReincarcaCertificateCloud
            // 
            this.btnReincarcaCertificateCloud.Anchor = AnchorStyles.None;
            this.btnReincarcaCertificateCloud.Cursor = Cursors.Hand;
            this.btnReincarcaCertificateCloud.Image = (Image)resources.GetObject("btnReincarcaCertificateCloud.Image");
            this.btnReincarcaCertificateCloud.Location = new Point(523, 217);
            this.btnReincarcaCertificateCloud.Name = "btnReincarcaCertificateCloud";
            this.btnReincarcaCertificateCloud.Size = new Size(30, 24);
            this.btnReincarcaCertificateCloud.TabIndex = 36;
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, "Apasa pentru a incarca lista de certificate cloud asociate numarului de telefon mobil introdus");
            this.btnReincarcaCertificateCloud.Click += new EventHandler(this.btnReincarcaCertificateCloud_Click);
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = AnchorStyles.None;
            this.lblCertificat.BorderStyle = BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = Color.DarkRed;
            this.lblCertificat.Location = new Point(2, 217);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new Size(105, 25);
            this.lblCertificat.TabIndex = 35;
            this.lblCertificat.Text = "Certificat";
            this.lblCertificat.TextAlign = ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul cloud care va fi importat");
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = AnchorStyles.None;
            this.cmbCertificate.Cursor = Cursors.Hand;
            this.cmbCertificate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new Point(112, 217);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new Size(382, 25);
            this.cmbCertificate.TabIndex = 33;
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, "Apasa pentru a selecta certificatul cloud pe care doresti sa il importi");
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = AnchorStyles.None;
            this.btnVCertificat.Cursor = Cursors.Hand;
            this.btnVCertificat.Image = (Image)resources.GetObject("btnVCertificat.Image");
            this.btnVCertificat.Location = new Point(494, 217);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new Size(30, 24);
            this.btnVCertificat.TabIndex = 34;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new EventHandler(this.btnVCertificat_Click_1);
            // 
            // txtAlias
            // 
            this.txtAlias.Anchor = AnchorStyles.None;
            this.txtAlias.Font = new Font("Courier New", 8.5F);
            this.txtAlias.Location = new Point(112, 177);
            this.txtAlias.Name = "txtAlias";
            this.txtAlias.Size = new Size(411, 24);
            this.txtAlias.TabIndex = 31;
            // 
            // txtPhoneNumber
            // 
            this.txtPhoneNumber.Anchor = AnchorStyles.None;
            this.txtPhoneNumber.Font = new Font("Courier New", 8.5F);
            this.txtPhoneNumber.Location = new Point(112, 142);
            this.txtPhoneNumber.Name = "txtPhoneNumber";
            this.txtPhoneNumber.Size = new Size(412, 24);
            this.txtPhoneNumber.TabIndex = 29;
            // 
            // lblAlias
            // 
            this.lblAlias.Anchor = AnchorStyles.None;
            this.lblAlias.BorderStyle = BorderStyle.Fixed3D;
            this.lblAlias.ForeColor = Color.DarkRed;
            this.lblAlias.Location = new Point(2, 177);
            this.lblAlias.Name = "lblAlias";
            this.lblAlias.Size = new Size(105, 25);
            this.lblAlias.TabIndex = 32;
            this.lblAlias.Text = "Alias";
            this.lblAlias.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblPhoneNumber
            // 
            this.lblPhoneNumber.Anchor = AnchorStyles.None;
            this.lblPhoneNumber.BorderStyle = BorderStyle.Fixed3D;
            this.lblPhoneNumber.ForeColor = Color.DarkRed;
            this.lblPhoneNumber.Location = new Point(2, 142);
            this.lblPhoneNumber.Name = "lblPhoneNumber";
            this.lblPhoneNumber.Size = new Size(105, 26);
            this.lblPhoneNumber.TabIndex = 30;
            this.lblPhoneNumber.Text = "Phone number";
            this.lblPhoneNumber.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblOptions
            // 
            this.lblOptions.Anchor = AnchorStyles.None;
            this.lblOptions.BorderStyle = BorderStyle.Fixed3D;
            this.lblOptions.ForeColor = Color.DarkRed;
            this.lblOptions.Location = new Point(2, 257);
            this.lblOptions.Name = "lblOptions";
            this.lblOptions.Size = new Size(105, 23);
            this.lblOptions.TabIndex = 27;
            this.lblOptions.Text = "Optiuni";
            this.lblOptions.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // chkTimestamp
            // 
            this.chkTimestamp.Anchor = AnchorStyles.None;
            this.chkTimestamp.Location = new Point(122, 259);
            this.chkTimestamp.Name = "chkTimestamp";
            this.chkTimestamp.Size = new Size(187, 19);
            this.chkTimestamp.TabIndex = 26;
            this.chkTimestamp.Text = "Adauga marca temporala";
            this.chkTimestamp.CheckedChanged += new EventHandler(this.chkTimestamp_CheckedChanged_1);
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.None;
            this.label2.BorderStyle = BorderStyle.Fixed3D;
            this.label2.ForeColor = Color.DarkRed;
            this.label2.Location = new Point(112, 257);
            this.label2.Name = "label2";
            this.label2.Size = new Size(411, 23);
            this.label2.TabIndex = 28;
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = Cursors.Hand;
            this.pcbBanner.Dock = DockStyle.Top;
            this.pcbBanner.Image = (Image)resources.GetObject("pcbBanner.Image");
            this.pcbBanner.Location = new Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new Size(554, 69);
            this.pcbBanner.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pcbBanner.TabIndex = 0;
            this.pcbBanner.TabStop = false;
            // 
            // lblInputFile
            // 
            this.lblInputFile.Anchor = AnchorStyles.None;
            this.lblInputFile.BorderStyle = BorderStyle.Fixed3D;
            this.lblInputFile.ForeColor = Color.DarkRed;
            this.lblInputFile.Location = new Point(1, 72);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new Size(105, 24);
            this.lblInputFile.TabIndex = 0;
            this.lblInputFile.Text = "D. Intrare";
            this.lblInputFile.TextAlign = ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblInputFile, "Directorul de intrare");
            // 
            // txtImputFile
            // 
            this.txtImputFile.Anchor = AnchorStyles.None;
            this.txtImputFile.Font = new Font("Courier New", 8.5F);
            this.txtImputFile.Location = new Point(112, 72);
            this.txtImputFile.Name = "txtImputFile";
            this.txtImputFile.ReadOnly = true;
            this.txtImputFile.Size = new Size(411, 24);
            this.txtImputFile.TabIndex = 0;
            this.txtImputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtImputFile, "Calea directorului de intrare");
            this.txtImputFile.Enter += new EventHandler(this.txtImputFile_Enter);
            this.txtImputFile.Leave += new EventHandler(this.txtImputFile_Leave);
            // 
            // btnInputFile
            // 
            this.btnInputFile.Anchor = AnchorStyles.None;
            this.btnInputFile.Cursor = Cursors.Hand;
            this.btnInputFile.Image = (Image)resources.GetObject("btnInputFile.Image");
            this.btnInputFile.ImageAlign = ContentAlignment.MiddleRight;
            this.btnInputFile.Location = new Point(522, 72);
            this.btnInputFile.Name = "btnInputFile";
            this.btnInputFile.Size = new Size(30, 23);
            this.btnInputFile.TabIndex = 1;
            this.Main_Tool_Tip.SetToolTip(this.btnInputFile, "Apasa pentru a selecta directorul de intrare");
            this.btnInputFile.Click += new EventHandler(this.btnInputFile_Click);
            // 
            // txtOutputFile
            // 
            this.txtOutputFile.Anchor = AnchorStyles.None;
            this.txtOutputFile.Font = new Font("Courier New", 8.5F);
            this.txtOutputFile.Location = new Point(112, 107);
            this.txtOutputFile.Name = "txtOutputFile";
            this.txtOutputFile.ReadOnly = true;
            this.txtOutputFile.Size = new Size(411, 24);
            this.txtOutputFile.TabIndex = 0;
            this.txtOutputFile.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtOutputFile, "Calea directorului de iesire");
            this.txtOutputFile.Enter += new EventHandler(this.txtOutputFile_Enter);
            this.txtOutputFile.Leave += new EventHandler(this.txtOutputFile_Leave);
            // 
            // btnOutputFile
            // 
            this.btnOutputFile.Anchor = AnchorStyles.None;
            this.btnOutputFile.Cursor = Cursors.Hand;
            this.btnOutputFile.Image = (Image)resources.GetObject("btnOutputFile.Image");
            this.btnOutputFile.ImageAlign = ContentAlignment.MiddleRight;
            this.btnOutputFile.Location = new Point(523, 107);
            this.btnOutputFile.Name = "btnOutputFile";
            this.btnOutputFile.Size = new Size(30, 23);
            this.btnOutputFile.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, "Apasa pentru a selecta directorul de iesire");
            this.btnOutputFile.Click += new EventHandler(this.btnOutputFile_Click);
            // 
            // lblOutputFile
            // 
            this.lblOutputFile.Anchor = AnchorStyles.None;
            this.lblOutputFile.BorderStyle = BorderStyle.Fixed3D;
            this.lblOutputFile.ForeColor = Color.DarkRed;
            this.lblOutputFile.Location = new Point(1, 107);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new Size(105, 23);
            this.lblOutputFile.TabIndex = 0;
            this.lblOutputFile.Text = "D. Iesire";
            this.lblOutputFile.TextAlign = ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblOutputFile, "Directorul de iesire");
            // 
            // FBulkSign
            // 
            this.AutoScaleBaseSize = new Size(6, 15);
            this.CancelButton = this.btnInchide;
            this.ClientSize = new Size(582, 415);
            this.Controls.Add(this.grpMain);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(600, 462);
            this.MinimumSize = new Size(600, 462);
            this.Name = "FBulkSign";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "EasySign ( Robotic )";
            this.Closed += new EventHandler(this.FBulkSign_Closed);
            this.FormClosing += new FormClosingEventHandler(this.Directory_Seal_FormClosing);
            this.Load += new EventHandler(this.FBulkSign_Load);
            ((ISupportInitialize)this.stpMain).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((ISupportInitialize)this.pcbBanner).EndInit();
            this.ResumeLayout(false);
        }

        private void FBulkSign_Load(object Sender, EventArgs E)
        {
            // Logging is configured under the per-user application data folder before any other
            // step logs.
            CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
            log = LogManager.GetLogger(typeof(FRobotic));
            log.Info("EasySign Robotic started.\r\n");

            // The PDF and PAdES modules are initialized and the CRL, OCSP and certificate
            // retriever factories are registered here, before any document handler or validator is
            // created.
            SBPDF.__Global.Initialize();
            SBPAdES.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();
            SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();
            SBLDAPCRL.__Global.RegisterLDAPCRLRetrieverFactory();
            SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
            SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();
            SBLDAPCertRetriever.__Global.RegisterLDAPCertificateRetrieverFactory();
            

            try
            {
                // Folders handed to the constructor are kept; otherwise the saved ones are used.
                if (Imput_Directory.Equals(""))
                {
                    txtImputFile.Text = Imput_Directory = Settings.Default.Directory_Seal_Input_Folder;
                    txtOutputFile.Text = Output_Directory = Settings.Default.Directory_Seal_Output_Folder;
                }

                Imput_Folder.SelectedPath = Imput_Directory;
                Output_Folder.SelectedPath = Output_Directory;

                chkTimestamp.Checked = Settings.Default.Directory_Seal_TimeStamp;
                #region Setari de proxy
                // When a direct connection is not forced, the proxy comes either from the system
                // settings or from the saved Proxy_* values.
                if (!Settings.Default.Direct_Internet_Connection_No_Proxy)
                {
                    if (Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {
                        // The system proxy is asked for a fixed probe address. When no proxy
                        // applies, GetProxy returns the probe address itself, so a host equal to
                        // the probe host means no proxy and the fields are emptied.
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
                        Proxy_IP = Settings.Default.Proxy_IP;
                        Proxy_Port = Settings.Default.Proxy_Port;
                    }

                    Proxy_Username = Settings.Default.Proxy_Username;
                    Proxy_Password = Settings.Default.Proxy_Password;
                }

                // Certificates are loaded only when both a phone number and an alias were saved. A
                // combo with fewer than two items holds only the blank placeholder row, so
                // selection and viewing stay disabled.
                if (Settings.Default.DefaultPDFSigner_Phone_Number != "" &&
                    Settings.Default.DefaultPDFSigner_Alias != "")
                {
                    txtPhoneNumber.Text = Settings.Default.DefaultPDFSigner_Phone_Number;
                    txtAlias.Text = Settings.Default.DefaultPDFSigner_Alias;
                    
                    LoadCloudCertificate();
                    if (cmbCertificate.Items.Count < 2)
                    {
                        cmbCertificate.Enabled = false;
                        btnVCertificat.Enabled = false;
                    }
                }
                else
                {
                    cmbCertificate.Enabled = false;
                    btnVCertificat.Enabled = false;
                }

                // The timestamp address and the proxy fields are read in their own try, so a bad
                // value here shows the config message without skipping the folder and certificate
                // setup above.
                try
                {
                    TSSURL = Settings.Default.Timestamp_Server;

                    if (!Settings.Default.Direct_Internet_Connection_No_Proxy)
                    {
                        if (Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                        {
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
                            Proxy_IP = Settings.Default.Proxy_IP;
                            Proxy_Port = Settings.Default.Proxy_Port;
                        }

                        Proxy_Username = Settings.Default.Proxy_Username;
                        Proxy_Password = Settings.Default.Proxy_Password;
                    }
                }
                catch (Exception ex)
                {
                    var fMessage1 = new FMessage(this.rm.GetString("Corrupt_ConfigFile"), "Accepta");
                    fMessage1.ShowDialog();
                    this.log.Error("Fisierul de configurare este corupt!", ex);
                }
                #endregion
            }
            catch (Exception ex)
            {
                var fMessage1 = new FMessage(this.rm.GetString("Corrupt_ConfigFile"), "Accepta");
                fMessage1.ShowDialog();
                this.log.Error("Fisierul de configurare este corupt!", ex);
            }
            
            // The Windows certificate storage is created last, after settings and cloud
            // certificates have been read.
            SystemStore = new TElWinCertStorage();

        }

        #endregion

        #region Proceduri si functii pentru butoanele de baza

        private void btnInputFile_Click(object Sender, EventArgs E)
        {
            // The dialog result is not checked. SelectedPath is cleared after each use, so an
            // empty path after the dialog means nothing was picked.
            Imput_Folder.ShowDialog();
            if (Imput_Folder.SelectedPath != "")
            {
                Imput_Directory = Imput_Folder.SelectedPath.ToString();

                // Long paths are shortened for display: the first 20 characters, " ... ", then the
                // last 25. A 60-character path shows as 50 characters. The full path stays in
                // Imput_Directory.
                if (Imput_Directory.Length > 50)
                {
                    txtImputFile.Text = Imput_Directory.Substring(0, 20).ToLower() + " ... " +
                                        Imput_Directory.Substring(Imput_Directory.Length - 25).ToLower();
                }
                else
                {
                    txtImputFile.Text = Imput_Directory.ToLower();
                }
                Imput_Folder.SelectedPath = "";
            }
        }

        private void btnOutputFile_Click(object Sender, EventArgs E)
        {
            // The output folder can be chosen only after an input folder.
            if (Imput_Directory != "")
            {
                Output_Folder.ShowDialog();
                if (Output_Folder.SelectedPath != "")
                {
                    Output_Directory = Output_Folder.SelectedPath.ToString();

                    if (Output_Directory.Length > 50)
                    {
                        txtOutputFile.Text = Output_Directory.Substring(0, 20).ToLower() + " ... " +
                                             Output_Directory.Substring(Output_Directory.Length - 25).ToLower();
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
                var fMessage =
                    new FMessage(rm.GetString("Error_Input_Directory"), "Accepta");
                fMessage.ShowDialog();
            }
        }

        private void btnVCertificat_Click(object Sender, EventArgs E)
        {
            if (cmbCertificate.SelectedValue.ToString() != "-1")
            {
                TElX509Certificate Certificate = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));
                if (Certificate != null)
                {
                    var fCert = new FCertificate(_ApplicationData, Certificate, this);
                    fCert.ShowDialog();
                }
                else
                {
                    var fMessage =
                        new FMessage(rm.GetString("Missing_Certificate"), "Accepta");
                    fMessage.ShowDialog();
                }
            }
            else
            {
                var fMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
                fMessage.ShowDialog();
            }


        }

        private void txtImputFile_Enter(Object Sender, EventArgs E)
        {
            // In silent mode the box shows "..." and never the path. Otherwise it shows the full
            // lowercase path while focused and the shortened form after focus leaves.
            if (_ApplicationData.SilentMode)
            {
                txtImputFile.Text = "...";
            }
            else
            {
                txtImputFile.Text = Imput_Directory.ToLower();
            }
        }

        private void txtImputFile_Leave(Object Sender, EventArgs E)
        {
            if (_ApplicationData.SilentMode)
            {
                txtImputFile.Text = "...";
            }
            else
            {
                if (Imput_Directory.Length > 50)
                {
                    txtImputFile.Text = Imput_Directory.Substring(0, 20).ToLower() + " ... " +
                                        Imput_Directory.Substring(Imput_Directory.Length - 25).ToLower();
                }
                else
                {
                    txtImputFile.Text = Imput_Directory.ToLower();
                }
            }
        }

        private void txtOutputFile_Enter(Object Sender, EventArgs E)
        {
            if (_ApplicationData.SilentMode)
            {
                txtOutputFile.Text = "...";
            }
            else
            {
                txtOutputFile.Text = Output_Directory.ToLower();
            }
        }

        private void txtOutputFile_Leave(Object Sender, EventArgs E)
        {
            if (_ApplicationData.SilentMode)
            {
                txtOutputFile.Text = "...";
            }
            else
            {
                if (Output_Directory.Length > 50)
                {
                    txtOutputFile.Text = Output_Directory.Substring(0, 20).ToLower() + " ... " +
                                         Output_Directory.Substring(Output_Directory.Length - 25).ToLower();
                }
                else
                {
                    txtOutputFile.Text = Output_Directory.ToLower();
                }
            }
        }

        /// <summary>
        /// The chosen folders and the timestamp option are saved when the form closes. Failures are
        /// only logged, so closing is never blocked.
        /// </summary>
        private void FBulkSign_Closed(object Sender, EventArgs E)
        {
            try
            {
                Settings.Default.Directory_Seal_Input_Folder = Imput_Directory;
                Settings.Default.Directory_Seal_Output_Folder = Output_Directory;
                Settings.Default.Directory_Seal_TimeStamp = chkTimestamp.Checked;

                Settings.Default.Save();
                Settings.Default.Reload();
            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }

        }

        /// <summary>
        /// Every input control is tied to Bulk_Sign_Started, so nothing can change during a run and
        /// everything is re-enabled when the run stops.
        /// </summary>
        private void Refresh_Controls_Enable_State()
        {
            btnInputFile.Enabled = !Bulk_Sign_Started;
            txtImputFile.Enabled = !Bulk_Sign_Started;
            btnOutputFile.Enabled = !Bulk_Sign_Started;
            txtOutputFile.Enabled = !Bulk_Sign_Started;
            cmbCertificate.Enabled = !Bulk_Sign_Started;
            btnVCertificat.Enabled = !Bulk_Sign_Started;
            
            btnReincarcaCertificateCloud.Enabled = !Bulk_Sign_Started;
            
            chkTimestamp.Enabled = !Bulk_Sign_Started;
            
            btnSemneaza.Enabled = !Bulk_Sign_Started;
            
            txtAlias.Enabled = !Bulk_Sign_Started;
            txtPhoneNumber.Enabled = !Bulk_Sign_Started;
        }

        /// <summary>
        /// Recursive search: the PDFs in a folder, matched case-insensitively by extension, come
        /// before those in its subfolders. Forward slashes become backslashes so later prefix
        /// checks and splits see one separator.
        /// </summary>
        private void CautaFisiere(String start, List<String> lista)
        {
            string[] fisiere = Directory.GetFiles(start);
            for (int i = 0; i < fisiere.Length; i++)
            {
                if (Path.GetExtension(fisiere[i]).ToLower().Equals(".pdf"))
                {
                    lista.Add(fisiere[i].Replace('/', '\\'));
                }
            }

            string[] directoare = Directory.GetDirectories(start);
            for (int i = 0; i < directoare.Length; i++)
            {
                CautaFisiere(directoare[i], lista);
            }
        }

        /// <summary>
        /// Bubble sort on last access time, oldest first. Each comparison reads two file times, so
        /// 100 files take 4950 comparisons and 9900 reads.
        /// </summary>
        private void SorteazaLista(List<String> fisiere)
        {
            for (int j = 0; j < fisiere.Count - 1; j++)
            {
                for (int i = 0; i < fisiere.Count - 1 - j; i++)
                {
                    DateTime time1 = System.IO.File.GetLastAccessTime(fisiere[i]);
                    DateTime time2 = System.IO.File.GetLastAccessTime(fisiere[i + 1]);
                    if (time1 > time2)
                    {
                        String temp = fisiere[i];
                        fisiere[i] = fisiere[i + 1];
                        fisiere[i + 1] = temp;
                    }
                }
            }
        }

        #endregion

        #region Alte functii

        /// <summary>
        /// Returns null when the logo is disabled or its file is missing; InsertSignatureWidget
        /// then leaves out the background.
        /// </summary>
        private string GetPDFSigLogoFilePath()
        {
            if (Settings.Default.PDFSig_Logo_Is_Used &&
                File.Exists(Settings.Default.PDFSig_Logo_Path))
            {
                return Settings.Default.PDFSig_Logo_Path;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Procedurile si functiile de baza ale programului

        /// <summary>
        /// The trailing separator keeps sibling folders apart: C:\in against C:\input2 compares
        /// C:\in\ with C:\input2\ and passes, while C:\in\out fails. The comparison is ordinal, so
        /// a difference in letter case alone passes.
        /// </summary>
        private bool VerificaCaIesireaNuEInIntrare(string intrare, string iesire)
        {
            string separator = "\\";
            intrare = intrare.Replace('/', '\\');
            iesire = iesire.Replace('/', '\\');

            // refused only when the output folder is the input folder or lies inside it
            return !(iesire + separator).StartsWith(intrare + separator, StringComparison.Ordinal);
        }

        /// <summary>
        /// Maps an input file to the same relative place under the output folder and creates each
        /// intermediate folder on the way. For example, C:\in\a\b\x.pdf with input C:\in and output
        /// D:\out gives a path under D:\out ending in a\b\x.pdf, with folders a and a\b created.
        /// </summary>
        private string ConstruiesteCaleFisierIesire(string intrare, string cale_intrare, string cale_iesire)
        {

            intrare = intrare.Remove(0, cale_intrare.Length);
            string[] split1 = intrare.Split(new char[] { '\\' });
            string[] split2 = intrare.Replace(cale_intrare + "\\", "").Split(new char[] { '\\' });
            string result = cale_iesire + "\\";
            for (int i = 0; i < split2.Length - 1; i++)
            {
                result = result + split2[i] + "\\";
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
            }
            return result + split1[split1.Length - 1];
        }

        /// <summary>
        /// Appends one entry to the error file and logs it. If writing fails, the exception raised
        /// here leaves the caller's catch block, so in DoWork it ends the run and reaches the
        /// completion handler as an error.
        /// </summary>
        private void WriteError(string error_filename, string text)
        {
            try
            {
                StreamWriter W = File.AppendText(error_filename);
                W.WriteLine(text);
                W.Flush();
                W.Close();
                log.Error(text);
            }
            catch (Exception ex)
            {
                log.Error("", ex);
                throw new Exception("");
            }
        }
        #endregion

        #region Cloud methods

        /// <summary>
        /// Asks the cloud service for the credentials tied to the phone number and keeps those
        /// whose description is exactly "Card alias: " plus the typed alias. Each match rebuilds
        /// the combo through Load_Certificates_List, so only the last matching credential stays
        /// listed and sets CredentialId.
        /// </summary>
        private void LoadCloudCertificate()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                if (txtPhoneNumber.Text.Equals(""))
                {
                    using (var fMessage_Warning = new FMessage(rm.GetString("Insert_Phone_Number"), "Accepta"))
                    {
                        fMessage_Warning.ShowDialog();
                    }
                    return;
                }
                if (txtAlias.Text.Equals(""))
                {
                    using (var fMessage_Warning = new FMessage(rm.GetString("Insert_Certificate_Alias"), "Accepta"))
                    {
                        fMessage_Warning.ShowDialog();
                    }
                    return;
                }

                Refresh();
                Cursor = Cursors.WaitCursor;
                
                CSC_API_Client csc_api_client = new CSC_API_Client();
                Cloud_Certificates_IDs = csc_api_client.Credentials_List(txtPhoneNumber.Text);
                if(Cloud_Certificates_IDs != null)
                {
                    int i = 0;
                    foreach(var credential_id in Cloud_Certificates_IDs)
                    {
                        Credentials_Info_Response credential_info = null;
                        // A failing info call for one credential is logged and skipped, so the
                        // other credentials are still checked.
                        try
                        {
                            credential_info = csc_api_client.Credentials_Info(credential_id);
                        }
                        catch(Exception ex)
                        {
                            credential_info = null;
                            log.Error(ex);
                        }
                        if (credential_info != null &&
                            credential_info.description != null &&
                            credential_info.description.Equals("Card alias: " + txtAlias.Text))
                        {
                            // i is the credential's position in the returned list, whether it
                            // matched or not; it becomes the combo value of the listed
                            // certificate.
                            Cloud_Certificates = new Tuple<Credentials_Info_Response, int>(credential_info, i);
                            Load_Certificates_List(credential_info, i, credential_id);
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                using (var fMessage = new FMessage(rm.GetString("General_Error") + " " + ex.Message, "Accepta"))
                {
                    fMessage.ShowDialog();
                }
                log.Error(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void btnReincarcaCertificateCloud_Click(object sender, EventArgs e)
        {
            LoadCloudCertificate();
        }

        private bool VerificaInputurileInainteDeSemnare()
        {
            #region Preliminarii

            // Index 0 is the blank placeholder row and -1 means nothing is selected; both stop the
            // run.
            if (cmbCertificate.SelectedIndex == 0 || cmbCertificate.SelectedIndex == -1)
            {
                var fMessage =
                    new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta");
                fMessage.ShowDialog();
                return false;
            }

            SigningCertificate = SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));

            if(!Directory.Exists(this.Imput_Directory))
            {
                var fMessage =
                    new FMessage(
                        rm.GetString("Error_InputDirectory_NotExist"), "Accepta");
                fMessage.ShowDialog();
                return false;
            }

            if (!Directory.Exists(this.Output_Directory))
            {
                var fMessage =
                    new FMessage(
                        rm.GetString(
                            "Error_OutputDirectory_NotExist"), "Accepta");
                fMessage.ShowDialog();
                return false;
            }

            // The equality test is exact; the subfolder test below also rejects the case of an
            // output folder inside the input folder.
            if (Imput_Directory.Equals(Output_Directory))
            {
                var fMessage = new FMessage(rm.GetString("Error_InputOutputDirectory_Identical"), "Accepta");
                fMessage.ShowDialog();
                return false;
            }

            if (!VerificaCaIesireaNuEInIntrare(Imput_Directory, Output_Directory))
            {
                var fMessage =
                    new FMessage(rm.GetString("Error_InputOutputDirectory_Subdirectory"), "Accepta");
                fMessage.ShowDialog();
                return false;
            }

            // Timestamping needs a configured server; the check reads the setting directly, not
            // TSSURL.
            if (chkTimestamp.Checked)
            {
                if (Settings.Default.Timestamp_Server.Equals(""))
                {
                    var fMessage =
                        new FMessage(rm.GetString("Sign_Missing_Timestamp"), "Accepta");
                    fMessage.ShowDialog();
                    return false;
                }
            }

            return true;

            #endregion
        }

        /// <summary>
        /// Replaces the signing certificate with the first certificate returned for CredentialId
        /// and puts it alone into a fresh memory storage, which both DC servers and the signing PDF
        /// handler use.
        /// </summary>
        private void SetSigningCertificate()
        {
            CSC_API_Client csc_api_client = new CSC_API_Client();
            byte[] bcert = Convert.FromBase64String(csc_api_client.Credentials_Info(CredentialId).cert.certificates[0]);
            SigningCertificate = new TElX509Certificate();
            SigningCertificate.LoadFromBufferAuto(bcert, 0, bcert.Length, "");
            CertStorage = new TElMemoryCertStorage();
            CertStorage.Clear();
            CertStorage.Add(SigningCertificate, true);
        }

        /// <summary>
        /// Builds the HTTP timestamp client with SHA-256 and certificates included in the response,
        /// pointed at TSSURL. With a proxy set, plain HTTP addresses go through an HTTP proxy and
        /// https addresses through a web tunnel; both parse Proxy_Port as an integer.
        /// </summary>
        private TElHTTPTSPClient GetTimestampClient()
        {
            TElHTTPSClient httpSClient = new TElHTTPSClient();
            TElHTTPTSPClient TSPClient = new TElHTTPTSPClient();

            httpSClient.UseInternalValidation = true;
            httpSClient.OnCertificateValidate += new TSBCertificateValidateEvent(HTTPClient_OnCertificateValidate);
            
            httpSClient.Versions = 6;
            TSPClient.HTTPClient = httpSClient;
            TSPClient.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
            TSPClient.URL = TSSURL;
            TSPClient.IncludeCertificates = true;

            if (Proxy_IP != null && !Proxy_IP.Equals(""))
            {
                if (!TSPClient.URL.StartsWith("https://"))
                {
                    TSPClient.HTTPClient.UseHTTPProxy = true;
                    TSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                    TSPClient.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);
                    TSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                    TSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;
                }
                else
                {
                    TSPClient.HTTPClient.UseWebTunneling = true;
                    TSPClient.HTTPClient.WebTunnelAddress = Proxy_IP;
                    TSPClient.HTTPClient.WebTunnelPort = Int32.Parse(Proxy_Port);
                    TSPClient.HTTPClient.WebTunnelUserId = Proxy_Username;
                    TSPClient.HTTPClient.WebTunnelPassword = Proxy_Password;
                }
            }
            
            return TSPClient;
        }

        /// <summary>
        /// The first-pass handler has no certificate storage or timestamp client; it only fixes the
        /// signature type, the hash algorithm and the name used when the async operation starts.
        /// </summary>
        private TElPDFAdvancedPublicKeySecurityHandler GetPreSigningPDFHandler()
        {
            return new TElPDFAdvancedPublicKeySecurityHandler 
            { 
                PAdESSignatureType = TSBPAdESSignatureType.pastEnhanced, 
                HashAlgorithm = (int)Settings.Default.Signature_Hash_Algorithm,
                CustomName = "EasySign"
            };
        }

        /// <summary>
        /// The second-pass handler has the same type, algorithm and name as the pre-signing one,
        /// and adds the certificate storage, the validator hook and, when the box is checked, the
        /// timestamp client. Chain validation errors are ignored.
        /// </summary>
        private TElPDFAdvancedPublicKeySecurityHandler GetSigningPDFHandler()
        {
            TElPDFAdvancedPublicKeySecurityHandler handler = new TElPDFAdvancedPublicKeySecurityHandler();
            handler.PAdESSignatureType = TSBPAdESSignatureType.pastEnhanced;
            handler.HashAlgorithm = (int)Settings.Default.Signature_Hash_Algorithm;
            handler.CustomName = "EasySign";
            handler.CertStorage = CertStorage;
            handler.IgnoreChainValidationErrors = true;

            PrepareValidation(handler);

            if (chkTimestamp.Checked)
            {
                handler.TSPClient = GetTimestampClient();
            }
            
            return handler;
        }

        static void HTTPClient_OnCertificateValidate(object Sender, TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason)
        {
        }

        /// <summary>
        /// Adds one visible signature to an open document and fills its widget from the
        /// certificate. The widget sits on the first page or on the last, in the corner chosen by
        /// settings, and moves past widgets already there. An encrypted document raises an
        /// exception whose message the callers compare with the same text and rethrow; every other
        /// failure here is logged and swallowed.
        /// </summary>
        private void InsertSignatureWidget(ref TElPDFDocument Document,
           TElPDFAdvancedPublicKeySecurityHandler PublicKeyHandler, TElX509Certificate ACertificate, bool UseTimestamp,
           string TSSURL, string LogoFilePath, bool prima_pagina, bool ultima_pagina,
           bool stanga, bool sus, int widget_height, int widget_width)
        {
            try
            {
                string LogoFile = LogoFilePath;
                if (Document.Encrypted)
                {
                    throw new Exception("Document is encrypted.");
                }

                Document.AssemblyOptions = 2;

                // The index of the new signature is later skipped in the overlap scan, which stops
                // before the last signature.
                int i = Document.AddSignature();
                TElPDFSignature signature = Document.get_Signatures(i);

                signature.Handler = PublicKeyHandler;
                signature.AuthorName = "";
                signature.SigningTime = DateTime.Now;
                signature.Reason = "";
                signature.Invisible = false;
                signature.WidgetProps.AutoText = false;

                signature.WidgetProps.AlgorithmCaption = "";
                signature.WidgetProps.AutoFontSize = false;
                signature.WidgetProps.TimestampFontSize = 10;
                signature.WidgetProps.SectionTextFontSize = 7;
                signature.WidgetProps.SectionTitleFontSize = 10;
                signature.WidgetProps.TitleFontSize = 10;
                signature.WidgetProps.SignerCaption = "";

                if (chkTimestamp.Checked)
                    signature.WidgetProps.ShowTimestamp = true;

                try
                {
                    signature.WidgetProps.SignerInfo = ACertificate.SubjectName.Country;
                }
                catch (Exception ex)
                {
                    signature.WidgetProps.SignerInfo = "";
                    log.Error("", ex);
                }
                finally
                {
                    try
                    {
                        signature.WidgetProps.SignerInfo += Environment.NewLine +
                            Encoding.ASCII.GetString(ACertificate.SubjectRDN.get_Values(
                            ACertificate.SubjectRDN.IndexOf(
                            SBStrUtils.__Global.StrToOID("2.5.4.10"))));
                    }
                    catch (Exception)
                    {
                        signature.WidgetProps.SignerInfo = signature.WidgetProps.SignerInfo ?? "";
                    }
                    finally
                    {
                        try
                        {
                            signature.WidgetProps.SignerInfo += Environment.NewLine + ACertificate.SubjectName.OrganizationUnit;
                        }
                        catch (Exception ex)
                        {
                            signature.WidgetProps.SignerInfo = signature.WidgetProps.SignerInfo ?? "";
                            log.Error("", ex);
                        }

                    }
                }
                try
                {
                    signature.WidgetProps.Header = ACertificate.SubjectName.CommonName;
                }
                catch (Exception ex)
                {
                    signature.WidgetProps.Header = "";
                    log.Error("", ex);
                }

                signature.WidgetProps.AutoSize = false;
                signature.WidgetProps.AutoPos = false;
                signature.WidgetProps.Height = widget_height;
                signature.WidgetProps.Width = widget_width;

                int widget_x = 0, widget_y = 0;

                TElPDFPageInfo PageInfo = null;

                // PDF coordinates start at the bottom left, so "up" puts y at page height minus
                // widget height. With a height of 842 and a widget 50 high, y is 792.
                if (prima_pagina)
                {
                    PageInfo = Document.get_PageInfos(0);
                    if (sus)
                        widget_y = PageInfo.Height - widget_height;
                    else
                        widget_y = 0;

                    if (stanga)
                        widget_x = 0;
                    else
                        widget_x = PageInfo.Width - widget_width;
                }
                else
                {
                    signature.Page = Document.PageInfoCount - 1;
                    PageInfo = Document.get_PageInfos(Document.PageInfoCount - 1);
                    if (sus)
                        widget_y = PageInfo.Height - widget_height;
                    else
                        widget_y = 0;

                    if (stanga)
                        widget_x = 0;
                    else
                        widget_x = PageInfo.Width - widget_width;
                }

                // Checks only fixed-position widgets on the same page. On an exact collision it
                // moves right by one widget width while another widget still fits, else back to x
                // = 0 and one row down while two rows fit. With a page 595 wide and widgets 150
                // wide, x goes 0, 150, 300, then wraps, since 300 + 300 is not below 595.
                bool ok = false;
                bool wrapped = false;
                do
                {
                    ok = true;
                    for (int s = 0; s < Document.SignatureCount - 1; s++)
                    {
                        TElPDFSignature semnatura = Document.get_Signatures(s);
                        if (prima_pagina && (semnatura.Page != 0))
                            continue;
                        if (ultima_pagina && (semnatura.Page != Document.PageInfoCount - 1))
                            continue;
                        if (!semnatura.WidgetProps.AutoPos &&
                            semnatura.WidgetProps.OffsetX == widget_x && semnatura.WidgetProps.OffsetY == widget_y)
                        {
                            if (widget_x + 2 * widget_width < PageInfo.Width)
                            {
                                widget_x += widget_width;
                                ok = false;
                                break;
                            }
                            else
                            {
                                widget_x = 0;
                                if (widget_y - 2 * widget_height >= 0)
                                {
                                    widget_y -= widget_height;
                                    ok = false;
                                    break;
                                }
                                // a second wrap on the bottom row ends the search at x = 0
                                if (wrapped)
                                    break;
                                wrapped = true;
                            }
                        }
                    }
                } while (ok == false);

                signature.WidgetProps.OffsetX = widget_x;
                signature.WidgetProps.OffsetY = widget_y;

                // The logo is used only when the setting is on and a path was found. Its bytes go
                // in as JPEG, sized from the decoded image. If decoding fails, the background is
                // turned off and the 900 by 450 default size is left set.
                if (!Settings.Default.PDFSig_Logo_Is_Used)
                {
                    signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                }
                else
                {
                    try
                    {
                        if (LogoFile == null)
                        {
                            signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                        }
                        else
                        {
                            FileStream f = new FileStream(LogoFile, FileMode.Open);
                            byte[] content = new byte[f.Length];
                            f.Read(content, 0, (int)f.Length);
                            f.Close();
                            f.Dispose();
                            f = null;
                            signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;
                            signature.WidgetProps.Background.ImageType = TSBPDFImageType.itJPEG;
                            signature.WidgetProps.Background.Data = content;
                            int height = 450;
                            int width = 900;
                            try
                            {
                                using (Image img = Image.FromStream(new MemoryStream(content)))
                                {
                                    height = img.Height;
                                    width = img.Width;
                                    signature.WidgetProps.Background.Data = EasySign.PKCS7.PKCS7_Helper.LogoJpegData(img, content);
                                }
                            }
                            catch (Exception ex)
                            {
                                signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                                log.Error("", ex);
                            }

                            signature.WidgetProps.Background.Height = height;
                            signature.WidgetProps.Background.Width = width;
                            signature.WidgetProps.AutoStretchBackground = true;

                        }

                    }
                    catch (Exception ex)
                    {
                        signature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                        log.Error("", ex);
                    }
                }

            }
            catch (Exception ex)
            {
                if (ex.Message.Equals("Document is encrypted."))
                    throw ex;
                log.Error("", ex);
            }
        }

        /// <summary>
        /// First pass for one file: it opens the temporary copy for read and write, adds the widget
        /// and starts a PKCS7 async operation, which returns a state to be finished later. The new
        /// state is added to the collection only on success. An encryption failure is rethrown and
        /// other errors are just logged, so the caller sees the difference only in the state count.
        /// </summary>
        private void PresignDocument(string signedFile, TElX509Certificate cert, TElDCAsyncStateCollection states)
        {
            TElDCAsyncState state;
            
            TElPDFDocument doc = new TElPDFDocument();
            TElPDFAdvancedPublicKeySecurityHandler handler = GetPreSigningPDFHandler();
            FileStream fs = new FileStream(signedFile, FileMode.Open, FileAccess.ReadWrite);
            try
            {
                doc.Open(fs);
                InsertSignatureWidget(ref doc, handler, cert, Optiune_Timestamp_PDF, TSSURL,
                   GetPDFSigLogoFilePath(), Settings.Default.PDFSig_Position_First_Page, Settings.Default.PDFSig_Position_Last_Page,
                   Settings.Default.PDFSig_Position_Left, Settings.Default.PDFSig_Position_Up,
                   Settings.Default.PDFSig_Widget_Height, Settings.Default.PDFSig_Widget_Width);

                state = doc.InitiateAsyncOperation(TSBDCAsyncSignMethod.asmPKCS7);
                states.Add(state, false);
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals("Document is encrypted."))
                    throw ex;
                log.Error("", ex);
            }
            finally
            {
                fs.Close();
                doc.Dispose();
            }
        }

        /// <summary>
        /// Second pass for one file: the signature from the returned state is written into the
        /// final file with the full signing handler. Any error goes to the caller, and the stream
        /// and document are closed either way.
        /// </summary>
        private void CompleteDocumentSigning(TElDCAsyncState state, string filename, TElPDFAdvancedPublicKeySecurityHandler handler)
        {
            FileStream Fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);
            TElPDFDocument doc = new TElPDFDocument();
            try
            {
                doc.CompleteAsyncOperation(Fs, state, handler);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Fs.Close();
                doc.Close(true);
            }
        }

        /// <summary>
        /// Used by the signing server: for each hash it extends the authorization token, replaces
        /// SAD with the result, and takes the first returned signature, decoded from Base64, as the
        /// signed value.
        /// </summary>
        private void Handler_OnRemoteSign(Object Sender, Byte[] Hash, ref Byte[] SignedHash)
        {
            CSC_API_Client csc_api_client = new CSC_API_Client();
            SAD = csc_api_client.Credentials_ExtendTransactions(CredentialId, SAD);
            string[] remote_signatures = csc_api_client.Sign_Hash(CredentialId, SAD, Convert.ToBase64String(Hash), Hash.Length);
            SignedHash = Convert.FromBase64String(remote_signatures[0]);
        }

        /// <summary>
        /// Used by the gathering server: it records the hash and hands the hash back unsigned,
        /// since the value of this pass is discarded. Each call is one of the six progress steps
        /// per file.
        /// </summary>
        private void Handler_OnRemoteSignGathering(Object Sender, Byte[] Hash, ref Byte[] SignedHash)
        {
            Hashes.Add(Convert.ToBase64String(Hash));
            SignedHash = Hash;
            backgroundWorker.ReportProgress(1);
        }

        /// <summary>
        /// Both servers return null after disposing themselves if setup fails; DoWork treats null
        /// as a general error.
        /// </summary>
        private TElDCStandardServer GetGatheringDCServer()
        {
            TElDCStandardServer server = new TElDCStandardServer();
            try
            {
                TElDCCMSSignOperationHandler handler = new TElDCCMSSignOperationHandler();
                handler.CertStorage = CertStorage;
                handler.OnRemoteSign += Handler_OnRemoteSignGathering;
                handler.RemoteSigningMode = true;
                server.AddOperationHandler(handler);
                return server;
            }
            catch (Exception)
            {
                server.Dispose();
                return null;
            }
        }

        private TElDCStandardServer GetSigningDCServer()
        {
            TElDCStandardServer server = new TElDCStandardServer();
            try
            {
                TElDCCMSSignOperationHandler handler = new TElDCCMSSignOperationHandler();
                handler.CertStorage = CertStorage;
                handler.OnRemoteSign += Handler_OnRemoteSign;
                handler.RemoteSigningMode = true;
                server.AddOperationHandler(handler);
                return server;
            }
            catch (Exception)
            {
                server.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Runs one state through the gathering server only to trigger the hash event. The server
        /// output is thrown away, and any error is swallowed, so a failed state just adds no hash.
        /// </summary>
        private void StartGatheringDCServerOneHash(TElDCStandardServer server, TElDCAsyncState state)
        {
            MemoryStream ms1 = new MemoryStream();
            MemoryStream ms2 = new MemoryStream();
            try
            {
                state.SaveToStream(ms2, SBDCXMLEnc.__Global.DCXMLEncoding());
                ms2.Position = 0;
                server.Process(ms2, ms1, SBDCXMLEnc.__Global.DCXMLEncoding(), SBDCXMLEnc.__Global.DCXMLEncoding());
            }
            catch (Exception) { }
            finally
            {
                ms1.Dispose();
                ms2.Dispose();
            }
        }

        /// <summary>
        /// Unlike gathering, the server output here is loaded into a new state that carries the
        /// remote signature for CompleteDocumentSigning.
        /// </summary>
        private TElDCAsyncState StartSigningServerOneHash(TElDCStandardServer server, TElDCAsyncState state)
        {
            MemoryStream ms2 = new MemoryStream();
            state.SaveToStream(ms2, SBDCXMLEnc.__Global.DCXMLEncoding());
            ms2.Position = 0;

            MemoryStream ms1 = new MemoryStream();
            server.Process(ms2, ms1, SBDCXMLEnc.__Global.DCXMLEncoding(), SBDCXMLEnc.__Global.DCXMLEncoding());

            ms1.Position = 0;

            TElDCAsyncState st = new TElDCAsyncState();
            st.LoadFromStream(ms1, SBDCXMLEnc.__Global.DCXMLEncoding());
            return st;
        }

        /// <summary>
        /// Requests the OTP and retries once if the first request fails; the result is true when
        /// either attempt succeeds.
        /// </summary>
        private bool SendOTP()
        {
            CSC_API_Client csc_api_client = new CSC_API_Client();
            bool otp_sent = false;
            bool otp_raspuns = csc_api_client.Credentials_SendOTP(CredentialId);
            if (otp_raspuns == false)
            {
                otp_sent = csc_api_client.Credentials_SendOTP(CredentialId);
            }
            return otp_raspuns | otp_sent;
        }

        /// <summary>
        /// Asks the user for OTP and PIN and authorizes every gathered hash in one call. It returns
        /// false when the dialog is declined, when no token comes back, or on any exception.
        /// </summary>
        private bool AuthorizeAllSignatures()
        {
            try{
                String input_OTP, input_PIN;
                CSC_API_Client csc_api_client = new CSC_API_Client();

                FMessage_Password_OTP fPOTP = null;
                // this runs in the background worker: the dialog and the form are the window thread's
                Invoke((MethodInvoker)delegate
                {
                    fPOTP =
                            new FMessage_Password_OTP(txtAlias.Text);
                    fPOTP.ShowDialog();

                    UseWaitCursor = true;
                    this.Update();
                });

                if (fPOTP.Result)
                {
                    input_OTP = fPOTP.First_InputText;
                    input_PIN = fPOTP.Second_InputText;
                    Invoke((MethodInvoker)fPOTP.Dispose);
                }
                else
                {
                    return false;
                }

                // Builds a quoted, comma-separated list. Hashes "AA==" and "BB==" give
                // "AA==","BB==" with the quotes included and no surrounding brackets.
                string hash_list = "";
                for(int i = 0; i< Hashes.Count; i++)
                {
                    hash_list += "\"" + Hashes[i] + "\"";
                    if (i != Hashes.Count - 1) 
                    {
                        hash_list += ",";
                    }
                }

                SAD = csc_api_client.Credentials_Authorize(CredentialId,
                                                           input_OTP,
                                                           input_PIN,
                                                           hash_list,
                                                           Hashes.Count
                                                           );
                if (SAD == null)
                {
                    return false;
                }
            
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// For each input, the temporary copy goes to its mirrored output path with a .tmp
        /// extension, and any older file of that name is first removed. Index i of the result
        /// always matches index i of the input list.
        /// </summary>
        private void GenereazaFisiereTemporare(List<String> ListaFisiere, string input_dir, string output_dir, out List<String> ListaFisiereTemporare)
        {
            ListaFisiereTemporare = new List<string>();

            for (int i = 0; i < ListaFisiere.Count; i++)
            {
                string temp_file_name = Path.ChangeExtension(ConstruiesteCaleFisierIesire(ListaFisiere[i], input_dir, output_dir), ".tmp");
                ListaFisiereTemporare.Add(temp_file_name);
                if (File.Exists(temp_file_name))
                {
                    File.Delete(temp_file_name);
                }

                File.Copy(ListaFisiere[i], ListaFisiereTemporare[i], true);
                backgroundWorker.ReportProgress(1);
            }
        }

        /// <summary>
        /// Builds the final names without writing files. An existing name gets a space and a suffix
        /// of day, month, year and time before .pdf, so earlier output is never overwritten.
        /// </summary>
        private void GenereazaFisiereSemnate(List<String> ListaFisiere, string input_dir, string output_dir, out List<String> ListaFisiereSemnate)
        {
            ListaFisiereSemnate = new List<string>();
            for (int i = 0; i < ListaFisiere.Count; i++)
            {
                string result_file_name = ConstruiesteCaleFisierIesire(ListaFisiere[i], input_dir, output_dir);
                if (File.Exists(result_file_name))
                {
                    result_file_name = Path.GetDirectoryName(result_file_name) + "\\" +
                        Path.GetFileNameWithoutExtension(result_file_name) + " " +
                        DateTime.Now.ToString("dd-MM-yyyy  HH mm ss") + ".pdf";

                }
                ListaFisiereSemnate.Add(result_file_name);
                backgroundWorker.ReportProgress(1);
            }
        }
        #endregion

        #region Threaded procedures
        /// <summary>
        /// An empty list stops the run with a message. With timestamping on, the user must confirm
        /// the run for [N] files, and the answer decides whether it starts.
        /// </summary>
        private bool DoInitialChecks(List<string> ListaFisiere)
        {
            if (ListaFisiere.Count == 0)
            {
                try
                {
                    var fMessage = new FMessage(rm.GetString("Error_Cloud_Robotic_Empty_Directory"), "Accepta");
                    fMessage.ShowDialog();
                    fMessage.Dispose();
                    return false;
                }
                catch(Exception)
                {
                }
            }
            if (chkTimestamp.Checked)
            {
                var fMessage =
                    new FMessage(rm.GetString("Timestamp_Bulk_Warning").Replace("[N]", ListaFisiere.Count.ToString()), "Da/Nu");
                fMessage.ShowDialog();
                var result = fMessage.Result;
                fMessage.Dispose();
                return result;
            }
            return true;
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            e.Result = DoWork(worker, e);
        }

        /// <summary>
        /// The worker's main sequence: certificate and servers, temporary copies, pre-signing, OTP,
        /// hash gathering, authorization, final names, then one remote signature per state.
        /// Cancellation is checked between steps, so a running file step always finishes. A file
        /// that fails in either pass is written to Errors.txt in the output folder and the others
        /// go on.
        /// </summary>
        private bool DoWork(BackgroundWorker worker, DoWorkEventArgs e)
        {
            SuccessfulySigned = 0;
            SetSigningCertificate();
            log.Info("Sucessfully set signing certificate");

            TElDCStandardServer gatheringServer = GetGatheringDCServer();
            if (gatheringServer == null)
            {
                using (var fMessage =
                new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }

                return false;
            }
            TElDCStandardServer signingServer = GetSigningDCServer();
            if (signingServer == null)
            {
                using (var fMessage =
                    new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }

                return false;
            }
            
            TElDCAsyncStateCollection gatheringStates = new TElDCAsyncStateCollection(true);
            TElDCAsyncStateCollection signingStates = new TElDCAsyncStateCollection(true);

            GenereazaFisiereTemporare(this.ListaFisiere, Imput_Directory, Output_Directory, out ListaFisiereTemporare);
            log.Info("Created temporary files. Start prepairing pre-singed files.");

            // the file of each gathered state: a file that fails pre-signing adds no state
            List<int> presigned = new List<int>();
            for (int i = 0; i < ListaFisiere.Count; i++)
            {
                try
                {
                    PresignDocument(ListaFisiereTemporare[i], SigningCertificate, gatheringStates);
                    if (gatheringStates.Count > presigned.Count)
                        presigned.Add(i);
                    log.Info("Pre-processed file " + (i + 1).ToString() + " of " + ListaFisiere.Count.ToString());
                }
                catch (Exception ex)
                {
                    WriteError(Path.Combine(Output_Directory, "Errors.txt"),
                        "Error on prepairing signature for file: " + ListaFisiere[i] + Environment.NewLine + "\t\t" + ex.Message + Environment.NewLine + Environment.NewLine);
                    log.Error("", ex);
                }
                backgroundWorker.ReportProgress(1);
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return false;
                }
            }

            log.Info("Try to send OTP...");
            // Only one OTP is requested for the whole batch; failure ends the run before any hash
            // is gathered.
            if(!SendOTP())
            {
                return false;
            }
            log.Info("OTP sent");
            
            // Both collections now hold the same states: gathering reads them through
            // signingStates, and the signing loop later reads the same indices from
            // gatheringStates.
            for (int i = 0; i < gatheringStates.Count; i++)
                signingStates.Add(gatheringStates.get_States(i), true);

            for (int i = 0; i < gatheringStates.Count; i++)
            {
                StartGatheringDCServerOneHash(gatheringServer, signingStates.get_States(i));
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return false;
                }
            }
            log.Info("All the hashes were gathered");


            // A refused or failed authorization ends the run before any final file is written; the
            // temporary files are removed later by cleanup.
            if (!AuthorizeAllSignatures())
                return false;
            log.Info("Signatures were authorized.");

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return false;
            }

            GenereazaFisiereSemnate(this.ListaFisiere, Imput_Directory, Output_Directory, out ListaFisiereSemnate);

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return false;
            }
            log.Info("Signed files generated.");


            TElPDFAdvancedPublicKeySecurityHandler handler = GetSigningPDFHandler();
            for (int i = 0; i < gatheringStates.Count; i++)
            {
                // presigned maps a state back to its file. If file 1 of files 0, 1 and 2 failed
                // pre-signing, presigned is [0, 2], and state 1 signs file 2.
                int f = presigned[i];
                try
                {
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return false;
                    }
                    TElDCAsyncState state = StartSigningServerOneHash(signingServer, gatheringStates.get_States(i));
                    // The pre-signed temporary copy is copied to the final name, and the signature
                    // is then written into that copy.
                    System.IO.File.Copy(ListaFisiereTemporare[f], ListaFisiereSemnate[f], true);
                    backgroundWorker.ReportProgress(1);

                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return false;
                    }
                    CompleteDocumentSigning(state, ListaFisiereSemnate[f], handler);
                    backgroundWorker.ReportProgress(1);
                    
                    SuccessfulySigned++;
                    log.Info("Sucessfully signed file " + (i + 1).ToString() + " of " + gatheringStates.Count.ToString());
                    try
                    {
                        // After a successful signature the original input file is deleted; a
                        // failure here is recorded but still counts the file as signed.
                        File.Delete(ListaFisiere[f]);
                    }
                    catch (Exception ex)
                    {
                        WriteError(Path.Combine(Output_Directory, "Errors.txt"),
                        "Could not delete file: " + ListaFisiere[f] + Environment.NewLine + "\t\t" + ex.Message + Environment.NewLine + Environment.NewLine);
                        log.Error("", ex);
                    }
                }
                catch (Exception ex)
                {
                    WriteError(Path.Combine(Output_Directory, "Errors.txt"),
                        "Error on applying signature for file: " + ListaFisiere[f] + Environment.NewLine + "\t\t" + ex.Message + Environment.NewLine + Environment.NewLine);
                    log.Error("", ex);
                }
                finally
                {
                    // The temporary copy is removed whether the file signed or failed.
                    try
                    {
                        File.Delete(ListaFisiereTemporare[f]);
                    }
                    catch (Exception ex)
                    {
                        WriteError(Path.Combine(Output_Directory, "Errors.txt"),
                        "Could not delete file: " + ListaFisiere[f] + Environment.NewLine + "\t\t" + ex.Message + Environment.NewLine + Environment.NewLine);
                        log.Error("", ex);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the window thread after success, failure or cancel. It reports an unhandled
        /// worker error, shows the summary, restores the controls and clears all signing state.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                log.Error("", e.Error);
                using (var fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
            ShowSuccessfulSignatureMessage(ListaFisiere.Count, SuccessfulySigned);
            StopGUIBulkSignature();
            CleanAllSigninigData();
        }

        /// <summary>
        /// Each report moves the bar by one step; the maximum of six per file matches the six
        /// reports each file makes in a full run.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progBar.Increment(1);
        }

        /// <summary>
        /// Nothing is shown when the list was empty. [X] becomes the signed count and [N] the
        /// total, so 8 of 10 fills the success text with 8 and 10; no signed files uses the other
        /// message.
        /// </summary>
        private void ShowSuccessfulSignatureMessage(int total, int good)
        {
            if (total == 0 && good == 0)
            {
                return;
            }
            string strMessage = rm.GetString("Cloud_Robotic_Success_Message");
            if (good == 0)
            {
                strMessage = rm.GetString("Message_No_Signed_Files");
            }
            strMessage = strMessage.Replace("[X]", good.ToString());
            strMessage = strMessage.Replace("[N]", total.ToString());
            FMessage fMessage = new FMessage(strMessage, "Accepta");
            fMessage.ShowDialog();
            fMessage.Dispose();
        }
        #endregion


        #region ValidatorMethods
        /// <summary>
        /// The validator trusts the Windows root store and the known CRLs, turns off CRL and OCSP
        /// checks, and also uses the system storages.
        /// </summary>
        public void handler_OnCertValidatorPrepared(Object Sender, ref TElX509CertificateValidator CertValidator,
            TElX509Certificate Cert)
        {
            TElWinCertStorage WinCertStorage = new TElWinCertStorage();
            WinCertStorage.SystemStores.Add("ROOT");
            CertValidator.AddTrustedCertificates(WinCertStorage);
            CertValidator.AddKnownCRLs(KnownCRLs);
            log.Info("Prepaire validation of certificate: " + Cert.SubjectRDN.SaveToDNString() + " / " + Cert.IssuerRDN.SaveToDNString());

            CertValidator.OnBeforeCertificateProcessing += CertValidator_OnBeforeCertificateProcessing;
            CertValidator.CheckCRL = false;
            CertValidator.CheckOCSP = false;
            CertValidator.MandatoryOCSPCheck = false;
            CertValidator.MandatoryCRLCheck = false;
            CertValidator.MandatoryRevocationCheck = false;
            CertValidator.UseSystemStorages = true;
        }

        private void CertValidator_OnBeforeCertificateProcessing(object Sender, TElX509Certificate Certificate, TSBCertificateValidity Validity, int Reason)
        {
            log.Info("OnBeforeCertificateProcessing for " + Certificate.SubjectRDN.SaveToDNString());
        }

        /// <summary>
        /// Removing before adding keeps a single subscription even if the same handler is prepared
        /// twice, since removing an absent delegate does nothing.
        /// </summary>
        private void PrepareValidation(TElPDFAdvancedPublicKeySecurityHandler handler)
        {
            handler.OnCertValidatorPrepared -= handler_OnCertValidatorPrepared;

            handler.OnCertValidatorPrepared += handler_OnCertValidatorPrepared;
        }

        #endregion

        /// <summary>
        /// The order matters: the inputs are checked, then the files are collected and sorted, then
        /// the count is confirmed, and only then are the controls locked and a new worker started.
        /// </summary>
        private void btnSemneaza_Click(object sender, EventArgs e)
        {
            if (!VerificaInputurileInainteDeSemnare())
            {
                return;
            }

            ListaFisiere = new List<string>();
            CautaFisiere(this.Imput_Directory, ListaFisiere);
            SorteazaLista(ListaFisiere);
            if (!DoInitialChecks(this.ListaFisiere))
            {
                return;
            }

            log.Info("Input checked. Start signign process for " + ListaFisiere.Count.ToString() + " files.");
            StartGUIBulkSignature(ListaFisiere.Count);

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;


            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Releases the certificate and storage, clears the token and hashes, and deletes any
        /// temporary copies left behind. An exception at any step ends the cleanup silently.
        /// </summary>
        private void CleanAllSigninigData()
        {
            try {
                SigningCertificate.Dispose();
                CertStorage.Dispose();
                SAD = null;
                Hashes.Clear();
                for (int i = 0; i < ListaFisiereTemporare.Count; i++)
                {
                    if (File.Exists(ListaFisiereTemporare[i]))
                    {
                        try
                        {
                            File.Delete(ListaFisiereTemporare[i]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                ListaFisiere.Clear();
                ListaFisiereSemnate.Clear();
                ListaFisiereTemporare.Clear();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Six progress steps per file: 10 files give a maximum of 60. Stop takes the place of
        /// close while the run lasts.
        /// </summary>
        private void StartGUIBulkSignature(int file_nr)
        {
            Bulk_Sign_Started = true;
            Refresh_Controls_Enable_State();
            UseWaitCursor = true;

            progBar.Maximum = file_nr * 6;
            progBar.Value = 0;
            progBar.Visible = true;

            btnInchide.Visible = false;
            btnStop.Visible = true;

            this.Update();
        }

        /// <summary>
        /// Unlocks the controls and saves the phone number, alias, folders and timestamp option for
        /// the next start.
        /// </summary>
        private void StopGUIBulkSignature()
        {
            Bulk_Sign_Started = false;
            Refresh_Controls_Enable_State();
            UseWaitCursor = false;

            progBar.Visible = false;
            btnInchide.Visible = true;
            btnStop.Visible = false;

            this.Update();

            Utils.SaveSignerDetailsInAppConfig(txtPhoneNumber.Text, txtAlias.Text, "");
            Utils.SaveBSDirectoriesInAppConfig(this.Imput_Directory, this.Output_Directory, chkTimestamp.Checked);
        }

        /// <summary>
        /// Loads the certificate from the stored credential info rather than from the selected row,
        /// shows it, and disposes it afterwards.
        /// </summary>
        private void btnVCertificat_Click_1(object sender, EventArgs e)
        {
            TElX509Certificate Certificate = null;
            try
            {
                if (cmbCertificate.SelectedIndex > 0) 
                {
                    byte[] bcert = Convert.FromBase64String(Cloud_Certificates.Item1.cert.certificates[0]);
                    Certificate = new TElX509Certificate();
                    Certificate.LoadFromBufferAuto(bcert, 0, bcert.Length, "");

                    if (Certificate != null)
                    {
                        var fCert = new FCertificate(_ApplicationData, Certificate, this);
                        fCert.ShowDialog();
                    }
                    else
                    {
                        using (var fMessage =
                        new FMessage(rm.GetString("Missing_Certificate"), "Accepta"))
                        {
                            fMessage.ShowDialog();
                        }
                    }
                }
                else
                {
                    using (var fMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta"))
                    {
                        fMessage.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                using (var fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
                log.Error(ex);
            }
            finally
            {
                try
                {
                    if (Certificate != null)
                    {
                        Certificate.Dispose();
                        Certificate = null;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Rebuilds the combo from scratch: first a placeholder row with value -1, then one row for
        /// this credential if its first certificate is still valid and can sign. Such a row also
        /// sets CredentialId. An empty certificate array returns early and leaves the combo
        /// unbound.
        /// </summary>
        private void Load_Certificates_List(Credentials_Info_Response rsp, int index, string credential_id)
        {
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();

            DataTable dtCmbCertificate = new DataTable();
            dtCmbCertificate.Columns.Add("Text", typeof(String));
            dtCmbCertificate.Columns.Add("Value", typeof(int));
            dtCmbCertificate.Columns.Add("Selected", typeof(bool));

            try
            {
                DataRow drn = dtCmbCertificate.NewRow();
                drn["Text"] = "";
                drn["Value"] = -1;
                drn["Selected"] = false;
                dtCmbCertificate.Rows.Add(drn);

                if (rsp != null)
                {
                    if((rsp.cert != null) &&
                        (rsp.cert.certificates != null) &&
                        (rsp.cert.certificates.Length == 0))
                    {
                        return;
                    }
                    else
                    {
                        TElX509Certificate cert = null;
                        try
                        {
                            byte[] bcert = Convert.FromBase64String(rsp.cert.certificates[0]);
                            cert = new TElX509Certificate();
                            cert.LoadFromBufferAuto(bcert, 0, bcert.Length, "");

                            DataRow drn2 = dtCmbCertificate.NewRow();
                            drn2["Text"] = "Unknown";
                            // The label is the subject common name and alias, cut to 27 characters
                            // plus "..." when over 30, or padded to 30. A 19-character label gets
                            // 11 spaces, so the issuer names line up in the fixed-width font.
                            drn2["Text"] = cert.SubjectName.CommonName + " (" + rsp.description.Replace("Card alias: ", "") + ")"; 
                            if (drn2["Text"].ToString().Length > 30)
                            {
                                drn2["Text"] = drn2["Text"].ToString().Substring(0, 27) + "...";
                            }
                            else
                            {
                                for (int i = drn2["Text"].ToString().Length; i < 30; i++)
                                {
                                    drn2["Text"] = drn2["Text"] + " ";
                                }
                            }

                            if (!cert.IssuerName.CommonName.Equals(""))
                            {
                                drn2["Text"] = drn2["Text"] + cert.IssuerName.CommonName;
                            }
                            else
                            {
                                drn2["Text"] = drn2["Text"] + cert.IssuerName.OrganizationUnit;
                            }

                            // With the issuer name (or its unit) appended, the label is capped at
                            // 67 characters plus "..." when longer than 70.
                            if (drn2["Text"].ToString().Length > 70)
                            {
                                drn2["Text"] = drn2["Text"].ToString().Substring(0, 67) + "...";
                            }
                            drn2["Value"] = index;

                            if ((cert.ValidTo > DateTime.Now.ToUniversalTime()) && (cert.CanSign))
                            {
                                dtCmbCertificate.Rows.Add(drn2);
                                this.CredentialId = credential_id;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                        finally
                        {
                            try
                            {
                                if (cert != null)
                                {
                                    cert.Dispose();
                                    cert = null;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                using (var fMessage =
                    new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
                log.Error(ex);
                DataRow drn = dtCmbCertificate.NewRow();
                drn["Text"] = "Error loading certificates list!";
                drn["Value"] = -1;
                drn["Selected"] = false;
                dtCmbCertificate.Rows.Add(drn);
            }

            btnVCertificat.Enabled = true;
            cmbCertificate.BeginUpdate();
            cmbCertificate.Enabled = true;
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();
            cmbCertificate.DataSource = dtCmbCertificate;
            cmbCertificate.DisplayMember = "Text";
            cmbCertificate.ValueMember = "Value";
            cmbCertificate.EndUpdate();

            // The first real certificate is selected as soon as one exists.
            if (cmbCertificate.Items.Count > 1)
            {
                cmbCertificate.SelectedIndex = 1;
            }
        }

        private void btnInchide_Click(object sender, EventArgs e)
        {
            // While signing, this is reached through Escape, since the button is hidden;
            // confirming only requests cancellation.
            if (Bulk_Sign_Started)
            {
                FMessage fMessage = new FMessage(rm.GetString("Error_Close_CloudRobotic"), "Da/Nu");
                fMessage.ShowDialog();
                if (fMessage.Result == true)
                {
                    StopWorkerThread();
                }
            }
            else
            {
                Application.Exit();
            }
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            if (Bulk_Sign_Started == true)
            {
                FMessage fMessage = new FMessage(rm.GetString("Error_Close_CloudRobotic"), "Da/Nu");
                fMessage.ShowDialog();
                if (fMessage.Result == true)
                {
                    StopWorkerThread();
                }
            }
        }

        private void chkTimestamp_CheckedChanged_1(object sender, EventArgs e)
        {
            if (chkTimestamp.Checked == true)
            {
                this.Optiune_Timestamp_PDF = true;
            }
            else
            {
                this.Optiune_Timestamp_PDF = false;
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; DoWork stops at its next check, and the
        /// completion handler then runs the usual cleanup.
        /// </summary>
        private void StopWorkerThread()
        {
            this.backgroundWorker.CancelAsync();
            log.Info("Robotic Cloud Signer stopped by the user.");
        }

        /// <summary>
        /// Closing during a run needs confirmation. A "yes" lets the form close after asking the
        /// worker to stop, and a "no" keeps the form open.
        /// </summary>
        private void Directory_Seal_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Bulk_Sign_Started)
            {
                FMessage fMessage = new FMessage(rm.GetString("Error_Close_CloudRobotic"), "Da/Nu");
                fMessage.ShowDialog();
                if (fMessage.Result == true)
                {
                    StopWorkerThread();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Applies the localized title, labels and tooltips. SetToolTip replaces an earlier tip on
        /// the same control, so the later calls for the certificate controls and the close button
        /// decide the text shown.
        /// </summary>
        private void InitializeLanguageManager()
        {
            rm = CApplication.InitializaLanguageManager(Settings.Default.Language, Assembly.GetExecutingAssembly());

            this.Text = "EasySign ( " + rm.GetString("Cloud_Robotic_Title") + " )";

            this.pcbBanner.Image = (Image)rm.GetObject("pcbBanner");

            this.lblInputFile.Text = rm.GetString("lblBSInput");
            this.lblOutputFile.Text = rm.GetString("lblBSOutput");
            this.chkTimestamp.Text = rm.GetString("lblTimestamp");
            this.btnSemneaza.Text = rm.GetString("btnSign");
            this.btnInchide.Text = rm.GetString("btnClose");

            this.lblCertificat.Text = rm.GetString("lblCertificateCloud");
            this.btnInchide.Text = rm.GetString("btnClose");
            this.lblOptions.Text = rm.GetString("lblOptions");
            this.lblPhoneNumber.Text = rm.GetString("lblTelefonMobil");

            this.Main_Tool_Tip.SetToolTip(this.lblInputFile, rm.GetString("ttlblInput"));
            this.Main_Tool_Tip.SetToolTip(this.txtImputFile, rm.GetString("tttxtInput"));
            this.Main_Tool_Tip.SetToolTip(this.btnInputFile, rm.GetString("ttbtnInput"));
            this.Main_Tool_Tip.SetToolTip(this.lblOutputFile, rm.GetString("ttlblOutput"));
            this.Main_Tool_Tip.SetToolTip(this.txtOutputFile, rm.GetString("tttxtOutput"));
            this.Main_Tool_Tip.SetToolTip(this.btnOutputFile, rm.GetString("ttbtnOutput"));
            
            this.Main_Tool_Tip.SetToolTip(this.lblPhoneNumber, rm.GetString("ttlblTelefonMobil"));
            this.Main_Tool_Tip.SetToolTip(this.txtPhoneNumber, rm.GetString("tttxtTelefonMobil"));
            this.Main_Tool_Tip.SetToolTip(this.lblAlias, rm.GetString("ttlblAlias"));
            this.Main_Tool_Tip.SetToolTip(this.txtAlias, rm.GetString("tttxtAlias"));
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, rm.GetString("ttlblCertificateSign"));
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, rm.GetString("ttcmbSelectSignerCertificate"));
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString("ttbtnCetificate"));
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, rm.GetString("ttbtnReincarcaCertificateCloud"));
            this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, rm.GetString("ttbtnStartSign"));
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, rm.GetString("ttbtnClose"));
            this.Main_Tool_Tip.SetToolTip(this.btnStop, rm.GetString("ttbtnStopSign"));
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, rm.GetString("ttbtnReincarcaCertificateCloud"));
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, rm.GetString("ttlblCertificate_Cloud"));
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, rm.GetString("ttcmbCertificate_Cloud"));
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString("ttbtnVCertificate_Certificate_Renewal"));
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, rm.GetString("ttbtnClose"));
        }
    }
}
