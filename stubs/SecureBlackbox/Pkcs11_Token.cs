// Stand-in for the SecureBlackbox library (commercial, not served): crypto providers and PKCS#11 token access (SBCryptoProv, SBCryptoProvPKCS11, SBPKCS11Base, SBPKCS11CertStorage), written from their callers in EasySign.
// The token work (loading the module, slots, sessions, login, objects, key generation, signing and
// certificate import) is handed on to Pkcs11Interop; here the token device is SoftHSM2.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace SBCryptoProv
{
    /// <summary>Settings of a crypto provider.</summary>
    public partial class TElCustomCryptoProviderOptions
    {
    }

    /// <summary>Base of the providers that do the key operations (software, token...).</summary>
    public partial class TElCustomCryptoProvider : Component
    {
        public TElCustomCryptoProvider()
            : this(new TElCustomCryptoProviderOptions())
        {
        }

        protected TElCustomCryptoProvider(TElCustomCryptoProviderOptions Options)
        {
            this.Options = Options;
        }

        public TElCustomCryptoProviderOptions Options { get; private set; }
    }
}

namespace SBCryptoProvPKCS11
{
    using SBCryptoProv;

    public partial class TElPKCS11CryptoProviderOptions : TElCustomCryptoProviderOptions
    {
        /// <summary>True: use mechanisms even when the token does not list them as supported.</summary>
        public bool IgnoreReportedSupportedAlgorithms { get; set; }
    }

    /// <summary>Key operations done on a PKCS#11 token (its Options are TElPKCS11CryptoProviderOptions).</summary>
    public partial class TElPKCS11CryptoProvider : TElCustomCryptoProvider
    {
        public TElPKCS11CryptoProvider()
            : base(new TElPKCS11CryptoProviderOptions())
        {
        }

        /// <summary>The token session the provider's key operations run in (the last one opened with it).</summary>
        internal ISession Session;
    }
}

namespace SBPKCS11Base
{
    using SBCryptoProv;

    public enum TSBPKCS11ObjectType
    {
        otPublicKey,
        otPrivateKey
    }

    /// <summary>A slot of a loaded module.</summary>
    public partial class TElPKCS11SlotInfo
    {
        internal TElPKCS11SlotInfo()
        {
        }

        internal ISlot Slot;
        public bool TokenPresent { get; internal set; }
        public string SlotDescription { get; internal set; }
    }

    /// <summary>A loaded PKCS#11 module (library) and its slots.</summary>
    public partial class TElPKCS11Module
    {
        internal readonly List<TElPKCS11SlotInfo> Slots = new List<TElPKCS11SlotInfo>();
        internal IPkcs11Library Library;
        internal string Path;

        internal TElPKCS11Module()
        {
        }

        public int SlotCount
        {
            get { return Slots.Count; }
        }

        public TElPKCS11SlotInfo get_Slot(int Index)
        {
            return Slots[Index];
        }
    }

    /// <summary>An open session on a slot's token.</summary>
    public partial class TElPKCS11SessionInfo : Component
    {
        internal ISession Session;

        internal TElPKCS11SessionInfo()
        {
        }

        /// <summary>The provider whose key operations run in this session.</summary>
        public TElCustomCryptoProvider CryptoProvider { get; internal set; }

        /// <summary>Logs in; UserType is the PKCS#11 user type (CKU_USER = 1).</summary>
        public void Login(int UserType, string Pin)
        {
            Session.Login((CKU)UserType, Pin);
        }

        public void Logout()
        {
            Session.Logout();
        }

        public void Close()
        {
            if (Session == null)
                return;
            Session.CloseSession();
            Session = null;
        }
    }

    /// <summary>An object (key, certificate...) found on the token.</summary>
    public partial class TElPKCS11Object
    {
        internal ISession Session;
        internal IObjectHandle Handle;

        internal TElPKCS11Object()
        {
        }

        public TSBPKCS11ObjectType ObjectType { get; internal set; }

        /// <summary>CKA_LABEL; setting it rewrites the label on the token.</summary>
        public string ObjectLabel
        {
            get { return label; }
            set
            {
                Session.SetAttributeValue(Handle, new List<IObjectAttribute> { Session.Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, value) });
                label = value;
            }
        }

        internal string label;
    }

    public partial class TElPKCS11PublicKeyObject : TElPKCS11Object
    {
        internal TElPKCS11PublicKeyObject()
        {
        }

        /// <summary>CKA_ID.</summary>
        public byte[] KeyID { get; internal set; }
    }

    public partial class TElPKCS11PrivateKeyObject : TElPKCS11Object
    {
        internal TElPKCS11PrivateKeyObject()
        {
        }

        /// <summary>CKA_ID.</summary>
        public byte[] KeyID { get; internal set; }
    }
}

namespace SBPKCS11CertStorage
{
    using SBCryptoProv;
    using SBCryptoProvPKCS11;
    using SBPKCS11Base;
    using SBX509;

    /// <summary>The certificates and objects on the tokens of a PKCS#11 module (DLLName).</summary>
    public partial class TElPKCS11CertStorage : SBCustomCertStorage.TElCustomCertStorage
    {
        // the token's certificates are kept in the base storage's list (Count, get_Certificates)
        internal readonly List<TElPKCS11Object> Objects = new List<TElPKCS11Object>();
        private readonly List<TElPKCS11SessionInfo> sessions = new List<TElPKCS11SessionInfo>();

        public TElPKCS11CertStorage()
        {
        }

        /// <summary>Path of the PKCS#11 module.</summary>
        public string DLLName { get; set; }
        public TElCustomCryptoProvider CryptoProvider { get; set; }
        /// <summary>Option bits; FCertificate_Renewal clears bit 2 before importing a certificate.</summary>
        public int PKCS11Options { get; set; }
        /// <summary>The loaded module; null until Open.</summary>
        public TElPKCS11Module Module { get; private set; }

        /// <summary>Loads the module named by DLLName: the file the name leads to on this machine (a
        /// Windows path taken the way file access takes it here: backslashes as slashes).</summary>
        public void Open()
        {
            if (!File.Exists(DLLName))
                throw new FileNotFoundException("PKCS#11 module not found", DLLName);
            string path = Path.GetFullPath(DLLName.Replace('\\', '/'));
            var factories = new Pkcs11InteropFactories();
            var module = new TElPKCS11Module();
            lock (Loaded)
            {
                // A storage left open (not closed) holds the module initialized; it is closed first, so the
                // module starts afresh for this one.
                foreach (TElPKCS11CertStorage previous in Loaded.FindAll(l => l.Module.Path == path))
                    try { previous.Close(); } catch (Pkcs11Exception) { }
                module.Library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, path, AppType.MultiThreaded);
                module.Path = path;
                // Set at once, so Close unloads it even when reading the slots fails: a module left to the
                // finalizer would be finalized under another storage still using it.
                Module = module;
                Loaded.Add(this);
            }
            foreach (ISlot slot in module.Library.GetSlotList(SlotsType.WithOrWithoutTokenPresent))
            {
                ISlotInfo info = slot.GetSlotInfo();
                module.Slots.Add(new TElPKCS11SlotInfo { Slot = slot, TokenPresent = info.SlotFlags.TokenPresent, SlotDescription = info.SlotDescription.Trim() });
            }
        }

        /// <summary>Closes the sessions and unloads the module, if one is loaded.</summary>
        public void Close()
        {
            if (Module == null)
                return;
            foreach (TElPKCS11SessionInfo session in sessions)
                try { session.Close(); } catch (Pkcs11Exception) { }
            sessions.Clear();
            Objects.Clear();
            lock (Loaded) Loaded.Remove(this);
            TElPKCS11Module module = Module;
            Module = null;
            module.Library.Dispose();
        }

        /// <summary>The storages whose module is loaded (kept here until closed).</summary>
        private static readonly List<TElPKCS11CertStorage> Loaded = new List<TElPKCS11CertStorage>();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                try { Close(); } catch (Pkcs11Exception) { }
            base.Dispose(disposing);
        }

        /// <summary>Opens a session on the slot; ReadOnly false gives write access (key generation, labels, import).
        /// The token's certificates are read into the storage.</summary>
        public TElPKCS11SessionInfo OpenSession(int SlotIndex, bool ReadOnly)
        {
            ISession session = Module.Slots[SlotIndex].Slot.OpenSession(ReadOnly ? SessionType.ReadOnly : SessionType.ReadWrite);
            TElPKCS11CryptoProvider provider = CryptoProvider as TElPKCS11CryptoProvider;
            if (provider == null)
                CryptoProvider = provider = new TElPKCS11CryptoProvider();
            provider.Session = session;
            var info = new TElPKCS11SessionInfo { Session = session, CryptoProvider = provider };
            sessions.Add(info);

            List.Clear();
            var search = new List<IObjectAttribute> { session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE) };
            foreach (IObjectHandle handle in session.FindAllObjects(search))
            {
                List<IObjectAttribute> values = session.GetAttributeValue(handle, new List<CKA> { CKA.CKA_VALUE, CKA.CKA_ID });
                TElX509Certificate certificate = TElX509Certificate.FromDer(values[0].GetValueAsByteArray());
                certificate.TokenKey = new SecureBlackbox.Pkcs11.TokenKey(session, values[1].GetValueAsByteArray());
                List.Add(certificate);
            }
            return info;
        }

        /// <summary>Reads the token's key objects again (after a key pair was generated).</summary>
        public void RefreshObjectList(int SessionIndex)
        {
            ISession session = sessions[SessionIndex].Session;
            Objects.Clear();
            foreach (CKO type in new[] { CKO.CKO_PUBLIC_KEY, CKO.CKO_PRIVATE_KEY })
                foreach (IObjectHandle handle in session.FindAllObjects(new List<IObjectAttribute> { session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, type) }))
                {
                    List<IObjectAttribute> values = session.GetAttributeValue(handle, new List<CKA> { CKA.CKA_ID, CKA.CKA_LABEL });
                    TElPKCS11Object item;
                    if (type == CKO.CKO_PUBLIC_KEY)
                        item = new TElPKCS11PublicKeyObject { ObjectType = TSBPKCS11ObjectType.otPublicKey, KeyID = values[0].GetValueAsByteArray() ?? new byte[0] };
                    else
                        item = new TElPKCS11PrivateKeyObject { ObjectType = TSBPKCS11ObjectType.otPrivateKey, KeyID = values[0].GetValueAsByteArray() ?? new byte[0] };
                    item.Session = session;
                    item.Handle = handle;
                    item.label = values[1].GetValueAsString();
                    Objects.Add(item);
                }
        }

        public int ObjectCount
        {
            get { return Objects.Count; }
        }

        public TElPKCS11Object get_Objects(int Index)
        {
            return Objects[Index];
        }

        /// <summary>Writes Certificate to the token of session SessionIndex with CKA_ID ID and CKA_LABEL Label.
        /// The callers pass false for both flags.</summary>
        public void Add(int SessionIndex, TElX509Certificate Certificate, bool CopyPrivateKey, bool Exportable, byte[] ID, byte[] Label)
        {
            ISession session = sessions[SessionIndex].Session;
            var f = session.Factories.ObjectAttributeFactory;
            var structure = Certificate.Certificate.CertificateStructure;
            session.CreateObject(new List<IObjectAttribute>
            {
                f.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                f.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                f.Create(CKA.CKA_TOKEN, true),
                f.Create(CKA.CKA_PRIVATE, false),
                f.Create(CKA.CKA_SUBJECT, structure.Subject.GetEncoded()),
                f.Create(CKA.CKA_ISSUER, structure.Issuer.GetEncoded()),
                f.Create(CKA.CKA_SERIAL_NUMBER, structure.SerialNumber.GetEncoded()),
                f.Create(CKA.CKA_VALUE, Certificate.CertificateBinary),
                f.Create(CKA.CKA_ID, ID),
                f.Create(CKA.CKA_LABEL, Label),
            });
        }
    }
}

namespace nsoftware.SecureBlackbox.SBX509
{
    public partial class TElX509Certificate
    {
        /// <summary>The token key that goes with a certificate read from a token (null otherwise).</summary>
        internal global::SecureBlackbox.Pkcs11.TokenKey TokenKey;
    }
}

namespace SecureBlackbox.Pkcs11
{
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Nist;
    using Org.BouncyCastle.Asn1.Oiw;
    using Org.BouncyCastle.Asn1.Pkcs;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Security;

    /// <summary>A private key on a token, found by its CKA_ID in a session (logged in when it signs):
    /// RSA PKCS#1 v1.5 signatures made by the token.</summary>
    internal sealed class TokenKey
    {
        internal readonly ISession Session;
        internal readonly byte[] Id;

        internal TokenKey(ISession session, byte[] id)
        {
            Session = session;
            Id = id;
        }

        /// <summary>Signs Digest (the hash named DigestName of the data) with the token key.</summary>
        internal byte[] SignDigest(string DigestName, byte[] Digest)
        {
            var f = Session.Factories.ObjectAttributeFactory;
            List<IObjectHandle> keys = Session.FindAllObjects(new List<IObjectAttribute> { f.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY), f.Create(CKA.CKA_ID, Id) });
            if (keys.Count == 0)
                throw new System.Security.Cryptography.CryptographicException("The token holds no private key for this certificate (or it is not logged in)");
            byte[] digestInfo = new DigestInfo(new AlgorithmIdentifier(DigestOid(DigestName), DerNull.Instance), Digest).GetEncoded(Asn1Encodable.Der);
            return Session.Sign(Session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS), keys[0], digestInfo);
        }

        internal static DerObjectIdentifier DigestOid(string DigestName)
        {
            switch (DigestName.Replace("-", "").ToUpperInvariant())
            {
                case "SHA1": return OiwObjectIdentifiers.IdSha1;
                case "SHA256": return NistObjectIdentifiers.IdSha256;
                case "SHA384": return NistObjectIdentifiers.IdSha384;
                case "SHA512": return NistObjectIdentifiers.IdSha512;
                default: throw new NotSupportedException("Hash algorithm " + DigestName + " is not supported by the stand-in");
            }
        }

        /// <summary>A BouncyCastle signature factory (DigestName with RSA) signing with the token key.</summary>
        internal ISignatureFactory SignatureFactory(string DigestName)
        {
            return new Factory(this, DigestName.Replace("-", "").ToUpperInvariant());
        }

        private sealed class Factory : ISignatureFactory
        {
            private readonly TokenKey key;
            private readonly string digest;

            internal Factory(TokenKey Key, string Digest)
            {
                key = Key;
                digest = Digest;
            }

            public object AlgorithmDetails
            {
                get
                {
                    DerObjectIdentifier oid;
                    switch (digest)
                    {
                        case "SHA1": oid = PkcsObjectIdentifiers.Sha1WithRsaEncryption; break;
                        case "SHA384": oid = PkcsObjectIdentifiers.Sha384WithRsaEncryption; break;
                        case "SHA512": oid = PkcsObjectIdentifiers.Sha512WithRsaEncryption; break;
                        default: oid = PkcsObjectIdentifiers.Sha256WithRsaEncryption; break;
                    }
                    return new AlgorithmIdentifier(oid, DerNull.Instance);
                }
            }

            public IStreamCalculator<IBlockResult> CreateCalculator()
            {
                return new Calculator(key, digest);
            }
        }

        private sealed class Calculator : IStreamCalculator<IBlockResult>
        {
            private readonly TokenKey key;
            private readonly string digestName;
            private readonly MemoryStream stream = new MemoryStream();

            internal Calculator(TokenKey Key, string Digest)
            {
                key = Key;
                digestName = Digest;
            }

            public Stream Stream { get { return stream; } }

            public IBlockResult GetResult()
            {
                byte[] hash = DigestUtilities.CalculateDigest(DigestOid(digestName), stream.ToArray());
                return new Org.BouncyCastle.Crypto.SimpleBlockResult(key.SignDigest(digestName, hash));
            }
        }
    }
}
