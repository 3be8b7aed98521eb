/*
 * Shows one X.509 certificate in a modal Windows Forms dialog, as three-column rows of number,
 * localized label and value. A form built with a PKCS#7 signer or a CMS signature shows a
 * timestamp view: signing and timestamp dates, validity and revocation both now and at timestamp
 * time, trust, and the timestamp authority. A form built with neither shows the certificate's
 * identity fields with validity, trust and revocation. On Load, proxy and CRL settings are read
 * into fields first, because the revocation check that follows uses them: a CRL check runs first,
 * then an OCSP check when CRL gave no answer. The button for the timestamp authority opens another
 * instance of this form on that certificate.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

using SBPKCS7;
using SBCMS;
using SBX509;
using SBCustomCertStorage;
using SBTSPCommon;
using SBStrUtils;
using SBCryptoProv;
using SBUtils;
using SBSMIMECommon;

using EasySign.PKCS7;

namespace EasySign
{
    /// <summary>
    /// Formularul pentru afisarea informatiilor despre un certificat.
    /// Daca este afisat certificatul semnatarului are posibilitate
    /// afisarii certificatului TSA pentru semnatura.
    /// </summary>
    public class FCertificate : System.Windows.Forms.Form
    {
        /// <summary>
        /// A single logger shared by every instance of the form, named after this type.
        /// </summary>
        protected static readonly log4net.ILog log =
                 log4net.LogManager.GetLogger(typeof(FCertificate));

        //Referinta catre certificat(e)
        private ApplicationData _ApplicationData = new ApplicationData(true);
        /// <summary>
        /// The certificate whose data fills the list; every constructor sets it.
        /// </summary>
        private TElX509Certificate _TCertificate;
        /// <summary>
        /// The timestamp authority's certificate. It is set only in the CMS-signature branch of
        /// Load, when the timestamp's embedded certificates contain the authority's signer. It
        /// decides whether the button is enabled and what the click handler opens.
        /// </summary>
        private TElX509Certificate CertificatTSA;
        /// <summary>
        /// Each constructor sets at most one of these two. A non-null value in either one makes
        /// Load build the timestamp view instead of the certificate details.
        /// </summary>
        private TElPKCS7Signer _Semnatar;
        private TElCMSSignature _Semnatura;

        /// <summary>
        /// Proxy settings passed to the online CRL and OCSP checks. They stay empty strings when
        /// settings say the connection is direct, or when the system proxy turns out to be no
        /// proxy.
        /// </summary>
        private string Proxy_IP = "";
        private string Proxy_Port = "";
        private string Proxy_Username = "";
        private string Proxy_Password = "";
        /// <summary>
        /// Passed to the online CRL check. It is true only when the setting's text is exactly
        /// "true".
        /// </summary>
        private bool ForceCRLDownload = false;
        /// <summary>
        /// An empty value selects online CRL retrieval through the proxy fields; otherwise CRLs are
        /// read from this folder.
        /// </summary>
        private string CRL_Directory = "";

        /// <summary>
        /// Created at run time only in the timestamp view and placed over the value cell of the
        /// last row; it stays null in the details view. It is disposed in FCertificate_FormClosed.
        /// </summary>
        private System.Windows.Forms.Button VizualizareCertificatTSA;

        /// <summary>
        /// Localized string source for every label, title and message. InitializeLanguageManager
        /// sets it in each constructor, so it exists before Load or any click handler runs.
        /// </summary>
        private ResourceManager rm;


        /// <summary>
        /// Constructorul care creaza o noua instanta a obiectului.
        /// Formularul va afisa date despre un certificat
        /// </summary>
        public FCertificate(ApplicationData ApplicationData, TElX509Certificate Certificate, System.Windows.Forms.Form owner)
        {
            // InitializeComponent must come first, because InitializeLanguageManager writes to
            // btnOK and Main_Tool_Tip, which only exist after the designer code has run.
            InitializeComponent();
            InitializeLanguageManager();

            // This replaces the ApplicationData created by the field initializer. The caller's
            // instance is then used for the subject e-mail lookup and is passed on when the
            // authority's certificate is opened.
            _ApplicationData = ApplicationData;
            _TCertificate = Certificate;
            // The caller's form becomes the owner of this dialog.
            this.Owner = owner;
        }

        /// <summary>
        /// Builds the timestamp view for a PKCS#7 signer. _ApplicationData keeps the default
        /// instance from the field initializer.
        /// </summary>
        public FCertificate(TElPKCS7Signer Signer, TElX509Certificate Certificate, System.Windows.Forms.Form owner)
        {
            InitializeComponent();
            InitializeLanguageManager();

            _Semnatar = Signer;
            _TCertificate = Certificate;
            this.Owner = owner;
        }

        /// <summary>
        /// Builds the timestamp view for a CMS signature. This is the only path in Load that can
        /// fill CertificatTSA, so it is the only one where the authority button can be enabled.
        /// </summary>
        public FCertificate(TElCMSSignature Signature, TElX509Certificate Certificate, System.Windows.Forms.Form owner)
        {
            InitializeComponent();
            InitializeLanguageManager();

            _Semnatura = Signature;
            _TCertificate = Certificate;
            this.Owner = owner;
        }

        # region [ Metode predefinite din Visual Studio .NET ]

        /// <summary>
        /// Disposes the designer's components container, which holds the tooltip.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing && components != null)
            {
                components.Dispose();
            }
            // The base call disposes the form and its child controls, including the button added
            // to lsvMain at run time.
            base.Dispose(Disposing);
        }

        #region Windows Form Designer генерированный код

        private System.Windows.Forms.GroupBox grpUserInfo;

        private System.ComponentModel.IContainer Components;

        private System.Windows.Forms.GroupBox grpBottom;

        private System.Windows.Forms.Button btnOK;

        private System.Windows.Forms.StatusBar stbMain;

        private System.Windows.Forms.StatusBarPanel stpMain;

        /// <summary>
        /// Every row added to it has its number in SubItems[0], its label in [1] and its value in
        /// [2]; the column headers are hidden.
        /// </summary>
        private System.Windows.Forms.ListView lsvMain;

        private System.Windows.Forms.ColumnHeader clmNumar;

        private System.Windows.Forms.ColumnHeader clmValoare;

        private System.Windows.Forms.ColumnHeader clmCamp;

        /// <summary>
        /// Its designer text for btnOK is replaced by the localized text in
        /// InitializeLanguageManager.
        /// </summary>
        private System.Windows.Forms.ToolTip Main_Tool_Tip;

        /// <summary>
        /// Container that owns the tooltip; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(FCertificate));
            this.grpUserInfo = new System.Windows.Forms.GroupBox();
            this.lsvMain = new System.Windows.Forms.ListView();
            this.clmNumar = new System.Windows.Forms.ColumnHeader();
            this.clmCamp = new System.Windows.Forms.ColumnHeader();
            this.clmValoare = new System.Windows.Forms.ColumnHeader();
            this.grpBottom = new System.Windows.Forms.GroupBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            this.grpUserInfo.SuspendLayout();
            this.grpBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.SuspendLayout();
            //
            // grpUserInfo
            //
            this.grpUserInfo.Controls.Add(this.lsvMain);
            this.grpUserInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpUserInfo.Location = new System.Drawing.Point(0, 0);
            this.grpUserInfo.Name = "grpUserInfo";
            this.grpUserInfo.Size = new System.Drawing.Size(462, 221);
            this.grpUserInfo.TabIndex = 1;
            this.grpUserInfo.TabStop = false;
            //
            // lsvMain
            //
            this.lsvMain.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.clmNumar,
                this.clmCamp,
                this.clmValoare});
            this.lsvMain.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lsvMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsvMain.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular,
                 System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lsvMain.FullRowSelect = true;
            this.lsvMain.GridLines = true;
            this.lsvMain.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lsvMain.Location = new System.Drawing.Point(3, 18);
            this.lsvMain.MultiSelect = false;
            this.lsvMain.Name = "lsvMain";
            this.lsvMain.Size = new System.Drawing.Size(456, 200);
            this.lsvMain.TabIndex = 0;
            this.lsvMain.TabStop = false;
            this.lsvMain.UseCompatibleStateImageBehavior = false;
            this.lsvMain.View = System.Windows.Forms.View.Details;
            //
            // clmNumar
            //
            this.clmNumar.Text = "-";
            this.clmNumar.Width = 25;
            //
            // clmCamp
            //
            this.clmCamp.Text = "Camp";
            this.clmCamp.Width = 100;
            //
            // clmValoare
            //
            this.clmValoare.Text = "Valoare";
            this.clmValoare.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.clmValoare.Width = 240;
            //
            // grpBottom
            //
            this.grpBottom.Controls.Add(this.btnOK);
            this.grpBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpBottom.Location = new System.Drawing.Point(0, 221);
            this.grpBottom.Name = "grpBottom";
            this.grpBottom.Size = new System.Drawing.Size(462, 69);
            this.grpBottom.TabIndex = 2;
            this.grpBottom.TabStop = false;
            //
            // btnOK
            //
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnOK.Image = ((System.Drawing.Image)(resources.GetObject("btnOK.Image")));
            this.btnOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOK.Location = new System.Drawing.Point(339, 18);
            this.btnOK.MaximumSize = new System.Drawing.Size(120, 30);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(120, 30);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "Accepta";
            this.btnOK.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnOK, "Apasa pentru a inchide fereastra");
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // stbMain
            //
            this.stbMain.Location = new System.Drawing.Point(0, 290);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                this.stpMain});
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new System.Drawing.Size(462, 26);
            this.stbMain.TabIndex = 4;
            //
            // stpMain
            //
            this.stpMain.Name = "stpMain";
            this.stpMain.Width = 400;
            //
            // FCertificate
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(462, 316);
            this.Controls.Add(this.grpUserInfo);
            this.Controls.Add(this.grpBottom);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(480, 375);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(480, 363);
            this.Name = "FCertificate";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Certificat)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FCertificate_FormClosed);
            this.Load += new System.EventHandler(this.FCertificate_Load);
            this.grpUserInfo.ResumeLayout(false);
            this.grpBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        # endregion

        

        /// <summary>
        /// First reads configuration into the proxy and CRL fields, then builds either the
        /// timestamp rows or the detail rows inside its own try block. Any exception in building
        /// replaces the whole list with a single error row.
        /// </summary>
        private void FCertificate_Load(object Sender, System.EventArgs E)
        {
            log.Info("Certificate started.\r\n");
            
            #region Preluare variabile de configurare a aplicatiei

            // An exception here leaves the fields assigned before it in place and the rest at
            // their empty or false defaults. A message is shown, and loading carries on with those
            // values.
            try
            {
                // When the direct-connection setting is true, no proxy field is filled and all
                // four stay empty.
                if (!Properties.Settings.Default.Direct_Internet_Connection_No_Proxy) //Folosesc proxy-ul
                {
                    // The setting is stored as text, and only the exact string "true" imports the
                    // system proxy; any other text, such as "True", uses the manually entered
                    // address and port.
                    if (Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                    {
                        // Asks the system proxy which proxy it would use for a fixed probe
                        // address. When no proxy applies, GetProxy returns that same address, so
                        // its host comes back unchanged.
                        Proxy_IP = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Host;
                        // Queries the system proxy a second time, this time for the port, kept as
                        // text.
                        Proxy_Port = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Port.ToString();
                        // The host being the probe host itself means no proxy is in use, so both
                        // fields are cleared and the checks connect directly.
                        if (Proxy_IP.Equals("www.signing-vendor.example"))
                        {
                            Proxy_IP = "";
                            Proxy_Port = "";
                        }
                    }
                    else
                    {
                        Proxy_IP = Properties.Settings.Default.Proxy_IP;
                        Proxy_Port = Properties.Settings.Default.Proxy_Port;
                    }
                                       
                    // Credentials are taken from settings in both proxy branches, even when the
                    // imported system proxy turned out to be empty.
                    Proxy_Username = Properties.Settings.Default.Proxy_Username;
                    Proxy_Password = Properties.Settings.Default.Proxy_Password;
                }
               
                // Like the import setting, this is text compared with "true", case-sensitive.
                if (Properties.Settings.Default.Force_CRL_Download.Equals("true")) //Forteaza descarcarea CRL
                {
                    ForceCRLDownload = true;
                }
                else
                {
                    ForceCRLDownload = false;
                }
                
                String CRL_Local_Directory = Properties.Settings.Default.CRL_Local_Directory;
                
                // An empty setting keeps CRL_Directory empty, which later sends the CRL check
                // online instead of to a local folder.
                if (!CRL_Local_Directory.Equals("")) // Verific daca CRL_Local_Directory a fost definit
                {
                    CRL_Directory = CRL_Local_Directory;
                }
                else
                {
                    CRL_Directory = "";
                }
                
            }
            catch (Exception excep)
            {
               // This message uses rm, which the constructor has already set.
               FMessage f=new FMessage(rm.GetString("Corrupt_ConfigFile"),"Accepta");
               f.ShowDialog();
               log.Error("Fisierul de configurare este corupt!", excep);
            }

            #endregion

            // A signer or a CMS signature selects the timestamp view; with neither, the
            // certificate details are shown.
            if (_Semnatar != null || _Semnatura != null)
            {
                try
                {
                    // The title set by InitializeLanguageManager is replaced here by the timestamp
                    // view's own title.
                    this.Text = rm.GetString("Certificate_Window_TimestampText");

                    // Widens the label column and narrows the value column for the longer
                    // timestamp labels: 250 and 150 pixels, against the designer's 100 and 240.
                    lsvMain.Columns[1].Width = 250;
                    lsvMain.Columns[2].Width = 150;

                    // Shrinks the dialog for the nine-row view, and sets the maximum along with it
                    // so the user cannot enlarge the window beyond that size.
                    this.MaximumSize = new Size(460, 300);
                    this.Size = new Size(460, 300);

                    // Paired with EndUpdate after all nine rows are added, so the list is not
                    // redrawn row by row.
                    lsvMain.BeginUpdate();
                    lsvMain.Items.Clear();

                    // A new ListViewItem already holds one sub-item, its own text. Adding three
                    // more makes indexes 0 to 2 valid for number, label and value. Rows are
                    // numbered 01 to 09 in the order they are later added.
                    ListViewItem Semnat = new ListViewItem();
                    Semnat.SubItems.Add("");
                    Semnat.SubItems.Add("");
                    Semnat.SubItems.Add("");
                    Semnat.SubItems[0].Text = "01";
                    Semnat.SubItems[1].Text = rm.GetString("Certificate_Sign_Date");

                    ListViewItem DataTimestamp = new ListViewItem();
                    DataTimestamp.SubItems.Add("");
                    DataTimestamp.SubItems.Add("");
                    DataTimestamp.SubItems.Add("");
                    DataTimestamp.SubItems[0].Text = "02";
                    DataTimestamp.SubItems[1].Text = rm.GetString("Certificate_Timestamp_Date");

                    // Row 03 compares ValidTo with the current time; row 06 compares it with the
                    // timestamp time.
                    ListViewItem End1 = new ListViewItem();
                    End1.SubItems.Add("");
                    End1.SubItems.Add("");
                    End1.SubItems.Add("");
                    End1.SubItems[0].Text = "03";
                    End1.SubItems[1].Text = rm.GetString("Certificate_Validity_AtPresent");

                    ListViewItem Trust1 = new ListViewItem();
                    Trust1.SubItems.Add("");
                    Trust1.SubItems.Add("");
                    Trust1.SubItems.Add("");
                    Trust1.SubItems[0].Text = "04";
                    Trust1.SubItems[1].Text = rm.GetString("Certificate_Trust_AtPresent");

                    // Row 05 shows the revocation state found now; row 07 shows whether that
                    // revocation was already in effect at the timestamp time.
                    ListViewItem Rev1 = new ListViewItem();
                    Rev1.SubItems.Add("");
                    Rev1.SubItems.Add("");
                    Rev1.SubItems.Add("");
                    Rev1.SubItems[0].Text = "05";
                    Rev1.SubItems[1].Text = rm.GetString("Certificate_Revoked_AtPresent");

                    ListViewItem End2 = new ListViewItem();
                    End2.SubItems.Add("");
                    End2.SubItems.Add("");
                    End2.SubItems.Add("");
                    End2.SubItems[0].Text = "06";
                    End2.SubItems[1].Text = rm.GetString("Certificate_Validity_AtTimestampTime");

                    ListViewItem Rev2 = new ListViewItem();
                    Rev2.SubItems.Add("");
                    Rev2.SubItems.Add("");
                    Rev2.SubItems.Add("");
                    Rev2.SubItems[0].Text = "07";
                    Rev2.SubItems[1].Text = rm.GetString("Certificate_Revoked_AtTimestampTime");

                    // Row 08 shows the common name of the timestamp authority's certificate, when
                    // it is found among the timestamp's certificates.
                    ListViewItem TSS1 = new ListViewItem();
                    TSS1.SubItems.Add("");
                    TSS1.SubItems.Add("");
                    TSS1.SubItems.Add("");
                    TSS1.SubItems[0].Text = "08";
                    TSS1.SubItems[1].Text = rm.GetString("Certificate_TimestampServer");

                    // Row 09 keeps its value cell empty; the view button is laid over exactly that
                    // cell.
                    ListViewItem TSS2 = new ListViewItem();
                    TSS2.SubItems.Add("");
                    TSS2.SubItems.Add("");
                    TSS2.SubItems.Add("");
                    TSS2.SubItems[0].Text = "09";
                    TSS2.SubItems[1].Text = rm.GetString("Certificate_TimestampCertificate");

                    //Verifica revocarea certificatelor
                    String[] Revocare = null;

                    // The CRL check runs first when enabled: online through the proxy fields when
                    // no local folder is set, otherwise against the CRLs in CRL_Directory.
                    if (Properties.Settings.Default.Certificate_Validation_Method_CRL)
                    {
                        if (CRL_Directory.Equals("")) //folosesc preluarea online a CRL
                        {
                            Revocare = PKCS7_Helper.CheckCertificateRevocationStatus(_TCertificate, Proxy_IP, Proxy_Port,
                                     Proxy_Username, Proxy_Password, ForceCRLDownload);
                        }
                        else //preiau CRL de pe hard
                        {
                            Revocare = PKCS7_Helper.CheckCertificateRevocationStatus(_TCertificate, CRL_Directory);
                        }
                    }

                    // When request signing is enabled, the selector dialog is shown whenever OCSP
                    // is enabled, before the condition below decides whether OCSP is actually
                    // queried.
                    if (Properties.Settings.Default.Certificate_Validation_Method_OCSP)
                    {
                        TElX509Certificate certificateOCSPsigner = null;
                        
                        if (Properties.Settings.Default.Sign_OCSP_Request)
                        {

                            FCertificateSelector fCS = new FCertificateSelector();

                            fCS.ShowDialog();

                            // Repaints this form after the modal selector closes, since Load is
                            // still running and the form would otherwise show the area the
                            // selector covered.
                            this.Refresh();
                                                        
                            //Stabilit care este certificatul cu care se va semna OCSP request-ul
                            if (fCS.DialogResult == DialogResult.OK)
                            {
                                // Unless the user confirms with OK, certificateOCSPsigner stays
                                // null, and null is what the OCSP call receives.
                                certificateOCSPsigner = fCS.SelectedCertificate;
                            }

                            // The selector is disposed once SelectedCertificate has been read; the
                            // certificate it returned is disposed separately below.
                            fCS.Dispose();
                        }
                        
                        // OCSP is queried only when CRL was not enabled, returned null, or
                        // answered "nedeterminat". A definite CRL answer of "revocat" or
                        // "nerevocat" is kept as it is.
                        if ((Revocare == null) || (Revocare[0] == "nedeterminat"))
                        {
                            Revocare = PKCS7_Helper.CheckCertificateRevocationStatusOCSP(_TCertificate, Proxy_IP, Proxy_Port,
                                                  Proxy_Username, Proxy_Password,
                                                  Properties.Settings.Default.Validate_OCSP_Response, certificateOCSPsigner);
                        }

                        // After the OCSP call, this method disposes the selected signing
                        // certificate itself.
                        if (certificateOCSPsigner != null)
                        {
                            certificateOCSPsigner.Dispose();
                            certificateOCSPsigner = null;
                        }
                    }

                    // Reached when neither method is enabled or both returned null. The state
                    // becomes "nedeterminat", so the revocation rows read as unknown; Revocare[1]
                    // stays null.
                    if (Revocare == null)
                    {
                        Revocare = new String[2];
                        Revocare[0] = "nedeterminat";
                    }

                    // Only the three values "revocat", "nerevocat" and "nedeterminat" are
                    // recognized; any other first element leaves row 05's value empty.
                    if (Revocare[0] == "revocat")
                    {
                        Rev1.SubItems[2].Text = rm.GetString("YES");
                    }
                    else if (Revocare[0] == "nerevocat")
                    {
                        Rev1.SubItems[2].Text = rm.GetString("NO");
                    } 
                    else if (Revocare[0] == "nedeterminat")
                    {
                        Rev1.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                    }
                      

                    //Verificarea valabilitatii certificatului curent
                    if (_TCertificate.ValidTo > DateTime.Now.ToUniversalTime())
                    {
                        // Reached only when ValidTo is strictly later than the current UTC time; a
                        // ValidTo equal to now shows NO.
                        End1.SubItems[2].Text = rm.GetString("YES");
                    }
                    else
                    {
                        End1.SubItems[2].Text = rm.GetString("NO");
                    }

                    //Verifica daca certificatul este de incredere
                    String Trust = PKCS7_Helper.IsCertificateTrusted(_TCertificate);

                    // The helper answers with the text "DA" or "NU"; any other answer is shown as
                    // unknown.
                    if (Trust.Equals("DA"))
                    {
                        Trust1.SubItems[2].Text = rm.GetString("YES");
                    }
                    else if (Trust.Equals("NU"))
                    {
                        Trust1.SubItems[2].Text = rm.GetString("NO");
                    } 
                    else
                    {
                        Trust1.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                    }
                  
                    //Da data semnaturii
                    if (_Semnatura == null)
                    {
                        // A PKCS#7 signer's signing time comes already formatted from the helper.
                        // A CMS signature's time is converted to local time and formatted here as
                        // yyyy/MM/dd HH:mm:ss.
                        Semnat.SubItems[2].Text = PKCS7_Helper.GetSigningTime(_Semnatar);
                    }
                    else
                    {
                        Semnat.SubItems[2].Text = _Semnatura.SigningTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                    }

                    //Verifica data timestampului
                    if (_Semnatura == null)
                    {
                        // The helper's array holds a status in [0] and the timestamp time as text
                        // in [1]. A null array means the signer carries no timestamp.
                        var Timestamp = PKCS7_Helper.GetTimeStamp(_Semnatar);

                        if (Timestamp != null)
                        {
                            if (Timestamp[0].Equals("valid")) //timestamp-ul este valid
                            {
                                DataTimestamp.SubItems[2].Text = Timestamp[1];

                                // Both values are texts, parsed by Convert.ToDateTime with the
                                // current culture. If the certificate was revoked one hour before
                                // the timestamp time, row 07 shows YES. If it was revoked one hour
                                // after, row 07 shows NO, because the signature was timestamped
                                // while the certificate was still unrevoked.
                                if (Revocare[0] == "revocat") // Verifica data revocarii daca certificatul este definitivat nevalid
                                {
                                    if (Convert.ToDateTime(Revocare[1]) < Convert.ToDateTime(Timestamp[1]))
                                    {
                                        Rev2.SubItems[2].Text = rm.GetString("YES");
                                    }
                                    else
                                    {
                                        Rev2.SubItems[2].Text = rm.GetString("NO");
                                    }
                                }
                                else if (Revocare[0] == "nedeterminat")
                                {
                                    Rev2.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                                } 
                                else if (Revocare[0] == "nerevocat")
                                {
                                    Rev2.SubItems[2].Text = rm.GetString("NO");
                                }

                                // A certificate that expired one day before the timestamp time
                                // shows NO. A ValidTo equal to the timestamp time still shows YES.
                                if (_TCertificate.ValidTo < Convert.ToDateTime(Timestamp[1]))
                                {
                                    End2.SubItems[2].Text = rm.GetString("NO");
                                }
                                else
                                {
                                    End2.SubItems[2].Text = rm.GetString("YES");
                                }
                            }
                            else
                            {
                                // With an invalid timestamp only row 02 gets a value; rows 06, 07
                                // and 08 keep empty value cells.
                                DataTimestamp.SubItems[2].Text = rm.GetString("TS_Invalid"); ;
                            }
                        }
                        else
                        {
                            // The chained assignments set rows 02 and 08 to "not present", and
                            // rows 06 and 07 to unknown.
                            DataTimestamp.SubItems[2].Text = TSS1.SubItems[2].Text = rm.GetString("Certificate_NotExist");
                            Rev2.SubItems[2].Text = End2.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                        }
                    }
                    else if (_Semnatura.TimestampCount > 0)
                    {
                        // Only the first timestamp of the CMS signature is read, even when it
                        // carries more than one.
                        TElCMSTimestamp Timestamp = _Semnatura.get_Timestamps(0);
                        DataTimestamp.SubItems[2].Text = Timestamp.Info.Time.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");

                        // The search needs both the timestamp's embedded certificates and a
                        // signature on the timestamp whose signer identifies the authority;
                        // without either, row 08 says the certificate is not present.
                        if ((Timestamp.Certificates.Count > 0) && (Timestamp.SignatureCount > 0))
                        {
                            TElCMSSignature SignatureTS = Timestamp.get_Signatures(0);

                            TElCertificateLookup lookup = new TElCertificateLookup();
                            // Options is a raw SecureBlackbox flag value; the search
                            // matches the TSA signer by serial number and issuer so the
                            // certificate actually used to sign the timestamp is picked from the
                            // token's embedded certificates.
                            lookup.Criteria = (int)(TSBCertificateLookupCriteria.clcSerialNumber | TSBCertificateLookupCriteria.clcIssuer);
                            lookup.SerialNumber = SignatureTS.Signer.SerialNumber;
                            lookup.IssuerRDN.Assign(SignatureTS.Signer.Issuer);
                            lookup.Options = 3;

                            // FindFirst gives a negative index when no certificate matches; the
                            // row then says the certificate is not there.
                            int index = Timestamp.Certificates.FindFirst(lookup);
                            if (index >= 0)
                            {
                                // Kept in the field so that the view button's click handler can
                                // open it later.
                                CertificatTSA = Timestamp.Certificates.get_Certificates(index);
                                TSS1.SubItems[2].Text = CertificatTSA.SubjectName.CommonName;
                            }
                            else
                                TSS1.SubItems[2].Text = rm.GetString("Certificate_NotExist");
                        }
                        else
                        {
                            TSS1.SubItems[2].Text = rm.GetString("Certificate_NotExist");
                        }

                        // Same rule as in the PKCS#7 branch, but here the timestamp time is
                        // compared directly as a DateTime, and only the revocation date is parsed
                        // from text.
                        if (Revocare[0] == "revocat") //Verifica daca certificatul este revocat
                        {
                            if (Convert.ToDateTime(Revocare[1]) < Timestamp.Info.Time)
                            {
                                Rev2.SubItems[2].Text = rm.GetString("YES");
                            }
                            else
                            {
                                Rev2.SubItems[2].Text = rm.GetString("NO");
                            }
                        }
                        else if (Revocare[0] == "nedeterminat")
                        {
                            Rev2.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                        }
                        else if (Revocare[0] == "nerevocat")
                        {
                            Rev2.SubItems[2].Text = rm.GetString("NO");
                        }

                        //Verifica daca certificatul este expirat
                        if (_TCertificate.ValidTo < Timestamp.Info.Time)
                        {
                            // The certificate had already expired when the timestamp was made;
                            // equal times fall to YES.
                            End2.SubItems[2].Text = rm.GetString("NO");
                        }
                        else
                        {
                            End2.SubItems[2].Text = rm.GetString("YES");
                        }
                    }
                    else
                    {
                        // A CMS signature without timestamps fills the rows the same way as a
                        // PKCS#7 signer without one.
                        DataTimestamp.SubItems[2].Text = TSS1.SubItems[2].Text = rm.GetString("Certificate_NotExist");
                        Rev2.SubItems[2].Text = End2.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                    }

                    //Adauga in lista itemii informationi
                    lsvMain.Items.Add(Semnat);
                    // The rows are added in their numbered order, so Items[8] below is row 09.
                    lsvMain.Items.Add(DataTimestamp);
                    lsvMain.Items.Add(End1);
                    lsvMain.Items.Add(Trust1);
                    lsvMain.Items.Add(Rev1);
                    lsvMain.Items.Add(End2);
                    lsvMain.Items.Add(Rev2);
                    lsvMain.Items.Add(TSS1);
                    lsvMain.Items.Add(TSS2);
                    // The rows are laid out (and their cells get bounds) only once the update ends.
                    lsvMain.EndUpdate();

                    // The button can only be placed after EndUpdate, because its position and size
                    // come from the bounds of row 09's value cell. It is added to lsvMain itself,
                    // so those client coordinates place it directly over that cell.
                    VizualizareCertificatTSA = new System.Windows.Forms.Button();
                    VizualizareCertificatTSA.Text = rm.GetString("Certificate_ShowButton");
                    VizualizareCertificatTSA.Click += new System.EventHandler(this.CertificatTSA_Click);
                    VizualizareCertificatTSA.Location = new System.Drawing.Point(lsvMain.Items[8].SubItems[2].Bounds.X,
                                                        lsvMain.Items[8].SubItems[2].Bounds.Y);
                    VizualizareCertificatTSA.Size = new System.Drawing.Size(lsvMain.Items[8].SubItems[2].Bounds.Width,
                                                    lsvMain.Items[8].SubItems[2].Bounds.Height);
                    lsvMain.Controls.Add(VizualizareCertificatTSA);

                    //Determina daca exista un certificat timestamp
                    if (CertificatTSA == null)
                    {
                        // CertificatTSA is assigned only in the CMS branch when the lookup finds
                        // the authority's certificate. In every other case the button stays
                        // visible but disabled.
                        VizualizareCertificatTSA.Enabled = false;
                    }

                }
                catch (Exception excep)
                {
                    // On any exception the partial rows are discarded and one row with a localized
                    // error text replaces them; the details go to the log.
                    lsvMain.BeginUpdate();
                    lsvMain.Items.Clear();

                    ListViewItem Eroare = new ListViewItem();
                    Eroare.SubItems.Add("");
                    Eroare.SubItems.Add("");
                    Eroare.SubItems.Add("");
                    Eroare.SubItems[0].Text = "";
                    Eroare.SubItems[1].Text = "";
                    Eroare.SubItems[2].Text = rm.GetString("Certificate_Error");
                    lsvMain.Items.Add(Eroare);

                    lsvMain.EndUpdate();

                    log.Error("", excep);
                }
            }
            else
            {
                // Details view, reached when neither a signer nor a signature was given. It builds
                // eleven rows numbered 01 to 11 in the order they are added below.
                try
                {

                    lsvMain.BeginUpdate();
                    lsvMain.Items.Clear();

                    ListViewItem Nume = new ListViewItem();
                    Nume.SubItems.Add("");
                    Nume.SubItems.Add("");
                    Nume.SubItems.Add("");
                    Nume.SubItems[0].Text = "01";
                    Nume.SubItems[1].Text = rm.GetString("Certificate_Name");

                    ListViewItem EMail = new ListViewItem();
                    EMail.SubItems.Add("");
                    EMail.SubItems.Add("");
                    EMail.SubItems.Add("");
                    EMail.SubItems[0].Text = "02";
                    EMail.SubItems[1].Text = rm.GetString("Certificate_Mail");

                    ListViewItem Emitent = new ListViewItem();
                    Emitent.SubItems.Add("");
                    Emitent.SubItems.Add("");
                    Emitent.SubItems.Add("");
                    Emitent.SubItems[0].Text = "03";
                    Emitent.SubItems[1].Text = rm.GetString("Certificate_Issuer");

                    ListViewItem NumarSerie = new ListViewItem();
                    NumarSerie.SubItems.Add("");
                    NumarSerie.SubItems.Add("");
                    NumarSerie.SubItems.Add("");
                    NumarSerie.SubItems[0].Text = "04";
                    NumarSerie.SubItems[1].Text = rm.GetString("Certificate_SerialNumber");

                    ListViewItem DataEmiterii = new ListViewItem();
                    DataEmiterii.SubItems.Add("");
                    DataEmiterii.SubItems.Add("");
                    DataEmiterii.SubItems.Add("");
                    DataEmiterii.SubItems[0].Text = "05";
                    DataEmiterii.SubItems[1].Text = rm.GetString("Certificate_IssuedDate");

                    ListViewItem DataExpirarii = new ListViewItem();
                    DataExpirarii.SubItems.Add("");
                    DataExpirarii.SubItems.Add("");
                    DataExpirarii.SubItems.Add("");
                    DataExpirarii.SubItems[0].Text = "06";
                    DataExpirarii.SubItems[1].Text = rm.GetString("Certificate_ValidityDate");

                    ListViewItem Organizatie = new ListViewItem();
                    Organizatie.SubItems.Add("");
                    Organizatie.SubItems.Add("");
                    Organizatie.SubItems.Add("");
                    Organizatie.SubItems[0].Text = "07";
                    Organizatie.SubItems[1].Text = rm.GetString("Certificate_Organization");

                    ListViewItem Tara = new ListViewItem();
                    Tara.SubItems.Add("");
                    Tara.SubItems.Add("");
                    Tara.SubItems.Add("");
                    Tara.SubItems[0].Text = "08";
                    Tara.SubItems[1].Text = rm.GetString("Certificate_Country");

                    ListViewItem End = new ListViewItem();
                    End.SubItems.Add("");
                    End.SubItems.Add("");
                    End.SubItems.Add("");
                    End.SubItems[0].Text = "09";
                    End.SubItems[1].Text = rm.GetString("Certificate_Valid");

                    ListViewItem Trust = new ListViewItem();
                    Trust.SubItems.Add("");
                    Trust.SubItems.Add("");
                    Trust.SubItems.Add("");
                    Trust.SubItems[0].Text = "10";
                    Trust.SubItems[1].Text = rm.GetString("Certificate_Trust");

                    ListViewItem Rev = new ListViewItem();
                    Rev.SubItems.Add("");
                    Rev.SubItems.Add("");
                    Rev.SubItems.Add("");
                    Rev.SubItems[0].Text = "11";
                    Rev.SubItems[1].Text = rm.GetString("Certificate_Revoked");

                    String[] Revocare = null;

                    // Each field is read in its own try block. A failing read leaves only that
                    // value cell empty or shows a placeholder, while the other rows are still
                    // filled.
                    try
                    {
                        // The serial number bytes are shown as hexadecimal text through the
                        // helper.
                        NumarSerie.SubItems[2].Text = PKCS7_Helper.BytesToHex(_TCertificate.SerialNumber);
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }

                    try
                    {
                        // The date is turned into text and parsed back with the current culture,
                        // then shown as dd.MM.yyyy HH:mm. If the round trip throws, the
                        // question-mark placeholder is shown instead.
                        DataEmiterii.SubItems[2].Text = Convert.ToDateTime(_TCertificate.ValidFrom.ToString()).ToString("dd.MM.yyyy HH:mm");
                    }
                    catch (Exception e)
                    {
                        DataEmiterii.SubItems[2].Text = "??.??.???? ??:??";
                        log.Error("", e);
                    }

                    try
                    {
                        DataExpirarii.SubItems[2].Text = Convert.ToDateTime(_TCertificate.ValidTo.ToString()).ToString("dd.MM.yyyy HH:mm");
                    }
                    catch (Exception e)
                    {
                        DataExpirarii.SubItems[2].Text = "??.??.???? ??:??";
                        log.Error("", e);
                    }

                    try
                    {
                        Nume.SubItems[2].Text = _TCertificate.SubjectName.CommonName;
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }

                    try
                    {
                        Tara.SubItems[2].Text = _TCertificate.SubjectName.Country;
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }

                    try
                    {
                        Organizatie.SubItems[2].Text = System.Text.Encoding.ASCII.GetString(
                        _TCertificate.SubjectRDN.get_Values(_TCertificate.SubjectRDN.IndexOf(SBStrUtils.__Global.StrToOID("2.5.4.10"))));
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }

                    try
                    {
                        // When the issuer has an empty common name, its organizational unit is
                        // shown instead.
                        if (!_TCertificate.IssuerName.CommonName.Equals(""))
                        {
                            Emitent.SubItems[2].Text = _TCertificate.IssuerName.CommonName;
                        }
                        else
                        {
                            Emitent.SubItems[2].Text = _TCertificate.IssuerName.OrganizationUnit;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }

                    try
                    {
                        // Uses _ApplicationData, which holds the caller's instance when the first
                        // constructor built this form.
                        EMail.SubItems[2].Text = _ApplicationData.GetSubjectEmailAddress(_TCertificate);
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }

                    // Same CRL-then-OCSP order and same fallback rules as in the timestamp view.
                    if (Properties.Settings.Default.Certificate_Validation_Method_CRL)
                    {
                        if (CRL_Directory.Equals("")) //Daca nu exista director local preiau CRL-ul de pe net
                        {
                            Revocare = PKCS7_Helper.CheckCertificateRevocationStatus(_TCertificate, Proxy_IP, Proxy_Port,
                                       Proxy_Username, Proxy_Password, ForceCRLDownload);
                        }
                        else
                        {
                            Revocare = PKCS7_Helper.CheckCertificateRevocationStatus(_TCertificate, CRL_Directory);
                        }
                    }

                    if (Properties.Settings.Default.Certificate_Validation_Method_OCSP)
                    {
                        TElX509Certificate certificateOCSPsigner = null;
                        if (Properties.Settings.Default.Sign_OCSP_Request)
                        {
                            FCertificateSelector fCS = new FCertificateSelector();
                            fCS.ShowDialog();
                            this.Refresh();
                            //Stabilit cu ce certificat se va semna OCSP request-ul
                            if (fCS.DialogResult == DialogResult.OK)
                            {
                                certificateOCSPsigner = fCS.SelectedCertificate;
                            }
                            fCS.Dispose();
                        }

                        if ((Revocare == null) || (Revocare[0] == "nedeterminat"))
                        {
                            Revocare = PKCS7_Helper.CheckCertificateRevocationStatusOCSP(_TCertificate, Proxy_IP, Proxy_Port,
                                                    Proxy_Username, Proxy_Password, 
                                                    Properties.Settings.Default.Validate_OCSP_Response, certificateOCSPsigner);
                        }

                        if (certificateOCSPsigner != null)
                        {
                            certificateOCSPsigner.Dispose();
                            certificateOCSPsigner = null;
                        }
                    }

                    // With no usable answer from either method, the state becomes "nedeterminat",
                    // and row 11 shows unknown.
                    if (Revocare == null)
                    {
                        Revocare = new String[2];
                        Revocare[0] = "nedeterminat";
                    }

                    if (Revocare[0] == "revocat")
                    {
                        Rev.SubItems[2].Text = rm.GetString("YES");
                    }
                    else if (Revocare[0] == "nerevocat")
                    {
                        Rev.SubItems[2].Text = rm.GetString("NO");
                    }
                    else if (Revocare[0] == "nedeterminat")
                    {
                        Rev.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                    } 
                    
                    // As in row 03, the certificate counts as valid only when ValidTo is strictly
                    // later than the current UTC time.
                    if (_TCertificate.ValidTo > DateTime.Now.ToUniversalTime())
                    {
                        End.SubItems[2].Text = rm.GetString("YES");
                    }
                    else
                    {
                        End.SubItems[2].Text = rm.GetString("NO");
                    }

                    String Trust1 = PKCS7_Helper.IsCertificateTrusted(_TCertificate);

                    // Same mapping as in the timestamp view: "DA" shows YES, "NU" shows NO, and
                    // anything else is unknown.
                    if (Trust1.Equals("DA"))
                    {
                        Trust.SubItems[2].Text = rm.GetString("YES");
                    }
                    else if (Trust1.Equals("NU"))
                    {
                        Trust.SubItems[2].Text = rm.GetString("NO");
                    } 
                    else
                    {
                        Trust.SubItems[2].Text = rm.GetString("Certificate_UnknownState");
                    }

                    lsvMain.Items.Add(Nume);
                    lsvMain.Items.Add(EMail);
                    lsvMain.Items.Add(Emitent);
                    lsvMain.Items.Add(NumarSerie);
                    lsvMain.Items.Add(DataEmiterii);
                    lsvMain.Items.Add(DataExpirarii);
                    lsvMain.Items.Add(Organizatie);
                    lsvMain.Items.Add(Tara);
                    lsvMain.Items.Add(End);
                    lsvMain.Items.Add(Trust);
                    lsvMain.Items.Add(Rev);
                    lsvMain.EndUpdate();
                }
                catch (Exception excep)
                {
                    // Replaces any partial rows with one localized error row, and logs the
                    // exception.
                    lsvMain.BeginUpdate();
                    lsvMain.Items.Clear();
                    ListViewItem Eroare = new ListViewItem();
                    Eroare.SubItems.Add("");
                    Eroare.SubItems.Add("");
                    Eroare.SubItems.Add("");
                    Eroare.SubItems[0].Text = "";
                    Eroare.SubItems[1].Text = "";
                    Eroare.SubItems[2].Text = rm.GetString("Certificate_Error");
                    lsvMain.Items.Add(Eroare);
                    lsvMain.EndUpdate();

                    log.Error("", excep);
                }
            }
        }

        /// <summary>
        /// Opens the timestamp authority's certificate in a nested dialog; otherwise it shows a
        /// message that no such certificate exists.
        /// </summary>
        private void CertificatTSA_Click(object sender, System.EventArgs e)
        {
            if (CertificatTSA != null)
            {
                try
                {
                    // The nested form is built with the first constructor, so it shows the details
                    // view of the authority's certificate and receives this form's
                    // ApplicationData. The using block disposes it after its modal loop ends.
                    using (FCertificate fc = new FCertificate(_ApplicationData, CertificatTSA, this))
                        fc.ShowDialog();
                }
                catch (Exception excep)
                {
                    FMessage f = new FMessage(rm.GetString("Certificate_Display_Error"), "Accepta");
                    f.ShowDialog();
                    log.Error("La afisarea informatiilor a aparut o eroare!", excep);
                }
            }
            else
            {
                // Shown when the handler runs with no authority certificate; the button itself is
                // disabled in that case.
                FMessage f = new FMessage(rm.GetString("Certificate_TimestampCertificate_NotExist"), "Accepta");
                f.ShowDialog();
            }
        }

        /// <summary>
        /// btnOK is both AcceptButton and CancelButton, so Enter and Escape also close the dialog.
        /// </summary>
        private void btnOK_Click(object Sender, System.EventArgs E)
        {
            this.Close();
        }

        /// <summary>
        /// Disposes the run-time button and clears the field, so a later call finds null and does
        /// nothing. Any exception during disposal is ignored, so closing always completes.
        /// </summary>
        private void FCertificate_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (VizualizareCertificatTSA != null)
                {
                    VizualizareCertificatTSA.Dispose();
                    VizualizareCertificatTSA = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads the resource set for the configured language from this assembly. It then replaces
        /// the designer's title, button text and tooltip with localized strings. In the timestamp
        /// view, Load later overrides this title.
        /// </summary>
        private void InitializeLanguageManager()
        {
            rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language,
                    Assembly.GetExecutingAssembly());

            //itemi ferestra
            this.Text = "EasySign ( " + rm.GetString("CertificateTitle") + " )";

            // This needs btnOK to exist, which is why every constructor calls InitializeComponent
            // first.
            btnOK.Text = rm.GetString("btnAccept");

            //tooltip-uri
            Main_Tool_Tip.SetToolTip(btnOK, rm.GetString("ttbtnClose"));
        }
    }
}
