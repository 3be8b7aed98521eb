using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 11: bulk cloud signing (FBulkSign through -s_bs) against the stand-in cloud signature service.</summary>
    [Collection("UI")]
    public class BulkSignTests
    {
        /// <summary>
        /// Started once, when the class's static fields are initialised, and kept for all its
        /// tests, so credentials, OTPs and CA state carry over from one test to the next.
        /// </summary>
        static readonly StandInServer Server = StartServer();

        static StandInServer StartServer()
        {
            // The port is fixed at 18180; CloudImportTests starts its own server on 18160, so the
            // two do not collide.
            var server = new StandInServer(18180, null);
            server.Start();
            return server;
        }

        /// <summary>The ApplicationData CMain's gate lets through: licensed, with the Robotic row.</summary>
        static ApplicationData Robotic()
        {
            var data = new ApplicationData(true);
            data.Licensed = true;
            data.DSLicense.ReadXml(new StringReader("<NewDataSet><LICENTA_SUPLIMENTARA><APLICATIE>EasySign Robotic</APLICATIE></LICENTA_SUPLIMENTARA></NewDataSet>"));
            return data;
        }

        /// <summary>An input folder with the PDFs named (paths relative to it) and an empty output folder two levels under its parent.</summary>
        static string[] Folders(params string[] pdfs)
        {
            // The Guid gives each call its own root, so no two calls share files. The tests delete
            // the root through Path.GetDirectoryName(input); for example, root/in is the input and
            // root/signed/out is the output.
            string root = Path.Combine(Path.GetTempPath(), "bulk-" + Guid.NewGuid());
            string input = Path.Combine(root, "in"), output = Path.Combine(root, "signed", "out");
            Directory.CreateDirectory(output);
            foreach (string name in pdfs)
            {
                // A name may carry a subfolder, as "sub/c.pdf" does, so its directory is made
                // first; CreateDirectory does nothing for a directory that already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(input, name)));
                using (var pdf = new FileStream(Path.Combine(input, name), FileMode.Create))
                {
                    var document = new iTextSharp.text.Document();
                    PdfWriter.GetInstance(document, pdf);
                    document.Open();
                    document.Add(new iTextSharp.text.Paragraph("bulk " + name));
                    // Closing the document finishes writing the PDF into the stream before the
                    // using block closes the stream; each file's text names the file.
                    document.Close();
                }
            }
            return new[] { input, output };
        }

        /// <summary>Starts FBulkSign behind the gate with the folders remembered (or handed to it, other folders
        /// remembered), lets act work on the form (after Sign: the password and OTP dialog gets the PIN and otp()),
        /// and closes it once the run is over, unless again starts another; returns the messages shown.</summary>
        static List<string> BulkSign(string input, string output, Action<Form> act, Func<string> otp, bool handed = false, Func<Form, bool> again = null)
        {
            var settings = Properties.Settings.Default;
            settings["CSC_API_Base_URL"] = Server.BaseUrl + "csc/v0/local/";
            // "remembered" lies beside the input under the same root. When the folders are handed
            // to the constructor, the remembered settings point here instead, with an out
            // subfolder, so the remembered folders differ from the handed ones and the run's
            // results show which pair was used.
            string remembered = Path.Combine(Path.GetDirectoryName(input), "remembered");
            if (handed) Directory.CreateDirectory(Path.Combine(remembered, "out"));
            settings.Directory_Seal_Input_Folder = handed ? remembered : input;
            settings.Directory_Seal_Output_Folder = handed ? Path.Combine(remembered, "out") : output;
            settings.Directory_Seal_TimeStamp = false;
            var messages = new List<string>();
            Ui.Run(() => Application.Run(handed ? new FBulkSign(Robotic(), input, output) : new FBulkSign(Robotic())), form =>
            {
                // Every message box is answered and its text appended, so the tests compare the
                // exact order of the messages shown.
                if (form is FMessage) { messages.Add(Ui.Answer(form)); return; }
                if (form is FMessage_Password_OTP)
                {
                    Ui.Field<TextBox>(form, "txtFirstInputText").Text = StandInServer.CloudPin;
                    Ui.Field<TextBox>(form, "txtSecondInputText").Text = otp();
                    Ui.Field<Button>(form, "btnYes").PerformClick();
                    return;
                }
                // The context is installed before act, so a background worker started by act's
                // clicks posts its completion to this form's thread.
                SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                act(form);
                // A Windows Forms timer ticks on the UI thread that owns the form. A tick returns
                // early while Bulk_Sign_Started is true or a message box is still open, because
                // the run's outcome is still being shown.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    if (Ui.Field<bool>(form, "Bulk_Sign_Started") || Application.OpenForms.OfType<FMessage>().Any()) return;
                    // a new run's worker posts its completion to the context it starts with
                    SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                    // If again returns true, it has started another run and the timer keeps
                    // polling; if again is null or returns false, polling stops and the window is
                    // closed through its own close-button handler.
                    if (again != null && again(form)) return;
                    timer.Stop();
                    Ui.Handler(form, "btnInchide_Click");
                };
                timer.Start();
            });
            return messages;
        }

        /// <summary>Posts to the form's thread. Mono's WindowsFormsSynchronizationContext posts to the thread that
        /// made the process's first control (an earlier test's UI thread, gone by now), so the background
        /// worker's completion is posted here instead, as .NET posts it.</summary>
        sealed class FormContext : SynchronizationContext
        {
            readonly Control form;
            public FormContext(Control form) { this.form = form; }
            /// <summary>
            /// Post queues the callback with BeginInvoke and returns at once, whereas Send blocks
            /// in Invoke until the form's thread has run it; both need the form's handle to exist.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { form.BeginInvoke(d, state); }
            public override void Send(SendOrPostCallback d, object state) { form.Invoke(d, state); }
        }

        [Fact]
        public void Unlicensed_BulkSignIsRefused()
        {
            string message = null;
            // Every form shown overwrites message, so the test passes only if the last form is the
            // license refusal; without the licensed Robotic data, -s_bs stops at the gate.
            Ui.Run(() => Ui.Main("-s_bs"), form => message = Ui.Answer(form));
            Assert.Equal(Ui.Text("Robotic_License"), message);
        }

        [Fact]
        public void Sign_SignsTheTreeThroughTheCloud_ThenTheNextStartRemembers_AndAnEmptyFolderIsSaid()
        {
            // Three files, one of them in a subfolder, so the run must cover the whole tree and
            // rebuild the subfolder under the output folder.
            string[] folders = Folders("a.pdf", "b.pdf", Path.Combine("sub", "c.pdf"));
            string input = folders[0], output = folders[1];
            // Clearing the saved phone and alias makes the window start empty, so act types them,
            // and the second run can only show a phone the application saved itself.
            Properties.Settings.Default.DefaultPDFSigner_Phone_Number = Properties.Settings.Default.DefaultPDFSigner_Alias = "";
            string logo = Path.Combine(Path.GetDirectoryName(input), "logo.jpg");
            // A 90x30 JPEG is used as the signature logo, so each signed file must contain an
            // image object.
            using (var image = new System.Drawing.Bitmap(90, 30)) image.Save(logo, System.Drawing.Imaging.ImageFormat.Jpeg);
            Properties.Settings.Default.PDFSig_Logo_Is_Used = true;
            Properties.Settings.Default.PDFSig_Logo_Path = logo;
            // the window's controls are touched only on its own thread
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                var messages = BulkSign(input, output, form =>
                {
                    Ui.Field<TextBox>(form, "txtPhoneNumber").Text = StandInServer.CloudPhone;
                    Ui.Field<TextBox>(form, "txtAlias").Text = StandInServer.CloudAlias;
                    Ui.Handler(form, "btnReincarcaCertificateCloud_Click");
                    Ui.Handler(form, "btnSemneaza_Click");
                }, () => Server.LastOtp);
                // [X] is the number of files signed and [N] the number found: here 3 of 3. In the
                // last test, one unreadable file out of two gives X=1 and N=2.
                Assert.Equal(new[] { Ui.Text("Cloud_Robotic_Success_Message").Replace("[X]", "3").Replace("[N]", "3") }, messages);
                // Only files are checked: every PDF has been moved out of the input tree, but an
                // empty sub directory may still remain.
                Assert.Empty(Directory.GetFiles(input, "*", SearchOption.AllDirectories));
                var cloud = Server.CloudCredentials.Single(c => c.Alias == StandInServer.CloudAlias).Certificate;
                // Cutting the output path and its separator turns each file into a path relative
                // to the output folder, such as "sub/c.pdf", for comparison with the input names.
                var signed = Directory.GetFiles(output, "*", SearchOption.AllDirectories).Select(f => f.Substring(output.Length + 1)).OrderBy(f => f);
                Assert.Equal(new[] { "a.pdf", "b.pdf", Path.Combine("sub", "c.pdf") }, signed);
                foreach (string file in signed)
                {
                    var reader = new PdfReader(Path.Combine(output, file));
                    string name = reader.AcroFields.GetSignatureNames().Cast<string>().Single();
                    Assert.True(reader.AcroFields.VerifySignature(name).Verify());
                    var cms = new CmsSignedData(reader.AcroFields.GetSignatureDictionary(name).GetAsString(PdfName.Contents).GetOriginalBytes());
                    var signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
                    Assert.Equal(cloud, cms.GetCertificates().EnumerateMatches(signer.SignerID).Single());
                    // This is a plain byte search, so it finds the image dictionary only where it
                    // is written uncompressed in the file.
                    Assert.Contains("/Subtype/Image", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(output, file))));
                }
                Properties.Settings.Default.PDFSig_Logo_Is_Used = false;

                // Reload throws away the in-memory values and reads the saved ones, so what the
                // second run shows was saved by the first run and not merely set by this test.
                Properties.Settings.Default.Reload();
                string phone = null, certificate = null, inputShown = null, outputShown = null;
                messages = BulkSign(Properties.Settings.Default.Directory_Seal_Input_Folder, Properties.Settings.Default.Directory_Seal_Output_Folder, form =>
                {
                    phone = Ui.Field<TextBox>(form, "txtPhoneNumber").Text;
                    certificate = Ui.Field<ComboBox>(form, "cmbCertificate").Text;
                    inputShown = Ui.Field<TextBox>(form, "txtImputFile").Text;
                    outputShown = Ui.Field<TextBox>(form, "txtOutputFile").Text;
                    Ui.Handler(form, "btnSemneaza_Click");
                }, () => null);
                Assert.Equal(StandInServer.CloudPhone, phone);
                Assert.StartsWith("Cloud Test Signer (test)", certificate);
                Assert.Equal(new[] { input, output }, new[] { inputShown, outputShown });
                Assert.Equal(new[] { Ui.Text("Error_Cloud_Robotic_Empty_Directory") }, messages);
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                Properties.Settings.Default.PDFSig_Logo_Is_Used = false;
                Directory.Delete(Path.GetDirectoryName(input), true);
            }
        }

        [Fact]
        public void Sign_WithAWrongOtp_StopsWithTheServiceError_AndSignsNothing()
        {
            string[] folders = Folders("a.pdf");
            Properties.Settings.Default.DefaultPDFSigner_Phone_Number = StandInServer.CloudPhone;
            Properties.Settings.Default.DefaultPDFSigner_Alias = StandInServer.CloudAlias;
            try
            {
                var messages = BulkSign(folders[0], folders[1], form => Ui.Handler(form, "btnSemneaza_Click"),
                    () => Server.LastOtp == "000000" ? "000001" : "000000", handed: true);
                // The service's own error text comes first, then a summary of 0 signed out of 1
                // found, and the input PDF stays where it was.
                Assert.Equal(new[] { "Invalid OTP!", Ui.Text("Message_No_Signed_Files").Replace("[X]", "0").Replace("[N]", "1") }, messages);
                Assert.True(File.Exists(Path.Combine(folders[0], "a.pdf")));
                Assert.Empty(Directory.GetFiles(folders[1], "*", SearchOption.AllDirectories));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folders[0]), true);
            }
        }

        /// <summary>A PDF that cannot be read is left in place while the next one is signed; a second run in the
        /// same window, refused by the service, counts no signed file of its own.</summary>
        [Fact]
        public void Sign_SkipsAnUnreadablePdf_AndASecondRunCountsAfresh()
        {
            string[] folders = Folders("b.pdf");
            File.WriteAllText(Path.Combine(folders[0], "a.pdf"), "not a PDF");
            File.SetLastAccessTime(Path.Combine(folders[0], "a.pdf"), DateTime.Now.AddMinutes(-1));
            Properties.Settings.Default.DefaultPDFSigner_Phone_Number = StandInServer.CloudPhone;
            Properties.Settings.Default.DefaultPDFSigner_Alias = StandInServer.CloudAlias;
            int otps = 0;
            bool second = false;
            try
            {
                var messages = BulkSign(folders[0], folders[1], form => Ui.Handler(form, "btnSemneaza_Click"),
                    () => ++otps == 1 ? Server.LastOtp : Server.LastOtp == "000000" ? "000001" : "000000",
                    again: form => { if (second) return false; second = true; Ui.Handler(form, "btnSemneaza_Click"); return true; });
                Assert.Equal(new[]
                {
                    Ui.Text("Cloud_Robotic_Success_Message").Replace("[X]", "1").Replace("[N]", "2"),
                    "Invalid OTP!", Ui.Text("Message_No_Signed_Files").Replace("[X]", "0").Replace("[N]", "1"),
                }, messages);
                Assert.Equal(new[] { "a.pdf" }, Directory.GetFiles(folders[0]).Select(Path.GetFileName));
                var reader = new PdfReader(Path.Combine(folders[1], "b.pdf"));
                Assert.True(reader.AcroFields.VerifySignature(reader.AcroFields.GetSignatureNames().Cast<string>().Single()).Verify());
                Assert.False(File.Exists(Path.Combine(folders[1], "a.pdf")));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folders[0]), true);
            }
        }
    }
}
