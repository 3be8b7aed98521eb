// Stand-in for the SecureBlackbox library (commercial, not served): SBPKCS10 and the token side of
// SBPublicKeyCrypto.TElRSAKeyMaterial, written from their callers in EasySign. The key pair is made
// on the token through Pkcs11Interop (with the key ID as CKA_ID); the PKCS#10 request is built with
// BouncyCastle and signed by the token key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using SBPublicKeyCrypto;

namespace SBPublicKeyCrypto
{
    public partial class TElRSAKeyMaterial
    {
        /// <summary>The public half once generated.</summary>
        internal RsaKeyParameters PublicKey;
        /// <summary>The private half, on the token.</summary>
        internal global::SecureBlackbox.Pkcs11.TokenKey TokenKey;

        /// <summary>Generates a Bits-bit RSA pair on the token of the provider's session, both halves with CKA_ID KeyID.</summary>
        private void GenerateOnProvider(int Bits)
        {
            ISession session = ((SBCryptoProvPKCS11.TElPKCS11CryptoProvider)CryptoProvider).Session;
            var f = session.Factories.ObjectAttributeFactory;
            byte[] id = KeyID ?? new byte[0];
            var publicTemplate = new List<IObjectAttribute>
            {
                f.Create(CKA.CKA_TOKEN, true),
                f.Create(CKA.CKA_PRIVATE, false),
                f.Create(CKA.CKA_ID, id),
                f.Create(CKA.CKA_VERIFY, true),
                f.Create(CKA.CKA_ENCRYPT, true),
                f.Create(CKA.CKA_MODULUS_BITS, (ulong)Bits),
                f.Create(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 0x01, 0x00, 0x01 }),
            };
            var privateTemplate = new List<IObjectAttribute>
            {
                f.Create(CKA.CKA_TOKEN, true),
                f.Create(CKA.CKA_PRIVATE, true),
                f.Create(CKA.CKA_ID, id),
                f.Create(CKA.CKA_SENSITIVE, true),
                f.Create(CKA.CKA_EXTRACTABLE, false),
                f.Create(CKA.CKA_SIGN, true),
                f.Create(CKA.CKA_DECRYPT, true),
            };
            IObjectHandle publicHandle, privateHandle;
            session.GenerateKeyPair(session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN), publicTemplate, privateTemplate, out publicHandle, out privateHandle);
            List<IObjectAttribute> values = session.GetAttributeValue(publicHandle, new List<CKA> { CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT });
            PublicKey = new RsaKeyParameters(false, new BigInteger(1, values[0].GetValueAsByteArray()), new BigInteger(1, values[1].GetValueAsByteArray()));
            TokenKey = new global::SecureBlackbox.Pkcs11.TokenKey(session, id);
        }
    }
}

namespace SBPKCS10
{
    /// <summary>A PKCS#10 certificate request for a key pair.</summary>
    public partial class TElCertificateRequest : Component
    {
        private TElRSAKeyMaterial keyMaterial;
        private byte[] encoded;

        public TElCertificateRequest()
        {
        }

        /// <summary>The key pair the request is for (and signed with).</summary>
        public void SetKeyMaterial(TElRSAKeyMaterial KeyMaterial)
        {
            keyMaterial = KeyMaterial;
        }

        /// <summary>True: use the key material as set (a key already on the token) instead of generating a new one.</summary>
        public bool PreserveKeyMaterial { get; set; }

        /// <summary>Builds and signs the request (empty subject). The callers pass (0, 0, 8): RSA key, its own size, SHA-256 with RSA.</summary>
        public void Generate(int PublicKeyAlgorithm, int Bits, int SignatureAlgorithm)
        {
            if (!PreserveKeyMaterial || keyMaterial == null || keyMaterial.PublicKey == null)
                throw new NotSupportedException("The stand-in makes requests only for a key pair already generated (PreserveKeyMaterial)");
            if (SignatureAlgorithm != 8)
                throw new NotSupportedException("Signature algorithm " + SignatureAlgorithm + " is not supported by the stand-in");
            var request = new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest(keyMaterial.TokenKey.SignatureFactory("SHA256"),
                new Org.BouncyCastle.Asn1.X509.X509Name(new List<Org.BouncyCastle.Asn1.DerObjectIdentifier>(), new List<string>()),
                keyMaterial.PublicKey, null);
            encoded = request.GetDerEncoded();
        }

        /// <summary>The DER-encoded request.</summary>
        public void SaveToBuffer(out byte[] Buffer)
        {
            if (encoded == null)
                throw new InvalidOperationException("The request has not been generated");
            Buffer = (byte[])encoded.Clone();
        }
    }
}
