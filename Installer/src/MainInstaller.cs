/*
 * Windows Forms installer window that lets the user choose up to four setup steps: certificates, a
 * card-reader driver with its follow-up installers, documentation, and the installEasySign
 * package. It runs each chosen step through cmd.exe, reg.exe, msiexec or the local-machine
 * certificate stores, and records the steps still pending in setup.ini next to the executable. On
 * Load it sets up a log4net file log, picks Romanian or English strings from embedded resources,
 * and restores the check boxes from setup.ini if that file exists. Clicking install walks the
 * checked boxes in a fixed order; each step resets the shared exitCode, runs its processes
 * synchronously, and on success clears its own box and rewrites setup.ini from the boxes still
 * checked. When no box is left checked afterwards the window reports success and exits, so a rerun
 * after a partial failure offers only the unfinished steps.
 */
using Installer.Properties;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace Installer
{
    /// <summary>
    /// Holds both the UI and all install logic; every step runs on the UI thread, so the window
    /// does not repaint while a child process is running.
    /// </summary>
    public class MainInstaller : Form
    {

        /// <summary>
        /// Set in Load from Limba and read by Load and installBtn_Click for every caption and
        /// message box text; it stays null until Load runs.
        /// </summary>
        protected ResourceManager res_man;
        /// <summary>
        /// Culture passed to each GetString call, either "ro" or "en", matching the resource set
        /// chosen in Load.
        /// </summary>
        protected CultureInfo cul;

        /// <summary>
        /// Selects the branch in installDriver; a value matching none of its case labels installs
        /// nothing, leaves exitCode as it was and keeps the driver box checked.
        /// </summary>
        public string Dispozitiv;
        /// <summary>
        /// Compared case-insensitively with "ro" in Load, and any other value selects English; a
        /// null value throws inside Load's try.
        /// </summary>
        public string Limba;

        /// <summary>
        /// Compared exactly with "x86"; every other value, including "X86" or null, selects the
        /// _x64 package settings.
        /// </summary>
        public string Platforma;
        /// <summary>
        /// Filled by GetOSVersion in Load; installDriver only ever compares it with "WinXP".
        /// </summary>
        public string Sistem;
        /// <summary>
        /// Static, set in Load to the executable's folder with a trailing backslash; every package,
        /// certificate and setup.ini path is appended to it directly.
        /// </summary>
        public static string CaleSetup;
        /// <summary>
        /// Shared result of the latest step: each install method sets it to -1 first, then to the
        /// last process exit code it saw, and installBtn_Click logs it after each step.
        /// </summary>
        public int exitCode = -1;

        /// <summary>
        /// Null until Load configures log4net, so every member that logs assumes Load has already
        /// run.
        /// </summary>
        protected ILog log = null;

        #region WinForm Designer Generated Code

        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Button installBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// The four option boxes double as the installer's progress record: a step clears its box
        /// on success, and setup.ini is rewritten from whatever remains checked.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxEasySign;
        private System.Windows.Forms.CheckBox checkBoxDocumentatie;
        private System.Windows.Forms.CheckBox checkBoxDrivere;
        private System.Windows.Forms.CheckBox checkBoxCertificate;
        private System.Windows.Forms.ProgressBar progressBar1;

        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Exceptions from building the controls are only shown, so the object is still created
        /// even if the form is incomplete; the three arguments are stored without checks.
        /// </summary>
        public MainInstaller(string device, string language, string platforma)
        {
            try
            {
                InitializeComponent();
                Dispozitiv = device;
                Limba = language;
                Platforma = platforma;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void MainInstaller_Load(object sender, EventArgs e)
        {
            try
            {
                // Order matters here: the OS label, CaleSetup and the log must be set before
                // anything is logged, and the resource set must be chosen before captions are
                // read.
                Sistem = GetOSVersion();

                // Application.StartupPath has no trailing separator, so one is added here for the
                // plain concatenations used everywhere else.
                CaleSetup = Application.StartupPath + "\\";

                log4netConfiguration(CaleSetup);
                log = LogManager.GetLogger(typeof(MainInstaller));
                // The leading newline separates successive runs inside the same log file.
                log.Info(Environment.NewLine + "Installer started. OS: " + Environment.OSVersion + ". Installer version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ".");

                //import resources
                if (Limba.ToLower().Equals("ro"))
                {
                    // A missing resource set throws into the catch below, while a key missing from
                    // the set yields null from GetString, which empties that caption.
                    res_man = new ResourceManager("Installer.Resources.ro", typeof(MainInstaller).Assembly);
                    cul = CultureInfo.CreateSpecificCulture("ro");
                }
                else
                {
                    res_man = new ResourceManager("Installer.Resources.en", typeof(MainInstaller).Assembly);
                    cul = CultureInfo.CreateSpecificCulture("en");
                }

                checkBoxCertificate.Text = res_man.GetString("installCertificate", this.cul);
                checkBoxDrivere.Text = res_man.GetString("installDrivere", this.cul);
                checkBoxDocumentatie.Text = res_man.GetString("installDocs", this.cul);
                checkBoxEasySign.Text = res_man.GetString("installES", this.cul);
                installBtn.Text = res_man.GetString("btnInstall", this.cul);
                cancelBtn.Text = res_man.GetString("btnCancel", this.cul);
                groupBox1.Text = res_man.GetString("groupBoxText", this.cul);

                //load last setup file.
                string iniFile = CaleSetup + "\\setup.ini";
                // Without setup.ini the designer defaults stay in effect, with all four boxes
                // checked. With it, only the options named in the file end up checked: a file
                // holding "Driver\nEasySign" leaves certificates and documentation unchecked. An
                // empty file unchecks everything, so pressing install then shows the nothing-to-do
                // message.
                if (File.Exists(iniFile))
                {
                    //all check boxes unchecked
                    checkBoxCertificate.Checked = false;
                    checkBoxDrivere.Checked = false;
                    checkBoxDocumentatie.Checked = false;
                    checkBoxEasySign.Checked = false;
                    
                    // Each option is matched by substring on any line, and the file is read once
                    // per option; the keywords are the ones GetInitInformation writes.
                    if (File.ReadLines(iniFile).Any(line => line.Contains("Certificate")))
                        checkBoxCertificate.Checked = true;
                    if (File.ReadLines(iniFile).Any(line => line.Contains("Driver")))
                        checkBoxDrivere.Checked = true;
                    if (File.ReadLines(iniFile).Any(line => line.Contains("Documentation")))
                        checkBoxDocumentatie.Checked = true;
                    if (File.ReadLines(iniFile).Any(line => line.Contains("EasySign")))
                        checkBoxEasySign.Checked = true;
                }
            }
            catch (Exception ex)
            {
                // Errors here only show a message; the form stays open with whatever captions and
                // box states were set before the failure.
                MessageBox.Show(ex.Message);
                log.Error(ex);
            }
        }

        /// <summary>
        /// Sends all log4net output through the root logger to Installer.log in the given folder,
        /// one line per entry with timestamp, thread, left-padded level, logger name and message.
        /// ActivateOptions must run after the layout and file name are set and before Configure, so
        /// the file is opened with those settings.
        /// </summary>
        public void log4netConfiguration(string LogDirectory)
        {
            FileAppender appender = new FileAppender(new PatternLayout(@"%d [%t]%-5p %c - %m%n"), LogDirectory + "\\Installer.log");
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }

        //run a cmd command
        public int runCmd(string cmd)
        {
            // Starts cmd.exe hidden with the given argument string and blocks until it exits,
            // returning its exit code; with a "/c" argument that is the exit code of the command
            // cmd ran. Callers quote the path themselves: with CaleSetup "C:\Kit\" and a setting
            // "a.msi" the argument is /c msiexec /passive /i "C:\Kit\a.msi".
            using (Process p = new Process())
            {
                ProcessStartInfo pCmd = new ProcessStartInfo();
                pCmd.WindowStyle = ProcessWindowStyle.Hidden;
                pCmd.FileName = "cmd.exe";
                pCmd.Arguments = cmd;
                p.StartInfo = pCmd;
                p.Start();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        //run a reg command
        public int runReg(string cmd)
        {
            // Same pattern as runCmd, but reg.exe is launched directly, so the argument string is
            // reg's own command line and not a /c string.
            using (Process p = new Process())
            {
                ProcessStartInfo pCmd = new ProcessStartInfo();
                pCmd.WindowStyle = ProcessWindowStyle.Hidden;
                pCmd.FileName = "reg.exe";
                pCmd.Arguments = cmd;
                p.StartInfo = pCmd;
                p.Start();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        //install CA certificates in the ROOT store and CSP certificates in the CA store
        public void installCertificates()
        {
            try
            {
                // deleteChecked starts true and is passed by reference to every installCertificate
                // call. Any single certificate that fails to add turns it false, which keeps the
                // certificate box checked and setup.ini untouched, so the step is offered again.
                bool deleteChecked = true;
                exitCode = -1;

                // create store for CA
                X509Store store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                // The machine-wide intermediate CA store is filled first, then the Root store;
                // both are opened for writing before any certificate is added.
                store.Open(OpenFlags.ReadWrite);

                // install certificates
                installCertificate(store, CaleSetup + Installer.Properties.Settings.Default.Certificate3, ref deleteChecked);
                installCertificate(store, CaleSetup + Installer.Properties.Settings.Default.Certificate7, ref deleteChecked);

                // done
                store.Close();

                // create store for RootCA
                X509Store store1 = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store1.Open(OpenFlags.ReadWrite);

                // install certificates
                installCertificate(store1, CaleSetup + Installer.Properties.Settings.Default.Certificate1, ref deleteChecked);
                installCertificate(store1, CaleSetup + Installer.Properties.Settings.Default.Certificate4, ref deleteChecked);
                installCertificate(store1, CaleSetup + Installer.Properties.Settings.Default.Certificate6, ref deleteChecked);

                // done
                store1.Close();
                // Reached only when every certificate file loaded; individual add failures still
                // end with exitCode 0 and show up only through deleteChecked.
                exitCode = 0;

                //certificates install were by default succesfull, only if no error when isntall de ini file is deleted 
                if (deleteChecked)
                {
                    checkBoxCertificate.Checked = false;
                    writeToIniFile(GetInitInformation());
                }
            }
            catch (Exception certEx)
            {
                // An exception here skips every certificate after the failing one, leaves the box
                // checked and does not rewrite setup.ini.
                log.Error("Certificates installation failed.", certEx);
                exitCode = -1;
            }
        }

        //check witch reader driver to install
        public void installDriver(string dispozitiv)
        {
            string cmd;
            string reg;
            // Branches on the Dispozitiv field. Each branch builds a quoted msiexec /passive
            // command and picks the package setting by Platforma; exit codes 0 and 1641 both count
            // as success, which clears the driver box and rewrites setup.ini. The first three
            // cases then call installSCUK, and the sixth calls installIDProtectClient, outside
            // their try blocks. Those calls therefore run even when the driver itself failed, and
            // their exitCode replaces the driver's before installBtn_Click logs it.
            switch (Dispozitiv)
            {
                case "egate":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c msiexec /passive /i \"";
                        cmd = cmd + CaleSetup;
                        // Only the "WinXP" label from GetOSVersion takes the XP package with no
                        // registry step; every other label, including "Unknown", takes the else
                        // branch.
                        if (Sistem.Equals("WinXP"))
                        {
                            cmd = cmd + Installer.Properties.Settings.Default.InstallEgate_XP + "\"";
                        }
                        else
                        {
                            if (Platforma == "x86")
                                cmd = cmd + Installer.Properties.Settings.Default.InstallEgate + "\"";
                            else
                                cmd = cmd + Installer.Properties.Settings.Default.InstallEgate_x64 + "\"";

                            // Before the driver package runs, a value named by the package's full
                            // path is added under the AppCompatFlags Layers key with data
                            // "VISTARTM RUNASADMIN"; /f overwrites an existing value without
                            // prompting.
                            reg = @"ADD ""HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers"" /v """;
                            if (Platforma == "x86")
                                reg = reg + CaleSetup + Installer.Properties.Settings.Default.InstallEgate + "\"";
                            else
                                reg = reg + CaleSetup + Installer.Properties.Settings.Default.InstallEgate_x64 + "\"";

                            reg = reg + " /t REG_SZ /d \"VISTARTM RUNASADMIN\" /f";
                            exitCode = runReg(reg);
                            if (exitCode != 0)
                            {
                                log.Error("Error when setting VISTA Compatibility Mode for SchlumbergerSema e-gate driver! Exit code: " + exitCode + ".");
                                // A failed reg call throws to reach the catch, which skips the
                                // package install and resets exitCode to -1; the log entry above
                                // already carries the detail.
                                throw new Exception("");
                            }
                        }
                        exitCode = runCmd(cmd);
                        if (exitCode == 0 || exitCode == 1641)
                        {
                            checkBoxDrivere.Checked = false;
                            writeToIniFile(GetInitInformation());
                        }
                        else
                        {
                            log.Error("Error when installing SchlumbergerSema e-gate driver! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception egateEx)
                    {
                        log.Error("SchlumbergerSema e-gate driver installation failed. ", egateEx);
                        exitCode = -1;
                    }
                    // Runs after the try, so it also runs when the driver failed, and its own
                    // success alone can clear the driver box.
                    installSCUK();
                    break;

                case "gempluspckey":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c msiexec /passive /i \"";
                        cmd = cmd + CaleSetup;
                        if (Platforma == "x86")
                            cmd = cmd + Installer.Properties.Settings.Default.InstallGemalto + "\"";
                        else
                            cmd = cmd + Installer.Properties.Settings.Default.InstallGemalto_x64 + "\"";

                        exitCode = runCmd(cmd);
                        if (exitCode == 0 || exitCode == 1641)
                        {
                            checkBoxDrivere.Checked = false;
                            writeToIniFile(GetInitInformation());
                        }
                        else
                        {
                            log.Error("Error when installing Gemalto Gemplus PCKey driver! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception pckeyEx)
                    {
                        log.Error("Gemalto Gemplus PCKey driver installation failed. ", pckeyEx);
                        exitCode = -1;
                    }
                    installSCUK();
                    break;

                case "acr":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c msiexec /passive /i \"";
                        cmd = cmd + CaleSetup;
                        if (Platforma == "x86")
                            cmd = cmd + Installer.Properties.Settings.Default.InstallACR + "\"";
                        else
                            cmd = cmd + Installer.Properties.Settings.Default.InstallACR_x64 + "\"";

                        exitCode = runCmd(cmd);
                        if (exitCode == 0 || exitCode == 1641)
                        {
                            checkBoxDrivere.Checked = false;
                            writeToIniFile(GetInitInformation());
                        }
                        else
                        {
                            log.Error("Error when installing ACR38 driver! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception acrEx)
                    {
                        log.Error("ACR38 driver installation failed. ", acrEx);
                        exitCode = -1;
                    }
                    installSCUK();
                    break;

                // Unlike the first three cases, this case and the next run no follow-up installer
                // after their own package.
                case "etoken":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c msiexec /passive /i \"";
                        cmd = cmd + CaleSetup;
                        if (Platforma == "x86")
                            cmd = cmd + Installer.Properties.Settings.Default.InstallEtoken + "\"";
                        else
                            cmd = cmd + Installer.Properties.Settings.Default.InstallEtoken_x64 + "\"";

                        exitCode = runCmd(cmd);
                        if (exitCode == 0 || exitCode == 1641)
                        {
                            checkBoxDrivere.Checked = false;
                            writeToIniFile(GetInitInformation());
                        }
                        else
                        {
                            log.Error("Error when installing PKIClient! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception etokenEx)
                    {
                        log.Error("PKIClient installation failed.", etokenEx);
                        exitCode = -1;
                    }
                    break;

                case "safenet":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c msiexec /passive /i \"";
                        cmd = cmd + CaleSetup;
                        if (Platforma == "x86")
                            cmd = cmd + Installer.Properties.Settings.Default.InstallSafeNet + "\"";
                        else
                            cmd = cmd + Installer.Properties.Settings.Default.InstallSafeNet_x64 + "\"";

                        exitCode = runCmd(cmd);
                        if (exitCode == 0 || exitCode == 1641)
                        {
                            checkBoxDrivere.Checked = false;
                            writeToIniFile(GetInitInformation());
                        }
                        else
                        {
                            log.Error("Error when installing SafeNet Client! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception safenetEx)
                    {
                        log.Error("SafeNet Client installation failed.", safenetEx);
                        exitCode = -1;
                    }
                    break;

                // Two stages: the packaged file is run through cmd with -y, and only a 0 exit from
                // it leads to the msiexec install. A non-zero first exit is logged as an
                // uncompress failure and leaves the box checked.
                case "asedrive":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c \""; ;
                        cmd = cmd + CaleSetup;
                        if (Platforma == "x86")
                            cmd = cmd + Installer.Properties.Settings.Default.ASEDrive + "\" -y";
                        else
                            cmd = cmd + Installer.Properties.Settings.Default.ASEDrive_x64 + "\" -y";

                        exitCode = runCmd(cmd);
                        if (exitCode == 0)
                        {
                            cmd = "/c msiexec /passive /i \"";
                            cmd = cmd + CaleSetup;
                            if (Platforma == "x86")
                                cmd = cmd + Installer.Properties.Settings.Default.InstallASEDrive + "\"";
                            else
                                cmd = cmd + Installer.Properties.Settings.Default.InstallASEDrive_x64 + "\"";

                            exitCode = runCmd(cmd);
                            if (exitCode == 0 || exitCode == 1641)
                            {
                                checkBoxDrivere.Checked = false;
                                writeToIniFile(GetInitInformation());
                            }
                            else
                            {
                                log.Error("Error when installing Athena ASEDrive IIIe USB driver! Exit code: " + exitCode + ".");
                            }
                        }
                        else
                        {
                            log.Error("Error when uncompressing Athena ASEDrive IIIe USB driver! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception athenaEx)
                    {
                        log.Error("Athena ASEDrive IIIe USB driver installation failed. ", athenaEx);
                        exitCode = -1;
                    }
                    // Runs whatever happened above and replaces exitCode with its own result.
                    installIDProtectClient();
                    break;

                // Performs the same two stages as installIDProtectClient inline, without calling
                // it, and nothing runs after them.
                case "nxpkey":
                    try
                    {
                        exitCode = -1;
                        cmd = "/c \""; ;
                        cmd = cmd + CaleSetup;
                        cmd = cmd + Installer.Properties.Settings.Default.IDProtectClient + "\" -y";

                        exitCode = runCmd(cmd);
                        if (exitCode == 0)
                        {
                            cmd = "/c msiexec /passive /i \"";
                            cmd = cmd + CaleSetup;
                            if (Platforma == "x86")
                                cmd = cmd + Installer.Properties.Settings.Default.InstalIDProtectClient + "\"";
                            else
                                cmd = cmd + Installer.Properties.Settings.Default.InstalIDProtectClient_x64 + "\"";
                            exitCode = runCmd(cmd);
                            if (exitCode == 0 || exitCode == 1641)
                            {
                                checkBoxDrivere.Checked = false;
                                writeToIniFile(GetInitInformation());
                            }
                            else
                            {
                                log.Error("Error when installing Athena IDProtect Client! Exit code: " + exitCode + ".");
                            }
                        }
                        else
                        {
                            log.Error("Error when uncompressing Athena IDProtect Client! Exit code: " + exitCode + ".");
                        }
                    }
                    catch (Exception nxpEx)
                    {
                        log.Error("Athena IDProtect Client installation failed.", nxpEx);
                        exitCode = -1;
                    }
                    break;
            }
        }

        //install the smart card middleware used by the card readers
        private void installSCUK()
        {
            // Three chained stages, each started only when the previous one succeeded. First the
            // SCUK file is run with -y and must exit 0, then the InstallIIScript package runs,
            // then the InstallSCUK package with a CONFIGFILE property. The msiexec stages accept 0
            // or 1641. A failure logs the stage that broke but does not re-check the driver box if
            // the driver step had already cleared it.
            try
            {
                exitCode = -1;
                string cmd = "/c \"";
                cmd = cmd + CaleSetup;
                cmd = cmd + Installer.Properties.Settings.Default.SCUK + "\" -y";

                exitCode = runCmd(cmd);
                if (exitCode == 0)
                {
                    cmd = "/c msiexec /passive /i \"";
                    cmd = cmd + CaleSetup;
                    cmd = cmd + Installer.Properties.Settings.Default.InstallIIScript + "\"";
                    exitCode = runCmd(cmd);
                    if (exitCode == 0 || exitCode == 1641)
                    {
                        cmd = "/c msiexec /passive /i \"";
                        cmd = cmd + CaleSetup;
                        cmd = cmd + Installer.Properties.Settings.Default.InstallSCUK + "\"";
                        // The config path is quoted on its own so that a CaleSetup containing
                        // spaces still forms a single property value.
                        cmd = cmd + " CONFIGFILE=\"" + CaleSetup + Installer.Properties.Settings.Default.SCUKConfig + "\"";
                        exitCode = runCmd(cmd);
                        if (exitCode == 0 || exitCode == 1641)
                        {
                            checkBoxDrivere.Checked = false;
                            writeToIniFile(GetInitInformation());
                        }
                        else
                        {
                            log.Error("Error when installing SCUK! Exit code: " + exitCode + ".");
                        }
                    }
                    else
                    {
                        log.Error("Error when installing ISScript! Exit code: " + exitCode + ".");
                    }
                }
                else
                {
                    log.Error("Error when uncompressing SCUK! Exit code: " + exitCode + ".");
                }
            }
            catch (Exception scukEx)
            {
                log.Error("SCUK installation failed.", scukEx);
                exitCode = -1;
            }
        }

        //install the card middleware used by the Athena reader
        private void installIDProtectClient()
        {
            try
            {
                // Same run-then-msiexec chain as the last two stages of the sixth driver case,
                // with the msiexec package chosen by Platforma; success clears the driver box.
                exitCode = -1;
                string cmd = "/c \"";
                cmd = cmd + CaleSetup;
                cmd = cmd + Installer.Properties.Settings.Default.IDProtectClient + "\" -y";

                exitCode = runCmd(cmd);
                if (exitCode == 0)
                {
                    cmd = "/c msiexec /passive /i \"";
                    cmd = cmd + CaleSetup;
                    if (Platforma == "x86")
                        cmd = cmd + Installer.Properties.Settings.Default.InstalIDProtectClient + "\"";
                    else
                        cmd = cmd + Installer.Properties.Settings.Default.InstalIDProtectClient_x64 + "\"";
                    exitCode = runCmd(cmd);
                    if (exitCode == 0 || exitCode == 1641)
                    {
                        checkBoxDrivere.Checked = false;
                        writeToIniFile(GetInitInformation());
                    }
                    else
                    {
                        log.Error("Error when installing Athena IDProtect Client! Exit code: " + exitCode + ".");
                    }
                }
                else
                {
                    log.Error("Error when uncompressing Athena IDProtect Client! Exit code: " + exitCode + ".");
                }
            }
            catch (Exception idProtectEx)
            {
                log.Error("Athena IDProtect Client installation failed.", idProtectEx);
                exitCode = -1;
            }
        }

        //install documentation on client
        public void installDocumentatie()
        {
            try
            {
                exitCode = -1;
                string cmd = "/c msiexec /passive /i \"";
                cmd = cmd + CaleSetup;
                if (Platforma == "x86")
                {
                    cmd = cmd + Installer.Properties.Settings.Default.InstallDocs + "\"";
                }
                else
                {
                    cmd = cmd + Installer.Properties.Settings.Default.InstallDocs_x64 + "\"";
                }
                exitCode = runCmd(cmd);
                // Unlike the other msiexec steps, only exit code 0 counts as success here; 1641
                // leaves the documentation box checked and pending in setup.ini.
                if (exitCode == 0)
                {
                    checkBoxDocumentatie.Checked = false;
                    writeToIniFile(GetInitInformation());
                }
            }
            catch (Exception docEx)
            {
                log.Error("Documentation installation failed.", docEx);
                exitCode = -1;
            }
        }

        //install EasySign on client
        public void installEasySign()
        {
            try
            {
                exitCode = -1;
                // The package is started directly by cmd /c rather than through msiexec, so the
                // exit code tested is the launched program's own; 0 and 1641 are both accepted.
                string cmd = "/c \"";
                cmd = cmd + CaleSetup;
                cmd = cmd + Installer.Properties.Settings.Default.InstallEasySign + "\"";
                exitCode = runCmd(cmd);
                if (exitCode == 0 || exitCode == 1641)
                {
                    checkBoxEasySign.Checked = false;
                    writeToIniFile(GetInitInformation());
                }
            }
            catch (Exception easySignEx)
            {
                log.Error("EasySign installation failed.", easySignEx);
                exitCode = -1;
            }
        }

        //prepare the information to be writed in setup.ini file
        public string GetInitInformation()
        {
            // Lists the boxes still checked, one keyword each, in the order Load looks for them;
            // only the last keyword gets no trailing newline. With just the driver and
            // documentation boxes checked the result is "Driver\nDocumentation\n", and with none
            // checked it is an empty string.
            string options = "";
            if (checkBoxCertificate.Checked) options += "Certificate\n";
            if (checkBoxDrivere.Checked) options += "Driver\n";
            if (checkBoxDocumentatie.Checked) options += "Documentation\n";
            if (checkBoxEasySign.Checked) options += "EasySign";

            return options;
        }

        //write to setup.ini file the selected installation options
        public void writeToIniFile(string optiuni)
        {
            // Replaces the whole file each time. An empty options string leaves an empty
            // setup.ini, which on the next Load unchecks all four boxes. IO errors propagate to
            // the calling step's catch after that step has already cleared its box.
            File.WriteAllText(CaleSetup + "setup.ini", optiuni);
        }

        #region Certificate Installation

        public bool certificateAlreadyExist(X509Store store, X509Certificate2 cert)
        {
            // Matches by thumbprint with validOnly true, so a copy already in the store counts
            // only if it also validates; an existing copy that fails validation is treated as
            // absent and passed to store.Add.
            X509Certificate2Collection certificatesList = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, true);
            if (certificatesList.Count > 0)
                return true;
            else
                return false;
        }

        public void installCertificate(X509Store store, string caleCert, ref bool deleteChecked)
        {
            // The file is loaded outside the try, so a missing or unreadable file throws to
            // installCertificates instead of only clearing deleteChecked.
            X509Certificate2 cert1 = new X509Certificate2(X509Certificate.CreateFromCertFile(caleCert));
            log.Info("Install Certificate " + cert1.SubjectName.Name);
            try
            {
                if (certificateAlreadyExist(store, cert1))
                    log.Info("Certificate " + cert1.SubjectName.Name + " already exists in store!");
                else
                    store.Add(cert1);
            }
            catch (Exception certEx)
            {
                log.Error(cert1.SubjectName.Name + " certificate installation failed", certEx);
                // Only this path reports a failure back to the caller; the finished message below
                // is logged either way.
                deleteChecked = false;
            }
            log.Info("Finished " + cert1.SubjectName.Name + " certificate installation!");
        }


        #endregion

        #endregion
        public int getMaximumStatusBar()
        {
            // Counts the checked boxes: before the run this sets the progress bar maximum, and
            // after it the result is the number of steps still pending.
            int count = 0;
            if (checkBoxCertificate.Checked) count++;
            if (checkBoxDocumentatie.Checked) count++;
            if (checkBoxEasySign.Checked) count++;
            if (checkBoxDrivere.Checked) count++;
            return count;
        }
        private void installBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Steps run in a fixed order: certificates, driver, documentation, then
                // installEasySign. Each runs only if its box is checked at that moment, and the
                // bar advances once per attempted step, whether it succeeded or not. With all four
                // checked and only documentation failing, Maximum is 4, the bar reaches 4, the
                // recount gives 1, the error message appears, and setup.ini keeps
                // "Documentation\n".
                progressBar1.Value = 0;
                progressBar1.Maximum = getMaximumStatusBar();
                if (progressBar1.Maximum == 0)
                    MessageBox.Show(this, res_man.GetString("nothingToDo", cul), "DradaVel");
                else
                {
                    if (checkBoxCertificate.Checked)
                    {
                        log.Info("Starting certificates installation...");
                        installCertificates();
                        log.Info("Finished installing the certificates! Exit code: " + exitCode + ".");
                        progressBar1.PerformStep();
                        // Repaints now because the next step blocks the UI thread while its
                        // process runs.
                        this.Refresh();
                    }
                    if (checkBoxDrivere.Checked)
                    {
                        log.Info("Starting  " + Dispozitiv + " driver installation...");
                        installDriver(Dispozitiv);
                        log.Info("Finished installing " + Dispozitiv + " driver! Exit code: " + exitCode + ".");
                        progressBar1.PerformStep();
                        this.Refresh();
                    }
                    if (checkBoxDocumentatie.Checked)
                    {
                        log.Info("Starting documentation installation...");
                        installDocumentatie();
                        log.Info("Finished installing the documentation! Exit code: " + exitCode + ".");
                        progressBar1.PerformStep();
                        this.Refresh();
                    }
                    if (checkBoxEasySign.Checked)
                    {
                        log.Info("Starting EasySign installation...");
                        installEasySign();
                        log.Info("Finished installing EasySign! Exit code: " + exitCode + ".");
                        progressBar1.PerformStep();
                        this.Refresh();
                    }
                    // Zero remaining boxes means every attempted step cleared its box; only then
                    // does the application exit on its own.
                    if (getMaximumStatusBar() == 0)
                    {
                        MessageBox.Show(this, res_man.GetString("endMessage", cul), "DradaVel");
                        Application.Exit();
                    }
                    else
                        MessageBox.Show(this, res_man.GetString("endMessageForErrors", cul), "DradaVel");
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping a step stops the remaining steps; it is shown and logged
                // with its stack.
                MessageBox.Show(ex.Message);
                log.Error(ex.Message, ex);
            }
        }
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // Application.Exit still raises FormClosing, so the finished line is logged, and
            // setup.ini keeps its last contents for the next run.
            Application.Exit();
        }
        private void MainInstaller_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Reached for the cancel button, the window's close box and the exit after a fully
            // successful run.
            log.Info("Installer finished.");
        }

        #region GetOSinfo
        public string GetOSVersion()
        {
            // Maps the platform and the major/minor version numbers to a label. Any combination
            // not listed breaks out of the inner switch and returns "Unknown". Platform Win32NT
            // with version 5.1, for example, returns "WinXP", the only label installDriver acts
            // on.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                    return "Win 3.1";
                case PlatformID.Win32Windows:
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            return "Win95";
                        case 10:
                            return "Win98";
                        case 90:
                            return "WinME";
                    }
                    break;
                case PlatformID.Win32NT:
                    switch (Environment.OSVersion.Version.Major)
                    {
                        case 3:
                            return "NT 3.51";
                        case 4:
                            return "NT 4.0";
                        case 5:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return "Win2000";
                                case 1:
                                    return "WinXP";
                                case 2:
                                    return "Win2003";
                            }
                            break;
                        case 6:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return "Vista/Win2008Server";
                                case 1:
                                    return "Win7/Win2008Server R2";
                                case 2:
                                    return "Win8/Win2012Server";
                                case 3:
                                    return "Win8.1/Win2012Server R2";
                            }
                            break;
                        case 10:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return "Win10/Win2016Server";
                            }
                            break;
                    }
                    break;
                case PlatformID.WinCE:
                    return "Win CE";
            }
            return "Unknown";
        }
        #endregion

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on the Dispose() path, where disposing is true; the base
            // class then releases the window itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainInstaller));
            this.cancelBtn = new System.Windows.Forms.Button();
            this.installBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxEasySign = new System.Windows.Forms.CheckBox();
            this.checkBoxDocumentatie = new System.Windows.Forms.CheckBox();
            this.checkBoxDrivere = new System.Windows.Forms.CheckBox();
            this.checkBoxCertificate = new System.Windows.Forms.CheckBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelBtn
            // 
            this.cancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cancelBtn.Location = new System.Drawing.Point(342, 210);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(112, 27);
            this.cancelBtn.TabIndex = 5;
            this.cancelBtn.Text = "Inchide";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // installBtn
            // 
            this.installBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.installBtn.Location = new System.Drawing.Point(12, 210);
            this.installBtn.Name = "installBtn";
            this.installBtn.Size = new System.Drawing.Size(112, 27);
            this.installBtn.TabIndex = 4;
            this.installBtn.Text = "Instaleaza";
            this.installBtn.UseVisualStyleBackColor = true;
            this.installBtn.Click += new System.EventHandler(this.installBtn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxEasySign);
            this.groupBox1.Controls.Add(this.checkBoxDocumentatie);
            this.groupBox1.Controls.Add(this.checkBoxDrivere);
            this.groupBox1.Controls.Add(this.checkBoxCertificate);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(442, 192);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Optiuni instalare";
            // 
            // checkBoxEasySign
            // 
            this.checkBoxEasySign.AutoSize = true;
            this.checkBoxEasySign.Checked = true;
            this.checkBoxEasySign.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEasySign.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxEasySign.Location = new System.Drawing.Point(7, 167);
            this.checkBoxEasySign.Name = "checkBoxEasySign";
            this.checkBoxEasySign.Size = new System.Drawing.Size(152, 22);
            this.checkBoxEasySign.TabIndex = 3;
            this.checkBoxEasySign.Text = "Instalare Easy Sign";
            this.checkBoxEasySign.UseVisualStyleBackColor = true;
            // 
            // checkBoxDocumentatie
            // 
            this.checkBoxDocumentatie.AutoSize = true;
            this.checkBoxDocumentatie.Checked = true;
            this.checkBoxDocumentatie.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDocumentatie.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxDocumentatie.Location = new System.Drawing.Point(7, 122);
            this.checkBoxDocumentatie.Name = "checkBoxDocumentatie";
            this.checkBoxDocumentatie.Size = new System.Drawing.Size(178, 22);
            this.checkBoxDocumentatie.TabIndex = 2;
            this.checkBoxDocumentatie.Text = "Instalare Documentatie";
            this.checkBoxDocumentatie.UseVisualStyleBackColor = true;
            // 
            // checkBoxDrivere
            // 
            this.checkBoxDrivere.AutoSize = true;
            this.checkBoxDrivere.Checked = true;
            this.checkBoxDrivere.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDrivere.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxDrivere.Location = new System.Drawing.Point(7, 75);
            this.checkBoxDrivere.Name = "checkBoxDrivere";
            this.checkBoxDrivere.Size = new System.Drawing.Size(133, 22);
            this.checkBoxDrivere.TabIndex = 1;
            this.checkBoxDrivere.Text = "Instalare Drivere";
            this.checkBoxDrivere.UseVisualStyleBackColor = true;
            // 
            // checkBoxCertificate
            // 
            this.checkBoxCertificate.AutoSize = true;
            this.checkBoxCertificate.Checked = true;
            this.checkBoxCertificate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCertificate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxCertificate.Location = new System.Drawing.Point(7, 30);
            this.checkBoxCertificate.Name = "checkBoxCertificate";
            this.checkBoxCertificate.Size = new System.Drawing.Size(389, 22);
            this.checkBoxCertificate.TabIndex = 0;
            this.checkBoxCertificate.Text = "Instalare Certificate Autoritate de Certificare DradaVel";
            this.checkBoxCertificate.UseVisualStyleBackColor = true;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 243);
            this.progressBar1.Maximum = 4;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(442, 23);
            this.progressBar1.Step = 1;
            this.progressBar1.TabIndex = 6;
            // 
            // MainInstaller
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(466, 278);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.installBtn);
            this.Controls.Add(this.cancelBtn);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainInstaller";
            this.Text = "DradaVel";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainInstaller_FormClosing);
            this.Load += new System.EventHandler(this.MainInstaller_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
