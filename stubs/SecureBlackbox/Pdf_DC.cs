// Stand-in for the SecureBlackbox library (commercial, not served): distributed signing (SBDC, SBDCServer, SBDCCMS, SBDCXMLEnc), written from its callers in EasySign.
// A document prepares an async state (the digest of the signed byte ranges, SBPDF's
// InitiateAsyncOperation); a server reads the state, runs it through its operation handlers and writes
// the reply state. The CMS handler builds the signed attributes over the digest (content type, message
// digest, signing-certificate-v2 of the certificate in CertStorage), hands their hash to OnRemoteSign for
// the raw signature value and puts the resulting detached CMS SignedData (BouncyCastle) into the reply,
// which the document then embeds (CompleteAsyncOperation). States are kept as a small XML document.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Security;
using SBCustomCertStorage;

namespace SBDC
{
    /// <summary>What the remote side returns for the hash.</summary>
    public enum TSBDCAsyncSignMethod
    {
        /// <summary>A PKCS#7 (CMS) signature.</summary>
        asmPKCS7
    }

    /// <summary>Serialization of async states and server messages.</summary>
    public abstract partial class TElDCEncoding
    {
        internal abstract void Write(Stream Stream, TElDCAsyncState State);

        internal abstract TElDCAsyncState Read(Stream Stream);
    }

    /// <summary>The pending part of a distributed signature, passed between document and server.</summary>
    public partial class TElDCAsyncState
    {
        /// <summary>How the signature is to be made (asmPKCS7).</summary>
        internal TSBDCAsyncSignMethod SignMethod;
        /// <summary>Digest algorithm of Hash, library constant.</summary>
        internal int HashAlgorithm;
        /// <summary>Digest of the document's signed byte ranges.</summary>
        internal byte[] Hash;
        /// <summary>The signature field the document reserved.</summary>
        internal string FieldName;
        /// <summary>The detached CMS SignedData the server made (reply states only).</summary>
        internal byte[] Signature;

        public TElDCAsyncState()
        {
        }

        public void SaveToStream(Stream Stream, TElDCEncoding Encoding)
        {
            Encoding.Write(Stream, this);
        }

        public void LoadFromStream(Stream Stream, TElDCEncoding Encoding)
        {
            TElDCAsyncState read = Encoding.Read(Stream);
            read.CopyTo(this);
        }

        internal TElDCAsyncState Clone()
        {
            TElDCAsyncState copy = new TElDCAsyncState();
            CopyTo(copy);
            return copy;
        }

        private void CopyTo(TElDCAsyncState Target)
        {
            Target.SignMethod = SignMethod;
            Target.HashAlgorithm = HashAlgorithm;
            Target.Hash = Hash == null ? null : (byte[])Hash.Clone();
            Target.FieldName = FieldName;
            Target.Signature = Signature == null ? null : (byte[])Signature.Clone();
        }
    }

    public partial class TElDCAsyncStateCollection
    {
        private readonly List<TElDCAsyncState> states = new List<TElDCAsyncState>();

        public TElDCAsyncStateCollection(bool OwnsObjects)
        {
        }

        /// <summary>Adds the state, or a copy of it when Clone is true; returns its index.</summary>
        public int Add(TElDCAsyncState State, bool Clone)
        {
            states.Add(Clone ? State.Clone() : State);
            return states.Count - 1;
        }

        public int Count
        {
            get { return states.Count; }
        }

        public TElDCAsyncState get_States(int Index)
        {
            return states[Index];
        }
    }

    /// <summary>Base of the handlers a TElDCStandardServer runs states through.</summary>
    public abstract partial class TElDCOperationHandler : Component
    {
        /// <summary>True when the handler makes the kind of signature State asks for.</summary>
        internal abstract bool Handles(TElDCAsyncState State);

        /// <summary>The reply state for State.</summary>
        internal abstract TElDCAsyncState Process(TElDCAsyncState State);
    }
}

namespace SBDCServer
{
    using SBDC;

    /// <summary>An in-process server: reads a request (state), lets its handlers sign, writes the reply.</summary>
    public partial class TElDCStandardServer : Component
    {
        private readonly List<TElDCOperationHandler> handlers = new List<TElDCOperationHandler>();

        public TElDCStandardServer()
        {
        }

        public void AddOperationHandler(TElDCOperationHandler Handler)
        {
            handlers.Add(Handler);
        }

        public void Process(Stream InStream, Stream OutStream, TElDCEncoding InEncoding, TElDCEncoding OutEncoding)
        {
            TElDCAsyncState request = InEncoding.Read(InStream);
            foreach (TElDCOperationHandler handler in handlers)
                if (handler.Handles(request))
                {
                    OutEncoding.Write(OutStream, handler.Process(request));
                    return;
                }
            throw new InvalidOperationException("No operation handler for the request");
        }
    }
}

namespace SBDCCMS
{
    using SBDC;

    /// <summary>Raised with the hash to be signed; the handler puts the signature value into SignedHash.</summary>
    public delegate void TSBDCRemoteSignEvent(object Sender, byte[] Hash, ref byte[] SignedHash);

    /// <summary>Builds a CMS SignedData for a state; in remote-signing mode the raw signature comes from OnRemoteSign.</summary>
    public partial class TElDCCMSSignOperationHandler : TElDCOperationHandler
    {
        public TElDCCMSSignOperationHandler()
        {
        }

        /// <summary>The signing certificate (and chain) put into the SignedData.</summary>
        public TElCustomCertStorage CertStorage { get; set; }
        public bool RemoteSigningMode { get; set; }

        public event TSBDCRemoteSignEvent OnRemoteSign;

        internal override bool Handles(TElDCAsyncState State)
        {
            return State.SignMethod == TSBDCAsyncSignMethod.asmPKCS7;
        }

        /// <summary>The reply: State with the detached SignedData over its hash, signed by the first
        /// certificate of CertStorage through OnRemoteSign.</summary>
        internal override TElDCAsyncState Process(TElDCAsyncState State)
        {
            if (!RemoteSigningMode)
                throw new NotSupportedException("The stand-in signs only in remote signing mode");
            if (CertStorage == null || CertStorage.Count == 0)
                throw new InvalidOperationException("No signing certificate in CertStorage");
            if (State.Hash == null)
                throw new InvalidOperationException("The state carries no hash");
            Org.BouncyCastle.X509.X509Certificate certificate = CertStorage.get_Certificates(0).Certificate;
            string digestName = global::SecureBlackbox.Core.Algorithms.DigestName(State.HashAlgorithm);
            AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(digestName), DerNull.Instance);

            EssCertIDv2 id = new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", certificate.GetEncoded()),
                new IssuerSerial(new GeneralNames(new GeneralName(certificate.IssuerDN)), new DerInteger(certificate.SerialNumber)));
            DerSet signedAttributes = new DerSet(new Asn1EncodableVector(
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(State.Hash))),
                new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(new SigningCertificateV2(new[] { id })))));
            byte[] hash = DigestUtilities.CalculateDigest(digestName, signedAttributes.GetEncoded(Asn1Encodable.Der));

            byte[] signature = null;
            if (OnRemoteSign != null)
                OnRemoteSign(this, hash, ref signature);
            if (signature == null || signature.Length == 0)
                throw new InvalidOperationException("The remote signer returned no signature");

            bool ec = certificate.GetPublicKey() is Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters;
            AlgorithmIdentifier signatureAlgorithm = ec
                ? new AlgorithmIdentifier(digestName == "SHA-1" ? X9ObjectIdentifiers.ECDsaWithSha1 : X9ObjectIdentifiers.ECDsaWithSha256)
                : new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance);
            SignerInfo signer = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(certificate.IssuerDN, certificate.SerialNumber)),
                digestAlgorithm, signedAttributes, signatureAlgorithm, new DerOctetString(signature), null);
            Asn1EncodableVector certificates = new Asn1EncodableVector();
            for (int i = 0; i < CertStorage.Count; i++)
                certificates.Add(CertStorage.get_Certificates(i).Certificate.CertificateStructure);
            SignedData signedData = new SignedData(new DerSet(digestAlgorithm), new ContentInfo(CmsObjectIdentifiers.Data, null),
                new DerSet(certificates), null, new DerSet(signer));

            TElDCAsyncState reply = State.Clone();
            reply.Signature = new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der);
            return reply;
        }
    }
}

namespace SBDCXMLEnc
{
    using SBDC;

    /// <summary>The XML encoding of states and messages.</summary>
    public partial class TElDCXMLEncoding : TElDCEncoding
    {
        internal TElDCXMLEncoding()
        {
        }

        internal override void Write(Stream Stream, TElDCAsyncState State)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(Stream, settings))
            {
                writer.WriteStartElement("AsyncState");
                writer.WriteElementString("SignMethod", State.SignMethod.ToString());
                writer.WriteElementString("HashAlgorithm", State.HashAlgorithm.ToString());
                if (State.FieldName != null)
                    writer.WriteElementString("FieldName", State.FieldName);
                if (State.Hash != null)
                    writer.WriteElementString("Hash", Convert.ToBase64String(State.Hash));
                if (State.Signature != null)
                    writer.WriteElementString("Signature", Convert.ToBase64String(State.Signature));
                writer.WriteEndElement();
            }
        }

        internal override TElDCAsyncState Read(Stream Stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Stream);
            XmlElement root = document.DocumentElement;
            if (root == null || root.Name != "AsyncState")
                throw new InvalidDataException("Not an async state");
            TElDCAsyncState state = new TElDCAsyncState();
            state.SignMethod = (TSBDCAsyncSignMethod)Enum.Parse(typeof(TSBDCAsyncSignMethod), Text(root, "SignMethod"));
            state.HashAlgorithm = int.Parse(Text(root, "HashAlgorithm"));
            state.FieldName = Text(root, "FieldName");
            string hash = Text(root, "Hash"), signature = Text(root, "Signature");
            state.Hash = hash == null ? null : Convert.FromBase64String(hash);
            state.Signature = signature == null ? null : Convert.FromBase64String(signature);
            return state;
        }

        private static string Text(XmlElement Parent, string Name)
        {
            XmlNode node = Parent.SelectSingleNode(Name);
            return node == null ? null : node.InnerText;
        }
    }

    public static partial class __Global
    {
        private static readonly TElDCXMLEncoding encoding = new TElDCXMLEncoding();

        public static TElDCEncoding DCXMLEncoding()
        {
            return encoding;
        }
    }
}
