/*
 * Tests the program's verify job by writing CMS signatures built with BouncyCastle into a
 * temporary folder, starting the program with "-v" through Ui.Run and Ui.Main, and answering each
 * window it opens. Each test starts its own StandInServer, whose CA issues the signer, trusts that
 * CA in the store, and in finally stops the server and distrusts it again. Set records a setting's
 * first value and Dispose restores it and deletes the folder. WhenVerified waits until the
 * verification is done, then reads the results and closes FVerify, which ends the run so the
 * test's asserts can compare the row, labels and messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Servers;
using Xunit;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using CmsAttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace EasySign.Tests
{
    /// <summary>Job 6: verify a signed file (FVerify), its trust and revocation (CRL, OCSP), the time-stamp view and saving the content.</summary>
    [Collection("UI")]
    public class VerifyTests : IDisposable
    {
        /// <summary>
        /// Written as ASCII bytes and searched for in the encoded signature by the tampering case,
        /// so it must appear verbatim in encapsulated content.
        /// </summary>
        const string Content = "The signed document of the verify tests.";
        // 24 characters or more: the recorded name's attribute needs a long DER length.
        const string RecordedName = "contract-for-the-verify-job.txt";
        /// <summary>
        /// A fresh GUID per test instance keeps files from different tests apart; Dispose deletes
        /// the folder with everything in it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "verify-" + Guid.NewGuid());
        /// <summary>
        /// Original value of each setting changed through Set, keyed by setting name, for Dispose
        /// to put back.
        /// </summary>
        readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        public VerifyTests()
        {
            Directory.CreateDirectory(folder);
            // As a user sets them: CRL from the certificate's address, fetched afresh each time.
            Set("Certificate_Validation_Method_CRL", true);
            Set("Certificate_Validation_Method_OCSP", false);
            Set("Sign_OCSP_Request", false);
            Set("Validate_OCSP_Response", true);
            Set("Force_CRL_Download", "true");
            Set("CRL_Local_Directory", "");
        }

        void Set(string name, object value)
        {
            // Only the first change of a name records the original, so CRL_Local_Directory, set
            // here and again by the "crl folder" case, is still restored to its value from before
            // the test.
            if (!settings.ContainsKey(name)) settings[name] = Properties.Settings.Default[name];
            Properties.Settings.Default[name] = value;
        }

        public void Dispose()
        {
            // Each name is recorded once, so the order of restoring does not matter.
            foreach (var s in settings) Properties.Settings.Default[s.Key] = s.Value;
            Directory.Delete(folder, true);
        }

        /// <summary>A CMS signature of Content by a signer the server's CA issued, recording RecordedName as FSign does, optionally time-stamped.</summary>
        static byte[] Sign(StandInServer server, out X509Certificate signer, bool detached = false, bool timestamp = false, bool expired = false)
        {
            AsymmetricCipherKeyPair keys = TestCa.NewKeyPair();
            // Valid from 12 hours ago; with expired the validity ended an hour ago, otherwise it
            // runs 24*365 hours, so an expired signer still has a signature but is not valid now.
            signer = server.Ca.Issue("CN=Verify Signer, O=Test Organisation, C=RO", keys.Public, DateTime.UtcNow.AddHours(-12), DateTime.UtcNow.AddHours(expired ? -1 : 24 * 365));
            // The value is the UTF-16 bytes of the prefix and name: 40 + 31 characters give 142
            // bytes, above 127, hence the long DER length the RecordedName comment asks for.
            var nameAttribute = new CmsAttribute(new DerObjectIdentifier("1.3.6.1.4.1.311.88.2.2"),
                new DerSet(new DerOctetString(Encoding.Unicode.GetBytes("Easy_Sign_Document_Description?FileName=" + RecordedName))));
            var generator = new CmsSignedDataGenerator();
            // The name attribute goes in the signed attributes, so it is covered by the SHA-256
            // signature; no unsigned attributes are given here.
            generator.AddSigner(keys.Private, signer, CmsSignedGenerator.DigestSha256, new CmsAttributeTable(new Asn1EncodableVector(nameAttribute)), null);
            // The signer's certificate travels inside the signature, so the verifier can build its
            // chain from the trusted CA.
            generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new List<X509Certificate> { signer }));
            // The second argument says whether to encapsulate: a detached signature carries no
            // content, so the program has to ask for the original.
            CmsSignedData data = generator.Generate(new CmsProcessableByteArray(Encoding.ASCII.GetBytes(Content)), !detached);
            if (timestamp)
            {
                // The generator was given one signer, so Single is expected to hold.
                SignerInformation si = data.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
                AsymmetricCipherKeyPair tsaKeys = TestCa.NewKeyPair();
                X509Certificate tsa = server.Ca.Issue("CN=Verify TSA, O=Test Organisation, C=RO", tsaKeys.Public, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1),
                    KeyUsage.DigitalSignature, KeyPurposeID.id_kp_timeStamping);
                // The TSA certificate was issued with digital signature usage and the
                // time-stamping purpose, as a time-stamp authority's certificate needs.
                var tokens = new TimeStampTokenGenerator(tsaKeys.Private, tsa, TspAlgorithms.Sha256, "1.2.3.4");
                tokens.SetCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new List<X509Certificate> { tsa }));
                var requests = new TimeStampRequestGenerator();
                // Asks for the TSA certificate inside the token, which lets the time-stamp view
                // show the TSA's name.
                requests.SetCertReq(true);
                // The imprint is the SHA-256 of the signer's signature value, the data a signature
                // time-stamp covers.
                var request = requests.Generate(TspAlgorithms.Sha256,
                    Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SHA-256", si.GetSignature()));
                TimeStampToken token = tokens.Generate(request, BigInteger.One, DateTime.UtcNow);
                // The token is added as an unsigned attribute, so the signature over the signed
                // attributes stays valid.
                var stamp = new CmsAttribute(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
                    new DerSet(Asn1Object.FromByteArray(token.GetEncoded())));
                // Both Replace calls return new objects; the results are kept, and data is what
                // gets encoded.
                si = SignerInformation.ReplaceUnsignedAttributes(si, new CmsAttributeTable(new Asn1EncodableVector(stamp)));
                data = CmsSignedData.ReplaceSigners(data, new SignerInformationStore(si));
            }
            return data.GetEncoded();
        }

        /// <summary>Once a started verification is done (no window over the form), reads the form with then.</summary>
        static void WhenVerified(Form form, Action<FVerify> then)
        {
            // A Windows Forms timer ticks on the UI thread, where the form's fields can be read.
            var poll = new Timer { Interval = 200 };
            poll.Tick += (s, e) =>
            {
                // Done means the application data's State is empty and FVerify is the only open
                // window; a message or dialog still over it keeps the poll waiting.
                if (Ui.Field<ApplicationData>(form, "_ApplicationData").State != "" || Application.OpenForms.Count > 1) return;
                poll.Stop();
                // Closing the form in finally happens even if then throws, so the program's window
                // loop still ends.
                try { then((FVerify)form); }
                finally { form.Close(); }
            };
            poll.Start();
        }

        static string Row(FVerify form)
        {
            var list = Ui.Field<ListBox>(form, "lsbSemnatari");
            // Trailing spaces are removed so the asserts' $ anchor meets the last column; null
            // means no signer was listed.
            return list.Items.Count == 0 ? null : list.GetItemText(list.Items[0]).TrimEnd();
        }

        /// <summary>
        /// Read through the program's language manager for the current Language setting, so the
        /// asserts match whichever language is set.
        /// </summary>
        static string Yes => Ui.Text("YES");
        static string No => Ui.Text("NO");

        [Fact]
        public void Verify_SignedFile_ShowsTheRow_TheTimeStampView_AndSavesTheContentUnderItsRecordedName()
        {
            var server = new StandInServer(18110, null);
            server.Start();
            TestStore.TrustCa(server);
            // the output's name is also part of its folder's name
            string input = Path.Combine(folder, "signed.p7m"), output = Path.Combine(folder, "reports", "report");
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            // Time-stamped, so the row's second column and the time-stamp view have something to
            // show.
            File.WriteAllBytes(input, Sign(server, out _, timestamp: true));
            string row = null, result = null, saved = null, tsa = null;
            string[] view = null;
            try
            {
                Ui.Run(() => Ui.Main("-v", input, output), form =>
                {
                    if (form is FVerify) WhenVerified(form, verify =>
                    {
                        row = Row(verify);
                        result = Ui.Field<Label>(verify, "lblRVSemnatura").Text;
                        // Called directly: the TSA handler opens the FCertificate time-stamp view,
                        // and the save handler ends in an FMessage whose text becomes saved.
                        Ui.Handler(verify, "btnVCertificat_TSA_Click");
                        Ui.Handler(verify, "btnSalveaza_Click");
                    });
                    else if (form is FCertificate && view == null)
                    {
                        // The first FCertificate is the time-stamp view; the third column of each
                        // row holds its value.
                        view = Ui.Field<ListView>(form, "lsvMain").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
                        // row 09's button, laid over its cell, opens the TSA certificate
                        Button show = Ui.Field<Button>(form, "VizualizareCertificatTSA");
                        // Clicked only when the button sits exactly over row 09's value cell;
                        // otherwise no TSA window opens, tsa stays null and its assert fails.
                        if (show.Enabled && show.Bounds == Ui.Field<ListView>(form, "lsvMain").Items[8].SubItems[2].Bounds) show.PerformClick();
                        form.Close();
                    }
                    else if (form is FCertificate)
                    {
                        // The second FCertificate is the TSA certificate, whose first row holds
                        // its name.
                        tsa = Ui.Field<ListView>(form, "lsvMain").Items[0].SubItems[2].Text;
                        form.Close();
                    }
                    else if (form is FMessage) saved = Ui.Answer(form);
                });
            }
            finally { server.Stop(); TestStore.Distrust(server); }
            // name, time-stamped, signing time, valid now, trusted, not revoked (CRL)
            Assert.StartsWith("Verify Signer", row ?? "(no row; message: " + saved + ")");
            // Columns: name, time-stamped YES, signing date and time, valid now YES, trusted YES,
            // revoked NO.
            Assert.Matches(@"^Verify Signer +" + Yes + @" \d{4}/\d\d/\d\d \d\d:\d\d:\d\d " + Yes + " " + Yes + " " + No + "$", row);
            Assert.Equal(Ui.Text("Signature_Valid"), result);
            // the time-stamp row holds its date, the TSA row the TSA certificate's name
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d$", view[1]);
            Assert.Equal("Verify TSA", view[7]);
            Assert.Equal("Verify TSA", tsa);
            Assert.Equal(Ui.Text("Document_Saved"), saved);
            // The saved name is output, a dot and the recorded name:
            // ".../reports/report.contract-for-the-verify-job.txt".
            Assert.Equal(Content, File.ReadAllText(output + "." + RecordedName));
        }

        /// <summary>After the CA revokes the signer, the row's last column (revoked) says YES, by each way of checking.</summary>
        [Theory]
        [InlineData("crl")]
        [InlineData("crl folder")]
        [InlineData("ocsp")]
        [InlineData("signed ocsp")]
        public void Verify_RevokedSigner_ShowsRevoked(string method)
        {
            var server = new StandInServer(18111, null);
            server.Start();
            TestStore.TrustCa(server);
            string input = Path.Combine(folder, "signed.p7m");
            File.WriteAllBytes(input, Sign(server, out X509Certificate signer));
            // Revoked after signing, so the signature itself is sound and only the revocation
            // check can flag it.
            server.Ca.Revoke(signer.SerialNumber);
            System.Security.Cryptography.X509Certificates.X509Certificate2 requestor = null;
            if (method == "crl folder")
            {
                Directory.CreateDirectory(Path.Combine(folder, "crls", "ca"));
                // The CRL sits in a subfolder of the directory the setting names.
                File.WriteAllBytes(Path.Combine(folder, "crls", "ca", "test.crl"), server.Ca.Crl().GetEncoded());
                Set("CRL_Local_Directory", Path.Combine(folder, "crls"));
                // a cached copy of the CA's CRL would be read first
                File.Delete(Path.Combine(Application.LocalUserAppDataPath, CApplication.SHA1Hash(server.BaseUrl + "ca.crl") + ".crl"));
            }
            // Both OCSP cases turn CRL checking off and OCSP on.
            if (method.EndsWith("ocsp"))
            {
                Set("Certificate_Validation_Method_CRL", false);
                Set("Certificate_Validation_Method_OCSP", true);
            }
            if (method == "signed ocsp")
            {
                Set("Sign_OCSP_Request", true);
                // The requestor's certificate is put in the store to sign OCSP requests, and
                // removed again in finally.
                requestor = TestStore.AddSigner(server, "Ocsp Requestor, E=requestor@example.org");
            }
            string row = null;
            try
            {
                Ui.Run(() => Ui.Main("-v", input), form =>
                {
                    if (form is FVerify) WhenVerified(form, verify => row = Row(verify));
                    else if (form is FCertificateSelector)
                    {
                        var choice = Ui.Field<ComboBox>(form, "cmbCertificate");
                        // First throws when no entry starts with "Ocsp Requestor", which fails the
                        // run instead of signing with another certificate.
                        choice.SelectedIndex = Enumerable.Range(0, choice.Items.Count).First(i => choice.GetItemText(choice.Items[i]).StartsWith("Ocsp Requestor"));
                        Ui.Handler(form, "btnYes_Click");
                    }
                });
            }
            finally
            {
                server.Stop();
                TestStore.Distrust(server);
                if (requestor != null) TestStore.Remove(requestor);
            }
            // The last three columns, valid now, trusted and revoked, all read YES.
            Assert.Matches(" " + Yes + " " + Yes + " " + Yes + "$", row);
            // The server records whether each OCSP request came signed; Single also requires
            // exactly one request.
            if (method.EndsWith("ocsp")) Assert.Equal(method == "signed ocsp", server.OcspRequestsSigned.Single());
        }

        /// <summary>A changed byte gives the invalid result; a detached signature verifies with its original, and without it is not verified;
        /// an expired signer is listed, not valid now.</summary>
        [Theory]
        [InlineData("tampered", "Signature_Invalid")]
        [InlineData("expired signer", "Signature_Valid")]
        [InlineData("detached", "Signature_Valid")]
        [InlineData("detached, no original", "Signature_NotVerified")]
        public void Verify_TamperedOrDetached(string kind, string expected)
        {
            var server = new StandInServer(18112, null);
            server.Start();
            TestStore.TrustCa(server);
            bool detached = kind.StartsWith("detached");
            string input = Path.Combine(folder, detached ? "signed.p7s" : "signed.p7m"), original = Path.Combine(folder, "original.txt");
            byte[] signed = Sign(server, out _, detached, expired: kind == "expired signer");
            if (kind == "tampered")
            {
                // The first offset where Content's bytes occur in the encoding; flipping its low
                // bit turns 'T' (0x54) into 'U' (0x55).
                int at = Enumerable.Range(0, signed.Length).First(i => signed.Skip(i).Take(Content.Length).SequenceEqual(Encoding.ASCII.GetBytes(Content)));
                signed[at] ^= 1;
            }
            File.WriteAllBytes(input, signed);
            // Written for every kind, but only opened when the "detached" case answers the dialog.
            File.WriteAllText(original, Content);
            var messages = new List<string>();
            string result = null, row = null;
            try
            {
                Ui.Run(() => Ui.Main("-v", input), form =>
                {
                    if (form is FVerify) WhenVerified(form, verify =>
                    {
                        result = Ui.Field<Label>(verify, "lblRVSemnatura").Text;
                        row = Row(verify);
                    });
                    else if (form is FMessage) messages.Add(Ui.Answer(form));
                    else
                    {
                        // Mono's open-file dialog asking for the original
                        var dialog = Ui.Field<FileDialog>(Application.OpenForms.OfType<FVerify>().Single(), "ofdChooseSignedFile");
                        // Any other window is taken as the open-file dialog; only "detached"
                        // chooses the original, the other kinds cancel.
                        if (kind == "detached")
                        {
                            Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = original;
                            Ui.Field<Button>(dialog, "openSaveButton").PerformClick();
                        }
                        else Ui.Field<Button>(dialog, "cancelButton").PerformClick();
                    }
                });
            }
            finally { server.Stop(); TestStore.Distrust(server); }
            Assert.Equal(Ui.Text(expected), result);
            // A tampered signature lists the corrupt text in place of the signer's row.
            if (kind == "tampered") Assert.Equal(Ui.Text("Signature_Corrupt"), row);
            if (detached) Assert.Equal(Ui.Text("Sign_Detached_Signature"), messages.First());
            if (kind == "detached") Assert.StartsWith("Verify Signer", row);
            // The second column is NO (not time-stamped) and the fifth NO (not valid now); the
            // messages stand in when no row exists so a failure shows them.
            if (kind == "expired signer") Assert.Matches("^Verify Signer +" + No + @" \S+ \S+ " + No + " ", row ?? string.Join("; ", messages));
            // Exactly these two messages, in this order.
            if (kind == "detached, no original") Assert.Equal(new[] { Ui.Text("Sign_Detached_Signature"), Ui.Text("Verify_OriginalFile_Error") }, messages);
        }

        /// <summary>The same detached signature chosen again, its original's dialog cancelled this time: not verified, whatever the first time chose.</summary>
        [Fact]
        public void Verify_DetachedChosenAgain_OriginalCancelled_IsNotVerified()
        {
            var server = new StandInServer(18113, null);
            server.Start();
            TestStore.TrustCa(server);
            string input = Path.Combine(folder, "signed.p7s"), original = Path.Combine(folder, "original.txt");
            File.WriteAllBytes(input, Sign(server, out _, detached: true));
            File.WriteAllText(original, Content);
            var messages = new List<string>();
            string first = null, again = null;
            try
            {
                Ui.Run(() => Ui.Main("-v", input), form =>
                {
                    if (form is FMessage) messages.Add(Ui.Answer(form));
                    else if (form is FVerify) WhenVerified(form, verify =>
                    {
                        first = Ui.Field<Label>(verify, "lblRVSemnatura").Text;
                        // Both timers are armed before the handler opens the dialogs; they tick
                        // inside the dialogs' modal loops on this thread: the input dialog gets
                        // the same file, the original's dialog is cancelled.
                        Ui.Choose(Ui.Field<FileDialog>(verify, "ofdOpen"), input);
                        Ui.Choose(Ui.Field<FileDialog>(verify, "ofdChooseSignedFile"), null);
                        Ui.Handler(verify, "btnInputFile_Click");
                        // Read after the handler returns, once the second verification has
                        // finished.
                        again = Ui.Field<Label>(verify, "lblRVSemnatura").Text;
                    });
                    else if (first == null)
                    {
                        var dialog = Ui.Field<FileDialog>(Application.OpenForms.OfType<FVerify>().Single(), "ofdChooseSignedFile");
                        Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = original;
                        Ui.Field<Button>(dialog, "openSaveButton").PerformClick();
                    }
                });
            }
            finally { server.Stop(); TestStore.Distrust(server); }
            Assert.Equal(Ui.Text("Signature_Valid"), first);
            Assert.Equal(Ui.Text("Signature_NotVerified"), again);
            // The last message comes from the cancelled original on the second choice.
            Assert.Equal(Ui.Text("Verify_OriginalFile_Error"), messages.Last());
        }
    }
}
