using System;
using log4net;
using Microsoft.Win32;

namespace EasySign.Helpers
{
    /// <summary>
    /// Citiri din registrii Windows.
    /// </summary>
    public static class Registry_Helper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Registry_Helper));

        /// <summary>
        /// True when the key under HKEY_CLASSES_ROOT exists and its value (name "" is the key's
        /// default value) is the given text, compared exactly. A missing key or value, or a key
        /// that cannot be read, gives false.
        /// </summary>
        public static bool CRValueExist(string Cheie, string Nume_Valoare, string Valoare)
        {
            try
            {
                using (RegistryKey Key = Registry.ClassesRoot.OpenSubKey(Cheie, false))
                {
                    if (Key == null)
                    {
                        return false;
                    }

                    object Continut = Key.GetValue(Nume_Valoare);
                    return Continut != null && string.Equals(Continut.ToString(), Valoare, StringComparison.Ordinal);
                }
            }
            catch (Exception ex)
            {
                log.Error("Cheia HKCR\\" + Cheie + " nu a putut fi citita.", ex);
                return false;
            }
        }
    }
}
