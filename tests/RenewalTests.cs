using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Crypto.Parameters;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 13: certificate renewal on a token (FCertificate_Renewal, -r) against a SoftHSM2 token and the stand-in services.</summary>
    [Collection("UI")]
    public class RenewalTests
    {
        /// <summary>
        /// The user PIN given at token init, used both by the program's prompt and by WithSession.
        /// </summary>
        const string Pin = "1234";
        // "\asepkcs.dll" of the program's PKCS11DLL list (the System folder is "" under Mono): where a
        // driver setup would put the token's module, here a link to SoftHSM2's.
        const string ModuleLink = "/asepkcs.dll";
        const string SoftHsm = "/usr/lib/softhsm/libsofthsm2.so";

        /// <summary>
        /// A fresh SoftHSM2 token (own config) holding a certificate of the test CA that ends at notAfter
        /// and its key pair (CKA_ID "old"); the certificate is also put in "My" and the CA in "Root".
        /// </summary>
        sealed class Token : IDisposable
        {
            public readonly X509Certificate2 InMy;
            readonly string folder = Path.Combine(Path.GetTempPath(), "softhsm-" + Guid.NewGuid());
            readonly string[] before;
            readonly StandInServer server;
            /// <summary>
            /// Decided once at construction, so Dispose deletes the link only if this token made it
            /// and leaves a module file that was already there.
            /// </summary>
            readonly bool linked = !File.Exists(ModuleLink);
            static readonly string Trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");

            public Token(StandInServer server, DateTime notAfter)
            {
                this.server = server;
                Directory.CreateDirectory(Path.Combine(folder, "tokens"));
                // SOFTHSM2_CONF points SoftHSM2 at this temp token folder, so each Token starts
                // empty and never touches the system token directory.
                File.WriteAllText(Path.Combine(folder, "softhsm2.conf"), "directories.tokendir = " + Path.Combine(folder, "tokens") + "\nobjectstore.backend = file\nlog.level = ERROR\n");
                Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(folder, "softhsm2.conf"));
                // --free takes the first free slot. SoftHSM2 then lists a further empty slot,
                // which is why the program sees two devices.
                Run("softhsm2-util", "--init-token --free --label \"Test Token\" --pin " + Pin + " --so-pin 5678");
                if (linked) Run("ln", "-sf " + SoftHsm + " " + ModuleLink);

                var keys = TestCa.NewKeyPair();
                // The certificate began 300 days ago and ends at notAfter, so the caller's
                // days-left decides whether it is in its last validity month (20 is, 45 is not).
                var certificate = server.Ca.Issue("CN=Renewal Holder, O=Test Organisation, OU=Tests, C=RO", keys.Public, DateTime.UtcNow.AddDays(-300), notAfter);
                var key = (RsaPrivateCrtKeyParameters)keys.Private;
                // The private key and the certificate share CKA_ID "old", which is how a key is
                // paired with its certificate on the token.
                WithSession(session =>
                {
                    var f = session.Factories.ObjectAttributeFactory;
                    byte[] id = { (byte)'o', (byte)'l', (byte)'d' };
                    // CKA_PRIVATE true makes the key visible only in a logged-in session.
                    session.CreateObject(new List<IObjectAttribute> { f.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY), f.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
                        f.Create(CKA.CKA_TOKEN, true), f.Create(CKA.CKA_PRIVATE, true), f.Create(CKA.CKA_SIGN, true), f.Create(CKA.CKA_ID, id),
                        f.Create(CKA.CKA_MODULUS, key.Modulus.ToByteArrayUnsigned()), f.Create(CKA.CKA_PUBLIC_EXPONENT, key.PublicExponent.ToByteArrayUnsigned()),
                        f.Create(CKA.CKA_PRIVATE_EXPONENT, key.Exponent.ToByteArrayUnsigned()), f.Create(CKA.CKA_PRIME_1, key.P.ToByteArrayUnsigned()),
                        f.Create(CKA.CKA_PRIME_2, key.Q.ToByteArrayUnsigned()), f.Create(CKA.CKA_EXPONENT_1, key.DP.ToByteArrayUnsigned()),
                        f.Create(CKA.CKA_EXPONENT_2, key.DQ.ToByteArrayUnsigned()), f.Create(CKA.CKA_COEFFICIENT, key.QInv.ToByteArrayUnsigned()) });
                    session.CreateObject(new List<IObjectAttribute> { f.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE), f.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                        f.Create(CKA.CKA_TOKEN, true), f.Create(CKA.CKA_ID, id), f.Create(CKA.CKA_LABEL, "Renewal Holder"), f.Create(CKA.CKA_VALUE, certificate.GetEncoded()),
                        f.Create(CKA.CKA_SUBJECT, certificate.SubjectDN.GetEncoded()) });
                });
                TestStore.TrustCa(server);
                // Mono's X509Certificate2.Verify (the "valid only" search of "My") trusts what cert-sync put in its user store
                string pem = Path.Combine(folder, "ca.pem");
                File.WriteAllText(pem, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(server.Ca.Certificate.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
                // Files already trusted are listed first, so Dispose removes only what this
                // cert-sync adds.
                before = Directory.Exists(Trusted) ? Directory.GetFiles(Trusted) : new string[0];
                Run("cert-sync", "--user " + pem);
                InMy = new X509Certificate2(certificate.GetEncoded());
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(InMy);
                }
            }

            /// <summary>Runs body in a logged-in session on the token (the module unloaded after).</summary>
            public static void WithSession(Action<ISession> body)
            {
                var factories = new Pkcs11InteropFactories();
                // PKCS#11 token labels are padded with blanks to 32 bytes, hence the Trim before
                // comparing.
                using (var library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, SoftHsm, AppType.MultiThreaded))
                using (var session = library.GetSlotList(SlotsType.WithTokenPresent).First(s => s.GetTokenInfo().Label.Trim() == "Test Token").OpenSession(SessionType.ReadWrite))
                {
                    // Login is needed to see or create private objects.
                    session.Login(CKU.CKU_USER, Pin);
                    body(session);
                }
            }

            static void Run(string file, string arguments)
            {
                using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // The output is read to its end before waiting, so a full pipe cannot block
                    // the child.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0) throw new Exception(file + " " + arguments + " failed");
                }
            }

            public void Dispose()
            {
                TestStore.Remove(InMy);
                TestStore.Distrust(server);
                if (linked) File.Delete(ModuleLink);
                // a module the program left initialized ends here, before its token folder goes
                new Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Pkcs11InteropFactories(), SoftHsm, AppType.MultiThreaded).Dispose();
                // Only the files cert-sync added for this token are removed.
                foreach (string file in Directory.GetFiles(Trusted).Except(before)) File.Delete(file);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The renewal endpoints of the config pointed at the stand-in (plain HTTP), as a run does
        /// (Mono's WCF reads them once: every test here uses the same port).</summary>
        static void PointRenewalServicesAt(StandInServer server)
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XDocument config = XDocument.Load(path);
            foreach (XElement endpoint in config.Descendants("endpoint"))
                endpoint.SetAttributeValue("address", server.BaseUrl + new Uri(endpoint.Attribute("address").Value).AbsolutePath.TrimStart('/'));
            foreach (XElement security in config.Descendants("security"))
                security.SetAttributeValue("mode", "None");
            // This writes the runner's own config file on disk. RefreshSection makes the next read
            // load the edited sections instead of cached ones.
            config.Save(path);
            ConfigurationManager.RefreshSection("system.serviceModel/client");
            ConfigurationManager.RefreshSection("system.serviceModel/bindings");
        }


        /// <summary>Runs -r: chooses the token's certificate and 1 year, then Request (code null) or Load (with the code); returns the messages shown.</summary>
        static List<string> Renew(string pin, string code)
        {
            var messages = new List<string>();
            Ui.Run(() => Ui.Main("-r"), form =>
            {
                if (form is FCertificate_Renewal renewal)
                {
                    // SoftHSM2 shows the test token and a blank one in a free slot: the user picks the first
                    Ui.Field<ComboBox>(renewal, "cmbDispozitive").SelectedIndex = 1;
                    // Two entries, and index 1 below is the token's certificate.
                    Assert.Equal(2, Ui.Field<ComboBox>(renewal, "cmbCertificate").Items.Count);
                    if (code == null)
                    {
                        // Request asks for a new key pair on the token. Load instead says keys
                        // were already made and only fetches the issued certificate.
                        Ui.Field<CheckBox>(renewal, "chkGenerarePerecheDeChei").Checked = true;
                        Ui.Field<ComboBox>(renewal, "cmbCertificate").SelectedIndex = 1;
                        Ui.Field<ComboBox>(renewal, "cmbValabilitateCertificatReinnoit").SelectedIndex = 1;
                        Ui.Field<CheckBox>(renewal, "chkUserAgreement").Checked = true;
                        Ui.Handler(renewal, "btnSemneaza_Click_1");
                    }
                    else
                    {
                        Ui.Field<CheckBox>(renewal, "chkKeyGenerationHasBeenAlreadyDone").Checked = true;
                        Ui.Handler(renewal, "btnIncarca_Click");
                    }
                    renewal.Close();
                }
                else if (form is FMessage message)
                {
                    string text = Ui.Field<Label>(message, "lblMessage").Text;
                    // Prompts are told apart by their text. Every other message is just answered
                    // and recorded.
                    if (text == Ui.Text("Insert_PIN")) Ui.Field<TextBox>(message, "txtText").Text = pin;
                    if (text == Ui.Text("Insert_Authentication_Code")) Ui.Field<TextBox>(message, "txtText").Text = code;
                    messages.Add(Ui.Answer(message));
                }
            });
            return messages;
        }

        [Fact]
        public void RequestThenLoad_RegistersTheTokenKeysRequest_AndPutsTheIssuedCertificateBesideTheKey()
        {
            var server = new StandInServer(18190, null);
            server.Start();
            try
            {
                PointRenewalServicesAt(server);
                using (new Token(server, DateTime.UtcNow.AddDays(20)))
                {
                    Assert.Equal(Ui.Text("Renewal_Finished"), Renew(Pin, null).Last());
                    StandInServer.RenewalRecord record = server.Renewals.Single();
                    // The request is parsed so its public key can later be matched against the key
                    // left on the token.
                    var request = new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest(record.Request);
                    Assert.Equal("CN=Renewal Holder,O=Test Organisation,OU=Tests,C=RO", record.Issued.SubjectDN.ToString());

                    Assert.Equal(Ui.Text("Import_Finished"), Renew(Pin, server.LastRenewalCode).Last());
                    Token.WithSession(session =>
                    {
                        var f = session.Factories.ObjectAttributeFactory;
                        // The new pair is stored under the KeyId the server recorded, as UTF-8
                        // bytes. Exactly one public key, private key and certificate must carry
                        // it.
                        byte[] id = System.Text.Encoding.UTF8.GetBytes(record.KeyId);
                        var publicKey = session.FindAllObjects(new List<IObjectAttribute> { f.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY), f.Create(CKA.CKA_ID, id) }).Single();
                        var certificate = session.FindAllObjects(new List<IObjectAttribute> { f.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE), f.Create(CKA.CKA_ID, id) }).Single();
                        Assert.Single(session.FindAllObjects(new List<IObjectAttribute> { f.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY), f.Create(CKA.CKA_ID, id) }));
                        byte[] modulus = session.GetAttributeValue(publicKey, new List<CKA> { CKA.CKA_MODULUS })[0].GetValueAsByteArray();
                        byte[] stored = session.GetAttributeValue(certificate, new List<CKA> { CKA.CKA_VALUE })[0].GetValueAsByteArray();
                        Assert.Equal(record.Issued.GetEncoded(), stored);
                        // Sign 1 reads the token's modulus as unsigned, as BouncyCastle holds it.
                        Assert.Equal(((RsaKeyParameters)request.GetPublicKey()).Modulus, new Org.BouncyCastle.Math.BigInteger(1, modulus));
                    });
                }
            }
            finally { server.Stop(); }
        }

        /// <summary>FCertificate_Renewal calls the services from its window thread, which waits in the call:
        /// each call answers (Mono's HTTP client must not wait for that thread).</summary>
        [Fact]
        public void ServiceCalls_FromTheWindowThread_EachAnswer()
        {
            var server = new StandInServer(18190, null);
            server.Start();
            int answered = 0;
            try
            {
                PointRenewalServicesAt(server);
                Ui.Run(() =>
                {
                    // Creating a Form installs the window thread's synchronization context, while
                    // the loop below blocks that thread in each call.
                    using (new Form())   // the window thread's synchronization context
                        for (int i = 0; i < 20; i++)
                        {
                            var client = new EasySign.Online_Renewal_Request_Service.Online_Renewal_Request_ServiceClient();
                            // A hung call then fails in 5 seconds instead of the default timeout.
                            client.InnerChannel.OperationTimeout = TimeSpan.FromSeconds(5);
                            // The value starts as a refusal, so only the server's answer can turn
                            // it into OK.
                            var notifications = EasySign.Online_Renewal_Request_Service.User_Notifications.User_Notification_Request_Refused;
                            if (client.CheckIfRenewalRequestForCertificateIsNew(ref notifications) && notifications == EasySign.Online_Renewal_Request_Service.User_Notifications.User_Notification_OK) answered++;
                        }
                }, form => { });
            }
            finally { server.Stop(); }
            // Checked after the server stops. All 20 must answer, because a single hang shows the
            // thread-wait problem.
            Assert.Equal(20, answered);
        }

        [Theory]
        [InlineData(45, Pin, null, "Certificate_Not_In_Last_Validity_Month")]
        [InlineData(20, "9999", null, "General_Error")]
        [InlineData(20, Pin, "00000000", "User_Notification_Invalid_Code")]
        [InlineData(20, Pin, null, "User_Notification_Request_Refused", true)]
        public void EachRefusal_GivesItsMessage_AndNothingIsIssued(int daysLeft, string pin, string code, string message, bool otherCa = false)
        {
            var server = new StandInServer(18190, null);
            server.Start();
            // otherCa: the token's certificate is of another (trusted) CA, whose renewal service this is not
            var issuer = otherCa ? new StandInServer(18191, null) : server;
            if (otherCa) issuer.Start();
            try
            {
                // The endpoints point at server, never at issuer.
                PointRenewalServicesAt(server);
                using (new Token(issuer, DateTime.UtcNow.AddDays(daysLeft)))
                    Assert.Equal(Ui.Text(message), Renew(pin, code).Last());
                // No refusal may leave a renewal recorded on the server.
                Assert.Empty(server.Renewals);
            }
            finally
            {
                server.Stop();
                if (otherCa) issuer.Stop();
            }
        }
    }
}
