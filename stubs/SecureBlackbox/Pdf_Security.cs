// Stand-in for the SecureBlackbox library (commercial, not served): SBPDFSecurity and SBPAdES, written from their callers in EasySign.
// The handlers only carry the settings a signature is made with; TElPDFDocument.Close(true) and
// CompleteAsyncOperation use them (to be done with iTextSharp.LGPLv2.Core).
using System;
using System.Collections.Generic;
using SBCertValidator;
using SBCustomCertStorage;
using SBHTTPTSPClient;
using SBPDF;
using SBX509;

namespace SBPDFSecurity
{
    public static partial class __Global
    {
        /// <summary>Registers the security handlers. Nothing needs registering in the stand-in.</summary>
        public static void Initialize()
        {
        }
    }

    /// <summary>Kind of signature the public-key handler writes.</summary>
    public enum TSBPDFPublicKeySignatureType
    {
        /// <summary>PKCS#7 (CMS) detached signature (adbe.pkcs7.detached).</summary>
        pkstPKCS7,
        /// <summary>Raw PKCS#1 signature of the byte range (adbe.x509.rsa_sha1).</summary>
        pstX509RSASHA1
    }

    /// <summary>Signs with a certificate (and its private key) from CertStorage.</summary>
    public partial class TElPDFPublicKeySecurityHandler : TElPDFSecurityHandler
    {
        public TElPDFPublicKeySecurityHandler()
        {
        }

        /// <summary>The signing certificate (the one with a private key) and, optionally, its chain.</summary>
        public TElCustomCertStorage CertStorage { get; set; }
        public TSBPDFPublicKeySignatureType SignatureType { get; set; }
        /// <summary>Name of the signing application written into the signature.</summary>
        public string CustomName { get; set; }
        /// <summary>Digest algorithm, library constant (28929 SHA-1, 28932 SHA-256).</summary>
        public int HashAlgorithm { get; set; }
        /// <summary>When set, the signature gets an RFC 3161 time-stamp from this client.</summary>
        public TElHTTPTSPClient TSPClient { get; set; }
        /// <summary>True: a failing time-stamp request leaves the signature without a time-stamp instead of failing.</summary>
        public bool IgnoreTimestampFailure { get; set; }
    }
}

namespace SBPAdES
{
    public static partial class __Global
    {
        /// <summary>Registers PAdES. Nothing needs registering in the stand-in.</summary>
        public static void Initialize()
        {
        }
    }

    public enum TSBPAdESSignatureType
    {
        /// <summary>PAdES-BES: CMS signature with the signing-certificate attribute (ETSI.CAdES.detached).</summary>
        pastEnhanced
    }

    /// <summary>Raised when the handler has built the validator for the signer's chain, before it runs.</summary>
    public delegate void TSBPDFCertValidatorPreparedEvent(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert);

    /// <summary>Revocation data (certificates, CRLs, OCSP responses) to be written into the document security store.</summary>
    public partial class TElDSSRevocationInfo
    {
        internal readonly List<byte[]> Certificates = new List<byte[]>();
        internal readonly List<byte[]> CRLs = new List<byte[]>();
        internal readonly List<byte[]> OCSPResponses = new List<byte[]>();

        public void Clear()
        {
            Certificates.Clear();
            CRLs.Clear();
            OCSPResponses.Clear();
        }
    }

    /// <summary>PAdES signing handler: a CMS signature validated against the signer's chain.</summary>
    public partial class TElPDFAdvancedPublicKeySecurityHandler : SBPDFSecurity.TElPDFPublicKeySecurityHandler
    {
        public TElPDFAdvancedPublicKeySecurityHandler()
        {
            DSSRevocationInfo = new TElDSSRevocationInfo();
        }

        public TSBPAdESSignatureType PAdESSignatureType { get; set; }
        /// <summary>Option bits; callers set 7.</summary>
        public int PAdESOptions { get; set; }
        /// <summary>True: revocation data of the chain is collected and stored in DSSRevocationInfo.</summary>
        public bool AutoCollectRevocationInfo { get; set; }
        public bool IgnoreChainValidationErrors { get; set; }
        public TElDSSRevocationInfo DSSRevocationInfo { get; private set; }

        public event TSBPDFCertValidatorPreparedEvent OnCertValidatorPrepared;
    }
}
