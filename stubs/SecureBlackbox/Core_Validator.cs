// Stand-in for the SecureBlackbox library (commercial, not served): SBCertValidator.TElX509CertificateValidator.Validate,
// written from its callers in EasySign. The chain is built from the trusted storages (and Mono's "CA"/"Root"
// stores when UseSystemStorages, or the issuer the certificate's AIA names), checked for time and signature
// with BouncyCastle, and each certificate below the root is checked by CRL (known CRLs, else its CRL
// distribution point) and/or OCSP (its AIA responder) as CheckCRL/CheckOCSP ask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using SBX509;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace SBCertValidator
{
    public partial class TElX509CertificateValidator
    {
        // reason bits
        const int RevokedBit = 2, NotYetValidBit = 4, ExpiredBit = 8, InvalidSignatureBit = 16, UnknownCABit = 32, CRLNotVerifiedBit = 128, OCSPNotVerifiedBit = 256;

        private void Log(string line)
        {
            InternalLogger.Log.Add(line);
        }

        /// <summary>The chain check behind Validate.</summary>
        private void ValidateChain(TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason)
        {
            reasonBits = 0;
            Validity = Chain(Certificate);
            Reason = reasonBits;
        }

        private int reasonBits;

        private TSBCertificateValidity Chain(TElX509Certificate Certificate)
        {
            List<BcCertificate> trusted = new List<BcCertificate>();
            foreach (SBCustomCertStorage.TElCustomCertStorage storage in TrustedCertificates)
                for (int i = 0; i < storage.Count; i++)
                    trusted.Add(storage.get_Certificates(i).Certificate);
            List<BcCertificate> known = new List<BcCertificate>(trusted);
            if (UseSystemStorages)
                foreach (StoreName name in new[] { StoreName.Root, StoreName.CertificateAuthority })
                    foreach (StoreLocation location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
                        using (X509Store store = new X509Store(name, location))
                        {
                            store.Open(OpenFlags.ReadOnly);
                            foreach (X509Certificate2 c in store.Certificates)
                            {
                                BcCertificate bc = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(c.RawData);
                                known.Add(bc);
                                if (name == StoreName.Root)
                                    trusted.Add(bc);
                            }
                        }

            BcCertificate current = Certificate.Certificate;
            TElX509Certificate currentEl = Certificate;
            for (int depth = 0; depth < 10; depth++)
            {
                DateTime now = DateTime.UtcNow;
                if (now < current.NotBefore.ToUniversalTime()) reasonBits |= NotYetValidBit;
                if (now > current.NotAfter.ToUniversalTime()) reasonBits |= ExpiredBit;

                if (current.IssuerDN.Equivalent(current.SubjectDN) && Verifies(current, current))
                {
                    bool isTrusted = trusted.Exists(t => t.Equals(current));
                    Log((isTrusted ? "Trusted root: " : "Self-signed, not trusted: ") + current.SubjectDN);
                    if (!isTrusted)
                    {
                        if (depth > 0) reasonBits |= UnknownCABit;
                        return depth == 0 ? TSBCertificateValidity.cvSelfSigned : TSBCertificateValidity.cvInvalid;
                    }
                    break;
                }

                BcCertificate issuer = known.Find(k => k.SubjectDN.Equivalent(current.IssuerDN) && Verifies(current, k));
                if (issuer == null)
                {
                    TElX509Certificate needed = null;
                    if (OnCACertificateNeeded != null)
                        OnCACertificateNeeded(this, currentEl, ref needed);
                    if (needed == null)
                        needed = DownloadIssuer(current);
                    if (needed != null && Verifies(current, needed.Certificate))
                        issuer = needed.Certificate;
                }
                if (issuer == null)
                {
                    Log("Issuer not found: " + current.IssuerDN);
                    reasonBits |= UnknownCABit;
                    return TSBCertificateValidity.cvInvalid;
                }
                TElX509Certificate issuerEl = TElX509Certificate.FromBC(issuer);
                if (OnBeforeCertificateValidation != null)
                    OnBeforeCertificateValidation(this, currentEl, issuerEl);

                Revocation(currentEl, issuerEl);

                TSBCertificateValidity step = reasonBits == 0 ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
                bool doContinue = true;
                if (OnAfterCertificateValidation != null)
                    OnAfterCertificateValidation(this, currentEl, issuerEl, ref step, ref reasonBits, ref doContinue);
                if (!doContinue)
                    break;
                current = issuer;
                currentEl = issuerEl;
            }
            return reasonBits == 0 ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
        }

        private static bool Verifies(BcCertificate certificate, BcCertificate issuer)
        {
            try
            {
                certificate.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte[] Fetch(string url, byte[] post = null, string contentType = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 15000;
            request.KeepAlive = false;
            if (post != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream s = request.GetRequestStream()) s.Write(post, 0, post.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (Stream s = response.GetResponseStream())
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        private static List<string> Urls(BcCertificate certificate, DerObjectIdentifier accessMethod)
        {
            List<string> urls = new List<string>();
            Asn1OctetString aia = certificate.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            if (aia == null) return urls;
            foreach (AccessDescription d in AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(aia.GetOctets())).GetAccessDescriptions())
                if (d.AccessMethod.Equals(accessMethod) && d.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                    urls.Add(d.AccessLocation.Name.ToString());
            return urls;
        }

        private TElX509Certificate DownloadIssuer(BcCertificate certificate)
        {
            foreach (string url in Urls(certificate, AccessDescription.IdADCAIssuers))
                try
                {
                    return TElX509Certificate.FromBC(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Fetch(url)));
                }
                catch (Exception e)
                {
                    Log("Issuer download from " + url + " failed: " + e.Message);
                }
            return null;
        }

        /// <summary>The CRL and/or OCSP checks asked for; a mandatory one that cannot be made sets its "not verified" bit.</summary>
        private void Revocation(TElX509Certificate certificate, TElX509Certificate issuer)
        {
            bool crlDone = CheckCRL && CrlCheck(certificate, issuer);
            bool ocspDone = CheckOCSP && OcspCheck(certificate, issuer);
            if (CheckCRL && MandatoryCRLCheck && !crlDone) reasonBits |= CRLNotVerifiedBit;
            if (CheckOCSP && MandatoryOCSPCheck && !ocspDone) reasonBits |= OCSPNotVerifiedBit;
            if (MandatoryRevocationCheck && !crlDone && !ocspDone) reasonBits |= CheckOCSP && !CheckCRL ? OCSPNotVerifiedBit : CRLNotVerifiedBit;
        }

        /// <summary>A CRL of the issuer (known, else from the certificate's distribution points) that verifies; revoked sets the bit.</summary>
        private bool CrlCheck(TElX509Certificate certificate, TElX509Certificate issuer)
        {
            List<Org.BouncyCastle.X509.X509Crl> crls = new List<Org.BouncyCastle.X509.X509Crl>();
            foreach (SBCRLStorage.TElCustomCRLStorage storage in KnownCRLs)
                for (int i = 0; i < storage.Count; i++)
                    if (storage.get_CRLs(i).BC != null)
                        crls.Add(storage.get_CRLs(i).BC);
            BcCertificate cert = certificate.Certificate;
            if (!crls.Exists(c => c.IssuerDN.Equivalent(cert.IssuerDN)))
            {
                Asn1OctetString cdp = cert.GetExtensionValue(X509Extensions.CrlDistributionPoints);
                if (cdp != null)
                    foreach (DistributionPoint point in CrlDistPoint.GetInstance(Asn1Object.FromByteArray(cdp.GetOctets())).GetDistributionPoints())
                    {
                        GeneralNames names = point.DistributionPointName == null ? null : point.DistributionPointName.Name as GeneralNames;
                        if (names == null) continue;
                        foreach (GeneralName name in names.GetNames())
                        {
                            if (name.TagNo != GeneralName.UniformResourceIdentifier) continue;
                            string url = name.Name.ToString();
                            try
                            {
                                Org.BouncyCastle.X509.X509Crl crl = new Org.BouncyCastle.X509.X509CrlParser().ReadCrl(Fetch(url));
                                crls.Add(crl);
                                if (OnCRLRetrieved != null)
                                    OnCRLRetrieved(this, certificate, issuer, SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier, url, null);
                            }
                            catch (Exception e)
                            {
                                Log("CRL download from " + url + " failed: " + e.Message);
                                if (OnCRLError != null)
                                    OnCRLError(this, certificate, url, null, 1);
                            }
                        }
                    }
            }
            foreach (Org.BouncyCastle.X509.X509Crl crl in crls)
            {
                if (!crl.IssuerDN.Equivalent(cert.IssuerDN)) continue;
                try { crl.Verify(issuer.Certificate.GetPublicKey()); }
                catch (Exception) { Log("CRL signature does not verify"); continue; }
                if (crl.IsRevoked(cert))
                {
                    Log("Revoked (CRL): " + cert.SubjectDN);
                    reasonBits |= RevokedBit;
                }
                return true;
            }
            return false;
        }

        /// <summary>An OCSP answer for the certificate from its AIA responder, signed by the issuer; revoked sets the bit.</summary>
        private bool OcspCheck(TElX509Certificate certificate, TElX509Certificate issuer)
        {
            BcCertificate cert = certificate.Certificate;
            foreach (string url in Urls(cert, AccessDescription.IdADOcsp))
                try
                {
                    CertificateID id = new CertificateID(CertificateID.HashSha1, issuer.Certificate, cert.SerialNumber);
                    OcspReqGenerator generator = new OcspReqGenerator();
                    generator.AddRequest(id);
                    OcspResp response = new OcspResp(Fetch(url, generator.Generate().GetEncoded(), "application/ocsp-request"));
                    if (response.Status != OcspRespStatus.Successful) { Log("OCSP status " + response.Status); continue; }
                    BasicOcspResp basic = (BasicOcspResp)response.GetResponseObject();
                    bool signed = basic.Verify(issuer.Certificate.GetPublicKey());
                    if (!signed)
                        foreach (BcCertificate responder in basic.GetCerts())
                            if (Verifies(responder, issuer.Certificate) && basic.Verify(responder.GetPublicKey()))
                                signed = true;
                    if (!signed) { Log("OCSP response signature does not verify"); continue; }
                    foreach (SingleResp single in basic.Responses)
                        if (single.GetCertID().Equals(id))
                        {
                            object status = single.GetCertStatus();
                            if (status is RevokedStatus) { Log("Revoked (OCSP): " + cert.SubjectDN); reasonBits |= RevokedBit; }
                            else if (status != CertificateStatus.Good) { Log("OCSP status unknown"); continue; }
                            return true;
                        }
                }
                catch (Exception e)
                {
                    Log("OCSP request to " + url + " failed: " + e.Message);
                    if (OnOCSPError != null)
                        OnOCSPError(this, certificate, url, null, 1);
                }
            return false;
        }
    }
}
