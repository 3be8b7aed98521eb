// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// the network side of the RFC 3161 time-stamp client (SBHTTPTSPClient over SBHTTPSClient). The request,
// reply and token checks are handed on to BouncyCastle (Org.BouncyCastle.Tsp); the HTTP POST to
// System.Net, through the client's HTTP proxy or web tunnel when one is set.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;

namespace SBHTTPSClient
{
    public partial class TElHTTPSClient
    {
        /// <summary>POSTs Body to Url and returns the reply's body; throws when the server cannot be
        /// reached or answers with an error status. An HTTPS server's certificate is handed to
        /// OnCertificateValidate (cvOk when the system accepts it, else cvInvalid) and accepted when the
        /// handler leaves it cvOk. Accept, when given, names the reply's type.</summary>
        internal byte[] HttpPost(string Url, string ContentType, byte[] Body, string Accept = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = ContentType;
            if (Accept != null)
                request.Accept = Accept;
            request.ContentLength = Body.Length;
            request.Timeout = 60000;
            if (UseHTTPProxy || UseWebTunneling)
            {
                WebProxy proxy = UseHTTPProxy ? new WebProxy(HTTPProxyHost, HTTPProxyPort) : new WebProxy(WebTunnelAddress, WebTunnelPort);
                string user = UseHTTPProxy ? HTTPProxyUsername : WebTunnelUserId;
                if (!string.IsNullOrEmpty(user))
                    proxy.Credentials = new NetworkCredential(user, UseHTTPProxy ? HTTPProxyPassword : WebTunnelPassword);
                request.Proxy = proxy;
            }
            else
                request.Proxy = null;
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                SBX509.TSBCertificateValidity validity = errors == SslPolicyErrors.None ? SBX509.TSBCertificateValidity.cvOk : SBX509.TSBCertificateValidity.cvInvalid;
                int reason = errors == SslPolicyErrors.None ? 0 : 32;
                if (OnCertificateValidate != null)
                    OnCertificateValidate(this, SBX509.TElX509Certificate.FromBC(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.GetRawCertData())), ref validity, ref reason);
                return validity == SBX509.TSBCertificateValidity.cvOk;
            };
            using (Stream output = request.GetRequestStream())
                output.Write(Body, 0, Body.Length);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (MemoryStream reply = new MemoryStream())
            {
                input.CopyTo(reply);
                return reply.ToArray();
            }
        }
    }
}

namespace SBHTTPTSPClient
{
    public partial class TElHTTPTSPClient
    {
        /// <summary>Asks URL for a time stamp of Data (hashed here with HashAlgorithm) and returns the
        /// token (a CMS ContentInfo, DER). Throws when the TSA cannot be reached, refuses, or gives a
        /// token that does not answer this request or whose signature does not check.</summary>
        internal byte[] StampData(byte[] Data)
        {
            string digestName = global::SecureBlackbox.Core.Algorithms.DigestName(HashAlgorithm);
            byte[] imprint = DigestUtilities.CalculateDigest(digestName, Data);
            TimeStampRequestGenerator generator = new TimeStampRequestGenerator();
            generator.SetCertReq(IncludeCertificates);
            TimeStampRequest request = generator.Generate(DigestUtilities.GetObjectIdentifier(digestName), imprint, new BigInteger(64, new SecureRandom()));

            byte[] reply = (HTTPClient ?? new SBHTTPSClient.TElHTTPSClient()).HttpPost(URL, "application/timestamp-query", request.GetEncoded());
            TimeStampResponse response = new TimeStampResponse(reply);
            if (response.TimeStampToken == null)
                throw new TspException("The time-stamp server refused the request (status " + response.Status + "): " + response.GetStatusString());
            response.Validate(request);
            TimeStampToken token = response.TimeStampToken;
            Org.BouncyCastle.X509.X509Certificate tsa = token.GetCertificates().EnumerateMatches(token.SignerID).FirstOrDefault();
            if (tsa != null)
                token.Validate(tsa);
            return token.GetEncoded();
        }
    }
}
