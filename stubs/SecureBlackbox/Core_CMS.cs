// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// CMS signed messages (SBCMS), their validity values (SBPKICommon) and time-stamp token info (SBTSPCommon).
// Reading and validating are handed on to BouncyCastle; making signatures too (Core_CMSSign.cs); time stamps are asked for through SBHTTPTSPClient (Core_TSP.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using SBCustomCertStorage;
using SBPKCS7;
using SBX509;

namespace SBPKICommon
{
    /// <summary>Outcome of a full validation of a CMS signature (signature, time stamps, chain).
    /// The asv* and csv* names are two spellings of one value.</summary>
    public enum TSBCMSAdvancedSignatureValidity
    {
        asvValid = 0,
        asvCorrupt = 1,
        asvNoSigner = 2,
        asvCounterSignatureInvalid = 3,
        asvTimestampInvalid = 4,
        asvBrokenCertificateChain = 5,
        asvUntrusted = 6,
        asvGeneralFailure = 7,
        csvValid = asvValid,
        csvSignatureCorrupted = asvCorrupt,
        csvSignerNotFound = asvNoSigner,
        csvBadCountersignature = asvCounterSignatureInvalid,
        csvBadTimestamp = asvTimestampInvalid,
        csvCertificateCorrupted = asvBrokenCertificateChain,
        csvUntrusted = asvUntrusted,
        csvFailure = asvGeneralFailure
    }
}

namespace SBTSPCommon
{
    /// <summary>The information of an RFC 3161 time-stamp token.</summary>
    public partial class TElClientTSPInfo
    {
        internal Org.BouncyCastle.Tsp.TimeStampToken BC;

        public TElClientTSPInfo()
        {
        }

        /// <summary>Parses a TimeStampToken (a CMS ContentInfo); 0 on success, 8198 when it is none.</summary>
        public int ParseCMS(byte[] Buffer)
        {
            try
            {
                BC = new Org.BouncyCastle.Tsp.TimeStampToken(new CmsSignedData(Buffer));
                return 0;
            }
            catch
            {
                BC = null;
                return 8198;
            }
        }

        private Org.BouncyCastle.Tsp.TimeStampToken Token
        {
            get
            {
                if (BC == null)
                    throw new InvalidOperationException("No time-stamp token is loaded");
                return BC;
            }
        }

        /// <summary>The time of the stamp (UTC).</summary>
        public DateTime Time { get { return Token.TimeStampInfo.GenTime.ToUniversalTime(); } }

        /// <summary>The message imprint (the hash that was stamped).</summary>
        public byte[] MessageImprint { get { return Token.TimeStampInfo.GetMessageImprintDigest(); } }

        public byte[] SerialNumber { get { return Token.TimeStampInfo.SerialNumber.ToByteArray(); } }
    }
}

namespace SBCMS
{
    using SBPKICommon;

    /// <summary>The signed content of a message; for a detached signature it is supplied with Init.</summary>
    public partial class TElCMSContent
    {
        internal Stream Stream;
        internal long Offset;
        internal long StreamSize;
        internal byte[] Bytes;

        /// <summary>The content is Size bytes of Stream from Offset.</summary>
        public void Init(Stream Stream, long Offset, long Size)
        {
            this.Stream = Stream;
            this.Offset = Offset;
            this.StreamSize = Size;
            Bytes = null;
        }

        /// <summary>Size of the content in bytes (0 when there is none).</summary>
        public long Size
        {
            get { return Bytes != null ? Bytes.Length : (Stream != null ? StreamSize : 0); }
        }

        /// <summary>Reads up to Count bytes of the content from Position into Buffer at Offset;
        /// returns the number of bytes read (0 at the end).</summary>
        public int Read(byte[] Buffer, int Offset, int Count, long Position)
        {
            long left = Size - Position;
            if (left <= 0 || Count <= 0)
                return 0;
            int n = (int)Math.Min(Count, left);
            if (Bytes != null)
            {
                Array.Copy(Bytes, Position, Buffer, Offset, n);
                return n;
            }
            Stream.Position = this.Offset + Position;
            return Stream.Read(Buffer, Offset, n);
        }

        internal CmsProcessable Processable()
        {
            if (Bytes != null)
                return new CmsProcessableByteArray(Bytes);
            if (Stream != null)
                return new global::SecureBlackbox.Core.StreamSegment(Stream, Offset, StreamSize);
            return null;
        }
    }

    /// <summary>An RFC 3161 time stamp embedded in a signature.</summary>
    public partial class TElCMSTimestamp
    {
        internal TElCMSTimestamp(byte[] token)
        {
            Info = new SBTSPCommon.TElClientTSPInfo();
            if (Info.ParseCMS(token) != 0)
                throw new InvalidOperationException("The time-stamp attribute holds no time-stamp token");
            Certificates = new TElMemoryCertStorage();
            CmsSignedData data = Info.BC.ToCmsSignedData();
            foreach (Org.BouncyCastle.X509.X509Certificate c in global::SecureBlackbox.Core.Cms.Certificates(data))
                Certificates.List.Add(TElX509Certificate.FromBC(c));
            foreach (SignerInformation si in data.GetSignerInfos().GetSigners())
                Signatures.Add(new TElCMSSignature(si, Certificates, null));
        }

        internal readonly List<TElCMSSignature> Signatures = new List<TElCMSSignature>();

        public SBTSPCommon.TElClientTSPInfo Info { get; private set; }
        /// <summary>The certificates in the token (the TSA's).</summary>
        public TElMemoryCertStorage Certificates { get; private set; }
        public int SignatureCount { get { return Signatures.Count; } }
        public TElCMSSignature get_Signatures(int Index) { return Signatures[Index]; }

        /// <summary>True when the token's signature checks and it stamps Signature.</summary>
        internal bool IsValidFor(byte[] signature)
        {
            try
            {
                Org.BouncyCastle.Tsp.TimeStampToken token = Info.BC;
                TElX509Certificate tsa = global::SecureBlackbox.Core.Cms.FindSigner(token.SignerID, Certificates);
                if (tsa == null)
                    return false;
                token.Validate(tsa.Certificate);
                string alg = Org.BouncyCastle.Security.DigestUtilities.GetAlgorithmName(new DerObjectIdentifier(token.TimeStampInfo.MessageImprintAlgOid));
                byte[] hash = Org.BouncyCastle.Security.DigestUtilities.CalculateDigest(alg, signature);
                return global::SecureBlackbox.Core.Der.Equal(hash, token.TimeStampInfo.GetMessageImprintDigest());
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>One signature (SignerInfo) of a CMS signed message.</summary>
    public partial class TElCMSSignature
    {
        internal SignerInformation BC;
        internal TElCustomCertStorage MessageCertificates;
        internal TElSignedCMSMessage Message;
        private readonly List<TElCMSTimestamp> timestamps = new List<TElCMSTimestamp>();

        internal TElCMSSignature(SignerInformation signer, TElCustomCertStorage certificates, TElSignedCMSMessage message)
        {
            BC = signer;
            MessageCertificates = certificates;
            Message = message;
            Signer = new TElPKCS7Issuer(signer.SignerID, () => global::SecureBlackbox.Core.Cms.FindSigner(BC.SignerID, MessageCertificates));
            CustomSignedAttributes = new TElPKCS7Attributes(signer.ToSignerInfo().SignedAttrs);
            UnsignedAttributes = new TElPKCS7Attributes(signer.ToSignerInfo().UnsignedAttrs);
            DigestAlgorithmOID = signer.DigestAlgOid;
            Org.BouncyCastle.Asn1.Cms.AttributeTable signed = signer.SignedAttributes;
            Org.BouncyCastle.Asn1.Cms.Attribute time = signed == null ? null : signed[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtSigningTime];
            if (time != null)
                SigningTime = Org.BouncyCastle.Asn1.Cms.Time.GetInstance(time.AttrValues[0]).ToDateTime().ToUniversalTime();
            Org.BouncyCastle.Asn1.Cms.AttributeTable unsigned = signer.UnsignedAttributes;
            if (unsigned != null)
                foreach (Org.BouncyCastle.Asn1.Cms.Attribute a in unsigned.GetAll(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken))
                    foreach (Asn1Encodable v in a.AttrValues)
                        timestamps.Add(new TElCMSTimestamp(v.GetDerEncoded()));
        }

        internal string DigestAlgorithmOID;

        /// <summary>Identifies the signer's certificate (issuer and serial number).</summary>
        public TElPKCS7Issuer Signer { get; private set; }
        /// <summary>The signed attributes (for a signature read from a message: all of them).</summary>
        public TElPKCS7Attributes CustomSignedAttributes { get; private set; }
        public TElPKCS7Attributes UnsignedAttributes { get; private set; }
        public byte[] ContentType { get; set; }
        /// <summary>Digest algorithm for signing (28929 SHA-1, 28932 SHA-256).</summary>
        public int DigestAlgorithm { get; set; }
        /// <summary>Signing option bits (the program passes 39 = 32|4|2|1).</summary>
        public int SigningOptions { get; set; }
        /// <summary>The signing-time attribute (UTC); default(DateTime) when the signature has none.</summary>
        public DateTime SigningTime { get; set; }

        public int TimestampCount { get { return timestamps.Count; } }
        public TElCMSTimestamp get_Timestamps(int Index) { return timestamps[Index]; }

        /// <summary>Makes the signature with Certificate's private key; Storage gives the chain to embed.</summary>
        public void Sign(TElX509Certificate Certificate, TElCustomCertStorage Storage)
        {
            SignContent(Certificate, Storage);
        }

        /// <summary>Asks the TSA for a time stamp of the signature value and adds it as an unsigned attribute.
        /// Throws when the signature is not made yet or the TSA gives no valid token. The signature's
        /// SignerInformation (and the message's, when it holds this signer) is replaced by the stamped one.</summary>
        public void AddTimestamp(SBHTTPTSPClient.TElHTTPTSPClient TSPClient)
        {
            if (BC == null)
                throw new InvalidOperationException("The signature is not made yet");
            byte[] token = TSPClient.StampData(BC.GetSignature());
            int index = UnsignedAttributes.Count++;
            UnsignedAttributes.set_Attributes(index, global::SecureBlackbox.Core.Der.Content(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken.GetDerEncoded()));
            UnsignedAttributes.get_Values(index).Add(token);
            SignerInformation stamped = SignerInformation.ReplaceUnsignedAttributes(BC, UnsignedAttributes.ToAttributeTable());
            if (Message != null && Message.BC != null)
            {
                List<SignerInformation> signers = new List<SignerInformation>();
                foreach (SignerInformation si in Message.BC.GetSignerInfos().GetSigners())
                    signers.Add(global::SecureBlackbox.Core.Der.Equal(si.GetSignature(), BC.GetSignature()) ? stamped : si);
                Message.BC = CmsSignedData.ReplaceSigners(Message.BC, new SignerInformationStore(signers));
            }
            BC = stamped;
            timestamps.Add(new TElCMSTimestamp(token));
        }

        private TElX509Certificate SignerCertificate()
        {
            TElX509Certificate cert = global::SecureBlackbox.Core.Cms.FindSigner(BC.SignerID, MessageCertificates);
            if (cert == null && Message != null && Message.CertStorage != null)
                cert = global::SecureBlackbox.Core.Cms.FindSigner(BC.SignerID, Message.CertStorage);
            return cert;
        }

        /// <summary>0 valid, 8204 bad signature, 8205 digest mismatch, 8199 no signer certificate, other failure codes.</summary>
        private int CheckSignature()
        {
            TElX509Certificate cert = SignerCertificate();
            if (cert == null)
                return 8199;
            SignerInformation si = BC;
            if (Message != null)
                si = Message.SignerWithContent(BC);
            if (si == null)
                return 8203;
            return global::SecureBlackbox.Core.Cms.VerifySigner(si, cert);
        }

        /// <summary>Checks the signature and its message digest against the content.</summary>
        public TSBCMSSignatureValidity Validate()
        {
            switch (CheckSignature())
            {
                case 0: return TSBCMSSignatureValidity.csvValid;
                case 8199: return TSBCMSSignatureValidity.csvSignerNotFound;
                case 8204:
                case 8205: return TSBCMSSignatureValidity.csvInvalid;
                default: return TSBCMSSignatureValidity.csvGeneralFailure;
            }
        }

        /// <summary>Full validation now (see Validate(DateTime)); the option bits are not used.</summary>
        public TSBCMSAdvancedSignatureValidity Validate(int Options)
        {
            return Validate(DateTime.UtcNow);
        }

        /// <summary>Checks the signature, each time stamp (its signature and that it stamps this
        /// signature), and the signer's chain at ValidationMoment: built from the message's certificates
        /// and the system stores "CA" and "ROOT", it must end at a certificate of "ROOT" (else asvUntrusted),
        /// each link's signature must check and each certificate be valid then (else asvBrokenCertificateChain).</summary>
        public TSBCMSAdvancedSignatureValidity Validate(DateTime ValidationMoment)
        {
            switch (CheckSignature())
            {
                case 0: break;
                case 8199: return TSBCMSAdvancedSignatureValidity.asvNoSigner;
                case 8204:
                case 8205: return TSBCMSAdvancedSignatureValidity.asvCorrupt;
                default: return TSBCMSAdvancedSignatureValidity.asvGeneralFailure;
            }
            byte[] signature = BC.GetSignature();
            foreach (TElCMSTimestamp t in timestamps)
                if (!t.IsValidFor(signature))
                    return TSBCMSAdvancedSignatureValidity.asvTimestampInvalid;
            return global::SecureBlackbox.Core.Chain.Check(SignerCertificate(), MessageCertificates, ValidationMoment);
        }
    }

    /// <summary>A CMS SignedData message.</summary>
    public partial class TElSignedCMSMessage : Component
    {
        internal CmsSignedData BC;
        private readonly List<TElCMSSignature> signatures = new List<TElCMSSignature>();

        public TElSignedCMSMessage()
        {
            Content = new TElCMSContent();
            Certificates = new TElMemoryCertStorage();
        }

        public TElCMSContent Content { get; private set; }
        /// <summary>The certificates embedded in the message.</summary>
        public TElMemoryCertStorage Certificates { get; private set; }
        /// <summary>Certificates to embed when signing / to look signers up in.</summary>
        public TElCustomCertStorage CertStorage { get; set; }
        /// <summary>True when the message does not carry its content.</summary>
        public bool Detached { get; set; }
        public byte[] ContentType { get; set; }
        public int ContentVersion { get; set; }
        public bool UseUndefSize { get; set; }

        public int SignatureCount { get { return signatures.Count; } }
        public TElCMSSignature get_Signatures(int Index) { return signatures[Index]; }

        /// <summary>Reads and parses the whole CMS stream (from its position).</summary>
        public void Open(Stream CMSStream)
        {
            Open(CMSStream, null, 0, 0);
        }

        /// <summary>Parses CMSCount bytes of CMSStream (0: the rest of the stream); DataStream, when
        /// given, is the detached content (DataCount bytes, 0: the rest).</summary>
        public void Open(Stream CMSStream, Stream DataStream, long CMSCount, long DataCount)
        {
            Close();
            MemoryStream ms = new MemoryStream();
            if (CMSCount > 0)
            {
                byte[] buffer = new byte[CMSCount];
                int read = 0;
                while (read < CMSCount)
                {
                    int n = CMSStream.Read(buffer, read, (int)(CMSCount - read));
                    if (n <= 0)
                        break;
                    read += n;
                }
                ms.Write(buffer, 0, read);
            }
            else
                CMSStream.CopyTo(ms);
            CmsSignedData data;
            int result = global::SecureBlackbox.Core.Cms.Parse(ms.ToArray(), out data);
            if (result != 0)
                throw new InvalidDataException("The stream holds no CMS signed data (error " + result + ")");
            BC = data;
            Detached = data.SignedContent == null;
            if (!Detached)
            {
                MemoryStream content = new MemoryStream();
                data.SignedContent.Write(content);
                Content.Bytes = content.ToArray();
            }
            else if (DataStream != null)
                Content.Init(DataStream, DataStream.Position, DataCount > 0 ? DataCount : DataStream.Length - DataStream.Position);
            ContentType = global::SecureBlackbox.Core.Der.Content(new DerObjectIdentifier(data.SignedContentType.Id).GetDerEncoded());
            foreach (Org.BouncyCastle.X509.X509Certificate c in global::SecureBlackbox.Core.Cms.Certificates(data))
                Certificates.List.Add(TElX509Certificate.FromBC(c));
            foreach (SignerInformation si in data.GetSignerInfos().GetSigners())
                signatures.Add(new TElCMSSignature(si, Certificates, this));
        }

        /// <summary>The signer as found in a message parsed with its content, so its digest can be checked.</summary>
        internal SignerInformation SignerWithContent(SignerInformation signer)
        {
            CmsProcessable content = Content.Processable();
            if (content == null)
                return null;
            CmsSignedData withContent = new CmsSignedData(content, BC.ContentInfo);
            return FindSame(withContent, signer);
        }

        private static SignerInformation FindSame(CmsSignedData data, SignerInformation signer)
        {
            byte[] sig = signer.GetSignature();
            foreach (SignerInformation s in data.GetSignerInfos().GetSigners())
                if (global::SecureBlackbox.Core.Der.Equal(s.GetSignature(), sig))
                    return s;
            return null;
        }

        /// <summary>Starts a new message over Count bytes of DataStream from Offset.</summary>
        public void CreateNew(Stream DataStream, long Offset, long Count)
        {
            StartNew(DataStream, Offset, Count);
        }

        /// <summary>Adds a new, unsigned signature; returns its index.</summary>
        public int AddSignature()
        {
            return NewSignature();
        }

        /// <summary>Writes the message (DER).</summary>
        public void Save(Stream Stream)
        {
            Write(Stream);
        }

        /// <summary>Forgets the message.</summary>
        public void Close()
        {
            BC = null;
            signatures.Clear();
            Certificates.List.Clear();
            Content = new TElCMSContent();
            Detached = false;
        }
    }
}

namespace SecureBlackbox.Core
{
    /// <summary>Count bytes of a stream from Offset, as CMS content.</summary>
    internal sealed class StreamSegment : CmsProcessable
    {
        private readonly Stream stream;
        private readonly long offset, size;

        internal StreamSegment(Stream stream, long offset, long size)
        {
            this.stream = stream;
            this.offset = offset;
            this.size = size;
        }

        public void Write(Stream output)
        {
            stream.Position = offset;
            byte[] buffer = new byte[65536];
            long left = size;
            while (left > 0)
            {
                int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (n <= 0)
                    break;
                output.Write(buffer, 0, n);
                left -= n;
            }
        }
    }

    /// <summary>Chain check for CMS signers against the Windows stores "CA" and "ROOT".</summary>
    internal static class Chain
    {
        internal static SBPKICommon.TSBCMSAdvancedSignatureValidity Check(TElX509Certificate cert, TElCustomCertStorage extra, DateTime moment)
        {
            SBWinCertStorage.TElWinCertStorage roots = new SBWinCertStorage.TElWinCertStorage();
            roots.SystemStores.Add("ROOT");
            SBWinCertStorage.TElWinCertStorage cas = new SBWinCertStorage.TElWinCertStorage();
            cas.SystemStores.Add("CA");
            List<TElX509Certificate> pool = new List<TElX509Certificate>();
            for (int i = 0; i < extra.Count; i++) pool.Add(extra.get_Certificates(i));
            for (int i = 0; i < cas.Count; i++) pool.Add(cas.get_Certificates(i));
            for (int i = 0; i < roots.Count; i++) pool.Add(roots.get_Certificates(i));

            TElX509Certificate current = cert;
            for (int depth = 0; depth < 16; depth++)
            {
                if (moment < current.ValidFrom || moment > current.ValidTo)
                    return SBPKICommon.TSBCMSAdvancedSignatureValidity.asvBrokenCertificateChain;
                if (current.Certificate.SubjectDN.Equivalent(current.Certificate.IssuerDN))
                {
                    if (!current.IsIssuerOf(current))
                        return SBPKICommon.TSBCMSAdvancedSignatureValidity.asvBrokenCertificateChain;
                    return roots.IndexOf(current) >= 0 ? SBPKICommon.TSBCMSAdvancedSignatureValidity.asvValid
                        : SBPKICommon.TSBCMSAdvancedSignatureValidity.asvUntrusted;
                }
                // Certificates of the same name but another key are not the issuer: without the
                // issuer the chain ends untrusted.
                TElX509Certificate issuer = null;
                foreach (TElX509Certificate c in pool)
                {
                    if (c.Certificate.SubjectDN.Equivalent(current.Certificate.IssuerDN) && c.IsIssuerOf(current))
                    {
                        issuer = c;
                        break;
                    }
                }
                if (issuer == null)
                    return SBPKICommon.TSBCMSAdvancedSignatureValidity.asvUntrusted;
                if (roots.IndexOf(issuer) >= 0)
                    return moment < issuer.ValidFrom || moment > issuer.ValidTo
                        ? SBPKICommon.TSBCMSAdvancedSignatureValidity.asvBrokenCertificateChain
                        : SBPKICommon.TSBCMSAdvancedSignatureValidity.asvValid;
                current = issuer;
            }
            return SBPKICommon.TSBCMSAdvancedSignatureValidity.asvBrokenCertificateChain;
        }
    }
}
