using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Diagnostics;
using log4net;

namespace EasySign
{
    /// <summary>
    /// Verificarea versiunii noi a aplicatiei. The feed is an XML file whose item gives the
    /// newest version and where to download it:
    /// &lt;item&gt;&lt;version&gt;1.2.3.4&lt;/version&gt;&lt;url&gt;...&lt;/url&gt;&lt;changelog&gt;...&lt;/changelog&gt;&lt;mandatory&gt;false&lt;/mandatory&gt;&lt;/item&gt;
    /// </summary>
    public static class AutoUpdater
    {
        /// <summary>
        /// Reads the feed and, when its version is newer than the running one, asks the user
        /// whether to download it; on Yes the download address is opened. Nothing is shown when
        /// there is no newer version. A feed that cannot be read or understood is thrown to the
        /// caller.
        /// </summary>
        /// <param name="appCastUrl">address of the feed</param>
        /// <param name="logger">log to use; null uses this class's log</param>
        /// <param name="asm">assembly whose version is compared; null uses the entry assembly</param>
        public static void Start(string appCastUrl, ILog logger, Assembly asm)
        {
            ILog log = logger ?? LogManager.GetLogger(typeof(AutoUpdater));
            Assembly Aplicatie = asm ?? Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            XmlDocument Feed = new XmlDocument();
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(appCastUrl);
            Request.Timeout = 15000;
            using (WebResponse Response = Request.GetResponse())
            using (Stream Continut = Response.GetResponseStream())
            {
                Feed.Load(Continut);
            }

            XmlNode Item = Feed.SelectSingleNode("//item");
            XmlNode Nod_Versiune = Item == null ? null : Item.SelectSingleNode("version");
            XmlNode Nod_URL = Item == null ? null : Item.SelectSingleNode("url");
            if (Nod_Versiune == null || Nod_URL == null)
            {
                throw new FormatException("The update feed " + appCastUrl + " has no item with version and url.");
            }

            Version Versiune_Noua = new Version(Nod_Versiune.InnerText.Trim());
            Version Versiune_Curenta = Aplicatie.GetName().Version;
            string URL_Descarcare = Nod_URL.InnerText.Trim();

            // Only a web address is opened, never a local program named by the feed.
            Uri Adresa;
            if (!Uri.TryCreate(URL_Descarcare, UriKind.Absolute, out Adresa) || (Adresa.Scheme != Uri.UriSchemeHttp && Adresa.Scheme != Uri.UriSchemeHttps))
            {
                throw new FormatException("The update feed " + appCastUrl + " gives a download address that is not http(s).");
            }

            log.Info("Update check: running " + Versiune_Curenta + ", feed offers " + Versiune_Noua + ".");

            if (Versiune_Noua <= Versiune_Curenta)
            {
                return;
            }

            ResourceManager rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());
            using (FMessage Mesaj = new FMessage(string.Format(rm.GetString("Update_Available"), Versiune_Noua), "Da/Nu"))
            {
                Mesaj.ShowDialog();
                if (Mesaj.Result)
                {
                    log.Info("Update accepted, opening " + URL_Descarcare + ".");
                    Process.Start(Adresa.AbsoluteUri);
                }
            }
        }
    }
}
