// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// PKCS#7 messages (SBPKCS7) and the one-call message classes (SBMessages). Parsing and signature
// verification are handed on to BouncyCastle's CMS classes.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using SBX509;
using BcAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace SBPKCS7
{
    public static partial class __Global
    {
        /// <summary>id-data (1.2.840.113549.1.7.1), DER content bytes.</summary>
        public static readonly byte[] SB_OID_PKCS7_DATA = SBStrUtils.__Global.StrToOID("1.2.840.113549.1.7.1");
    }

    /// <summary>A list of attributes: attribute i has a type OID (DER content bytes) and values, each
    /// value the full DER encoding of one AttributeValue. Count++ adds an empty slot.</summary>
    public partial class TElPKCS7Attributes
    {
        internal readonly List<byte[]> Types = new List<byte[]>();
        internal readonly List<SBUtils.TElByteArrayList> ValueLists = new List<SBUtils.TElByteArrayList>();

        public TElPKCS7Attributes()
        {
        }

        internal TElPKCS7Attributes(Asn1Set attributes) : this()
        {
            if (attributes == null)
                return;
            foreach (Asn1Encodable e in attributes)
            {
                BcAttribute a = BcAttribute.GetInstance(e);
                int i = Count++;
                Types[i] = global::SecureBlackbox.Core.Der.Content(a.AttrType.GetDerEncoded());
                foreach (Asn1Encodable v in a.AttrValues)
                    ValueLists[i].Add(v.GetDerEncoded());
            }
        }

        public int Count
        {
            get { return Types.Count; }
            set
            {
                while (Types.Count < value)
                {
                    Types.Add(new byte[0]);
                    ValueLists.Add(new SBUtils.TElByteArrayList());
                }
                while (Types.Count > value)
                {
                    Types.RemoveAt(Types.Count - 1);
                    ValueLists.RemoveAt(ValueLists.Count - 1);
                }
            }
        }

        public byte[] get_Attributes(int Index) { return Types[Index]; }

        public void set_Attributes(int Index, byte[] OID) { Types[Index] = OID; }

        public SBUtils.TElByteArrayList get_Values(int Index) { return ValueLists[Index]; }

        /// <summary>Index of the first attribute of the type, or -1.</summary>
        public int FindAttribute(byte[] OID)
        {
            for (int i = 0; i < Types.Count; i++)
                if (global::SecureBlackbox.Core.Der.Equal(Types[i], OID))
                    return i;
            return -1;
        }

        internal Org.BouncyCastle.Asn1.Cms.AttributeTable ToAttributeTable()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            for (int i = 0; i < Types.Count; i++)
            {
                Asn1EncodableVector values = new Asn1EncodableVector();
                foreach (byte[] value in ValueLists[i].Items)
                    values.Add(Asn1Object.FromByteArray(value));
                v.Add(new BcAttribute(global::SecureBlackbox.Core.Der.OidFromContent(Types[i]), new DerSet(values)));
            }
            return new Org.BouncyCastle.Asn1.Cms.AttributeTable(v);
        }
    }

    /// <summary>Issuer and serial number of a signer's certificate.</summary>
    public partial class TElPKCS7Issuer
    {
        internal Func<TElX509Certificate> FindCertificate;

        public TElPKCS7Issuer()
        {
            Issuer = new SBRDN.TElRelativeDistinguishedName();
        }

        internal TElPKCS7Issuer(SignerID id, Func<TElX509Certificate> find) : this()
        {
            if (id.Issuer != null)
                Issuer = SBRDN.TElRelativeDistinguishedName.FromName(id.Issuer);
            if (id.SerialNumber != null)
                SerialNumber = id.SerialNumber.ToByteArray();
            FindCertificate = find;
        }

        public SBRDN.TElRelativeDistinguishedName Issuer { get; private set; }
        public byte[] SerialNumber { get; set; }

        /// <summary>Start of validity of the signer's certificate (found among the message's certificates).</summary>
        public DateTime ValidFrom
        {
            get
            {
                TElX509Certificate cert = FindCertificate == null ? null : FindCertificate();
                if (cert == null)
                    throw new InvalidOperationException("The signer's certificate is not in the message");
                return cert.ValidFrom;
            }
        }
    }

    /// <summary>One SignerInfo.</summary>
    public partial class TElPKCS7Signer
    {
        internal SignerInformation BC;

        internal TElPKCS7Signer(SignerInformation signer, Func<TElX509Certificate> find)
        {
            BC = signer;
            Issuer = new TElPKCS7Issuer(signer.SignerID, find);
            EncryptedDigest = signer.GetSignature();
            AuthenticatedAttributes = new TElPKCS7Attributes(signer.ToSignerInfo().SignedAttrs);
            UnauthenticatedAttributes = new TElPKCS7Attributes(signer.ToSignerInfo().UnsignedAttrs);
        }

        public TElPKCS7Issuer Issuer { get; private set; }
        /// <summary>The signature value.</summary>
        public byte[] EncryptedDigest { get; private set; }
        public TElPKCS7Attributes AuthenticatedAttributes { get; private set; }
        public TElPKCS7Attributes UnauthenticatedAttributes { get; private set; }

        /// <summary>The SignerInfo with the unsigned attributes as they are now.</summary>
        internal SignerInformation Updated()
        {
            return SignerInformation.ReplaceUnsignedAttributes(BC, UnauthenticatedAttributes.ToAttributeTable());
        }
    }

    public partial class TElPKCS7SignedData
    {
        internal readonly List<TElPKCS7Signer> Signers = new List<TElPKCS7Signer>();

        internal TElPKCS7SignedData()
        {
            Certificates = new SBCustomCertStorage.TElMemoryCertStorage();
        }

        public int SignerCount { get { return Signers.Count; } }

        public TElPKCS7Signer get_Signers(int Index) { return Signers[Index]; }

        /// <summary>The certificates embedded in the message.</summary>
        public SBCustomCertStorage.TElMemoryCertStorage Certificates { get; private set; }
    }

    /// <summary>A PKCS#7 (CMS) message; the program reads SignedData.</summary>
    public partial class TElPKCS7Message
    {
        /// <summary>The buffer holds no PKCS#7 message.</summary>
        public const int SB_PKCS7_ERROR_INVALID_FORMAT = 8198;
        /// <summary>The message is not SignedData.</summary>
        public const int SB_PKCS7_ERROR_NO_DATA = 8203;

        internal CmsSignedData BC;

        public TElPKCS7Message()
        {
        }

        public TElPKCS7SignedData SignedData { get; private set; }

        /// <summary>Parses a message; 0 on success, 8198 when it is no PKCS#7, 8203 when it is not SignedData.</summary>
        public int LoadFromBuffer(byte[] Buffer)
        {
            SignedData = null;
            BC = null;
            CmsSignedData data;
            int result = global::SecureBlackbox.Core.Cms.Parse(Buffer, out data);
            if (result != 0)
                return result;
            BC = data;
            SignedData = new TElPKCS7SignedData();
            foreach (Org.BouncyCastle.X509.X509Certificate c in global::SecureBlackbox.Core.Cms.Certificates(data))
                SignedData.Certificates.List.Add(TElX509Certificate.FromBC(c));
            TElPKCS7SignedData sd = SignedData;
            foreach (SignerInformation si in data.GetSignerInfos().GetSigners())
            {
                SignerInformation s = si;
                SignedData.Signers.Add(new TElPKCS7Signer(si, () => global::SecureBlackbox.Core.Cms.FindSigner(s.SignerID, sd.Certificates)));
            }
            return 0;
        }

        /// <summary>Reads Count bytes of the stream and parses them (see LoadFromBuffer).</summary>
        public int LoadFromStream(Stream Stream, int Count)
        {
            byte[] buffer = new byte[Count];
            int read = 0;
            while (read < Count)
            {
                int n = Stream.Read(buffer, read, Count - read);
                if (n <= 0)
                    break;
                read += n;
            }
            if (read < Count)
                Array.Resize(ref buffer, read);
            return LoadFromBuffer(buffer);
        }

        /// <summary>Writes the message (DER), with the signers' unsigned attributes as they are now.</summary>
        public void SaveToStream(Stream Stream)
        {
            if (BC == null)
                throw new InvalidOperationException("No message is loaded");
            List<SignerInformation> signers = new List<SignerInformation>();
            foreach (TElPKCS7Signer s in SignedData.Signers)
                signers.Add(s.Updated());
            CmsSignedData updated = CmsSignedData.ReplaceSigners(BC, new SignerInformationStore(signers));
            byte[] der = updated.ContentInfo.GetEncoded(Asn1Encodable.Der);
            Stream.Write(der, 0, der.Length);
        }
    }
}

namespace SBMessages
{
    /// <summary>Verifies an enveloping PKCS#7 signed message and gives back its content.</summary>
    public partial class TElMessageVerifier
    {
        /// <summary>Verify: the output buffer is too small; OutSize is set to the size needed.</summary>
        public const int SB_MESSAGE_ERROR_BUFFER_TOO_SMALL = 8196;
        public const int SB_MESSAGE_ERROR_INVALID_FORMAT = 8198;
        public const int SB_MESSAGE_ERROR_NO_CERTIFICATE = 8199;
        public const int SB_MESSAGE_ERROR_NO_SIGNED_DATA = 8203;
        public const int SB_MESSAGE_ERROR_INVALID_SIGNATURE = 8204;
        public const int SB_MESSAGE_ERROR_INVALID_DIGEST = 8205;
        public const int SB_MESSAGE_ERROR_UNSUPPORTED_DIGEST_ALGORITHM = 8212;
        public const int SB_MESSAGE_ERROR_VERIFICATION_FAILED = 8214;

        public TElMessageVerifier()
        {
            Certificates = new SBCustomCertStorage.TElMemoryCertStorage();
        }

        /// <summary>Option bits as the program passes them (it passes 5). The stand-in always uses the
        /// certificates embedded in the message, plus those of CertStorage, and always checks the digests.</summary>
        public int VerificationOptions { get; set; }

        /// <summary>More certificates to find the signers' certificates in.</summary>
        public SBCustomCertStorage.TElCustomCertStorage CertStorage { get; set; }

        /// <summary>The certificates embedded in the message last verified.</summary>
        public SBCustomCertStorage.TElMemoryCertStorage Certificates { get; private set; }

        /// <summary>Verifies every signer of InBuffer and copies the signed content to OutBuffer.
        /// 0: all signatures are valid; 8196: OutBuffer (OutSize bytes usable) is too small, OutSize is set
        /// to the content size; 8198: not PKCS#7; 8203: not SignedData, or no content or no signer;
        /// 8199: a signer's certificate is missing; 8204: a signature is invalid; 8205: a message digest
        /// does not match the content; 8212: unsupported algorithm; 8214: another failure.</summary>
        public int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            Certificates.List.Clear();
            CmsSignedData data;
            int result = global::SecureBlackbox.Core.Cms.Parse(InBuffer, out data);
            if (result != 0)
                return result;
            foreach (Org.BouncyCastle.X509.X509Certificate c in global::SecureBlackbox.Core.Cms.Certificates(data))
                Certificates.List.Add(TElX509Certificate.FromBC(c));

            CmsProcessable signedContent = data.SignedContent;
            if (signedContent == null)
                return SB_MESSAGE_ERROR_NO_SIGNED_DATA;
            MemoryStream contentStream = new MemoryStream();
            signedContent.Write(contentStream);
            byte[] content = contentStream.ToArray();

            var signers = data.GetSignerInfos().GetSigners();
            if (signers.Count == 0)
                return SB_MESSAGE_ERROR_NO_SIGNED_DATA;
            foreach (SignerInformation si in signers)
            {
                TElX509Certificate cert = global::SecureBlackbox.Core.Cms.FindSigner(si.SignerID, Certificates);
                if (cert == null && CertStorage != null)
                    cert = global::SecureBlackbox.Core.Cms.FindSigner(si.SignerID, CertStorage);
                if (cert == null)
                    return SB_MESSAGE_ERROR_NO_CERTIFICATE;
                result = global::SecureBlackbox.Core.Cms.VerifySigner(si, cert);
                if (result != 0)
                    return result;
            }

            int capacity = OutBuffer == null ? 0 : Math.Min(OutBuffer.Length, OutSize);
            if (capacity < content.Length)
            {
                OutSize = content.Length;
                return SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
            }
            Array.Copy(content, OutBuffer, content.Length);
            OutSize = content.Length;
            return 0;
        }
    }

    /// <summary>Makes a PKCS#7 signed message of a buffer with the certificates of CertStorage.</summary>
    public partial class TElMessageSigner
    {
        public TElMessageSigner()
        {
        }

        public int HashAlgorithm { get; set; }
        public SBCustomCertStorage.TElCustomCertStorage CertStorage { get; set; }

        /// <summary>Signs InCount bytes of InBuffer from InIndex into OutBuffer from OutIndex.
        /// Returns 0, or 8196 with OutCount set to the size needed when the buffer is too small.</summary>
        public int Sign(byte[] InBuffer, int InIndex, int InCount, byte[] OutBuffer, int OutIndex, ref int OutCount, bool Detached)
        {
            return SignBuffer(InBuffer, InIndex, InCount, OutBuffer, OutIndex, ref OutCount, Detached);
        }
    }

    /// <summary>Makes a PKCS#7 EnvelopedData of a buffer for the certificates of CertStorage.</summary>
    public partial class TElMessageEncryptor
    {
        public TElMessageEncryptor()
        {
        }

        /// <summary>Content encryption algorithm (the program passes 28673 or 28676).</summary>
        public int Algorithm { get; set; }
        public int BitsInKey { get; set; }
        public SBCustomCertStorage.TElCustomCertStorage CertStorage { get; set; }

        /// <summary>Returns 0, or 8196 with OutSize set to the size needed when the buffer is too small.</summary>
        public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            throw new NotImplementedException();
        }
    }
}

namespace SecureBlackbox.Core
{
    using SBCustomCertStorage;

    /// <summary>CMS helpers shared by SBPKCS7, SBMessages and SBCMS.</summary>
    internal static class Cms
    {
        /// <summary>0 and the SignedData; 8198 when the buffer is no ContentInfo; 8203 when it is not SignedData.</summary>
        internal static int Parse(byte[] buffer, out CmsSignedData data)
        {
            data = null;
            Org.BouncyCastle.Asn1.Cms.ContentInfo ci;
            try
            {
                ci = Org.BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(Asn1Object.FromByteArray(buffer));
            }
            catch
            {
                return 8198;
            }
            if (ci == null)
                return 8198;
            if (!PkcsObjectIdentifiers.SignedData.Equals(ci.ContentType))
                return 8203;
            try
            {
                data = new CmsSignedData(ci);
                data.GetSignerInfos();
            }
            catch
            {
                data = null;
                return 8198;
            }
            return 0;
        }

        internal static IEnumerable<Org.BouncyCastle.X509.X509Certificate> Certificates(CmsSignedData data)
        {
            return data.GetCertificates().EnumerateMatches(null);
        }

        /// <summary>The certificate the signer identifier names (issuer and serial, or key identifier), or null.</summary>
        internal static TElX509Certificate FindSigner(SignerID id, TElCustomCertStorage storage)
        {
            for (int i = 0; i < storage.Count; i++)
            {
                TElX509Certificate c = storage.get_Certificates(i);
                if (id.Match(c.Certificate))
                    return c;
            }
            return null;
        }

        /// <summary>0 when the signature and the message digest check with the certificate's key;
        /// 8204 invalid signature, 8205 digest mismatch, 8212 unsupported algorithm, 8214 other failure.</summary>
        internal static int VerifySigner(SignerInformation si, TElX509Certificate cert)
        {
            try
            {
                return si.Verify(cert.Certificate.GetPublicKey()) ? 0 : 8204;
            }
            catch (CmsException e)
            {
                if (e.Message.IndexOf("digest", StringComparison.OrdinalIgnoreCase) >= 0)
                    return 8205;
                if (e.InnerException is Org.BouncyCastle.Security.SecurityUtilityException)
                    return 8212;
                return 8204;
            }
            catch (Org.BouncyCastle.Security.SecurityUtilityException)
            {
                return 8212;
            }
            catch
            {
                return 8214;
            }
        }
    }
}
