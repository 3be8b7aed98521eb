/*
 * Lets a user renew a signing certificate held on a PKCS#11 smart-card token, or load the renewed
 * certificate back onto the token. On load, the form lists every reader that has a token present,
 * across a fixed set of module paths. Choosing a reader copies that token's certificates into
 * mcsCertificates and fills the certificate combo. The request flow (btnSemneaza_Click_1)
 * validates the chosen certificate and signs a bundled agreement PDF with it (SignPDFFile). It
 * then asks the request service whether the renewal is new, generates a new RSA key pair on the
 * token (GenerateKeyPair) and registers the PKCS#10 request with the signed agreement and a
 * validity code. The download flow (btnIncarca_Click) fetches the issued certificate by a user
 * code and stores it on the token under the returned key ID; checkbox and combo handlers enable
 * each control only once the choices it depends on have been made.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using System.IO;
using log4net; 
using System.Resources;

using SBConstants;
using SBWinCertStorage;
using SBPKICommon;
using SBPublicKeyCrypto;
using SBCustomCertStorage;
using SBCertValidator;
using SBCryptoProv;
using SBX509;
using SBX509Ext;
using SBPKCS11Base;
using SBCryptoProvPKCS11;
using SBPKCS11CertStorage;
using SBCRLStorage;
using SBCRL;
using SBUtils;
using SBStrUtils;
using SBHTTPCRL;
using SBHTTPCertRetriever;
using SBHTTPOCSPClient;
using SBPDF;
using SBPKCS10;
using SBPAdES;
using SBPDFSecurity;

using EasySign.PKCS7;


namespace EasySign
{
    /// <summary>
    /// Certificate renewal form.
    /// </summary>
    public class FCertificate_Renewal : Form
    {
        /// <summary>
        /// This is true while the Menu (Alt) key is held, as tracked by the key handlers.
        /// </summary>
        private bool MenuKey;

        /// <summary>
        /// These values are passed as HTTPProxyAuthentication to the library HTTP clients.
        /// </summary>
        private const int ProxyAuthenticationNone = 0;
        /// <summary>
        /// Basic is chosen in both constructors whenever a proxy user name is set; otherwise None
        /// is used and no user name or password is given to the library clients.
        /// </summary>
        private const int ProxyAuthenticationBasic = 1;
        /// <summary>
        /// This is the PKCS#11 user type for a normal user login, not the security officer.
        /// </summary>
        private const int CKU_USER = 1;

        #region Securty

        /// <summary>
        /// Holds copies of the certificates read from the token in the selected reader. The Value
        /// column of cmbCertificate is a position in this storage, and btnVCertificat_Click reads
        /// it by that position. It is replaced each time a reader is chosen and disposed in
        /// FCertificate_Renewal_FormClosed.
        /// </summary>
        TElMemoryCertStorage mcsCertificates = null;
        /// <summary>
        /// Set by InitializeLanguageManager from the Language setting. Every text shown to the
        /// user, including all error dialogs and the service notification messages, is looked up by
        /// key through it.
        /// </summary>
        ResourceManager rm = null;
        /// <summary>
        /// Starts as an instance built with true. Only the second constructor replaces it, and it
        /// is used only when FCertificate shows a certificate.
        /// </summary>
        ApplicationData _ApplicationData = new ApplicationData(true);

        #endregion

        #region Functions

        /// <summary>
        /// Created new at the start of SignPDFFile and disposed and set to null in its finally
        /// block. handler_OnCertValidatorPrepared hands it to the signing validator, and
        /// btnSemneaza_Click_1 passes whatever it refers to at that moment to its own validator.
        /// </summary>
        TElMemoryCRLStorage KnownCRLs = null;

        /// <summary>
        /// These three library HTTP clients are created only when a proxy host is set up in a
        /// constructor. Otherwise they stay null, and FCertificate_Renewal_FormClosed skips them.
        /// </summary>
        TElHTTPCRLRetriever hTTPCRLRetriever = null;
        TElHTTPOCSPClient hTTPOCSPClient = null;
        TElHTTPCertificateRetriever hTTPCertificateRetriever = null;

        #endregion

        #region Dlls

        /// <summary>
        /// Candidate PKCS#11 module paths, tried in this order by LoadSCReadersList. Each reader
        /// row stores its module as an index into this array, and three methods turn that index
        /// back into a path with the same lookup. Changing the order therefore changes which module
        /// any listed reader opens. The first three entries are under the Windows system folder;
        /// the rest are fixed paths under both Program Files folders.
        /// </summary>
        String[] PKCS11DLL = { Environment.GetFolderPath(Environment.SpecialFolder.System)+ @"\cryptoide_pkcs11.dll",
                        Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\asepkcs.dll",
                        Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\eTPKCS11.dll",
                        @"C:\Program Files\Schlumberger\Smart Cards and Terminals\Cyberflex Access Kits\v4\slbck.dll",
                        @"C:\Program Files\Axalto\Access Client\v5\xltCk.dll",
                        @"C:\Program Files\Gemalto\DotNet PKCS11\gtop11dotnet.dll",
                        @"C:\Program Files (x86)\Schlumberger\Smart Cards and Terminals\Cyberflex Access Kits\v4\slbck.dll",
                        @"C:\Program Files (x86)\Axalto\Access Client\v5\xltCk.dll",
                        @"C:\Program Files (x86)\Gemalto\DotNet PKCS11\gtop11dotnet.dll"
                                };

        #endregion

        #region HTTP Proxy

        /// <summary>
        /// Empty text means no proxy. The constructors fill these only when the
        /// Direct_Internet_Connection_No_Proxy setting is off, and a proxy is built only when
        /// Proxy_IP ends up non-empty.
        /// </summary>
        String Proxy_IP = "";
        String Proxy_Port = "";
        String Proxy_Username = "";
        String Proxy_Password = "";
        /// <summary>
        /// Built from the fields above and set as WebRequest.DefaultWebProxy; it stays null when no
        /// proxy is configured.
        /// </summary>
        WebProxy webProxy = null;

        #endregion

        /// <summary>
        /// Assigned in the constructors after InitializeComponent and InitializeLanguageManager
        /// have run, so it is still null if either of those throws.
        /// </summary>
        protected log4net.ILog log;

        #region COMPONENTS
        private StatusBarPanel stpMain;
        private GroupBox grpMain;
        private Panel pnlMain;
        private StatusBar stbMain;
        #endregion

        #region DEFINES
        private OpenFileDialog ofdOpen;
        private Label lblDispozitiv;
        /// <summary>
        /// Bound to the reader table from LoadSCReadersList. DisplayMember is the slot description
        /// and ValueMember the slot index; the module index is read from the bound row through
        /// DataSource and SelectedIndex.
        /// </summary>
        private ComboBox cmbDispozitive;
        /// <summary>
        /// Runs LoadSCReadersList again, so a token inserted after the form opened can be found.
        /// </summary>
        private Button btnReincarcaDispozitive;
        private SaveFileDialog sfdSave;
        private ToolTip Main_Tool_Tip;
        private System.ComponentModel.IContainer components;
        private PictureBox pcbBanner;
        private OpenFileDialog ofdChooseSignedFile;
        /// <summary>
        /// This is the form's CancelButton, so Escape runs its click handler, which exits the
        /// application.
        /// </summary>
        private Button btnInchide;
        /// <summary>
        /// This is the form's AcceptButton; it starts the request flow. It starts disabled and is
        /// turned on through chkUserAgreement and chkGenerarePerecheDeChei.
        /// </summary>
        private Button btnSemneaza;

        #endregion

        private Label lblCertificat;
        /// <summary>
        /// Bound to the table from Load_Certificates_List. Its value is a certificate position, and
        /// btnSemneaza_Click_1 uses that same number to fetch the certificate directly from the
        /// token storage.
        /// </summary>
        private ComboBox cmbCertificate;
        private Button btnVCertificat;

        private CheckBox chkUserAgreement;        
        private LinkLabel lnkUserAgreement;
        private Button btnIncarca;
        /// <summary>
        /// chkKeyGenerationHasBeenAlreadyDone chooses the download flow (btnIncarca) and
        /// chkGenerarePerecheDeChei the request flow. Each one's handler unchecks the other.
        /// </summary>
        private CheckBox chkKeyGenerationHasBeenAlreadyDone;
        private CheckBox chkGenerarePerecheDeChei;

        private Label lblValabilitateCertificatReinnoit;
        /// <summary>
        /// Holds a blank row and three validity codes. The selected code is sent unchanged to
        /// RegisterRenewalRequest.
        /// </summary>
        private ComboBox cmbValabilitateCertificatReinnoit;

        private System.ComponentModel.Container Components = null;

        /// <summary>
        /// Builds the form, applies the language and sets up logging. It then configures the proxy
        /// for WebRequest traffic and the library HTTP clients, and initializes the PDF and HTTP
        /// retrieval units of the library. Any exception stops the remaining steps and shows a
        /// general error.
        /// </summary>
        public FCertificate_Renewal()
        {
            try
            {
                // InitializeComponent must run before InitializeLanguageManager, which writes
                // texts into the controls it creates.
                InitializeComponent();
                InitializeLanguageManager();

                // Logging is configured under the per-user local application data path before the
                // logger is fetched, so the first Info line below reaches the configured
                // appenders.
                CApplication.log4netConfiguration(System.Windows.Forms.Application.LocalUserAppDataPath);
                log = log4net.LogManager.GetLogger(typeof(FCertificate_Renewal));
                log.Info("Certificate renewal started.\r\n");

                // The library license key is set before any library object is created further down
                // in this constructor.
                SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
                               
                #region Setup HTTP CRL Downloader settings

                // When the no-proxy setting is on, every proxy field stays empty, so the proxy
                // block below is skipped and the three retrievers are never created.
                if (!EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
                {
                    // The setting is text compared with "true" by exact, case-sensitive Equals;
                    // any other text, including "True", takes the manual settings branch.
                    if (EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {
                        // GetProxy returns the probe URI itself when the system routes it
                        // directly. Getting the probe host back therefore means there is no proxy,
                        // and the fields are cleared below.
                        Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.proxycheck.example")).Host;
                        // The system proxy is asked a second time for the same probe URI, this
                        // time for its port.
                        Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.proxycheck.example")).Port.ToString();

                        if (Proxy_IP.Equals("www.proxycheck.example"))
                        {
                            Proxy_IP = "";
                            Proxy_Port = "";
                        }
                    }
                    else
                    {
                        // Manual mode takes host and port straight from the settings, as text; the
                        // port is only parsed once a proxy is built.
                        Proxy_IP = EasySign.Properties.Settings.Default.Proxy_IP;
                        Proxy_Port = EasySign.Properties.Settings.Default.Proxy_Port;
                    }

                    // User name and password come from the settings in both modes, even when the
                    // host came from the system.
                    Proxy_Username = EasySign.Properties.Settings.Default.Proxy_Username;
                    Proxy_Password = EasySign.Properties.Settings.Default.Proxy_Password;
                }

                if (Proxy_IP != "")
                {
                    // Int32.Parse throws on an empty or non-numeric port. The outer catch then
                    // shows a general error, and no proxy is set up.
                    webProxy = new WebProxy(Proxy_IP, Int32.Parse(Proxy_Port));

                    hTTPCRLRetriever = new TElHTTPCRLRetriever();
                    hTTPOCSPClient = new TElHTTPOCSPClient();
                    hTTPCertificateRetriever = new TElHTTPCertificateRetriever();            

                    hTTPCRLRetriever.HTTPClient.HTTPProxyHost = Proxy_IP;
                    // The port text is parsed again for each client, each time giving the same
                    // value as for webProxy.
                    hTTPCRLRetriever.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);

                    // Only the OCSP client and the certificate retriever are given an HTTP client
                    // when they have none. The CRL retriever's client is used as it is.
                    if (hTTPOCSPClient.HTTPClient == null)
                        hTTPOCSPClient.HTTPClient = new SBHTTPSClient.TElHTTPSClient();
                    hTTPOCSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                    hTTPOCSPClient.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);

                    if (hTTPCertificateRetriever.HTTPClient == null)
                        hTTPCertificateRetriever.HTTPClient = new SBHTTPSClient.TElHTTPSClient();
                    hTTPCertificateRetriever.HTTPClient.HTTPProxyHost = Proxy_IP;
                    hTTPCertificateRetriever.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);

                    if (Proxy_Username == "")
                    {
                        // With no user name, the proxy uses the current Windows credentials for
                        // WCF and WebRequest traffic. The library HTTP clients send no proxy
                        // authentication at all.
                        webProxy.UseDefaultCredentials = true;

                        hTTPCRLRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationNone;
                        hTTPOCSPClient.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationNone;
                        hTTPCertificateRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationNone;
                    }
                    else
                    {
                        // A user name switches WebRequest and WCF traffic from the current Windows
                        // credentials to these explicit ones.
                        webProxy.Credentials = new NetworkCredential(Proxy_Username, Proxy_Password);

                        // The library clients get Basic proxy authentication with the same user
                        // name and password as webProxy.
                        hTTPCRLRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationBasic;
                        hTTPCRLRetriever.HTTPClient.HTTPProxyUsername = Proxy_Username;
                        hTTPCRLRetriever.HTTPClient.HTTPProxyPassword = Proxy_Password;

                        hTTPOCSPClient.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationBasic;
                        hTTPOCSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                        hTTPOCSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;

                        hTTPCertificateRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationBasic;
                        hTTPCertificateRetriever.HTTPClient.HTTPProxyUsername = Proxy_Username;
                        hTTPCertificateRetriever.HTTPClient.HTTPProxyPassword = Proxy_Password;
                    }

                    // This sets the proxy for the whole process, so the WCF renewal clients
                    // created later also go through it.
                    WebRequest.DefaultWebProxy = webProxy;

                    // Each library client is told to use the proxy only after its host, port and
                    // authentication have been set.
                    hTTPCRLRetriever.HTTPClient.UseHTTPProxy = true;
                    hTTPOCSPClient.HTTPClient.UseHTTPProxy = true;
                    hTTPCertificateRetriever.HTTPClient.UseHTTPProxy = true;
                }

                #endregion

                #region Initialize the libraries

                // The PDF, PAdES and PDF security units are initialized here, before SignPDFFile
                // opens any document.
                SBPDF.__Global.Initialize();
                SBPAdES.__Global.Initialize();
                SBPDFSecurity.__Global.Initialize();

                // Registering these factories lets the certificate validator fetch CRLs, OCSP
                // responses and issuer certificates over HTTP.
                SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();
                SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
                SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();

                #endregion
            }
            catch (Exception Ex)
            {
                // rm is already set by InitializeLanguageManager at this point, unless that call
                // itself threw.
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Does the same setup as the parameterless constructor, then keeps the ApplicationData the
        /// caller passes in for use when a certificate is shown.
        /// </summary>
        public FCertificate_Renewal(ApplicationData ApplicationData)
        {
            try
            {
                InitializeComponent();
                InitializeLanguageManager();

                CApplication.log4netConfiguration(System.Windows.Forms.Application.LocalUserAppDataPath);
                log = log4net.LogManager.GetLogger(typeof(FCertificate_Renewal));
                log.Info("Certificate renewal started.\r\n");

                SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");

                #region Setup HTTP CRL Downloader settings

                // This proxy setup matches the parameterless constructor step for step, so a
                // change to either one has to be made in both.
                if (!EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
                {
                    if (EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {
                        Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.proxycheck.example")).Host;
                        Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.proxycheck.example")).Port.ToString();

                        if (Proxy_IP.Equals("www.proxycheck.example"))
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

                    Proxy_Username = EasySign.Properties.Settings.Default.Proxy_Username;
                    Proxy_Password = EasySign.Properties.Settings.Default.Proxy_Password;
                }

                if (Proxy_IP != "")
                {
                    webProxy = new WebProxy(Proxy_IP, Int32.Parse(Proxy_Port));

                    hTTPCRLRetriever = new TElHTTPCRLRetriever();
                    hTTPOCSPClient = new TElHTTPOCSPClient();
                    hTTPCertificateRetriever = new TElHTTPCertificateRetriever();

                    hTTPCRLRetriever.HTTPClient.HTTPProxyHost = Proxy_IP;
                    hTTPCRLRetriever.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);

                    if (hTTPOCSPClient.HTTPClient == null)
                        hTTPOCSPClient.HTTPClient = new SBHTTPSClient.TElHTTPSClient();
                    hTTPOCSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                    hTTPOCSPClient.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);

                    if (hTTPCertificateRetriever.HTTPClient == null)
                        hTTPCertificateRetriever.HTTPClient = new SBHTTPSClient.TElHTTPSClient();
                    hTTPCertificateRetriever.HTTPClient.HTTPProxyHost = Proxy_IP;
                    hTTPCertificateRetriever.HTTPClient.HTTPProxyPort = Int32.Parse(Proxy_Port);

                    if (Proxy_Username == "")
                    {
                        webProxy.UseDefaultCredentials = true;

                        hTTPCRLRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationNone;
                        hTTPOCSPClient.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationNone;
                        hTTPCertificateRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationNone;
                    }
                    else
                    {
                        webProxy.Credentials = new NetworkCredential(Proxy_Username, Proxy_Password);

                        hTTPCRLRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationBasic;
                        hTTPCRLRetriever.HTTPClient.HTTPProxyUsername = Proxy_Username;
                        hTTPCRLRetriever.HTTPClient.HTTPProxyPassword = Proxy_Password;

                        hTTPOCSPClient.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationBasic;
                        hTTPOCSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                        hTTPOCSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;

                        hTTPCertificateRetriever.HTTPClient.HTTPProxyAuthentication = ProxyAuthenticationBasic;
                        hTTPCertificateRetriever.HTTPClient.HTTPProxyUsername = Proxy_Username;
                        hTTPCertificateRetriever.HTTPClient.HTTPProxyPassword = Proxy_Password;
                    }

                    // As in the other constructor, this replaces the default proxy for the whole
                    // process, not just for this form.
                    WebRequest.DefaultWebProxy = webProxy;

                    hTTPCRLRetriever.HTTPClient.UseHTTPProxy = true;
                    hTTPOCSPClient.HTTPClient.UseHTTPProxy = true;
                    hTTPCertificateRetriever.HTTPClient.UseHTTPProxy = true;
                }

                #endregion

                #region Initialize the libraries

                SBPDF.__Global.Initialize();
                SBPAdES.__Global.Initialize();
                SBPDFSecurity.__Global.Initialize();

                SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();
                SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
                SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();

                #endregion

                // The given ApplicationData is only stored after all setup succeeds. If setup
                // fails, the field keeps the default instance.
                _ApplicationData = ApplicationData;
            }
            catch (Exception Ex)
            {
                // Same error path as the other constructor: a general error dialog from rm, then
                // the exception logged.
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the tool tip, and then the base form. Token
        /// objects and HTTP clients are released in FCertificate_Renewal_FormClosed, not here.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                if (components != null)
                    components.Dispose();

            }

            // Calling Dispose on Base Class
            base.Dispose(Disposing);
        }

        /// <summary>
        /// Designer layout code. The texts set here are defaults that InitializeLanguageManager
        /// mostly overwrites right after. The event wiring here connects each control to its
        /// handler below. Every control of both flows starts disabled, so only the reader combo and
        /// its refresh button are usable at first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FCertificate_Renewal));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.btnIncarca = new System.Windows.Forms.Button();
            this.btnInchide = new System.Windows.Forms.Button();
            this.btnSemneaza = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblValabilitateCertificatReinnoit = new System.Windows.Forms.Label();
            this.cmbValabilitateCertificatReinnoit = new System.Windows.Forms.ComboBox();
            this.chkGenerarePerecheDeChei = new System.Windows.Forms.CheckBox();
            this.chkKeyGenerationHasBeenAlreadyDone = new System.Windows.Forms.CheckBox();
            this.lnkUserAgreement = new System.Windows.Forms.LinkLabel();
            this.chkUserAgreement = new System.Windows.Forms.CheckBox();
            this.lblCertificat = new System.Windows.Forms.Label();
            this.cmbCertificate = new System.Windows.Forms.ComboBox();
            this.btnVCertificat = new System.Windows.Forms.Button();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.lblDispozitiv = new System.Windows.Forms.Label();
            this.cmbDispozitive = new System.Windows.Forms.ComboBox();
            this.btnReincarcaDispozitive = new System.Windows.Forms.Button();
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
            this.stbMain.Location = new System.Drawing.Point(0, 335);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new System.Drawing.Size(482, 21);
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
            this.grpMain.Controls.Add(this.btnIncarca);
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Controls.Add(this.btnSemneaza);
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpMain.Location = new System.Drawing.Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new System.Drawing.Size(482, 335);
            this.grpMain.TabIndex = 1;
            this.grpMain.TabStop = false;
            // 
            // btnIncarca
            // 
            this.btnIncarca.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnIncarca.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnIncarca.Enabled = false;
            this.btnIncarca.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnIncarca.Image = ((System.Drawing.Image)(resources.GetObject("btnIncarca.Image")));
            this.btnIncarca.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnIncarca.Location = new System.Drawing.Point(221, 300);
            this.btnIncarca.Name = "btnIncarca";
            this.btnIncarca.Size = new System.Drawing.Size(123, 32);
            this.btnIncarca.TabIndex = 9;
            this.btnIncarca.Text = "Incarca";
            this.btnIncarca.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnIncarca, "Apasa pentru a semna documentul");
            this.btnIncarca.Click += new System.EventHandler(this.btnIncarca_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((System.Drawing.Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new System.Drawing.Point(350, 300);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(121, 32);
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
            this.btnSemneaza.Enabled = false;
            this.btnSemneaza.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnSemneaza.Image = ((System.Drawing.Image)(resources.GetObject("btnSemneaza.Image")));
            this.btnSemneaza.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSemneaza.Location = new System.Drawing.Point(94, 300);
            this.btnSemneaza.Name = "btnSemneaza";
            this.btnSemneaza.Size = new System.Drawing.Size(122, 32);
            this.btnSemneaza.TabIndex = 0;
            this.btnSemneaza.Text = "Solicita";
            this.btnSemneaza.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, "Apasa pentru a semna documentul");
            this.btnSemneaza.Click += new System.EventHandler(this.btnSemneaza_Click_1);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.lblValabilitateCertificatReinnoit);
            this.pnlMain.Controls.Add(this.cmbValabilitateCertificatReinnoit);
            this.pnlMain.Controls.Add(this.chkGenerarePerecheDeChei);
            this.pnlMain.Controls.Add(this.chkKeyGenerationHasBeenAlreadyDone);
            this.pnlMain.Controls.Add(this.lnkUserAgreement);
            this.pnlMain.Controls.Add(this.chkUserAgreement);
            this.pnlMain.Controls.Add(this.lblCertificat);
            this.pnlMain.Controls.Add(this.cmbCertificate);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.lblDispozitiv);
            this.pnlMain.Controls.Add(this.cmbDispozitive);
            this.pnlMain.Controls.Add(this.btnReincarcaDispozitive);
            this.pnlMain.Location = new System.Drawing.Point(12, 15);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(457, 268);
            this.pnlMain.TabIndex = 0;
            // 
            // lblValabilitateCertificatReinnoit
            // 
            this.lblValabilitateCertificatReinnoit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblValabilitateCertificatReinnoit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblValabilitateCertificatReinnoit.ForeColor = System.Drawing.Color.DarkRed;
            this.lblValabilitateCertificatReinnoit.Location = new System.Drawing.Point(-1, 166);
            this.lblValabilitateCertificatReinnoit.Name = "lblValabilitateCertificatReinnoit";
            this.lblValabilitateCertificatReinnoit.Size = new System.Drawing.Size(60, 22);
            this.lblValabilitateCertificatReinnoit.TabIndex = 15;
            this.lblValabilitateCertificatReinnoit.Text = "Valabil.";
            this.lblValabilitateCertificatReinnoit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblValabilitateCertificatReinnoit, "Perioada de valabilitate a noului certificat");
            // 
            // cmbValabilitateCertificatReinnoit
            // 
            this.cmbValabilitateCertificatReinnoit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbValabilitateCertificatReinnoit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbValabilitateCertificatReinnoit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbValabilitateCertificatReinnoit.Enabled = false;
            this.cmbValabilitateCertificatReinnoit.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbValabilitateCertificatReinnoit.Location = new System.Drawing.Point(59, 166);
            this.cmbValabilitateCertificatReinnoit.Name = "cmbValabilitateCertificatReinnoit";
            this.cmbValabilitateCertificatReinnoit.Size = new System.Drawing.Size(375, 24);
            this.cmbValabilitateCertificatReinnoit.TabIndex = 16;
            this.Main_Tool_Tip.SetToolTip(this.cmbValabilitateCertificatReinnoit, "Apasa pentru a selecta peioada de valabilitate a noului certificat");
            this.cmbValabilitateCertificatReinnoit.SelectedIndexChanged += new System.EventHandler(this.cmbValabilitateCertificatReinnoit_SelectedIndexChanged);
            // 
            // chkGenerarePerecheDeChei
            // 
            this.chkGenerarePerecheDeChei.AutoSize = true;
            this.chkGenerarePerecheDeChei.Enabled = false;
            this.chkGenerarePerecheDeChei.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkGenerarePerecheDeChei.Location = new System.Drawing.Point(20, 113);
            this.chkGenerarePerecheDeChei.Name = "chkGenerarePerecheDeChei";
            this.chkGenerarePerecheDeChei.Size = new System.Drawing.Size(220, 20);
            this.chkGenerarePerecheDeChei.TabIndex = 14;
            this.chkGenerarePerecheDeChei.Text = "Solicitare reinnoire certificat";
            this.chkGenerarePerecheDeChei.UseVisualStyleBackColor = true;
            this.chkGenerarePerecheDeChei.CheckedChanged += new System.EventHandler(this.chkGenerarePerecheDeChei_CheckedChanged);
            // 
            // chkKeyGenerationHasBeenAlreadyDone
            // 
            this.chkKeyGenerationHasBeenAlreadyDone.AutoSize = true;
            this.chkKeyGenerationHasBeenAlreadyDone.Enabled = false;
            this.chkKeyGenerationHasBeenAlreadyDone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkKeyGenerationHasBeenAlreadyDone.Location = new System.Drawing.Point(20, 253);
            this.chkKeyGenerationHasBeenAlreadyDone.Name = "chkKeyGenerationHasBeenAlreadyDone";
            this.chkKeyGenerationHasBeenAlreadyDone.Size = new System.Drawing.Size(458, 20);
            this.chkKeyGenerationHasBeenAlreadyDone.TabIndex = 13;
            this.chkKeyGenerationHasBeenAlreadyDone.Text = "Am primit e-mail-ul pentru incarcarea certificatului pe dispozitiv";
            this.chkKeyGenerationHasBeenAlreadyDone.UseVisualStyleBackColor = true;
            this.chkKeyGenerationHasBeenAlreadyDone.CheckedChanged += new System.EventHandler(this.chkKeyGenerationHasBeenAlreadyDone_CheckedChanged);
            // 
            // lnkUserAgreement
            // 
            this.lnkUserAgreement.AutoSize = true;
            this.lnkUserAgreement.Enabled = false;
            this.lnkUserAgreement.Location = new System.Drawing.Point(347, 199);
            this.lnkUserAgreement.Name = "lnkUserAgreement";
            this.lnkUserAgreement.Size = new System.Drawing.Size(100, 13);
            this.lnkUserAgreement.TabIndex = 12;
            this.lnkUserAgreement.TabStop = true;
            this.lnkUserAgreement.Text = "Acordul utilizatorului";
            this.lnkUserAgreement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkUserAgreement_LinkClicked);
            // 
            // chkUserAgreement
            // 
            this.chkUserAgreement.AutoSize = true;
            this.chkUserAgreement.Enabled = false;
            this.chkUserAgreement.Location = new System.Drawing.Point(20, 199);
            this.chkUserAgreement.Name = "chkUserAgreement";
            this.chkUserAgreement.Size = new System.Drawing.Size(275, 17);
            this.chkUserAgreement.TabIndex = 11;
            this.chkUserAgreement.Text = "Accept acordul utilizatorului si declar cele scrise in el.";
            this.chkUserAgreement.UseVisualStyleBackColor = true;
            this.chkUserAgreement.CheckedChanged += new System.EventHandler(this.chkUserAgreement_CheckedChanged);
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCertificat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCertificat.Location = new System.Drawing.Point(-1, 132);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(60, 24);
            this.lblCertificat.TabIndex = 8;
            this.lblCertificat.Text = "Certificat";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul care se reinnoieste");
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbCertificate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificate.Enabled = false;
            this.cmbCertificate.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new System.Drawing.Point(59, 132);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new System.Drawing.Size(375, 24);
            this.cmbCertificate.TabIndex = 9;
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, "Apasa pentru a selecta certificatul care se reinnoieste");
            this.cmbCertificate.SelectedIndexChanged += new System.EventHandler(this.cmbCertificate_SelectedIndexChanged);
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat.Enabled = false;
            this.btnVCertificat.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat.Image")));
            this.btnVCertificat.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnVCertificat.Location = new System.Drawing.Point(434, 133);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new System.Drawing.Size(25, 22);
            this.btnVCertificat.TabIndex = 10;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new System.EventHandler(this.btnVCertificat_Click);
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcbBanner.Image = ((System.Drawing.Image)(resources.GetObject("pcbBanner.Image")));
            this.pcbBanner.Location = new System.Drawing.Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new System.Drawing.Size(457, 60);
            this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pcbBanner.TabIndex = 7;
            this.pcbBanner.TabStop = false;
            // 
            // lblDispozitiv
            // 
            this.lblDispozitiv.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblDispozitiv.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblDispozitiv.ForeColor = System.Drawing.Color.DarkRed;
            this.lblDispozitiv.Location = new System.Drawing.Point(-1, 67);
            this.lblDispozitiv.Name = "lblDispozitiv";
            this.lblDispozitiv.Size = new System.Drawing.Size(60, 24);
            this.lblDispozitiv.TabIndex = 0;
            this.lblDispozitiv.Text = "Dispozitiv";
            this.lblDispozitiv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblDispozitiv, "Dispozitivul pe care se afla certificatul care se reinnoieste");
            this.lblDispozitiv.Click += new System.EventHandler(this.lblDispozitiv_Click);
            // 
            // cmbDispozitive
            // 
            this.cmbDispozitive.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbDispozitive.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbDispozitive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDispozitive.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbDispozitive.Location = new System.Drawing.Point(59, 67);
            this.cmbDispozitive.Name = "cmbDispozitive";
            this.cmbDispozitive.Size = new System.Drawing.Size(375, 24);
            this.cmbDispozitive.TabIndex = 3;
            this.Main_Tool_Tip.SetToolTip(this.cmbDispozitive, "Apasa pentru a selecta dispozitivul pe care se afla certificatul care se reinnoies" +
        "te");
            this.cmbDispozitive.SelectedIndexChanged += new System.EventHandler(this.cmbDispozitive_SelectedIndexChanged);
            // 
            // btnReincarcaDispozitive
            // 
            this.btnReincarcaDispozitive.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnReincarcaDispozitive.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnReincarcaDispozitive.Image = ((System.Drawing.Image)(resources.GetObject("btnReincarcaDispozitive.Image")));
            this.btnReincarcaDispozitive.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReincarcaDispozitive.Location = new System.Drawing.Point(433, 68);
            this.btnReincarcaDispozitive.Name = "btnReincarcaDispozitive";
            this.btnReincarcaDispozitive.Size = new System.Drawing.Size(25, 22);
            this.btnReincarcaDispozitive.TabIndex = 4;
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaDispozitive, "Apasa pentru a vedea certificatul selectat");
            this.btnReincarcaDispozitive.Click += new System.EventHandler(this.btnReincarcaDispozitive_Click);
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
            // FCertificate_Renewal
            // 
            this.AcceptButton = this.btnSemneaza;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnInchide;
            this.ClientSize = new System.Drawing.Size(482, 356);
            this.Controls.Add(this.grpMain);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(500, 400);
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "FCertificate_Renewal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Reinnoire certificat)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FCertificate_Renewal_FormClosed);
            this.Load += new System.EventHandler(this.FCertificate_Renewal_Load);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Fills the reader list once the form has loaded. Choosing a reader then drives the rest
        /// of the form through the selection handlers.
        /// </summary>
        private void FCertificate_Renewal_Load(Object Sender, EventArgs E)
        {
            LoadSCReadersList();
        }

        /// <summary>
        /// Application.Exit ends the whole message loop, so closing this form also closes any other
        /// open window of the application.
        /// </summary>
        private void btnInchide_Click(Object Sender, EventArgs E)
        {
            // Closes the whole application, not just this form.
            Application.Exit();
        }

        private void FCertificate_Renewal_KeyUp(Object Sender, KeyEventArgs E)
        {
            if (E.KeyCode.ToString() == "Menu")
                MenuKey = false;
        }

        private void FCertificate_Renewal_KeyDown(Object Sender, KeyEventArgs E)
        {
            if (E.KeyCode.ToString() == "Menu")
                MenuKey = true;

            if (MenuKey)
                switch (E.KeyCode.ToString())
                {
                    default:
                        break;
                }
        }

        private void FCertificate_Renewal_Closed(Object Sender, EventArgs E)
        {
            Application.Exit();
        }

        private void pcbBanner_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Loads rm for the Language setting and replaces the designer texts, tool tips and banner
        /// image with resources from it. It also fills the validity combo, because that combo's row
        /// texts come from rm too.
        /// </summary>
        private void InitializeLanguageManager()
        {
            rm = CApplication.InitializaLanguageManager(EasySign.Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());

            #region Apply language to components
            // The window title keeps a fixed prefix and adds the translated part in parentheses.
            this.Text = "EasySign (" + rm.GetString("Certificate_Renewal_Title") + ")";
            // The banner image is also a language resource, so it can differ between languages.
            pcbBanner.Image = ((Image)(rm.GetObject("pcbBanner")));
                        
            lblDispozitiv.Text = rm.GetString("lblDevice");
            this.Main_Tool_Tip.SetToolTip(this.lblDispozitiv, rm.GetString("ttlblDevice"));
            this.Main_Tool_Tip.SetToolTip(this.cmbDispozitive, rm.GetString("ttcmbDevice"));
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaDispozitive, rm.GetString("ttbtnRefreshDeviceList"));

            lblCertificat.Text = rm.GetString("lblCertificate");
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, rm.GetString("ttlblCertificate_Certificate_Renewal"));
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, rm.GetString("ttcmbCertificate_Certificate_Renewal"));            
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString("ttbtnVCertificate_Certificate_Renewal"));

            lblValabilitateCertificatReinnoit.Text = rm.GetString("lblRenewedCertificateValability");
            this.Main_Tool_Tip.SetToolTip(this.lblValabilitateCertificatReinnoit, rm.GetString("ttlblRenewedCertificateValability"));
            this.Main_Tool_Tip.SetToolTip(this.cmbValabilitateCertificatReinnoit, rm.GetString("ttcmbValabilitateCertificatReinnoit"));

            // This is the only place the validity list is filled; it has to run after rm is set,
            // since its row texts are read from rm.
            Load_Valabilities_List();

            chkGenerarePerecheDeChei.Text = rm.GetString("chkGenerarePerecheDeChei");
            // The agreement checkbox shows the same resource text that SignPDFFile writes as the
            // Reason of the PDF signature.
            chkUserAgreement.Text = rm.GetString("txtReasonForAgreementSigning");            
            lnkUserAgreement.Text = rm.GetString("tlnkUserAgreement");
            chkKeyGenerationHasBeenAlreadyDone.Text = rm.GetString("chkKeyGenerationHasBeenAlreadyDone");

            btnSemneaza.Text = rm.GetString("btnGenerate_Key_Pair");
            this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, rm.GetString("ttbtnGenerate_Key_Pair"));

            btnIncarca.Text = rm.GetString("btnLoad_Certificate");
            this.Main_Tool_Tip.SetToolTip(this.btnIncarca, rm.GetString("tbtnLoad_Certificate"));

            btnInchide.Text = rm.GetString("btnClose");
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, rm.GetString("ttbtnClose"));
            #endregion
        }

        /// <summary>
        /// Rebuilds the reader list from every module path, exactly as on load.
        /// </summary>
        private void btnReincarcaDispozitive_Click(object sender, EventArgs e)
        {
            LoadSCReadersList();
        }

        /// <summary>
        /// Opens each module in PKCS11DLL in turn, lists every slot that has a token present, and
        /// binds the result to cmbDispozitive. Each module is closed again before the next one is
        /// tried, so only the module index and slot index of a reader are kept. Any failure outside
        /// the per-module handling replaces the list with a single error row.
        /// </summary>
        private void LoadSCReadersList()
        {
            Cursor = System.Windows.Forms.Cursors.WaitCursor;

            TElPKCS11CertStorage tokenStorage = null;

            DataTable DT = null;

            try
            {
                // ID holds the slot index as text, Nume the slot description shown to the user,
                // and PKCS11 the index into PKCS11DLL.
                DT = new DataTable();
                DT.Columns.Add("ID", typeof(System.String));
                DT.Columns.Add("Nume", typeof(System.String));
                DT.Columns.Add("PKCS11", typeof(System.String));

                // The first blank row means no reader is chosen. All selection handlers test
                // SelectedIndex > 0, so this row must stay at index 0.
                DataRow DataRow = DT.NewRow();
                DataRow["ID"] = "";
                DataRow["Nume"] = "";
                DataRow["PKCS11"] = "";
                DT.Rows.Add(DataRow);

                Int32 Rows = 0;

                #region Load ALL readers from ALL PKCS11DLL

                for (int i = 0; i < PKCS11DLL.Length; i++)
                {
                    try
                    {
                        // A new storage and provider are made for each module, because one storage
                        // is bound to one DLL name.
                        tokenStorage = new TElPKCS11CertStorage();
                        tokenStorage.CryptoProvider = new TElPKCS11CryptoProvider();
                        tokenStorage.DLLName = PKCS11DLL[i];

                        log.Info("\nTry to load " + tokenStorage.DLLName + "\n");

                        // Open loads the module; a path with no file throws here and is handled by
                        // the per-module catch.
                        tokenStorage.Open();

                        try
                        {
                            if (tokenStorage.Module.SlotCount > 0)
                            {
                                for (int j = 0; j < tokenStorage.Module.SlotCount; j++)
                                {
                                    // Slots without a token are skipped, so an empty reader is not
                                    // listed and cannot be chosen.
                                    TElPKCS11SlotInfo slotInfo = tokenStorage.Module.get_Slot(j);
                                    if (slotInfo.TokenPresent)
                                    {
                                        DataRow readerRow = null;
                                        readerRow = DT.NewRow();
                                        // A reader is identified by two values: the slot index
                                        // within its module, and the module's index in PKCS11DLL.
                                        // Both are needed to open the same slot again later.
                                        readerRow["ID"] = j.ToString();
                                        readerRow["Nume"] = slotInfo.SlotDescription;
                                        // This index refers to the PKCS11DLL array, so reordering
                                        // that array changes which module a stored row points to.
                                        readerRow["PKCS11"] = i.ToString();
                                        DT.Rows.Add(readerRow);
                                        Rows++;
                                    }
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            // An error while reading the slots of a module that did open shows a
                            // dialog, and the loop still goes on to the next module.
                            using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                                fMessage.ShowDialog();

                            log.Error(E);
                        }
                    }
                    catch (Exception E)
                    {
                        // A module that is missing or fails to open is only logged, and the loop
                        // moves on to the next path.
                        log.Error("", E);
                    }
                    finally
                    {
                        // This runs for every module path, including ones that failed, so no
                        // module is left loaded between iterations.
                        TElPKCS11CryptoProvider CP = (TElPKCS11CryptoProvider)tokenStorage.CryptoProvider;
                        tokenStorage.Close();
                        tokenStorage.Dispose();
                        tokenStorage = null;
                        // The provider is disposed after the storage, through the reference taken
                        // before the storage was released and set to null.
                        CP.Dispose();
                    }
                }

                #endregion

                #region Bind to ComboBox

                // BeginUpdate and EndUpdate hold off redrawing while DataSource and the members
                // are set. Right after, a count of 2 means the blank row plus exactly one reader;
                // with two or more readers nothing is selected automatically.
                cmbDispozitive.BeginUpdate();
                cmbDispozitive.DataSource = DT;
                cmbDispozitive.DisplayMember = "Nume";
                cmbDispozitive.ValueMember = "ID";
                cmbDispozitive.EndUpdate();

                // Automatically select the first available reader
                if (cmbDispozitive.Items.Count == 2)
                    cmbDispozitive.SelectedIndex = 1;

                #endregion
            }
            catch (Exception E)
            {
                #region Display error

                // The error table has no PKCS11 column. Its only row is at index 0, so the
                // selection handlers leave every dependent control disabled.
                DT = new DataTable();
                DT.Columns.Add("ID", typeof(System.String));
                DT.Columns.Add("Nume", typeof(System.String));

                DataRow DataRow = DT.NewRow();
                DataRow["ID"] = "";
                // This error text is fixed and not taken from rm, so it does not follow the
                // language setting.
                DataRow["Nume"] = "Error loading readers list!";
                DT.Rows.Add(DataRow);

                cmbDispozitive.BeginUpdate();
                cmbDispozitive.DataSource = DT;
                cmbDispozitive.DisplayMember = "Nume";
                cmbDispozitive.ValueMember = "ID";
                cmbDispozitive.EndUpdate();

                log.Error(E);

                #endregion
            }
            finally
            {
                // The cursor is reset on success and on error alike.
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Copies every certificate from the token in the selected reader into a new memory
        /// storage, assigned through the ref parameter. The module comes from the selected row's
        /// PKCS11 column and the slot from SelectedValue, so a real reader (index above 0) must be
        /// selected. The token is closed again at the end, and only the certificate copies are
        /// kept. cmbDispozitive_SelectedIndexChanged passes the mcsCertificates field by reference,
        /// so the parameter and the field name the same storage.
        /// </summary>
        public void Incarca_Lista_Certificate(ref TElMemoryCertStorage mcsCertificate)
        {
            Cursor = System.Windows.Forms.Cursors.WaitCursor;

            TElPKCS11CertStorage tokenStorage = null;
            TElPKCS11SessionInfo sessInf = null;
            try
            {
                #region Dispose current temporary certs storage

                // The storage from the previous device is released before a new one is built for
                // the current device.
                if (mcsCertificate != null)
                    try 
	                 {
                        mcsCertificates.Dispose();
                        mcsCertificates = null;
                    }
                    catch 
	                 {
                    }

                #endregion

                // The new storage is assigned before the token is opened, so after a failure the
                // caller gets an empty or partly filled list, not the old one.
                mcsCertificate = new TElMemoryCertStorage();

                tokenStorage = new TElPKCS11CertStorage();
                TElPKCS11CryptoProvider CP = new TElPKCS11CryptoProvider();
                tokenStorage.CryptoProvider = CP;
                // The row is read by SelectedIndex from the bound DataTable, because the combo's
                // value member is the slot ID, not the module index.
                tokenStorage.DLLName = PKCS11DLL[int.Parse(((DataTable)cmbDispozitive.DataSource).Rows[cmbDispozitive.SelectedIndex]["PKCS11"].ToString())];
                // For this module the algorithm list reported by the token is ignored.
                if (tokenStorage.DLLName.Contains("gtop11dotnet"))
                    ((TElPKCS11CryptoProviderOptions)CP.Options).IgnoreReportedSupportedAlgorithms = true;

                tokenStorage.Open();

                // The session is opened with true, which is enough to read the certificates from
                // the token.
                sessInf = tokenStorage.OpenSession(Int32.Parse(cmbDispozitive.SelectedValue.ToString()), true);

                #region Load possible available certificates from token

                // Certificates are added with false as the second argument, the flag that
                // SignPDFFile sets to true for the signer certificate.
                for (int i = 0; i < tokenStorage.Count; i++)
                    mcsCertificate.Add(tokenStorage.get_Certificates(i), false);

                #endregion

                return;
            }
            catch (Exception E)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(E);
            }
            finally
            {
                #region Close token

                try
                {
                    if (sessInf != null)
                        sessInf.Logout();
                }
                catch
                {
                }

                try
                {
                    if (tokenStorage != null)
                    {
                        tokenStorage.Close();
                        tokenStorage.CryptoProvider.Dispose();
                        tokenStorage.CryptoProvider = null;
                        tokenStorage = null;
                    }
                }
                catch
                {
                }

                #endregion

                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds cmbCertificate from the given storage. Each row shows a padded subject CN
        /// followed by an issuer name, and stores the certificate's position in the storage. Only
        /// certificates that have not expired and can sign are listed, but a leading blank row with
        /// value -1 is always there.
        /// </summary>
        private void Load_Certificates_List(TElMemoryCertStorage ListaCertificateDispozitiv)
        {
            #region Cancel previous binds
            // The old binding is removed first, since WinForms does not allow Items.Clear while a
            // DataSource is set.
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();
            #endregion

            DataTable DT = new DataTable();
            DT.Columns.Add("Text", typeof(System.String));
            DT.Columns.Add("Value", typeof(System.Int32));
            DT.Columns.Add("Selected", typeof(System.Boolean));

            try
            {
                #region Prepare DataTable
                DataRow dataRow = DT.NewRow();
                dataRow["Text"] = "";
                // The leading blank row has the value -1. btnVCertificat_Click treats -1 as no
                // selection, and the selection handlers treat index 0 as no selection.
                dataRow["Value"] = -1;
                dataRow["Selected"] = false;
                DT.Rows.Add(dataRow);

                if (ListaCertificateDispozitiv.Count > 0)
                {
                    for (int i = 0; i < ListaCertificateDispozitiv.Count; i++)
                    {
                        TElX509Certificate Certificat = ListaCertificateDispozitiv.get_Certificates(i);
                        DataRow certificateRow = DT.NewRow();

                        certificateRow["Text"] = "Unknown";
                        certificateRow["Text"] = Certificat.SubjectName.CommonName;

                        // The subject CN is made exactly 20 characters wide so the issuer starts
                        // in the same column in the monospaced combo. For example, a 25-character
                        // CN becomes 17 characters plus "...", and an 8-character CN gets 12
                        // spaces added.
                        if (certificateRow["Text"].ToString().Length > 20)
                            certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 20 - 3) + "...";
                        else
                            for (int j = certificateRow["Text"].ToString().Length; j < 20; j++)
                                certificateRow["Text"] += " ";

                        // When the issuer has no CN, its organization unit is shown in the second
                        // column instead.
                        if (!Certificat.IssuerName.CommonName.Equals(""))
                            certificateRow["Text"] += Certificat.IssuerName.CommonName;
                        else
                            certificateRow["Text"] += Certificat.IssuerName.OrganizationUnit;

                        // The whole line is capped at 50 characters, with the last 3 replaced by
                        // "...".
                        if (certificateRow["Text"].ToString().Length > 50)
                            certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 50 - 3) + "...";

                        // Value is the index i in the storage, not the row number. For example, if
                        // certificate 1 is filtered out, the rows hold -1, 0 and 2. ValidTo is
                        // compared with the current UTC time, so a certificate that has expired by
                        // now is left out.
                        certificateRow["Value"] = i;

                        // do only if the certificate is valid
                        if (((Certificat.ValidTo > DateTime.Now.ToUniversalTime()) && (Certificat.CanSign)))
                            DT.Rows.Add(certificateRow);
                    }
                }
                #endregion

                #region Bind DataTable to ComboBox
                cmbCertificate.BeginUpdate();
                cmbCertificate.DataSource = null;
                cmbCertificate.Items.Clear();
                cmbCertificate.DataSource = DT;
                cmbCertificate.DisplayMember = "Text";
                cmbCertificate.ValueMember = "Value";
                cmbCertificate.EndUpdate();
                #endregion
            }
            catch (Exception E)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                // The error row is added to the local table after binding. It only appears in the
                // combo if binding already took place before the exception.
                DataRow errorRow = DT.NewRow();
                errorRow["Text"] = rm.GetString("Error_Load_List");
                errorRow["Value"] = -1;
                errorRow["Selected"] = false;
                DT.Rows.Add(errorRow);

                log.Error("", E);
            }
        }
        
        /// <summary>
        /// Binds the validity combo to a blank row and three code rows, whose display texts come
        /// from rm. The blank row at index 0 keeps the agreement controls disabled until a real
        /// validity is chosen.
        /// </summary>
        private void Load_Valabilities_List()
        {
            #region Cancel previous binds
            cmbValabilitateCertificatReinnoit.DataSource = null;
            cmbValabilitateCertificatReinnoit.Items.Clear();
            #endregion

            DataTable DT = new DataTable();
            DT.Columns.Add("Text", typeof(System.String));
            DT.Columns.Add("Value", typeof(System.String));

            try
            {
                #region Prepare DataTable

                DataRow drVoid = DT.NewRow();
                drVoid["Text"] = "";
                drVoid["Value"] = "";
                DT.Rows.Add(drVoid);

                DataRow dr1Year = DT.NewRow();
                dr1Year["Text"] = rm.GetString("txt1Year");
                // The Value strings are sent as they are to RegisterRenewalRequest; only the
                // display text is translated.
                dr1Year["Value"] = "CC_D_1y";
                DT.Rows.Add(dr1Year);

                DataRow dr2Year = DT.NewRow();
                dr2Year["Text"] = rm.GetString("txt2Year");
                dr2Year["Value"] = "CC_D_2y";
                DT.Rows.Add(dr2Year);

                DataRow dr3Year = DT.NewRow();
                dr3Year["Text"] = rm.GetString("txt3Year");
                dr3Year["Value"] = "CC_D_3y";
                DT.Rows.Add(dr3Year);
                
                #endregion

                #region Bind DataTable to ComboBox
                cmbValabilitateCertificatReinnoit.BeginUpdate();
                cmbValabilitateCertificatReinnoit.DataSource = null;
                cmbValabilitateCertificatReinnoit.Items.Clear();
                cmbValabilitateCertificatReinnoit.DataSource = DT;
                cmbValabilitateCertificatReinnoit.DisplayMember = "Text";
                cmbValabilitateCertificatReinnoit.ValueMember = "Value";
                cmbValabilitateCertificatReinnoit.EndUpdate();
                #endregion
            }
            catch (Exception E)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error("", E);
            }
        }
        
        /// <summary>
        /// Shows the certificate selected in cmbCertificate in an FCertificate dialog. The combo
        /// value is used as a position in mcsCertificates, the same storage the list was built
        /// from.
        /// </summary>
        private void btnVCertificat_Click(object sender, EventArgs e)
        {
            TElX509Certificate Cert = null;

            try
            {
                // -1 is the value of the blank first row from Load_Certificates_List and of the
                // error row.
                if (cmbCertificate.SelectedValue.ToString() != "-1")
                {   //Scot certificatul selectat
                    Cert = mcsCertificates.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));
                    if (Cert != null) //Daca exista certificatul il vizualizez
                    {
                        FCertificate showCertificate = new FCertificate(_ApplicationData, Cert, this);
                        showCertificate.ShowDialog();
                    }
                    else //Daca nu il vizualizez
                    {
                        using (FMessage fMessage = new FMessage(rm.GetString("Missing_Certificate"), "Accepta"))
                            fMessage.ShowDialog();
                    }
                }
                else //Nu a fost selectat nici un certificat
                {
                    using (FMessage fMessage = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta"))
                        fMessage.ShowDialog();
                }
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Signs a temporary copy of the PDF at Fisier_Intrare with ACertificate as a PAdES
        /// signature, and returns the signed bytes through Content. The signer and its issuer chain
        /// go into a memory storage for the security handler. Chain validation during signing is
        /// set up by handler_OnCertValidatorPrepared, using the CRL store made here. The method
        /// returns true only when the document was saved with the signature and the file was read
        /// back.
        /// </summary>
        private bool SignPDFFile(string Fisier_Intrare, TElX509Certificate ACertificate, string PDF_Widget_Background_Image, ref byte[] Content)
        {
            log.Info("Start signing process of the PDF file.\r\n");

            TElPDFDocument pdfDocument = new TElPDFDocument();
            TElPDFAdvancedPublicKeySecurityHandler handler = new TElPDFAdvancedPublicKeySecurityHandler();
            // This storage holds the signer and its issuers and becomes the handler's CertStorage.
            // It is disposed in the outer finally block.
            TElMemoryCertStorage storage = new TElMemoryCertStorage();
            // A new, empty CRL store is made for each signing. handler_OnCertValidatorPrepared
            // hands it to the validator, and it is disposed in the finally block below.
            KnownCRLs = new TElMemoryCRLStorage();

            FileStream fileMain = null;
            // The extension is appended to the name of the temporary file that GetTempFileName has
            // just created, and that empty file is deleted. The file signed and later deleted is
            // this new ".pdf" path.
            String Temp_File_For_Open_Signing = System.IO.Path.GetTempFileName();
            File.Delete(Temp_File_For_Open_Signing);
            Temp_File_For_Open_Signing += ".pdf";

            #region Sign

            // The success flag passes through the nested blocks. It becomes true only after every
            // signature setting has been applied, and it is set back to false by any later error.
            Boolean session_Goods = false;

            try
            {
                // The agreement is signed on a copy, so the PDF in Application Files is never
                // changed.
                File.Copy(Fisier_Intrare, Temp_File_For_Open_Signing, true);
                // The copy is opened read-write, because the signature is written back into this
                // same file when the document is closed.
                fileMain = new FileStream(Temp_File_For_Open_Signing, FileMode.Open, FileAccess.ReadWrite);

                try
                {
                    pdfDocument.Open(fileMain);
                    #region Sign

                    try
                    {
                        // An encrypted PDF is refused before a signature is added.
                        if (pdfDocument.Encrypted)
                            throw new Exception("Documentul este criptat si nu poate fi semnat!");

                        pdfDocument.AssemblyOptions = 2;

                        // AddSignature returns the index of the new signature, which is then used
                        // to fetch the signature object to configure.
                        int signatureIndex = pdfDocument.AddSignature();
                        TElPDFSignature pdfSignature = pdfDocument.get_Signatures(signatureIndex);

                        pdfSignature.Handler = handler;
                        pdfSignature.AuthorName = "";
                        // Local time is stored as the signing time, and the widget text below
                        // shows it again.
                        pdfSignature.SigningTime = System.DateTime.Now;
                        pdfSignature.Reason = rm.GetString("txtReasonForAgreementSigning");

                        #region Invisible

                        // With Invisible false, the signature gets the visible widget set up in
                        // the Size region.
                        pdfSignature.Invisible = false;

                        #endregion

                        // The storage is cleared so it holds only this signer and the issuers
                        // added next.
                        storage.Clear();
                        // Only the signer certificate is added with its private key flag. The
                        // issuer certificates below are added without it.
                        storage.Add(ACertificate, true);

                        // The issuers come from PKCS7_Helper, so the chain embedded in the
                        // signature is whatever it finds for ACertificate.
                        TElMemoryCertStorage IssuersCertificates = PKCS7_Helper.GetIssuersCertificates(ACertificate);

                        for (Int32 i = 0; i < IssuersCertificates.Count; i++)
                        {
                            TElX509Certificate chainCert = IssuersCertificates.get_Certificates(i);
                            storage.Add(chainCert, false);
                            // Each issuer certificate is disposed straight after it is added to
                            // the storage.
                            chainCert.Dispose();
                            chainCert = null;
                        }

                        handler.CertStorage = storage;
                        // The handler is set for an enhanced PAdES signature.
                        // AutoCollectRevocationInfo lets it gather revocation data through the
                        // validator that handler_OnCertValidatorPrepared sets up.
                        handler.PAdESSignatureType = TSBPAdESSignatureType.pastEnhanced;
                        handler.PAdESOptions = 7;
                        handler.AutoCollectRevocationInfo = true;
                        // Chain validation errors are not ignored, so an invalid chain makes
                        // signing fail and the method return false.
                        handler.IgnoreChainValidationErrors = false;
                        handler.DSSRevocationInfo.Clear();
                        handler.CustomName = "EasySign";
                        // SHA-256 is the digest for the document signature; GenerateKeyPair sets
                        // the same hash for the new key's request.
                        handler.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
                        // The event is attached to this handler only, so the validator it prepares
                        // gets the trust roots, the CRL store and the logging from
                        // handler_OnCertValidatorPrepared.
                        handler.OnCertValidatorPrepared += new SBPAdES.TSBPDFCertValidatorPreparedEvent(handler_OnCertValidatorPrepared);
                        handler.IgnoreTimestampFailure = false;

                        #region Size

						// AutoText is off and the caption fields are emptied, so the widget shows
						// only the custom lines added below.
						pdfSignature.WidgetProps.AutoText = false;
						pdfSignature.WidgetProps.AlgorithmCaption = "";
                        pdfSignature.WidgetProps.AutoFontSize = false;
                        pdfSignature.WidgetProps.TimestampFontSize = 10;
                        pdfSignature.WidgetProps.SectionTextFontSize = 7;
                        pdfSignature.WidgetProps.SectionTitleFontSize = 10;
						pdfSignature.WidgetProps.TitleFontSize = 10;
						pdfSignature.WidgetProps.SignerCaption = "";
                        // The built-in timestamp line is hidden; the time appears as the last
                        // custom line instead.
                        pdfSignature.WidgetProps.ShowTimestamp = false;
                        // The text lines are placed 5 units apart, going down from 60 to 35.
                        pdfSignature.WidgetProps.CustomText.Add("Digitally signed by", 1.0, 60.0, 4.0);
                        pdfSignature.WidgetProps.CustomText.Add(ACertificate.SubjectName.CommonName, 1.0, 55.0, 4.0);
                        pdfSignature.WidgetProps.CustomText.Add(ACertificate.SubjectName.Country, 1.0, 50.0, 4.0);
                        try
                        {
                            // The organization is first read raw from the subject RDN under the
                            // organizationName OID and decoded as ASCII. If that read throws,
                            // SubjectName.Organization is used on the same line instead.
                            pdfSignature.WidgetProps.CustomText.Add(System.Text.Encoding.ASCII.GetString(ACertificate.SubjectRDN.get_Values(ACertificate.SubjectRDN.IndexOf(SBStrUtils.__Global.StrToOID("2.5.4.10")))), 1.0, 45.0, 4.0);
                        }
                        catch
                        {
                            pdfSignature.WidgetProps.CustomText.Add(ACertificate.SubjectName.Organization, 1.0, 45.0, 4.0);
                        }
                        pdfSignature.WidgetProps.CustomText.Add(ACertificate.SubjectName.OrganizationUnit, 1.0, 40.0, 4.0);
                        pdfSignature.WidgetProps.CustomText.Add(pdfSignature.SigningTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"), 1.0, 35.0, 4.0);

                        // With AutoSize off, the Width and Height set below are used as given.
                        pdfSignature.WidgetProps.AutoSize = false;
                        pdfSignature.WidgetProps.AutoPos = true;
						pdfSignature.WidgetProps.Height = 75;
						pdfSignature.WidgetProps.Width = 150;
						pdfSignature.WidgetProps.OffsetX = 300;
						pdfSignature.WidgetProps.OffsetY = 800;
						pdfSignature.WidgetProps.Background.Height = 250;
                        pdfSignature.WidgetProps.Background.Width = 500;

                        #endregion

                        #region Background

                        pdfSignature.WidgetProps.BackgroundStyle = SBPDF.TSBPDFWidgetBackgroundStyle.pbsNoBackground;

                        #endregion

                        // This is set last, so any exception thrown during setup makes Close below
                        // discard the signature instead of saving it.
                        session_Goods = true;
                    }
                    finally
                    {
                        // The document is saved with the signature only when session_Goods is
                        // true.
                        pdfDocument.Close(session_Goods);
                    }

                    #endregion
                }
                finally
                {
                    // The stream is closed only after pdfDocument.Close, so the document can still
                    // write the signature through it first.
                    fileMain.Close();
                }
            }
            catch (Exception Ex)
            {
                // Any exception from copying, opening or signing ends here. The temporary file is
                // then deleted below, and false is returned.
                session_Goods = false;

                log.Error(Ex);
            }
            finally
            {
                try
                {
                    // Each cleanup step has its own try, so a failing disposal does not skip the
                    // ones after it.
                    if (fileMain != null)
                    {
                        fileMain.Dispose();
                        fileMain = null;
                    }
                }
                catch
                {
                }
                
                try
                {
                    if (storage != null)
                    {
                        storage.Dispose();
                        storage = null;
                    }
                }
                catch
                {
                }

                try
                {
                    if (pdfDocument != null)
                    {
                        pdfDocument.Dispose();
                        pdfDocument = null;
                    }
                }
                catch
                {
                }

                try
                {
                    // Clearing KnownCRLs here ends the time during which
                    // handler_OnCertValidatorPrepared can pass it on.
                    if (KnownCRLs != null)
                    {
                        KnownCRLs.Dispose();
                        KnownCRLs = null;
                    }
                }
                catch
                {
                }
            }

            #endregion

            // Read signed content
            if (session_Goods)
            {
                try
                {
                    // After Close has saved the signature, the temporary file holds the signed
                    // PDF. It is read into Content and then deleted.
                    Content = File.ReadAllBytes(Temp_File_For_Open_Signing);

                    try
                    {
                        File.Delete(Temp_File_For_Open_Signing);
                    }
                    catch
                    {
                    }
                }
                catch (Exception Ex)
                {
                    // A failure while reading the file back makes the result false, even though
                    // the PDF was signed.
                    session_Goods = false;

                    log.Error(Ex);
                }
            }
            else
            {
                try
                {
                    File.Delete(Temp_File_For_Open_Signing);
                }
                catch
                {
                }
            }

            log.Info("End signing process of the PDF file.\r\n");
            return session_Goods;
        }

        /// <summary>
        /// Runs when the PAdES handler has built its certificate validator. It sets that validator
        /// up the same way btnSemneaza_Click_1 sets up its own: trusted roots from the Windows ROOT
        /// store, the CRLs in KnownCRLs, the revocation method chosen in the settings, and the
        /// logging handlers below.
        /// </summary>
        public void handler_OnCertValidatorPrepared(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert)
        {
            // The Windows ROOT system store supplies the trusted anchors that the signer's chain
            // must end in.
            TElWinCertStorage storage = new TElWinCertStorage();
            storage.SystemStores.Add("ROOT");
            CertValidator.AddTrustedCertificates(storage);

            // This event fires only while SignPDFFile is running, so KnownCRLs refers to the store
            // that SignPDFFile made for this signing.
            CertValidator.AddKnownCRLs(KnownCRLs);

            log.Info("Starting validation of the certificate: " + Cert.SubjectRDN.SaveToDNString() + " / " + Cert.IssuerRDN.SaveToDNString());

            // If both settings are on, CRL checking wins. If neither is on, the validator keeps
            // its own defaults, but a revocation check is still required by the line after this
            // block.
            if (EasySign.Properties.Settings.Default.Certificate_Validation_Method_CRL)
            {
                CertValidator.CheckOCSP = false;
                CertValidator.CheckCRL = true;

                CertValidator.MandatoryOCSPCheck = false;
                CertValidator.MandatoryCRLCheck = true;

            }
            else if (EasySign.Properties.Settings.Default.Certificate_Validation_Method_OCSP)
            {
                CertValidator.CheckOCSP = true;
                CertValidator.CheckCRL = false;

                CertValidator.MandatoryOCSPCheck = true;
                CertValidator.MandatoryCRLCheck = false;
            }

            CertValidator.MandatoryRevocationCheck = true;

            CertValidator.UseSystemStorages = true;
            // All error and logging handlers are attached each time the event fires, so every
            // validator the handler prepares writes the same log lines.
            CertValidator.OnOCSPError += CertValidator_OnOCSPError;
            CertValidator.OnCRLError += CertValidator_OnCRLError;
            

            CertValidator.OnAfterCertificateValidation += validator_OnAfterCertificateValidation;
            CertValidator.OnAfterCRLUse += validator_OnAfterCRLUse;
            CertValidator.OnAfterOCSPResponseUse += validator_OnAfterOCSPResponseUse;
            CertValidator.OnBeforeCertificateValidation += validator_OnBeforeCertificateValidation;
            CertValidator.OnBeforeCRLRetrieverUse += validator_OnBeforeCRLRetrieverUse;
            CertValidator.OnBeforeOCSPClientUse += validator_OnBeforeOCSPClientUse;
            CertValidator.OnCACertificateNeeded += validator_OnCACertificateNeeded;
            CertValidator.OnCRLNeeded += validator_OnCRLNeeded;
            CertValidator.OnCRLRetrieved += validator_OnCRLRetrieved;
        }

        /// <summary>
        /// Logs an OCSP failure with the certificate's subject and issuer DNs, the responder
        /// location and the error code. It changes nothing in validation, and any error while
        /// logging is swallowed.
        /// </summary>
        private void CertValidator_OnOCSPError(object Sender, TElX509Certificate Certificate, String Location, SBOCSPClient.TElOCSPClient Client, int ErrorCode)
        {
            
            try
            {
                log.Info("Encountered OCSP error when validating certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / " + Certificate.IssuerRDN.SaveToDNString() + ", location: " + Location + ", error: " + ErrorCode.ToString());
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Logs a CRL failure with the same details as the OCSP error handler; validation is not
        /// changed.
        /// </summary>
        private void CertValidator_OnCRLError(object Sender, TElX509Certificate Certificate, String Location, TElCustomCRLRetriever Retriever, int ErrorCode)
        {
            try
            {
                log.Info("Encountered CRL error when validating certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / " + Certificate.IssuerRDN.SaveToDNString() + ", location: " + Location + ", error: " + ErrorCode.ToString());
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Turns the validator's Reason bit mask into comma-separated text for the log. It tests
        /// the bits for 1 up to 2048 in ascending order, and a bit above 2048 adds nothing.
        /// </summary>
        private string ReasonToString(int reason)
        {
            string s = "";
            // Each set bit adds one text. For example, a reason of 40 (8 + 32) gives
            // "expired,unknown CA", and 0 gives an empty string.
            if ((reason & 1) != 0)
                s += "bad data,";
            if ((reason & 2) != 0)
                s += "revoked,";
            if ((reason & 4) != 0)
                s += "yet not valid,";
            if ((reason & 8) != 0)
                s += "expired,";
            if ((reason & 16) != 0)
                s += "invalid sign.,";
            if ((reason & 32) != 0)
                s += "unknown CA,";
            if ((reason & 64) != 0)
                s += "CA unauthorized,";
            if ((reason & 128) != 0)
                s += "CRL not verified,";
            if ((reason & 256) != 0)
                s += "OCSP not verified,";
            if ((reason & 512) != 0)
                s += "identity mismatch,";
            if ((reason & 1024) != 0)
                s += "no key usage,";
            if ((reason & 2048) != 0)
                s += "blocked,";
            // Removes the trailing comma left by the last text that was added.
            if (s.Length > 0)
                s = s.Remove(s.Length - 1, 1);
            return s;
        }

        /// <summary>
        /// Maps a validity value to a short word for the log; any value not listed gives an empty
        /// string.
        /// </summary>
        private string ValidityToString(TSBCertificateValidity validity)
        {
            string s;
            switch (validity)
            {
                case TSBCertificateValidity.cvOk:
                    s = "valid";
                    break;
                case TSBCertificateValidity.cvSelfSigned:
                    s = "self signed";
                    break;
                case TSBCertificateValidity.cvInvalid:
                    s = "invalid";
                    break;
                case TSBCertificateValidity.cvStorageError:
                    s = "storage error";
                    break;
                case TSBCertificateValidity.cvChainUnvalidated:
                    s = "chain unvalidated";
                    break;
                default:
                    s = "";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Logs one line for each certificate checked: its CN, its storage name if it has one, the
        /// CA's CN or "self-signed" when there is no CA, and the validity and reasons. Validity,
        /// Reason and DoContinue are ref parameters but are left unchanged, so the validator's own
        /// decision stands.
        /// </summary>
        private void validator_OnAfterCertificateValidation(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TSBCertificateValidity Validity, ref Int32 Reason, ref Boolean DoContinue)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " AfterCertificateValidation:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                if (CACertificate != null)
                    s = s + ", root CN=" + CACertificate.SubjectName.CommonName;
                else
                    s += ", root CN=self-signed";
                s = s + ", validity=" + ValidityToString(Validity);
                string r = ReasonToString(Reason);
                if (r.Length > 0)
                    s = s + ", reason=" + r;
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs which CRL was applied to a certificate. The heading text is the same as in
        /// validator_OnAfterCertificateValidation, and the line ends with the CRL's own check
        /// against the CA.
        /// </summary>
        private void validator_OnAfterCRLUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, SBCRL.TElAbstractCRL CRL)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " AfterCertificateValidation:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                if (CACertificate != null)
                    s = s + ", root CN=" + CACertificate.SubjectName.CommonName;
                else
                    s += ", root CN=self-signed";
                // This runs CRL.Validate against the CA certificate only to log the result.
                s = s + ", validity=" + CRL.Validate(CACertificate).ToString();
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs the OCSP response used for a certificate, with the result of the response's own
        /// signature check turned into a word.
        /// </summary>
        private void validator_OnAfterOCSPResponseUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, SBOCSPClient.TElOCSPResponse Response)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " OnAfterOCSPResponseUse:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                if (CACertificate != null)
                    s = s + ", root CN=" + CACertificate.SubjectName.CommonName;
                else
                    s += ", root CN=self-signed";
                // Validity values not named here add nothing to the log line.
                switch (Response.Validate())
                {
                    case TSBCMSSignatureValidity.csvValid:
                        s += ", validity=valid";
                        break;
                    case TSBCMSSignatureValidity.csvInvalid:
                        s += ", validity=invalid";
                        break;
                    case TSBCMSSignatureValidity.csvSignerNotFound:
                        s += ", validity=signer not found";
                        break;
                    case TSBCMSSignatureValidity.csvGeneralFailure:
                        s += ", validity=general failure";
                        break;
                }
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs each certificate before it is checked. Here the parameters come in the order
        /// CACertificate, Certificate, unlike the other handlers.
        /// </summary>
        private void validator_OnBeforeCertificateValidation(Object Sender, TElX509Certificate CACertificate, TElX509Certificate Certificate)
        {
            try
            {
                string s = "";
                // Returns without logging when there is no certificate.
                if (Certificate == null)
                    return;
                s = s + DateTime.Now.ToString() + " BeforeCertificateValidation:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs the CRL location before a retriever is used; Retriever is left as the validator
        /// chose it.
        /// </summary>
        private void validator_OnBeforeCRLRetrieverUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, SBX509Ext.TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " BeforeCRLRetrieverUse:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                s = s + ", location=" + Location;
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs the OCSP responder location before the client is used; OCSPClient is left as the
        /// validator chose it.
        /// </summary>
        private void validator_OnBeforeOCSPClientUse(Object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, string OCSPLocation, ref SBOCSPClient.TElOCSPClient OCSPClient)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " BeforeOCSPClientUse:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                s = s + ", location=" + OCSPLocation;
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only logs that an issuer certificate was not found; CACertificate is not set here.
        /// </summary>
        private void validator_OnCACertificateNeeded(object Sender, TElX509Certificate Certificate, ref TElX509Certificate CACertificate)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " CACertificateNeeded:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                s += ", CA certificate missing";
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only logs that a CRL was needed; no storage is handed back through CRLs.
        /// </summary>
        private void validator_OnCRLNeeded(Object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " CRLNeeded:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                s += ", CRL missing";
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs each CRL that was downloaded, with its location.
        /// </summary>
        private void validator_OnCRLRetrieved(Object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, SBX509Ext.TSBGeneralName NameType, string Location, SBCRL.TElAbstractCRL CRL)
        {
            try
            {
                string s = "";
                s = s + DateTime.Now.ToString() + " CRLRetrieved:\r\n";
                s = s + "CN=" + Certificate.SubjectName.CommonName;
                if (Certificate.StorageName != null && Certificate.StorageName.Length > 0)
                    s = s + ", storage=" + Certificate.StorageName;
                s = s + ", location=" + Location;
                s += ", retrieved successfully";
                log.Info(s + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the renewal request. It asks for the PIN, logs in to the token and validates the
        /// selected certificate, and requires it to be within 30 days of expiry. It then signs the
        /// agreement PDF with that certificate and, through the request service, checks that the
        /// request is new. Finally it generates a new key pair on the token and registers the
        /// PKCS#10 request with the signed agreement and the chosen validity. Each step runs only
        /// if the one before succeeded, and every exit passes through the finally block, which
        /// releases the validator, session, token provider, certificate and store.
        /// </summary>
        private void btnSemneaza_Click_1(object sender, EventArgs e)
        {
            TElPKCS11CertStorage tokenStorage = null;
            TElPKCS11SessionInfo sessInf = null;
            TElX509Certificate Cert = null;
            TElX509CertificateValidator validator = null;

            // Receives the signed agreement bytes from SignPDFFile; they are sent to the service
            // together with the request.
            byte[] Signed_Content = null;

            // Both are filled by GenerateKeyPair: the new key's ID and the Base64 PKCS#10 request.
            String Key_ID = "";
            string Certificate_Request_BASE64 = null;

            // The store is opened only after the agreement is signed; the finally block closes it
            // if it was opened.
            System.Security.Cryptography.X509Certificates.X509Store Store = null;

            Cursor = System.Windows.Forms.Cursors.WaitCursor;

            try
            {
                #region Get PIN code

                string PIN = "";
                // The PIN is asked for before the token is opened, and that single PIN is used for
                // every login in this handler.
                using (FMessage fMessage = new FMessage(rm.GetString("Insert_PIN"), "Accepta/Renunta", "TextBox",true))
                {
                    // Only OK takes the typed text; any other dialog result leaves PIN empty.
                    if (fMessage.ShowDialog() == DialogResult.OK)
                        PIN = fMessage.InputText;
                }

                // The form is repainted after the dialog closes and before the slow token work
                // starts.
                this.Refresh();
                Cursor = System.Windows.Forms.Cursors.WaitCursor;

                // An empty PIN, including a cancelled dialog, stops the process before the token
                // is opened.
                if (PIN.Equals(""))
                {
                    Cursor = System.Windows.Forms.Cursors.Default;
                    return;
                }

                #endregion

                #region Load token

                tokenStorage = new TElPKCS11CertStorage();
                TElPKCS11CryptoProvider CP = new TElPKCS11CryptoProvider();
                tokenStorage.CryptoProvider = CP;
                // The module and slot come from the reader row chosen in cmbDispozitive, in the
                // same way as in Incarca_Lista_Certificate.
                tokenStorage.DLLName =
                        PKCS11DLL[int.Parse(((DataTable)cmbDispozitive.DataSource).Rows[cmbDispozitive.SelectedIndex]["PKCS11"].ToString())];

                if (tokenStorage.DLLName.Contains("gtop11dotnet"))
                    ((TElPKCS11CryptoProviderOptions)CP.Options).IgnoreReportedSupportedAlgorithms = true;

                tokenStorage.Open();
                // The second argument is false here, unlike the listing in
                // Incarca_Lista_Certificate. This session generates keys and rewrites labels, so
                // it needs write access.
                sessInf = tokenStorage.OpenSession(Int32.Parse(cmbDispozitive.SelectedValue.ToString()), false);
                // A wrong PIN throws here and ends in the general error dialog, before anything on
                // the token has been changed.
                sessInf.Login(CKU_USER, PIN);

                // The combo value is the certificate's position in the token storage when the list
                // was loaded. This relies on the token's certificate order being unchanged since
                // the device was selected.
                Cert = tokenStorage.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));

                #endregion

                #region Validare certificat ce se reinnoieste

                log.Info("Start validation process of the certificate for which renewal has been demanded.\r\n");

                // Validity starts as cvInvalid, so it becomes cvOk only if Validate sets it.
                TSBCertificateValidity Validity = TSBCertificateValidity.cvInvalid;
                Int32 Reason = 0;
                // This validator is separate from the one the PAdES handler builds later inside
                // SignPDFFile, and it is disposed in the finally block.
                validator = new TElX509CertificateValidator();

                log.Info("Starting validation of the certificate: " + Cert.SubjectRDN.SaveToDNString() + " / " + Cert.IssuerRDN.SaveToDNString());

                #region Select Certificate Validation Method

                // This uses the same rule as handler_OnCertValidatorPrepared: CRL checking wins if
                // both settings are on.
                if (EasySign.Properties.Settings.Default.Certificate_Validation_Method_CRL)
                {
                    validator.CheckOCSP = false;
                    validator.CheckCRL = true;

                    validator.MandatoryOCSPCheck = false;
                    validator.MandatoryCRLCheck = true;
                }
                else if (EasySign.Properties.Settings.Default.Certificate_Validation_Method_OCSP)
                {
                    validator.CheckOCSP = true;
                    validator.CheckCRL = false;

                    validator.MandatoryOCSPCheck = true;
                    validator.MandatoryCRLCheck = false;
                }

                #endregion

                validator.MandatoryRevocationCheck = true;

                validator.UseSystemStorages = true;

                TElWinCertStorage storage = new TElWinCertStorage();
                storage.SystemStores.Add("ROOT");
                // Trusted roots come from the Windows ROOT store, as in
                // handler_OnCertValidatorPrepared.
                validator.AddTrustedCertificates(storage);

                // KnownCRLs is only set while SignPDFFile runs and is cleared when it ends, so
                // here it holds whatever that field refers to at the time of the call.
                validator.AddKnownCRLs(KnownCRLs);

                #region Attach validator events

                validator.OnOCSPError += CertValidator_OnOCSPError;
                validator.OnCRLError += CertValidator_OnCRLError;
                validator.OnAfterCertificateValidation += validator_OnAfterCertificateValidation;
                validator.OnAfterCRLUse += validator_OnAfterCRLUse;
                validator.OnAfterOCSPResponseUse += validator_OnAfterOCSPResponseUse;
                validator.OnBeforeCertificateValidation += validator_OnBeforeCertificateValidation;
                validator.OnBeforeCRLRetrieverUse += validator_OnBeforeCRLRetrieverUse;
                validator.OnBeforeOCSPClientUse += validator_OnBeforeOCSPClientUse;
                validator.OnCACertificateNeeded += validator_OnCACertificateNeeded;
                validator.OnCRLNeeded += validator_OnCRLNeeded;
                validator.OnCRLRetrieved += validator_OnCRLRetrieved;

                #endregion

                // Validate fills Validity and Reason through ref; the result is logged before it
                // is checked.
                validator.Validate(Cert, ref Validity, ref Reason);

                #region Display result

                string s = "\r\n" + DateTime.Now.ToString() + " RESULT:\r\n";
                s = s + "CN=" + Cert.SubjectName.CommonName;
                s = s + ", validity=" + ValidityToString(Validity);
                string r = ReasonToString(Reason);
                if (r.Length > 0)
                    s = s + ", reason=" + r;
                s += "\r\n\r\n";
                log.Info(s);

                #endregion

                log.Info("End of validation process of the certificate for which renewal has been demanded.\r\n");

                // Any result other than cvOk stops the process before the agreement is signed
                // and before anything on the token or on the server is touched.
                if (Validity != TSBCertificateValidity.cvOk)
                {
                    using (FMessage fMessage = new FMessage(rm.GetString("Certificate_Not_Valid"), "Accepta"))
                    {
                        fMessage.ShowDialog();
                        log.Error(new Exception("Certificate_Not_Valid error code: " + Validity.ToString() + " " + Reason.ToString()));
                        // The validator's internal log is written only when validation fails, to
                        // help diagnose the cause.
                        log.Error(new Exception("Certificate_Not_Valid internal validator log: " + validator.InternalLogger.Log.Text));
                    }

                    Cursor = System.Windows.Forms.Cursors.Default;
                    return;
                }

                // Renewal is only allowed in the last 30 days before expiry. A certificate that
                // expires 45 days from now is turned away here, and one that expires in 20 days
                // goes on to the agreement signing.
                if((DateTime.Now.AddDays(30)) < Cert.ValidTo)
				{
				    using (FMessage fMessage = new FMessage(rm.GetString("Certificate_Not_In_Last_Validity_Month"), "Accepta"))
                        fMessage.ShowDialog();

				    Cursor = System.Windows.Forms.Cursors.Default;
                    return;
				}

                #endregion

                #region Generate CA
                // This path is relative, so it is resolved against the current working directory,
                // not the executable's folder.
                String Input_Agreement_Certificate  = "Application Files\\Acord_";
                // Any Language value other than EN gets the RO agreement.
                // lnkUserAgreement_LinkClicked opens the file by the same rule.
                if (EasySign.Properties.Settings.Default.Language == "EN")
                    Input_Agreement_Certificate += "EN.pdf";
                else
                    Input_Agreement_Certificate += "RO.pdf";

                // If signing fails, nothing has been sent to the server and no new key exists yet.
                if (SignPDFFile(Input_Agreement_Certificate, Cert, "Application Files\\Images\\" + rm.GetString("EasySign_Widget"), ref Signed_Content))
                {
                    // notifications starts as OK and is overwritten through ref by each service
                    // call.
                    EasySign.Online_Renewal_Request_Service.User_Notifications notifications = EasySign.Online_Renewal_Request_Service.User_Notifications.User_Notification_OK;
                    EasySign.Online_Renewal_Request_Service.Online_Renewal_Request_ServiceClient Client = new Online_Renewal_Request_Service.Online_Renewal_Request_ServiceClient();

                    #region Get certificate
                    // The token certificate must also be in the CurrentUser personal store, since
                    // the TLS client certificate for the service is taken from there.
                    Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    // MaxAllowed opens the store with the highest access the current user has.
                    Store.Open(OpenFlags.MaxAllowed);
                    // The token certificate is looked up in the CurrentUser personal store by its
                    // serial number. The last argument, true, keeps only certificates that Windows
                    // considers valid. The first match becomes the TLS client certificate for the
                    // renewal service.
                    X509Certificate2Collection ClientCertificates = Store.Certificates.Find(X509FindType.FindBySerialNumber, Cert.ToX509Certificate2(false).SerialNumber, true);

                    if (ClientCertificates.Count == 0)
                    {
                        using (FMessage fMessage = new FMessage(rm.GetString("Certificate_Not_In_Store"), "Accepta"))
                            fMessage.ShowDialog();

                        // This return still runs the finally block, which closes the session and
                        // the store and resets the cursor.
                        return;
                    }

                    // If several certificates match the serial number, the first one found is
                    // used.
                    Client.ClientCredentials.ClientCertificate.Certificate = ClientCertificates[0];
                    
                    #endregion

                    #region Check if Request Is New

                    // Both the call's return value and the notification must be OK. A true result
                    // with any other notification is treated as a refusal.
                    if (Client.CheckIfRenewalRequestForCertificateIsNew(ref notifications) && notifications == EasySign.Online_Renewal_Request_Service.User_Notifications.User_Notification_OK)
                    {
                        #region Log User again

                        // For this one module the session is logged out and logged in again before
                        // key generation. Failures in either step are only logged at debug level,
                        // and key generation still goes ahead.
                        if (tokenStorage.DLLName.Contains("cryptoide_pkcs11.dll"))
                        {
                            try
                            {
                                sessInf.Logout();
                            }
                            catch (Exception E1)
                            {
                                log.Debug("Token was already logged in:" + E1.Message);
                            }

                            try
                            {
                                sessInf.Login(CKU_USER, PIN);
                            }
                            catch (Exception E1)
                            {
                                log.Debug("Could not login to token:" + E1.Message);
                            }
                        }

                        #endregion

                        #region Generate CA

                        // The key pair is only made after the server has confirmed the request is
                        // new. A refused request therefore leaves nothing new on the token.
                        if (GenerateKeyPair(tokenStorage, sessInf, ref Key_ID, ref Certificate_Request_BASE64))
                        {
                            #region Request renewal certificate

                            #region Validare certificat ce se reinnoieste

                            log.Info("Start requesting certificate renewal.\r\n");

                            // The selected value is one of the validity codes from
                            // Load_Valabilities_List. The agreement checkbox, and with it this
                            // button, can only be enabled while a non-blank validity is chosen, so
                            // the blank value is not sent from the normal UI flow.
                            if (Client.RegisterRenewalRequest(Certificate_Request_BASE64, Key_ID, Signed_Content, cmbValabilitateCertificatReinnoit.SelectedValue.ToString(), ref notifications) && notifications == EasySign.Online_Renewal_Request_Service.User_Notifications.User_Notification_OK)
                            {
                                // Renewal request was made. Server will validate the request and the identity of the requestor in due time
                                using (FMessage fMessage = new FMessage(rm.GetString("Renewal_Finished"), "Accepta"))
                                    fMessage.ShowDialog();

                                log.Info("Certificate renewal request successful.\r\n");
                                // After a successful request the whole application exits. The
                                // finally block still runs first as the handler unwinds.
                                Application.Exit();
                            }
                            else
                            {
                                // The notification name is used as a resource key, so every value
                                // of User_Notifications needs a matching string in the resources.
                                using (FMessage fMessage = new FMessage(rm.GetString(notifications.ToString()), "Accepta"))
                                    fMessage.ShowDialog();

                                // On refusal, the key pair generated just before stays on the
                                // token.
                                log.Info("Certificate renewal request unsuccessful.\r\n");
                            }

                            log.Info("End requesting certificate renewal.\r\n");
                            #endregion

                            #endregion
                        }
                        else
                        {
                            // FAILURE
                            using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                                fMessage.ShowDialog();
                        }

                        #endregion
                    }
                    else
                    {
                        // A refusal from CheckIfRenewalRequestForCertificateIsNew is shown by
                        // looking up the notification name in rm. At this point no key has been
                        // generated yet.
                        using (FMessage fMessage = new FMessage(rm.GetString(notifications.ToString()), "Accepta"))
                            fMessage.ShowDialog();
                    }

                    #endregion
                }
                else
                {
                    using (FMessage fMessage = new FMessage(rm.GetString("Signing_of_User_Agreement_Has_Failed"), "Accepta"))
                        fMessage.ShowDialog();
                }

                #endregion
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
            finally
            {
                #region Release memory and destroy session

                try
                {
                    // The validator is released first, then the session, the token provider, the
                    // certificate and the store, each in its own try so one failure does not skip
                    // the rest.
                    if (validator != null)
                    {
                        validator.Dispose();
                        validator = null;
                    }
                }
                catch
                {
                }

                try
                {
                    if (sessInf != null)
                    {
                        // Close ends the PKCS#11 session before the session object is disposed.
                        sessInf.Close();
                        sessInf.Dispose();
                        sessInf = null;
                    }
                }
                catch
                {
                }

                try
                {
                    if (tokenStorage != null)
                    {
                        // The crypto provider is disposed, but the storage is not closed first.
                        tokenStorage.CryptoProvider.Dispose();
                        tokenStorage.CryptoProvider = null;
                        tokenStorage = null;
                    }
                }
                catch
                {
                }

                try
                {
                    if (Cert != null)
                    {
                        // Cert came from the token storage and is disposed here, after the
                        // storage's provider.
                        Cert.Dispose();
                        Cert = null;
                    }
                }
                catch
                {
                }

                try
                {
                    if (Store != null)
                        Store.Close();

                }
                catch
                {
                }

                #endregion

                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }
        
        // Return PKCS#10 in BASE64(+) format i.e. signature encapsulated in PKCS10
        private Boolean GenerateKeyPair(TElPKCS11CertStorage TokenStorage, TElPKCS11SessionInfo sessInf, ref String newKeyID, ref String Certificate_Request_BASE64)
        {
            // Creates a 2048-bit RSA key pair on the token through sessInf, and builds a PKCS#10
            // request signed with it. The request is returned as Base64 and the new key ID through
            // the ref parameters. The session must be logged in with write access, as
            // btnSemneaza_Click_1 arranges. After generation it relabels the new public and
            // private key objects so that both labels end in the same random suffix.
            TElCertificateRequest Request = null;
            SBPublicKeyCrypto.TElRSAKeyMaterial Premier_RSA_KM = null;

            try
            {
                log.Info("Start generating the new key pair.\r\n");
                ((TElPKCS11CryptoProviderOptions)sessInf.CryptoProvider.Options).IgnoreReportedSupportedAlgorithms = true;
                // The key material lives on the token through the session's crypto provider, so
                // the private key is made on the device and stays there. The options line above
                // tells the provider to ignore the algorithm list the token reports.
                Premier_RSA_KM = new SBPublicKeyCrypto.TElRSAKeyMaterial(sessInf.CryptoProvider);
                Premier_RSA_KM.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;

                // Generate and set Key ID. Maximum length for all PKCS11 tokens we know of = 36 bytes
                newKeyID = SHA512Hash(DateTime.Now.ToString()).Substring(0, 36);
                // The ID holds only the hex characters 0-9 and A-F, so its UTF-8 bytes are exactly
                // 36, one per character. The lookup below decodes them with Encoding.Default and
                // still gets the same text back.
                Premier_RSA_KM.KeyID = System.Text.Encoding.UTF8.GetBytes(newKeyID);
                // The key is 2048-bit RSA, with SHA-256 set as the hash for the request signature.
                Premier_RSA_KM.Generate(2048);

                Request = new TElCertificateRequest();
                Request.SetKeyMaterial(Premier_RSA_KM);

                // Keep the key material set on the request, since it is the token key that was
                // just generated.
                Request.PreserveKeyMaterial = true;
                Request.Generate(0, 0, 8);

                Byte[] CA_PKCS10_REQUEST_BYTES = null;
                Request.SaveToBuffer(out CA_PKCS10_REQUEST_BYTES);
                // The PKCS#10 request is returned as plain Base64 of its saved bytes.
                Certificate_Request_BASE64 = Convert.ToBase64String(CA_PKCS10_REQUEST_BYTES);

                #region Update CKA_LABEL for the new key pair

                // Reload objects list to get PKI actually generated
                try
                {
                    #region Random index

                    // Random.Next has an exclusive upper bound, so the suffix is a 9-digit number
                    // from 100000000 to 999999998. The same suffix is given to both halves of the
                    // new pair, so their labels can be matched to each other.
                    String RandomIndex = new Random().Next(100000000, 999999999).ToString();

                    #endregion

                    log.Info("Update CKA_LABEL for the new key pair.\r\n");

                    // And now update CKA_LABEL for the new key pair
                    TokenStorage.RefreshObjectList(0);

                    // Every object on the token is scanned, because the new keys are found by
                    // their ID, not by their position.
                    for (int i = 0; i < TokenStorage.ObjectCount; i++)
                    {
                        // Look for pubkey
                        if (TokenStorage.get_Objects(i).ObjectType == SBPKCS11Base.TSBPKCS11ObjectType.otPublicKey)
                        {
                            SBPKCS11Base.TElPKCS11PublicKeyObject publicKey = (TElPKCS11PublicKeyObject)TokenStorage.get_Objects(i);
                            // Only the public key whose ID equals newKeyID is relabelled. Other
                            // keys already on the token keep their labels.
                            if (System.Text.Encoding.Default.GetString(publicKey.KeyID).Equals(newKeyID))
                                // Label is found only for this particular pubkey, otherwise it might be multiple
                                //keys found for this ID, and Sign operation would fail.
                                publicKey.ObjectLabel = "A public obj " + RandomIndex;
                        }

                        // Look for privkey
                        if (TokenStorage.get_Objects(i).ObjectType == SBPKCS11Base.TSBPKCS11ObjectType.otPrivateKey)
                        {
                            SBPKCS11Base.TElPKCS11PrivateKeyObject privateKey = (TElPKCS11PrivateKeyObject)TokenStorage.get_Objects(i);
                            if (System.Text.Encoding.Default.GetString(privateKey.KeyID).Equals(newKeyID))
                                // Label is found only for this particular privkey, otherwise it might be multiple
                                //keys found for this ID, and Sign operation would fail.
                                privateKey.ObjectLabel = "A private obj " + RandomIndex;
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure while relabelling is only logged. The request is already built at
                    // this point, so the method still returns true.
                    log.Error("Error updating CKA_LABEL for the new key pair.\r\n");
                }
                #endregion

                // Disposal here only runs on the success path. If an exception is thrown earlier,
                // the return false in the catch block leaves these objects undisposed.
                Premier_RSA_KM.Dispose();
                Premier_RSA_KM = null;

                Request.Dispose();
                Request = null;

                log.Info("Stop generating the new key pair.\r\n");
                return true;
            }
            catch (Exception E)
            {
                // Any failure in key generation or request building gives false.
                // btnSemneaza_Click_1 then shows a general error and sends nothing to the service.
                log.Error(E);
                return false;
            }
        }

        /// <summary>
        /// Hashes the text with SHA-512, one byte per character, and returns the 128-character
        /// upper-case hex form. GenerateKeyPair uses its first 36 characters, hashed from the
        /// current time text, as the new key ID.
        /// </summary>
        public static string SHA512Hash(string Text)
        {
            var sha512 = new System.Security.Cryptography.SHA512Managed();

            byte[] bytes = new byte[Text.Length];
            for (int e = 0; e < Text.Length; e++)
            {
                // Each character is turned into one byte. Convert.ToByte throws an
                // OverflowException for any character above 255, so the input text must be Latin-1
                // only.
                bytes[e] = Convert.ToByte(Convert.ToChar(Text.Substring(e, 1).ToString()));
            }
            // For an empty Text this hashes zero bytes, and the result is still 128 characters
            // long.
            byte[] hashBytes = sha512.ComputeHash(bytes);
            string Hash = "";
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // ToB16String does not pad its result, so single-digit bytes get a leading zero
                // here. For example, 10 becomes "A", which becomes "0A", and 16 becomes "10". This
                // keeps every byte at two characters and the total length at 128.
                if (Convert.ToInt32(hashBytes[i]) > 15)
                    Hash = Hash + ToB16String(hashBytes[i]);
                else
                    Hash = Hash + "0" + ToB16String(hashBytes[i]);
            }

            // The digit table in ToB16String is already upper case, so ToUpper changes nothing in
            // the output.
            return Hash.ToUpper();
        }

        /// <summary>
        /// Converts a number to base-16 text with no leading zeros. For example, 255 gives "FF" and
        /// 0 gives "0". The value is only used to index the digit table, so a negative input would
        /// throw; here the input is always a byte from 0 to 255.
        /// </summary>
        private static string ToB16String(int Number)
        {
            char[] ch = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            string Answer = "";
            int i = 0;
            int j = 0;

            i = Number;
            // Digits are produced least significant first and prepended each time. For example,
            // 171 gives remainder 11 ("B"), then 10 remains, which gives "A", so the result is
            // "AB".
            while (i >= 16)
            {
                j = i % 16;
                Answer = ch[j] + Answer;
                i = i / 16;
            }
            // The last digit is added after the loop, so values 0 to 15 never enter the loop and
            // give a single digit.
            Answer = ch[i] + Answer;
            return Answer;
        }

        /// <summary>
        /// Opens the same agreement PDF that btnSemneaza_Click_1 signs, chosen by the same Language
        /// rule, so the user reads the file that will be signed.
        /// </summary>
        private void lnkUserAgreement_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                String Input_Agreement_Certificate = "Application Files\\Acord_";
                if (EasySign.Properties.Settings.Default.Language == "EN")
                    Input_Agreement_Certificate += "EN.pdf";
                else
                    Input_Agreement_Certificate += "RO.pdf";

                // The agreement opens in whatever program is set up to handle PDF files.
                System.Diagnostics.Process.Start(Input_Agreement_Certificate);
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Checking the agreement enables btnSemneaza and unchecking it disables it. Other handlers
        /// also disable the button when the request controls are switched off.
        /// </summary>
        private void chkUserAgreement_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkUserAgreement.Checked)
                    btnSemneaza.Enabled = true;
                else
                    btnSemneaza.Enabled = false;
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Only the validity combo depends on the certificate choice; the agreement controls wait
        /// until a validity has been picked.
        /// </summary>
        private void cmbCertificate_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Index 0 is the blank row, so the validity combo is enabled only when a real
                // certificate is chosen.
                if (cmbCertificate.SelectedIndex > 0)
                    cmbValabilitateCertificatReinnoit.Enabled = true;
                else
                    cmbValabilitateCertificatReinnoit.Enabled = false;
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Releases what the form owns besides its controls: the certificate copies and, if a proxy
        /// was configured, the three HTTP clients. Each one is disposed in its own try, and its
        /// field is then set to null.
        /// </summary>
        private void FCertificate_Renewal_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (mcsCertificates != null)
                {
                    mcsCertificates.Dispose();
                    mcsCertificates = null;
                }
            }
            catch
            {
            }

            try
            {
                if (hTTPCRLRetriever != null)
                {
                    hTTPCRLRetriever.Dispose();
                    hTTPCRLRetriever = null;
                }
            }
            catch
            {
            }

            try
            {
                if (hTTPOCSPClient != null)
                {
                    hTTPOCSPClient.Dispose();
                    hTTPOCSPClient = null;
                }
            }
            catch
            {
            }

            try
            {
                if (hTTPCertificateRetriever != null)
                {
                    hTTPCertificateRetriever.Dispose();
                    hTTPCertificateRetriever = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches the form to the download flow: btnIncarca is enabled and the request controls
        /// are turned off.
        /// </summary>
        private void chkKeyGenerationHasBeenAlreadyDone_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Unchecking the other box runs its own handler, which disables the request
                // controls. The two checkboxes always exclude each other.
                if (chkKeyGenerationHasBeenAlreadyDone.Checked)
                {
                    chkGenerarePerecheDeChei.Checked = false;
                    btnIncarca.Enabled = true;
                    btnSemneaza.Enabled = false;
                    cmbCertificate.Enabled = false;
                    chkUserAgreement.Enabled = false;
                    lnkUserAgreement.Enabled = false;
                }
                else
                    btnIncarca.Enabled = false;
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Runs the download flow. It asks for a code and downloads the issued certificate and its
        /// key ID from the certificate service. It then asks for the PIN, logs in to the token in
        /// the selected reader, and stores the certificate there with the returned key ID as its
        /// ID. The finally block releases the session, the token provider and the downloaded
        /// certificate on every path.
        /// </summary>
        private void btnIncarca_Click(object sender, EventArgs e)
        {
            TElPKCS11CertStorage tokenStorage = null;
            TElPKCS11SessionInfo sessInf = null;
            TElX509Certificate Cert = null;

            Cursor = System.Windows.Forms.Cursors.WaitCursor;

            try
            {                
                #region Get Authentication code

                string UCode = "";
                // The code typed here identifies the issued certificate on the download service.
                using (FMessage fMessage = new FMessage(rm.GetString("Insert_Authentication_Code"), "Accepta/Renunta", "TextBox"))
                {
                    if (fMessage.ShowDialog() == DialogResult.OK)
                        UCode = fMessage.InputText;
                }

                this.Refresh();
                Cursor = System.Windows.Forms.Cursors.WaitCursor;

                // An empty code, including a cancelled dialog, stops here before the service is
                // called.
                if (UCode.Equals(""))
                {
                    Cursor = System.Windows.Forms.Cursors.Default;
                    return;
                }
                #endregion

                String Key_ID = null;
                String Certificate_BASE64 = null;

                EasySign.Online_Renewal_Certificate_Service.User_Notifications notifications = EasySign.Online_Renewal_Certificate_Service.User_Notifications.User_Notification_OK;

                #region Download certificate

                log.Info("Start certificate download.\r\n");
                EasySign.Online_Renewal_Certificate_Service.Online_Renewal_Certificate_ServiceClient Client = new Online_Renewal_Certificate_Service.Online_Renewal_Certificate_ServiceClient();
                
                // As with the renewal request, both the return value and the notification must be
                // OK before anything is written to the token.
                if (Client.DownloadCertificateUsingUcode(UCode, ref Certificate_BASE64, ref Key_ID, ref notifications) && notifications == EasySign.Online_Renewal_Certificate_Service.User_Notifications.User_Notification_OK)
                {
                    notifications.ToString();

                    #region Load certificate

                    // LoadFromBufferAuto works out the certificate's encoding.
                    byte[] Certificate_Buffer = Convert.FromBase64String(Certificate_BASE64);
                    // The Base64 decode just above throws on invalid text, and that ends in the
                    // general error dialog.
                    Cert = new TElX509Certificate();
                    Cert.LoadFromBufferAuto(Certificate_Buffer, 0, Certificate_Buffer.Length, null);

                    #endregion

                    #region Get PIN code

                    string PIN = "";
                    // The PIN dialog passes true as its fourth argument, as in
                    // btnSemneaza_Click_1; the code dialog above does not.
                    using (FMessage fMessage = new FMessage(rm.GetString("Insert_PIN"), "Accepta/Renunta", "TextBox", true))
                    {
                        if (fMessage.ShowDialog() == DialogResult.OK)
                            PIN = fMessage.InputText;
                    }

                    this.Refresh();
                    Cursor = System.Windows.Forms.Cursors.WaitCursor;

                    // An empty PIN, including a cancelled dialog, stops the process after the
                    // certificate has been downloaded but before the token is opened.
                    if (PIN.Equals(""))
                    {
                        Cursor = System.Windows.Forms.Cursors.Default;
                        return;
                    }

                    #endregion

                    #region Load token

                    tokenStorage = new TElPKCS11CertStorage();
                    TElPKCS11CryptoProvider CP = new TElPKCS11CryptoProvider();
                    tokenStorage.CryptoProvider = CP;
                    tokenStorage.DLLName =
                            PKCS11DLL[int.Parse(((DataTable)cmbDispozitive.DataSource).Rows[cmbDispozitive.SelectedIndex]["PKCS11"].ToString())];

                    if (tokenStorage.DLLName.Contains("gtop11dotnet"))
                        ((TElPKCS11CryptoProviderOptions)CP.Options).IgnoreReportedSupportedAlgorithms = true;

                    tokenStorage.Open();
                    // The session is opened with false, the same setting btnSemneaza_Click_1 uses,
                    // because the certificate is written to the token.
                    sessInf = tokenStorage.OpenSession(Int32.Parse(cmbDispozitive.SelectedValue.ToString()), false);
                    sessInf.Login(CKU_USER, PIN);

                    #endregion

                    #region Upload into token

                    // Only bit 2 of the PKCS#11 options is cleared before the certificate is
                    // written; all other option bits are kept.
                    tokenStorage.PKCS11Options = tokenStorage.PKCS11Options & ~2;
                    // The key ID bytes are made with UTF-8, the same encoding GenerateKeyPair used
                    // for the KeyID of the new key pair.
                    tokenStorage.Add(0, Cert, false, false, System.Text.Encoding.UTF8.GetBytes(Key_ID), System.Text.Encoding.UTF8.GetBytes(""));
                    
                    #endregion

                    using (FMessage fMessage = new FMessage(rm.GetString("Import_Finished"), "Accepta"))
                        fMessage.ShowDialog();

                    log.Info("Certificate download successful.\r\n");
                    // After the import the application exits; the finally block still closes the
                    // session.
                    Application.Exit();
                }
                else
                {
                    // A refusal shows the message whose resource key is the notification name, and
                    // nothing is written to the token.
                    using (FMessage fMessage = new FMessage(rm.GetString(notifications.ToString()), "Accepta"))
                        fMessage.ShowDialog();

                    log.Info("Certificate download unsuccessful.\r\n");
                }
                #endregion

                log.Info("End certificate download.\r\n");
            }
            catch(Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
            finally
            {
                #region Release memory and destroy session

                try
                {
                    // The session is closed before the token provider is disposed, in the same
                    // order as in btnSemneaza_Click_1.
                    if (sessInf != null)
                    {
                        sessInf.Close();
                        sessInf.Dispose();
                        sessInf = null;
                    }
                }
                catch
                {
                }

                try
                {
                    if (tokenStorage != null)
                    {
                        tokenStorage.CryptoProvider.Dispose();
                        tokenStorage.CryptoProvider = null;
                        tokenStorage = null;
                    }
                }
                catch
                {
                }

                try
                {
                    // The downloaded certificate is disposed whether or not it was written to the
                    // token.
                    if (Cert != null)
                    {
                        Cert.Dispose();
                        Cert = null;
                    }
                }
                catch
                {
                }

                #endregion

                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void lblDispozitiv_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Switches to the request flow and turns back on only the controls that earlier choices
        /// allow, step by step. Unchecking turns off every request control at once.
        /// </summary>
        private void chkGenerarePerecheDeChei_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkGenerarePerecheDeChei.Checked)
                {
                    // Unchecking the download box runs its handler, which disables btnIncarca.
                    chkKeyGenerationHasBeenAlreadyDone.Checked = false;
                    cmbCertificate.Enabled = true;
                    btnVCertificat.Enabled = true;
                    if (cmbCertificate.SelectedIndex > 0)
                        cmbValabilitateCertificatReinnoit.Enabled = true;
                    // A validity chosen before the box was checked enables the agreement controls
                    // again without a new selection.
                    if (cmbValabilitateCertificatReinnoit.SelectedIndex > 0)
                    {
                        chkUserAgreement.Enabled = true;
                        lnkUserAgreement.Enabled = true;

                        if (chkUserAgreement.Checked)
                            btnSemneaza.Enabled = true;
                    }
                }
                else
                {
                    cmbCertificate.Enabled = false;
                    chkUserAgreement.Enabled = false;
                    cmbValabilitateCertificatReinnoit.Enabled = false;
                    btnSemneaza.Enabled = false;
                    btnVCertificat.Enabled = false;
                    lnkUserAgreement.Enabled = false;
                }
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Enables both flow checkboxes when a real reader is chosen, and reloads that reader's
        /// certificates into mcsCertificates and cmbCertificate.
        /// </summary>
        private void cmbDispozitive_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbDispozitive.SelectedIndex > 0)
                {
                    chkGenerarePerecheDeChei.Enabled = true;
                    chkKeyGenerationHasBeenAlreadyDone.Enabled = true;

                    if (cmbDispozitive.SelectedIndex != 0)
                    {
                        // The certificates are reloaded each time a real reader is chosen,
                        // replacing those from the previous device.
                        Incarca_Lista_Certificate(ref mcsCertificates);

                        // After an error, the ref call may leave mcsCertificates as a new empty or
                        // partly filled storage, and the list is then built from what it holds.
                        if (mcsCertificates != null)
                            Load_Certificates_List(mcsCertificates);
                    }

                }
                else
                {
                    // Choosing the blank row disables the two flow checkboxes but leaves their
                    // checked state, and the controls they turned on, as they are.
                    chkGenerarePerecheDeChei.Enabled = false;
                    chkKeyGenerationHasBeenAlreadyDone.Enabled = false;
                }                
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }

        /// <summary>
        /// Enables the agreement controls once a validity is chosen, and clears and disables them
        /// when the blank row is chosen again.
        /// </summary>
        private void cmbValabilitateCertificatReinnoit_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbValabilitateCertificatReinnoit.SelectedIndex > 0)
                {
                    chkUserAgreement.Enabled = true;
                    lnkUserAgreement.Enabled = true;
                }
                else
                {
                    // Unchecking the agreement here runs its handler, which also disables
                    // btnSemneaza.
                    chkUserAgreement.Checked = false;
                    chkUserAgreement.Enabled = false;
                    lnkUserAgreement.Enabled = false;
                }
            }
            catch (Exception Ex)
            {
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();

                log.Error(Ex);
            }
        }
    }
}
