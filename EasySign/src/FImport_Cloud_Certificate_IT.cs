/*
 * Lets a user sign in to a cloud signing service, list the cloud certificates on that account and
 * install a chosen one into the current user's personal certificate store, linked to a key storage
 * provider container. The reload button checks the username and password, applies proxy settings
 * process-wide, logs in through CSC_API_Client_IT, then fetches info for every credential ID and
 * keeps the valid ones that carry a certificate. Each kept entry is paired with its index in the
 * full ID list. Load_Certificates_List binds those entries to the combo through a DataTable whose
 * Value column carries the same index, and the view and import buttons map the selected Value back
 * to the entry and, for import, to the credential ID. Logging is only set up when the form loads,
 * and localized texts replace the designer texts right after the controls are built.
 */
using EasySign.Properties;
using Microsoft.Win32;
using SBUtils;
using SBWinCertStorage;
using SBX509;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;
using System.Reflection;
using SBXMLSec;
using log4net;
using System.Runtime.InteropServices.ComTypes;
using static EasySign.Win32;
using System.Net.Http;
using System.Collections.Generic;
using System.Security.Policy;
using System.Runtime.Serialization.Json;

namespace EasySign
{
    public class FImport_Cloud_Certificate_IT : Form
    {
        /// <summary>
        /// Filled by the reload button: each tuple pairs a credential's info with that credential's
        /// index in Cloud_Certificates_IDs, and only valid credentials with at least one
        /// certificate are added. It stays null until the first reload.
        /// </summary>
        private List<Tuple<Credentials_Info_Response_IT, int>> Cloud_Certificates;
        /// <summary>
        /// The full credential ID list in the order the server returned it, including IDs that were
        /// filtered out; the combo's Value indexes into this array, not into Cloud_Certificates.
        /// </summary>
        private string[] Cloud_Certificates_IDs;
        /// <summary>
        /// Passed on to FCertificate when a certificate is viewed; the field initializer builds a
        /// default that the second constructor replaces.
        /// </summary>
        private ApplicationData _ApplicationData = new ApplicationData(true);
        /// <summary>
        /// Set to true by the key-down handler and to false by the key-up handler when the key is
        /// Alt.
        /// </summary>
        private bool MenuKey;
        private System.Resources.ResourceManager rm;
        /// <summary>
        /// Built by LoadProxySettings only when a proxy host is known, then installed as the
        /// process-wide default proxy.
        /// </summary>
        private System.Net.WebProxy webProxy;
        /// <summary>
        /// An empty Proxy_IP means no proxy; LoadProxySettings tests exactly this value before
        /// building webProxy.
        /// </summary>
        private String Proxy_IP = "";
        private String Proxy_Port = "";
        private String Proxy_Username = "";
        private String Proxy_Password = "";
        /// <summary>
        /// Null until the Load handler runs, so every handler that calls log.Error depends on the
        /// form having loaded.
        /// </summary>
        protected ILog log;
        private System.Windows.Forms.StatusBarPanel stpMain;
        private System.Windows.Forms.GroupBox grpMain;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.StatusBar stbMain;
        private System.Windows.Forms.ToolTip Main_Tool_Tip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pcbBanner;
        private System.Windows.Forms.Button btnInchide;
        private System.Windows.Forms.Button btnImportCertificatCloud;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnReincarcaCertificateCloud;
        private System.Windows.Forms.Label lblCertificat;
        private System.Windows.Forms.ComboBox cmbCertificate;
        private System.Windows.Forms.Button btnVCertificat;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblUsername;
        private System.ComponentModel.Container Components;

        /// <summary>
        /// Parameterless constructor: the form keeps the ApplicationData created by the field
        /// initializer.
        /// </summary>
        public FImport_Cloud_Certificate_IT()
        {
            // Must run before InitializeLanguageManager, which writes texts, images and tooltips
            // onto the controls created here.
            InitializeComponent();
            this.InitializeLanguageManager();
            // The SecureBlackbox license key has to be set before any SB class is used, which is
            // why it runs in both constructors.
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
        }
        public FImport_Cloud_Certificate_IT(ApplicationData ApplicationData)
        {
            InitializeComponent();
            this.InitializeLanguageManager();
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
            // Replaces the default ApplicationData built in the field initializer with the one
            // supplied by the caller.
            this._ApplicationData = ApplicationData;
        }

        protected override void Dispose(bool Disposing)
        {
            // Only the components container is disposed here; the designer-created controls are
            // released by base.Dispose.
            if (Disposing && this.components != null)
            {
                this.components.Dispose();
            }
            // Lets the Form base class release the controls and the window handle.
            base.Dispose(Disposing);
        }

        /// <summary>
        /// Designer-built layout with hard-coded fallback texts, which InitializeLanguageManager
        /// overwrites right afterwards. The form has a fixed 600x462 size. Because btnInchide is
        /// the CancelButton, pressing Escape clicks it, and that ends the application. Only the
        /// Load event and the four button clicks are wired to handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FImport_Cloud_Certificate_IT));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.btnImportCertificatCloud = new System.Windows.Forms.Button();
            this.btnInchide = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.btnReincarcaCertificateCloud = new System.Windows.Forms.Button();
            this.lblCertificat = new System.Windows.Forms.Label();
            this.cmbCertificate = new System.Windows.Forms.ComboBox();
            this.btnVCertificat = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.lblUsername = new System.Windows.Forms.Label();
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
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] { this.stpMain });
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
            this.grpMain.Controls.Add(this.btnImportCertificatCloud);
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpMain.Location = new System.Drawing.Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new System.Drawing.Size(582, 390);
            this.grpMain.TabIndex = 0;
            this.grpMain.TabStop = false;
            // 
            // btnImportCertificatCloud
            // 
            this.btnImportCertificatCloud.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnImportCertificatCloud.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnImportCertificatCloud.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnImportCertificatCloud.Image = ((System.Drawing.Image)(resources.GetObject("btnImportCertificatCloud.Image")));
            this.btnImportCertificatCloud.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnImportCertificatCloud.Location = new System.Drawing.Point(267, 348);
            this.btnImportCertificatCloud.Name = "btnImportCertificatCloud";
            this.btnImportCertificatCloud.Size = new System.Drawing.Size(147, 37);
            this.btnImportCertificatCloud.TabIndex = 2;
            this.btnImportCertificatCloud.Text = "Import";
            this.btnImportCertificatCloud.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnImportCertificatCloud, "Apasa pentru a semna documentul");
            this.btnImportCertificatCloud.Click += new System.EventHandler(this.btnImportCertificatCloud_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((System.Drawing.Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new System.Drawing.Point(421, 348);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(146, 37);
            this.btnInchide.TabIndex = 3;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.btnReincarcaCertificateCloud);
            this.pnlMain.Controls.Add(this.lblCertificat);
            this.pnlMain.Controls.Add(this.cmbCertificate);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.lblMessage);
            this.pnlMain.Controls.Add(this.txtPassword);
            this.pnlMain.Controls.Add(this.txtUsername);
            this.pnlMain.Controls.Add(this.lblPassword);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.lblUsername);
            this.pnlMain.Location = new System.Drawing.Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(554, 314);
            this.pnlMain.TabIndex = 0;
            // 
            // btnReincarcaCertificateCloud
            // 
            this.btnReincarcaCertificateCloud.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnReincarcaCertificateCloud.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnReincarcaCertificateCloud.Image = ((System.Drawing.Image)(resources.GetObject("btnReincarcaCertificateCloud.Image")));
            this.btnReincarcaCertificateCloud.Location = new System.Drawing.Point(524, 216);
            this.btnReincarcaCertificateCloud.Name = "btnReincarcaCertificateCloud";
            this.btnReincarcaCertificateCloud.Size = new System.Drawing.Size(30, 24);
            this.btnReincarcaCertificateCloud.TabIndex = 13;
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, "Apasa pentru a incarca lista de certificate cloud asociate numarului de telefon mobil introdus");
            this.btnReincarcaCertificateCloud.Click += new System.EventHandler(this.btnReincarcaCertificateCloud_Click);
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCertificat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCertificat.Location = new System.Drawing.Point(3, 217);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(72, 25);
            this.lblCertificat.TabIndex = 12;
            this.lblCertificat.Text = "Certificat";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul cloud care va fi importat");
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbCertificate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new System.Drawing.Point(75, 217);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new System.Drawing.Size(420, 25);
            this.cmbCertificate.TabIndex = 10;
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, "Apasa pentru a selecta certificatul cloud pe care doresti sa il importi");
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVCertificat.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnVCertificat.Image = ((System.Drawing.Image)(resources.GetObject("btnVCertificat.Image")));
            this.btnVCertificat.Location = new System.Drawing.Point(495, 216);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new System.Drawing.Size(30, 24);
            this.btnVCertificat.TabIndex = 11;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new System.EventHandler(this.btnVCertificat_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblMessage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblMessage.ForeColor = System.Drawing.Color.DarkRed;
            this.lblMessage.Location = new System.Drawing.Point(1, 81);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(553, 43);
            this.lblMessage.TabIndex = 9;
            this.lblMessage.Text = "Please insert the username and password for your Trans Sped cloud-based digital certificate:";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtPassword.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtPassword.Location = new System.Drawing.Point(75, 179);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(478, 24);
            this.txtPassword.TabIndex = 1;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtUsername
            // 
            this.txtUsername.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtUsername.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.txtUsername.Location = new System.Drawing.Point(75, 141);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(478, 24);
            this.txtUsername.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblPassword.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPassword.ForeColor = System.Drawing.Color.DarkRed;
            this.lblPassword.Location = new System.Drawing.Point(3, 178);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(72, 25);
            this.lblPassword.TabIndex = 8;
            this.lblPassword.Text = "Password";
            this.lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
            this.pcbBanner.TabIndex = 7;
            this.pcbBanner.TabStop = false;
            // 
            // lblUsername
            // 
            this.lblUsername.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblUsername.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblUsername.ForeColor = System.Drawing.Color.DarkRed;
            this.lblUsername.Location = new System.Drawing.Point(3, 138);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(72, 26);
            this.lblUsername.TabIndex = 0;
            this.lblUsername.Text = "Username";
            this.lblUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FImport_Cloud_Certificate_IT
            // 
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
            this.Name = "FImport_Cloud_Certificate_IT";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Import certificat cloud)";
            this.Load += new System.EventHandler(this.FImport_Cloud_Certificate_IT_Load);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);
        }

        private void FImport_Cloud_Certificate_IT_Load(object Sender, EventArgs E)
        {
            // Logging is configured here rather than in the constructor, so log is null until the
            // form has loaded; the button handlers rely on it being set.
            CApplication.log4netConfiguration(System.Windows.Forms.Application.LocalUserAppDataPath);
            // The logger is named after this form type, so its entries can be told apart in the
            // shared log configuration.
            this.log = log4net.LogManager.GetLogger(typeof(FImport_Cloud_Certificate_IT));
            this.log.Info("Import cloud certificate started.\r\n");
        }
        private void btnInchide_Click(object Sender, EventArgs E)
        {
            // This ends the whole application, not only this dialog.
            System.Windows.Forms.Application.Exit();
        }
        /// <summary>
        /// Clears MenuKey when Alt is released.
        /// </summary>
        private void FImport_Cloud_Certificate_IT_KeyUp(object Sender, System.Windows.Forms.KeyEventArgs E)
        {
            // Keys.Menu is the Alt key; MenuKey is true only while Alt is held down.
            if (E.KeyCode.ToString() == "Menu")
            {
                this.MenuKey = false;
            }
        }
        /// <summary>
        /// Sets MenuKey while Alt is held down.
        /// </summary>
        private void FImport_Cloud_Certificate_IT_KeyDown(object Sender, System.Windows.Forms.KeyEventArgs E)
        {
            if (E.KeyCode.ToString() == "Menu")
            {
                this.MenuKey = true;
            }
        }
        /// <summary>
        /// Like the close button, this ends the whole application rather than returning to a
        /// caller.
        /// </summary>
        private void FImport_Cloud_Certificate_IT_Closed(object Sender, EventArgs E)
        {
            System.Windows.Forms.Application.Exit();
        }
        private void pcbBanner_Click_1(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Loads the resource manager for the configured language and replaces the window title,
        /// banner image, labels, button texts and tooltips. rm is kept in a field because every
        /// message dialog later reads its text through it, so the form's other methods need this to
        /// have run first.
        /// </summary>
        private void InitializeLanguageManager()
        {
            this.rm = CApplication.InitializaLanguageManager(EasySign.Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());
            this.Text = "EasySign (" + rm.GetString("ImportCloudCertificateTitle") + ")";
            this.pcbBanner.Image = (Image)this.rm.GetObject("pcbBanner");
            this.lblMessage.Text = rm.GetString("lblMessage_IT");
            this.lblUsername.Text = this.rm.GetString("lblUsername");
            this.Main_Tool_Tip.SetToolTip(this.lblUsername, this.rm.GetString("ttlblUsername"));
            this.Main_Tool_Tip.SetToolTip(this.txtUsername, this.rm.GetString("tttxtUsername"));
            this.lblPassword.Text = this.rm.GetString("lblPassword");
            this.Main_Tool_Tip.SetToolTip(this.lblPassword, this.rm.GetString("ttlblPassword"));
            this.Main_Tool_Tip.SetToolTip(this.txtPassword, this.rm.GetString("tttxtPassword"));
            this.lblCertificat.Text = this.rm.GetString("lblCertificateCloud");
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, this.rm.GetString("ttlblCertificate_Cloud"));
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, this.rm.GetString("ttcmbCertificate_Cloud"));
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, this.rm.GetString("ttbtnVCertificate_Certificate_Renewal"));
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, this.rm.GetString("ttbtnReincarcaCertificateCloud_IT"));
            this.btnImportCertificatCloud.Text = this.rm.GetString("btnImportCertificatCloud");
            this.Main_Tool_Tip.SetToolTip(this.btnImportCertificatCloud, this.rm.GetString("ttbtnImportCertificatCloud"));
            this.btnInchide.Text = this.rm.GetString("btnClose");
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, this.rm.GetString("ttbtnClose"));
        }
        /// <summary>
        /// Builds the proxy from the application settings, using either the system proxy or manual
        /// values. It is called on every reload, before the client connects.
        /// </summary>
        private void LoadProxySettings()
        {
            // When a direct connection is configured, no new proxy values are read here, so the
            // fields keep whatever they already held.
            if (EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy == false)
            {
                // proxy is require - get proxy settings from app properties or system influenced by admin
                if (EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                {
                    // get system proxy
                    this.Proxy_IP = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Host;
                    // The port is read from the same system proxy lookup as the host; the two are
                    // cleared together below when no proxy applies.
                    this.Proxy_Port = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Port.ToString();
                    // When the system proxy bypasses a URI, GetProxy returns that same URI, so
                    // getting the target host back means there is no proxy and the fields are
                    // cleared.
                    if (this.Proxy_IP.Equals("www.signing-vendor.example"))
                    {
                        this.Proxy_IP = "";
                        this.Proxy_Port = "";
                    }
                }
                else
                {
                    // get mannual proxy
                    this.Proxy_IP = EasySign.Properties.Settings.Default.Proxy_IP;
                    // Manual settings are stored as strings, so the port is only checked when it
                    // is parsed below.
                    this.Proxy_Port = EasySign.Properties.Settings.Default.Proxy_Port;
                }
                // set user & password if any
                this.Proxy_Username = EasySign.Properties.Settings.Default.Proxy_Username;
                // Username and password come from the settings in both the system-proxy and the
                // manual mode.
                this.Proxy_Password = EasySign.Properties.Settings.Default.Proxy_Password;
            }
            // With a direct connection on the first reload, all fields are still empty, so no
            // proxy is built and DefaultWebProxy is left as it was. For example, a stored port
            // "8080" parses to 8080, while an empty port throws FormatException.
            if ((!this.Proxy_IP.Equals("")))
            {
                // Int32.Parse throws on an empty or non-numeric port; the exception reaches the
                // catch in btnReincarcaCertificateCloud_Click and shows the general error.
                this.webProxy = new System.Net.WebProxy(this.Proxy_IP, System.Int32.Parse(this.Proxy_Port));
                // With no proxy username, the logged-on Windows user's credentials are sent to the
                // proxy instead.
                if (this.Proxy_Username.Equals("").Equals(true))
                {
                    this.webProxy.UseDefaultCredentials = true;
                }
                else
                {
                    this.webProxy.Credentials = new System.Net.NetworkCredential(this.Proxy_Username, this.Proxy_Password);
                }
                // This sets the default proxy for every WebRequest in the process, not only for
                // this dialog.
                System.Net.WebRequest.DefaultWebProxy = this.webProxy;
            }
        }

        /// <summary>
        /// Imports the selected cloud certificate. It decodes the certificate, points it at a key
        /// container of the cloud key storage provider, and adds it to the CurrentUser personal
        /// store. Every outcome ends in a message dialog, and any exception ends in the general
        /// error plus a log entry.
        /// </summary>
        private void btnImportCertificatCloud_Click(object sender, EventArgs e)
        {
            // Starts as Zero so finally can tell whether unmanaged memory was allocated and needs
            // freeing; an exception before allocation leaves it Zero.
            System.IntPtr pCryptKeyProvInfo = System.IntPtr.Zero;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // An empty combo gives -1 and the blank first row gives 0, so both reach the
                // Must_Select_Certificate message.
                if (this.cmbCertificate.SelectedIndex > 0)
                {
                    // The selected row's value is the Item2 of its entry in Cloud_Certificates, so a
                    // certificate left out of the list shifts nothing; only the first entry of the
                    // certificates array is imported.
                    System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(this.Cloud_Certificates.Find(c => c.Item2 == Convert.ToInt32(this.cmbCertificate.SelectedValue)).Item1.cert.certificates[0]));
                    // populate CSP information
                    Win32.CRYPT_KEY_PROV_INFO provInfo = new Win32.CRYPT_KEY_PROV_INFO();
                    provInfo.pwszProvName = "Trans Sped Cloud Key Storage Provider";
                    // The row's value (its entry's Item2) is the position of this credential in
                    // Cloud_Certificates_IDs, the full list returned by the server, not its position
                    // in the filtered Cloud_Certificates list; the container name is that credential
                    // ID plus a fixed suffix.
                    provInfo.pwszContainerName = this.Cloud_Certificates_IDs[Convert.ToInt32(this.cmbCertificate.SelectedValue)] + " <KSP_CONTAINER_SUFFIX>";
                    // These provider fields are fixed values written unchanged into the structure
                    // for every import.
                    provInfo.dwProvType = 0;
                    provInfo.dwFlags = 2;
                    provInfo.cProvParam = 0;
                    provInfo.rgProvParam = System.IntPtr.Zero;
                    // The structure is fully filled before it is copied to unmanaged memory,
                    // because later changes to provInfo would not reach the copy.
                    provInfo.dwKeySpec = 2;

                    // allocate data
                    pCryptKeyProvInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32.CRYPT_KEY_PROV_INFO)));
                    // The block comes straight from AllocHGlobal and holds nothing yet, so there
                    // is no old structure to free before writing, hence false.
                    Marshal.StructureToPtr(provInfo, pCryptKeyProvInfo, false);

                    // set certificate property
                    if (Win32.CertSetCertificateContextProperty(certificateX509.Handle, 2, 0, pCryptKeyProvInfo))
                    {
                        // add certificate to the store
                        System.Security.Cryptography.X509Certificates.X509Store myStore = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);

                        // Opening read-write is required for Add. The store is the current user's
                        // personal store, so no machine-wide rights are needed.
                        myStore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                        myStore.Add(certificateX509);
                        // Closed right after the single Add. If Add throws, the catch below
                        // reports the general error and the store is not closed here.
                        myStore.Close();

                        // Shown only after the certificate has been added to the CurrentUser
                        // personal store.
                        using (FMessage fMessage = new FMessage(this.rm.GetString("Cloud_Certificate_Import_Successful"), "Accepta"))
                        {
                            fMessage.ShowDialog();
                        }
                    }
                    else
                    {
                        // Reached when the provider property could not be set; the certificate is
                        // then not added to the store at all.
                        using (FMessage fMessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
                        {
                            fMessage.ShowDialog();
                        }
                    }
                }
                else
                {
                    using (FMessage fMessage = new FMessage(this.rm.GetString("Must_Select_Certificate"), "Accepta"))
                    {
                        fMessage.ShowDialog();
                        // Returning inside the using still disposes the dialog, and the finally
                        // block still resets the cursor.
                        return;
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Reached for bad Base64, a selection with no matching entry, a failed store
                // operation and any other exception in the import path.
                using (FMessage fMessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }

                // Logged only after the user closes the dialog, because ShowDialog blocks until
                // then.
                this.log.Error(exception);
            }
            finally
            {
                // cleanup
                if (pCryptKeyProvInfo != System.IntPtr.Zero)
                {
                    // StructureToPtr made unmanaged copies of the structure's string fields;
                    // DestroyStructure frees those first, and FreeHGlobal then frees the block
                    // itself. Reversing the order would leak the strings.
                    Marshal.DestroyStructure(pCryptKeyProvInfo, typeof(Win32.CRYPT_KEY_PROV_INFO));
                    Marshal.FreeHGlobal(pCryptKeyProvInfo);
                }

                // Runs on success, failure and the early return alike, so the wait cursor never
                // stays on.
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Reloads the certificate list for the typed credentials. It logs in, lists credential
        /// IDs, requests info for each ID, keeps the usable ones with their positions, and rebinds
        /// the combo. Any exception shows the general error and is logged; the cursor is always
        /// reset.
        /// </summary>
        private void btnReincarcaCertificateCloud_Click(object sender, EventArgs e)
        {

            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            FMessage fMessage = null;
            try
            {

                // Both fields must be non-empty before any network call is made.
                if (txtUsername.Text.Equals("") || txtPassword.Text.Equals(""))
                {
                    // Missing credentials stop the reload before the proxy is applied or the lists
                    // are reset, so the previous list stays intact.
                    using (FMessage fMessageCredentials = new FMessage(this.rm.GetString("Insert_Credentials"), "Accepta"))
                    {
                        fMessageCredentials.ShowDialog();
                    }
                    return;
                }

                // Runs before any network call, so the process-wide default proxy is set before
                // the client connects.
                LoadProxySettings();
                // The list is rebuilt from empty on every reload, so certificates from a previous
                // account never mix with the current one.
                if (this.Cloud_Certificates != null)
                {
                    this.Cloud_Certificates.Clear();
                    this.Cloud_Certificates = null;
                    this.Cloud_Certificates_IDs = null;
                    this.Cloud_Certificates = new List<Tuple<Credentials_Info_Response_IT, int>>();
                }
                else
                {
                    this.Cloud_Certificates = new List<Tuple<Credentials_Info_Response_IT, int>>();
                }

                // A new client is created for each reload; the access token is the only state
                // passed between its calls.
                CSC_API_Client_IT client = new CSC_API_Client_IT();

                // A null token skips listing, and the combo keeps whatever it showed before.
                String accessToken = client.Auth_Login(txtUsername.Text, txtPassword.Text);

                if (accessToken != null)
                {
                    // A null result skips building the list, so the combo is not rebound.
                    this.Cloud_Certificates_IDs = client.Credentials_List(accessToken);
                    if (this.Cloud_Certificates_IDs != null)
                    {
                        // Starts at -1 so the increment at the top of the loop gives 0 for the
                        // first ID, even for IDs that are later skipped.
                        int i = -1;
                        foreach (String id in this.Cloud_Certificates_IDs)
                        {
                            i++;
                            // One info request per ID, so a list of N IDs makes N further calls
                            // with the same token.
                            Credentials_Info_Response_IT info = client.Credentials_Info(accessToken, id);
                            // Only credentials whose certificate status is "valid" and that carry
                            // at least one certificate are listed; i still counts every ID, so
                            // Item2 keeps the position in the full ID list.
                            if (info != null && info.cert != null && info.cert.certificates != null && info.cert.certificates.Length != 0 && info.cert.status.Equals("valid"))
                                this.Cloud_Certificates.Add(new Tuple<Credentials_Info_Response_IT, int>(info, i));
                        }

                        // Example: IDs a, b, c with b not valid give entries (a,0) and (c,2), and
                        // combo rows blank(-1), a(0), c(2). Choosing c yields Value 2, which finds
                        // entry c and Cloud_Certificates_IDs[2]. With no valid IDs only the blank
                        // row is shown.
                        this.Load_Certificates_List();
                    }
                }
            }
            catch (System.Exception exception)
            {
                using (FMessage fMessageError = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
                {
                    fMessageError.ShowDialog();
                }

                // Logged after the dialog is closed; log was set up in the Load handler.
                this.log.Error(exception);
            }
            finally
            {
                try
                {
                    if (fMessage != null)
                    {
                        fMessage.Dispose();
                        fMessage = null;
                    }
                }
                catch (System.Exception)
                {
                }

                // Resets the cursor on every path, including the early return for missing
                // credentials.
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the combo's rows from Cloud_Certificates as Text/Value pairs. Text is a padded
        /// subject name followed by the issuer name, and Value is the entry's Item2. A certificate
        /// that fails to parse is logged and left out, without stopping the other rows.
        /// </summary>
        private void Load_Certificates_List()
        {
            // The combo is unbound here before the new table is built.
            this.cmbCertificate.DataSource = null;
            // Items can only be cleared once the combo is no longer bound; clearing a bound combo
            // throws.
            this.cmbCertificate.Items.Clear();
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Text", typeof(System.String));
            dataTable.Columns.Add("Value", typeof(System.Int32));
            // Selected is filled only in the blank and error rows; it is not used for binding.
            dataTable.Columns.Add("Selected", typeof(System.Boolean));

            try
            {
                // The blank first row is the "nothing selected" entry; both buttons treat index 0
                // as no choice.
                DataRow emptyRow = dataTable.NewRow();
                emptyRow["Text"] = "";
                emptyRow["Value"] = -1;
                emptyRow["Selected"] = false;
                // Added before any certificate row, so it is always row 0 and selecting it means
                // no choice.
                dataTable.Rows.Add(emptyRow);

                // After a reload this is never null, but it is checked because the method reads
                // the field directly.
                if (this.Cloud_Certificates != null)
                {
                    for (int i = 0; i < this.Cloud_Certificates.Count; i++)
                    {
                        Credentials_Info_Response_IT info = this.Cloud_Certificates[i].Item1;


                        // Kept outside the try so finally can dispose it when parsing or
                        // formatting fails.
                        SBX509.TElX509Certificate certificate = null;
                        try
                        {
                            // Only the first certificate of the credential is shown; the import
                            // and view buttons also use index 0.
                            byte[] buff = Convert.FromBase64String(info.cert.certificates[0]);
                            certificate = new SBX509.TElX509Certificate();
                            // The empty string is passed as the password argument of the load.
                            certificate.LoadFromBufferAuto(buff, 0, buff.Length, "");
                            DataRow certificateRow = dataTable.NewRow();
                            certificateRow["Text"] = "Unknown";
                            certificateRow["Text"] = certificate.SubjectName.CommonName;
                            // Pads or cuts the subject name to exactly 20 characters, so the
                            // issuer starts in the same column in the Courier New list. A
                            // 25-character name becomes its first 17 characters plus "..." (20); a
                            // 12-character name gets 8 trailing spaces.
                            if (certificateRow["Text"].ToString().Length > 20)
                            {
                                certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 17) + "...";
                            }
                            else
                            {
                                for (int j = certificateRow["Text"].ToString().Length; j < 20; j++)
                                {
                                    certificateRow["Text"] += " ";
                                }
                            }
                            // When the issuer has no common name, the organizational unit is shown
                            // instead.
                            if (!certificate.IssuerName.CommonName.Equals(""))
                            {
                                certificateRow["Text"] += certificate.IssuerName.CommonName;
                            }
                            else
                            {
                                certificateRow["Text"] += certificate.IssuerName.OrganizationUnit;
                            }

                            // Caps the whole entry at 70 characters: 67 characters plus "..." when
                            // longer.
                            if (certificateRow["Text"].ToString().Length > 70)
                            {
                                certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 67) + "...";
                            }
                            // Value holds the same index into Cloud_Certificates_IDs as Item2; the
                            // blank first row uses -1.
                            certificateRow["Value"] = this.Cloud_Certificates[i].Item2;
                            // The row is added only after all formatting succeeded, so a failure
                            // on one certificate leaves out just that row.
                            dataTable.Rows.Add(certificateRow);
                        }
                        catch (System.Exception exception)
                        {
                            // Logged without a dialog, so the user sees a shorter list but no
                            // error for a single bad certificate.
                            this.log.Error(exception);
                        }
                        finally
                        {
                            try
                            {
                                if (certificate != null)
                                {
                                    certificate.Dispose();
                                    certificate = null;
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Reached only for failures outside the per-certificate try, such as building the
                // blank row. The user sees the general error, and an error row with Value -1 is
                // appended below.
                using (FMessage fMessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }

                this.log.Error(exception);
                DataRow errorRow = dataTable.NewRow();
                errorRow["Text"] = "Error loading certificates list!";
                errorRow["Value"] = -1;
                errorRow["Selected"] = false;
                dataTable.Rows.Add(errorRow);
            }
            // The data source is cleared before it is reassigned, so the combo rebinds to the new
            // table instead of keeping rows from the previous one.
            this.cmbCertificate.BeginUpdate();
            this.cmbCertificate.DataSource = null;
            this.cmbCertificate.Items.Clear();
            // DataSource is set before DisplayMember and ValueMember; all three changes happen
            // between BeginUpdate and EndUpdate, so the list is redrawn once.
            this.cmbCertificate.DataSource = dataTable;
            this.cmbCertificate.DisplayMember = "Text";
            this.cmbCertificate.ValueMember = "Value";
            // After binding, the first row (the blank one) is selected, so a new list starts with
            // no certificate chosen.
            this.cmbCertificate.EndUpdate();
        }
        /// <summary>
        /// Shows the details of the selected cloud certificate in FCertificate. It uses the same
        /// lookup as the import button, from the combo Value to the entry with that Item2 and then
        /// its first certificate.
        /// </summary>
        private void btnVCertificat_Click(object sender, EventArgs e)
        {
            SBX509.TElX509Certificate certificate = null;
            try
            {
                // Index 0 is the blank row, so nothing is selected until the index is above 0.
                if (cmbCertificate.SelectedIndex > 0)
                {
                    // If no entry has this Item2, Find returns null and reading Item1 throws,
                    // which the catch turns into the general error.
                    byte[] buff = Convert.FromBase64String(this.Cloud_Certificates.Find(c => c.Item2 == Convert.ToInt32(cmbCertificate.SelectedValue)).Item1.cert.certificates[0]);
                    certificate = new SBX509.TElX509Certificate();
                    // Bad data throws here and reaches the general error; the certificate object
                    // is still disposed in finally.
                    certificate.LoadFromBufferAuto(buff, 0, buff.Length, "");
                    if (certificate != null)
                    {
                        // The certificate object is disposed in finally as soon as the details
                        // dialog closes, so FCertificate must not keep using it after ShowDialog
                        // returns.
                        using (FCertificate fCertificate = new FCertificate(this._ApplicationData, certificate, this))
                            fCertificate.ShowDialog();
                    }
                    else
                    {
                        using (FMessage fMessage = new FMessage(this.rm.GetString("Missing_Certificate"), "Accepta"))
                        {
                            fMessage.ShowDialog();
                        }
                    }
                }
                else
                {
                    using (FMessage fMessage = new FMessage(this.rm.GetString("Must_Select_Certificate"), "Accepta"))
                    {
                        fMessage.ShowDialog();
                    }
                }
            }
            catch (System.Exception exception)
            {
                using (FMessage fMessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }

                // Logged after the dialog closes; this depends on the Load handler having set log.
                this.log.Error(exception);
            }
            finally
            {
                try
                {
                    if (certificate != null)
                    {
                        certificate.Dispose();
                        certificate = null;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
