// Stand-in for the SecureBlackbox library (commercial, not served): SBPKCS10, written from its callers in EasySign.
// The request is to be built and signed with the key material's provider (the token key through
// Pkcs11Interop); until then Generate and SaveToBuffer throw NotImplementedException.
using System;
using System.ComponentModel;
using SBPublicKeyCrypto;

namespace SBPKCS10
{
    /// <summary>A PKCS#10 certificate request for a key pair.</summary>
    public partial class TElCertificateRequest : Component
    {
        private TElRSAKeyMaterial keyMaterial;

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

        /// <summary>Builds and signs the request. The callers pass (0, 0, 8): RSA key, its own size, SHA-256 with RSA.</summary>
        public void Generate(int PublicKeyAlgorithm, int Bits, int SignatureAlgorithm)
        {
            throw new NotImplementedException();
        }

        /// <summary>The DER-encoded request.</summary>
        public void SaveToBuffer(out byte[] Buffer)
        {
            throw new NotImplementedException();
        }
    }
}
