// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// CRLs (SBCRL, SBCRLStorage) and the certificate chain validator (SBCertValidator).
// CRL parsing is handed on to BouncyCastle.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using SBX509;
using BcCrl = Org.BouncyCastle.X509.X509Crl;

namespace SBCRL
{
    /// <summary>Base of the CRL kinds.</summary>
    public partial class TElAbstractCRL : Component
    {
        /// <summary>Checks the CRL's signature with the key of CACertificate: 0 when it is valid.</summary>
        public virtual int Validate(TElX509Certificate CACertificate)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>One revoked certificate of a CRL.</summary>
    public partial class TElRevocationItem
    {
        internal TElRevocationItem(Org.BouncyCastle.X509.X509CrlEntry entry)
        {
            SerialNumber = entry.SerialNumber.ToByteArray();
            RevocationDate = entry.RevocationDate.ToUniversalTime();
        }

        public byte[] SerialNumber { get; private set; }
        public DateTime RevocationDate { get; private set; }
    }

    /// <summary>An X.509 CRL.</summary>
    public partial class TElCertificateRevocationList : TElAbstractCRL
    {
        /// <summary>The buffer holds no CRL in the expected encoding.</summary>
        public const int SB_CRL_ERROR_INVALID_FORMAT = 8705;
        /// <summary>Validate: the CRL's signature does not check with the CA key.</summary>
        public const int SB_CRL_ERROR_INVALID_SIGNATURE = 8706;

        internal BcCrl BC;
        private readonly List<TElRevocationItem> items = new List<TElRevocationItem>();
        private SBRDN.TElRelativeDistinguishedName issuer = new SBRDN.TElRelativeDistinguishedName();

        public TElCertificateRevocationList()
        {
        }

        /// <summary>Loads a DER CRL. Returns 0, or 8705 when the buffer is not a DER CRL (try PEM).</summary>
        public int LoadFromBuffer(byte[] Buffer)
        {
            if (Buffer == null || Buffer.Length < 2 || Buffer[0] != 0x30)
                return SB_CRL_ERROR_INVALID_FORMAT;
            return Load(Buffer);
        }

        /// <summary>Loads a PEM CRL. Returns 0, or 8705.</summary>
        public int LoadFromBufferPEM(byte[] Buffer, string Passphrase)
        {
            // Passphrase is ignored in this stub, so an encrypted PEM CRL cannot be loaded.
            // SecureBlackbox takes the passphrase to decrypt such a PEM block.
            if (Buffer == null || Encoding.ASCII.GetString(Buffer).IndexOf("-----BEGIN X509 CRL-----", StringComparison.Ordinal) < 0)
                return SB_CRL_ERROR_INVALID_FORMAT;
            return Load(Buffer);
        }

        private int Load(byte[] buffer)
        {
            BcCrl crl;
            try
            {
                crl = new Org.BouncyCastle.X509.X509CrlParser().ReadCrl(buffer);
            }
            catch
            {
                crl = null;
            }
            if (crl == null)
                return SB_CRL_ERROR_INVALID_FORMAT;
            BC = crl;
            items.Clear();
            var revoked = crl.GetRevokedCertificates();
            if (revoked != null)
                foreach (Org.BouncyCastle.X509.X509CrlEntry e in revoked)
                    items.Add(new TElRevocationItem(e));
            issuer = SBRDN.TElRelativeDistinguishedName.FromName(crl.IssuerDN);
            return 0;
        }

        private BcCrl Crl
        {
            get
            {
                if (BC == null)
                    throw new InvalidOperationException("No CRL is loaded");
                return BC;
            }
        }

        public SBRDN.TElRelativeDistinguishedName Issuer { get { return issuer; } }

        public DateTime ThisUpdate { get { return Crl.ThisUpdate.ToUniversalTime(); } }

        public DateTime NextUpdate
        {
            get
            {
                if (Crl.NextUpdate == null)
                    throw new InvalidOperationException("The CRL has no next update time");
                return Crl.NextUpdate.Value.ToUniversalTime();
            }
        }

        public int Count { get { return items.Count; } }

        public TElRevocationItem get_Items(int Index) { return items[Index]; }

        /// <summary>Index of the entry for the certificate's serial number, or -1.
        /// The CRL must have been issued by the certificate's issuer; otherwise -1.</summary>
        public int IndexOf(TElX509Certificate Certificate)
        {
            if (!Crl.IssuerDN.Equivalent(Certificate.Certificate.IssuerDN))
                return -1;
            byte[] serial = Certificate.SerialNumber;
            for (int i = 0; i < items.Count; i++)
                if (global::SecureBlackbox.Core.Der.Equal(items[i].SerialNumber, serial))
                    return i;
            return -1;
        }

        public bool IsPresent(TElX509Certificate Certificate)
        {
            return IndexOf(Certificate) >= 0;
        }

        /// <summary>The entry for the certificate, or null.</summary>
        public TElRevocationItem GetCertItem(TElX509Certificate Certificate)
        {
            int i = IndexOf(Certificate);
            return i < 0 ? null : items[i];
        }

        public override int Validate(TElX509Certificate CACertificate)
        {
            try
            {
                Crl.Verify(CACertificate.Certificate.GetPublicKey());
                return 0;
            }
            catch (Org.BouncyCastle.Security.InvalidKeyException)
            {
                return SB_CRL_ERROR_INVALID_SIGNATURE;
            }
            catch (Org.BouncyCastle.Security.SignatureException)
            {
                return SB_CRL_ERROR_INVALID_SIGNATURE;
            }
        }
    }
}

namespace SBCRLStorage
{
    /// <summary>A list of CRLs.</summary>
    public partial class TElCustomCRLStorage : Component
    {
        internal readonly List<SBCRL.TElCertificateRevocationList> List = new List<SBCRL.TElCertificateRevocationList>();

        public int Count { get { return List.Count; } }

        public SBCRL.TElCertificateRevocationList get_CRLs(int Index) { return List[Index]; }

        public int Add(SBCRL.TElCertificateRevocationList CRL)
        {
            List.Add(CRL);
            return List.Count - 1;
        }

        public void Clear() { List.Clear(); }
    }

    public partial class TElMemoryCRLStorage : TElCustomCRLStorage
    {
        public TElMemoryCRLStorage()
        {
        }
    }

    /// <summary>Base of the objects that download CRLs for the validator.</summary>
    public partial class TElCustomCRLRetriever : Component
    {
    }
}

namespace SBCertValidator
{
    using SBCRL;
    using SBCRLStorage;
    using SBCustomCertStorage;
    using SBOCSPClient;
    using SBX509Ext;

    public delegate void TSBCertificateValidatorOCSPErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode);
    public delegate void TSBCertificateValidatorCRLErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElCustomCRLRetriever Retriever, int ErrorCode);
    public delegate void TSBCertificateValidatorAfterCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue);
    public delegate void TSBCertificateValidatorAfterCRLUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElAbstractCRL CRL);
    public delegate void TSBCertificateValidatorAfterOCSPResponseUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response);
    public delegate void TSBCertificateValidatorBeforeCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate);
    public delegate void TSBCertificateValidatorBeforeCRLRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever);
    public delegate void TSBCertificateValidatorBeforeOCSPClientUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient OCSPClient);
    public delegate void TSBCertificateValidatorCACertificateNeededEvent(object Sender, TElX509Certificate Certificate, ref TElX509Certificate CACertificate);
    public delegate void TSBCertificateValidatorCRLNeededEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs);
    public delegate void TSBCertificateValidatorCRLRetrievedEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, TElAbstractCRL CRL);
    public delegate void TSBCertificateValidatorBeforeCertificateProcessingEvent(object Sender, TElX509Certificate Certificate, TSBCertificateValidity Validity, int Reason);

    /// <summary>The validator's log.</summary>
    public partial class TElCertificateValidatorLogger
    {
        public TElCertificateValidatorLogger()
        {
            Log = new SBUtils.TElStringList();
        }

        public SBUtils.TElStringList Log { get; private set; }
    }

    /// <summary>Builds and checks a certificate chain (trust, validity, revocation by CRL/OCSP).</summary>
    public partial class TElX509CertificateValidator : Component
    {
        internal readonly List<TElCustomCertStorage> TrustedCertificates = new List<TElCustomCertStorage>();
        internal readonly List<TElCustomCRLStorage> KnownCRLs = new List<TElCustomCRLStorage>();

        public TElX509CertificateValidator()
        {
            InternalLogger = new TElCertificateValidatorLogger();
        }

        public bool CheckCRL { get; set; }
        public bool CheckOCSP { get; set; }
        public bool MandatoryCRLCheck { get; set; }
        public bool MandatoryOCSPCheck { get; set; }
        public bool MandatoryRevocationCheck { get; set; }
        public bool UseSystemStorages { get; set; }
        public TElCertificateValidatorLogger InternalLogger { get; private set; }

        public event TSBCertificateValidatorOCSPErrorEvent OnOCSPError;
        public event TSBCertificateValidatorCRLErrorEvent OnCRLError;
        public event TSBCertificateValidatorAfterCertificateValidationEvent OnAfterCertificateValidation;
        public event TSBCertificateValidatorAfterCRLUseEvent OnAfterCRLUse;
        public event TSBCertificateValidatorAfterOCSPResponseUseEvent OnAfterOCSPResponseUse;
        public event TSBCertificateValidatorBeforeCertificateValidationEvent OnBeforeCertificateValidation;
        public event TSBCertificateValidatorBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse;
        public event TSBCertificateValidatorBeforeOCSPClientUseEvent OnBeforeOCSPClientUse;
        public event TSBCertificateValidatorCACertificateNeededEvent OnCACertificateNeeded;
        public event TSBCertificateValidatorCRLNeededEvent OnCRLNeeded;
        public event TSBCertificateValidatorCRLRetrievedEvent OnCRLRetrieved;
        public event TSBCertificateValidatorBeforeCertificateProcessingEvent OnBeforeCertificateProcessing;

        public void AddTrustedCertificates(TElCustomCertStorage Storage)
        {
            TrustedCertificates.Add(Storage);
        }

        public void AddKnownCRLs(TElCustomCRLStorage Storage)
        {
            if (Storage != null)
                KnownCRLs.Add(Storage);
        }

        /// <summary>Validates Certificate's chain now; Validity and Reason get the outcome.</summary>
        public void Validate(TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason)
        {
            ValidateChain(Certificate, ref Validity, ref Reason); // Core_Validator.cs
        }
    }
}
