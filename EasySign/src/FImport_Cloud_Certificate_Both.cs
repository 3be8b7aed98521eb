/*
 * Lets a user find their cloud signing certificates at one of two remote services and import the
 * chosen one into the current user's personal Windows store, linked to a cloud key storage
 * provider. The username text picks the service: an e-mail address selects the login-based Intesi
 * path, and a phone number selects the alias-based Gratz path. The reload button sets the proxy,
 * fills Intesi_Cloud_Certificates or Gratz_Cloud_Certificates along with Cloud_Certificates_IDs,
 * and binds a DataTable to the combo box. The view and import buttons read those same fields, so a
 * reload must come first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EasySign.Properties;
using log4net;

namespace EasySign
{
  public class FImport_Cloud_Certificate_Both : Form
  {
    /// <summary>
    /// Starts as a fresh instance; the second constructor replaces it with the caller's object,
    /// which is handed on to FCertificate when a certificate is viewed.
    /// </summary>
    private ApplicationData _ApplicationData = new ApplicationData(true);
    /// <summary>
    /// Each tuple pairs one credential that passed the filter with its position in
    /// Cloud_Certificates_IDs. That position, not the list index, becomes the combo row's Value and
    /// is used to find the entry again.
    /// </summary>
    private List<Tuple<Credentials_Info_Response_IT, int>> Intesi_Cloud_Certificates;
    /// <summary>
    /// Holds the last credential whose description matched the alias, with its position in
    /// Cloud_Certificates_IDs. It is null until a match is found and is reset at the start of every
    /// Gratz lookup.
    /// </summary>
    private Tuple<Credentials_Info_Response, int> Gratz_Cloud_Certificates;
    /// <summary>
    /// Both paths write the full id list returned by the service's Credentials_List here, so a
    /// reload for one service replaces the other's ids. The int stored with each certificate
    /// indexes into this array when the key container name is built.
    /// </summary>
    private string[] Cloud_Certificates_IDs;
    /// <summary>
    /// Set by txtUsername_TextChanged and read by reload, view and import to pick a service. Both
    /// start false. If the username has never matched either pattern, reload shows the general
    /// error.
    /// </summary>
    private bool IsIntesiCertificate;
    private bool IsGratzCertificate;
    private Regex regexEmail = new Regex("^[\\w\\-.]+@[\\w\\-.]+\\.[\\w\\-.]+$");
    private Regex regexPhoneNumber = new Regex("^\\+[0-9]{1}|[0-9]{3}[0-9]{3,14}$");
    /// <summary>
    /// These four fields are filled by LoadProxySettings. An empty Proxy_IP means no proxy object
    /// is built.
    /// </summary>
    private string Proxy_IP = "";
    private string Proxy_Port = "";
    private string Proxy_Username = "";
    private string Proxy_Password = "";
    private bool MenuKey = false;
    /// <summary>
    /// Assigned in InitializeLanguageManager, which both constructors run. Every message shown
    /// through FMessage is looked up through it.
    /// </summary>
    private ResourceManager rm;
    /// <summary>
    /// Remains null until a proxy address is configured. Once built, it is also installed as the
    /// process-wide WebRequest default.
    /// </summary>
    private WebProxy webProxy = null;
    /// <summary>
    /// Assigned only in the Load handler, so the handlers that log depend on the form having been
    /// loaded before they run.
    /// </summary>
    protected ILog log;
    private StatusBarPanel stpMain;
    private GroupBox grpMain;
    private Panel pnlMain;
    private StatusBar stbMain;
    private PictureBox pcbBanner;
    private Button btnInchide;
    private ToolTip Main_Tool_Tip;
    private IContainer components;
    private Button btnImportCertificatCloud;
    private Label lblMessage;
    private Button btnReincarcaCertificateCloud;
    private Label lblCertificat;
    private ComboBox cmbCertificate;
    private Button btnVCertificat;
    private TextBox txtPassword;
    private TextBox txtUsername;
    private Label lblPasswordAlias;
    private Label lblUsername;
    private Container Components;

    public FImport_Cloud_Certificate_Both()
    {
      // InitializeComponent must run first, because InitializeLanguageManager writes text and
      // tooltips onto the controls it creates.
      this.InitializeComponent();
      this.InitializeLanguageManager();
      // Registers the license with the certificate library's global state before any SBX509
      // certificate object is created by this form.
      SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
    }

    public FImport_Cloud_Certificate_Both(ApplicationData ApplicationData)
    {
      this.InitializeComponent();
      this.InitializeLanguageManager();
      SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
      this._ApplicationData = ApplicationData;
    }

    protected override void Dispose(bool Disposing)
    {
      // Releases the components container, which owns the tooltip, before the base form disposes
      // its controls.
      if (Disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(Disposing);
    }

    /// <summary>
    /// Builds the fixed-size layout of banner, message label, username and password boxes,
    /// certificate combo with view and reload buttons, and import and close buttons. Every text and
    /// tooltip set here is replaced by InitializeLanguageManager.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (FImport_Cloud_Certificate_Both));
      this.stbMain = new StatusBar();
      this.stpMain = new StatusBarPanel();
      this.grpMain = new GroupBox();
      this.btnImportCertificatCloud = new Button();
      this.btnInchide = new Button();
      this.pnlMain = new Panel();
      this.btnReincarcaCertificateCloud = new Button();
      this.lblCertificat = new Label();
      this.cmbCertificate = new ComboBox();
      this.btnVCertificat = new Button();
      this.lblMessage = new Label();
      this.txtPassword = new TextBox();
      this.txtUsername = new TextBox();
      this.lblPasswordAlias = new Label();
      this.pcbBanner = new PictureBox();
      this.lblUsername = new Label();
      this.Main_Tool_Tip = new ToolTip(this.components);
      ((ISupportInitialize) this.stpMain).BeginInit();
      this.grpMain.SuspendLayout();
      this.pnlMain.SuspendLayout();
      ((ISupportInitialize) this.pcbBanner).BeginInit();
      this.SuspendLayout();
      this.stbMain.Location = new Point(0, 390);
      this.stbMain.Name = "stbMain";
      this.stbMain.Panels.AddRange(new StatusBarPanel[1]
      {
        this.stpMain
      });
      this.stbMain.ShowPanels = true;
      this.stbMain.Size = new Size(582, 25);
      this.stbMain.TabIndex = 0;
      this.stbMain.Text = "stbMain";
      this.stpMain.Name = "stpMain";
      this.stpMain.Width = 1000;
      this.grpMain.Controls.Add(this.btnImportCertificatCloud);
      this.grpMain.Controls.Add(this.btnInchide);
      this.grpMain.Controls.Add(this.pnlMain);
      this.grpMain.Dock = DockStyle.Fill;
      this.grpMain.Location = new Point(0, 0);
      this.grpMain.Name = "grpMain";
      this.grpMain.Size = new Size(582, 390);
      this.grpMain.TabIndex = 0;
      this.grpMain.TabStop = false;
      this.btnImportCertificatCloud.Anchor = AnchorStyles.None;
      this.btnImportCertificatCloud.Cursor = Cursors.Hand;
      this.btnImportCertificatCloud.Font = new Font("Microsoft Sans Serif", 10f);
      this.btnImportCertificatCloud.Image = (Image) componentResourceManager.GetObject("btnImportCertificatCloud.Image");
      this.btnImportCertificatCloud.ImageAlign = ContentAlignment.MiddleLeft;
      this.btnImportCertificatCloud.Location = new Point(267, 348);
      this.btnImportCertificatCloud.Name = "btnImportCertificatCloud";
      this.btnImportCertificatCloud.Size = new Size(147, 37);
      this.btnImportCertificatCloud.TabIndex = 2;
      this.btnImportCertificatCloud.Text = "Import";
      this.btnImportCertificatCloud.TextAlign = ContentAlignment.MiddleRight;
      this.Main_Tool_Tip.SetToolTip(this.btnImportCertificatCloud, "Apasa pentru a semna documentul");
      this.btnImportCertificatCloud.Click += new EventHandler(this.btnImportCertificatCloud_Click);
      this.btnInchide.Anchor = AnchorStyles.None;
      this.btnInchide.Cursor = Cursors.Hand;
      this.btnInchide.DialogResult = DialogResult.Cancel;
      this.btnInchide.Font = new Font("Microsoft Sans Serif", 10f);
      this.btnInchide.Image = (Image) componentResourceManager.GetObject("btnInchide.Image");
      this.btnInchide.ImageAlign = ContentAlignment.MiddleLeft;
      this.btnInchide.Location = new Point(421, 348);
      this.btnInchide.Name = "btnInchide";
      this.btnInchide.Size = new Size(146, 37);
      this.btnInchide.TabIndex = 3;
      this.btnInchide.Text = "Inchide";
      this.btnInchide.TextAlign = ContentAlignment.MiddleRight;
      this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
      this.btnInchide.Click += new EventHandler(this.btnInchide_Click);
      this.pnlMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.pnlMain.Controls.Add(this.btnReincarcaCertificateCloud);
      this.pnlMain.Controls.Add(this.lblCertificat);
      this.pnlMain.Controls.Add(this.cmbCertificate);
      this.pnlMain.Controls.Add(this.btnVCertificat);
      this.pnlMain.Controls.Add(this.lblMessage);
      this.pnlMain.Controls.Add(this.txtPassword);
      this.pnlMain.Controls.Add(this.txtUsername);
      this.pnlMain.Controls.Add(this.lblPasswordAlias);
      this.pnlMain.Controls.Add(this.pcbBanner);
      this.pnlMain.Controls.Add(this.lblUsername);
      this.pnlMain.Location = new Point(14, 17);
      this.pnlMain.Name = "pnlMain";
      this.pnlMain.Size = new Size(554, 314);
      this.pnlMain.TabIndex = 0;
      this.btnReincarcaCertificateCloud.Anchor = AnchorStyles.None;
      this.btnReincarcaCertificateCloud.Cursor = Cursors.Hand;
      this.btnReincarcaCertificateCloud.Image = (Image) componentResourceManager.GetObject("btnReincarcaCertificateCloud.Image");
      this.btnReincarcaCertificateCloud.Location = new Point(524, 213);
      this.btnReincarcaCertificateCloud.Name = "btnReincarcaCertificateCloud";
      this.btnReincarcaCertificateCloud.Size = new Size(30, 24);
      this.btnReincarcaCertificateCloud.TabIndex = 13;
      this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, "Apasa pentru a incarca lista de certificate cloud asociate numarului de telefon mobil introdus");
      this.btnReincarcaCertificateCloud.Click += new EventHandler(this.btnReincarcaCertificateCloud_Click);
      this.lblCertificat.Anchor = AnchorStyles.None;
      this.lblCertificat.BorderStyle = BorderStyle.Fixed3D;
      this.lblCertificat.ForeColor = Color.DarkRed;
      this.lblCertificat.Location = new Point(3, 214);
      this.lblCertificat.Name = "lblCertificat";
      this.lblCertificat.Size = new Size(99, 25);
      this.lblCertificat.TabIndex = 12;
      this.lblCertificat.Text = "Certificat";
      this.lblCertificat.TextAlign = ContentAlignment.MiddleLeft;
      this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul cloud care va fi importat");
      this.lblCertificat.Click += new EventHandler(this.lblCertificat_Click);
      this.cmbCertificate.Anchor = AnchorStyles.None;
      this.cmbCertificate.Cursor = Cursors.Hand;
      this.cmbCertificate.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cmbCertificate.Font = new Font("Courier New", 8.5f);
      this.cmbCertificate.Location = new Point(101, 214);
      this.cmbCertificate.Name = "cmbCertificate";
      this.cmbCertificate.Size = new Size(394, 25);
      this.cmbCertificate.TabIndex = 10;
      this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, "Apasa pentru a selecta certificatul cloud pe care doresti sa il importi");
      this.cmbCertificate.SelectedIndexChanged += new EventHandler(this.cmbCertificate_SelectedIndexChanged);
      this.btnVCertificat.Anchor = AnchorStyles.None;
      this.btnVCertificat.Cursor = Cursors.Hand;
      this.btnVCertificat.Image = (Image) componentResourceManager.GetObject("btnVCertificat.Image");
      this.btnVCertificat.Location = new Point(495, 213);
      this.btnVCertificat.Name = "btnVCertificat";
      this.btnVCertificat.Size = new Size(30, 24);
      this.btnVCertificat.TabIndex = 11;
      this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
      this.btnVCertificat.Click += new EventHandler(this.btnVCertificat_Click);
      this.lblMessage.Anchor = AnchorStyles.None;
      this.lblMessage.BorderStyle = BorderStyle.Fixed3D;
      this.lblMessage.ForeColor = Color.DarkRed;
      this.lblMessage.Location = new Point(1, 81);
      this.lblMessage.Name = "lblMessage";
      this.lblMessage.Size = new Size(553, 47);
      this.lblMessage.TabIndex = 9;
      this.lblMessage.Text = "For cloudsignature certificate insert email address and password.\\nFor mSign certificate, insert phone number and Alias.";
      this.lblMessage.TextAlign = ContentAlignment.MiddleLeft;
      this.txtPassword.Anchor = AnchorStyles.None;
      this.txtPassword.Font = new Font("Courier New", 8.5f);
      this.txtPassword.Location = new Point(101, 176);
      this.txtPassword.Name = "txtPassword";
      this.txtPassword.Size = new Size(452, 24);
      this.txtPassword.TabIndex = 1;
      this.txtPassword.UseSystemPasswordChar = true;
      this.txtUsername.Anchor = AnchorStyles.None;
      this.txtUsername.Font = new Font("Courier New", 8.5f);
      this.txtUsername.Location = new Point(101, 138);
      this.txtUsername.Name = "txtUsername";
      this.txtUsername.Size = new Size(452, 24);
      this.txtUsername.TabIndex = 0;
      this.txtUsername.TextChanged += new EventHandler(this.txtUsername_TextChanged);
      this.lblPasswordAlias.Anchor = AnchorStyles.None;
      this.lblPasswordAlias.BorderStyle = BorderStyle.Fixed3D;
      this.lblPasswordAlias.ForeColor = Color.DarkRed;
      this.lblPasswordAlias.Location = new Point(3, 175);
      this.lblPasswordAlias.Name = "lblPasswordAlias";
      this.lblPasswordAlias.Size = new Size(99, 25);
      this.lblPasswordAlias.TabIndex = 8;
      this.lblPasswordAlias.Text = "Password/Alias";
      this.lblPasswordAlias.TextAlign = ContentAlignment.MiddleLeft;
      this.pcbBanner.Cursor = Cursors.Hand;
      this.pcbBanner.Dock = DockStyle.Top;
      this.pcbBanner.Image = (Image) componentResourceManager.GetObject("pcbBanner.Image");
      this.pcbBanner.Location = new Point(0, 0);
      this.pcbBanner.Name = "pcbBanner";
      this.pcbBanner.Size = new Size(554, 69);
      this.pcbBanner.SizeMode = PictureBoxSizeMode.StretchImage;
      this.pcbBanner.TabIndex = 7;
      this.pcbBanner.TabStop = false;
      this.lblUsername.Anchor = AnchorStyles.None;
      this.lblUsername.BorderStyle = BorderStyle.Fixed3D;
      this.lblUsername.ForeColor = Color.DarkRed;
      this.lblUsername.Location = new Point(3, 135);
      this.lblUsername.Name = "lblUsername";
      this.lblUsername.Size = new Size(99, 26);
      this.lblUsername.TabIndex = 0;
      this.lblUsername.Text = "Username";
      this.lblUsername.TextAlign = ContentAlignment.MiddleLeft;
      this.AutoScaleBaseSize = new Size(6, 15);
      this.CancelButton = this.btnInchide;
      this.ClientSize = new Size(582, 415);
      this.Controls.Add(this.grpMain);
      this.Controls.Add(this.stbMain);
      this.Icon = (Icon) componentResourceManager.GetObject("$this.Icon");
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MaximumSize = new Size(600, 462);
      this.MinimumSize = new Size(600, 462);
      this.Name = nameof (FImport_Cloud_Certificate_Both);
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "EasySign (Import certificat cloud)";
      this.Load += new EventHandler(this.FImport_Cloud_Certificate_Both_Load);
      ((ISupportInitialize) this.stpMain).EndInit();
      this.grpMain.ResumeLayout(false);
      this.pnlMain.ResumeLayout(false);
      this.pnlMain.PerformLayout();
      ((ISupportInitialize) this.pcbBanner).EndInit();
      this.ResumeLayout(false);
    }

    private void FImport_Cloud_Certificate_Both_Load(object Sender, EventArgs E)
    {
      // Configures log4net under the per-user application data folder before the logger for this
      // form is requested, so that the start message is written with that configuration.
      CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
      this.log = LogManager.GetLogger(typeof (FImport_Cloud_Certificate_Both));
      this.log.Info("Import cloud certificate started.\r\n");
      // Selection and viewing stay disabled until a reload produces at least one certificate.
      this.cmbCertificate.Enabled = false;
      this.btnVCertificat.Enabled = false;
    }

    /// <summary>
    /// Closing this window ends the whole application, not just this form.
    /// </summary>
    private void btnInchide_Click(object Sender, EventArgs E) => Application.Exit();

    private void FImport_Cloud_Certificate_Both_KeyUp(object Sender, KeyEventArgs E)
    {
      if (!(E.KeyCode.ToString() == "Menu"))
        return;
      this.MenuKey = false;
    }

    private void FImport_Cloud_Certificate_Both_KeyDown(object Sender, KeyEventArgs E)
    {
      if (E.KeyCode.ToString() == "Menu")
        this.MenuKey = true;
    }

    private void FImport_Cloud_Certificate_Both_Closed(object Sender, EventArgs E) => Application.Exit();

    private void pcbBanner_Click_1(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Loads the resource manager for the language saved in the settings, then sets the title,
    /// banner image, labels, button texts and tooltips from its keyed strings.
    /// </summary>
    private void InitializeLanguageManager()
    {
      this.rm = CApplication.InitializaLanguageManager(Settings.Default.Language, Assembly.GetExecutingAssembly());
      this.Text = "EasySign (" + this.rm.GetString("ImportCloudCertificateTitle") + ")";
      this.pcbBanner.Image = (Image) this.rm.GetObject("pcbBanner");
      // The resource text holds a literal backslash-n pair, and Replace turns it into a real line
      // break, so the label shows the two instructions on separate lines.
      this.lblMessage.Text = this.rm.GetString("lblMessageImportBoth").Replace("\\n", Environment.NewLine);
      this.lblUsername.Text = this.rm.GetString("lblUsername");
      this.Main_Tool_Tip.SetToolTip(this.lblUsername, this.rm.GetString("ttlblUsername"));
      this.Main_Tool_Tip.SetToolTip(this.txtUsername, this.rm.GetString("tttxtUsername"));
      this.lblPasswordAlias.Text = this.rm.GetString("lblPasswordAlias");
      this.Main_Tool_Tip.SetToolTip(this.lblPasswordAlias, this.rm.GetString("ttlblPasswordAlias"));
      this.Main_Tool_Tip.SetToolTip(this.txtPassword, this.rm.GetString("tttxtPasswordAlias"));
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
    /// The proxy settings come either from the system proxy or from the saved settings. When the
    /// system resolves the probe address to itself, no proxy is used. The result is set as the
    /// process-wide default proxy.
    /// </summary>
    private void LoadProxySettings()
    {
      // When the direct-connection setting is on, no proxy value is read from the system or the
      // settings.
      if (!Settings.Default.Direct_Internet_Connection_No_Proxy)
      {
        // The setting is stored as text and compared exactly with "true", so any other spelling
        // falls back to the saved proxy address and port.
        if (Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
        {
          // Asks the system proxy which address it would use for a fixed probe URL. When the URL
          // is bypassed, GetProxy returns the URL itself, which is what the next check detects.
          this.Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.dradavel.ro")).Host;
          this.Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.dradavel.ro")).Port.ToString();
          if (this.Proxy_IP.Equals("www.dradavel.ro"))
          {
            this.Proxy_IP = "";
            this.Proxy_Port = "";
          }
        }
        else
        {
          this.Proxy_IP = Settings.Default.Proxy_IP;
          this.Proxy_Port = Settings.Default.Proxy_Port;
        }
        this.Proxy_Username = Settings.Default.Proxy_Username;
        this.Proxy_Password = Settings.Default.Proxy_Password;
      }
      // With no proxy address, the method returns early and leaves WebRequest.DefaultWebProxy as
      // it was.
      if (!(this.Proxy_IP != ""))
        return;
      // int.Parse throws if the port setting is empty or not numeric; the exception reaches the
      // reload handler's catch block.
      this.webProxy = new WebProxy(this.Proxy_IP, int.Parse(this.Proxy_Port));
      // With no proxy username, the proxy authenticates using the logged-on user's credentials.
      if (this.Proxy_Username == "")
        this.webProxy.UseDefaultCredentials = true;
      else
        this.webProxy.Credentials = new NetworkCredential(this.Proxy_Username, this.Proxy_Password);
      WebRequest.DefaultWebProxy = this.webProxy;
    }

    /// <summary>
    /// Dispatches on the service chosen from the username. When neither flag is set, the click does
    /// nothing.
    /// </summary>
    private void btnImportCertificatCloud_Click(object sender, EventArgs e)
    {
      if (this.IsIntesiCertificate)
        this.ImportIntesiCertificate();
      else if (this.IsGratzCertificate)
        this.ImportGratzCertificate();
    }

    /// <summary>
    /// The handler clears the list, checks that both fields are filled, configures the proxy, and
    /// lets the chosen service rebuild the combo box. It then enables the selection only if at
    /// least one certificate row exists. Any exception shows the general error, and the cursor is
    /// restored in every case.
    /// </summary>
    private void btnReincarcaCertificateCloud_Click(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;
      // Clearing the DataSource first is needed, because Items.Clear throws while a data source is
      // bound.
      this.cmbCertificate.DataSource = null;
      this.cmbCertificate.Items.Clear();
      try
      {
        // Both fields are required for either service: password for the e-mail login, alias for
        // the phone lookup.
        if (this.txtUsername.Text.Equals("") || this.txtPassword.Text.Equals(""))
        {
          using (FMessage fmessage = new FMessage(this.rm.GetString("Insert_Credentials"), "Accepta"))
            fmessage.ShowDialog();
        }
        else
        {
          // The proxy is set before either service is contacted, so both clients' web requests go
          // through WebRequest.DefaultWebProxy.
          this.LoadProxySettings();
          if (this.IsIntesiCertificate)
          {
            this.log.Info("Try to get QC-Cloud-IT certificates.\r\n");
            this.LoadIntesiCertificate(this.txtUsername.Text, this.txtPassword.Text);
          }
          else if (this.IsGratzCertificate)
          {
            this.log.Info("Try to get QC-Cloud-AT certificates.\r\n");
            this.LoadGratzCertificate(this.txtUsername.Text, this.txtPassword.Text);
          }
          else
          {
            using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
              fmessage.ShowDialog();
          }
          // Item 0 is always the blank placeholder row, so more than one item means at least one
          // certificate was listed. With exactly one certificate it is selected automatically.
          if (this.cmbCertificate.Items.Count > 1)
          {
            this.cmbCertificate.Enabled = true;
            this.btnVCertificat.Enabled = true;
            if (this.cmbCertificate.Items.Count == 2)
              this.cmbCertificate.SelectedIndex = 1;
          }
          else
          {
            using (FMessage fmessage = new FMessage(this.rm.GetString("Error_Import_Both"), "Accepta"))
              fmessage.ShowDialog();
            this.log.Error("Could not find any certificate with inserted values");
          }
        }
      }
      catch (Exception ex)
      {
        using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
          fmessage.ShowDialog();
        this.log.Error(ex);
      }
      finally
      {
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Builds a three-column DataTable from Intesi_Cloud_Certificates: display text, the stored id
    /// position as Value, and an unused Selected flag. It then binds the table to the combo box.
    /// Nothing is filtered here, because LoadIntesiCertificate already kept only valid credentials.
    /// </summary>
    private void Load_Intesi_Certificates_List()
    {
      // The combo box is unbound and emptied before the table is built, so that it shows no old
      // rows while the table is being filled.
      this.cmbCertificate.DataSource = null;
      this.cmbCertificate.Items.Clear();
      DataTable certificatesTable = new DataTable();
      certificatesTable.Columns.Add("Text", typeof (string));
      certificatesTable.Columns.Add("Value", typeof (int));
      certificatesTable.Columns.Add("Selected", typeof (bool));
      try
      {
        // The blank row with value -1 occupies index 0, which the view and import handlers treat
        // as "no selection".
        DataRow emptyRow = certificatesTable.NewRow();
        emptyRow["Text"] = "";
        emptyRow["Value"] = -1;
        emptyRow["Selected"] = false;
        certificatesTable.Rows.Add(emptyRow);
        if (this.Intesi_Cloud_Certificates != null)
        {
          for (int index = 0; index < this.Intesi_Cloud_Certificates.Count; ++index)
          {
            // Only the first entry of the credential's certificate array is shown;
            // LoadIntesiCertificate has already ensured that the array is not empty.
            Credentials_Info_Response_IT credentials = this.Intesi_Cloud_Certificates[index].Item1;
            SBX509.TElX509Certificate certificate = null;
            try
            {
              // A certificate that fails to decode or parse is logged and left out of the list,
              // while the loop goes on with the rest.
              byte[] certificateBytes = Convert.FromBase64String(credentials.cert.certificates[0]);
              certificate = new SBX509.TElX509Certificate();
              certificate.LoadFromBufferAuto(certificateBytes, 0, certificateBytes.Length, "");
              DataRow certificateRow = certificatesTable.NewRow();
              certificateRow["Text"] = "Unknown";
              certificateRow["Text"] = certificate.SubjectName.CommonName;
              // The subject is padded or cut to exactly 20 characters, with 17 characters plus
              // "..." when cut, so issuer names align. The whole line is then capped at 70
              // characters.
              if (certificateRow["Text"].ToString().Length > 20)
              {
                // For example, a subject of "ABC" is padded with 17 spaces, while a 25-character
                // subject keeps its first 17 characters.
                certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 17) + "...";
              }
              else
              {
                for (int length = certificateRow["Text"].ToString().Length; length < 20; ++length)
                  certificateRow["Text"] = certificateRow["Text"]?.ToString() + " ";
              }
              // The issuer's common name is used when it has one; otherwise its organizational
              // unit is appended.
              if (!certificate.IssuerName.CommonName.Equals(""))
                certificateRow["Text"] = certificateRow["Text"]?.ToString() + certificate.IssuerName.CommonName;
              else
                certificateRow["Text"] = certificateRow["Text"]?.ToString() + certificate.IssuerName.OrganizationUnit;
              // For example, a 20-character subject followed by a 60-character issuer gives 80
              // characters, which is cut to 67 plus "...".
              if (certificateRow["Text"].ToString().Length > 70)
                certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 67) + "...";
              // The row's Value is the position in Cloud_Certificates_IDs stored with the
              // credential, not the row index. View and import both search by this value.
              certificateRow["Value"] = this.Intesi_Cloud_Certificates[index].Item2;
              certificatesTable.Rows.Add(certificateRow);
            }
            catch (Exception ex)
            {
              this.log.Error(ex);
            }
            finally
            {
              if (certificate != null)
              {
                try
                {
                  ((Component) certificate).Dispose();
                  certificate = null;
                }
                catch
                {
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Only failures outside the per-certificate try land here. The table then holds the
        // placeholder row and an error row, both with Value -1, and is still bound below.
        using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
          fmessage.ShowDialog();
        this.log.Error(ex);
        DataRow row = certificatesTable.NewRow();
        row["Text"] = "Error loading certificates list!";
        row["Value"] = -1;
        row["Selected"] = false;
        certificatesTable.Rows.Add(row);
      }
      // BeginUpdate and EndUpdate suppress redraws while the table is rebound with Text as the
      // display member and Value as the value member.
      this.cmbCertificate.BeginUpdate();
      this.cmbCertificate.DataSource = null;
      this.cmbCertificate.Items.Clear();
      this.cmbCertificate.DataSource = certificatesTable;
      this.cmbCertificate.DisplayMember = "Text";
      this.cmbCertificate.ValueMember = "Value";
      this.cmbCertificate.EndUpdate();
    }

    /// <summary>
    /// Rebuilds a certificate object from the stored base64 data of the chosen service and shows it
    /// in FCertificate. The local object is disposed in the finally block after the dialog closes.
    /// </summary>
    private void btnVCertificat_Click(object sender, EventArgs e)
    {
      SBX509.TElX509Certificate certificate = null;
      try
      {
        // Index 0 is the placeholder row, so a real certificate must be selected first.
        if (this.cmbCertificate.SelectedIndex > 0)
        {
          byte[] certificateBytes = null;
          if (this.IsIntesiCertificate)
            certificateBytes = Convert.FromBase64String(this.Intesi_Cloud_Certificates.Find(c => c.Item2 == Convert.ToInt32(this.cmbCertificate.SelectedValue)).Item1.cert.certificates[0]);
          if (this.IsGratzCertificate)
            certificateBytes = Convert.FromBase64String(this.Gratz_Cloud_Certificates.Item1.cert.certificates[0]);
          certificate = new SBX509.TElX509Certificate();
          certificate.LoadFromBufferAuto(certificateBytes, 0, certificateBytes.Length, "");
          if (certificate != null)
          {
            // FCertificate is shown modally with this form as its owner, so the certificate is
            // still alive while the dialog uses it.
            new FCertificate(this._ApplicationData, certificate, this).ShowDialog();
          }
          else
          {
            using (FMessage fmessage = new FMessage(this.rm.GetString("Missing_Certificate"), "Accepta"))
              fmessage.ShowDialog();
          }
        }
        else
        {
          using (FMessage fmessage = new FMessage(this.rm.GetString("Must_Select_Certificate"), "Accepta"))
            fmessage.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
          fmessage.ShowDialog();
        this.log.Error(ex);
      }
      finally
      {
        if (certificate != null)
        {
          try
          {
            ((Component) certificate).Dispose();
            certificate = null;
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Builds the combo list from one Gratz credential: the placeholder row plus, when the
    /// certificate can be parsed, is unexpired and can sign, a row whose Value is the given id
    /// position. LoadGratzCertificate calls it once for each matching credential.
    /// </summary>
    private void Load_Gratz_Certificates_List(Credentials_Info_Response rsp, int index)
    {
      this.cmbCertificate.DataSource = null;
      this.cmbCertificate.Items.Clear();
      DataTable certificatesTable = new DataTable();
      certificatesTable.Columns.Add("Text", typeof (string));
      certificatesTable.Columns.Add("Value", typeof (int));
      certificatesTable.Columns.Add("Selected", typeof (bool));
      try
      {
        DataRow emptyRow = certificatesTable.NewRow();
        emptyRow["Text"] = "";
        emptyRow["Value"] = -1;
        emptyRow["Selected"] = false;
        certificatesTable.Rows.Add(emptyRow);
        if (rsp != null)
        {
          // An empty certificate array ends the method early, so the combo box is not rebound and
          // stays empty after the Clear above.
          if (rsp.cert != null && rsp.cert.certificates != null && rsp.cert.certificates.Length == 0)
            return;
          SBX509.TElX509Certificate certificate = null;
          try
          {
            byte[] certificateBytes = Convert.FromBase64String(rsp.cert.certificates[0]);
            certificate = new SBX509.TElX509Certificate();
            certificate.LoadFromBufferAuto(certificateBytes, 0, certificateBytes.Length, "");
            DataRow certificateRow = certificatesTable.NewRow();
            certificateRow["Text"] = "Unknown";
            // The text is the subject common name followed by the card alias in parentheses, with
            // the "Card alias: " prefix removed from the description.
            certificateRow["Text"] = certificate.SubjectName.CommonName + " (" + rsp.description.Replace("Card alias: ", "") + ")";
            // The subject and alias are padded or cut to 30 characters so issuer names line up in
            // the monospace font. For example, a 35-character name becomes the first 27 characters
            // plus "...".
            if (certificateRow["Text"].ToString().Length > 30)
            {
              certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 27) + "...";
            }
            else
            {
              for (int length = certificateRow["Text"].ToString().Length; length < 30; ++length)
                certificateRow["Text"] = certificateRow["Text"]?.ToString() + " ";
            }
            if (!certificate.IssuerName.CommonName.Equals(""))
              certificateRow["Text"] = certificateRow["Text"]?.ToString() + certificate.IssuerName.CommonName;
            else
              certificateRow["Text"] = certificateRow["Text"]?.ToString() + certificate.IssuerName.OrganizationUnit;
            if (certificateRow["Text"].ToString().Length > 70)
              certificateRow["Text"] = certificateRow["Text"].ToString().Substring(0, 67) + "...";
            // As with the Intesi list, Value is the credential's position in
            // Cloud_Certificates_IDs.
            certificateRow["Value"] = index;
            // Only certificates that are not expired and can sign are listed, while
            // Gratz_Cloud_Certificates has already been set. Import and view can therefore still
            // use a certificate that was filtered out here.
            if (certificate.ValidTo > DateTime.Now.ToUniversalTime() && certificate.CanSign)
              certificatesTable.Rows.Add(certificateRow);
          }
          catch (Exception ex)
          {
            this.log.Error(ex);
          }
          finally
          {
            if (certificate != null)
            {
              try
              {
                ((Component) certificate).Dispose();
                certificate = null;
              }
              catch
              {
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
          fmessage.ShowDialog();
        this.log.Error(ex);
        DataRow row = certificatesTable.NewRow();
        row["Text"] = "Error loading certificates list!";
        row["Value"] = -1;
        row["Selected"] = false;
        certificatesTable.Rows.Add(row);
      }
      this.cmbCertificate.BeginUpdate();
      this.cmbCertificate.DataSource = null;
      this.cmbCertificate.Items.Clear();
      this.cmbCertificate.DataSource = certificatesTable;
      this.cmbCertificate.DisplayMember = "Text";
      this.cmbCertificate.ValueMember = "Value";
      this.cmbCertificate.EndUpdate();
    }

    /// <summary>
    /// The list is rebuilt on every reload so that stale entries from a previous login never
    /// remain.
    /// </summary>
    private void LoadIntesiCertificate(string username, string password)
    {
      if (this.Intesi_Cloud_Certificates != null)
      {
        this.Intesi_Cloud_Certificates.Clear();
        this.Intesi_Cloud_Certificates = null;
        this.Cloud_Certificates_IDs = null;
        this.Intesi_Cloud_Certificates = new List<Tuple<Credentials_Info_Response_IT, int>>();
      }
      else
        this.Intesi_Cloud_Certificates = new List<Tuple<Credentials_Info_Response_IT, int>>();
      // A new client is created for each reload. The access token from the login is passed to both
      // later calls.
      CSC_API_Client_IT cscApiClientIt = new CSC_API_Client_IT();
      this.log.Info("Try to authenticate to (test)services.clousignature.com");
      // The login uses the e-mail and password typed by the user.
      string accessToken = cscApiClientIt.Auth_Login(username, password);
      // A null token means the login failed; the combo box is then left empty and the caller
      // reports that nothing was found.
      if (accessToken == null)
      {
        this.log.Error("Wrong username or password");
      }
      else
      {
        // A null id list returns before Load_Intesi_Certificates_List runs, so the combo box stays
        // empty and the caller reports that no certificate was found.
        this.Cloud_Certificates_IDs = cscApiClientIt.Credentials_List(accessToken);
        if (this.Cloud_Certificates_IDs == null)
          return;
        // The counter starts at -1 and is incremented before each use, so the first id gets
        // position 0. For example, with three ids where only the third is valid, the list holds
        // one tuple with Item2 = 2.
        int credentialIndex = -1;
        foreach (string credentialId in this.Cloud_Certificates_IDs)
        {
          ++credentialIndex;
          Credentials_Info_Response_IT credentials = cscApiClientIt.Credentials_Info(accessToken, credentialId);
          // Only credentials that have at least one certificate and the status "valid" are kept.
          // The index counter still advances for skipped ids so that Item2 stays aligned with
          // Cloud_Certificates_IDs.
          if (credentials != null && credentials.cert != null && (credentials.cert.certificates != null && credentials.cert.certificates.Length != 0) && credentials.cert.status.Equals("valid"))
            this.Intesi_Cloud_Certificates.Add(new Tuple<Credentials_Info_Response_IT, int>(credentials, credentialIndex));
        }
        // The combo box is rebuilt once, after every credential has been fetched and filtered.
        this.Load_Intesi_Certificates_List();
      }
    }

    /// <summary>
    /// The service is chosen from the shape of the username: an e-mail picks the first service, a
    /// phone number the second. If both patterns match, the phone number wins because it is tested
    /// last. If neither matches, the previous choice is kept.
    /// </summary>
    private void txtUsername_TextChanged(object sender, EventArgs e)
    {
      if (this.regexEmail.IsMatch(this.txtUsername.Text))
      {
        this.IsIntesiCertificate = true;
        this.IsGratzCertificate = false;
        this.txtPassword.UseSystemPasswordChar = true;
      }
      if (!this.regexPhoneNumber.IsMatch(this.txtUsername.Text))
        return;
      this.IsIntesiCertificate = false;
      this.IsGratzCertificate = true;
      // For a phone number the second field holds an alias, so it is cleared and shown in plain
      // text.
      this.txtPassword.Text = "";
      this.txtPassword.UseSystemPasswordChar = false;
    }

    private void lblCertificat_Click(object sender, EventArgs e)
    {
    }

    private void cmbCertificate_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Every credential for the phone number is fetched, and those whose description equals "Card
    /// alias: " plus the alias are kept. Each match rebuilds the combo box, so only the last match
    /// remains listed.
    /// </summary>
    private void LoadGratzCertificate(string mobile_phone, string alias)
    {
      // A match of an earlier lookup is forgotten.
      this.Gratz_Cloud_Certificates = null;
      // This service needs no login. The credential ids are listed from the phone number alone.
      CSC_API_Client cscApiClient = new CSC_API_Client();
      this.Cloud_Certificates_IDs = cscApiClient.Credentials_List(mobile_phone);
      if (this.Cloud_Certificates_IDs == null)
        return;
      // The position counter starts at 0 and advances at the end of every pass, including passes
      // whose fetch failed or did not match.
      int index = 0;
      foreach (string credentialId in this.Cloud_Certificates_IDs)
      {
        Credentials_Info_Response InCertificate = null;
        try
        {
          InCertificate = cscApiClient.Credentials_Info(credentialId);
        }
        catch (Exception ex)
        {
          InCertificate = null;
          this.log.Error(ex);
        }
        // A failure fetching one credential is logged and that credential is skipped; the index
        // still advances.
        if (InCertificate != null && InCertificate.description != null && InCertificate.description.Equals("Card alias: " + alias))
        {
          this.Gratz_Cloud_Certificates = new Tuple<Credentials_Info_Response, int>(InCertificate, index);
          this.Load_Gratz_Certificates_List(InCertificate, index);
        }
        ++index;
      }
    }

    /// <summary>
    /// Imports the selected Intesi certificate by attaching key provider information that names the
    /// cloud key container, then adds it to the current user's personal store. Success or failure
    /// is reported in a message box, and the wait cursor is reset in every case.
    /// </summary>
    private void ImportIntesiCertificate()
    {
      IntPtr provInfoPointer = IntPtr.Zero;
      this.Cursor = Cursors.WaitCursor;
      try
      {
        // Index 0 is the blank placeholder row, so an import needs a real certificate row to be
        // selected.
        if (this.cmbCertificate.SelectedIndex > 0)
        {
          // The selected row's value is the Item2 of its entry in Intesi_Cloud_Certificates, so a
          // certificate that failed to parse in Load_Intesi_Certificates_List, and has no row,
          // shifts nothing.
          X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(this.Intesi_Cloud_Certificates.Find(c => c.Item2 == Convert.ToInt32(this.cmbCertificate.SelectedValue)).Item1.cert.certificates[0]));
          // The container name is the credential id from the full list, looked up through the
          // index saved with the tuple (the row's value), followed by a space and a fixed suffix. Item2 counts every
          // id returned by Credentials_List, including ones filtered out as not valid, so it must
          // index Cloud_Certificates_IDs, not the filtered list.
          Win32.CRYPT_KEY_PROV_INFO provInfo = new Win32.CRYPT_KEY_PROV_INFO()
          {
            pwszProvName = "Trans Sped Cloud Key Storage Provider",
            pwszContainerName = this.Cloud_Certificates_IDs[Convert.ToInt32(this.cmbCertificate.SelectedValue)] + " ghUG33VJjhsYJ47",
            dwProvType = 0U,
            dwFlags = 2U,
            cProvParam = 0U,
            rgProvParam = IntPtr.Zero,
            dwKeySpec = 2U
          };
          // The unmanaged copy of the structure is freed in the finally block; the pointer starts
          // as IntPtr.Zero so the free is skipped when an exception occurs before allocation.
          provInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (Win32.CRYPT_KEY_PROV_INFO)));
          // fDeleteOld is false because the block was just allocated and holds no earlier
          // structure to release.
          Marshal.StructureToPtr<Win32.CRYPT_KEY_PROV_INFO>(provInfo, provInfoPointer, false);
          // Property id 2 attaches the CRYPT_KEY_PROV_INFO to this in-memory context, so the store
          // entry added next carries the link to the cloud key provider; if the call fails,
          // nothing is added to the store and the general error is shown.
          if (Win32.CertSetCertificateContextProperty(certificate.Handle, 2, 0, provInfoPointer))
          {
            // The store entry receives the certificate together with the provider property set
            // above, so later signing through the store is routed to the named container.
            X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            x509Store.Open(OpenFlags.ReadWrite);
            x509Store.Add(certificate);
            x509Store.Close();
            using (FMessage fmessage = new FMessage(this.rm.GetString("Cloud_Certificate_Import_Successful"), "Accepta"))
              fmessage.ShowDialog();
          }
          else
          {
            using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
              fmessage.ShowDialog();
          }
        }
        else
        {
          using (FMessage fmessage = new FMessage(this.rm.GetString("Must_Select_Certificate"), "Accepta"))
            fmessage.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
          fmessage.ShowDialog();
        this.log.Error(ex);
      }
      finally
      {
        if (provInfoPointer != IntPtr.Zero)
        {
          // DestroyStructure frees the unmanaged strings that StructureToPtr allocated for the two
          // string fields, and FreeHGlobal then releases the block itself.
          Marshal.DestroyStructure(provInfoPointer, typeof (Win32.CRYPT_KEY_PROV_INFO));
          Marshal.FreeHGlobal(provInfoPointer);
        }
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Unlike the other import, this path does not check the combo selection or change the cursor.
    /// </summary>
    private void ImportGratzCertificate()
    {
      IntPtr provInfoPointer = IntPtr.Zero;
      try
      {
        // Uses the last credential whose description matched the alias in LoadGratzCertificate,
        // independent of the combo selection; if none matched, Gratz_Cloud_Certificates is null.
        X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(this.Gratz_Cloud_Certificates.Item1.cert.certificates[0]));
        Win32.CRYPT_KEY_PROV_INFO provInfo = new Win32.CRYPT_KEY_PROV_INFO();
        provInfo.pwszProvName = "Trans Sped Cloud Key Storage Provider";
        // Here the container name is the credential id followed by the card alias, with the "Card
        // alias: " prefix removed from the description.
        provInfo.pwszContainerName = this.Cloud_Certificates_IDs[this.Gratz_Cloud_Certificates.Item2] + " " + this.Gratz_Cloud_Certificates.Item1.description.Replace("Card alias: ", "");
        provInfo.dwProvType = 0U;
        provInfo.dwFlags = 2U;
        provInfo.cProvParam = 0U;
        provInfo.rgProvParam = IntPtr.Zero;
        provInfo.dwKeySpec = 2U;
        provInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (Win32.CRYPT_KEY_PROV_INFO)));
        Marshal.StructureToPtr<Win32.CRYPT_KEY_PROV_INFO>(provInfo, provInfoPointer, false);
        // The same property id as in the Intesi import attaches the provider information before
        // the certificate is added to the store.
        if (Win32.CertSetCertificateContextProperty(certificate.Handle, 2, 0, provInfoPointer))
        {
          X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
          x509Store.Open(OpenFlags.ReadWrite);
          x509Store.Add(certificate);
          x509Store.Close();
          using (FMessage fmessage = new FMessage(this.rm.GetString("Cloud_Certificate_Import_Successful"), "Accepta"))
            fmessage.ShowDialog();
        }
        else
        {
          using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
            fmessage.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        using (FMessage fmessage = new FMessage(this.rm.GetString("General_Error"), "Accepta"))
          fmessage.ShowDialog();
        this.log.Error(ex);
      }
      finally
      {
        // The unmanaged structure is released here whether or not the import succeeded.
        if (provInfoPointer != IntPtr.Zero)
        {
          Marshal.DestroyStructure(provInfoPointer, typeof (Win32.CRYPT_KEY_PROV_INFO));
          Marshal.FreeHGlobal(provInfoPointer);
        }
      }
    }
  }
}
