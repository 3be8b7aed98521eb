using System;
using log4net;
using EasySign.Properties;

namespace EasySign
{
    /// <summary>
    /// Salvarea in setarile utilizatorului a ultimelor valori folosite la semnarea in masa.
    /// </summary>
    public static class Utils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Utils));

        /// <summary>
        /// Remembers the cloud signer (phone number and certificate alias) and the serial number
        /// of the default signing certificate, as given, for the next start.
        /// </summary>
        public static void SaveSignerDetailsInAppConfig(string Numar_Telefon, string Alias, string Serie_Certificat)
        {
            try
            {
                Settings.Default.DefaultPDFSigner_Phone_Number = Numar_Telefon;
                Settings.Default.DefaultPDFSigner_Alias = Alias;
                Settings.Default.DefaultPDFSigner_Cert_SN = Serie_Certificat;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                log.Error("Datele semnatarului nu au putut fi salvate.", ex);
            }
        }

        /// <summary>
        /// Remembers the input and output folders of the bulk signing and whether it time-stamps.
        /// </summary>
        public static void SaveBSDirectoriesInAppConfig(string Director_Intrare, string Director_Iesire, bool Marca_Temporala)
        {
            try
            {
                Settings.Default.Directory_Seal_Input_Folder = Director_Intrare;
                Settings.Default.Directory_Seal_Output_Folder = Director_Iesire;
                Settings.Default.Directory_Seal_TimeStamp = Marca_Temporala;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                log.Error("Directoarele semnarii in masa nu au putut fi salvate.", ex);
            }
        }
    }
}
