/*
 * Implements the settings dialog: it fills tabbed controls from Properties.Settings.Default when
 * the form loads, lets the user edit them, and writes them all back in one pass when Save is
 * clicked. Two General-tab check boxes act at once instead of on save. One adds or removes a shell
 * context-menu entry in the registry. The other writes a Java policy grant and an XML file in the
 * user profile and stores the executable path. The _Loading flag keeps those two handlers idle
 * while Load fills the controls, and the two rollback flags absorb the extra CheckedChanged event
 * raised when a handler reverts its own box. CRLLocalDirectory and Imagine_Semnatura hold the full
 * paths that get saved, while the matching text boxes show only shortened, lower-cased copies.
 */
using EasySign.Helpers;
using Microsoft.Win32;
using nsoftware.SecureBlackbox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace EasySign
{
	public class FConfigurations : Form
	{
		/// <summary>
		/// True only while FConfigurations_Load is assigning control values; ckbMC_CheckedChanged
		/// and ckES_IE_CheckedChanged return without side effects while it is set.
		/// </summary>
		private bool _Loading;

		/// <summary>
		/// Set immediately before ckbMC_CheckedChanged reverts ckbMC.Checked, so the next call of
		/// that handler only clears the flag and does no registry work.
		/// </summary>
		private bool RollBackChecked;

		/// <summary>
		/// Counterpart of RollBackChecked for ckbES_IE; it is cleared by the one re-entry that the
		/// revert causes.
		/// </summary>
		private bool RollBackCheckedES;

		/// <summary>
		/// Built with the constructor argument true unless the second constructor replaces it; this
		/// form reads only its Licensed flag, when a changed timestamp server is saved.
		/// </summary>
		private ApplicationData _ApplicationData = new ApplicationData(true);

		/// <summary>
		/// Full path of the PDF signature logo; it is saved as PDFSig_Logo_Path even when the logo
		/// check box is off, and txtPDFLogo shows only a shortened copy.
		/// </summary>
		private string Imagine_Semnatura;

		/// <summary>
		/// Assigned by InitializeLanguageManager from both constructors; every caption and FMessage
		/// text in this form is looked up through it.
		/// </summary>
		private ResourceManager rm;

		/// <summary>
		/// Full CRL folder path that btnSemneaza_Click saves; an empty value is how the
		/// distribution-points choice is stored and recognised on the next load.
		/// </summary>
		private string CRLLocalDirectory = "";

		/// <summary>
		/// Stays null until FConfigurations_Load runs; the handlers that log errors rely on Load
		/// having happened first.
		/// </summary>
		protected log4net.ILog log;

		private StatusBarPanel stpMain;

		private GroupBox grpMain;

		private StatusBar stbMain;

		private Panel pnlMain;

		private PictureBox pcbBanner;

		private TabControl tcConfigurari;

		private TabPage tbpMarcaTemporala;

		private Label lblServerTS;

		private Label lblTSServer;

		private GroupBox grpConfigurari;

		private Button btnInchide;

		private Button btnSemneaza;

		private FolderBrowserDialog ofdOpen;

		private ComboBox cmbTSServer;

		private ToolTip Main_Tool_Tip;

		private IContainer components;

		private TabPage tbpValidareCertificate;

		private GroupBox grpConfigurariValidareCertificat;

		private Label lblUseOCSP;

		private CheckBox rbUtilizeazaOCSP;

		private CheckBox rbUtilizeazaCRL;

		private Label label18;

		private Label label19;

		private GroupBox groupBox1;

		private Label label6;

		private CheckBox checkBox1;

		private Label label9;

		private Label label10;

		private Label label11;

		private CheckBox checkBox2;

		private CheckBox checkBox3;

		private Label label12;

		private Label label13;

		private CheckBox chkFortareDescarcareCRLuri;

		private Button btnAlegeDirectorLocalCRL;

		private TextBox txtDirectorLocalCRL;

		private RadioButton rbLocalDirectory;

		private RadioButton rbCRLDistributionPoints;

		private CheckBox chkValideazaRaspunsOCSP;

		private CheckBox chkSemneazaCerereOCSP;

		private TabPage tbpInternet;

		private GroupBox grpConfigurariInternet;

		private RadioButton chkFolosireProxyHTTP;

		private RadioButton chkPresiaSetariSO;

		private Label lblAutentificare;

		private Label lblIP;

		private TextBox txtProxyPassword;

		private TextBox txtProxyIP;

		private TextBox txtProxyUsername;

		private Label lblPort;

		private Label lblParola;

		private Label lblUsername;

		private TextBox txtProxyPort;

		private TabPage tbpGeneral;

		private GroupBox grpConfigurariGeneral;

		private Label lblMod_Compatibil_ClickSign;

		private CheckBox ckbMod_Compatibil_ClickSign;

		private Label label8;

		private Label lblMC;

		private Label lblES_IE;

		private CheckBox ckbES_IE;

		private CheckBox ckbMC;

		private Label lblB_ES_IE;

		private Label lblB_MC;

		private Label lblFolosesteExtensiap7s;

		private CheckBox chkFolosesteExtensiaP7S;

		private Label lblchkFolosesteExtensiap7s;

		private RadioButton chkAccesDirectFaraProxy;

		private TabPage tbpSemnatura;

		private GroupBox grpConfigurariSemnatura;

		private ComboBox cmbHashAlgorithm;

		private Label lblHashAlgorithm;

		private TabPage tbpPDF;

		private OpenFileDialog ofdOpenImagine;

		private Label lblUseCRLs;

		private GroupBox gbSemnaturaPDF;

		private Label lblPDFLogo;

		private GroupBox groupBox2;

		private RadioButton rbStanga;

		private RadioButton rbDreapta;

		private TextBox txtPDFLogo;

		private GroupBox groupBox3;

		private RadioButton rbSus;

		private RadioButton rbJos;

		private Button btnAlegeSigla;

		private GroupBox gbPagina;

		private RadioButton rbPrimaPagina;

		private RadioButton rbUltimaPagina;

		private GroupBox groupBox4;

		private CheckBox chkUseLogoForPDFSig;

		private System.ComponentModel.Container Components;

		/// <summary>
		/// InitializeComponent must run before InitializeLanguageManager, because the latter writes
		/// localized text into controls the former creates.
		/// </summary>
		public FConfigurations()
		{
			InitializeComponent();
			InitializeLanguageManager();
		}

		/// <summary>
		/// The given ApplicationData replaces the one built by the field initializer; its Licensed
		/// flag decides which timestamp servers may be saved.
		/// </summary>
		public FConfigurations(ApplicationData ApplicationData)
		{
			InitializeComponent();
			InitializeLanguageManager();
			// The replacement happens after the controls exist but before Load, and nothing in
			// this form reads _ApplicationData before btnSemneaza_Click.
			_ApplicationData = ApplicationData;
		}

		/// <summary>
		/// components owns Main_Tool_Tip, so disposing it releases the tooltip along with the form.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(Disposing);
		}

		/// <summary>
		/// Creates every control, nests them into six tab pages, sets designer defaults and wires
		/// the event handlers, with layout suspended until the end. The initial states match the
		/// handlers' rules: direct access is checked with all proxy boxes read-only, distribution
		/// points are checked with the folder button disabled, and the logo button is disabled.
		/// chkAccesDirectFaraProxy.Checked is set before its handler is attached, which is why the
		/// read-only flags are also set directly.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(EasySign.FConfigurations));
			this.stbMain = new System.Windows.Forms.StatusBar();
			this.stpMain = new System.Windows.Forms.StatusBarPanel();
			this.grpMain = new System.Windows.Forms.GroupBox();
			this.btnInchide = new System.Windows.Forms.Button();
			this.btnSemneaza = new System.Windows.Forms.Button();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.tcConfigurari = new System.Windows.Forms.TabControl();
			this.tbpGeneral = new System.Windows.Forms.TabPage();
			this.grpConfigurariGeneral = new System.Windows.Forms.GroupBox();
			this.lblFolosesteExtensiap7s = new System.Windows.Forms.Label();
			this.chkFolosesteExtensiaP7S = new System.Windows.Forms.CheckBox();
			this.lblchkFolosesteExtensiap7s = new System.Windows.Forms.Label();
			this.lblMod_Compatibil_ClickSign = new System.Windows.Forms.Label();
			this.ckbMod_Compatibil_ClickSign = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.lblMC = new System.Windows.Forms.Label();
			this.lblES_IE = new System.Windows.Forms.Label();
			this.ckbES_IE = new System.Windows.Forms.CheckBox();
			this.ckbMC = new System.Windows.Forms.CheckBox();
			this.lblB_ES_IE = new System.Windows.Forms.Label();
			this.lblB_MC = new System.Windows.Forms.Label();
			this.tbpInternet = new System.Windows.Forms.TabPage();
			this.grpConfigurariInternet = new System.Windows.Forms.GroupBox();
			this.chkAccesDirectFaraProxy = new System.Windows.Forms.RadioButton();
			this.chkFolosireProxyHTTP = new System.Windows.Forms.RadioButton();
			this.chkPresiaSetariSO = new System.Windows.Forms.RadioButton();
			this.lblAutentificare = new System.Windows.Forms.Label();
			this.lblIP = new System.Windows.Forms.Label();
			this.txtProxyPassword = new System.Windows.Forms.TextBox();
			this.txtProxyIP = new System.Windows.Forms.TextBox();
			this.txtProxyUsername = new System.Windows.Forms.TextBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.lblParola = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.txtProxyPort = new System.Windows.Forms.TextBox();
			this.tbpSemnatura = new System.Windows.Forms.TabPage();
			this.grpConfigurariSemnatura = new System.Windows.Forms.GroupBox();
			this.cmbHashAlgorithm = new System.Windows.Forms.ComboBox();
			this.lblHashAlgorithm = new System.Windows.Forms.Label();
			this.tbpMarcaTemporala = new System.Windows.Forms.TabPage();
			this.grpConfigurari = new System.Windows.Forms.GroupBox();
			this.cmbTSServer = new System.Windows.Forms.ComboBox();
			this.lblServerTS = new System.Windows.Forms.Label();
			this.tbpValidareCertificate = new System.Windows.Forms.TabPage();
			this.grpConfigurariValidareCertificat = new System.Windows.Forms.GroupBox();
			this.chkValideazaRaspunsOCSP = new System.Windows.Forms.CheckBox();
			this.chkSemneazaCerereOCSP = new System.Windows.Forms.CheckBox();
			this.chkFortareDescarcareCRLuri = new System.Windows.Forms.CheckBox();
			this.btnAlegeDirectorLocalCRL = new System.Windows.Forms.Button();
			this.txtDirectorLocalCRL = new System.Windows.Forms.TextBox();
			this.rbLocalDirectory = new System.Windows.Forms.RadioButton();
			this.rbCRLDistributionPoints = new System.Windows.Forms.RadioButton();
			this.lblUseCRLs = new System.Windows.Forms.Label();
			this.lblUseOCSP = new System.Windows.Forms.Label();
			this.rbUtilizeazaOCSP = new System.Windows.Forms.CheckBox();
			this.rbUtilizeazaCRL = new System.Windows.Forms.CheckBox();
			this.label18 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.tbpPDF = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.chkUseLogoForPDFSig = new System.Windows.Forms.CheckBox();
			this.lblPDFLogo = new System.Windows.Forms.Label();
			this.txtPDFLogo = new System.Windows.Forms.TextBox();
			this.btnAlegeSigla = new System.Windows.Forms.Button();
			this.gbSemnaturaPDF = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.rbStanga = new System.Windows.Forms.RadioButton();
			this.rbDreapta = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.rbSus = new System.Windows.Forms.RadioButton();
			this.rbJos = new System.Windows.Forms.RadioButton();
			this.gbPagina = new System.Windows.Forms.GroupBox();
			this.rbPrimaPagina = new System.Windows.Forms.RadioButton();
			this.rbUltimaPagina = new System.Windows.Forms.RadioButton();
			this.pcbBanner = new System.Windows.Forms.PictureBox();
			this.lblTSServer = new System.Windows.Forms.Label();
			this.ofdOpen = new System.Windows.Forms.FolderBrowserDialog();
			this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.ofdOpenImagine = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)this.stpMain).BeginInit();
			this.grpMain.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.tcConfigurari.SuspendLayout();
			this.tbpGeneral.SuspendLayout();
			this.grpConfigurariGeneral.SuspendLayout();
			this.tbpInternet.SuspendLayout();
			this.grpConfigurariInternet.SuspendLayout();
			this.tbpSemnatura.SuspendLayout();
			this.grpConfigurariSemnatura.SuspendLayout();
			this.tbpMarcaTemporala.SuspendLayout();
			this.grpConfigurari.SuspendLayout();
			this.tbpValidareCertificate.SuspendLayout();
			this.grpConfigurariValidareCertificat.SuspendLayout();
			this.tbpPDF.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.gbSemnaturaPDF.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.gbPagina.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.pcbBanner).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			this.stbMain.Location = new System.Drawing.Point(0, 390);
			this.stbMain.Name = "stbMain";
			this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] { this.stpMain });
			this.stbMain.ShowPanels = true;
			this.stbMain.Size = new System.Drawing.Size(582, 25);
			this.stbMain.TabIndex = 0;
			this.stbMain.Text = "stbMain";
			this.stpMain.Name = "stpMain";
			this.stpMain.Width = 1000;
			this.grpMain.Controls.Add(this.btnInchide);
			this.grpMain.Controls.Add(this.btnSemneaza);
			this.grpMain.Controls.Add(this.pnlMain);
			this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpMain.Location = new System.Drawing.Point(0, 0);
			this.grpMain.Name = "grpMain";
			this.grpMain.Size = new System.Drawing.Size(582, 390);
			this.grpMain.TabIndex = 1;
			this.grpMain.TabStop = false;
			this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnInchide.Font = new Font("Microsoft Sans Serif", 10f);
			this.btnInchide.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnInchide.Image");
			this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnInchide.Location = new System.Drawing.Point(411, 350);
			this.btnInchide.Name = "btnInchide";
			this.btnInchide.Size = new System.Drawing.Size(144, 35);
			this.btnInchide.TabIndex = 9;
			this.btnInchide.Text = "Inchide";
			this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra fara a salva modificarile");
			this.btnInchide.Click += new System.EventHandler(btnInchide_Click_1);
			this.btnSemneaza.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnSemneaza.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnSemneaza.Font = new Font("Microsoft Sans Serif", 10f);
			this.btnSemneaza.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnSemneaza.Image");
			this.btnSemneaza.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSemneaza.Location = new System.Drawing.Point(260, 350);
			this.btnSemneaza.Name = "btnSemneaza";
			this.btnSemneaza.Size = new System.Drawing.Size(144, 35);
			this.btnSemneaza.TabIndex = 0;
			this.btnSemneaza.Text = "Salveaza";
			this.btnSemneaza.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Main_Tool_Tip.SetToolTip(this.btnSemneaza, "Apasa pentru a salva modificarile");
			this.btnSemneaza.Click += new System.EventHandler(btnSemneaza_Click);
			this.pnlMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlMain.Controls.Add(this.tcConfigurari);
			this.pnlMain.Controls.Add(this.pcbBanner);
			this.pnlMain.Location = new System.Drawing.Point(14, 17);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(554, 324);
			this.pnlMain.TabIndex = 2;
			this.tcConfigurari.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.tcConfigurari.Controls.Add(this.tbpGeneral);
			this.tcConfigurari.Controls.Add(this.tbpInternet);
			this.tcConfigurari.Controls.Add(this.tbpSemnatura);
			this.tcConfigurari.Controls.Add(this.tbpMarcaTemporala);
			this.tcConfigurari.Controls.Add(this.tbpValidareCertificate);
			this.tcConfigurari.Controls.Add(this.tbpPDF);
			this.tcConfigurari.Location = new System.Drawing.Point(1, 83);
			this.tcConfigurari.Name = "tcConfigurari";
			this.tcConfigurari.SelectedIndex = 0;
			this.tcConfigurari.Size = new System.Drawing.Size(545, 234);
			this.tcConfigurari.TabIndex = 16;
			this.tbpGeneral.Controls.Add(this.grpConfigurariGeneral);
			this.tbpGeneral.Location = new System.Drawing.Point(4, 25);
			this.tbpGeneral.Name = "tbpGeneral";
			this.tbpGeneral.Size = new System.Drawing.Size(537, 205);
			this.tbpGeneral.TabIndex = 7;
			this.tbpGeneral.Text = "General";
			this.tbpGeneral.UseVisualStyleBackColor = true;
			this.grpConfigurariGeneral.Controls.Add(this.lblFolosesteExtensiap7s);
			this.grpConfigurariGeneral.Controls.Add(this.chkFolosesteExtensiaP7S);
			this.grpConfigurariGeneral.Controls.Add(this.lblchkFolosesteExtensiap7s);
			this.grpConfigurariGeneral.Controls.Add(this.lblMod_Compatibil_ClickSign);
			this.grpConfigurariGeneral.Controls.Add(this.ckbMod_Compatibil_ClickSign);
			this.grpConfigurariGeneral.Controls.Add(this.label8);
			this.grpConfigurariGeneral.Controls.Add(this.lblMC);
			this.grpConfigurariGeneral.Controls.Add(this.lblES_IE);
			this.grpConfigurariGeneral.Controls.Add(this.ckbES_IE);
			this.grpConfigurariGeneral.Controls.Add(this.ckbMC);
			this.grpConfigurariGeneral.Controls.Add(this.lblB_ES_IE);
			this.grpConfigurariGeneral.Controls.Add(this.lblB_MC);
			this.grpConfigurariGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpConfigurariGeneral.Location = new System.Drawing.Point(0, 0);
			this.grpConfigurariGeneral.Name = "grpConfigurariGeneral";
			this.grpConfigurariGeneral.Size = new System.Drawing.Size(537, 205);
			this.grpConfigurariGeneral.TabIndex = 17;
			this.grpConfigurariGeneral.TabStop = false;
			this.lblFolosesteExtensiap7s.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblFolosesteExtensiap7s.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblFolosesteExtensiap7s.Location = new System.Drawing.Point(32, 133);
			this.lblFolosesteExtensiap7s.Name = "lblFolosesteExtensiap7s";
			this.lblFolosesteExtensiap7s.Size = new System.Drawing.Size(482, 23);
			this.lblFolosesteExtensiap7s.TabIndex = 19;
			this.lblFolosesteExtensiap7s.Text = "   Foloseste extensia '.p7s' pentru fisiere semnate";
			this.lblFolosesteExtensiap7s.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.chkFolosesteExtensiaP7S.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkFolosesteExtensiaP7S.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkFolosesteExtensiaP7S.Location = new System.Drawing.Point(11, 135);
			this.chkFolosesteExtensiaP7S.Name = "chkFolosesteExtensiaP7S";
			this.chkFolosesteExtensiaP7S.Size = new System.Drawing.Size(19, 18);
			this.chkFolosesteExtensiaP7S.TabIndex = 5;
			this.lblchkFolosesteExtensiap7s.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblchkFolosesteExtensiap7s.Location = new System.Drawing.Point(8, 133);
			this.lblchkFolosesteExtensiap7s.Name = "lblchkFolosesteExtensiap7s";
			this.lblchkFolosesteExtensiap7s.Size = new System.Drawing.Size(24, 23);
			this.lblchkFolosesteExtensiap7s.TabIndex = 18;
			this.lblchkFolosesteExtensiap7s.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblMod_Compatibil_ClickSign.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblMod_Compatibil_ClickSign.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblMod_Compatibil_ClickSign.Location = new System.Drawing.Point(32, 52);
			this.lblMod_Compatibil_ClickSign.Name = "lblMod_Compatibil_ClickSign";
			this.lblMod_Compatibil_ClickSign.Size = new System.Drawing.Size(482, 37);
			this.lblMod_Compatibil_ClickSign.TabIndex = 16;
			this.lblMod_Compatibil_ClickSign.Text = "   Deactiveaza campul descriere document din semnatura (pentru compatibilitate cu alte aplicatii)";
			this.lblMod_Compatibil_ClickSign.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ckbMod_Compatibil_ClickSign.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.ckbMod_Compatibil_ClickSign.Cursor = System.Windows.Forms.Cursors.Hand;
			this.ckbMod_Compatibil_ClickSign.Location = new System.Drawing.Point(11, 54);
			this.ckbMod_Compatibil_ClickSign.Name = "ckbMod_Compatibil_ClickSign";
			this.ckbMod_Compatibil_ClickSign.Size = new System.Drawing.Size(19, 19);
			this.ckbMod_Compatibil_ClickSign.TabIndex = 3;
			this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label8.Location = new System.Drawing.Point(8, 52);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(24, 37);
			this.label8.TabIndex = 15;
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblMC.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblMC.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblMC.Location = new System.Drawing.Point(32, 18);
			this.lblMC.Name = "lblMC";
			this.lblMC.Size = new System.Drawing.Size(482, 24);
			this.lblMC.TabIndex = 10;
			this.lblMC.Text = "   Adauga meniul contextual \"Semneaza Document ( EasySign )\"";
			this.lblMC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblES_IE.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblES_IE.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblES_IE.Location = new System.Drawing.Point(32, 99);
			this.lblES_IE.Name = "lblES_IE";
			this.lblES_IE.Size = new System.Drawing.Size(482, 23);
			this.lblES_IE.TabIndex = 12;
			this.lblES_IE.Text = "   Foloseste aplicatia din browser";
			this.lblES_IE.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ckbES_IE.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.ckbES_IE.Cursor = System.Windows.Forms.Cursors.Hand;
			this.ckbES_IE.Location = new System.Drawing.Point(11, 102);
			this.ckbES_IE.Name = "ckbES_IE";
			this.ckbES_IE.Size = new System.Drawing.Size(19, 18);
			this.ckbES_IE.TabIndex = 4;
			this.ckbES_IE.CheckedChanged += new System.EventHandler(ckES_IE_CheckedChanged);
			this.ckbMC.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.ckbMC.Cursor = System.Windows.Forms.Cursors.Hand;
			this.ckbMC.Location = new System.Drawing.Point(12, 22);
			this.ckbMC.Name = "ckbMC";
			this.ckbMC.Size = new System.Drawing.Size(19, 18);
			this.ckbMC.TabIndex = 2;
			this.ckbMC.CheckedChanged += new System.EventHandler(ckbMC_CheckedChanged);
			this.lblB_ES_IE.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblB_ES_IE.Location = new System.Drawing.Point(8, 99);
			this.lblB_ES_IE.Name = "lblB_ES_IE";
			this.lblB_ES_IE.Size = new System.Drawing.Size(24, 23);
			this.lblB_ES_IE.TabIndex = 11;
			this.lblB_ES_IE.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblB_MC.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblB_MC.Location = new System.Drawing.Point(10, 18);
			this.lblB_MC.Name = "lblB_MC";
			this.lblB_MC.Size = new System.Drawing.Size(24, 24);
			this.lblB_MC.TabIndex = 13;
			this.lblB_MC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tbpInternet.Controls.Add(this.grpConfigurariInternet);
			this.tbpInternet.Location = new System.Drawing.Point(4, 25);
			this.tbpInternet.Name = "tbpInternet";
			this.tbpInternet.Size = new System.Drawing.Size(537, 205);
			this.tbpInternet.TabIndex = 6;
			this.tbpInternet.Text = "Internet";
			this.tbpInternet.UseVisualStyleBackColor = true;
			this.grpConfigurariInternet.Controls.Add(this.chkAccesDirectFaraProxy);
			this.grpConfigurariInternet.Controls.Add(this.chkFolosireProxyHTTP);
			this.grpConfigurariInternet.Controls.Add(this.chkPresiaSetariSO);
			this.grpConfigurariInternet.Controls.Add(this.lblAutentificare);
			this.grpConfigurariInternet.Controls.Add(this.lblIP);
			this.grpConfigurariInternet.Controls.Add(this.txtProxyPassword);
			this.grpConfigurariInternet.Controls.Add(this.txtProxyIP);
			this.grpConfigurariInternet.Controls.Add(this.txtProxyUsername);
			this.grpConfigurariInternet.Controls.Add(this.lblPort);
			this.grpConfigurariInternet.Controls.Add(this.lblParola);
			this.grpConfigurariInternet.Controls.Add(this.lblUsername);
			this.grpConfigurariInternet.Controls.Add(this.txtProxyPort);
			this.grpConfigurariInternet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpConfigurariInternet.Location = new System.Drawing.Point(0, 0);
			this.grpConfigurariInternet.Name = "grpConfigurariInternet";
			this.grpConfigurariInternet.Size = new System.Drawing.Size(537, 205);
			this.grpConfigurariInternet.TabIndex = 33;
			this.grpConfigurariInternet.TabStop = false;
			this.chkAccesDirectFaraProxy.AutoSize = true;
			this.chkAccesDirectFaraProxy.Checked = true;
			this.chkAccesDirectFaraProxy.Location = new System.Drawing.Point(10, 18);
			this.chkAccesDirectFaraProxy.Name = "chkAccesDirectFaraProxy";
			this.chkAccesDirectFaraProxy.Size = new System.Drawing.Size(173, 21);
			this.chkAccesDirectFaraProxy.TabIndex = 7;
			this.chkAccesDirectFaraProxy.TabStop = true;
			this.chkAccesDirectFaraProxy.Text = "Acces direct fara proxy";
			this.chkAccesDirectFaraProxy.UseVisualStyleBackColor = true;
			this.chkAccesDirectFaraProxy.CheckedChanged += new System.EventHandler(chkAccesDirectFaraProxy_CheckedChanged);
			this.chkFolosireProxyHTTP.AutoSize = true;
			this.chkFolosireProxyHTTP.Location = new System.Drawing.Point(10, 72);
			this.chkFolosireProxyHTTP.Name = "chkFolosireProxyHTTP";
			this.chkFolosireProxyHTTP.Size = new System.Drawing.Size(105, 21);
			this.chkFolosireProxyHTTP.TabIndex = 9;
			this.chkFolosireProxyHTTP.Text = "Proxy HTTP";
			this.chkFolosireProxyHTTP.UseVisualStyleBackColor = true;
			this.chkFolosireProxyHTTP.CheckedChanged += new System.EventHandler(chkFolosireProxyHTTP_CheckedChanged);
			this.chkPresiaSetariSO.AutoSize = true;
			this.chkPresiaSetariSO.Location = new System.Drawing.Point(10, 45);
			this.chkPresiaSetariSO.Name = "chkPresiaSetariSO";
			this.chkPresiaSetariSO.Size = new System.Drawing.Size(280, 21);
			this.chkPresiaSetariSO.TabIndex = 8;
			this.chkPresiaSetariSO.Text = "Foloseste setarile sistemului de operare";
			this.chkPresiaSetariSO.UseVisualStyleBackColor = true;
			this.lblAutentificare.Location = new System.Drawing.Point(10, 170);
			this.lblAutentificare.Name = "lblAutentificare";
			this.lblAutentificare.Size = new System.Drawing.Size(99, 26);
			this.lblAutentificare.TabIndex = 30;
			this.lblAutentificare.Text = "Autentificare";
			this.lblIP.Location = new System.Drawing.Point(115, 74);
			this.lblIP.Name = "lblIP";
			this.lblIP.Size = new System.Drawing.Size(36, 26);
			this.lblIP.TabIndex = 14;
			this.lblIP.Text = "IP";
			this.txtProxyPassword.Location = new System.Drawing.Point(394, 166);
			this.txtProxyPassword.Name = "txtProxyPassword";
			this.txtProxyPassword.PasswordChar = '*';
			this.txtProxyPassword.ReadOnly = true;
			this.txtProxyPassword.Size = new System.Drawing.Size(98, 22);
			this.txtProxyPassword.TabIndex = 13;
			this.txtProxyIP.Location = new System.Drawing.Point(202, 70);
			this.txtProxyIP.Name = "txtProxyIP";
			this.txtProxyIP.ReadOnly = true;
			this.txtProxyIP.Size = new System.Drawing.Size(98, 22);
			this.txtProxyIP.TabIndex = 10;
			this.txtProxyUsername.Location = new System.Drawing.Point(202, 166);
			this.txtProxyUsername.Name = "txtProxyUsername";
			this.txtProxyUsername.ReadOnly = true;
			this.txtProxyUsername.Size = new System.Drawing.Size(98, 22);
			this.txtProxyUsername.TabIndex = 12;
			this.lblPort.Location = new System.Drawing.Point(318, 74);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(68, 26);
			this.lblPort.TabIndex = 23;
			this.lblPort.Text = "Port";
			this.lblParola.Location = new System.Drawing.Point(318, 170);
			this.lblParola.Name = "lblParola";
			this.lblParola.Size = new System.Drawing.Size(71, 26);
			this.lblParola.TabIndex = 29;
			this.lblParola.Text = "Parola";
			this.lblUsername.Location = new System.Drawing.Point(115, 170);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(72, 26);
			this.lblUsername.TabIndex = 28;
			this.lblUsername.Text = "Username";
			this.txtProxyPort.Location = new System.Drawing.Point(394, 70);
			this.txtProxyPort.Name = "txtProxyPort";
			this.txtProxyPort.ReadOnly = true;
			this.txtProxyPort.Size = new System.Drawing.Size(98, 22);
			this.txtProxyPort.TabIndex = 11;
			this.tbpSemnatura.Controls.Add(this.grpConfigurariSemnatura);
			this.tbpSemnatura.Location = new System.Drawing.Point(4, 25);
			this.tbpSemnatura.Name = "tbpSemnatura";
			this.tbpSemnatura.Size = new System.Drawing.Size(537, 205);
			this.tbpSemnatura.TabIndex = 8;
			this.tbpSemnatura.Text = "Semnatura";
			this.tbpSemnatura.UseVisualStyleBackColor = true;
			this.grpConfigurariSemnatura.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.grpConfigurariSemnatura.Controls.Add(this.cmbHashAlgorithm);
			this.grpConfigurariSemnatura.Controls.Add(this.lblHashAlgorithm);
			this.grpConfigurariSemnatura.Location = new System.Drawing.Point(0, 0);
			this.grpConfigurariSemnatura.Name = "grpConfigurariSemnatura";
			this.grpConfigurariSemnatura.Size = new System.Drawing.Size(535, 204);
			this.grpConfigurariSemnatura.TabIndex = 16;
			this.grpConfigurariSemnatura.TabStop = false;
			this.cmbHashAlgorithm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbHashAlgorithm.FormattingEnabled = true;
			this.cmbHashAlgorithm.Location = new System.Drawing.Point(194, 15);
			this.cmbHashAlgorithm.Name = "cmbHashAlgorithm";
			this.cmbHashAlgorithm.Size = new System.Drawing.Size(322, 24);
			this.cmbHashAlgorithm.TabIndex = 15;
			this.lblHashAlgorithm.Location = new System.Drawing.Point(10, 18);
			this.lblHashAlgorithm.Name = "lblHashAlgorithm";
			this.lblHashAlgorithm.Size = new System.Drawing.Size(192, 27);
			this.lblHashAlgorithm.TabIndex = 14;
			this.lblHashAlgorithm.Text = "Algoritm hash";
			this.tbpMarcaTemporala.Controls.Add(this.grpConfigurari);
			this.tbpMarcaTemporala.Location = new System.Drawing.Point(4, 25);
			this.tbpMarcaTemporala.Name = "tbpMarcaTemporala";
			this.tbpMarcaTemporala.Size = new System.Drawing.Size(537, 205);
			this.tbpMarcaTemporala.TabIndex = 2;
			this.tbpMarcaTemporala.Text = "Marca temporala";
			this.tbpMarcaTemporala.UseVisualStyleBackColor = true;
			this.grpConfigurari.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.grpConfigurari.Controls.Add(this.cmbTSServer);
			this.grpConfigurari.Controls.Add(this.lblServerTS);
			this.grpConfigurari.Location = new System.Drawing.Point(0, 0);
			this.grpConfigurari.Name = "grpConfigurari";
			this.grpConfigurari.Size = new System.Drawing.Size(535, 204);
			this.grpConfigurari.TabIndex = 15;
			this.grpConfigurari.TabStop = false;
			this.cmbTSServer.FormattingEnabled = true;
			this.cmbTSServer.Location = new System.Drawing.Point(194, 15);
			this.cmbTSServer.Name = "cmbTSServer";
			this.cmbTSServer.Size = new System.Drawing.Size(322, 24);
			this.cmbTSServer.TabIndex = 15;
			this.lblServerTS.Location = new System.Drawing.Point(10, 18);
			this.lblServerTS.Name = "lblServerTS";
			this.lblServerTS.Size = new System.Drawing.Size(192, 27);
			this.lblServerTS.TabIndex = 14;
			this.lblServerTS.Text = "Server (conform RFC 3161)";
			this.tbpValidareCertificate.Controls.Add(this.grpConfigurariValidareCertificat);
			this.tbpValidareCertificate.Location = new System.Drawing.Point(4, 25);
			this.tbpValidareCertificate.Name = "tbpValidareCertificate";
			this.tbpValidareCertificate.Size = new System.Drawing.Size(537, 205);
			this.tbpValidareCertificate.TabIndex = 5;
			this.tbpValidareCertificate.Text = "Validare certificate";
			this.tbpValidareCertificate.UseVisualStyleBackColor = true;
			this.grpConfigurariValidareCertificat.Controls.Add(this.chkValideazaRaspunsOCSP);
			this.grpConfigurariValidareCertificat.Controls.Add(this.chkSemneazaCerereOCSP);
			this.grpConfigurariValidareCertificat.Controls.Add(this.chkFortareDescarcareCRLuri);
			this.grpConfigurariValidareCertificat.Controls.Add(this.btnAlegeDirectorLocalCRL);
			this.grpConfigurariValidareCertificat.Controls.Add(this.txtDirectorLocalCRL);
			this.grpConfigurariValidareCertificat.Controls.Add(this.rbLocalDirectory);
			this.grpConfigurariValidareCertificat.Controls.Add(this.rbCRLDistributionPoints);
			this.grpConfigurariValidareCertificat.Controls.Add(this.lblUseCRLs);
			this.grpConfigurariValidareCertificat.Controls.Add(this.lblUseOCSP);
			this.grpConfigurariValidareCertificat.Controls.Add(this.rbUtilizeazaOCSP);
			this.grpConfigurariValidareCertificat.Controls.Add(this.rbUtilizeazaCRL);
			this.grpConfigurariValidareCertificat.Controls.Add(this.label18);
			this.grpConfigurariValidareCertificat.Controls.Add(this.label19);
			this.grpConfigurariValidareCertificat.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpConfigurariValidareCertificat.Location = new System.Drawing.Point(0, 0);
			this.grpConfigurariValidareCertificat.Name = "grpConfigurariValidareCertificat";
			this.grpConfigurariValidareCertificat.Size = new System.Drawing.Size(537, 205);
			this.grpConfigurariValidareCertificat.TabIndex = 17;
			this.grpConfigurariValidareCertificat.TabStop = false;
			this.chkValideazaRaspunsOCSP.AutoSize = true;
			this.chkValideazaRaspunsOCSP.Location = new System.Drawing.Point(32, 172);
			this.chkValideazaRaspunsOCSP.Name = "chkValideazaRaspunsOCSP";
			this.chkValideazaRaspunsOCSP.Size = new System.Drawing.Size(374, 21);
			this.chkValideazaRaspunsOCSP.TabIndex = 24;
			this.chkValideazaRaspunsOCSP.Text = "Valideaza certificatul folosit de catre serverul de OCSP";
			this.chkValideazaRaspunsOCSP.UseVisualStyleBackColor = true;
			this.chkSemneazaCerereOCSP.AutoSize = true;
			this.chkSemneazaCerereOCSP.Location = new System.Drawing.Point(32, 145);
			this.chkSemneazaCerereOCSP.Name = "chkSemneazaCerereOCSP";
			this.chkSemneazaCerereOCSP.Size = new System.Drawing.Size(303, 21);
			this.chkSemneazaCerereOCSP.TabIndex = 23;
			this.chkSemneazaCerereOCSP.Text = "Semneaza cererea catre serverul de OCSP";
			this.chkSemneazaCerereOCSP.UseVisualStyleBackColor = true;
			this.chkFortareDescarcareCRLuri.AutoSize = true;
			this.chkFortareDescarcareCRLuri.Location = new System.Drawing.Point(32, 96);
			this.chkFortareDescarcareCRLuri.Name = "chkFortareDescarcareCRLuri";
			this.chkFortareDescarcareCRLuri.Size = new System.Drawing.Size(213, 21);
			this.chkFortareDescarcareCRLuri.TabIndex = 21;
			this.chkFortareDescarcareCRLuri.Text = "Forteaza descarcare CRL-uri";
			this.chkFortareDescarcareCRLuri.UseVisualStyleBackColor = true;
			this.btnAlegeDirectorLocalCRL.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnAlegeDirectorLocalCRL.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnAlegeDirectorLocalCRL.Enabled = false;
			this.btnAlegeDirectorLocalCRL.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnAlegeDirectorLocalCRL.Image");
			this.btnAlegeDirectorLocalCRL.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnAlegeDirectorLocalCRL.Location = new System.Drawing.Point(485, 69);
			this.btnAlegeDirectorLocalCRL.Name = "btnAlegeDirectorLocalCRL";
			this.btnAlegeDirectorLocalCRL.Size = new System.Drawing.Size(30, 23);
			this.btnAlegeDirectorLocalCRL.TabIndex = 20;
			this.btnAlegeDirectorLocalCRL.Click += new System.EventHandler(btnAlegeDirectorLocalCRL_Click);
			this.txtDirectorLocalCRL.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.txtDirectorLocalCRL.Font = new Font("Courier New", 8.5f);
			this.txtDirectorLocalCRL.Location = new System.Drawing.Point(115, 69);
			this.txtDirectorLocalCRL.Name = "txtDirectorLocalCRL";
			this.txtDirectorLocalCRL.ReadOnly = true;
			this.txtDirectorLocalCRL.Size = new System.Drawing.Size(370, 24);
			this.txtDirectorLocalCRL.TabIndex = 30;
			this.txtDirectorLocalCRL.TabStop = false;
			this.txtDirectorLocalCRL.Enter += new System.EventHandler(txtDirectorLocalCRL_Enter);
			this.txtDirectorLocalCRL.Leave += new System.EventHandler(txtDirectorLocalCRL_Leave);
			this.rbLocalDirectory.AutoSize = true;
			this.rbLocalDirectory.Location = new System.Drawing.Point(32, 72);
			this.rbLocalDirectory.Name = "rbLocalDirectory";
			this.rbLocalDirectory.Size = new System.Drawing.Size(79, 21);
			this.rbLocalDirectory.TabIndex = 19;
			this.rbLocalDirectory.TabStop = true;
			this.rbLocalDirectory.Text = "Director";
			this.rbLocalDirectory.UseVisualStyleBackColor = true;
			this.rbLocalDirectory.CheckedChanged += new System.EventHandler(rbLocalDirectory_CheckedChanged);
			this.rbCRLDistributionPoints.AutoSize = true;
			this.rbCRLDistributionPoints.Checked = true;
			this.rbCRLDistributionPoints.Location = new System.Drawing.Point(32, 45);
			this.rbCRLDistributionPoints.Name = "rbCRLDistributionPoints";
			this.rbCRLDistributionPoints.Size = new System.Drawing.Size(189, 21);
			this.rbCRLDistributionPoints.TabIndex = 18;
			this.rbCRLDistributionPoints.TabStop = true;
			this.rbCRLDistributionPoints.Text = "Puncte de distributie CRL";
			this.rbCRLDistributionPoints.UseVisualStyleBackColor = true;
			this.lblUseCRLs.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblUseCRLs.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblUseCRLs.Location = new System.Drawing.Point(32, 18);
			this.lblUseCRLs.Name = "lblUseCRLs";
			this.lblUseCRLs.Size = new System.Drawing.Size(482, 24);
			this.lblUseCRLs.TabIndex = 17;
			this.lblUseCRLs.Text = "   Liste certificate revocate";
			this.lblUseCRLs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblUseOCSP.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblUseOCSP.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblUseOCSP.Location = new System.Drawing.Point(32, 119);
			this.lblUseOCSP.Name = "lblUseOCSP";
			this.lblUseOCSP.Size = new System.Drawing.Size(482, 23);
			this.lblUseOCSP.TabIndex = 22;
			this.lblUseOCSP.Text = "   OCSP";
			this.lblUseOCSP.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.rbUtilizeazaOCSP.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.rbUtilizeazaOCSP.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbUtilizeazaOCSP.Location = new System.Drawing.Point(11, 121);
			this.rbUtilizeazaOCSP.Name = "rbUtilizeazaOCSP";
			this.rbUtilizeazaOCSP.Size = new System.Drawing.Size(19, 19);
			this.rbUtilizeazaOCSP.TabIndex = 1;
			this.rbUtilizeazaCRL.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.rbUtilizeazaCRL.Checked = true;
			this.rbUtilizeazaCRL.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rbUtilizeazaCRL.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbUtilizeazaCRL.Location = new System.Drawing.Point(12, 22);
			this.rbUtilizeazaCRL.Name = "rbUtilizeazaCRL";
			this.rbUtilizeazaCRL.Size = new System.Drawing.Size(19, 18);
			this.rbUtilizeazaCRL.TabIndex = 0;
			this.label18.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label18.Location = new System.Drawing.Point(8, 119);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(24, 23);
			this.label18.TabIndex = 11;
			this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label19.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label19.Location = new System.Drawing.Point(10, 18);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(24, 24);
			this.label19.TabIndex = 13;
			this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tbpPDF.Controls.Add(this.groupBox4);
			this.tbpPDF.Controls.Add(this.gbSemnaturaPDF);
			this.tbpPDF.Location = new System.Drawing.Point(4, 25);
			this.tbpPDF.Name = "tbpPDF";
			this.tbpPDF.Size = new System.Drawing.Size(537, 205);
			this.tbpPDF.TabIndex = 9;
			this.tbpPDF.Text = "PDF";
			this.tbpPDF.UseVisualStyleBackColor = true;
			this.groupBox4.Controls.Add(this.chkUseLogoForPDFSig);
			this.groupBox4.Controls.Add(this.lblPDFLogo);
			this.groupBox4.Controls.Add(this.txtPDFLogo);
			this.groupBox4.Controls.Add(this.btnAlegeSigla);
			this.groupBox4.Location = new System.Drawing.Point(6, 3);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(531, 108);
			this.groupBox4.TabIndex = 35;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Logo";
			this.chkUseLogoForPDFSig.AutoSize = true;
			this.chkUseLogoForPDFSig.Location = new System.Drawing.Point(80, 68);
			this.chkUseLogoForPDFSig.Name = "chkUseLogoForPDFSig";
			this.chkUseLogoForPDFSig.Size = new System.Drawing.Size(147, 21);
			this.chkUseLogoForPDFSig.TabIndex = 34;
			this.chkUseLogoForPDFSig.Text = " Use selected logo";
			this.chkUseLogoForPDFSig.UseVisualStyleBackColor = true;
			this.chkUseLogoForPDFSig.CheckedChanged += new System.EventHandler(chkUseLogoForPDFSig_CheckedChanged);
			this.lblPDFLogo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblPDFLogo.Font = new Font("Microsoft Sans Serif", 9f);
			this.lblPDFLogo.Location = new System.Drawing.Point(6, 29);
			this.lblPDFLogo.Name = "lblPDFLogo";
			this.lblPDFLogo.Size = new System.Drawing.Size(68, 24);
			this.lblPDFLogo.TabIndex = 32;
			this.lblPDFLogo.Text = " Logo";
			this.lblPDFLogo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.txtPDFLogo.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.txtPDFLogo.Font = new Font("Courier New", 8.5f);
			this.txtPDFLogo.Location = new System.Drawing.Point(86, 29);
			this.txtPDFLogo.Name = "txtPDFLogo";
			this.txtPDFLogo.ReadOnly = true;
			this.txtPDFLogo.Size = new System.Drawing.Size(403, 24);
			this.txtPDFLogo.TabIndex = 26;
			this.txtPDFLogo.TabStop = false;
			this.btnAlegeSigla.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnAlegeSigla.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnAlegeSigla.Enabled = false;
			this.btnAlegeSigla.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnAlegeSigla.Image");
			this.btnAlegeSigla.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnAlegeSigla.Location = new System.Drawing.Point(489, 29);
			this.btnAlegeSigla.Name = "btnAlegeSigla";
			this.btnAlegeSigla.Size = new System.Drawing.Size(29, 24);
			this.btnAlegeSigla.TabIndex = 24;
			this.Main_Tool_Tip.SetToolTip(this.btnAlegeSigla, "Apasa pentru a selecta sigla semnaturii");
			this.btnAlegeSigla.Click += new System.EventHandler(btnAlegeSigla_Click);
			this.gbSemnaturaPDF.Controls.Add(this.groupBox2);
			this.gbSemnaturaPDF.Controls.Add(this.groupBox3);
			this.gbSemnaturaPDF.Controls.Add(this.gbPagina);
			this.gbSemnaturaPDF.Location = new System.Drawing.Point(6, 111);
			this.gbSemnaturaPDF.Name = "gbSemnaturaPDF";
			this.gbSemnaturaPDF.Size = new System.Drawing.Size(531, 91);
			this.gbSemnaturaPDF.TabIndex = 31;
			this.gbSemnaturaPDF.TabStop = false;
			this.gbSemnaturaPDF.Text = "Signature position";
			this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.groupBox2.Controls.Add(this.rbStanga);
			this.groupBox2.Controls.Add(this.rbDreapta);
			this.groupBox2.Location = new System.Drawing.Point(376, 22);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(149, 57);
			this.groupBox2.TabIndex = 30;
			this.groupBox2.TabStop = false;
			this.rbStanga.AutoSize = true;
			this.rbStanga.Checked = true;
			this.rbStanga.Location = new System.Drawing.Point(7, 12);
			this.rbStanga.Name = "rbStanga";
			this.rbStanga.Size = new System.Drawing.Size(74, 21);
			this.rbStanga.TabIndex = 10;
			this.rbStanga.TabStop = true;
			this.rbStanga.Text = "Stanga";
			this.rbStanga.UseVisualStyleBackColor = true;
			this.rbDreapta.AutoSize = true;
			this.rbDreapta.Location = new System.Drawing.Point(7, 33);
			this.rbDreapta.Name = "rbDreapta";
			this.rbDreapta.Size = new System.Drawing.Size(80, 21);
			this.rbDreapta.TabIndex = 11;
			this.rbDreapta.TabStop = true;
			this.rbDreapta.Text = "Dreapta";
			this.rbDreapta.UseVisualStyleBackColor = true;
			this.groupBox3.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.groupBox3.Controls.Add(this.rbSus);
			this.groupBox3.Controls.Add(this.rbJos);
			this.groupBox3.Location = new System.Drawing.Point(186, 22);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(144, 57);
			this.groupBox3.TabIndex = 29;
			this.groupBox3.TabStop = false;
			this.rbSus.AutoSize = true;
			this.rbSus.Checked = true;
			this.rbSus.Location = new System.Drawing.Point(7, 12);
			this.rbSus.Name = "rbSus";
			this.rbSus.Size = new System.Drawing.Size(53, 21);
			this.rbSus.TabIndex = 8;
			this.rbSus.TabStop = true;
			this.rbSus.Text = "Sus";
			this.rbSus.UseVisualStyleBackColor = true;
			this.rbJos.AutoSize = true;
			this.rbJos.Location = new System.Drawing.Point(7, 33);
			this.rbJos.Name = "rbJos";
			this.rbJos.Size = new System.Drawing.Size(51, 21);
			this.rbJos.TabIndex = 9;
			this.rbJos.TabStop = true;
			this.rbJos.Text = "Jos";
			this.rbJos.UseVisualStyleBackColor = true;
			this.gbPagina.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.gbPagina.Controls.Add(this.rbPrimaPagina);
			this.gbPagina.Controls.Add(this.rbUltimaPagina);
			this.gbPagina.Location = new System.Drawing.Point(6, 22);
			this.gbPagina.Name = "gbPagina";
			this.gbPagina.Size = new System.Drawing.Size(144, 57);
			this.gbPagina.TabIndex = 28;
			this.gbPagina.TabStop = false;
			this.rbPrimaPagina.AutoSize = true;
			this.rbPrimaPagina.Checked = true;
			this.rbPrimaPagina.Location = new System.Drawing.Point(7, 12);
			this.rbPrimaPagina.Name = "rbPrimaPagina";
			this.rbPrimaPagina.Size = new System.Drawing.Size(112, 21);
			this.rbPrimaPagina.TabIndex = 6;
			this.rbPrimaPagina.TabStop = true;
			this.rbPrimaPagina.Text = "Prima pagina";
			this.rbPrimaPagina.UseVisualStyleBackColor = true;
			this.rbUltimaPagina.AutoSize = true;
			this.rbUltimaPagina.Location = new System.Drawing.Point(7, 33);
			this.rbUltimaPagina.Name = "rbUltimaPagina";
			this.rbUltimaPagina.Size = new System.Drawing.Size(115, 21);
			this.rbUltimaPagina.TabIndex = 7;
			this.rbUltimaPagina.Text = "Ultima pagina";
			this.rbUltimaPagina.UseVisualStyleBackColor = true;
			this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
			this.pcbBanner.Image = (System.Drawing.Image)componentResourceManager.GetObject("pcbBanner.Image");
			this.pcbBanner.Location = new System.Drawing.Point(0, 0);
			this.pcbBanner.Name = "pcbBanner";
			this.pcbBanner.Size = new System.Drawing.Size(554, 69);
			this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pcbBanner.TabIndex = 8;
			this.pcbBanner.TabStop = false;
			this.lblTSServer.Location = new System.Drawing.Point(12, 20);
			this.lblTSServer.Name = "lblTSServer";
			this.lblTSServer.Size = new System.Drawing.Size(178, 23);
			this.lblTSServer.TabIndex = 14;
			this.lblTSServer.Text = "Server marcare temporala";
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.checkBox1);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Controls.Add(this.checkBox2);
			this.groupBox1.Controls.Add(this.checkBox3);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(440, 173);
			this.groupBox1.TabIndex = 16;
			this.groupBox1.TabStop = false;
			this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label6.Font = new Font("Microsoft Sans Serif", 9f);
			this.label6.Location = new System.Drawing.Point(27, 45);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(401, 32);
			this.label6.TabIndex = 16;
			this.label6.Text = "   Deactiveaza campul descriere document din semnatura (pentru compatibilitate cu alte aplicatii)";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.checkBox1.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.checkBox1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.checkBox1.Location = new System.Drawing.Point(9, 47);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(16, 16);
			this.checkBox1.TabIndex = 14;
			this.label9.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label9.Location = new System.Drawing.Point(7, 45);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(20, 32);
			this.label9.TabIndex = 15;
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label10.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label10.Font = new Font("Microsoft Sans Serif", 9f);
			this.label10.Location = new System.Drawing.Point(27, 16);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(401, 20);
			this.label10.TabIndex = 10;
			this.label10.Text = "   Adauga meniul contextual \"Semneaza Document ( EasySign )\"";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label11.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label11.Font = new Font("Microsoft Sans Serif", 9f);
			this.label11.Location = new System.Drawing.Point(27, 86);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(401, 20);
			this.label11.TabIndex = 12;
			this.label11.Text = "   Foloseste aplicatia din browser";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.checkBox2.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.checkBox2.Cursor = System.Windows.Forms.Cursors.Hand;
			this.checkBox2.Location = new System.Drawing.Point(9, 88);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(16, 16);
			this.checkBox2.TabIndex = 1;
			this.checkBox3.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.checkBox3.Cursor = System.Windows.Forms.Cursors.Hand;
			this.checkBox3.Location = new System.Drawing.Point(10, 19);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(16, 16);
			this.checkBox3.TabIndex = 0;
			this.label12.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label12.Location = new System.Drawing.Point(7, 86);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(20, 20);
			this.label12.TabIndex = 11;
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label13.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label13.Location = new System.Drawing.Point(8, 16);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(20, 20);
			this.label13.TabIndex = 13;
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ofdOpenImagine.Filter = "Fisiere JPEG (JPG)|*.jpg|Toate fisierele|*.*";
			this.AcceptButton = this.btnSemneaza;
			this.AutoScaleBaseSize = new Size(6, 15);
			this.CancelButton = this.btnInchide;
			this.ClientSize = new Size(582, 415);
			this.Controls.Add(this.grpMain);
			this.Controls.Add(this.stbMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MaximumSize = new Size(600, 462);
			this.MinimumSize = new Size(600, 462);
			this.Name = "FConfigurations";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EasySign (Configurari)";
			this.Load += new System.EventHandler(FConfigurations_Load);
			((System.ComponentModel.ISupportInitialize)this.stpMain).EndInit();
			this.grpMain.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.tcConfigurari.ResumeLayout(false);
			this.tbpGeneral.ResumeLayout(false);
			this.grpConfigurariGeneral.ResumeLayout(false);
			this.tbpInternet.ResumeLayout(false);
			this.grpConfigurariInternet.ResumeLayout(false);
			this.grpConfigurariInternet.PerformLayout();
			this.tbpSemnatura.ResumeLayout(false);
			this.grpConfigurariSemnatura.ResumeLayout(false);
			this.tbpMarcaTemporala.ResumeLayout(false);
			this.grpConfigurari.ResumeLayout(false);
			this.tbpValidareCertificate.ResumeLayout(false);
			this.grpConfigurariValidareCertificat.ResumeLayout(false);
			this.grpConfigurariValidareCertificat.PerformLayout();
			this.tbpPDF.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.gbSemnaturaPDF.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.gbPagina.ResumeLayout(false);
			this.gbPagina.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.pcbBanner).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Besides restoring saved settings, Load derives ckbMC from the registry and ckbES_IE from
		/// the stored executable path. Assigning Checked on the proxy radios, rbLocalDirectory and
		/// chkUseLogoForPDFSig raises their unguarded handlers, and that is how the read-only and
		/// enabled states come to match the loaded values.
		/// </summary>
		private void FConfigurations_Load(object Sender, EventArgs E)
		{
			// Logging is configured here, not in the constructor. The checkbox handlers use log
			// only after Load has run.
			CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
			// The logger is keyed to this form's type, so its entries are grouped under
			// FConfigurations.
			log = log4net.LogManager.GetLogger(typeof(FConfigurations));
			log.Info("Configuration started.\r\n");
			// Keeps the CheckedChanged handlers from acting while controls are filled from
			// settings; cleared at the end even if reading fails.
			_Loading = true;
			// The combo is bound to this table with ValueMember "ID", so SelectedValue yields the
			// short ID and the user sees only the Label text.
			DataTable hashAlgorithms = new DataTable();
			hashAlgorithms.Columns.Add("ID", typeof(short));
			hashAlgorithms.Columns.Add("Label");
			DataRow sha1Row = hashAlgorithms.NewRow();
			// The IDs stored in Signature_Hash_Algorithm are shorts. The combo's values are
			// compared and parsed back as short on save.
			sha1Row["ID"] = (short)SBConstants.Unit.SB_ALGORITHM_DGST_SHA1;
			sha1Row["Label"] = "SHA-1";
			hashAlgorithms.Rows.Add(sha1Row);
			DataRow sha256Row = hashAlgorithms.NewRow();
			sha256Row["ID"] = (short)SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
			sha256Row["Label"] = "SHA-256";
			hashAlgorithms.Rows.Add(sha256Row);
			// BeginUpdate and EndUpdate stop the combo from repainting between the three binding
			// assignments.
			this.cmbHashAlgorithm.BeginUpdate();
			this.cmbHashAlgorithm.DataSource = hashAlgorithms;
			this.cmbHashAlgorithm.ValueMember = "ID";
			this.cmbHashAlgorithm.DisplayMember = "Label";
			this.cmbHashAlgorithm.EndUpdate();
			// The context-menu box reflects the live registry, not a saved setting.
			if (Registry_Helper.CRValueExist("*\\Shell\\EasySign\\Command", "", Application.StartupPath + "\\EasySign.exe -s \"%1\""))
			{
				// This assignment raises ckbMC_CheckedChanged, which returns at once because
				// _Loading is already true.
				this.ckbMC.Checked = true;
			}
			// The browser option counts as active only when the stored path is exactly this
			// executable's folder; a copy run from another folder shows the box unticked.
			if (Properties.Settings.Default.EasySignExecPath.Equals(Application.StartupPath))
			{
				this.ckbES_IE.Checked = true;
			}
			try
			{
				this.ckbMod_Compatibil_ClickSign.Checked = Properties.Settings.Default.Mod_Compatibil;
				this.chkFolosesteExtensiaP7S.Checked = Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate;
				// cmbTSServer is not a DropDownList and has no items, so any stored address is
				// shown as plain text.
				this.cmbTSServer.Text = Properties.Settings.Default.Timestamp_Server;
				this.txtProxyIP.Text = Properties.Settings.Default.Proxy_IP;
				this.txtProxyPort.Text = Properties.Settings.Default.Proxy_Port;
				this.txtProxyUsername.Text = Properties.Settings.Default.Proxy_Username;
				this.txtProxyPassword.Text = Properties.Settings.Default.Proxy_Password;
				// Direct access wins over the OS-settings flag; HTTP proxy is used only when
				// neither is set.
				if (Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
				{
					this.chkAccesDirectFaraProxy.Checked = true;
					this.chkPresiaSetariSO.Checked = false;
					this.chkFolosireProxyHTTP.Checked = false;
				}
				else if (Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
				{
					this.chkAccesDirectFaraProxy.Checked = false;
					this.chkPresiaSetariSO.Checked = true;
					this.chkFolosireProxyHTTP.Checked = false;
				}
				else
				{
					this.chkAccesDirectFaraProxy.Checked = false;
					this.chkPresiaSetariSO.Checked = false;
					// Checking this radio raises chkFolosireProxyHTTP_CheckedChanged, which makes
					// the IP and port boxes editable.
					this.chkFolosireProxyHTTP.Checked = true;
				}
				// A stored value matching neither ID leaves the combo on its first row, and that
				// row is what gets saved.
				if (Properties.Settings.Default.Signature_Hash_Algorithm.Equals((short)SBConstants.Unit.SB_ALGORITHM_DGST_SHA1))
				{
					this.cmbHashAlgorithm.SelectedValue = (short)SBConstants.Unit.SB_ALGORITHM_DGST_SHA1;
				}
				else if (Properties.Settings.Default.Signature_Hash_Algorithm.Equals((short)SBConstants.Unit.SB_ALGORITHM_DGST_SHA256))
				{
					this.cmbHashAlgorithm.SelectedValue = (short)SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
				}
				// Force_CRL_Download is also stored as the string "true" or "false", matching what
				// btnSemneaza_Click writes.
				if (Properties.Settings.Default.Force_CRL_Download.Equals("true"))
				{
					this.chkFortareDescarcareCRLuri.Checked = true;
				}
				else
				{
					this.chkFortareDescarcareCRLuri.Checked = false;
				}
				// CRLLocalDirectory keeps the full path; the text box shows only a shortened,
				// lower-cased copy.
				this.txtDirectorLocalCRL.Text = CRLLocalDirectory = Properties.Settings.Default.CRL_Local_Directory;
				// An empty stored directory means distribution points; any other value selects the
				// local-directory radio.
				if (!this.txtDirectorLocalCRL.Text.Equals(""))
				{
					// This raises rbLocalDirectory_CheckedChanged, which enables the folder button
					// and leaves CRLLocalDirectory intact because the radio is checked.
					this.rbLocalDirectory.Checked = true;
					// Paths over 37 chars are shown as the first 9 + " ... " + the last 29. For
					// example, a 60-char path displays as 43 chars.
					if (this.txtDirectorLocalCRL.Text.Length > 37)
					{
						this.txtDirectorLocalCRL.Text = this.txtDirectorLocalCRL.Text.Substring(0, 9).ToLower() + " ... " + this.txtDirectorLocalCRL.Text.Substring(this.txtDirectorLocalCRL.Text.Length - 29)
							.ToLower();
					}
					else
					{
						this.txtDirectorLocalCRL.Text = this.txtDirectorLocalCRL.Text.ToLower();
					}
				}
				else
				{
					// This radio is already checked by default, so usually nothing changes and no
					// handler runs.
					this.rbCRLDistributionPoints.Checked = true;
				}
				// CRL and OCSP are independent check boxes, so both, either or neither may be
				// restored as on.
				if (Properties.Settings.Default.Certificate_Validation_Method_CRL)
				{
					this.rbUtilizeazaCRL.Checked = true;
				}
				else
				{
					this.rbUtilizeazaCRL.Checked = false;
				}
				if (Properties.Settings.Default.Certificate_Validation_Method_OCSP)
				{
					this.rbUtilizeazaOCSP.Checked = true;
				}
				else
				{
					this.rbUtilizeazaOCSP.Checked = false;
				}
				this.chkSemneazaCerereOCSP.Checked = Properties.Settings.Default.Sign_OCSP_Request;
				this.chkValideazaRaspunsOCSP.Checked = Properties.Settings.Default.Validate_OCSP_Response;
				// Each pair sits in one radio group, so if both stored flags are true, the later
				// assignment is the one left checked.
				this.rbPrimaPagina.Checked = Properties.Settings.Default.PDFSig_Position_First_Page;
				this.rbUltimaPagina.Checked = Properties.Settings.Default.PDFSig_Position_Last_Page;
				this.rbStanga.Checked = Properties.Settings.Default.PDFSig_Position_Left;
				this.rbDreapta.Checked = Properties.Settings.Default.PDFSig_Position_Right;
				this.rbSus.Checked = Properties.Settings.Default.PDFSig_Position_Up;
				this.rbJos.Checked = Properties.Settings.Default.PDFSig_Position_Bottom;
				Imagine_Semnatura = Properties.Settings.Default.PDFSig_Logo_Path;
				// Imagine_Semnatura is assigned on the line above first, so the handler raised
				// when this box becomes checked already displays the loaded path.
				this.chkUseLogoForPDFSig.Checked = Properties.Settings.Default.PDFSig_Logo_Is_Used;
				// This runs whatever the check box state, so txtPDFLogo shows the stored path even
				// when the logo is not used.
				SetTxtPDFLogoText(Imagine_Semnatura);
			}
			catch (Exception ex)
			{
				// rm is set in the constructor, so it is available even when settings fail to
				// read.
				FMessage message = new FMessage(rm.GetString("Corrupt_ConfigFile"), "Accepta");
				message.ShowDialog();
				log.Error("Fisierul de configuratie este corupt!", ex);
			}
			_Loading = false;
		}

		private void pcbBanner_Click(object Sender, EventArgs E)
		{
		}

		/// <summary>
		/// Acts on every user toggle at once, not on Save. Ticking creates
		/// HKEY_CLASSES_ROOT\*\Shell\EasySign with a Command subkey, and unticking deletes that
		/// subtree. Any failure shows a message and reverts the box.
		/// </summary>
		private void ckbMC_CheckedChanged(object Sender, EventArgs E)
		{
			// Setting ckbMC.Checked from code below raises this handler again; the flag swallows
			// that one re-entry so a rollback does no registry work.
			if (RollBackChecked)
			{
				RollBackChecked = false;
			}
			else
			{
				// During FConfigurations_Load the box is set from the registry, so nothing may be
				// written then.
				if (_Loading)
				{
					return;
				}
				// If the entry already exists, the box is left ticked and nothing is written.
				if (ckbMC.Checked)
				{
					// The entry counts as present only when the command points at this
					// executable's own folder with the exact "-s \"%1\"" argument form.
					if (Registry_Helper.CRValueExist("*\\Shell\\EasySign\\Command", "", Application.StartupPath + "\\EasySign.exe -s \"%1\""))
					{
						FMessage message = new FMessage(rm.GetString("Option_Already_Activated"), "Accepta");
						message.ShowDialog();
						return;
					}
					try
					{
						// Writing under HKEY_CLASSES_ROOT usually needs elevated rights; any
						// failure here lands in the catch and unticks the box.
						RegistryKey starKey = Registry.ClassesRoot.CreateSubKey("*");
						starKey.CreateSubKey("Shell");
						starKey.OpenSubKey("Shell", true).CreateSubKey("EasySign");
						RegistryKey easySignKey = Registry.ClassesRoot.OpenSubKey("*\\Shell\\EasySign", true);
						// The empty value name sets the key's default value, which holds the menu
						// caption taken from the resources.
						easySignKey.SetValue("", rm.GetString("Registry_Value"));
						easySignKey.CreateSubKey("Command");
						// This command string must stay identical to the one checked in
						// FConfigurations_Load and above; otherwise the box reads as unticked on
						// the next load.
						Registry.ClassesRoot.OpenSubKey("*\\Shell\\EasySign\\Command", true).SetValue("", Application.StartupPath + "\\EasySign.exe -s \"%1\"");
						FMessage message = new FMessage(rm.GetString("Option_Add_ContextMenu"), "Accepta");
						message.ShowDialog();
						return;
					}
					catch (Exception ex)
					{
						// Only this exact message text shows the administrator hint; every other
						// exception gets the generic registry message.
						if (ex.Message.Equals("Access to the registry key 'HKEY_CLASSES_ROOT\\*\\Shell\\EasySign' is denied."))
						{
							FMessage message = new FMessage(rm.GetString("Registry_Error_Admin"), "Accepta");
							message.ShowDialog();
						}
						else
						{
							FMessage message = new FMessage(rm.GetString("Registry_Error"), "Accepta");
							message.ShowDialog();
						}
						// Set the flag before changing Checked, so the re-raised event is consumed
						// and not treated as a user untick.
						RollBackChecked = true;
						ckbMC.Checked = false;
						log.Error("Eroare la accesarea registrilor!", ex);
						return;
					}
				}
				// Reached only on untick, because every path of the ticked branch returns before
				// this point.
				try
				{
					// Removes the whole EasySign subtree, including Command. If the key is absent
					// this throws and the box is ticked again.
					Registry.ClassesRoot.OpenSubKey("*\\Shell", true).DeleteSubKeyTree("EasySign");
					FMessage message = new FMessage(rm.GetString("Option_Delete_ContextMenu"), "Accepta");
					message.ShowDialog();
				}
				catch (Exception ex)
				{
					FMessage message = new FMessage(rm.GetString("Registry_Error"), "Accepta");
					message.ShowDialog();
					RollBackChecked = true;
					ckbMC.Checked = true;
					log.Error("Eroare la accesarea registrilor!", ex);
				}
			}
		}

		/// <summary>
		/// Ticking asks for a location, grants that location AllPermission in
		/// %USERPROFILE%\.java.policy, writes %USERPROFILE%\EasySign.xml with the startup path and
		/// stores EasySignExecPath. Unticking deletes EasySign.xml and clears the stored path but
		/// leaves .java.policy as it is.
		/// </summary>
		private void ckES_IE_CheckedChanged(object Sender, EventArgs E)
		{
			// Same rollback pattern as ckbMC_CheckedChanged, with its own flag so the two boxes
			// cannot consume each other's re-entry.
			if (RollBackCheckedES)
			{
				RollBackCheckedES = false;
			}
			else if (!_Loading)
			{
				string userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
				string javaPolicyPath = userProfile + "\\.java.policy";
				string configPath = userProfile + "\\EasySign.xml";
				if (ckbES_IE.Checked)
				{
					if (Properties.Settings.Default.EasySignExecPath.Equals(Application.StartupPath))
					{
						FMessage message = new FMessage(rm.GetString("Option_Already_Activated"), "Accepta");
						message.ShowDialog();
						return;
					}
					try
					{
						// The typed InputText is inserted verbatim between the quotes of the grant
						// codeBase line below.
						FMessage locationPrompt = new FMessage(rm.GetString("Applet_Location"), "Accepta/Renunta", "TextBox", true);
						locationPrompt.ShowDialog();
						// A declined prompt changes nothing on disk and puts the box back to
						// unticked.
						if (!locationPrompt.Result)
						{
							RollBackCheckedES = true;
							ckbES_IE.Checked = false;
							return;
						}
						// The policy file is created only when missing. Otherwise the grant block
						// is appended only if the identical text is not already there, so repeated
						// activation adds no duplicates.
						if (!File.Exists(javaPolicyPath))
						{
							StreamWriter policyWriter = new StreamWriter(new FileStream(javaPolicyPath, FileMode.Create, FileAccess.Write));
							// For an input X, the file starts with: grant codeBase "X" {
							// permission java.security.AllPermission; };
							policyWriter.WriteLine("grant codeBase \"" + locationPrompt.InputText + "\" {\r\n   permission java.security.AllPermission;\r\n};");
							policyWriter.Flush();
							policyWriter.Close();
						}
						else
						{
							StreamReader policyReader = new StreamReader(new FileStream(javaPolicyPath, FileMode.Open, FileAccess.Read));
							string policyContent = policyReader.ReadToEnd();
							policyReader.Close();
							// The search text omits the leading line break that the append adds,
							// so it also matches blocks appended earlier.
							if (!policyContent.Contains("grant codeBase \"" + locationPrompt.InputText + "\" {\r\n   permission java.security.AllPermission;\r\n};"))
							{
								StreamWriter appendWriter = new StreamWriter(new FileStream(javaPolicyPath, FileMode.Append, FileAccess.Write));
								// The leading \r\n keeps the new block apart from the existing
								// file content.
								appendWriter.WriteLine("\r\ngrant codeBase \"" + locationPrompt.InputText + "\" {\r\n   permission java.security.AllPermission;\r\n};");
								appendWriter.Flush();
								appendWriter.Close();
							}
						}
						// FileMode.Create overwrites any earlier EasySign.xml, so it always holds
						// just the current startup path.
						StreamWriter configWriter = new StreamWriter(new FileStream(configPath, FileMode.Create, FileAccess.Write));
						configWriter.WriteLine("<EasySign><EasySign_Parameters><Path>" + Application.StartupPath + "</Path></EasySign_Parameters></EasySign>");
						configWriter.Flush();
						configWriter.Close();
						// The browser option counts as active exactly when this stored path equals
						// Application.StartupPath (see FConfigurations_Load).
						Properties.Settings.Default.EasySignExecPath = Application.StartupPath;
						Properties.Settings.Default.Save();
						// Reload re-reads the persisted values, so later reads in this process see
						// what was saved.
						Properties.Settings.Default.Reload();
						FMessage message = new FMessage(rm.GetString("Option_Activated"), "Accepta");
						message.ShowDialog();
						return;
					}
					catch (Exception ex)
					{
						FMessage message = new FMessage(rm.GetString("Option_ActivateError"), "Accepta");
						message.ShowDialog();
						// On any failure the stored path is cleared, so the option reads as
						// inactive on the next load.
						Properties.Settings.Default.EasySignExecPath = "";
						Properties.Settings.Default.Save();
						Properties.Settings.Default.Reload();
						RollBackCheckedES = true;
						ckbES_IE.Checked = false;
						log.Error("Eroare la activarea optiunii!", ex);
						return;
					}
				}
				// Reached only when the box was unticked by the user.
				try
				{
					// File.Delete does not throw when the file is already gone, so a missing file
					// still counts as a successful deactivation.
					File.Delete(configPath);
					Properties.Settings.Default.EasySignExecPath = "";
					Properties.Settings.Default.Save();
					Properties.Settings.Default.Reload();
					FMessage message = new FMessage(rm.GetString("Option_Deactivated"), "Accepta");
					message.ShowDialog();
				}
				catch (Exception ex)
				{
					FMessage message = new FMessage(rm.GetString("Option_DeactivateError"), "Accepta");
					message.ShowDialog();
					RollBackCheckedES = true;
					ckbES_IE.Checked = true;
					log.Error("Eroare la dezactivarea optiunii!", ex);
				}
			}
		}

		/// <summary>
		/// Both state changes raise this handler, because the three proxy radios share one group:
		/// selecting HTTP unlocks IP and port, and selecting another option locks them again.
		/// </summary>
		private void chkFolosireProxyHTTP_CheckedChanged(object sender, EventArgs e)
		{
			// IP and port are editable only in HTTP-proxy mode.
			if (chkFolosireProxyHTTP.Checked)
			{
				txtProxyIP.ReadOnly = false;
				txtProxyPort.ReadOnly = false;
			}
			else
			{
				txtProxyIP.ReadOnly = true;
				txtProxyPort.ReadOnly = true;
			}
		}

		/// <summary>
		/// Closes without writing any setting; the button is also the form's CancelButton, so
		/// Escape does the same.
		/// </summary>
		private void btnInchide_Click_1(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Copies every control into Properties.Settings.Default and calls Save once at the end.
		/// Only the timestamp server gets extra checks. If anything throws, Save is skipped, but
		/// assignments already made stay in memory until the next Reload.
		/// </summary>
		private void btnSemneaza_Click(object sender, EventArgs e)
		{
			try
			{
				Properties.Settings.Default.Mod_Compatibil = ckbMod_Compatibil_ClickSign.Checked;
				Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate = chkFolosesteExtensiaP7S.Checked;
				Properties.Settings.Default.Proxy_IP = txtProxyIP.Text;
				Properties.Settings.Default.Proxy_Port = txtProxyPort.Text;
				Properties.Settings.Default.Proxy_Username = txtProxyUsername.Text;
				Properties.Settings.Default.Proxy_Password = txtProxyPassword.Text;
				// Direct access is a bool setting, while the OS-settings and force-CRL flags below
				// are written as the strings "true" or "false" that Load compares against.
				if (chkAccesDirectFaraProxy.Checked)
				{
					Properties.Settings.Default.Direct_Internet_Connection_No_Proxy = true;
				}
				else
				{
					Properties.Settings.Default.Direct_Internet_Connection_No_Proxy = false;
				}
				if (chkPresiaSetariSO.Checked)
				{
					Properties.Settings.Default.Import_SO_Internet_Connection_Settings = "true";
				}
				else
				{
					Properties.Settings.Default.Import_SO_Internet_Connection_Settings = "false";
				}
				if (chkFortareDescarcareCRLuri.Checked)
				{
					Properties.Settings.Default.Force_CRL_Download = "true";
				}
				else
				{
					Properties.Settings.Default.Force_CRL_Download = "false";
				}
				// The full path comes from the field, never from the text box, so the shortened
				// display text is never saved.
				Properties.Settings.Default.CRL_Local_Directory = CRLLocalDirectory;
				Properties.Settings.Default.Sign_OCSP_Request = chkSemneazaCerereOCSP.Checked;
				Properties.Settings.Default.Validate_OCSP_Response = chkValideazaRaspunsOCSP.Checked;
				if (rbUtilizeazaCRL.Checked)
				{
					Properties.Settings.Default.Certificate_Validation_Method_CRL = true;
				}
				else
				{
					Properties.Settings.Default.Certificate_Validation_Method_CRL = false;
				}
				if (rbUtilizeazaOCSP.Checked)
				{
					Properties.Settings.Default.Certificate_Validation_Method_OCSP = true;
				}
				else
				{
					Properties.Settings.Default.Certificate_Validation_Method_OCSP = false;
				}
				// A null SelectedValue throws here. The outer catch then skips Save, so nothing
				// from this click is persisted.
				Properties.Settings.Default.Signature_Hash_Algorithm = short.Parse(cmbHashAlgorithm.SelectedValue.ToString());
				Properties.Settings.Default.PDFSig_Position_First_Page = rbPrimaPagina.Checked;
				Properties.Settings.Default.PDFSig_Position_Last_Page = rbUltimaPagina.Checked;
				Properties.Settings.Default.PDFSig_Position_Left = rbStanga.Checked;
				Properties.Settings.Default.PDFSig_Position_Right = rbDreapta.Checked;
				Properties.Settings.Default.PDFSig_Position_Up = rbSus.Checked;
				Properties.Settings.Default.PDFSig_Position_Bottom = rbJos.Checked;
				// The path is saved even while the logo check box is off, so turning it back on
				// later restores the same file.
				Properties.Settings.Default.PDFSig_Logo_Path = Imagine_Semnatura;
				Properties.Settings.Default.PDFSig_Logo_Is_Used = chkUseLogoForPDFSig.Checked;
				// The timestamp server is handled only when it changed and is not empty. Clearing
				// the box keeps the old server.
				if (!Properties.Settings.Default.Timestamp_Server.Equals(cmbTSServer.Text) && !cmbTSServer.Text.Equals(""))
				{
					// Without a licence, only addresses under this fixed prefix are accepted; any
					// other server is refused and the box is reset.
					if (_ApplicationData.Licensed || cmbTSServer.Text.StartsWith("https://ts.timestamp.example/"))
					{
						try
						{
							FMessage testPrompt = new FMessage(rm.GetString("Option_Timestamp_Test"), "Da/Nu");
							testPrompt.ShowDialog();
							// Repaints the form after the dialog closes, before the blocking
							// network call.
							this.Refresh();
							// Answering no skips the network test, but the new server is still
							// stored below.
							if (testPrompt.Result)
							{
								// The finally block restores the default cursor whether the test
								// succeeds or throws.
								this.Cursor = Cursors.WaitCursor;
								// Uses the proxy values just assigned above from the form, not the
								// previously saved ones, so the test uses what the user typed. The
								// hashed current time only serves as something to stamp.
								TimeStamp_Helper.TimeStamp(CApplication.SHA1ByteHash(DateTime.Now.ToString()), cmbTSServer.Text, Properties.Settings.Default.Proxy_IP, Properties.Settings.Default.Proxy_Port, Properties.Settings.Default.Proxy_Username, Properties.Settings.Default.Proxy_Password);
								FMessage validMessage = new FMessage(rm.GetString("Option_TimestampServer_Valid"), "Accepta");
								validMessage.ShowDialog();
							}
						}
						catch (Exception ex)
						{
							FMessage invalidMessage = new FMessage(rm.GetString("Option_TimestampServer_Invalid"), "Accepta");
							invalidMessage.ShowDialog();
							log.Error("Serverul de marca temporala nu este valid!", ex);
						}
						finally
						{
							this.Cursor = Cursors.Default;
						}
						// Stored whether the test was skipped, failed or passed. The test only
						// informs the user.
						Properties.Settings.Default.Timestamp_Server = cmbTSServer.Text;
					}
					else
					{
						FMessage notLicensedMessage = new FMessage(rm.GetString("Option_Timestamp_App_Not_Licensed"), "Accepta");
						notLicensedMessage.ShowDialog();
						// Putting the saved value back means the refused address is not stored,
						// while the other settings from this click are still saved.
						cmbTSServer.Text = Properties.Settings.Default.Timestamp_Server;
					}
				}
				// Save runs after all assignments; Reload then re-reads what was written.
				Properties.Settings.Default.Save();
				Properties.Settings.Default.Reload();
				FMessage savedMessage = new FMessage(rm.GetString("Option_Saved"), "Accepta");
				savedMessage.ShowDialog();
			}
			catch (Exception ex)
			{
				FMessage errorMessage = new FMessage(rm.GetString("Option_SaveError"), "Accepta");
				errorMessage.ShowDialog();
				log.Error("Fisierul de configuratie este corupt. Optiunile nu au putut fi salvate!", ex);
			}
		}

		/// <summary>
		/// The CRL folder only takes effect when Save is clicked; this handler changes just the
		/// field and the display.
		/// </summary>
		private void btnAlegeDirectorLocalCRL_Click(object sender, EventArgs e)
		{
			// SelectedPath keeps the previous pick, so cancelling the dialog re-applies the last
			// chosen folder.
			ofdOpen.ShowDialog();
			if (ofdOpen.SelectedPath != "")
			{
				// The full path goes into CRLLocalDirectory before the text box is shortened, so
				// the saved value stays complete.
				txtDirectorLocalCRL.Text = CRLLocalDirectory = ofdOpen.SelectedPath;
				// Every shortened result is 9 + 5 + 29 = 43 characters long, whatever the original
				// length.
				if (txtDirectorLocalCRL.Text.Length > 37)
				{
					txtDirectorLocalCRL.Text = txtDirectorLocalCRL.Text.Substring(0, 9).ToLower() + " ... " + txtDirectorLocalCRL.Text.Substring(txtDirectorLocalCRL.Text.Length - 29)
						.ToLower();
				}
				else
				{
					txtDirectorLocalCRL.Text = txtDirectorLocalCRL.Text.ToLower();
				}
			}
		}

		private void txtDirectorLocalCRL_Enter(object sender, EventArgs e)
		{
			// On focus the full path is shown (lower-cased) so it can be read; Leave shortens it
			// again.
			txtDirectorLocalCRL.Text = CRLLocalDirectory.ToLower();
		}

		/// <summary>
		/// After Enter the box holds the full path, so this re-derives the short form from it; an
		/// empty directory stays empty.
		/// </summary>
		private void txtDirectorLocalCRL_Leave(object sender, EventArgs e)
		{
			// Same 37-char rule as in Load: 9 leading chars + " ... " + 29 trailing chars.
			if (txtDirectorLocalCRL.Text.Length > 37)
			{
				txtDirectorLocalCRL.Text = txtDirectorLocalCRL.Text.Substring(0, 9).ToLower() + " ... " + txtDirectorLocalCRL.Text.Substring(txtDirectorLocalCRL.Text.Length - 29)
					.ToLower();
			}
			else
			{
				txtDirectorLocalCRL.Text = txtDirectorLocalCRL.Text.ToLower();
			}
		}

		/// <summary>
		/// This handler also fires when rbCRLDistributionPoints is picked, because the two radios
		/// share a group and checking one unchecks the other.
		/// </summary>
		private void rbLocalDirectory_CheckedChanged(object sender, EventArgs e)
		{
			// Switching back to distribution points clears the directory, so an empty
			// CRL_Local_Directory is saved and Load selects distribution points next time.
			btnAlegeDirectorLocalCRL.Enabled = rbLocalDirectory.Checked;
			if (!rbLocalDirectory.Checked)
			{
				txtDirectorLocalCRL.Text = "";
				CRLLocalDirectory = "";
			}
		}

		private void chkAccesDirectFaraProxy_CheckedChanged(object sender, EventArgs e)
		{
			// Credentials stay editable for both proxy modes and locked only for direct access.
			if (chkAccesDirectFaraProxy.Checked)
			{
				// Leaving direct access unlocks these boxes for either proxy mode, via this same
				// handler with Checked false.
				txtProxyUsername.ReadOnly = true;
				txtProxyPassword.ReadOnly = true;
			}
			else
			{
				txtProxyUsername.ReadOnly = false;
				txtProxyPassword.ReadOnly = false;
			}
		}

		/// <summary>
		/// The button is enabled only while chkUseLogoForPDFSig is ticked; the dialog filters for
		/// .jpg files or all files.
		/// </summary>
		private void btnAlegeSigla_Click(object sender, EventArgs e)
		{
			ofdOpenImagine.ShowDialog();
			if (ofdOpenImagine.FileName != "")
			{
				Imagine_Semnatura = ofdOpenImagine.FileName;
				SetTxtPDFLogoText(Imagine_Semnatura);
				// Resets FileName so a cancelled dialog next time yields "" and leaves the current
				// logo untouched.
				ofdOpenImagine.FileName = "";
			}
		}

		/// <summary>
		/// The sender is cast to CheckBox; this handler is wired only to chkUseLogoForPDFSig.
		/// </summary>
		private void chkUseLogoForPDFSig_CheckedChanged(object sender, EventArgs e)
		{
			if (((CheckBox)sender).Checked)
			{
				btnAlegeSigla.Enabled = true;
				SetTxtPDFLogoText(Imagine_Semnatura);
			}
			else
			{
				btnAlegeSigla.Enabled = false;
				// Only the display is cleared; Imagine_Semnatura keeps the path, so ticking again
				// shows it back.
				SetTxtPDFLogoText("");
			}
			// Update forces an immediate repaint of the button after its enabled state changes.
			btnAlegeSigla.Update();
		}

		/// <summary>
		/// Picks the resource set for the saved Language setting and overwrites captions and
		/// tooltips. Controls it does not touch, such as lblIP and lblPort, keep their designer
		/// text.
		/// </summary>
		private void InitializeLanguageManager()
		{
			// Runs after InitializeComponent, so these localized texts replace the designer's
			// defaults.
			rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());
			// For example, a ConfigurationTitle of "Settings" gives the window title "EasySign (
			// Settings )".
			this.Text = "EasySign ( " + rm.GetString("ConfigurationTitle") + " )";
			pcbBanner.Image = (Image)rm.GetObject("pcbBanner");
			tbpGeneral.Text = rm.GetString("tabGeneral");
			lblMC.Text = rm.GetString("lblAddContextualMenu");
			lblMod_Compatibil_ClickSign.Text = rm.GetString("lblDisableDocumentDescription");
			lblES_IE.Text = rm.GetString("lblUseFromBrowser");
			lblFolosesteExtensiap7s.Text = rm.GetString("lblUseP7SExtension");
			tbpInternet.Text = rm.GetString("tabInternet");
			chkAccesDirectFaraProxy.Text = rm.GetString("lblDirectAccess");
			chkPresiaSetariSO.Text = rm.GetString("lblUseOSSettings");
			chkFolosireProxyHTTP.Text = rm.GetString("lblProxyHttp");
			lblAutentificare.Text = rm.GetString("lblAuthentication");
			lblUsername.Text = rm.GetString("lblUsername");
			lblParola.Text = rm.GetString("lblPassword");
			tbpMarcaTemporala.Text = rm.GetString("tabTimestamp");
			lblServerTS.Text = rm.GetString("lblTSServe");
			tbpValidareCertificate.Text = rm.GetString("tabCertificateValidation");
			lblUseCRLs.Text = rm.GetString("lblCRL");
			rbCRLDistributionPoints.Text = rm.GetString("lblCRLDistributionPoints");
			rbLocalDirectory.Text = rm.GetString("lblDirectory");
			chkFortareDescarcareCRLuri.Text = rm.GetString("lblForceCRLDownload");
			lblUseOCSP.Text = rm.GetString("lblOCSP");
			chkSemneazaCerereOCSP.Text = rm.GetString("lblSignOCSPReq");
			chkValideazaRaspunsOCSP.Text = rm.GetString("lblValidateOCSPRep");
			tbpSemnatura.Text = rm.GetString("tabSemnatura");
			lblHashAlgorithm.Text = rm.GetString("lblHashAlgorithm");
			btnSemneaza.Text = rm.GetString("btnSave");
			Main_Tool_Tip.SetToolTip(btnSemneaza, rm.GetString("ttbtnSaveChanges"));
			btnInchide.Text = rm.GetString("btnClose");
			Main_Tool_Tip.SetToolTip(btnInchide, rm.GetString("ttbtnCloseSettings"));
			gbSemnaturaPDF.Text = rm.GetString("gbSigPos");
			chkUseLogoForPDFSig.Text = rm.GetString("cbUseSelectedLogo");
			rbPrimaPagina.Text = rm.GetString("lblFirstPage");
			rbUltimaPagina.Text = rm.GetString("lblLastPage");
			rbSus.Text = rm.GetString("lblTop");
			rbJos.Text = rm.GetString("lblBottom");
			rbStanga.Text = rm.GetString("lblLeft");
			rbDreapta.Text = rm.GetString("lblRight");
			lblPDFLogo.Text = rm.GetString("lblLogo");
			Main_Tool_Tip.SetToolTip(lblPDFLogo, rm.GetString("ttlblLogo"));
			Main_Tool_Tip.SetToolTip(btnAlegeSigla, rm.GetString("ttbtnChoseLogo"));
		}

		/// <summary>
		/// Display-only shortening; the full path stays in Imagine_Semnatura.
		/// </summary>
		private void SetTxtPDFLogoText(string content)
		{
			// An empty string clears the box and then returns at the check below. A null value
			// passes both checks and throws at content.Length.
			if (content == "")
			{
				txtPDFLogo.Text = "";
			}
			if (!(content != ""))
			{
				return;
			}
			// Over 50 chars the result is the first 20 + " ... " + the last 25, for example a
			// 70-char path shows as exactly 50 chars.
			if (content.Length > 50)
			{
				txtPDFLogo.Text = content.Substring(0, 20).ToLower() + " ... " + content.Substring(content.Length - 25).ToLower();
			}
			else
			{
				// Paths of 50 characters or fewer are shown whole, only lower-cased; the stored
				// path keeps its original case.
				txtPDFLogo.Text = content.ToLower();
			}
		}
	}
}
