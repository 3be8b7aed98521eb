/*
 * Lets a user look up cloud signing certificates by mobile phone number and alias, then install
 * the matching one into the current user's personal certificate store. The reload button asks
 * CSC_API_Client for the credential IDs of the phone number and fetches each credential's info. It
 * keeps the one whose description equals "Card alias: " plus the typed alias, stored with its
 * position in the ID list in Cloud_Certificates. Load_Certificates_List turns that match into a
 * combo box entry behind a blank placeholder, and selecting the entry enables Import. Import and
 * view both read the certificate from Cloud_Certificates, not from the combo box row, so they rely
 * on a reload having run first.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

using SBUtils;

using log4net;

namespace EasySign
{
    public partial class FImport_Cloud_Certificate : Form
    {
        // responsul returnat la credential rung, impreuna cu id-ul certificatului curent
        Tuple<Credentials_Info_Response, int> Cloud_Certificates;

        // Lista cu ID-urilor de la certificatele cloud
        string[] Cloud_Certificates_IDs;

        /// <summary>
        /// Set while the Menu key is down, by the KeyDown and KeyUp handlers.
        /// </summary>
        bool MenuKey;

        /// <summary>
        /// Every text and message shown by this form is read from here, so it must be set, in the
        /// constructor, before any handler runs.
        /// </summary>
        ResourceManager rm;

        /// <summary>
        /// Created only in the Load handler, so every log call in the handlers assumes the form has
        /// already loaded.
        /// </summary>
        protected ILog log;

        // application data
        ApplicationData _ApplicationData = new ApplicationData(true);
        
        #region Constructors

        public FImport_Cloud_Certificate()
        {
            InitializeComponent();
            // The controls must already exist because this replaces their designer texts and
            // tooltips with localized strings.
            InitializeLanguageManager();

            // The SecureBlackbox license is set in both constructors, before any SBX509
            // certificate object is created by the handlers.
            __Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but the caller's ApplicationData replaces
        /// the default one from the field initializer; it is passed on to FCertificate when a
        /// certificate is viewed.
        /// </summary>
        public FImport_Cloud_Certificate(ApplicationData ApplicationData)
        {
            InitializeComponent();
            InitializeLanguageManager();

            __Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");
            _ApplicationData = ApplicationData;
        }

        #endregion Constructors

        #region Events

        private void FImport_Cloud_Certificate_Load(object Sender, EventArgs E)
        {
            // Logging is configured under the per-user local application data folder before the
            // logger is taken.
            CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
            log = LogManager.GetLogger(typeof(FImport_Cloud_Certificate));
            log.Info("Import cloud certificate started.\r\n");

            // Viewing and choosing stay disabled until the first reload fills the list; Import
            // starts disabled from the designer.
            btnVCertificat.Enabled = false;
            cmbCertificate.Enabled = false;
            txtTelefonMobil.Select();
        }

        private void btnInchide_Click(object Sender, EventArgs E)
        {
            // Closing this dialog ends the whole application, not just this form.
            Application.Exit();
        }

        private void FImport_Cloud_Certificate_KeyUp(object Sender, KeyEventArgs E)
        {
            if (E.KeyCode.ToString() == "Menu") MenuKey = false;
        }

        private void FImport_Cloud_Certificate_KeyDown(object Sender, KeyEventArgs E)
        {
            if (E.KeyCode.ToString() == "Menu") MenuKey = true;

            if (MenuKey)
            {
                string key = E.KeyCode.ToString();
            }
        }

        private void FImport_Cloud_Certificate_Closed(object Sender, EventArgs E)
        {
            Application.Exit();
        }

        private void pcbBanner_Click_1(object sender, EventArgs e)
        {

        }
        #endregion Events

        #region Methods

        private void InitializeLanguageManager()
        {
            // Picks the resource set for the language saved in the application settings.
            rm = CApplication.InitializaLanguageManager(
                EasySign.Properties.Settings.Default.Language,
                Assembly.GetExecutingAssembly());

            this.Text = "EasySign (" + rm.GetString("ImportCloudCertificateTitle") + ")";

            pcbBanner.Image = (Image)rm.GetObject("pcbBanner");

            lblTelefonMobil.Text = rm.GetString("lblTelefonMobil");
            Main_Tool_Tip.SetToolTip(this.lblTelefonMobil, rm.GetString("ttlblTelefonMobil"));
            Main_Tool_Tip.SetToolTip(this.txtTelefonMobil, rm.GetString("tttxtTelefonMobil"));
            Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, rm.GetString("ttbtnReincarcaCertificateCloud"));

            lblCertificat.Text = rm.GetString("lblCertificateCloud");
            Main_Tool_Tip.SetToolTip(this.lblCertificat, rm.GetString("ttlblCertificate_Cloud"));
            Main_Tool_Tip.SetToolTip(this.cmbCertificate, rm.GetString("ttcmbCertificate_Cloud"));
            Main_Tool_Tip.SetToolTip(this.btnVCertificat, rm.GetString("ttbtnVCertificate_Certificate_Renewal"));
            
            btnImportCertificatCloud.Text = rm.GetString("btnImportCertificatCloud");
            Main_Tool_Tip.SetToolTip(this.btnImportCertificatCloud, rm.GetString("ttbtnImportCertificatCloud"));

            btnInchide.Text = rm.GetString("btnClose");
            Main_Tool_Tip.SetToolTip(this.btnInchide, rm.GetString("ttbtnClose"));
        }

        private void btnImportCertificatCloud_Click(object sender, EventArgs e)
        {
            IntPtr pcpi = new IntPtr(0);

            try
            {
                // se creaza un obiect cu proprietatile certificatul
                X509Certificate2 Certificat = new X509Certificate2(Convert.FromBase64String(Cloud_Certificates.Item1.cert.certificates[0]));

                // hack pentru a putea instala un certificat cu cheie proprie pe acesta cheia fiind in HSM
                // se apeleaza o functie unmanaged
                Win32.CRYPT_KEY_PROV_INFO info = new Win32.CRYPT_KEY_PROV_INFO();
                // The key provider info names a key storage provider and a container instead of a
                // local private key, so Windows reaches the key through that provider when the
                // certificate signs.
                info.pwszProvName = "DradaVel Cloud Key Storage Provider";
                // The container name is the matched credential ID, a space and the bare alias; for
                // ID "c1" and description "Card alias: work" it is "c1 work". Item2 is the
                // credential's position in Cloud_Certificates_IDs.
                info.pwszContainerName = Cloud_Certificates_IDs[Cloud_Certificates.Item2] + " " + Cloud_Certificates.Item1.description.Replace("Card alias: ", "");
                // A provider type of zero is what Windows uses for CNG key storage providers, and
                // key spec 2 marks a signature key.
                info.dwProvType = 0;
                info.dwFlags = 2;
                info.cProvParam = 0;
                info.rgProvParam = IntPtr.Zero;
                info.dwKeySpec = 2;
                // The structure, with its string fields, is copied into unmanaged memory because
                // the native call takes a pointer to it.
                pcpi = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                Marshal.StructureToPtr(info, pcpi, false);

                // Property ID 2 is the Windows key-provider-info property; setting it on the
                // in-memory certificate context links the certificate to the remote key before it
                // is stored.
                bool retVal = Win32.CertSetCertificateContextProperty(Certificat.Handle, 2, 0, pcpi);

                // se instaleaza certificatul
                if (retVal)
                {
                    // The personal (My) store of the current user is opened read-write so Add can
                    // write to it.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);

                    store.Add(Certificat);

                    store.Close();

                    using (FMessage dlg = new FMessage(rm.GetString("Cloud_Certificate_Import_Successful"), "Accepta"))
                    {
                        dlg.ShowDialog();
                    }
                }
                else
                {
                    // A false return means the property was not set, so nothing is installed.
                    using (FMessage dlg = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    {
                        dlg.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                using (FMessage dlg = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    dlg.ShowDialog();
                }
                log.Error(ex);
            }
            finally
            {
                // The block and the strings marshaled into it are freed only here, after the
                // native call has returned. pcpi stays zero if anything failed before allocation.
                if (pcpi != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(pcpi, typeof(Win32.CRYPT_KEY_PROV_INFO));
                    Marshal.FreeHGlobal(pcpi);
                }
            }
        }

        private void btnReincarcaCertificateCloud_Click(object sender, EventArgs e)
        {
            // The wait cursor is reset in finally, which also runs on the early returns below.
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // se verifca daca telefonul mobil si aliasul sunt inserate
                if (txtTelefonMobil.Text.Equals(""))
                {
                    using (FMessage dlg = new FMessage(rm.GetString("Insert_Phone_Number"), "Accepta"))
                    {
                        dlg.ShowDialog();
                        // Returning here stops before the previous list and match are cleared.
                        return;
                    }
                }

                if (txtAlias.Text.Equals(""))
                {
                    using (FMessage dlg = new FMessage(rm.GetString("Insert_Certificate_Alias"), "Accepta"))
                    {
                        dlg.ShowDialog();
                        return;
                    }
                }

                //se creaza cererea
                CSC_API_Client Clinet = new CSC_API_Client();

                // A new search forgets the previous match and its row.
                Cloud_Certificates = null;
                // Passing no response rebuilds the list with only the placeholder, so a failed or
                // empty search cannot leave an older certificate selectable.
                Load_Certificates_List(null, -1);

                //se apeleaza functia pentru a obtine lista de certificate cloud asociate telefonului mobil
                Cloud_Certificates_IDs = Clinet.Credentials_List(txtTelefonMobil.Text);

                //cand exista certificate cloud
                if ((Cloud_Certificates_IDs != null) && (Cloud_Certificates_IDs.Length > 0))
                {
                    // i follows each ID's position in Cloud_Certificates_IDs, null IDs included,
                    // so it can later index that array.
                    int i = 0;
                    
                    //se cauta in lista de certificate cloud asocioate telefonului mobil, certificatul care corespunde aliasului
                    foreach (var certificate_id in Cloud_Certificates_IDs)
                    {
                        Credentials_Info_Response rsp = null;

                        try
                        {
                            //se obtine certificatul cu acest id
                            if (certificate_id != null)
                                rsp = Clinet.Credentials_Info(certificate_id);
                        }
                        catch (Exception ex)
                        {
                            // A failing info request for one ID is logged and treated as no match,
                            // and the loop goes on with the remaining IDs.
                            rsp = null;
                            log.Error(ex);
                        }

                        //se verifica daca aliasul certificatului curent este identic cu aliasul inserat
                        if (rsp != null && rsp.description != null && rsp.description.Equals("Card alias: " + txtAlias.Text))
                        {
                            //s-a gasit certificatul
                            Cloud_Certificates = new Tuple<Credentials_Info_Response, int>(rsp, i);

                            // Each match rebuilds the whole list, so if several IDs carry the same
                            // alias the last one wins, both in the list and in Cloud_Certificates.
                            Load_Certificates_List(rsp, i);
                        }

                        i++;
                    }

                    // Two items means placeholder plus a usable certificate; fewer means no alias
                    // matched, or the match was expired, unable to sign or unreadable. When the ID
                    // list itself is null or empty this message is not shown and only the
                    // placeholder remains.
                    if (cmbCertificate.Items.Count < 2)
                    {
                        using (FMessage dlg = new FMessage(rm.GetString("Error_Import_Both"), "Accepta"))
                        {
                            dlg.ShowDialog();
                        }

                        log.Error("Could not find any certificate with inserted values");
                    }

                }
            }
            catch (Exception ex)
            {
                using (FMessage dlg = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    dlg.ShowDialog();
                }
                log.Error(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void Load_Certificates_List(Credentials_Info_Response rsp, int index)
        {
            // Items.Clear is not allowed while a DataSource is bound, so the binding is dropped
            // first.
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();

            //initiere dataset
            DataTable dt = new DataTable();
            dt.Columns.Add("Text", typeof(string));
            dt.Columns.Add("Value", typeof(int));
            dt.Columns.Add("Selected", typeof(bool));

            try
            {
                DataRow Row;
                Row = dt.NewRow();
                // Row 0 is always a blank placeholder with value -1; throughout the form
                // SelectedIndex 0 means nothing is chosen.
                Row["Text"] = "";
                Row["Value"] = -1;
                Row["Selected"] = false;
                dt.Rows.Add(Row);

                if (rsp != null)
                {
                    // se verifica daca certificatul are valoare
                    if ((rsp.cert != null) && (rsp.cert.certificates != null)&&(rsp.cert.certificates.Length == 0))
                    {
                        // An empty certificate array returns from the whole method, skipping the
                        // rebinding below, so the combo box is left cleared with no rows. A null
                        // cert or array passes the check and fails on the indexing below, which
                        // the inner catch logs.
                        return;
                    }

                    SBX509.TElX509Certificate Certificat = null;
                    try
                    {
                        //conversie string in byte[]
                        byte[] certificate = Convert.FromBase64String(rsp.cert.certificates[0]);

                        //creez un certificat din string
                        Certificat = new SBX509.TElX509Certificate();
                        Certificat.LoadFromBufferAuto(certificate, 0, certificate.Length, "");
                       
                        Row = dt.NewRow();
                        Row["Text"] = "Unknown";
                        // The text is the subject common name plus the bare alias in parentheses,
                        // padded or cut to 30 characters so issuer names line up in the monospaced
                        // font. "Test User (a1)" has 14 characters and gets 16 spaces; a
                        // 40-character text becomes its first 27 characters plus "...", exactly
                        // 30.
                        Row["Text"] = Certificat.SubjectName.CommonName + " (" + rsp.description.Replace("Card alias: ", "") + ")";

                        // adauga spatii pana la 30 caractere
                        if (Row["Text"].ToString().Length > 30)
                            Row["Text"] = Row["Text"].ToString().Substring(0, 27) + "...";
                        else
                            for (int i = Row["Text"].ToString().Length; i < 30; i++)
                                Row["Text"] += " ";

                        // The issuer part uses the common name, or the organizational unit when
                        // the common name is empty; the full text is then capped at 70 characters
                        // the same way, 67 plus "...".
                        if (!Certificat.IssuerName.CommonName.Equals(""))
                            Row["Text"] += Certificat.IssuerName.CommonName;
                        else
                            Row["Text"] += Certificat.IssuerName.OrganizationUnit;

                        // taie stringul daca e prea lung
                        if (Row["Text"].ToString().Length > 70)
                            Row["Text"] = Row["Text"].ToString().Substring(0, 67) + "...";

                        // Value holds the position in Cloud_Certificates_IDs, not a combo box
                        // index.
                        Row["Value"] = index;

                        //se adauga in lista doar datele certificatului curent
                        if (Certificat.ValidTo > DateTime.Now.ToUniversalTime() && Certificat.CanSign)
                        {
                            // The row is added only for a certificate still valid now, compared in
                            // UTC, and allowed to sign; otherwise the list keeps just the
                            // placeholder.
                            dt.Rows.Add(Row);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Decode or parse failures are only logged, and the list then shows the
                        // placeholder alone.
                        log.Error(ex);
                    }
                    finally
                    {
                        try
                        {
                            if (Certificat != null)
                            {
                                // The certificate object is disposed whether or not its row was
                                // added; the row keeps only strings and the index.
                                Certificat.Dispose();
                                Certificat = null;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception ex)
            {
                using (FMessage dlg = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    dlg.ShowDialog();
                }
                log.Error(ex);

                DataRow Row;
                Row = dt.NewRow();
                // After an outer failure an error row with value -1 is appended so the list itself
                // shows the failure.
                Row["Text"] = "Error loading certificates list!";
                Row["Value"] = -1;
                Row["Selected"] = false;
                dt.Rows.Add(Row);
            }

            // Viewing is enabled after any load; its handler checks the selection itself.
            btnVCertificat.Enabled = true;
            // BeginUpdate and EndUpdate keep the combo box from repainting while it is rebound.
            cmbCertificate.BeginUpdate();
            cmbCertificate.Enabled = true;
            cmbCertificate.DataSource = null;
            cmbCertificate.Items.Clear();
            cmbCertificate.DataSource = dt;
            cmbCertificate.DisplayMember = "Text";
            cmbCertificate.ValueMember = "Value";
            
            if (cmbCertificate.Items.Count > 1)
            {
                // Selecting the certificate row raises SelectedIndexChanged, which enables Import;
                // with only the placeholder the selection stays on row 0 and Import stays
                // disabled.
                cmbCertificate.SelectedIndex = 1;
            }
            cmbCertificate.EndUpdate();
        }
#endregion Methods

        private void btnVCertificat_Click(object sender, EventArgs e)
        {
            /*      afisarea certificatului selectat     */
            SBX509.TElX509Certificate Certificat = null;
            try
            {
                // Any row past the placeholder counts; the certificate is rebuilt from the stored
                // match in Cloud_Certificates, not from the row's value.
                if (cmbCertificate.SelectedIndex > 0)
                {
                    //conversie string in byte[]
                    byte[] certificate = Convert.FromBase64String(Cloud_Certificates.Item1.cert.certificates[0]);
                    //creez un certificat din string
                    Certificat = new SBX509.TElX509Certificate();
                    Certificat.LoadFromBufferAuto(certificate, 0, certificate.Length, "");

                    if (Certificat != null)
                    {
                        // FCertificate gets the live certificate object, which is disposed in
                        // finally once the dialog closes.
                        using (FCertificate frm = new FCertificate(_ApplicationData, Certificat, this))
                            frm.ShowDialog();
                    }
                    else
                    {
                        using (FMessage dlg = new FMessage(rm.GetString("Missing_Certificate"), "Accepta"))
                        {
                            dlg.ShowDialog();
                        }
                    }
                }
                else
                {
                    using (FMessage dlg = new FMessage(rm.GetString("Must_Select_Certificate"), "Accepta"))
                    {
                        dlg.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                using (FMessage dlg = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    dlg.ShowDialog();
                }
                log.Error(ex);
            }
            finally
            {
                try
                {
                    if (Certificat != null)
                    {
                        Certificat.Dispose();
                        Certificat = null;
                    }
                }
                catch (Exception) { }
            }
        }
        
        /// <summary>
        /// Fires on each rebinding in Load_Certificates_List as well as on user selection, keeping
        /// Import in step with the list.
        /// </summary>
        private void cmbCertificate_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Import is enabled for any real row and disabled on the placeholder or no row.
                if (cmbCertificate.SelectedIndex > 0)
                {
                    this.btnImportCertificatCloud.Enabled = true;
                }
                else
                {
                    this.btnImportCertificatCloud.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                using (FMessage dlg = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    dlg.ShowDialog();
                }
                log.Error(ex);
            }
        }
    }
}
