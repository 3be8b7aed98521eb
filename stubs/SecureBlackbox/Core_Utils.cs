// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// SBUtils, SBStrUtils, SBConstants, SBTypes, SBASN1Tree, SBHashFunction, SBPublicKeyCrypto and the
// namespaces EasySign imports without using a type from them. The work is handed on to BouncyCastle.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Org.BouncyCastle.Asn1;

namespace SBTypes
{
    /// <summary>A 160-bit digest (SHA-1 size).</summary>
    public partial struct TMessageDigest160
    {
        public byte[] Value;
    }
}

namespace SBUtils
{
    public static partial class __Global
    {
        /// <summary>Takes the library's own licence key. The stand-in needs none and accepts any key.</summary>
        public static void SetLicenseKey(string Key)
        {
        }

        /// <summary>Copies a 20-byte buffer into a 160-bit digest; false when the size differs.</summary>
        public static bool BinaryToDigest(byte[] Buffer, ref SBTypes.TMessageDigest160 Digest)
        {
            if (Buffer == null || Buffer.Length != 20)
                return false;
            Digest.Value = (byte[])Buffer.Clone();
            return true;
        }

        /// <summary>Count bytes of Buffer from Index.</summary>
        public static byte[] CloneArray(byte[] Buffer, int Index, int Count)
        {
            byte[] result = new byte[Count];
            Array.Copy(Buffer, Index, result, 0, Count);
            return result;
        }
    }

    /// <summary>A list of byte arrays (attribute values).</summary>
    public partial class TElByteArrayList
    {
        internal readonly List<byte[]> Items = new List<byte[]>();

        public int Count { get { return Items.Count; } }

        public byte[] this[int Index]
        {
            get { return Items[Index]; }
            set { Items[Index] = value; }
        }


        public int Add(byte[] Value)
        {
            Items.Add(Value);
            return Items.Count - 1;
        }

        public void Clear() { Items.Clear(); }
    }
}

namespace SBStrUtils
{
    public static partial class __Global
    {
        /// <summary>Dotted OID to the content bytes of its DER encoding (no tag, no length).</summary>
        public static byte[] StrToOID(string OID)
        {
            byte[] der = new DerObjectIdentifier(OID.Trim()).GetEncoded();
            return global::SecureBlackbox.Core.Der.Content(der);
        }

        /// <summary>Content bytes of a DER OID to its dotted form.</summary>
        public static string OIDToStr(byte[] OID)
        {
            return global::SecureBlackbox.Core.Der.OidFromContent(OID).Id;
        }
    }
}

namespace SBConstants
{
    /// <summary>The library's numeric constants the program uses.</summary>
    public static partial class Unit
    {
        public const int SB_ALGORITHM_DGST_SHA1 = 28929;
        public const int SB_ALGORITHM_DGST_SHA256 = 28932;
    }
}

namespace SBASN1Tree
{
    public static partial class __Global
    {
        /// <summary>Strips tag and length from a DER value: returns the content, TagId the tag byte.</summary>
        public static byte[] UnformatAttributeValue(byte[] Value, out int TagId)
        {
            TagId = Value[0];
            return global::SecureBlackbox.Core.Der.Content(Value);
        }
    }

    /// <summary>A primitive ASN.1 element: tag and content.</summary>
    public partial class TElASN1SimpleTag
    {
        public int TagId { get; set; }
        public byte[] Content { get; set; }

        /// <summary>Writes the DER encoding. A buffer that is null or shorter than needed gets nothing:
        /// Size is set to the size needed and the result is false.</summary>
        public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        {
            byte[] der = global::SecureBlackbox.Core.Der.Encode((byte)TagId, Content ?? new byte[0]);
            if (Buffer == null || Buffer.Length < der.Length || Size < der.Length)
            {
                Size = der.Length;
                return false;
            }
            Array.Copy(der, Buffer, der.Length);
            Size = der.Length;
            return true;
        }
    }
}

namespace SBHashFunction
{
    /// <summary>A message digest over data given in parts.</summary>
    public partial class TElHashFunction
    {
        private readonly Org.BouncyCastle.Crypto.IDigest digest;

        public TElHashFunction(int Algorithm, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            digest = global::SecureBlackbox.Core.Algorithms.Digest(Algorithm);
        }

        public TElHashFunction(int Algorithm) : this(Algorithm, null)
        {
        }

        public void Update(byte[] Buffer, int Index, int Count)
        {
            digest.BlockUpdate(Buffer, Index, Count);
        }

        public byte[] Finish()
        {
            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }
    }
}

namespace SBPublicKeyCrypto
{
    /// <summary>An RSA key pair held by a crypto provider (a token key for the PKCS#11 provider).</summary>
    public partial class TElRSAKeyMaterial : IDisposable
    {
        public TElRSAKeyMaterial(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            this.CryptoProvider = CryptoProvider;
        }

        public SBCryptoProv.TElCustomCryptoProvider CryptoProvider { get; private set; }
        public int HashAlgorithm { get; set; }
        /// <summary>The key's identifier on the provider (CKA_ID for a token).</summary>
        public byte[] KeyID { get; set; }

        /// <summary>Generates a key pair of Bits bits on the provider.</summary>
        public void Generate(int Bits)
        {
            GenerateOnProvider(Bits); // on the token: Pkcs11_Request.cs
        }

        public void Dispose()
        {
        }
    }
}

// Namespaces EasySign imports without naming a type from them.
namespace SBUtilsCore { internal static class NamespaceAnchor { } }
namespace SBAttributes { internal static class NamespaceAnchor { } }
namespace SBCMSStructure { internal static class NamespaceAnchor { } }
namespace SBTSPClient { internal static class NamespaceAnchor { } }
namespace SBTSPParams { internal static class NamespaceAnchor { } }
namespace SBSimpleSSL { internal static class NamespaceAnchor { } }
namespace SBSocketClient { internal static class NamespaceAnchor { } }
namespace SBOCSPCommon { internal static class NamespaceAnchor { } }
namespace SBPKCS7Utils { internal static class NamespaceAnchor { } }
namespace nsoftware.SecureBlackbox { internal static class NamespaceAnchor { } }

namespace SecureBlackbox.Core
{
    /// <summary>DER helpers shared by the stand-in's classes.</summary>
    internal static class Der
    {
        /// <summary>The content octets of one DER/BER (definite length) element.</summary>
        internal static byte[] Content(byte[] tlv)
        {
            int pos = 1;
            int len = tlv[pos++];
            if ((len & 0x80) != 0)
            {
                int n = len & 0x7F;
                len = 0;
                for (int i = 0; i < n; i++)
                    len = (len << 8) | tlv[pos++];
            }
            byte[] result = new byte[len];
            Array.Copy(tlv, pos, result, 0, len);
            return result;
        }

        internal static byte[] Encode(byte tag, byte[] content)
        {
            List<byte> result = new List<byte>();
            result.Add(tag);
            int len = content.Length;
            if (len < 0x80)
                result.Add((byte)len);
            else
            {
                List<byte> lb = new List<byte>();
                while (len > 0) { lb.Insert(0, (byte)(len & 0xFF)); len >>= 8; }
                result.Add((byte)(0x80 | lb.Count));
                result.AddRange(lb);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        internal static DerObjectIdentifier OidFromContent(byte[] content)
        {
            return (DerObjectIdentifier)Asn1Object.FromByteArray(Encode(0x06, content));
        }

        internal static bool Equal(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }

    /// <summary>The library's algorithm numbers.</summary>
    internal static class Algorithms
    {
        internal static string DigestName(int algorithm)
        {
            switch (algorithm)
            {
                case SBConstants.Unit.SB_ALGORITHM_DGST_SHA1: return "SHA-1";
                case SBConstants.Unit.SB_ALGORITHM_DGST_SHA256: return "SHA-256";
                default: throw new NotSupportedException("Hash algorithm " + algorithm + " is not supported by the stand-in");
            }
        }

        internal static Org.BouncyCastle.Crypto.IDigest Digest(int algorithm)
        {
            return Org.BouncyCastle.Security.DigestUtilities.GetDigest(DigestName(algorithm));
        }
    }
}
