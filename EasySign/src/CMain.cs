/*
 * Startup entry point for the signing application: it migrates user settings, loads the language
 * resources, validates a license file pair and then opens one form chosen by the command-line
 * arguments. License validation runs as a chain of stages that share one error string, Raspuns;
 * each stage runs only while that string is still empty, so the first failure decides the message.
 * The result is stored in one ApplicationData object as Licensed and LastErrorMessage, and that
 * same object is passed to whichever form is started. Only the robotic modes check Licensed here;
 * every other form receives the flag and the error message.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EasySign.PKCS7;

namespace EasySign
{
    /// <summary>
    /// Holds only the static Main entry point; every step of startup and argument dispatch runs
    /// inline in that one method.
    /// </summary>
    public class CMain
    {
        //Main
        [STAThread]
        static void Main(string[] Arguments)//daca se deschide fara argumente se porneste aplicatia si se fac verificarile de licenta
        {
            // Outer guard for exceptions that reach Main, whether from license handling or
            // argument dispatch; the catch at the end shows them in a message box instead of
            // letting the process die with an unhandled exception.
            try
            {
                // Settings migration is wrapped separately with an empty catch, so a failed
                // upgrade of user settings never stops the application from starting.
                try
                {
                    // Migrate_User_Settings acts as a one-shot flag: Upgrade pulls the user values
                    // from a previous installed version, then the flag is cleared and saved so
                    // later starts skip the upgrade.
                    if (Properties.Settings.Default.Migrate_User_Settings)
                    {
                        Properties.Settings.Default.Upgrade();
                        Properties.Settings.Default.Migrate_User_Settings = false;
                        // Save persists the cleared flag; without it the upgrade would run again
                        // on every start and could overwrite settings changed since.
                        Properties.Settings.Default.Save();
                    }
                }
                catch
                {
                }

                //Initializare LanguageManager
                System.Resources.ResourceManager LanguageManager = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());

                // The one ApplicationData instance created here carries license state, file paths
                // and mode flags to whichever form is run below.
                ApplicationData myApplicationData = new ApplicationData(true);
                // The verifier is created before validation because its Certificates store, filled
                // by Verify, is searched later to find the certificate that belongs to each
                // signer.
                SBMessages.TElMessageVerifier _MessageVerifier = new SBMessages.TElMessageVerifier();
                // Parsed form of the license signature; after LoadFromBuffer it supplies the
                // signer list used in the certificate checks.
                SBPKCS7.TElPKCS7Message _MesajPKCS7 = new SBPKCS7.TElPKCS7Message();

                // The SecureBlackbox license key is set before any SB call, since the verifier and
                // PKCS7 objects are used only after this point.
                SBUtils.__Global.SetLicenseKey("SECUREBLACKBOX_LICENSE_KEY");//license secure black box

                // Both paths stay empty unless a complete XML/p7m pair is found; an empty path
                // later means the license is missing.
                string CaleLicenta = "";
                string CaleLicentaP7M = "";

                // The per-user application data folder is checked first and the install folder's
                // Application Files subfolder second; a folder counts only if both License.xml and
                // License.p7m exist in it, so one file alone is ignored.
                if (System.IO.File.Exists(Application.LocalUserAppDataPath + "/License.xml") && System.IO.File.Exists(Application.LocalUserAppDataPath + "/License.p7m"))
                {
                    CaleLicenta = Application.LocalUserAppDataPath + "/License.xml";
                    CaleLicentaP7M = Application.LocalUserAppDataPath + "/License.p7m";
                }
                else if (System.IO.File.Exists(Application.StartupPath + "/Application Files/License.xml") && System.IO.File.Exists(Application.StartupPath + "/Application Files/License.p7m"))
                {
                    CaleLicenta = Application.StartupPath + "/Application Files/License.xml";
                    CaleLicentaP7M = Application.StartupPath + "/Application Files/License.p7m";
                }

                //Validate License:
                if (!CaleLicentaP7M.Equals("") && !CaleLicenta.Equals(""))
                {
                    // A catch-all around the whole chain sets a generic Error_Validate_License
                    // message if something fails outside the stage-level catches.
                    try
                    {
                        // Raspuns is the shared error slot: an empty string means every stage so
                        // far has passed. Each later stage checks it before running.
                        string Raspuns = "";
                        string HashLicenta = "";
                        // LicentaP7M holds the raw signed file, Hash receives the content
                        // extracted by Verify and lungimeP7M the length Verify reports for that
                        // content.
                        byte[] LicentaP7M = null;
                        byte[] Hash = null;
                        int lungimeP7M = 0;
                        // LicensaValida becomes true only when a signer's certificate passes the
                        // subject, issuer and organization checks in the certificate stage.
                        bool LicensaValida = false;
                        try
                        {
                            // The XML is read into the DSLicense DataSet and then written back out
                            // with GetXml and loaded without whitespace, so the SHA1 is taken over
                            // the DataSet's own serialization, not over the file's exact bytes.
                            System.IO.StreamReader _StreamFisier = new System.IO.StreamReader(CaleLicenta);
                            System.Xml.XmlDocument _DocumentXML = new System.Xml.XmlDocument();
                            // DSLicense stays filled after validation; its LICENSE and
                            // LICENTA_SUPLIMENTARA tables are read again later for the date, the
                            // application code and the robotic-mode checks.
                            myApplicationData.DSLicense.ReadXml(_StreamFisier);
                            _StreamFisier.Close();
                            _DocumentXML.PreserveWhitespace = false;
                            _DocumentXML.LoadXml(myApplicationData.DSLicense.GetXml());
                            // The text hash of the normalized XML is later compared, ignoring
                            // case, with the content signed inside License.p7m.
                            HashLicenta = CApplication.SHA1Hash(_DocumentXML.InnerXml.ToString());
                        }
                        catch
                        {
                            // A read or parse failure here stops every later stage, because they
                            // all require an empty Raspuns.
                            Raspuns = LanguageManager.GetString("Error_Access_LicenseXML");
                        }

                        if (Raspuns == "")
                        {
                            try
                            {
                                // The signed file is loaded as a whole byte array; a failure to
                                // read it gives its own error message, separate from the XML one.
                                LicentaP7M = SCHelper.LoadContentByteArray(CaleLicentaP7M);
                            }
                            catch
                            {
                                Raspuns = LanguageManager.GetString("Error_Access_LicenseP7M");
                            }
                        }
                        if (Raspuns == "")
                        {
                            try
                            {
                                // The verification options value is set right before Verify and is
                                // used as a fixed number.
                                _MessageVerifier.VerificationOptions = (short)5;
                                // Verify is first called with Hash still null; the output length
                                // it needs comes back in lungimeP7M.
                                int codeVerificare = _MessageVerifier.Verify(LicentaP7M, ref Hash, ref lungimeP7M);
                                // When Verify returns 8196, the loop sizes Hash to the length
                                // reported in lungimeP7M and calls Verify again, repeating until
                                // it returns any other code. Example: the first call reports 40,
                                // Hash becomes a 40-byte array and the second call fills it.
                                if (codeVerificare == 8196)
                                {
                                    do
                                    {
                                        SBUtils.__Global.SetLicenseKey("SECUREBLACKBOX_LICENSE_KEY");
                                        Hash = new byte[lungimeP7M];
                                        codeVerificare = _MessageVerifier.Verify(LicentaP7M, ref Hash, ref lungimeP7M);
                                    } while (codeVerificare == 8196);
                                }
                                // Zero is the only code treated as success; any other code is
                                // turned into text by PKCS7_Helper.GetErrorMessage and thrown. The
                                // catch below then replaces that text with the
                                // Signature_Invalid_LicenseP7M message.
                                if (codeVerificare != 0)
                                {
                                    throw new Exception(PKCS7_Helper.GetErrorMessage(codeVerificare));
                                }

                                //Extragere informatii semnatar
                                _MesajPKCS7.LoadFromBuffer(LicentaP7M);
                            }
                            catch
                            {
                                Raspuns = LanguageManager.GetString("Signature_Invalid_LicenseP7M");
                            }
                        }
                        if (Raspuns == "")
                        {
                            try
                            {
                                // The extracted content is read as ASCII text with NUL characters
                                // removed and compared, ignoring case, with the SHA1 text of the
                                // XML. Changing one field in License.xml therefore changes
                                // HashLicenta and fails this check.
                                string HashExtras = System.Text.ASCIIEncoding.ASCII.GetString(Hash).Replace("\0", "");
                                if (HashLicenta.ToLower() != HashExtras.ToLower()) { Raspuns = LanguageManager.GetString("Invalid_LicenseP7M"); }
                            }
                            catch
                            {
                                Raspuns = LanguageManager.GetString("Invalid_LicenseP7M");
                            }
                        }
                        if (Raspuns == "")
                        {
                            //Doar certificat digital eliberat de dradavel
                            try
                            {
                                // Each signer is matched to a certificate in the verifier's store
                                // by comparing the certificate's serial number with the serial the
                                // signer references through its Issuer field. If no certificate
                                // matches, that signer is skipped.
                                for (int i = 0; i < _MesajPKCS7.SignedData.SignerCount; i++)
                                {
                                    SBPKCS7.TElPKCS7Signer _signer = _MesajPKCS7.SignedData.get_Signers(i);

                                    bool ExistaCertificat = false;
                                    // Declared for each signer and left holding the certificate
                                    // that matched, which the identity checks below then read.
                                    SBX509.TElX509Certificate _CertificatSemnatura = null;
                                    SBCustomCertStorage.TElMemoryCertStorage _certStore = _MessageVerifier.Certificates;
                                    for (int j = 0; j < _certStore.Count; j++)
                                    {
                                        _CertificatSemnatura = _certStore.get_Certificates(j);
                                        if (PKCS7_Helper.VectoriEgali(_CertificatSemnatura.SerialNumber, _signer.Issuer.SerialNumber))
                                        {
                                            ExistaCertificat = true;
                                            break;
                                        }
                                    }
                                    if (ExistaCertificat)
                                    {
                                        // Subject common name, issuer common name and the
                                        // organization value are read from the matched certificate
                                        // and tested together.
                                        if (LicensaValida == false)
                                        {
                                            string ValoareNumeSemnatar = "";
                                            string ValoareEmitentulCertificatului = "";
                                            string ValoareOrganizatie = "";

                                            ValoareNumeSemnatar = _CertificatSemnatura.SubjectName.CommonName;
                                            ValoareEmitentulCertificatului = _CertificatSemnatura.IssuerName.CommonName;
                                            // The organization is looked up by the X.500 OID
                                            // passed to StrToOID and decoded as ASCII; any
                                            // exception in this stage is caught below and its
                                            // message becomes the error.
                                            ValoareOrganizatie = System.Text.Encoding.ASCII.GetString(_CertificatSemnatura.SubjectRDN.get_Values(_CertificatSemnatura.SubjectRDN.IndexOf(SBStrUtils.__Global.StrToOID("2.5.4.10"))));
                                            // All comparisons are lower-cased: the subject common
                                            // name must equal one fixed value, the issuer common
                                            // name must be one of a fixed set, and the
                                            // organization only has to contain a fixed word.
                                            if (ValoareNumeSemnatar.ToLower() == "Licensing Agent EasySign 2".ToLower() &&
                                                (ValoareEmitentulCertificatului.ToLower() == "DradaVel QCA G2".ToLower() ||
                                                ValoareEmitentulCertificatului.ToLower() == "DradaVel QCA".ToLower() ||
                                                ValoareEmitentulCertificatului.ToLower() == "DradaVel Qualified CA II".ToLower() ||
                                                ValoareEmitentulCertificatului.ToLower() == "DradaVel Root CA G3".ToLower() ||
                                                ValoareEmitentulCertificatului.ToLower() == "DradaVel QCA G3".ToLower() ||
                                                ValoareEmitentulCertificatului.ToLower() == "DradaVel Mobile eIDAS QCA G3".ToLower() ||
                                                ValoareEmitentulCertificatului.ToLower() == "DradaVel Advanced eIDAS CA G3".ToLower()) &&
                                                ValoareOrganizatie.ToLower().Contains("DradaVel".ToLower()))
                                            {
                                                // The break leaves the signer loop at the first
                                                // certificate that passes, so later signers are not
                                                // examined once one is accepted.
                                                LicensaValida = true;
                                                break;
                                            }
                                            LicensaValida = false;
                                        }
                                    }

                                }
                                // If no signer passed, including a message with no signers at all,
                                // the result is the same invalid-signature text used for a failed
                                // Verify.
                                if (LicensaValida == false)
                                {
                                    Raspuns = LanguageManager.GetString("Signature_Invalid_LicenseP7M");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Unlike the other stages, this catch keeps the exception's own
                                // text as the error message.
                                Raspuns = ex.Message;
                            }
                        }
                        // The validity check runs only after the signature, content and
                        // certificate checks have all passed.
                        if (Raspuns == "")
                        {
                            //check perioada valabilitate licenta
                            DateTime DataCurenta = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
                            // The setting is stored as a string and only the exact value "true"
                            // turns on the server date check; on any failure the local date above
                            // is kept.
                            if (Properties.Settings.Default.CheckCurentDateWithTimeStampServer.Equals("true"))
                            {
                                try
                                {
                                    // An empty Timestamp_Server skips the server request even when
                                    // the check is turned on.
                                    if (!Properties.Settings.Default.Timestamp_Server.Equals(""))
                                    {
                                        string Server = "";
                                        string Host = "";
                                        string Port = "";
                                        string Utilizator = "";
                                        string Parola = "";
                                        Server = Properties.Settings.Default.Timestamp_Server;
                                        // With a direct connection all proxy fields stay empty;
                                        // otherwise the host and port come from the system proxy
                                        // or from manual settings, and the username and password
                                        // are taken from settings in both cases.
                                        if (!Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
                                        {
                                            if (Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                                            {
                                                // GetProxy returns the probe address itself when no
                                                // system proxy applies to it, so a host equal to the
                                                // probe host means no proxy and both fields are
                                                // cleared.
                                                Host = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Host;
                                                Port = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.signing-vendor.example")).Port.ToString();
                                                if (Host.Equals("www.signing-vendor.example"))
                                                {
                                                    Host = "";
                                                    Port = "";
                                                }
                                            }
                                            else
                                            {
                                                Host = Properties.Settings.Default.Proxy_IP;
                                                Port = Properties.Settings.Default.Proxy_Port;
                                            }
                                            Utilizator = Properties.Settings.Default.Proxy_Username;
                                            Parola = Properties.Settings.Default.Proxy_Password;
                                        }
                                        // The timestamp request is made over the hash of the
                                        // license XML file; ParseazaCMS returns the timestamp as
                                        // text, and an empty result leaves the local date in
                                        // place.
                                        string Raspuns_TimpStamp = TimeStamp_Helper.ParseazaCMS(TimeStamp_Helper.TimeStamp(TimeStamp_Helper.ComputeHash(CaleLicenta), Server, Host, Port, Utilizator, Parola));
                                        if (!Raspuns_TimpStamp.Equals(""))
                                        {
                                            try
                                            {
                                                // Convert.ToDateTime parses with the current
                                                // culture; if parsing fails, the empty catch keeps
                                                // the local date and validation goes on.
                                                DateTime DataTimpStamp = Convert.ToDateTime(Raspuns_TimpStamp);
                                                DataCurenta = new DateTime(DataTimpStamp.Year, DataTimpStamp.Month, DataTimpStamp.Day, 0, 0, 0, 0);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                            try
                            {
                                // The validity dates are packed into the CUI value of the first
                                // LICENSE row: character 0 gives the start day, 1 the month and
                                // 2–4 the year, each decoded with CApplication.B36ToInterger. The
                                // end date uses characters 6, 7 and 8–10 in the same order.
                                string CUI = myApplicationData.DSLicense.Tables["LICENSE"].Rows[0]["CUI"].ToString();
                                DateTime DatainceputLicenta = new DateTime(CApplication.B36ToInterger(CUI.Substring(2, 3)), CApplication.B36ToInterger(CUI.Substring(1, 1)), CApplication.B36ToInterger(CUI.Substring(0, 1)), 0, 0, 0, 0);
                                DateTime DatasfarsitLicenta;
                                // Five zeros in characters 6–10 mean no end date; the end is then
                                // set equal to the start, so the period length is zero days.
                                if (CUI.Substring(6, 5) != "00000")
                                { DatasfarsitLicenta = new DateTime(CApplication.B36ToInterger(CUI.Substring(8, 3)), CApplication.B36ToInterger(CUI.Substring(7, 1)), CApplication.B36ToInterger(CUI.Substring(6, 1)), 0, 0, 0, 0); }
                                else
                                { DatasfarsitLicenta = DatainceputLicenta; }
                                TimeSpan PerioadaValLicenta = DatasfarsitLicenta - DatainceputLicenta;

                                // A positive period checks both ends. Example: start and end 30
                                // days apart and a current date 31 days after the start give a
                                // remaining period of −1 days, so the license has expired; a
                                // current date before the start gives the not-started error.
                                if (PerioadaValLicenta.Days > 0)
                                {
                                    TimeSpan PerioadaValabilitateCurenta = DataCurenta - DatainceputLicenta;
                                    TimeSpan PerioadaRamasaValabilitate = DatasfarsitLicenta - DataCurenta;
                                    if (PerioadaValabilitateCurenta.Days >= 0)
                                    {
                                        if (PerioadaRamasaValabilitate.Days < 0)
                                        {
                                            Raspuns = LanguageManager.GetString("Validity_Period_Expired");
                                        }
                                    }
                                    else
                                    {
                                        Raspuns = LanguageManager.GetString("Validity_Period_NotStartedYet");
                                    }

                                }
                                else if ((DataCurenta - DatainceputLicenta).Days < 0) { Raspuns = LanguageManager.GetString("Validity_Period_NotStartedYet"); }
                            }
                            catch
                            {
                                // A CUI that is too short or holds values that form no valid date
                                // throws, and the error becomes Error_Decode_Serial_Number.
                                Raspuns = LanguageManager.GetString("Error_Decode_Serial_Number");
                            }
                        }
                        if (Raspuns == "")
                        {
                            //Check aplicatia pentru care a fost eliberata licenta
                            try
                            {
                                // Characters 15–16 of the CUI, decoded with B36ToInterger, must
                                // give 2 for this application; any other value rejects the
                                // license.
                                if (CApplication.B36ToInterger(myApplicationData.DSLicense.Tables["LICENSE"].Rows[0]["CUI"].ToString().Substring(15, 2)) != 2)
                                {
                                    Raspuns = LanguageManager.GetString("License_NotCompatibleWith_Application");
                                }
                            }
                            catch
                            {
                                Raspuns = LanguageManager.GetString("Error_Decode_Serial_Number");
                            }
                        }

                        // The final result is recorded in ApplicationData; a failed validation
                        // does not stop startup, it only sets Licensed to false and keeps the
                        // first error text for the forms.
                        if (Raspuns == "")
                        {
                            myApplicationData.Licensed = true;
                        }
                        else
                        {
                            myApplicationData.LastErrorMessage = Raspuns;
                            myApplicationData.Licensed = false;
                        }
                    }
                    catch
                    {
                        myApplicationData.LastErrorMessage = LanguageManager.GetString("Error_Validate_License");
                        myApplicationData.Licensed = false;
                    }
                }
                else
                {
                    myApplicationData.LastErrorMessage = LanguageManager.GetString("License_Missing");
                    myApplicationData.Licensed = false;
                }


                //Check daca aplicatia este deschisa fara argumente si porneste fereastra principala.
                //daca primeste argumente in functie de argument apeleaza fereastra corespunzatoare
                if (Arguments.Length == 0)
                {
                    // With no arguments the start form opens and receives the license state
                    // through myApplicationData.
                    Application.Run(new FStart(myApplicationData));
                }
                else
                {
                    if (Arguments.Length == 1)
                    {
                        // Argument mode names are matched after lower-casing, so "-S" and "-s"
                        // select the same mode; with a single argument, any unknown value is
                        // treated as a file path.
                        switch (Arguments[0].ToString().ToLower())
                        {
                            case "-s":
                                // Plain "-s" opens the signing form without an input file, so the
                                // user chooses the file there.
                                Application.Run(new FSign(myApplicationData));
                                break;
                            case "-s_ds":
                                // Robotic mode requires both a valid license and a
                                // LICENTA_SUPLIMENTARA row whose APLICATIE value equals the fixed
                                // application name exactly; if either is missing a message is
                                // shown instead.
                                if (myApplicationData.Licensed)
                                {
                                    try
                                    {
                                        bool PrezentaLicentaSuplimentara = false;
                                        // If the LICENTA_SUPLIMENTARA table is absent, the lookup
                                        // throws and the catch below shows the same
                                        // robotic-license message as a failed search.
                                        for (int i = 0; i < myApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; i++)
                                        {
                                            if (myApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[i]["APLICATIE"].ToString().Equals("EasySign Robotic"))
                                            {
                                                PrezentaLicentaSuplimentara = true;
                                                break;
                                            }
                                        }
                                        if (PrezentaLicentaSuplimentara == false)
                                        {
                                            FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                            FMesaj_LicentaNuEste_Valida.ShowDialog();
                                            // This break leaves the switch case, because the row
                                            // loop has already ended; the form start below is
                                            // therefore skipped.
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                        FMesaj_LicentaNuEste_Valida.ShowDialog();
                                        break;
                                    }
                                    // FRobotic starts only after both checks have passed; with a
                                    // missing license the else branch shows the message and runs
                                    // no form.
                                    Application.Run(new FRobotic(myApplicationData));
                                }
                                else
                                {
                                    FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                    FMesaj_LicentaNuEste_Valida.ShowDialog();
                                }
                                break;
                            case "-s_bs":
                                // Same licensing rule as the robotic mode above, but this path
                                // starts the bulk-signing form.
                                if (myApplicationData.Licensed)
                                {
                                    try
                                    {
                                        bool PrezentaLicentaSuplimentara = false;
                                        // The search stops at the first matching row; the
                                        // comparison is exact and case-sensitive.
                                        for (int k = 0; k < myApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; k++)
                                        {
                                            if (myApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[k]["APLICATIE"].ToString().Equals("EasySign Robotic"))
                                            {
                                                PrezentaLicentaSuplimentara = true;
                                                break;
                                            }
                                        }
                                        if (PrezentaLicentaSuplimentara == false)
                                        {
                                            FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                            FMesaj_LicentaNuEste_Valida.ShowDialog();
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                        FMesaj_LicentaNuEste_Valida.ShowDialog();
                                        break;
                                    }
                                    // Started only when the extra license row was found; every
                                    // failure path shows the message and leaves the switch first.
                                    Application.Run(new FBulkSign(myApplicationData));
                                }
                                else
                                {
                                    FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                    FMesaj_LicentaNuEste_Valida.ShowDialog();
                                }
                                break;
                            case "-s_pdf":
                                // The PDF signing, timestamp, verify, configuration, license,
                                // about, renewal and cloud-import modes open their form with no
                                // input file, and only the license form is built without
                                // ApplicationData.
                                Application.Run(new FSign_PDF(myApplicationData));
                                break;
                            case "-s_ts":
                                Application.Run(new FTimeStamp(myApplicationData));
                                break;
                            case "-v":
                                Application.Run(new FVerify(myApplicationData));
                                break;
                            case "-c":
                                Application.Run(new FConfigurations(myApplicationData));
                                break;
                            case "-l":
                                Application.Run(new FLicense());
                                break;
                            case "-a":
                                Application.Run(new FAbout(myApplicationData));
                                break;
                            case "-h":
                                // The help switch shows a fixed message dialog and starts no form.
                                FMessage FMesaj_ch = new FMessage("q ; - )", "Accepta");
                                FMesaj_ch.ShowDialog();
                                break;
                            case "-r":
                                Application.Run(new FCertificate_Renewal(myApplicationData));
                                break;
                            case "-i":
                                Application.Run(new FImport_Cloud_Certificate(myApplicationData));
                                break;
                            default:
                                // The lone argument becomes the input path; the file extension
                                // read back from ApplicationData then decides the form: .p7m or
                                // .p7s (any case) opens verification, and anything else opens
                                // signing.
                                myApplicationData.ImputFilePath = Arguments[0];
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.ImputFileExtension.ToLower() == ".p7m" || myApplicationData.ImputFileExtension.ToLower() == ".p7s")
                                    {
                                        Application.Run(new FVerify(myApplicationData));
                                    }
                                    else
                                    {
                                        Application.Run(new FSign(myApplicationData));
                                    }
                                }
                                else
                                {
                                    // Reached when ImputFilePath comes back empty after the
                                    // assignment; the user is told the source file was not found
                                    // and no form runs.
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                        }
                    }
                    else if (Arguments.Length == 2)
                    {
                        // With two arguments, the first picks the mode and the second is the input
                        // file; only -s and -v are accepted, and any other mode shows the
                        // wrong-call message.
                        switch (Arguments[0].ToString().ToLower())
                        {
                            case "-s":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    // The signing form gets the input path but no output path, so
                                    // the output is left to that form.
                                    Application.Run(new FSign(myApplicationData));
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            case "-v":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    // The verify form is opened whatever the input extension is;
                                    // the extension check exists only in the one-argument and
                                    // three-argument modes.
                                    Application.Run(new FVerify(myApplicationData));
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            default:
                                FMessage FMesaj_A = new FMessage(LanguageManager.GetString("App_called_wrong"), "Accepta");
                                FMesaj_A.ShowDialog();
                                break;
                        }

                    }
                    else if (Arguments.Length == 3)
                    {
                        // With three arguments the form is mode, input path, output path; most
                        // modes resolve the output path the same way before checking it.
                        switch (Arguments[0].ToString().ToLower())
                        {
                            case "-s":
                                myApplicationData.ImputFilePath = Arguments[1];
                                // An output argument with no directory part, that is one whose
                                // file name is the whole string, is placed in the per-user
                                // app-data folder. Example: "out.p7m" becomes that folder plus
                                // "\out.p7m", while "dir\out.p7m" is used as given.
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    // Trailing backslashes and then slashes are trimmed from the
                                    // folder so that exactly one backslash separates it from the
                                    // file name.
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    // OutputFileName is read back from ApplicationData after
                                    // OutputFilePath is set; an empty name sends the user to
                                    // choose an output file instead of signing.
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        // The extension match is exact and case-sensitive; any
                                        // other extension gets .p7s or .p7m appended according to
                                        // the setting. Example: "doc.pdf" becomes "doc.pdf.p7m"
                                        // when the setting is false.
                                        if (myApplicationData.OutputFileExtension != ".p7m" && myApplicationData.OutputFileExtension != ".p7s")
                                        {
                                            if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7s";
                                            else
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7m";
                                        }
                                        // Signing with both input and output set; the form reads
                                        // the paths from myApplicationData.
                                        Application.Run(new FSign(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            case "-s_silent":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                // Silent mode is set only when both the input and output paths are
                                // non-empty; the signing form then reads SilentMode from
                                // myApplicationData.
                                if (myApplicationData.ImputFilePath != "" && myApplicationData.OutputFilePath != "")
                                {
                                    myApplicationData.SilentMode = true;
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        if (myApplicationData.OutputFileExtension != ".p7m" && myApplicationData.OutputFileExtension != ".p7s")
                                        {
                                            if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7s";
                                            else
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7m";
                                        }
                                        // Same extension handling and signing form as "-s",
                                        // differing only in the SilentMode flag set above.
                                        Application.Run(new FSign(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            // Verification with an output path: the input must end in .p7m or .p7s
                            // (any case), otherwise a Source_File_Extension message is shown. The
                            // output path is not given a signature extension.
                            case "-v":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        if (myApplicationData.ImputFileExtension.ToLower() == ".p7m" || myApplicationData.ImputFileExtension.ToLower() == ".p7s")
                                        {
                                            Application.Run(new FVerify(myApplicationData));
                                        }
                                        else
                                        {
                                            FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Source_File_Extension"), "Accepta");
                                            FMesaj_FisierNegasit.ShowDialog();
                                        }
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;

                            // Silent variant of verification; SilentMode is set before the
                            // extension check, so the flag is recorded even when the input is
                            // rejected afterwards.
                            case "-v_silent":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                if (myApplicationData.ImputFilePath != "" && myApplicationData.OutputFilePath != "")
                                {
                                    myApplicationData.SilentMode = true;
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        if (myApplicationData.ImputFileExtension.ToLower() == ".p7m" || myApplicationData.ImputFileExtension.ToLower() == ".p7s")
                                        {
                                            Application.Run(new FVerify(myApplicationData));
                                        }
                                        else
                                        {
                                            FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Source_File_Extension"), "Accepta");
                                            FMesaj_FisierNegasit.ShowDialog();
                                        }
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            // PDF signing takes the output path as resolved, with no .p7m or .p7s
                            // extension appended.
                            case "-s_pdf":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        Application.Run(new FSign_PDF(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            // Silent PDF signing follows the same path rules, with SilentMode set
                            // only when both paths are non-empty.
                            case "-s_pdf_silent":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                if (myApplicationData.ImputFilePath != "" && myApplicationData.OutputFilePath != "")
                                {
                                    myApplicationData.SilentMode = true;
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        Application.Run(new FSign_PDF(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;

                            // Robotic mode with arguments uses the same two license checks as
                            // "-s_ds"; here the second and third arguments go straight to the
                            // FRobotic constructor, with no path resolution or checks.
                            case "-s_mf":
                                if (myApplicationData.Licensed)
                                {
                                    try
                                    {
                                        bool PrezentaLicentaSuplimentara = false;
                                        for (int i = 0; i < myApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; i++)
                                        {
                                            if (myApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[i]["APLICATIE"].ToString().Equals("EasySign Robotic"))
                                            {
                                                PrezentaLicentaSuplimentara = true;
                                                break;
                                            }
                                        }
                                        if (PrezentaLicentaSuplimentara == false)
                                        {
                                            FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                            FMesaj_LicentaNuEste_Valida.ShowDialog();
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                        FMesaj_LicentaNuEste_Valida.ShowDialog();
                                        break;
                                    }
                                    Application.Run(new FRobotic(myApplicationData, Arguments[1], Arguments[2]));
                                }
                                else
                                {
                                    FMessage FMesaj_LicentaNuEste_Valida = new FMessage(LanguageManager.GetString("Robotic_License"), "Accepta");
                                    FMesaj_LicentaNuEste_Valida.ShowDialog();
                                }
                                break;
                            // Silent timestamping resolves the output path and appends a signature
                            // extension in the same way as signing, then opens the timestamp form.
                            case "-s_ts_silent":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                if (myApplicationData.ImputFilePath != "" && myApplicationData.OutputFilePath != "")
                                {
                                    myApplicationData.SilentMode = true;
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        if (myApplicationData.OutputFileExtension != ".p7m" && myApplicationData.OutputFileExtension != ".p7s")
                                        {
                                            if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7s";
                                            else
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7m";
                                        }
                                        Application.Run(new FTimeStamp(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            default:
                                FMessage FMesaj_A = new FMessage(LanguageManager.GetString("App_called_wrong"), "Accepta");
                                FMesaj_A.ShowDialog();
                                break;
                        }

                    }
                    else if (Arguments.Length == 4)
                    {
                        // Four arguments add a certificate selector to signing: mode, input path,
                        // output path, then issuer and serial joined by a colon.
                        switch (Arguments[0].ToString().ToLower())
                        {
                            case "-s":
                                myApplicationData.ImputFilePath = Arguments[1];
                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                // The selector is split on ':' and used only when there are
                                // exactly two parts; "Issuer:01AB" sets the issuer to "Issuer" and
                                // the serial to "01AB". A value with no colon or more than one
                                // leaves both certificate fields unset.
                                string[] Splitare_Param4 = Arguments[3].ToString().Split(new char[] { ':' });
                                if (Splitare_Param4.Length == 2)
                                {
                                    myApplicationData.Certificate_Issuer = Splitare_Param4[0].ToString();
                                    myApplicationData.Certificate_SN = Splitare_Param4[1].ToString();
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        if (myApplicationData.OutputFileExtension != ".p7m" && myApplicationData.OutputFileExtension != ".p7s")
                                        {
                                            if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7s";
                                            else
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7m";
                                        }
                                        Application.Run(new FSign(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            case "-s_silent":
                                myApplicationData.ImputFilePath = Arguments[1];

                                if (System.IO.Path.GetFileName(Arguments[2].ToString()).Length == Arguments[2].Length)//nu exista cale\director in aceasta locatie
                                {
                                    myApplicationData.OutputFilePath = Application.LocalUserAppDataPath.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' }) + "\\" + Arguments[2];
                                }
                                else                //Exista cale\director in aceasta locatie, trebuie doar copiat directorul
                                {
                                    myApplicationData.OutputFilePath = Arguments[2];
                                }
                                // The array declared in the "-s" case is reused here, since both
                                // cases share one switch scope.
                                Splitare_Param4 = Arguments[3].ToString().Split(new char[] { ':' });
                                if (Splitare_Param4.Length == 2)
                                {
                                    myApplicationData.Certificate_Issuer = Splitare_Param4[0].ToString();
                                    myApplicationData.Certificate_SN = Splitare_Param4[1].ToString();
                                }
                                if (myApplicationData.ImputFilePath != "" && myApplicationData.OutputFilePath != "")
                                {
                                    // SilentMode is set only when both the input and output paths
                                    // are non-empty, as in the three-argument silent modes.
                                    myApplicationData.SilentMode = true;
                                }
                                if (myApplicationData.ImputFilePath != "")
                                {
                                    if (myApplicationData.OutputFileName != "")
                                    {
                                        if (myApplicationData.OutputFileExtension != ".p7m" && myApplicationData.OutputFileExtension != ".p7s")
                                        {
                                            if (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7s";
                                            else
                                                myApplicationData.OutputFilePath = myApplicationData.OutputFilePath + ".p7m";
                                        }
                                        Application.Run(new FSign(myApplicationData));
                                    }
                                    else
                                    {
                                        FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("Select_Output_File"), "Accepta");
                                        FMesaj_FisierNegasit.ShowDialog();
                                    }
                                }
                                else
                                {
                                    FMessage FMesaj_FisierNegasit = new FMessage(LanguageManager.GetString("SourceFile_Not_found"), "Accepta");
                                    FMesaj_FisierNegasit.ShowDialog();
                                }
                                break;
                            default:
                                FMessage FMesaj_A = new FMessage(LanguageManager.GetString("App_called_wrong"), "Accepta");
                                FMesaj_A.ShowDialog();
                                break;
                        }

                    }
                    else
                    {
                        // Five or more arguments are not supported and only show the wrong-call
                        // message.
                        FMessage FMesaj_A = new FMessage(LanguageManager.GetString("App_called_wrong"), "Accepta");
                        FMesaj_A.ShowDialog();
                    }

                }
            }
            catch (Exception Exceptie)
            {
                // The resource manager is created again because the one from the try block is out
                // of scope here; the message shows the exception's text, source and stack trace.
                System.Resources.ResourceManager LanguageManager = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());
                CApplication.AfisareMesajVector(new string[] { LanguageManager.GetString("Application_terminated_unexpected"), Exceptie.Message, Exceptie.Source, Exceptie.StackTrace }, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
    }
}
