// Stand-in for the SecureBlackbox library (commercial, not served): SBPDFSecurity and SBPAdES, written from their callers in EasySign.
// The handlers carry the settings a signature is made with and make its value for TElPDFDocument.Close(true):
// a detached CMS SignedData over the signed byte ranges, built with BouncyCastle and signed with the
// certificate's private key (the Mono store's key, or a key loaded with the certificate), with the
// optional RFC 3161 time-stamp of the signature value as an unsigned attribute; the PAdES handler adds
// the signing-certificate-v2 attribute and leaves the signing time to the PDF (ETSI.CAdES.detached).
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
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
        /// <summary>Raw PKCS#1 signature of the byte range (adbe.x509.rsa_sha1). A PKCS#1 value has no
        /// room for the time-stamp its callers ask for, so the stand-in writes this kind as a PKCS#7
        /// detached signature too.</summary>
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

        /// <summary>The /SubFilter of the signature dictionary.</summary>
        internal virtual string SubFilter
        {
            get { return "adbe.pkcs7.detached"; }
        }

        /// <summary>The certificate of CertStorage that has a private key.</summary>
        internal TElX509Certificate SigningCertificate()
        {
            if (CertStorage != null)
                for (int i = 0; i < CertStorage.Count; i++)
                    if (CertStorage.get_Certificates(i).PrivateKeyExists)
                        return CertStorage.get_Certificates(i);
            throw new InvalidOperationException("No certificate with a private key to sign with");
        }

        /// <summary>Checks made before the value is computed (none for plain PKCS#7).</summary>
        internal virtual void BeforeSigning(TElX509Certificate Signer)
        {
        }

        /// <summary>The signed attributes besides content type and message digest.</summary>
        internal virtual AttributeTable SignedAttributes(TElX509Certificate Signer, DateTime SigningTime)
        {
            return new AttributeTable(new Asn1EncodableVector(
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.SigningTime, new DerSet(new Org.BouncyCastle.Asn1.Cms.Time(SigningTime.ToUniversalTime())))));
        }

        /// <summary>A detached CMS SignedData over Content, signed with Signer's key, carrying the certificates
        /// of CertStorage and, when TSPClient is set, the time-stamp of the signature value.</summary>
        internal byte[] SignDetached(byte[] Content, TElX509Certificate Signer, DateTime SigningTime)
        {
            BeforeSigning(Signer);
            string digest = global::SecureBlackbox.Core.Algorithms.DigestName(HashAlgorithm == 0 ? SBConstants.Unit.SB_ALGORITHM_DGST_SHA256 : HashAlgorithm);
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            CmsAttributeTableGenerator attributes = new AttributesWithout(new DefaultSignedAttributeTableGenerator(SignedAttributes(Signer, SigningTime)), SignedAttributes(Signer, SigningTime)[CmsAttributes.SigningTime] == null);
            generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder()
                .WithSignedAttributeGenerator(attributes)
                .Build(SignatureFactory(Signer, digest), Signer.Certificate));
            List<Org.BouncyCastle.X509.X509Certificate> certificates = new List<Org.BouncyCastle.X509.X509Certificate>();
            for (int i = 0; i < CertStorage.Count; i++)
                certificates.Add(CertStorage.get_Certificates(i).Certificate);
            generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(certificates));
            CmsSignedData signed = generator.Generate(new CmsProcessableByteArray(Content), false);
            if (TSPClient != null)
            {
                try
                {
                    SignerInformation signer = new List<SignerInformation>(signed.GetSignerInfos().GetSigners())[0];
                    byte[] token = TSPClient.StampData(signer.GetSignature());
                    Asn1EncodableVector unsigned = new Asn1EncodableVector(
                        new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token))));
                    signer = SignerInformation.ReplaceUnsignedAttributes(signer, new AttributeTable(unsigned));
                    signed = CmsSignedData.ReplaceSigners(signed, new SignerInformationStore(signer));
                }
                catch (Exception)
                {
                    if (!IgnoreTimestampFailure)
                        throw;
                }
            }
            return signed.GetEncoded(Asn1Encodable.Der);
        }

        /// <summary>Signs with the key that goes with Signer: a key loaded with it, or the store's key.</summary>
        private static ISignatureFactory SignatureFactory(TElX509Certificate Signer, string Digest)
        {
            string name = Digest.Replace("-", "");
            if (Signer.TokenKey != null)
                return Signer.TokenKey.SignatureFactory(name);
            if (Signer.BCPrivateKey != null)
                return new Asn1SignatureFactory(name + (Signer.BCPrivateKey is Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters ? "WITHECDSA" : "WITHRSA"), Signer.BCPrivateKey);
            return new StoreKeySignatureFactory(Signer.SystemCertificate, name);
        }

        /// <summary>The default signed attributes, without a signing time unless Keep.</summary>
        private sealed class AttributesWithout : CmsAttributeTableGenerator
        {
            private readonly CmsAttributeTableGenerator inner;
            private readonly bool dropSigningTime;

            internal AttributesWithout(CmsAttributeTableGenerator Inner, bool DropSigningTime)
            {
                inner = Inner;
                dropSigningTime = DropSigningTime;
            }

            public AttributeTable GetAttributes(IDictionary<CmsAttributeTableParameter, object> parameters)
            {
                AttributeTable table = inner.GetAttributes(parameters);
                return dropSigningTime ? table.Remove(CmsAttributes.SigningTime) : table;
            }
        }

        /// <summary>RSA PKCS#1 v1.5 signatures made by the private key the system store keeps for a certificate.</summary>
        private sealed class StoreKeySignatureFactory : ISignatureFactory
        {
            private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;
            private readonly string digest;

            internal StoreKeySignatureFactory(System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate, string Digest)
            {
                certificate = Certificate;
                digest = Digest;
            }

            public object AlgorithmDetails
            {
                get
                {
                    DerObjectIdentifier oid = digest == "SHA1" ? PkcsObjectIdentifiers.Sha1WithRsaEncryption : PkcsObjectIdentifiers.Sha256WithRsaEncryption;
                    return new AlgorithmIdentifier(oid, DerNull.Instance);
                }
            }

            public IStreamCalculator<IBlockResult> CreateCalculator()
            {
                return new Calculator(this);
            }

            private sealed class Calculator : IStreamCalculator<IBlockResult>
            {
                private readonly StoreKeySignatureFactory factory;
                private readonly MemoryStream data = new MemoryStream();

                internal Calculator(StoreKeySignatureFactory Factory)
                {
                    factory = Factory;
                }

                public Stream Stream
                {
                    get { return data; }
                }

                public IBlockResult GetResult()
                {
                    System.Security.Cryptography.HashAlgorithmName hash = factory.digest == "SHA1" ? System.Security.Cryptography.HashAlgorithmName.SHA1 : System.Security.Cryptography.HashAlgorithmName.SHA256;
                    System.Security.Cryptography.RSA key = System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(factory.certificate);
                    if (key == null)
                        throw new InvalidOperationException("The store holds no RSA private key for the certificate");
                    return new SimpleBlockResult(key.SignData(data.ToArray(), hash, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
                }
            }
        }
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

        internal override string SubFilter
        {
            get { return "ETSI.CAdES.detached"; }
        }

        /// <summary>PAdES: the signing-certificate-v2 attribute (SHA-256 of the signer's certificate, its
        /// issuer and serial) and no CMS signing time (the time is the PDF's /M). Before signing the
        /// signer's chain is validated with the validator OnCertValidatorPrepared has prepared, unless
        /// IgnoreChainValidationErrors.</summary>
        internal override AttributeTable SignedAttributes(TElX509Certificate Signer, DateTime SigningTime)
        {
            Org.BouncyCastle.X509.X509Certificate certificate = Signer.Certificate;
            EssCertIDv2 id = new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", certificate.GetEncoded()),
                new IssuerSerial(new GeneralNames(new GeneralName(certificate.IssuerDN)), new DerInteger(certificate.SerialNumber)));
            return new AttributeTable(new Asn1EncodableVector(
                new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(new SigningCertificateV2(new[] { id })))));
        }

        internal override void BeforeSigning(TElX509Certificate Signer)
        {
            TElX509CertificateValidator validator = new TElX509CertificateValidator();
            if (CertStorage != null)
                validator.AddTrustedCertificates(CertStorage);
            if (OnCertValidatorPrepared != null)
                OnCertValidatorPrepared(this, ref validator, Signer);
            if (IgnoreChainValidationErrors)
                return;
            TSBCertificateValidity validity = TSBCertificateValidity.cvInvalid;
            int reason = 0;
            validator.Validate(Signer, ref validity, ref reason);
            if (validity != TSBCertificateValidity.cvOk && validity != TSBCertificateValidity.cvSelfSigned)
                throw new InvalidOperationException("The signer's certificate chain does not validate (" + validity + ", reason " + reason + ")");
        }
    }
}
