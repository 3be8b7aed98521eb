using System;
using System.IO;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography;
using log4net;
using log4net.Layout;
using log4net.Config;
using log4net.Appender;

namespace EasySign
{
    /// <summary>
    /// Functii comune aplicatiei: limba, jurnalul log4net, hash-uri si mesaje de eroare.
    /// </summary>
    public static class CApplication
    {
        /// <summary>
        /// Cifrele bazei 36, in ordinea valorii lor.
        /// </summary>
        private const string Cifre_B36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Every form configures the log when it loads, so the appender is added only once per
        /// process; otherwise each line would be written once for every form opened.
        /// </summary>
        private static bool Log_Configurat = false;

        private static readonly object Blocare_Log = new object();

        /// <summary>
        /// Returns the manager of the language resources "EasySign.Languages." + language (for
        /// example "EN") embedded in the given assembly.
        /// </summary>
        public static ResourceManager InitializaLanguageManager(string language, Assembly asm)
        {
            return new ResourceManager("EasySign.Languages." + language, asm);
        }

        /// <summary>
        /// Writes the log to EasySign.log in the given folder. Each menu choice runs in its own
        /// process, so the file is opened only while a line is written, letting several
        /// processes share it.
        /// </summary>
        public static void log4netConfiguration(string LogDirectory)
        {
            lock (Blocare_Log)
            {
                if (Log_Configurat)
                {
                    return;
                }

                Directory.CreateDirectory(LogDirectory);

                FileAppender appender = new FileAppender();
                appender.Layout = new PatternLayout(@"%d [%t]%-5p %c - %m%n");
                appender.File = Path.Combine(LogDirectory, "EasySign.log");
                appender.AppendToFile = true;
                appender.LockingModel = new FileAppender.MinimalLock();
                appender.ActivateOptions();
                BasicConfigurator.Configure(appender);

                Log_Configurat = true;
            }
        }

        /// <summary>
        /// SHA-1 of the UTF-8 bytes of the text, as upper-case hex (40 characters).
        /// </summary>
        public static string SHA1Hash(string Text)
        {
            byte[] Hash = SHA1ByteHash(Text);
            StringBuilder sb = new StringBuilder(Hash.Length * 2);

            for (int i = 0; i < Hash.Length; i++)
            {
                sb.Append(Hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// SHA-1 of the UTF-8 bytes of the text (20 bytes).
        /// </summary>
        public static byte[] SHA1ByteHash(string Text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(Text));
            }
        }

        /// <summary>
        /// Reads a base-36 number (digits 0-9 then A-Z, either case). Throws FormatException on
        /// any other character or an empty text.
        /// </summary>
        public static int B36ToInterger(string Valoare)
        {
            if (string.IsNullOrEmpty(Valoare))
            {
                throw new FormatException("Empty base-36 number.");
            }

            int Rezultat = 0;

            foreach (char c in Valoare.ToUpperInvariant())
            {
                int Cifra = Cifre_B36.IndexOf(c);
                if (Cifra < 0)
                {
                    throw new FormatException("Invalid base-36 digit '" + c + "'.");
                }
                Rezultat = checked(Rezultat * 36 + Cifra);
            }

            return Rezultat;
        }

        /// <summary>
        /// Shows the texts of the vector one per line in a standard message box. Empty entries are
        /// left out.
        /// </summary>
        public static DialogResult AfisareMesajVector(string[] Mesaje, MessageBoxButtons Butoane, MessageBoxIcon Icoana, MessageBoxDefaultButton ButonImplicit, MessageBoxOptions Optiuni)
        {
            StringBuilder Text = new StringBuilder();

            if (Mesaje != null)
            {
                foreach (string Mesaj in Mesaje)
                {
                    if (!string.IsNullOrEmpty(Mesaj))
                    {
                        if (Text.Length > 0)
                        {
                            Text.Append(Environment.NewLine);
                        }
                        Text.Append(Mesaj);
                    }
                }
            }

            return MessageBox.Show(Text.ToString(), "EasySign", Butoane, Icoana, ButonImplicit, Optiuni);
        }
    }
}
