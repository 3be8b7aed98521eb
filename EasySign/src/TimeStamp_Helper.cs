using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Security.Cryptography;
using log4net;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.X509;

namespace EasySign
{
    /// <summary>
    /// Marcarea temporala RFC 3161: cererea catre serverul de marca temporala, citirea si
    /// salvarea raspunsului.
    /// </summary>
    public static class TimeStamp_Helper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TimeStamp_Helper));

        /// <summary>
        /// SHA-256 of the file's contents, the digest that is sent for time-stamping.
        /// </summary>
        public static byte[] ComputeHash(string Cale_Fisier)
        {
            using (FileStream Fisier = new FileStream(Cale_Fisier, FileMode.Open, FileAccess.Read))
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Fisier);
            }
        }

        /// <summary>
        /// Asks the time-stamp server for an RFC 3161 token over the given digest and returns the
        /// token (a CMS SignedData, DER). The digest algorithm follows the digest's length: 20
        /// bytes SHA-1, 32 SHA-256, 48 SHA-384, 64 SHA-512. A proxy is used when its host is not
        /// empty; its user name, when not empty, is sent with the password. Every failure (network,
        /// refused request, a reply that does not answer this request or whose signature does not
        /// verify) is thrown to the caller.
        /// </summary>
        public static byte[] TimeStamp(byte[] Hash, string URL, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password)
        {
            string Algoritm;
            switch (Hash == null ? 0 : Hash.Length)
            {
                case 20: Algoritm = OiwObjectIdentifiers.IdSha1.Id; break;
                case 32: Algoritm = NistObjectIdentifiers.IdSha256.Id; break;
                case 48: Algoritm = NistObjectIdentifiers.IdSha384.Id; break;
                case 64: Algoritm = NistObjectIdentifiers.IdSha512.Id; break;
                default: throw new ArgumentException("The digest to time-stamp has an unsupported length.");
            }

            TimeStampRequestGenerator Generator = new TimeStampRequestGenerator();
            Generator.SetCertReq(true);
            BigInteger Nonce = new BigInteger(64, new SecureRandom());
            TimeStampRequest Cerere = Generator.Generate(Algoritm, Hash, Nonce);
            byte[] Cerere_DER = Cerere.GetEncoded();

            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(URL);
            Request.Method = "POST";
            Request.ContentType = "application/timestamp-query";
            Request.ContentLength = Cerere_DER.Length;
            Request.Timeout = 60000;

            if (!string.IsNullOrEmpty(Proxy_IP))
            {
                WebProxy Proxy = new WebProxy(Proxy_IP, int.Parse(Proxy_Port));
                if (!string.IsNullOrEmpty(Proxy_Username))
                {
                    Proxy.Credentials = new NetworkCredential(Proxy_Username, Proxy_Password);
                }
                Request.Proxy = Proxy;
            }

            using (Stream Corp = Request.GetRequestStream())
            {
                Corp.Write(Cerere_DER, 0, Cerere_DER.Length);
            }

            byte[] Raspuns_DER;
            using (HttpWebResponse Response = (HttpWebResponse)Request.GetResponse())
            using (Stream Corp = Response.GetResponseStream())
            using (MemoryStream Memorie = new MemoryStream())
            {
                Corp.CopyTo(Memorie);
                Raspuns_DER = Memorie.ToArray();
            }

            TimeStampResponse Raspuns = new TimeStampResponse(Raspuns_DER);
            if (Raspuns.TimeStampToken == null)
            {
                throw new TspException("The time-stamp server refused the request (status " + Raspuns.Status + "): " + Raspuns.GetStatusString());
            }

            // Checks status, digest, algorithm and nonce against the request.
            Raspuns.Validate(Cerere);

            // The request asked for the server's certificate, so the token carries it; the
            // token's signature is checked with it.
            TimeStampToken Token = Raspuns.TimeStampToken;
            X509Certificate Certificat_TSA = Token.GetCertificates().EnumerateMatches(Token.SignerID).FirstOrDefault();
            if (Certificat_TSA == null)
            {
                throw new TspValidationException("The time-stamp token does not carry the server's certificate.");
            }
            Token.Validate(Certificat_TSA);

            log.Info("Time-stamp obtained from " + URL + ", time " + Token.TimeStampInfo.GenTime.ToString("u") + ".");

            return Token.GetEncoded();
        }

        /// <summary>
        /// Returns the time of a time-stamp token as local time, in the current culture's format
        /// (so Convert.ToDateTime reads it back), or "" when the token cannot be read.
        /// </summary>
        public static string ParseazaCMS(byte[] Token)
        {
            try
            {
                TimeStampToken Marca = new TimeStampToken(new CmsSignedData(Token));
                return Marca.TimeStampInfo.GenTime.ToLocalTime().ToString();
            }
            catch (Exception ex)
            {
                log.Error("Marca temporala nu a putut fi citita.", ex);
                return "";
            }
        }

        /// <summary>
        /// Writes the token to the file. Returns false, after logging, when it cannot be written.
        /// </summary>
        public static bool SalveazaCMS(string Cale_Fisier, byte[] Token)
        {
            try
            {
                File.WriteAllBytes(Cale_Fisier, Token);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Marca temporala nu a putut fi salvata in " + Cale_Fisier, ex);
                return false;
            }
        }
    }
}
