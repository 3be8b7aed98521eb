// Part of the stand-in servers: the test CA's publication points, standing in for a CA's CRL
// distribution point (ca.crl, DER), its issuer certificate (ca.cer) and its OCSP responder (ocsp,
// RFC 6960 over HTTP POST), answering good or revoked for the CA's certificates as TestCa records them.
using System;
using System.Collections.Generic;
using System.Net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace Servers
{
    public partial class StandInServer
    {
        /// <summary>OCSP requests received, newest last: whether each was signed (and the signature checked).</summary>
        public readonly List<bool> OcspRequestsSigned = new List<bool>();

        partial void AddCaRoutes()
        {
            routes["/ca.crl"] = (request, body) => new Reply { ContentType = "application/pkix-crl", Body = Ca.Crl().GetEncoded() };
            routes["/ca.cer"] = (request, body) => new Reply { ContentType = "application/pkix-cert", Body = Ca.Certificate.GetEncoded() };
            routes["/ocsp"] = Ocsp;
        }

        private Reply Ocsp(HttpListenerRequest request, byte[] body)
        {
            OcspReq ocspRequest;
            try
            {
                ocspRequest = new OcspReq(body);
            }
            catch (Exception)
            {
                return OcspReply(OcspRespStatus.MalformedRequest, null);
            }
            if (ocspRequest.IsSigned)
            {
                X509Certificate[] requestor = ocspRequest.GetCerts();
                if (requestor == null || requestor.Length == 0 || !ocspRequest.Verify(requestor[0].GetPublicKey()))
                    return OcspReply(OcspRespStatus.Unauthorized, null);
            }
            lock (OcspRequestsSigned) OcspRequestsSigned.Add(ocspRequest.IsSigned);

            var generator = new BasicOcspRespGenerator(Ca.Certificate.GetPublicKey());
            foreach (Req one in ocspRequest.GetRequestList())
            {
                CertificateID id = one.GetCertID();
                CertificateStatus status;
                if (!id.MatchesIssuer(Ca.Certificate))
                    status = new UnknownStatus();
                else
                {
                    DateTime? revokedAt = Ca.RevokedAt(id.SerialNumber);
                    status = revokedAt == null ? CertificateStatus.Good : new RevokedStatus(revokedAt.Value, CrlReason.KeyCompromise);
                }
                generator.AddResponse(id, status, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1), null);
            }
            Org.BouncyCastle.Asn1.X509.X509Extension nonce = ocspRequest.RequestExtensions?.GetExtension(OcspObjectIdentifiers.PkixOcspNonce);
            if (nonce != null)
                generator.SetResponseExtensions(new X509Extensions(new Dictionary<DerObjectIdentifier, Org.BouncyCastle.Asn1.X509.X509Extension> { { OcspObjectIdentifiers.PkixOcspNonce, nonce } }));
            BasicOcspResp basic = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", Ca.Key), new[] { Ca.Certificate }, DateTime.UtcNow);
            return OcspReply(OcspRespStatus.Successful, basic);
        }

        private static Reply OcspReply(int status, BasicOcspResp basic)
        {
            return new Reply { ContentType = "application/ocsp-response", Body = new OCSPRespGenerator().Generate(status, basic).GetEncoded() };
        }
    }
}
