/*
 * Drives the configuration form through the Ui helper and checks what it writes to the user
 * settings, to the Explorer context-menu key in the registry and to the time-stamp server setting.
 * Each test takes a Snapshot of the user-scoped settings before changing anything and hands it to
 * Restore at the end, because every test in the process shares one user.config. Configure opens
 * the form, either through the -c entry or a given factory, runs a callback on it and closes it.
 * It also collects the text of every FMessage shown meanwhile, so tests compare the messages in
 * the order they appeared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 9: the configuration form (-c).</summary>
    [Collection("UI")]
    public class ConfigTests
    {
        /// <summary>
        /// Key under HKEY_CLASSES_ROOT that the context-menu option writes. The '*' class makes the
        /// verb apply to files of every type. The cleanup in the context-menu test deletes the
        /// whole EasySign subtree, not just this Command key.
        /// </summary>
        const string ContextMenuKey = "*\\Shell\\EasySign\\Command";

        /// <summary>
        /// Expected default value of that key: the executable in the running application's folder,
        /// called with -s and the clicked file quoted as %1, which Explorer substitutes.
        /// </summary>
        static string ContextMenuCommand => Application.StartupPath + "\\EasySign.exe -s \"%1\"";

        /// <summary>The user settings as they are now; Restore puts them back and saves (the tests' user.config is shared).</summary>
        static Dictionary<string, object> Snapshot() => Properties.Settings.Default.Properties.Cast<System.Configuration.SettingsProperty>()
            .Where(p => p.Attributes[typeof(System.Configuration.UserScopedSettingAttribute)] != null)
            .ToDictionary(p => p.Name, p => Properties.Settings.Default[p.Name]);

        /// <summary>
        /// Each captured value is assigned back and then saved. The form under test has already
        /// saved its changes to disk, so assigning without Save would leave them in the shared
        /// user.config.
        /// </summary>
        static void Restore(Dictionary<string, object> settings)
        {
            foreach (var setting in settings) Properties.Settings.Default[setting.Key] = setting.Value;
            Properties.Settings.Default.Save();
        }

        /// <summary>Opens -c, lets <paramref name="use"/> work the form, and returns the texts of the messages it showed.</summary>
        static List<string> Configure(Action<FConfigurations> use, Func<FConfigurations> start = null)
        {
            var messages = new List<string>();
            // The first delegate starts the message loop: with no factory the real -c entry
            // chooses the form, otherwise Application.Run shows the one the factory builds. The
            // second delegate is handed the forms that appear while it runs.
            Ui.Run(() => { if (start == null) Ui.Main("-c"); else Application.Run(start()); }, form =>
            {
                // The configuration form is closed right after the callback so the loop can end. A
                // message box is answered through Ui.Answer, and the text it returns is recorded.
                if (form is FConfigurations config) { use(config); config.Close(); }
                else if (form is FMessage) messages.Add(Ui.Answer(form));
            });
            return messages;
        }

        [Fact]
        public void Save_KeepsEveryChangedSetting_AndReopeningShowsIt()
        {
            // A fresh temporary folder per run, named from the first eight hex digits of a new
            // GUID, holds the CRL folder and the logo.
            string folder = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string crls = Directory.CreateDirectory(Path.Combine(folder, "crls")).FullName;
            string logo = Path.Combine(folder, "logo.jpg");
            // The chooser only needs an existing file at this path; its content is four fixed
            // bytes.
            File.WriteAllBytes(logo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var settings = Snapshot();
            // Starting with the logo option off lets the test see the logo chooser button go from
            // disabled to enabled when the box is ticked.
            Properties.Settings.Default.PDFSig_Logo_Is_Used = false;
            try
            {
                // Both flags start at the opposite of their expected values, so if the callback
                // never runs, both asserts fail.
                bool chooserWhileUnticked = true, chooserWhileTicked = false;
                var messages = new List<string>();
                Ui.Run(() => Ui.Main("-c"), form =>
                {
                    if (form is FConfigurations config)
                    {
                        Ui.Field<RadioButton>(config, "chkFolosireProxyHTTP").Checked = true;
                        Ui.Field<TextBox>(config, "txtProxyIP").Text = "127.0.0.1";
                        Ui.Field<TextBox>(config, "txtProxyPort").Text = "18149";
                        // SelectedValue takes the short code that the hash setting stores. The
                        // reopened form later reports the same choice through the combo's Text
                        // instead.
                        Ui.Field<ComboBox>(config, "cmbHashAlgorithm").SelectedValue = (short)28929;
                        Ui.Field<CheckBox>(config, "rbUtilizeazaCRL").Checked = false;
                        Ui.Field<CheckBox>(config, "rbUtilizeazaOCSP").Checked = true;
                        Ui.Field<RadioButton>(config, "rbLocalDirectory").Checked = true;
                        // Pressing the local-CRL chooser opens a folder dialog. That dialog
                        // reaches the outer else branch below while this callback is still inside
                        // the handler.
                        Ui.Handler(config, "btnAlegeDirectorLocalCRL_Click");
                        Ui.Field<RadioButton>(config, "rbPrimaPagina").Checked = true;
                        Ui.Field<RadioButton>(config, "rbStanga").Checked = true;
                        Ui.Field<RadioButton>(config, "rbSus").Checked = true;
                        // Read before the logo box is ticked; read again after it is ticked, to
                        // show that the box alone enables the button.
                        chooserWhileUnticked = Ui.Field<Button>(config, "btnAlegeSigla").Enabled;
                        Ui.Field<CheckBox>(config, "chkUseLogoForPDFSig").Checked = true;
                        chooserWhileTicked = Ui.Field<Button>(config, "btnAlegeSigla").Enabled;
                        // The logo chooser opens a file dialog, which the inner else branch
                        // answers with the logo path.
                        Ui.Handler(config, "btnAlegeSigla_Click");
                        // Save is pressed only after both dialogs have filled in their paths.
                        Ui.Handler(config, "btnSemneaza_Click");
                        config.Close();
                    }
                    else if (form is FMessage) messages.Add(Ui.Answer(form));
                    else
                    {
                        // Single also asserts that exactly one configuration form is open while a
                        // dialog is showing.
                        var owner = Application.OpenForms.OfType<FConfigurations>().Single();
                        var folders = Ui.Field<FolderBrowserDialog>(owner, "ofdOpen");
                        // The folder browser keeps its own Form in a field; comparing it with the
                        // new form tells this dialog apart from the file dialog.
                        if (Ui.Field<Form>(folders, "form") == form)
                        {
                            // Mono's folder dialog: the folder chosen in it, then OK.
                            folders.SelectedPath = crls;
                            Ui.Field<Button>(folders, "okButton").PerformClick();
                        }
                        else
                        {
                            // Otherwise the form is the image file dialog: the logo path is typed
                            // into its file-name box and Open is pressed.
                            var files = Ui.Field<FileDialog>(owner, "ofdOpenImagine");
                            Ui.Field<ComboBox>(files, "fileNameComboBox").Text = logo;
                            Ui.Field<Button>(files, "openSaveButton").PerformClick();
                        }
                    }
                });
                // Only the save confirmation may appear; any error message from a dialog or from
                // validation would make this list longer.
                Assert.Equal(new[] { Ui.Text("Option_Saved") }, messages);
                Assert.False(chooserWhileUnticked);
                Assert.True(chooserWhileTicked);
                // What the other forms read: FSign signs with this hash, FSign_PDF places its widget here.
                Assert.Equal((short)28929, Properties.Settings.Default.Signature_Hash_Algorithm);
                // The CRL folder and logo path must be exactly the paths given in the two dialogs.
                Assert.Equal(crls, Properties.Settings.Default.CRL_Local_Directory);
                Assert.Equal(logo, Properties.Settings.Default.PDFSig_Logo_Path);

                var shown = new Dictionary<string, object>();
                // A second run of the form checks that loading it reads back each value saved
                // above.
                Configure(config =>
                {
                    shown["proxy"] = Ui.Field<RadioButton>(config, "chkFolosireProxyHTTP").Checked;
                    shown["port"] = Ui.Field<TextBox>(config, "txtProxyPort").Text;
                    shown["hash"] = Ui.Field<ComboBox>(config, "cmbHashAlgorithm").Text;
                    shown["crl"] = Ui.Field<CheckBox>(config, "rbUtilizeazaCRL").Checked;
                    shown["ocsp"] = Ui.Field<CheckBox>(config, "rbUtilizeazaOCSP").Checked;
                    shown["folder"] = Ui.Field<RadioButton>(config, "rbLocalDirectory").Checked;
                    shown["place"] = Ui.Field<RadioButton>(config, "rbPrimaPagina").Checked && Ui.Field<RadioButton>(config, "rbStanga").Checked && Ui.Field<RadioButton>(config, "rbSus").Checked;
                    shown["logo"] = Ui.Field<TextBox>(config, "txtPDFLogo").Text;
                    shown["chooser"] = Ui.Field<Button>(config, "btnAlegeSigla").Enabled;
                });
                // The pairs join in the order they were added to the dictionary. The logo text box
                // shows the path lower-cased, so the expected text lower-cases it too. The hash
                // combo must show SHA-1 for the code chosen earlier, and "place" is true only when
                // all three position radios are checked.
                Assert.Equal("proxy=True port=18149 hash=SHA-1 crl=False ocsp=True folder=True place=True logo=" + logo.ToLower() + " chooser=True",
                    string.Join(" ", shown.Select(v => v.Key + "=" + v.Value)));
            }
            finally
            {
                // Settings are put back first; then the temporary folder and everything in it is
                // deleted.
                Restore(settings);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ContextMenu_TickingWritesTheExplorerCommand_UntickingRemovesIt()
        {
            bool shownTicked = false;
            // The first run only ticks the box; after it closes, the key must exist with the
            // expected command.
            var messages = Configure(config => Ui.Field<CheckBox>(config, "ckbMC").Checked = true);
            try
            {
                // The null-conditional call makes a missing key give null, so the assert fails
                // instead of throwing.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(ContextMenuKey))
                    Assert.Equal(ContextMenuCommand, key?.GetValue(""));
                // The second run records whether the reopened form shows the box ticked, then
                // unticks it, which must produce the delete message.
                messages.AddRange(Configure(config =>
                {
                    shownTicked = Ui.Field<CheckBox>(config, "ckbMC").Checked;
                    Ui.Field<CheckBox>(config, "ckbMC").Checked = false;
                }));
            }
            finally { Registry.ClassesRoot.OpenSubKey("*\\Shell", true)?.DeleteSubKeyTree("EasySign", false); }
            // These asserts come after the finally, so the registry subtree is already removed
            // whether or not they pass.
            Assert.True(shownTicked);
            Assert.Equal(new[] { Ui.Text("Option_Add_ContextMenu"), Ui.Text("Option_Delete_ContextMenu") }, messages);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TimeStampServer_ChangedOnlyBehindTheLicence_AfterItsTest(bool licensed)
        {
            // Each case gets its own port: 18140 when unlicensed, 18141 when licensed.
            var server = new StandInServer(18140 + (licensed ? 1 : 0), null);
            server.Start();
            string address = server.BaseUrl + "tsa";
            var settings = Snapshot();
            List<string> messages;
            try
            {
                Func<FConfigurations> start = null;
                if (licensed)
                {
                    // Only the licensed case builds the form itself, over data marked licensed.
                    // The unlicensed case goes through -c and gets the licence state the program
                    // loads.
                    var data = new ApplicationData(true);
                    data.Licensed = true;
                    start = () => new FConfigurations(data);
                }
                messages = Configure(config =>
                {
                    Ui.Field<ComboBox>(config, "cmbTSServer").Text = address;
                    // Only the server text is changed before Save is pressed. When licensed, Save
                    // tests the server first, which adds two messages before the confirmation.
                    Ui.Handler(config, "btnSemneaza_Click");
                }, start);
            }
            finally { server.Stop(); }
            // Read before Restore, because Restore puts the snapshot back and would overwrite what
            // the form saved.
            string saved = Properties.Settings.Default.Timestamp_Server;
            Restore(settings);
            if (licensed)
            {
                // Ui.Text turns each message key into its displayed text before the comparison.
                Assert.Equal(new[] { "Option_Timestamp_Test", "Option_TimestampServer_Valid", "Option_Saved" }.Select(Ui.Text), messages);
                Assert.Equal(address, saved);
            }
            else
            {
                Assert.Equal(new[] { "Option_Timestamp_App_Not_Licensed", "Option_Saved" }.Select(Ui.Text), messages);
                // When unlicensed, Save still reports success but leaves the server setting as it
                // was in the snapshot.
                Assert.Equal(settings["Timestamp_Server"], saved);
            }
        }
    }
}
