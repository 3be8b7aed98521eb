using System;
using System.Windows.Forms;

namespace Installer
{
    static class Program
    {
        /// <summary>
        /// The setup is started with the device, the language and the platform, in this order, for
        /// example "Installer.exe acr ro x64". MainInstaller only stores them; Load and the install
        /// steps use them.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainInstaller(args[0], args[1], args[2]));
        }
    }
}
