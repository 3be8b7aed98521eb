using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 10: robotic folder signing (FRobotic through -s_ds and -s_mf), its gate and its error branches.</summary>
    [Collection("UI")]
    public class RoboticTests
    {
        /// <summary>The ApplicationData CMain's gate lets through: licensed, with the Robotic row.</summary>
        static ApplicationData Robotic()
        {
            var data = new ApplicationData(true);
            data.Licensed = true;
            data.DSLicense.ReadXml(new StringReader("<NewDataSet><LICENTA_SUPLIMENTARA><APLICATIE>EasySign Robotic</APLICATIE></LICENTA_SUPLIMENTARA></NewDataSet>"));
            return data;
        }

        /// <summary>Chooses the test signer in the certificate list, as the user picks it.</summary>
        static void ChooseSigner(Form robotic, System.Security.Cryptography.X509Certificates.X509Certificate2 signer)
        {
            var list = Ui.Field<ComboBox>(robotic, "cmbCertificate");
            var store = Ui.Field<SBWinCertStorage.TElWinCertStorage>(robotic, "SystemStore");
            var rows = ((DataTable)list.DataSource).Rows.Cast<DataRow>().ToList();
            list.SelectedIndex = rows.FindIndex(r => (int)r["Value"] >= 0
                && PKCS7.PKCS7_Helper.BytesToHex(store.get_Certificates((int)r["Value"]).SerialNumber).Equals(signer.SerialNumber, StringComparison.OrdinalIgnoreCase));
        }

        static string Folder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "robotic-" + Guid.NewGuid(), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The number of signers, each checked; the last one added carries a time-stamp token.</summary>
        static int VerifiedSigners(byte[] cms)
        {
            var data = new CmsSignedData(cms);
            var signers = data.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
            foreach (var signer in signers)
                Assert.True(signer.Verify(data.GetCertificates().EnumerateMatches(signer.SignerID).Cast<X509Certificate>().Single()));
            Assert.NotNull(signers.Last().UnsignedAttributes?[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken]);
            return signers.Count;
        }

        [Theory]
        [InlineData("-s_ds")]
        [InlineData("-s_mf", "in", "out")]
        public void Unlicensed_RoboticSwitchesAreRefused(params string[] arguments)
        {
            string message = null;
            Ui.Run(() => Ui.Main(arguments), form => message = Ui.Answer(form));
            Assert.Equal(Ui.Text("Robotic_License"), message);
        }

        [Fact]
        public void OneTick_SignsTheTree_CoSignsTheP7m_SendsTheEmptyFileToErrors_ThenTrayAndClose()
        {
            var server = new StandInServer(18170, null);
            server.Start();
            var signer = TestStore.AddSigner(server, "Robotic Signer");
            // the output two levels under the input's parent, outside the input
            string input = Folder("in"), output = Path.Combine(Path.GetDirectoryName(input), "signed", "out");
            Directory.CreateDirectory(output);
            Directory.CreateDirectory(Path.Combine(input, "sub"));
            File.WriteAllText(Path.Combine(input, "sub", "note.txt"), "robotic note");
            File.WriteAllBytes(Path.Combine(input, "signed.p7m"), new TestPki("CN=Earlier Signer, O=Test Organisation").SignCms(Encoding.ASCII.GetBytes("earlier")));
            File.WriteAllBytes(Path.Combine(input, "empty.txt"), new byte[0]);
            using (var pdf = new FileStream(Path.Combine(input, "doc.pdf"), FileMode.Create))
            {
                var document = new iTextSharp.text.Document();
                PdfWriter.GetInstance(document, pdf);
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("robotic"));
                document.Close();
            }
            var settings = Properties.Settings.Default;
            settings.Directory_Seal_Input_Folder = input;
            settings.Directory_Seal_Output_Folder = output;
            settings.Directory_Seal_Time_Period = 240;   // two minutes: beyond the slider's designer range
            settings.Directory_Seal_Cosign = settings.Directory_Seal_Log_Txt = settings.Directory_Seal_Log_Windows_Events = true;
            settings.Directory_Seal_TimeStamp = true;
            string savedServer = settings.Timestamp_Server;
            settings.Timestamp_Server = server.BaseUrl + "tsa";
            settings.Foloseste_Extensia_p7s_Pentru_fisiere_semnate = false;
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(output, "..", "eventlog"));
            string log = Path.Combine(Application.LocalUserAppDataPath, "Logs", "Directory_Seal_Log_" + DateTime.Today.ToString("yyyy-MM-dd-HH-mm-ss") + ".log");
            bool trayShown = false, running = false;
            string trayMessage = null;
            try
            {
                Ui.Run(() => Application.Run(new FRobotic(Robotic())), form =>
                {
                    if (form is FMessage) { trayMessage = Ui.Answer(form); return; }
                    ChooseSigner(form, signer);
                    Ui.Handler(form, "Application_Start_Click");
                    running = Ui.Field<Button>(form, "Application_Stop").Visible;
                    Ui.Handler(form, "Main_Timer_Elapsed");   // the timer's tick
                    Ui.Field<Thread>(form, "Worker").Join();
                    Ui.Handler(form, "Application_Stop_Click");
                    Ui.Handler(form, "Application_Hide_Click");
                    trayShown = Ui.Field<NotifyIcon>(form, "Main_Notify_Icon").Visible && !form.Visible;
                    Ui.Handler(form, "Main_Notify_Icon_DoubleClick");
                    Ui.Handler(form, "btnInchide_Click");
                });
                Assert.True(running, "Stop shown while running; message: " + trayMessage);
                Assert.Empty(Directory.GetFiles(input, "*", SearchOption.AllDirectories));
                Assert.Equal(1, VerifiedSigners(File.ReadAllBytes(Path.Combine(output, "sub", "note.txt.p7m"))));
                Assert.Equal(2, VerifiedSigners(File.ReadAllBytes(Path.Combine(output, "signed.p7m"))));
                var pdfSigned = new PdfReader(Path.Combine(output, "doc.pdf"));
                Assert.True(pdfSigned.AcroFields.VerifySignature(pdfSigned.AcroFields.GetSignatureNames().Cast<string>().Single()).Verify(), "PDF signature verifies");
                Assert.Equal(new byte[0], File.ReadAllBytes(Path.Combine(output, "Errors", "empty.txt")));
                Assert.Equal("Fisierul e gol", File.ReadAllText(Path.Combine(output, "Errors", "empty.txt.error")).Trim());
                var logLines = File.ReadAllLines(log);
                Assert.Equal(3, logLines.Count(l => l.Contains(Ui.Text("Sign_Log")) && l.Contains(Path.GetFileName(Path.GetDirectoryName(input)))));
                Assert.Contains(logLines, l => l.Contains(Ui.Text("File_is_Empty")) && l.Contains("empty.txt"));
                Assert.Contains(new EventLog("Application").Entries.Cast<EventLogEntry>(), e => e.Source == "EasySign Robotic" && e.Message.Contains("note.txt"));
                Assert.Equal(Ui.Text("Move_To_Tray"), trayMessage);
                Assert.True(trayShown, "tray icon instead of the form");
                settings.Reload();
                Assert.Equal(240, settings.Directory_Seal_Time_Period);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                settings.Timestamp_Server = savedServer;
                settings.Save();
                TestStore.Remove(signer);
                server.Stop();
                Directory.Delete(Path.GetDirectoryName(input), true);
            }
        }

        [Theory]
        [InlineData("-s_mf")]
        [InlineData("-s_ds")]
        public void ErrorBranches_EmptyFileInOneBatchClosesTheForm_LostInputFolderStopsTheWork(string mode)
        {
            var server = new StandInServer(18171, null);
            server.Start();
            var signer = TestStore.AddSigner(server, "Robotic Signer");
            string input = Folder("in"), output = Path.Combine(Path.GetDirectoryName(input), "out");
            Directory.CreateDirectory(output);
            File.WriteAllBytes(Path.Combine(input, "empty.txt"), new byte[0]);
            Properties.Settings.Default.Directory_Seal_Input_Folder = input;
            Properties.Settings.Default.Directory_Seal_Output_Folder = output;
            Properties.Settings.Default.Directory_Seal_Time_Period = 240;
            string message = null;
            bool startShown = false;
            try
            {
                Ui.Run(() => Application.Run(mode == "-s_mf" ? new FRobotic(Robotic(), input, output) : new FRobotic(Robotic())), form =>
                {
                    if (form is FMessage) { message = Ui.Answer(form); return; }
                    ChooseSigner(form, signer);
                    Ui.Handler(form, "Application_Start_Click");   // -s_mf: one batch, then the form closes itself
                    if (mode == "-s_mf") return;
                    Directory.Delete(input, true);
                    Ui.Handler(form, "Main_Timer_Elapsed");
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    int ticks = 0;
                    timer.Tick += (s, e) =>
                    {
                        // the batch ends by posting Application_Stop_Click: wait (up to 20 s) for the stopped state it shows
                        startShown = Ui.Field<Button>(form, "Application_Start").Visible;
                        if ((message == null || !startShown) && ++ticks < 100) return;
                        timer.Stop();
                        Ui.Handler(form, "btnInchide_Click");
                    };
                    timer.Start();
                });
                if (mode == "-s_mf")
                {
                    Assert.Null(message);
                    Assert.False(File.Exists(Path.Combine(input, "empty.txt")));
                    Assert.Equal("Fisierul e gol", File.ReadAllText(Path.Combine(output, "Errors", "empty.txt.error")).Trim());
                }
                else
                {
                    Assert.Equal(Ui.Text("Error_InputDirectory_I") + input + Ui.Text("Error_InputDirectory_II"), message);
                    Assert.True(startShown, "Start shown again");
                }
            }
            finally
            {
                TestStore.Remove(signer);
                server.Stop();
                Directory.Delete(Path.GetDirectoryName(input), true);
            }
        }
    }
}
