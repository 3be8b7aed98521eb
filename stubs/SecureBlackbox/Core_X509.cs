// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// the X.509 certificate (one class serves nsoftware.SecureBlackbox.SBX509.TElX509Certificate and
// SBX509.TElX509Certificate, the second deriving from the first), SBX509, SBRDN and SBX509Ext.
// Parsing is handed on to BouncyCastle; Windows-store certificates keep their X509Certificate2.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace nsoftware.SecureBlackbox.SBX509
{
    /// <summary>An X.509 certificate, optionally with its private key.</summary>
    public partial class TElX509Certificate : Component
    {
        internal BcCertificate BC;
        internal byte[] Der;
        /// <summary>The store's certificate (Windows store / Mono X509Store), with its private key when it has one.</summary>
        internal System.Security.Cryptography.X509Certificates.X509Certificate2 SystemCertificate;
        /// <summary>A private key loaded with the certificate (PKCS#12).</summary>
        internal Org.BouncyCastle.Crypto.AsymmetricKeyParameter BCPrivateKey;

        private global::SBRDN.TElRelativeDistinguishedName subjectRDN, issuerRDN;
        private global::SBX509.TName subjectName, issuerName;
        private global::SBX509Ext.TElCertificateExtensions extensions;

        public TElX509Certificate()
        {
        }

        /// <summary>Error code when the buffer holds no certificate the stand-in can read.</summary>
        internal const int ErrorInvalidCertificate = 1;

        /// <summary>Loads a certificate from Count bytes at Start: DER, PEM or PKCS#12 (with Password).
        /// Returns 0 on success.</summary>
        public int LoadFromBufferAuto(byte[] Buffer, int Start, int Count, string Password)
        {
            byte[] data = new byte[Count];
            Array.Copy(Buffer, Start, data, 0, Count);
            try
            {
                BcCertificate cert = null;
                try
                {
                    cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(data);
                }
                catch
                {
                    cert = null;
                }
                if (cert == null)
                {
                    Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                    store.Load(new System.IO.MemoryStream(data), (Password ?? "").ToCharArray());
                    foreach (string alias in store.Aliases)
                    {
                        if (store.IsKeyEntry(alias))
                        {
                            cert = store.GetCertificate(alias).Certificate;
                            BCPrivateKey = store.GetKey(alias).Key;
                            break;
                        }
                    }
                    if (cert == null)
                        return ErrorInvalidCertificate;
                }
                SetCertificate(cert);
                return 0;
            }
            catch
            {
                return ErrorInvalidCertificate;
            }
        }

        internal void SetCertificate(BcCertificate cert)
        {
            BC = cert;
            Der = cert.GetEncoded();
            subjectRDN = issuerRDN = null;
            subjectName = issuerName = null;
            extensions = null;
        }

        internal void SetCertificate(byte[] der)
        {
            SetCertificate(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(der));
        }

        internal BcCertificate Certificate
        {
            get
            {
                if (BC == null)
                    throw new InvalidOperationException("No certificate is loaded");
                return BC;
            }
        }

        /// <summary>Copies the certificate into Target; the private key too when CopyPrivateKey.</summary>
        internal void CopyTo(TElX509Certificate Target, bool CopyPrivateKey)
        {
            Target.SetCertificate(Certificate);
            Target.StorageName = StorageName;
            if (CopyPrivateKey)
            {
                Target.SystemCertificate = SystemCertificate;
                Target.BCPrivateKey = BCPrivateKey;
                Target.TokenKey = TokenKey;
            }
        }

        /// <summary>The DER encoding.</summary>
        public byte[] CertificateBinary
        {
            get { Certificate.GetHashCode(); return (byte[])Der.Clone(); }
        }

        /// <summary>The serial number: the content bytes of its DER INTEGER.</summary>
        public byte[] SerialNumber
        {
            get { return Certificate.SerialNumber.ToByteArray(); }
        }

        public DateTime ValidFrom
        {
            get { return Certificate.NotBefore.ToUniversalTime(); }
        }

        public DateTime ValidTo
        {
            get { return Certificate.NotAfter.ToUniversalTime(); }
        }

        public global::SBRDN.TElRelativeDistinguishedName SubjectRDN
        {
            get
            {
                if (subjectRDN == null)
                    subjectRDN = global::SBRDN.TElRelativeDistinguishedName.FromName(Certificate.SubjectDN);
                return subjectRDN;
            }
        }

        public global::SBRDN.TElRelativeDistinguishedName IssuerRDN
        {
            get
            {
                if (issuerRDN == null)
                    issuerRDN = global::SBRDN.TElRelativeDistinguishedName.FromName(Certificate.IssuerDN);
                return issuerRDN;
            }
        }

        public global::SBX509.TName SubjectName
        {
            get
            {
                if (subjectName == null)
                    subjectName = new global::SBX509.TName(SubjectRDN);
                return subjectName;
            }
        }

        public global::SBX509.TName IssuerName
        {
            get
            {
                if (issuerName == null)
                    issuerName = new global::SBX509.TName(IssuerRDN);
                return issuerName;
            }
        }

        public global::SBX509Ext.TElCertificateExtensions Extensions
        {
            get
            {
                if (extensions == null)
                    extensions = new global::SBX509Ext.TElCertificateExtensions(Certificate);
                return extensions;
            }
        }

        /// <summary>Name of the system store the certificate was read from ("MY", "ROOT"...); empty otherwise.</summary>
        public string StorageName { get; set; } = "";

        /// <summary>True when a private key is attached (store key, PKCS#12 key or token key).</summary>
        public bool PrivateKeyExists
        {
            get { return BCPrivateKey != null || TokenKey != null || (SystemCertificate != null && SystemCertificate.HasPrivateKey); }
        }

        /// <summary>True when the certificate may be used to sign: its key usage (when present) allows
        /// digital signatures or non-repudiation, and, for a certificate bound to a system store, the
        /// store holds its private key. A certificate loaded from a buffer has its key elsewhere (a
        /// token, a cloud service), so only its key usage decides.</summary>
        public bool CanSign
        {
            get
            {
                bool[] usage = Certificate.GetKeyUsage();
                bool usageOk = usage == null || (usage.Length > 0 && usage[0]) || (usage.Length > 1 && usage[1]);
                if (!usageOk)
                    return false;
                if (SystemCertificate != null || !string.IsNullOrEmpty(StorageName))
                    return PrivateKeyExists;
                return true;
            }
        }

        /// <summary>The certificate as a .NET X509Certificate2; with IncludePrivateKey, the store's
        /// certificate (bound to its private key) when there is one.</summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 ToX509Certificate2(bool IncludePrivateKey)
        {
            if (IncludePrivateKey && SystemCertificate != null)
                return SystemCertificate;
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(CertificateBinary);
        }

        /// <summary>True when this certificate is Other's issuer (names match and the signature checks).</summary>
        internal bool IsIssuerOf(TElX509Certificate Other)
        {
            if (!Certificate.SubjectDN.Equivalent(Other.Certificate.IssuerDN))
                return false;
            try
            {
                Other.Certificate.Verify(Certificate.GetPublicKey());
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool SameAs(TElX509Certificate Other)
        {
            return Other != null && global::SecureBlackbox.Core.Der.Equal(Der, Other.Der);
        }
    }
}

namespace SBX509
{
    /// <summary>The classic name of the certificate class; all members are in the base class.</summary>
    public partial class TElX509Certificate : nsoftware.SecureBlackbox.SBX509.TElX509Certificate
    {
        public TElX509Certificate()
        {
        }

        internal static TElX509Certificate FromDer(byte[] der)
        {
            TElX509Certificate result = new TElX509Certificate();
            result.SetCertificate(der);
            return result;
        }

        internal static TElX509Certificate FromBC(Org.BouncyCastle.X509.X509Certificate cert)
        {
            TElX509Certificate result = new TElX509Certificate();
            result.SetCertificate(cert);
            return result;
        }

        internal TElX509Certificate Clone(bool CopyPrivateKey)
        {
            TElX509Certificate result = new TElX509Certificate();
            CopyTo(result, CopyPrivateKey);
            return result;
        }
    }

    /// <summary>The usual attributes of a distinguished name, as strings ("" when absent).</summary>
    public partial class TName
    {
        internal TName(SBRDN.TElRelativeDistinguishedName rdn)
        {
            Country = rdn.GetString("2.5.4.6");
            StateOrProvince = rdn.GetString("2.5.4.8");
            Locality = rdn.GetString("2.5.4.7");
            Organization = rdn.GetString("2.5.4.10");
            OrganizationUnit = rdn.GetString("2.5.4.11");
            CommonName = rdn.GetString("2.5.4.3");
            EMailAddress = rdn.GetString("1.2.840.113549.1.9.1");
        }

        public string Country { get; set; }
        public string StateOrProvince { get; set; }
        public string Locality { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string CommonName { get; set; }
        public string EMailAddress { get; set; }
    }

    /// <summary>Outcome of a certificate validation.</summary>
    public enum TSBCertificateValidity
    {
        cvOk = 0,
        cvSelfSigned = 1,
        cvInvalid = 2,
        cvStorageError = 3,
        cvChainUnvalidated = 4
    }

    /// <summary>Outcome of checking a signature (CMS signer, OCSP response).</summary>
    public enum TSBCMSSignatureValidity
    {
        csvValid = 0,
        csvInvalid = 1,
        csvSignerNotFound = 2,
        csvGeneralFailure = 3
    }

    /// <summary>Lets the application judge a TLS server certificate.</summary>
    public delegate void TSBCertificateValidateEvent(object Sender, TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason);
}

namespace SBRDN
{
    /// <summary>A distinguished name as a list of (type OID, value) pairs, in the certificate's order.
    /// OIDs are DER content bytes; values are the content bytes of the attribute value.</summary>
    public partial class TElRelativeDistinguishedName
    {
        internal readonly List<byte[]> OIDs = new List<byte[]>();
        internal readonly List<byte[]> ValueList = new List<byte[]>();
        internal readonly List<int> Tags = new List<int>();

        public TElRelativeDistinguishedName()
        {
        }

        internal static TElRelativeDistinguishedName FromName(X509Name name)
        {
            return FromAsn1((Asn1Sequence)name.ToAsn1Object());
        }

        internal static TElRelativeDistinguishedName FromAsn1(Asn1Sequence name)
        {
            TElRelativeDistinguishedName result = new TElRelativeDistinguishedName();
            foreach (Asn1Encodable set in name)
            {
                foreach (Asn1Encodable atv in (Asn1Set)set.ToAsn1Object())
                {
                    Asn1Sequence seq = (Asn1Sequence)atv.ToAsn1Object();
                    byte[] oid = global::SecureBlackbox.Core.Der.Content(seq[0].GetDerEncoded());
                    byte[] value = seq[1].GetDerEncoded();
                    result.OIDs.Add(oid);
                    result.Tags.Add(value[0]);
                    result.ValueList.Add(global::SecureBlackbox.Core.Der.Content(value));
                }
            }
            return result;
        }

        public int Count { get { return OIDs.Count; } }

        public byte[] get_OIDs(int Index) { return OIDs[Index]; }

        public byte[] get_Values(int Index) { return ValueList[Index]; }

        public int get_Tags(int Index) { return Tags[Index]; }

        /// <summary>Values[i], the same as get_Values(i).</summary>
        public SBUtils.TElIndexedProperty<byte[]> Values
        {
            get { return new SBUtils.TElIndexedProperty<byte[]>(i => ValueList[i], () => ValueList.Count); }
        }

        /// <summary>Index of the first pair with the type OID (DER content bytes), or -1.</summary>
        public int IndexOf(byte[] OID)
        {
            for (int i = 0; i < OIDs.Count; i++)
                if (global::SecureBlackbox.Core.Der.Equal(OIDs[i], OID))
                    return i;
            return -1;
        }

        public int Add(byte[] OID, byte[] Value, int Tag)
        {
            OIDs.Add(OID);
            ValueList.Add(Value);
            Tags.Add(Tag);
            return OIDs.Count - 1;
        }

        public void Clear()
        {
            OIDs.Clear();
            ValueList.Clear();
            Tags.Clear();
        }

        public void Assign(TElRelativeDistinguishedName Source)
        {
            Clear();
            if (Source == null)
                return;
            OIDs.AddRange(Source.OIDs);
            ValueList.AddRange(Source.ValueList);
            Tags.AddRange(Source.Tags);
        }

        /// <summary>The name as text, e.g. "C=RO, O=Org, CN=Name".</summary>
        public string SaveToDNString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < OIDs.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                DerObjectIdentifier oid = global::SecureBlackbox.Core.Der.OidFromContent(OIDs[i]);
                string symbol;
                if (!X509Name.DefaultSymbols.TryGetValue(oid, out symbol))
                    symbol = oid.Id;
                sb.Append(symbol).Append('=').Append(DecodeString(Tags[i], ValueList[i]));
            }
            return sb.ToString();
        }

        /// <summary>The first value of the type as a string, "" when absent.</summary>
        internal string GetString(string oid)
        {
            int i = IndexOf(SBStrUtils.__Global.StrToOID(oid));
            return i < 0 ? "" : DecodeString(Tags[i], ValueList[i]);
        }

        internal static string DecodeString(int tag, byte[] content)
        {
            switch (tag)
            {
                case 0x1E: return Encoding.BigEndianUnicode.GetString(content);
                case 0x1C: return new UTF32Encoding(true, false).GetString(content);
                case 0x14: return Encoding.GetEncoding("ISO-8859-1").GetString(content);
                default: return Encoding.UTF8.GetString(content);
            }
        }

        /// <summary>Same pairs in the same order; string values compared without case.</summary>
        internal bool SameAs(TElRelativeDistinguishedName Other)
        {
            if (Other == null || Other.Count != Count)
                return false;
            for (int i = 0; i < Count; i++)
            {
                if (!global::SecureBlackbox.Core.Der.Equal(OIDs[i], Other.OIDs[i]))
                    return false;
                if (!global::SecureBlackbox.Core.Der.Equal(ValueList[i], Other.ValueList[i]) &&
                    !string.Equals(DecodeString(Tags[i], ValueList[i]).Trim(), DecodeString(Other.Tags[i], Other.ValueList[i]).Trim(), StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }
}

namespace SBX509Ext
{
    /// <summary>Kind of a general name (RFC 5280 GeneralName choice order).</summary>
    public enum TSBGeneralName
    {
        gnOtherName,
        gnRFC822Name,
        gnDNSName,
        gnX400Address,
        gnDirectoryName,
        gnEdiPartyName,
        gnUniformResourceIdentifier,
        gnIPAddress,
        gnRegisteredID,
        gnUnknown
    }

    /// <summary>One general name; the string of the kinds that are not set is "".</summary>
    public partial class TElGeneralName
    {
        public TElGeneralName()
        {
            NameType = TSBGeneralName.gnUnknown;
        }

        internal TElGeneralName(GeneralName name) : this()
        {
            NameType = (TSBGeneralName)name.TagNo;
            switch (name.TagNo)
            {
                case GeneralName.Rfc822Name: rfc822 = ((IAsn1String)name.Name).GetString(); break;
                case GeneralName.DnsName: dns = ((IAsn1String)name.Name).GetString(); break;
                case GeneralName.UniformResourceIdentifier: uri = ((IAsn1String)name.Name).GetString(); break;
                case GeneralName.DirectoryName: DirectoryName = SBRDN.TElRelativeDistinguishedName.FromName(X509Name.GetInstance(name.Name)); break;
            }
        }

        private string rfc822 = "", dns = "", uri = "";

        public TSBGeneralName NameType { get; set; }

        public string RFC822Name
        {
            get { return rfc822; }
            set { rfc822 = value ?? ""; NameType = TSBGeneralName.gnRFC822Name; }
        }

        public string DNSName
        {
            get { return dns; }
            set { dns = value ?? ""; NameType = TSBGeneralName.gnDNSName; }
        }

        public string UniformResourceIdentifier
        {
            get { return uri; }
            set { uri = value ?? ""; NameType = TSBGeneralName.gnUniformResourceIdentifier; }
        }

        public SBRDN.TElRelativeDistinguishedName DirectoryName { get; private set; } = new SBRDN.TElRelativeDistinguishedName();

        public void Assign(TElGeneralName Source)
        {
            rfc822 = Source.rfc822;
            dns = Source.dns;
            uri = Source.uri;
            DirectoryName = new SBRDN.TElRelativeDistinguishedName();
            DirectoryName.Assign(Source.DirectoryName);
            NameType = Source.NameType;
        }
    }

    /// <summary>A list of general names.</summary>
    public partial class TElGeneralNames
    {
        internal readonly List<TElGeneralName> Names = new List<TElGeneralName>();

        public TElGeneralNames()
        {
        }

        internal TElGeneralNames(GeneralNames names)
        {
            if (names != null)
                foreach (GeneralName n in names.GetNames())
                    Names.Add(new TElGeneralName(n));
        }

        public int Count { get { return Names.Count; } }

        public TElGeneralName get_Names(int Index) { return Names[Index]; }
    }

    public partial class TElSubjectAlternativeNameExtension
    {
        internal TElSubjectAlternativeNameExtension(GeneralNames names)
        {
            Content = new TElGeneralNames(names);
        }

        public TElGeneralNames Content { get; private set; }
    }

    public partial class TElDistributionPoint
    {
        internal TElDistributionPoint(DistributionPoint point)
        {
            GeneralNames names = null;
            if (point.DistributionPointName != null && point.DistributionPointName.Type == DistributionPointName.FullName)
                names = GeneralNames.GetInstance(point.DistributionPointName.Name);
            Name = new TElGeneralNames(names);
        }

        /// <summary>The full name of the point (its URLs).</summary>
        public TElGeneralNames Name { get; private set; }
    }

    public partial class TElCRLDistributionPointsExtension
    {
        internal readonly List<TElDistributionPoint> Points = new List<TElDistributionPoint>();

        internal TElCRLDistributionPointsExtension(CrlDistPoint ext)
        {
            if (ext != null)
                foreach (DistributionPoint p in ext.GetDistributionPoints())
                    Points.Add(new TElDistributionPoint(p));
        }

        public int Count { get { return Points.Count; } }

        public TElDistributionPoint get_DistributionPoints(int Index) { return Points[Index]; }
    }

    public partial class TElAccessDescription
    {
        internal TElAccessDescription(AccessDescription description)
        {
            AccessMethod = global::SecureBlackbox.Core.Der.Content(description.AccessMethod.GetDerEncoded());
            AccessLocation = new TElGeneralName(description.AccessLocation);
        }

        /// <summary>DER content bytes of the method OID (OCSP: 1.3.6.1.5.5.7.48.1).</summary>
        public byte[] AccessMethod { get; private set; }

        public TElGeneralName AccessLocation { get; private set; }
    }

    public partial class TElAuthorityInformationAccessExtension
    {
        internal readonly List<TElAccessDescription> Descriptions = new List<TElAccessDescription>();

        internal TElAuthorityInformationAccessExtension(AuthorityInformationAccess ext)
        {
            if (ext != null)
                foreach (AccessDescription d in ext.GetAccessDescriptions())
                    Descriptions.Add(new TElAccessDescription(d));
        }

        public int Count { get { return Descriptions.Count; } }

        public TElAccessDescription get_AccessDescriptions(int Index) { return Descriptions[Index]; }
    }

    /// <summary>The certificate's extensions the program reads; an absent extension reads as empty.</summary>
    public partial class TElCertificateExtensions
    {
        /// <summary>
        /// Only the subject alternative name, CRL distribution points and authority information
        /// access extensions are built in this stub, each reading as empty when the certificate
        /// lacks it. The SecureBlackbox extensions object also carries others, such as key usage
        /// and basic constraints, which this stub does not offer.
        /// </summary>
        internal TElCertificateExtensions(Org.BouncyCastle.X509.X509Certificate cert)
        {
            SubjectAlternativeName = new TElSubjectAlternativeNameExtension(
                GeneralNames.GetInstance(Value(cert, X509Extensions.SubjectAlternativeName)));
            CRLDistributionPoints = new TElCRLDistributionPointsExtension(
                CrlDistPoint.GetInstance(Value(cert, X509Extensions.CrlDistributionPoints)));
            AuthorityInformationAccess = new TElAuthorityInformationAccessExtension(
                Org.BouncyCastle.Asn1.X509.AuthorityInformationAccess.GetInstance(Value(cert, X509Extensions.AuthorityInfoAccess)));
        }

        private static Asn1Object Value(Org.BouncyCastle.X509.X509Certificate cert, DerObjectIdentifier oid)
        {
            Asn1OctetString value = cert.GetExtensionValue(oid);
            return value == null ? null : Asn1Object.FromByteArray(value.GetOctets());
        }

        public TElSubjectAlternativeNameExtension SubjectAlternativeName { get; private set; }
        public TElCRLDistributionPointsExtension CRLDistributionPoints { get; private set; }
        public TElAuthorityInformationAccessExtension AuthorityInformationAccess { get; private set; }
    }
}

namespace SBUtils
{
    /// <summary>An indexed property (Values[i], Certificates[i]) over a getter.</summary>
    public sealed partial class TElIndexedProperty<T>
    {
        private readonly Func<int, T> getter;
        private readonly Func<int> count;

        internal TElIndexedProperty(Func<int, T> Getter, Func<int> Count)
        {
            getter = Getter;
            count = Count;
        }

        public T this[int Index] { get { return getter(Index); } }

        public int Count { get { return count(); } }
    }
}
