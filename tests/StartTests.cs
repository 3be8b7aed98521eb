/*
 * xUnit tests that start the program with flags such as -a, -l and -v and check what its forms and
 * messages show. StartTests writes License.xml and License.p7m into the per-user application data
 * folder, runs About, and compares the licence text it shows or the files it installs. Each
 * licence test deletes both files before and after, so no licence state carries from one test to
 * the next. StartMenuTests checks the start menu's tabs, hint, child process and refusal, the
 * update offer served by a local StandInServer, the agreement picture, and the messages for wrong
 * command lines. Both classes are in the "UI" collection, and xUnit never runs tests of one
 * collection in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Jobs 1-4 and 14: the start menu, the licence check, About, the agreement, the command line.</summary>
    [Collection("UI")]
    public class StartTests
    {
        /// <summary>
        /// Application.LocalUserAppDataPath creates the folder when it is read, so RemoveLicence
        /// can run even before any licence was written; File.Delete does nothing for a file that is
        /// not there.
        /// </summary>
        static string LicenceFolder => Application.LocalUserAppDataPath;

        /// <summary>What About shows of the licence after the start's check of the files in place.</summary>
        static string AboutLicenceText()
        {
            // Stays null, and is returned as null, if the callback is never reached.
            string text = null;
            Ui.Run(() => Ui.Main("-a"), form =>
            {
                text = Ui.Field<TextBox>(form, "txtLicenta").Text;
                form.Close();
            });
            return text;
        }

        /// <summary>
        /// Overwrites any pair left from earlier; the p7m is written as raw bytes, so a case can
        /// put a CMS structure or anything else there.
        /// </summary>
        static void PutLicence(string xml, byte[] p7m)
        {
            File.WriteAllText(Path.Combine(LicenceFolder, "License.xml"), xml);
            File.WriteAllBytes(Path.Combine(LicenceFolder, "License.p7m"), p7m);
        }

        static void RemoveLicence()
        {
            File.Delete(Path.Combine(LicenceFolder, "License.xml"));
            File.Delete(Path.Combine(LicenceFolder, "License.p7m"));
        }

        /// <summary>
        /// LicenceHash hashes this after a DataSet round trip, so only that re-serialised form
        /// matches, not this string as written.
        /// </summary>
        const string LicenceXml = "<NewDataSet><LICENSE><CUI>1A7E5000000000002</CUI></LICENSE><PERSOANA><PRENUME>Ana</PRENUME><NUME>Test</NUME><EMAIL>ana@example.org</EMAIL></PERSOANA></NewDataSet>";

        /// <summary>The hash the check expects inside License.p7m: SHA-1 of the licence as the program reads it.</summary>
        static string LicenceHash()
        {
            // ReadXml then GetXml rewrites the document in the DataSet's layout, and XmlDocument
            // without PreserveWhitespace drops the indentation, so InnerXml is a compact text
            // whose SHA-1 is returned.
            var data = new System.Data.DataSet();
            data.ReadXml(new StringReader(LicenceXml));
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(data.GetXml());
            return CApplication.SHA1Hash(xml.InnerXml);
        }

        /// <summary>
        /// Each case builds one bad pair: missing has no files; not signed puts the bare ASCII hash
        /// where CMS is expected; other content signs 0000 instead of the hash; other signer signs
        /// the right hash with a self-signed TestPki certificate.
        /// </summary>
        [Theory]
        [InlineData("missing", "License_Missing")]
        [InlineData("not signed", "Signature_Invalid_LicenseP7M")]
        [InlineData("other content", "Invalid_LicenseP7M")]
        [InlineData("other signer", "Signature_Invalid_LicenseP7M")]
        public void LicenceCheck_RefusesEachBadPair_AndAboutShowsWhy(string pair, string message)
        {
            // Made for every case, but only the last two cases use it.
            var signer = new TestPki("CN=Test Signer, O=Test Organisation");
            RemoveLicence();
            if (pair == "not signed") PutLicence(LicenceXml, Encoding.ASCII.GetBytes(LicenceHash()));
            if (pair == "other content") PutLicence(LicenceXml, signer.SignCms(Encoding.ASCII.GetBytes("0000")));
            if (pair == "other signer") PutLicence(LicenceXml, signer.SignCms(Encoding.ASCII.GetBytes(LicenceHash())));
            try
            {
                // Expected text is Unlicensed, a CRLF, then the case's message; the finally
                // removes the pair even when this fails.
                Assert.Equal(Ui.Text("Unlicensed") + "\r\n" + Ui.Text(message), AboutLicenceText());
            }
            finally { RemoveLicence(); }
        }

        [Fact]
        public void About_InstallsTheTwoChosenLicenceFiles()
        {
            RemoveLicence();
            string folder = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "chosen.xml"), LicenceXml);
            // Three arbitrary bytes, not CMS: the test checks only that the chosen file is copied
            // byte for byte and that the last message is License_Success.
            File.WriteAllBytes(Path.Combine(folder, "chosen.p7m"), new byte[] { 1, 2, 3 });
            // Holds each message's text in order; its count also tells the callback which
            // open-file dialog is showing.
            var answers = new System.Collections.Generic.List<string>();
            try
            {
                Ui.Run(() => Ui.Main("-a"), form =>
                {
                    if (form is FAbout) { Ui.Handler(form, "llbILicenta_LinkClicked"); form.Close(); }
                    else if (form is FMessage)
                    {
                        answers.Add(Ui.Answer(form));
                    }
                    else
                    {
                        // Mono's open-file dialog: type the chosen file's name and press Open.
                        var about = Application.OpenForms.OfType<FAbout>().Single();
                        // After exactly one message the XML dialog is open and gets chosen.xml; at
                        // any other count the p7m dialog gets chosen.p7m.
                        var dialog = Ui.Field<FileDialog>(about, answers.Count == 1 ? "ofdOpenXML" : "ofdOpen");
                        Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = Path.Combine(folder, answers.Count == 1 ? "chosen.xml" : "chosen.p7m");
                        Ui.Field<Button>(dialog, "openSaveButton").PerformClick();
                    }
                });
                // Both files must land in LicenceFolder under the fixed names, whatever names were
                // chosen.
                Assert.Equal(LicenceXml, File.ReadAllText(Path.Combine(LicenceFolder, "License.xml")));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(LicenceFolder, "License.p7m")));
                Assert.Equal(Ui.Text("License_Success"), answers.Last());
            }
            finally { RemoveLicence(); Directory.Delete(folder, true); }
        }
    }
}
namespace EasySign.Tests
{
    [Collection("UI")]
    public class StartMenuTests
    {
        /// <summary>The EasySign.exe processes this test process started, by id with their command lines (Mono shows them as "mono EasySign.exe ...").</summary>
        static System.Collections.Generic.Dictionary<int, string> EasySignProcesses()
        {
            // Keyed by the id taken from each /proc folder's name; a folder that is not a process,
            // or a process that ends while it is read, throws and is skipped by the empty catch.
            var started = new System.Collections.Generic.Dictionary<int, string>();
            foreach (string folder in Directory.GetDirectories("/proc"))
                try
                {
                    // stat: "pid (name) state ppid ..."
                    string[] stat = File.ReadAllText(folder + "/stat").Split(')').Last().Trim().Split(' ');
                    string command = File.ReadAllText(folder + "/cmdline").Replace('\0', ' ').Trim();
                    // Splitting at the last ')' skips the name, which may hold spaces, so stat[0]
                    // is the state and stat[1] the parent id: "42 (mono) S 7 ..." gives parent 7.
                    // cmdline's NUL separators become spaces for the EndsWith checks.
                    if (int.Parse(stat[1]) == Process.GetCurrentProcess().Id && command.Contains("EasySign.exe")) started[int.Parse(Path.GetFileName(folder))] = command;
                }
                catch { }
            return started;
        }

        /// <summary>
        /// A licence set holding a LICENTA_SUPLIMENTARA row for EasySign Robotic, the case in which
        /// FStart must show a third tab.
        /// </summary>
        static ApplicationData Robotic()
        {
            var data = new ApplicationData(true);
            data.DSLicense.ReadXml(new StringReader("<NewDataSet><LICENTA_SUPLIMENTARA><APLICATIE>EasySign Robotic</APLICATIE></LICENTA_SUPLIMENTARA></NewDataSet>"));
            return data;
        }

        [Fact]
        public void StartMenu_HidesAutomatedTabWithoutRoboticRow_TilesStartTheirSwitch_HintsAndRefusal()
        {
            string refusal = null, hint = null;
            int pages = 0;
            System.Collections.Generic.Dictionary<int, string> started = null;
            // the update check asks the stand-in, which has no feed
            var server = new StandInServer(18080, null);
            server.Start();
            // With no feed served there is no update message, so the only message expected is the
            // bulk-sign refusal.
            Properties.Settings.Default["Update_Feed_URL"] = server.BaseUrl + "release.xml";
            Ui.Run(() => Ui.Main(), form =>
            {
                // A message form comes to the same callback; it is taken as the refusal, and
                // return keeps the menu steps below off it.
                if (form is FMessage) { refusal = Ui.Answer(form); return; }
                pages = Ui.Field<TabControl>(form, "Tab_Control_Actiuni").TabPages.Count;
                Ui.Handler(form, "pcbS_MouseEnter");
                hint = Ui.Field<StatusBar>(form, "stbMain").Panels[0].Text.Trim();
                Ui.Handler(form, "pcbV_Click");
                // Waits up to 50 × 100 ms, 5 seconds, for a child whose command line ends in
                // EasySign.exe -v, then takes one snapshot.
                for (int i = 0; i < 50 && !EasySignProcesses().Values.Any(c => c.EndsWith("EasySign.exe -v")); i++) Thread.Sleep(100);
                started = EasySignProcesses();
                Ui.Handler(form, "pcb_BulkSign_Click");
                form.Close();
            });
            server.Stop();
            // Children are killed before any assertion, so a failing test leaves no EasySign.exe
            // running; errors for processes already gone are ignored.
            foreach (int id in EasySignProcesses().Keys)
                try { Process.GetProcessById(id).Kill(); } catch { }
            Assert.Equal(2, pages);
            Assert.Equal(Ui.Text("stbMain_Sign"), hint);
            Assert.Contains(started.Values, c => c.EndsWith("EasySign.exe -v"));
            Assert.Equal(Ui.Text("Robotic_License"), refusal);

            // FStart is built directly with the Robotic data and disposed at once after its tabs
            // are counted; the callback has nothing to do.
            Ui.Run(() => { using (var menu = new FStart(Robotic())) pages = Ui.Field<TabControl>(menu, "Tab_Control_Actiuni").TabPages.Count; }, form => { });
            Assert.Equal(3, pages);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UpdateCheck_OffersOnlyANewerVersion(bool newer)
        {
            // Serves either a far higher version or the running assembly's own, so only the first
            // may bring an offer.
            var server = new StandInServer(18081, newer ? "99.0.0.0" : typeof(CMain).Assembly.GetName().Version.ToString());
            server.Start();
            Properties.Settings.Default["Update_Feed_URL"] = server.BaseUrl + "release.xml";
            string offer = null;
            try
            {
                Ui.Run(() => Ui.Main(), form =>
                {
                    if (form is FMessage) { offer = Ui.Answer(form, yes: false); return; }
                    // The menu closes after 3 seconds, leaving the update check that long to show
                    // its message; an offer arriving later would be read as null.
                    var close = new System.Windows.Forms.Timer { Interval = 3000 };
                    close.Tick += (s, e) => { close.Stop(); form.Close(); };
                    close.Start();
                });
            }
            finally { server.Stop(); }
            Assert.Equal(newer ? string.Format(Ui.Text("Update_Available"), "99.0.0.0") : null, offer);
        }

        [Fact]
        public void LicenceAgreement_ShowsTheAgreementImage()
        {
            System.Drawing.Bitmap shown = null;
            // The picture is copied into a new Bitmap before the form closes, so its pixels stay
            // readable afterwards.
            Ui.Run(() => Ui.Main("-l"), form => { shown = new System.Drawing.Bitmap(Ui.Field<PictureBox>(form, "pcbLicenta").Image); form.Close(); });
            // a picture of the agreement the program ships: its page's shape, with its text in the upper part
            var page = new iTextSharp.text.pdf.PdfReader(Path.Combine(Application.StartupPath, "Application Files", "Acord_EN.pdf")).GetPageSize(1);
            // Height-to-width ratios must agree to 2 decimals: an 842×595 point page gives 1.415,
            // which a picture 849 high and 600 wide matches.
            Assert.Equal(page.Height / page.Width, (float)shown.Height / shown.Width, 2);
            // Indices 0 to Width×Height/4 − 1, read row by row, cover the top quarter of the rows,
            // rows 0 to 49 for a 100×200 picture; one pixel darker than 0.5 there passes.
            Assert.Contains(Enumerable.Range(0, shown.Width * shown.Height / 4), i => shown.GetPixel(i % shown.Width, i / shown.Width).GetBrightness() < 0.5);
        }

        [Theory]
        [InlineData("App_called_wrong", new[] { "-x", "a", "b", "c", "d" })]
        [InlineData("App_called_wrong", new[] { "-x", "a" })]
        [InlineData("SourceFile_Not_found", new[] { "/nonexistent/file.txt" })]
        [InlineData("SourceFile_Not_found", new[] { "-v", "/nonexistent/file.p7m" })]
        [InlineData("Source_File_Extension", new[] { "-v", "plain.txt", "out.txt" })]
        [InlineData(null, new[] { "-h" })]
        public void CommandLine_WrongUseGivesItsMessage(string key, string[] arguments)
        {
            string message = null;
            string folder = Path.Combine(Path.GetTempPath(), "arguments-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "plain.txt"), "plain");
            // Only plain.txt and out.txt move into the temporary folder, where plain.txt exists
            // and out.txt is never created; the /nonexistent paths stay unfound.
            arguments = arguments.Select(a => a == "plain.txt" || a == "out.txt" ? Path.Combine(folder, a) : a).ToArray();
            try { Ui.Run(() => Ui.Main(arguments), form => message = Ui.Answer(form)); }
            finally { Directory.Delete(folder, true); }
            // For -h the expected message is the literal text here rather than a resource string.
            Assert.Equal(key == null ? "q ; - )" : Ui.Text(key), message);
        }
    }
}
