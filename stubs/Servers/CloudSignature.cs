// Part of the stand-in servers: the remote signing service (Cloud Signature Consortium API, the
// phone-number "v0/local" flavour) that CSC_API_Client calls under /csc/v0/local/: credentials/list,
// credentials/info, credentials/sendOTP (prints the code it would send), credentials/authorize,
// credentials/extendTransaction and signatures/signHash, which signs each hash for real with the
// credential's private key. Its credentials (the fixed demo set below) hold keys and certificates
// issued by the test CA, made on first use and kept in the data folder when the server has one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Servers
{
    public partial class StandInServer
    {
        /// <summary>The demo user's mobile phone number (userID of credentials/list).</summary>
        public const string CloudPhone = "0700000001";
        /// <summary>The alias of the demo user's valid credential ("Card alias: test").</summary>
        public const string CloudAlias = "test";
        /// <summary>The alias of the demo user's second credential, whose certificate has expired.</summary>
        public const string CloudExpiredAlias = "old";
        /// <summary>The PIN of both demo credentials.</summary>
        public const string CloudPin = "1234";

        /// <summary>A credential of the service: the owner's phone, the alias, the PIN, the key and its certificate.</summary>
        public class CloudCredential
        {
            public string Id, Phone, Alias, Pin;
            public AsymmetricKeyParameter Key;
            public X509Certificate Certificate;
            internal string Otp;
        }

        /// <summary>An authorisation (SAD): what it may still sign, and until when.</summary>
        private class CloudAuthorization
        {
            public CloudCredential Credential;
            public HashSet<string> Hashes;
            public int Left;
            public DateTime Until;
        }

        [DataContract]
        private class CscRequest
        {
            [DataMember] public string userID;
            [DataMember] public string credentialID;
            [DataMember] public string numSignatures;
            [DataMember] public string[] hash;
            [DataMember] public string PIN;
            [DataMember] public string OTP;
            [DataMember] public string SAD;
            [DataMember] public string signAlgo;
            [DataMember] public string hashAlgo;
        }

        private const int SadLifetime = 3600;
        private const string RsaEncryption = "1.2.840.113549.1.1.1";
        /// <summary>The RSA signature algorithms signHash takes, with the hash algorithm each implies.</summary>
        private static readonly Dictionary<string, string> RsaSignAlgorithms = new Dictionary<string, string>
        {
            { "1.3.14.3.2.29", "1.3.14.3.2.26" },            // sha1WithRSA (OIW)
            { "1.2.840.113549.1.1.5", "1.3.14.3.2.26" },      // sha1WithRSAEncryption
            { "1.2.840.113549.1.1.11", "2.16.840.1.101.3.4.2.1" }, // sha256WithRSAEncryption
            { "1.2.840.113549.1.1.12", "2.16.840.1.101.3.4.2.2" }, // sha384WithRSAEncryption
            { "1.2.840.113549.1.1.13", "2.16.840.1.101.3.4.2.3" }, // sha512WithRSAEncryption
        };

        private readonly object cloudLock = new object();
        private List<CloudCredential> cloudCredentials;
        private readonly Dictionary<string, CloudAuthorization> cloudAuthorizations = new Dictionary<string, CloudAuthorization>();
        private static readonly SecureRandom cloudRandom = new SecureRandom();

        /// <summary>The last one-time code sendOTP "sent" (it is also printed).</summary>
        public string LastOtp { get; private set; }

        /// <summary>
        /// The service's credentials, made on first use: for CloudPhone, "cloud-1" (alias CloudAlias,
        /// valid two years) and "cloud-2" (alias CloudExpiredAlias, expired yesterday), both with CloudPin.
        /// </summary>
        public IList<CloudCredential> CloudCredentials
        {
            get
            {
                lock (cloudLock)
                {
                    if (cloudCredentials == null)
                        cloudCredentials = new List<CloudCredential>
                        {
                            NewCloudCredential("cloud-1", CloudAlias, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(2)),
                            NewCloudCredential("cloud-2", CloudExpiredAlias, DateTime.UtcNow.AddYears(-2), DateTime.UtcNow.AddDays(-1)),
                        };
                    return cloudCredentials;
                }
            }
        }

        /// <summary>The credential id's key and certificate from the data folder, else new ones from the test CA (kept there).</summary>
        private CloudCredential NewCloudCredential(string id, string alias, DateTime notBefore, DateTime notAfter)
        {
            var credential = new CloudCredential { Id = id, Phone = CloudPhone, Alias = alias, Pin = CloudPin };
            string keyFile = DataFolder == null ? null : Path.Combine(DataFolder, "csc-" + id + ".key.pem");
            string certificateFile = DataFolder == null ? null : Path.Combine(DataFolder, "csc-" + id + ".cer");
            if (keyFile != null && File.Exists(keyFile) && File.Exists(certificateFile))
            {
                credential.Key = ((AsymmetricCipherKeyPair)new PemReader(new StringReader(File.ReadAllText(keyFile))).ReadObject()).Private;
                credential.Certificate = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(certificateFile));
                return credential;
            }
            AsymmetricCipherKeyPair keys = TestCa.NewKeyPair();
            credential.Key = keys.Private;
            credential.Certificate = Ca.Issue("CN=Cloud Test Signer, O=Test Organisation, OU=Cloud, C=RO", keys.Public, notBefore, notAfter);
            if (keyFile != null)
            {
                Directory.CreateDirectory(DataFolder);
                using (var writer = new StreamWriter(keyFile)) new PemWriter(writer).WriteObject(keys);
                File.WriteAllBytes(certificateFile, credential.Certificate.GetEncoded());
            }
            return credential;
        }

        partial void AddCloudSignatureRoutes()
        {
            const string prefix = "/csc/v0/local/";
            routes[prefix + "credentials/list"] = CscRoute(CredentialsList);
            routes[prefix + "credentials/info"] = CscRoute(CredentialsInfo);
            routes[prefix + "credentials/sendOTP"] = CscRoute(CredentialsSendOtp);
            routes[prefix + "credentials/authorize"] = CscRoute(CredentialsAuthorize);
            routes[prefix + "credentials/extendTransaction"] = CscRoute(CredentialsExtendTransaction);
            routes[prefix + "signatures/signHash"] = CscRoute(SignaturesSignHash);
        }

        /// <summary>A route reading the JSON request; a body that is not one is an invalid_request.</summary>
        private Func<HttpListenerRequest, byte[], Reply> CscRoute(Func<CscRequest, Reply> handler)
        {
            return (request, body) =>
            {
                CscRequest parsed;
                try { parsed = (CscRequest)new DataContractJsonSerializer(typeof(CscRequest)).ReadObject(new MemoryStream(body)); }
                catch (Exception) { return CscError("invalid_request", "Malformed request"); }
                lock (cloudLock) return handler(parsed);
            };
        }

        private static Reply CscJson(string json) => Reply.Text(json, "application/json; charset=utf-8");

        private static Reply CscError(string error, string description)
        {
            Reply reply = CscJson("{\"error\":\"" + error + "\",\"error_description\":\"" + description + "\"}");
            reply.Status = 400;
            return reply;
        }

        private static string JsonStrings(IEnumerable<string> values) => "[" + string.Join(",", values.Select(v => "\"" + v + "\"")) + "]";

        private CloudCredential FindCredential(string id) => CloudCredentials.FirstOrDefault(c => c.Id == id);

        private Reply CredentialsList(CscRequest request)
        {
            var ids = CloudCredentials.Where(c => c.Phone == request.userID).Select(c => c.Id).ToList();
            if (ids.Count == 0)
                return CscError("invalid_request", "Unknown mobile phone number");
            return CscJson("{\"credentialIDs\":" + JsonStrings(ids) + "}");
        }

        private Reply CredentialsInfo(CscRequest request)
        {
            CloudCredential credential = FindCredential(request.credentialID);
            if (credential == null)
                return CscError("invalid_request", "Invalid parameter credentialID");
            bool valid = credential.Certificate.IsValidNow;
            return CscJson("{\"description\":\"Card alias: " + credential.Alias + "\"," +
                "\"key\":{\"status\":\"enabled\",\"algo\":" + JsonStrings(new[] { RsaEncryption }.Concat(RsaSignAlgorithms.Keys)) + ",\"len\":2048}," +
                "\"cert\":{\"status\":\"" + (valid ? "valid" : "expired") + "\",\"certificates\":[\"" + Convert.ToBase64String(credential.Certificate.GetEncoded()) + "\"]}," +
                "\"authMode\":\"explicit\"}");
        }

        private Reply CredentialsSendOtp(CscRequest request)
        {
            CloudCredential credential = FindCredential(request.credentialID);
            if (credential == null)
                return CscError("invalid_request", "Invalid parameter credentialID");
            credential.Otp = cloudRandom.Next(0, 1000000).ToString("D6");
            LastOtp = credential.Otp;
            Console.WriteLine("OTP sent to " + credential.Phone + " for credential " + credential.Id + ": " + credential.Otp);
            return CscJson("{}");
        }

        private Reply CredentialsAuthorize(CscRequest request)
        {
            CloudCredential credential = FindCredential(request.credentialID);
            if (credential == null)
                return CscError("invalid_request", "Invalid parameter credentialID");
            if (request.PIN != credential.Pin)
                return CscError("invalid_pin", "Invalid PIN");
            if (credential.Otp == null || request.OTP != credential.Otp)
                return CscError("invalid_otp", "Invalid OTP");
            int count;
            if (!int.TryParse(request.numSignatures, out count) || count < 1 || request.hash == null || request.hash.Length != count)
                return CscError("invalid_request", "Invalid parameter numSignatures");
            credential.Otp = null;
            return NewAuthorization(new CloudAuthorization { Credential = credential, Hashes = new HashSet<string>(request.hash), Left = count });
        }

        private Reply NewAuthorization(CloudAuthorization authorization)
        {
            byte[] token = new byte[24];
            cloudRandom.NextBytes(token);
            string sad = Convert.ToBase64String(token).Replace('+', '-').Replace('/', '_');
            authorization.Until = DateTime.UtcNow.AddSeconds(SadLifetime);
            cloudAuthorizations[sad] = authorization;
            return CscJson("{\"SAD\":\"" + sad + "\",\"expiresIn\":" + SadLifetime + "}");
        }

        /// <summary>The live authorisation the request's SAD names for its credential, or null.</summary>
        private CloudAuthorization FindAuthorization(CscRequest request)
        {
            CloudAuthorization authorization;
            if (request.SAD == null || !cloudAuthorizations.TryGetValue(request.SAD, out authorization))
                return null;
            if (authorization.Until < DateTime.UtcNow || authorization.Left < 1)
            {
                cloudAuthorizations.Remove(request.SAD);
                return null;
            }
            return authorization.Credential.Id == request.credentialID ? authorization : null;
        }

        /// <summary>A new SAD for what the current one may still sign; the current one ends.</summary>
        private Reply CredentialsExtendTransaction(CscRequest request)
        {
            CloudAuthorization authorization = FindAuthorization(request);
            if (authorization == null)
                return CscError("invalid_request", "Invalid SAD");
            cloudAuthorizations.Remove(request.SAD);
            return NewAuthorization(authorization);
        }

        /// <summary>Signs each hash (one the SAD authorised) with the credential's key, PKCS#1 v1.5.</summary>
        private Reply SignaturesSignHash(CscRequest request)
        {
            if (FindCredential(request.credentialID) == null)
                return CscError("invalid_request", "Invalid parameter credentialID");
            CloudAuthorization authorization = FindAuthorization(request);
            if (authorization == null)
                return CscError("invalid_request", "Invalid SAD");
            if (request.hash == null || request.hash.Length == 0 || request.hash.Length > authorization.Left || request.hash.Any(h => !authorization.Hashes.Contains(h)))
                return CscError("invalid_request", "Invalid parameter hash");
            string expectedHash;
            if (request.signAlgo != RsaEncryption && (!RsaSignAlgorithms.TryGetValue(request.signAlgo ?? "", out expectedHash) || expectedHash != request.hashAlgo))
                return CscError("invalid_request", "Invalid parameter signAlgo");
            var signatures = new List<string>();
            foreach (string hash in request.hash)
            {
                byte[] signature = SignHash(authorization.Credential.Key, request.hashAlgo, Convert.FromBase64String(hash));
                if (signature == null)
                    return CscError("invalid_request", "Invalid parameter hash");
                signatures.Add(Convert.ToBase64String(signature));
            }
            foreach (string hash in request.hash)
                authorization.Hashes.Remove(hash);
            authorization.Left -= request.hash.Length;
            return CscJson("{\"signatures\":" + JsonStrings(signatures) + "}");
        }

        /// <summary>
        /// RSA PKCS#1 v1.5 over the DigestInfo of hash when hashAlgo is a known digest (null when the
        /// hash has another length), else over the bare hash (as for the 36-byte MD5 and SHA-1 pair).
        /// </summary>
        private static byte[] SignHash(AsymmetricKeyParameter key, string hashAlgo, byte[] hash)
        {
            IDigest digest = null;
            try { digest = DigestUtilities.GetDigest(hashAlgo ?? ""); } catch (SecurityUtilityException) { }
            byte[] block = hash;
            if (digest != null)
            {
                if (hash.Length != digest.GetDigestSize())
                    return null;
                block = new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(hashAlgo), DerNull.Instance), hash).GetDerEncoded();
            }
            var rsa = new Pkcs1Encoding(new RsaBlindedEngine());
            rsa.Init(true, key);
            return rsa.ProcessBlock(block, 0, block.Length);
        }
    }
}
