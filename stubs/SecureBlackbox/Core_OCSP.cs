// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// the OCSP client (SBOCSPClient, SBHTTPOCSPClient): builds an RFC 6960 request for the certificates of
// CertStorage (signed with a certificate of SigningCertStorage when IncludeSignature), posts it over
// HTTP and reads the response. The OCSP work is handed on to BouncyCastle (Org.BouncyCastle.Ocsp).
using System;
using System.IO;
using System.Net;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using SBCustomCertStorage;
using SBX509;

namespace SBOCSPClient
{
    public partial class TElOCSPSingleResponse
    {
        internal SingleResp BC;

        internal TElOCSPSingleResponse(SingleResp response) : this()
        {
            BC = response;
            object status = response.GetCertStatus();
            if (status == null)
                CertStatus = 0;
            else if (status is RevokedStatus)
            {
                CertStatus = 1;
                RevocationTime = ((RevokedStatus)status).RevocationTime.ToUniversalTime();
            }
            else
                CertStatus = 2;
        }

        /// <summary>True when this entry is about Certificate, issued by Issuer.</summary>
        public bool CertMatches(TElX509Certificate Certificate, TElX509Certificate Issuer)
        {
            CertificateID id = BC.GetCertID();
            return id.SerialNumber.Equals(Certificate.Certificate.SerialNumber) && id.MatchesIssuer(Issuer.Certificate);
        }
    }

    public partial class TElOCSPResponse
    {
        internal BasicOcspResp BC;
        internal TElMemoryCertStorage Certificates;

        internal TElOCSPResponse(BasicOcspResp response, TElMemoryCertStorage certificates)
        {
            BC = response;
            Certificates = certificates;
        }

        public int ResponseCount { get { return BC.Responses.Length; } }

        public TElOCSPSingleResponse get_Responses(int Index)
        {
            return new TElOCSPSingleResponse(BC.Responses[Index]);
        }

        /// <summary>Checks the response's signature with the responder's certificate (among the
        /// certificates the response carries).</summary>
        public TSBCMSSignatureValidity Validate()
        {
            TElX509Certificate responder = global::SecureBlackbox.Core.Ocsp.Responder(BC, Certificates);
            if (responder == null)
                return TSBCMSSignatureValidity.csvSignerNotFound;
            try
            {
                return BC.Verify(responder.Certificate.GetPublicKey()) ? TSBCMSSignatureValidity.csvValid : TSBCMSSignatureValidity.csvInvalid;
            }
            catch (Exception)
            {
                return TSBCMSSignatureValidity.csvGeneralFailure;
            }
        }
    }
}

namespace SBHTTPOCSPClient
{
    using SBOCSPClient;

    public partial class TElHTTPOCSPClient
    {
        /// <summary>The request could not be built (no certificate, or no issuer for one).</summary>
        public const int SB_OCSP_ERROR_NO_CERTIFICATES = 0x3C01;
        /// <summary>The reply is no OCSP response, or its signature does not check.</summary>
        public const int SB_OCSP_ERROR_WRONG_DATA = 0x3C03;
        /// <summary>The request could not be sent or no reply came.</summary>
        public const int SB_OCSP_ERROR_NO_REPLY = 0x3C05;

        /// <summary>Sends the request to URL. ServerResult gets the OCSP response status (0 successful),
        /// Reply the response bytes; the reply's details go to the client's properties. Returns 0, or an
        /// error code when no OCSP response was had.</summary>
        public int PerformRequest(ref short ServerResult, ref byte[] Reply)
        {
            ServerCertKeyHash = null;
            ServerName = null;
            ReplyCertificates.Clear();
            Response = null;

            OcspReqGenerator generator = new OcspReqGenerator();
            int count = CertStorage == null ? 0 : CertStorage.Count;
            for (int i = 0; i < count; i++)
            {
                TElX509Certificate cert = CertStorage.get_Certificates(i);
                TElX509Certificate issuer = null;
                for (int j = 0; IssuerCertStorage != null && j < IssuerCertStorage.Count && issuer == null; j++)
                    if (IssuerCertStorage.get_Certificates(j).IsIssuerOf(cert))
                        issuer = IssuerCertStorage.get_Certificates(j);
                if (issuer == null)
                    return SB_OCSP_ERROR_NO_CERTIFICATES;
                generator.AddRequest(new CertificateID(CertificateID.DigestSha1, issuer.Certificate, cert.Certificate.SerialNumber));
            }
            if (count == 0)
                return SB_OCSP_ERROR_NO_CERTIFICATES;

            OcspReq request;
            TElX509Certificate signer = IncludeSignature && SigningCertStorage != null && SigningCertStorage.Count > 0 ? SigningCertStorage.get_Certificates(0) : null;
            if (signer != null)
            {
                Org.BouncyCastle.Crypto.AsymmetricKeyParameter key = global::SecureBlackbox.Core.Ocsp.PrivateKeyOf(signer);
                if (key == null)
                    return SB_OCSP_ERROR_NO_CERTIFICATES;
                if (RequestorName.NameType == SBX509Ext.TSBGeneralName.gnRFC822Name)
                    generator.SetRequestorName(new GeneralName(GeneralName.Rfc822Name, RequestorName.RFC822Name));
                else
                    generator.SetRequestorName(signer.Certificate.SubjectDN);
                request = generator.Generate("SHA256WithRSA", key, new[] { signer.Certificate });
            }
            else
                request = generator.Generate();

            byte[] reply;
            try
            {
                reply = Post(request.GetEncoded());
            }
            catch (WebException)
            {
                return SB_OCSP_ERROR_NO_REPLY;
            }
            catch (IOException)
            {
                return SB_OCSP_ERROR_NO_REPLY;
            }

            OcspResp response;
            try
            {
                response = new OcspResp(reply);
            }
            catch (Exception)
            {
                return SB_OCSP_ERROR_WRONG_DATA;
            }
            Reply = reply;
            ServerResult = (short)response.Status;
            if (response.Status != OcspRespStatus.Successful)
                return 0;

            BasicOcspResp basic = response.GetResponseObject() as BasicOcspResp;
            if (basic == null)
                return SB_OCSP_ERROR_WRONG_DATA;
            foreach (Org.BouncyCastle.X509.X509Certificate c in basic.GetCerts())
                ReplyCertificates.List.Add(TElX509Certificate.FromBC(c));
            ResponderID responder = basic.ResponderId.ToAsn1Object();
            if (responder.Name != null)
                ServerName = SBRDN.TElRelativeDistinguishedName.FromName(responder.Name);
            else
                ServerCertKeyHash = responder.GetKeyHash();
            ReplyProducedAt = basic.ProducedAt.ToUniversalTime();
            Response = new TElOCSPResponse(basic, ReplyCertificates);
            if (Response.Validate() != TSBCMSSignatureValidity.csvValid)
            {
                Response = null;
                return SB_OCSP_ERROR_WRONG_DATA;
            }
            return 0;
        }

        /// <summary>Posts the request through HTTPClient (its proxy settings), or directly when none is set.</summary>
        private byte[] Post(byte[] body)
        {
            return (HTTPClient ?? new SBHTTPSClient.TElHTTPSClient()).HttpPost(URL, "application/ocsp-request", body, "application/ocsp-response");
        }
    }
}

namespace SecureBlackbox.Core
{
    internal static class Ocsp
    {
        /// <summary>The responder's certificate among certificates, found by the response's ResponderID.</summary>
        internal static TElX509Certificate Responder(BasicOcspResp response, TElCustomCertStorage certificates)
        {
            ResponderID id = response.ResponderId.ToAsn1Object();
            for (int i = 0; i < certificates.Count; i++)
            {
                TElX509Certificate c = certificates.get_Certificates(i);
                if (id.Name != null ? c.Certificate.SubjectDN.Equivalent(id.Name)
                    : Der.Equal(id.GetKeyHash(), Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SHA-1",
                        c.Certificate.CertificateStructure.SubjectPublicKeyInfo.PublicKey.GetBytes())))
                    return c;
            }
            return null;
        }

        /// <summary>The private key of a certificate: its own, or, for a certificate of a system store
        /// (whose key stays in the store), the key the "MY" store holds for it.</summary>
        internal static Org.BouncyCastle.Crypto.AsymmetricKeyParameter PrivateKeyOf(TElX509Certificate cert)
        {
            if (cert.BCPrivateKey != null)
                return cert.BCPrivateKey;
            System.Security.Cryptography.X509Certificates.X509Certificate2 system = cert.SystemCertificate;
            if (system == null)
            {
                SBWinCertStorage.TElWinCertStorage my = new SBWinCertStorage.TElWinCertStorage();
                my.SystemStores.Add("MY");
                int i = my.IndexOf(cert);
                if (i >= 0)
                    system = my.get_Certificates(i).SystemCertificate;
            }
            if (system == null || !system.HasPrivateKey)
                return null;
            return Org.BouncyCastle.Security.DotNetUtilities.GetKeyPair(system.PrivateKey).Private;
        }
    }
}
