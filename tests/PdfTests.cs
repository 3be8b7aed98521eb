/*
 * Signs small generated PDFs through the PDF signing form and through PKCS7_Helper.SignPDFFile
 * directly. It then reads the signatures back with iTextSharp and BouncyCastle to check the
 * signer, page, position, validity and time-stamp. Tests create a server object, add a signing
 * certificate through TestStore, and change the shared settings for the time-stamp server and
 * logo; they undo all of it in finally. SignWithForm fills the form the way a user would and
 * returns each message shown, answering an overwrite question with the given choice. Signatures
 * turns each signature into one line of text, so a whole document can be checked with one
 * equality.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using SBWinCertStorage;
using EasySign.PKCS7;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 8: signing a PDF (FSign_PDF), and PKCS7_Helper.SignPDFFile as FRobotic uses it.</summary>
    [Collection("UI")]
    public class PdfTests
    {
        /// <summary>
        /// Every test works in its own GUID-named temporary folder.
        /// </summary>
        static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pdf-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A two-page A4 PDF; encrypted with a user password when encrypted.</summary>
        static string TwoPagePdf(string path, bool encrypted = false)
        {
            using (var output = new FileStream(path, FileMode.Create))
            {
                // Two pages let the tests tell the last page from the first.
                var document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(document, output);
                // Encrypted copies get a user password and an owner password, allow printing only,
                // and use 128-bit strength.
                if (encrypted) writer.SetEncryption(Encoding.ASCII.GetBytes("user"), Encoding.ASCII.GetBytes("owner"), PdfWriter.AllowPrinting, PdfWriter.STRENGTH128BITS);
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("First page"));
                document.NewPage();
                document.Add(new iTextSharp.text.Paragraph("Second page"));
                // Closing the document writes out the PDF before the stream is disposed; returning
                // the path lets callers build and use the file in one expression.
                document.Close();
            }
            return path;
        }

        /// <summary>Name, page, lower-left corner and whether it verifies (with its time-stamp, if any) of each signature.</summary>
        static List<string> Signatures(string path)
        {
            var reader = new PdfReader(path);
            var fields = reader.AcroFields;
            var result = fields.GetSignatureNames().Select(name =>
            {
                // GetFieldPositions gives the page, then the lower-left x and y, then the
                // upper-right corner, for each widget; only the first widget's page and lower-left
                // corner are used.
                float[] at = fields.GetFieldPositions(name);
                PdfPkcs7 pkcs7 = fields.VerifySignature(name);
                // A line reads, for example, "Pdf Signer page 2 at 395,0 verifies stamped",
                // starting with the common name of the signing certificate.
                return pkcs7.SigningCertificate.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN)[0] + " page " + at[0] + " at " + at[1] + "," + at[2]
                    + (pkcs7.Verify() ? " verifies" : " fails") + (pkcs7.TimeStampToken == null ? "" : StampsSignature(pkcs7.TimeStampToken, fields.GetSignatureDictionary(name)) ? " stamped" : " bad stamp");
            }).ToList();
            reader.Close();
            return result;
        }

        /// <summary>True when token is a time-stamp of the signature value (RFC 3161 over the CMS signer's signature).</summary>
        static bool StampsSignature(Org.BouncyCastle.Tsp.TimeStampToken token, PdfDictionary signature)
        {
            // The Contents entry of the signature dictionary holds the CMS structure;
            // GetOriginalBytes gives its raw bytes.
            var cms = new Org.BouncyCastle.Cms.CmsSignedData(signature.GetAsString(PdfName.Contents).GetOriginalBytes());
            byte[] value = cms.GetSignerInfos().GetSigners().First().GetSignature();
            // The token's message imprint must equal the SHA-256 of the first signer's signature
            // value, so a token made with another digest also counts as a bad stamp.
            return token.TimeStampInfo.GetMessageImprintDigest().SequenceEqual(Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SHA-256", value));
        }

        /// <summary>Runs FSign_PDF behind the gate on input/output, choosing signer and the time-stamp, pressing Sign; returns the messages.</summary>
        static List<string> SignWithForm(string input, string output, X509Certificate2 signer, bool timestamp, bool overwrite = true)
        {
            // The form is built over licensed data that holds the input and output paths, so no
            // command line is involved.
            var data = new ApplicationData(true);
            data.Licensed = true;
            data.ImputFilePath = input;
            data.OutputFilePath = output;
            var messages = new List<string>();
            Ui.Run(() => Application.Run(new FSign_PDF(data)), form =>
            {
                // Message boxes are answered with the overwrite choice and recorded; every other
                // form is the signing form.
                if (form is FMessage) { messages.Add(Ui.Answer(form, overwrite)); return; }
                var store = Ui.Field<TElWinCertStorage>(form, "SystemStore");
                // The signer's index in the form's own certificate storage is found by comparing
                // raw certificate bytes; First throws if the signer is absent.
                int index = Enumerable.Range(0, store.Count).First(i => store.Certificates[i].CertificateBinary.SequenceEqual(signer.RawData));
                // the row past the blank one (whose Value is 0 too) that holds the signer's store index
                var combo = Ui.Field<ComboBox>(form, "cmbCertificate");
                combo.SelectedIndex = ((DataTable)combo.DataSource).Rows.Cast<DataRow>().ToList().FindIndex(1, r => (int)r["Value"] == index);
                Ui.Field<CheckBox>(form, "chkTimestamp").Checked = timestamp;
                Ui.Handler(form, "btnSemneaza_Click");
                // Signing may already have closed the form, and closing a disposed form would
                // throw.
                if (!form.IsDisposed) form.Close();
            });
            return messages;
        }

        static string JpegLogo(string path)
        {
            // A 90 by 30 bitmap filled with one colour, saved as JPEG, is used as the widget logo.
            using (var image = new Bitmap(90, 30))
            {
                using (var g = Graphics.FromImage(image)) g.Clear(Color.SteelBlue);
                image.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        [Fact]
        public void SignPdf_TwiceBehindTheGate_GivesTwoVerifyingWidgetsOnTheLastPage_TheFirstTimeStampedWithTheLogo_AndAFifthFindsItsPlace()
        {
            // Each test in this file uses its own port: 18130, 18131 or 18132.
            var server = new StandInServer(18130, null);
            server.Start();
            X509Certificate2 signer = TestStore.AddSigner(server, "Pdf Signer");
            // This is the shared settings object the form reads, so changes here reach it without
            // saving.
            var settings = Properties.Settings.Default;
            string saved = settings.Timestamp_Server;
            // Time-stamps are requested from the server's tsa path.
            settings.Timestamp_Server = server.BaseUrl + "tsa";
            string folder = Folder();
            settings.PDFSig_Logo_Is_Used = true;
            settings.PDFSig_Logo_Path = JpegLogo(Path.Combine(folder, "logo.jpg"));
            try
            {
                string input = TwoPagePdf(Path.Combine(folder, "in.pdf"));
                // The first signing uses the time-stamp and the logo; the only message must be the
                // success message.
                Assert.Equal(new[] { Ui.Text("Sign_Signed") }, SignWithForm(input, Path.Combine(folder, "once.pdf"), signer, true));
                // An image subtype in the output shows that the logo was written into the file.
                Assert.Contains("/Subtype/Image", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(folder, "once.pdf"))));
                // The logo is switched off so only the first signature carries it.
                settings.PDFSig_Logo_Is_Used = false;
                Assert.Equal(new[] { Ui.Text("Sign_Signed") }, SignWithForm(Path.Combine(folder, "once.pdf"), Path.Combine(folder, "twice.pdf"), signer, false));

                // the default place is the last page's bottom-right corner (A4 595 wide, widget 200); the second moves off it
                Assert.Equal(new[] { "Pdf Signer page 2 at 395,0 verifies stamped", "Pdf Signer page 2 at 0,0 verifies" }, Signatures(Path.Combine(folder, "twice.pdf")));

                // two more at the same corner fill the bottom row (200,0 then 0,0 again); a fifth ends its search
                var store = new TElWinCertStorage();
                // The user's MY system store gives the certificate object that SignPDFFile takes;
                // the signer is found in it by raw bytes, as in SignWithForm.
                store.SystemStores.Add("MY");
                var certificate = Enumerable.Range(0, store.Count).Select(i => store.Certificates[i]).First(c => c.CertificateBinary.SequenceEqual(signer.RawData));
                // The two direct calls pass the same arguments and differ only in their files;
                // each must return true.
                Assert.True(PKCS7_Helper.SignPDFFile(Path.Combine(folder, "twice.pdf"), Path.Combine(folder, "thrice.pdf"), certificate, false, "", "", "", "", "", 28932, null, false, true, false, false, 60, 200));
                Assert.True(PKCS7_Helper.SignPDFFile(Path.Combine(folder, "thrice.pdf"), Path.Combine(folder, "four.pdf"), certificate, false, "", "", "", "", "", 28932, null, false, true, false, false, 60, 200));
                // The fifth signature goes through the form again, so it uses the form's own
                // placement.
                Assert.Equal(new[] { Ui.Text("Sign_Signed") }, SignWithForm(Path.Combine(folder, "four.pdf"), Path.Combine(folder, "five.pdf"), signer, false));
                // Element 5 of the split is the "x,y" part, since the name has two words: Pdf,
                // Signer, page, 2, at, then x,y.
                Assert.Equal(new[] { "395,0", "0,0", "200,0", "0,0", "0,0" }, Signatures(Path.Combine(folder, "five.pdf")).Select(r => r.Split(' ')[5]));
            }
            finally
            {
                // The logo flag is turned off again even if the test failed while it was on.
                settings.PDFSig_Logo_Is_Used = false;
                settings.Timestamp_Server = saved;
                TestStore.Remove(signer);
                server.Stop();
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData("unlicensed", "Must_Select_Certificate")]
        [InlineData("encrypted", "Sign_Document_Encripted")]
        [InlineData("existing output, overwrite", "Document_Already_Exist_I")]
        public void SignPdf_Refuses_OrAsksBeforeOverwriting(string situation, string message)
        {
            // The server is never started here; it is only passed to TestStore for the signer.
            var server = new StandInServer(18131, null);
            X509Certificate2 signer = TestStore.AddSigner(server, "Pdf Signer");
            string folder = Folder();
            try
            {
                // Only the encrypted case gets a password-protected input.
                string input = TwoPagePdf(Path.Combine(folder, "in.pdf"), situation == "encrypted");
                string output = Path.Combine(folder, "out.pdf");
                List<string> messages;
                if (situation == "unlicensed")
                {
                    messages = new List<string>();
                    // The unlicensed case goes through the -s_pdf entry with the input and output
                    // paths instead of SignWithForm, so the form gets the licence state the
                    // program loads.
                    Ui.Run(() => Ui.Main("-s_pdf", input, output), form =>
                    {
                        if (form is FMessage) { messages.Add(Ui.Answer(form)); return; }
                        // With a single row in the certificate combo no certificate can be chosen,
                        // so pressing Sign must ask for one.
                        Assert.Equal(1, Ui.Field<ComboBox>(form, "cmbCertificate").Items.Count);
                        Assert.EndsWith("in.pdf", Ui.Field<TextBox>(form, "txtInputFile").Text);
                        Assert.EndsWith("out.pdf", Ui.Field<TextBox>(form, "txtOutputFile").Text);
                        Ui.Handler(form, "btnSemneaza_Click");
                        form.Close();
                    });
                }
                else
                {
                    // An existing output forces the overwrite question, which SignWithForm answers
                    // yes.
                    if (situation.StartsWith("existing")) File.WriteAllText(output, "older");
                    messages = SignWithForm(input, output, signer, false);
                }
                // StartsWith allows the shown message to carry more text after the looked-up one.
                Assert.StartsWith(Ui.Text(message), messages[0]);
                if (situation.StartsWith("existing"))
                {
                    // After the yes answer, signing goes ahead and puts the widget at the default
                    // corner of page 2.
                    Assert.Equal(Ui.Text("Sign_Signed"), messages[1]);
                    Assert.Equal(new[] { "Pdf Signer page 2 at 395,0 verifies" }, Signatures(output));
                }
                else
                    Assert.False(File.Exists(output));
            }
            finally
            {
                TestStore.Remove(signer);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SignPDFFile_WithLogo_KeepsAnExistingOutput_DeletesTheInput_AndRefusesAnEncryptedPdf()
        {
            // As above, the server is only needed by TestStore and is not started.
            var server = new StandInServer(18132, null);
            X509Certificate2 signer = TestStore.AddSigner(server, "Robot Signer");
            string folder = Folder();
            try
            {
                string logo = Path.Combine(folder, "logo.jpg");
                // The same one-colour JPEG that JpegLogo makes, built inline.
                using (var image = new Bitmap(90, 30))
                {
                    using (var g = Graphics.FromImage(image)) g.Clear(Color.SteelBlue);
                    image.Save(logo, ImageFormat.Jpeg);
                }
                var store = new TElWinCertStorage();
                store.SystemStores.Add("MY");
                var certificate = Enumerable.Range(0, store.Count).Select(i => store.Certificates[i]).First(c => c.CertificateBinary.SequenceEqual(signer.RawData));

                string input = TwoPagePdf(Path.Combine(folder, "in.pdf"));
                string output = Path.Combine(folder, "out.pdf");
                File.WriteAllText(output, "older");
                // With this set of flags, the call signs with the logo, deletes the input and,
                // finding the output taken, writes to a new name.
                Assert.True(PKCS7_Helper.SignPDFFile(input, output, certificate, false, "", "", "", "", "", 28932, logo, true, false, true, true, 60, 150));

                // The input is gone and the existing output keeps its old text.
                Assert.False(File.Exists(input));
                Assert.Equal("older", File.ReadAllText(output));
                // Single asserts that exactly one out_*.pdf was written.
                string signed = Directory.GetFiles(folder, "out_*.pdf").Single();
                // This widget lands on page 1 at 0,782, not at the last-page corner the form uses.
                Assert.Equal(new[] { "Robot Signer page 1 at 0,782 verifies" }, Signatures(signed));
                Assert.Contains("/Subtype/Image", Encoding.ASCII.GetString(File.ReadAllBytes(signed)));

                string encrypted = TwoPagePdf(Path.Combine(folder, "encrypted.pdf"), true);
                // An encrypted input makes the call throw instead of return false, and the input
                // file is left in place.
                Assert.ThrowsAny<Exception>(() => PKCS7_Helper.SignPDFFile(encrypted, output, certificate, false, "", "", "", "", "", 28932, null, false, true, false, false, 60, 150));
                Assert.True(File.Exists(encrypted));
            }
            finally
            {
                TestStore.Remove(signer);
                Directory.Delete(folder, true);
            }
        }
    }
}
