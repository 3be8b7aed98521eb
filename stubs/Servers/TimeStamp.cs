// Part of the stand-in servers: the RFC 3161 time-stamp authority EasySign's Timestamp_Server names,
// at /tsa. Its certificate (made on the first request) is issued by the test CA for time-stamping
// only; each token is made by BouncyCastle for the request received and carries that certificate
// when the request asks for it.
using System;
using System.Collections.Generic;
using System.Net;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace Servers
{
    public partial class StandInServer
    {
        /// <summary>The policy the stand-in TSA names in its tokens (an OID of the arc kept for examples).</summary>
        public const string TsaPolicy = "2.999.3161.1";

        private readonly object tsaLock = new object();
        private AsymmetricKeyParameter tsaKey;
        private X509Certificate tsaCertificate;
        private long tsaSerial;

        /// <summary>The TSA's certificate, issued by Ca with the time-stamping extended key usage.</summary>
        public X509Certificate TsaCertificate
        {
            get
            {
                lock (tsaLock)
                {
                    if (tsaCertificate == null)
                    {
                        AsymmetricCipherKeyPair keys = TestCa.NewKeyPair();
                        tsaCertificate = Ca.Issue("CN=EasySign Test TSA, O=Test Organisation, C=RO", keys.Public,
                            DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(5), KeyUsage.DigitalSignature | KeyUsage.NonRepudiation,
                            KeyPurposeID.id_kp_timeStamping);
                        tsaKey = keys.Private;
                    }
                    return tsaCertificate;
                }
            }
        }

        /// <summary>The URL of the time-stamp authority.</summary>
        public string TsaUrl => BaseUrl + "tsa";

        partial void AddTimeStampRoutes()
        {
            routes["/tsa"] = TimeStampReply;
        }

        private Reply TimeStampReply(HttpListenerRequest request, byte[] body)
        {
            X509Certificate certificate = TsaCertificate;
            var tokens = new TimeStampTokenGenerator(tsaKey, certificate, TspAlgorithms.Sha256, TsaPolicy);
            tokens.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { certificate }));
            var responses = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed);
            TimeStampResponse response;
            try
            {
                var query = new TimeStampRequest(body);
                long serial;
                lock (tsaLock) serial = ++tsaSerial;
                response = responses.Generate(query, BigInteger.ValueOf(DateTime.UtcNow.Ticks).Add(BigInteger.ValueOf(serial)), DateTime.UtcNow);
                Console.WriteLine("TSA: request from " + request.RemoteEndPoint + ", imprint " + query.MessageImprintAlgOid + " " +
                    BitConverter.ToString(query.GetMessageImprintDigest()).Replace("-", "") + ": status " + response.Status +
                    (response.TimeStampToken != null ? ", token serial " + response.TimeStampToken.TimeStampInfo.SerialNumber + " at " + response.TimeStampToken.TimeStampInfo.GenTime.ToString("u") : " " + response.GetStatusString()));
            }
            catch (Exception ex)
            {
                response = responses.GenerateFailResponse(PkiStatus.Rejection, PkiFailureInfo.BadDataFormat, "the request could not be read");
                Console.WriteLine("TSA: request from " + request.RemoteEndPoint + " refused: " + ex.Message);
            }
            return new Reply { ContentType = "application/timestamp-reply", Body = response.GetEncoded() };
        }
    }
}
