// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// making CMS signatures (SBCMS TElSignedCMSMessage.CreateNew/AddSignature/Save, TElCMSSignature.Sign)
// and one-call PKCS#7 signed messages (SBMessages TElMessageSigner). The signer's private key is the
// certificate's own (PKCS#12), or that of its certificate in Mono's store; the SignerInfo is made by
// BouncyCastle's CmsSignedDataGenerator and the SignedData assembled here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using SBCustomCertStorage;
using SBX509;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace SBCMS
{
    public partial class TElCMSSignature
    {
        /// <summary>A new, unsigned signature of Message.</summary>
        internal TElCMSSignature(TElSignedCMSMessage message)
        {
            Message = message;
            MessageCertificates = message.Certificates;
            Signer = new SBPKCS7.TElPKCS7Issuer();
            CustomSignedAttributes = new SBPKCS7.TElPKCS7Attributes();
            UnsignedAttributes = new SBPKCS7.TElPKCS7Attributes();
        }

        /// <summary>Signs the message's content with Certificate's private key and DigestAlgorithm. The
        /// signed attributes are content type (ContentType, else the message's), message digest, signing
        /// time (SigningTime when set, else now) and the custom ones (an attribute without values is left
        /// out). The certificates of Storage are added to the message. SigningOptions is not used.</summary>
        internal void SignContent(TElX509Certificate Certificate, TElCustomCertStorage Storage)
        {
            if (Message == null)
                throw new InvalidOperationException("The signature belongs to no message");
            if (BC != null)
                throw new InvalidOperationException("The signature is already made");
            CmsProcessable content = Message.Content.Processable();
            if (content == null)
                throw new InvalidOperationException("The message has no content to sign");
            string digestOid = Org.BouncyCastle.Security.DigestUtilities.GetObjectIdentifier(
                global::SecureBlackbox.Core.Algorithms.DigestName(DigestAlgorithm)).Id;
            byte[] contentType = ContentType ?? Message.ContentType ?? SBPKCS7.__Global.SB_OID_PKCS7_DATA;

            Asn1EncodableVector attributes = new Asn1EncodableVector();
            SBPKCS7.TElPKCS7Attributes custom = CustomSignedAttributes;
            for (int i = 0; i < custom.Count; i++)
            {
                Asn1EncodableVector values = new Asn1EncodableVector();
                foreach (byte[] value in custom.get_Values(i).Items)
                    if (value != null)
                        values.Add(Asn1Object.FromByteArray(value));
                if (values.Count > 0)
                    attributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(global::SecureBlackbox.Core.Der.OidFromContent(custom.get_Attributes(i)), new DerSet(values)));
            }
            attributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtSigningTime,
                new DerSet(new Time(SigningTime == default(DateTime) ? DateTime.UtcNow : SigningTime.ToUniversalTime()))));

            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            generator.AddSigner(global::SecureBlackbox.Core.Keys.Private(Certificate), Certificate.Certificate, digestOid,
                new DefaultSignedAttributeTableGenerator(new AttributeTable(attributes)), null);
            CmsSignedData signed = generator.Generate(global::SecureBlackbox.Core.Der.OidFromContent(contentType).Id, content, false);
            SignerInformation signer = null;
            foreach (SignerInformation si in signed.GetSignerInfos().GetSigners())
                signer = si;

            if (Storage != null)
                for (int i = 0; i < Storage.Count; i++)
                    if (Message.Certificates.IndexOf(Storage.get_Certificates(i)) < 0)
                        Message.Certificates.List.Add(Storage.get_Certificates(i).Clone(false));

            BC = signer;
            Signer = new SBPKCS7.TElPKCS7Issuer(signer.SignerID, () => global::SecureBlackbox.Core.Cms.FindSigner(BC.SignerID, MessageCertificates));
            CustomSignedAttributes = new SBPKCS7.TElPKCS7Attributes(signer.ToSignerInfo().SignedAttrs);
            UnsignedAttributes = new SBPKCS7.TElPKCS7Attributes(signer.ToSignerInfo().UnsignedAttrs);
            DigestAlgorithmOID = signer.DigestAlgOid;
        }
    }

    public partial class TElSignedCMSMessage
    {
        /// <summary>See CreateNew: a new message over Count bytes (0: the rest of the stream) from Offset.</summary>
        internal void StartNew(Stream DataStream, long Offset, long Count)
        {
            byte[] contentType = ContentType;
            Close();
            ContentType = contentType;
            Content.Init(DataStream, Offset, Count > 0 ? Count : DataStream.Length - Offset);
        }

        internal int NewSignature()
        {
            signatures.Add(new TElCMSSignature(this));
            return signatures.Count - 1;
        }

        /// <summary>See Save: the SignedData with the signatures made (in their order), the message's
        /// certificates, the CRLs of an opened message, and the content unless Detached.</summary>
        internal void Write(Stream Stream)
        {
            List<byte[]> seenDigests = new List<byte[]>();
            Asn1EncodableVector digestAlgorithms = new Asn1EncodableVector();
            Asn1EncodableVector signerInfos = new Asn1EncodableVector();
            Asn1Set crls = null;
            SignedData old = BC == null ? null : SignedData.GetInstance(BC.ContentInfo.Content);
            if (old != null)
            {
                crls = old.CRLs;
                foreach (Asn1Encodable a in old.DigestAlgorithms)
                    AddOnce(digestAlgorithms, seenDigests, a);
            }
            foreach (TElCMSSignature s in signatures)
            {
                if (s.BC == null)
                    continue;
                AddOnce(digestAlgorithms, seenDigests, s.BC.DigestAlgorithmID);
                signerInfos.Add(s.BC.ToSignerInfo());
            }
            if (signerInfos.Count == 0)
                throw new InvalidOperationException("The message has no signature");

            Asn1EncodableVector certificates = new Asn1EncodableVector();
            foreach (TElX509Certificate c in Certificates.List)
                certificates.Add(c.Certificate.CertificateStructure);

            DerObjectIdentifier type = global::SecureBlackbox.Core.Der.OidFromContent(ContentType ?? SBPKCS7.__Global.SB_OID_PKCS7_DATA);
            Org.BouncyCastle.Asn1.Cms.ContentInfo encapsulated;
            if (Detached)
                encapsulated = new Org.BouncyCastle.Asn1.Cms.ContentInfo(type, null);
            else
            {
                CmsProcessable content = Content.Processable();
                if (content == null)
                    throw new InvalidOperationException("The message has no content");
                MemoryStream bytes = new MemoryStream();
                content.Write(bytes);
                encapsulated = new Org.BouncyCastle.Asn1.Cms.ContentInfo(type, new DerOctetString(bytes.ToArray()));
            }
            SignedData signedData = new SignedData(new DerSet(digestAlgorithms), encapsulated,
                certificates.Count > 0 ? new DLSet(certificates) : null, crls, new DLSet(signerInfos));
            byte[] der = new Org.BouncyCastle.Asn1.Cms.ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.DL);
            Stream.Write(der, 0, der.Length);
        }

        private static void AddOnce(Asn1EncodableVector vector, List<byte[]> seen, Asn1Encodable item)
        {
            byte[] der = item.GetDerEncoded();
            foreach (byte[] s in seen)
                if (global::SecureBlackbox.Core.Der.Equal(s, der))
                    return;
            seen.Add(der);
            vector.Add(item);
        }
    }
}

namespace SBMessages
{
    public partial class TElMessageSigner
    {
        private byte[] lastInput, lastOutput;

        /// <summary>See Sign: a SignedData of the bytes, signed by each certificate of CertStorage that has
        /// a private key, with HashAlgorithm, carrying all the storage's certificates. The message made for
        /// a call that only learns the size is kept for the next call with the same input.</summary>
        internal int SignBuffer(byte[] InBuffer, int InIndex, int InCount, byte[] OutBuffer, int OutIndex, ref int OutCount, bool Detached)
        {
            byte[] input = new byte[InCount];
            Array.Copy(InBuffer, InIndex, input, 0, InCount);
            byte[] output;
            if (lastOutput != null && global::SecureBlackbox.Core.Der.Equal(lastInput, input))
                output = lastOutput;
            else
            {
                string digestOid = Org.BouncyCastle.Security.DigestUtilities.GetObjectIdentifier(
                    global::SecureBlackbox.Core.Algorithms.DigestName(HashAlgorithm)).Id;
                CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
                List<Org.BouncyCastle.X509.X509Certificate> certificates = new List<Org.BouncyCastle.X509.X509Certificate>();
                int signers = 0;
                for (int i = 0; CertStorage != null && i < CertStorage.Count; i++)
                {
                    TElX509Certificate c = CertStorage.get_Certificates(i);
                    certificates.Add(c.Certificate);
                    AsymmetricKeyParameter key = global::SecureBlackbox.Core.Keys.Find(c);
                    if (key == null)
                        continue;
                    generator.AddSigner(key, c.Certificate, digestOid);
                    signers++;
                }
                if (signers == 0)
                    return SB_MESSAGE_ERROR_NO_CERTIFICATE;
                generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(certificates));
                output = generator.Generate(new CmsProcessableByteArray(input), !Detached).ContentInfo.GetEncoded(Asn1Encodable.Der);
                lastInput = input;
                lastOutput = output;
            }
            if (OutBuffer == null || OutBuffer.Length - OutIndex < output.Length)
            {
                OutCount = output.Length;
                return SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
            }
            Array.Copy(output, 0, OutBuffer, OutIndex, output.Length);
            OutCount = output.Length;
            lastInput = lastOutput = null;
            return 0;
        }

        /// <summary>Sign: the buffer is too small (OutCount gives the size needed).</summary>
        public const int SB_MESSAGE_ERROR_BUFFER_TOO_SMALL = 8196;
        /// <summary>Sign: no certificate of CertStorage has a private key.</summary>
        public const int SB_MESSAGE_ERROR_NO_CERTIFICATE = 8199;
    }
}

namespace SecureBlackbox.Core
{
    /// <summary>The private key of a certificate.</summary>
    internal static class Keys
    {
        /// <summary>The certificate's PKCS#12 key; else the key of its store certificate; else the key Mono's
        /// "My" store (current user) holds for the same certificate; else null.</summary>
        internal static AsymmetricKeyParameter Find(TElX509Certificate certificate)
        {
            if (certificate.BCPrivateKey != null)
                return certificate.BCPrivateKey;
            X509Certificate2 system = certificate.SystemCertificate;
            if (system == null || !system.HasPrivateKey)
            {
                system = null;
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    foreach (X509Certificate2 c in store.Certificates)
                        if (c.HasPrivateKey && Der.Equal(c.RawData, certificate.CertificateBinary))
                            system = c;
                }
            }
            if (system == null)
                return null;
            return Org.BouncyCastle.Security.DotNetUtilities.GetKeyPair(system.PrivateKey).Private;
        }

        /// <summary>As Find; throws when there is no key.</summary>
        internal static AsymmetricKeyParameter Private(TElX509Certificate certificate)
        {
            AsymmetricKeyParameter key = Find(certificate);
            if (key == null)
                throw new System.Security.Cryptography.CryptographicException("The certificate has no private key");
            return key;
        }
    }
}
