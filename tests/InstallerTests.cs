using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Installer;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 15: the setup program, with the stand-ins of cmd.exe, msiexec and reg.exe.</summary>
    [Collection("UI")]
    public class InstallerTests
    {
        static readonly string StandIns = Path.Combine(Path.GetDirectoryName(typeof(MainInstaller).Assembly.Location), "standins");

        /// <summary>
        /// A setup folder made by the stand-ins' make-setup in a temp folder, with the stand-ins first
        /// on PATH and their record in the folder.
        /// </summary>
        static string SetupFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid());
            // make-setup is run with sh and given the target folder; a nonzero exit code fails the
            // test at once.
            using (var make = Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(StandIns, "make-setup") + "\" \"" + folder + "\"") { UseShellExecute = false }))
            {
                make.WaitForExit();
                Assert.Equal(0, make.ExitCode);
            }
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(StandIns))
                Environment.SetEnvironmentVariable("PATH", StandIns + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("INSTALLER_RECORD", Path.Combine(folder, "record.txt"));
            return folder;
        }

        /// <summary>Takes away the log the installer starts beside the runner, with its appenders in this process's log4net.</summary>
        static void RemoveLog()
        {
            // The installer adds log4net file appenders to this process's root logger. They are
            // removed and closed first, so that Installer.log is released before the file is
            // deleted.
            var root = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root;
            foreach (var appender in root.Appenders.OfType<log4net.Appender.FileAppender>().Where(a => a.File.EndsWith("Installer.log")).ToList())
            {
                root.RemoveAppender(appender);
                appender.Close();
            }
            // The log sits in Application.StartupPath, the test runner's folder.
            File.Delete(Path.Combine(Application.StartupPath, "Installer.log"));
        }

        static CheckBox Box(Form installer, string name) => Ui.Field<CheckBox>(installer, name);

        /// <summary>
        /// The second test compares the checkbox states in this order.
        /// </summary>
        static readonly string[] Boxes = { "checkBoxCertificate", "checkBoxDrivere", "checkBoxDocumentatie", "checkBoxEasySign" };

        /// <summary>
        /// Starts the window, lets ready change it, presses Install in the setup folder and returns the
        /// end message. Load takes its folder from Application.StartupPath, the test runner's here, so
        /// the installer's own CaleSetup is pointed at the setup folder before Install.
        /// </summary>
        static string Install(string folder, string device, string language, Action<Form> ready)
        {
            string message = null;
            // The x64 architecture argument matches the _x64 package names the record expects.
            Ui.Run(() => Application.Run(new MainInstaller(device, language, "x64")), form =>
            {
                if (form is MainInstaller installer)
                {
                    ready(installer);
                    MainInstaller.CaleSetup = folder + "\\";
                    Ui.Handler(installer, "installBtn_Click");
                    // Install may already have closed the window, and closing a disposed form
                    // would throw.
                    if (!installer.IsDisposed) installer.Close();
                }
                else
                {
                    // Every other form is taken to be the end message box, and its msgbox_text
                    // field is read.
                    message = Ui.Field<string>(form, "msgbox_text");
                    form.Close();
                }
            }, messageBoxes: true);
            return message;
        }

        [Fact]
        public void Install_PutsTheCertificatesInTheMachineStoresAndRunsEveryPackage()
        {
            string folder = SetupFolder();
            // Certificates are loaded in this order so that the first two belong in the
            // intermediate store and the last three in Root, matching the i < 2 tests below.
            var certificates = new[] { 3, 7, 1, 4, 6 }.Select(n => new X509Certificate2(Path.Combine(folder, "Certificate" + n + ".cer"))).ToArray();
            try
            {
                string message = Install(folder, "acr", "ro", installer =>
                {
                    // On a first start, with no setup.ini beside the runner, every box is ticked.
                    Assert.All(Boxes, box => Assert.True(Box(installer, box).Checked));
                    Assert.Equal("Instalare Drivere", Box(installer, "checkBoxDrivere").Text);
                });

                Assert.Equal("Instalarea s-a incheiat cu succes.", message);
                // An empty setup.ini means no step is left for a next start.
                Assert.Equal("", File.ReadAllText(Path.Combine(folder, "setup.ini")));
                Assert.Equal(new[]
                {
                    "msiexec installed " + folder + "/acr_x64.msi",
                    "scuk.exe ran -y",
                    "msiexec installed " + folder + "/isscript.msi",
                    "msiexec installed " + folder + "/scuk.msi CONFIGFILE=" + folder + "/scuk_config.xml",
                    "msiexec installed " + folder + "/docs_x64.msi",
                    "EasySign_Setup.exe ran ",
                }, File.ReadAllLines(Path.Combine(folder, "record.txt")));
                // Each certificate must appear exactly once, by thumbprint, in its local-machine
                // store.
                for (int i = 0; i < certificates.Length; i++)
                    using (var store = new X509Store(i < 2 ? StoreName.CertificateAuthority : StoreName.Root, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, certificates[i].Thumbprint, false));
                    }
            }
            finally
            {
                // Each certificate is removed from the store it was meant to go into, whether or
                // not the asserts passed.
                for (int i = 0; i < certificates.Length; i++)
                    using (var store = new X509Store(i < 2 ? StoreName.CertificateAuthority : StoreName.Root, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(certificates[i]);
                    }
                RemoveLog();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// egate in English, certificates unticked, without the documentation package: the reg.exe
        /// entry and the other packages go in, documentation stays ticked and in setup.ini, and the
        /// next start (setup.ini beside Installer.exe) ticks only it.
        /// </summary>
        [Fact]
        public void Install_WithAPackageMissing_KeepsItsStepForTheNextStart()
        {
            string folder = SetupFolder();
            // The copy made later is deleted in finally so it cannot tick boxes in later tests.
            string nextStart = Path.Combine(Application.StartupPath, "setup.ini");
            try
            {
                // Deleting the documentation package makes its step fail while the others can
                // still run.
                File.Delete(Path.Combine(folder, "docs_x64.msi"));
                string message = Install(folder, "egate", "en", installer => Box(installer, "checkBoxCertificate").Checked = false);

                Assert.Equal("The installation finished with errors. The options not installed are still ticked; press Install to try them again.", message);
                // Only the documentation step is left, written as one line.
                Assert.Equal("Documentation\n", File.ReadAllText(Path.Combine(folder, "setup.ini")));
                string[] record = File.ReadAllLines(Path.Combine(folder, "record.txt"));
                // For this device the first record line is a compatibility-layer entry added
                // through reg for its package, before any package runs.
                Assert.Equal(@"reg added [HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers] """ + folder + @"\egate_x64.msi"" REG_SZ ""VISTARTM RUNASADMIN""", record[0]);
                Assert.Equal("EasySign_Setup.exe ran ", record.Last());
                // The missing package is never handed to msiexec.
                Assert.DoesNotContain(record, line => line.Contains("docs_x64.msi"));

                File.Copy(Path.Combine(folder, "setup.ini"), nextStart, true);
                Ui.Run(() => Application.Run(new MainInstaller("egate", "en", "x64")), form =>
                {
                    // In the order of Boxes, only the documentation box is ticked.
                    Assert.Equal(new[] { false, false, true, false }, Boxes.Select(box => Box(form, box).Checked));
                    form.Close();
                });
            }
            finally
            {
                File.Delete(nextStart);
                RemoveLog();
                Directory.Delete(folder, true);
            }
        }
    }
}
