// Stand-in for the SecureBlackbox library (commercial, not served): crypto providers and PKCS#11 token access (SBCryptoProv, SBCryptoProvPKCS11, SBPKCS11Base, SBPKCS11CertStorage), written from their callers in EasySign.
// Token work (loading the module, sessions, login, objects, certificate import) is to be done with
// Pkcs11Interop over softhsm2; until then the operations throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.ComponentModel;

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

        public bool TokenPresent { get; internal set; }
        public string SlotDescription { get; internal set; }
    }

    /// <summary>A loaded PKCS#11 module (library) and its slots.</summary>
    public partial class TElPKCS11Module
    {
        internal readonly List<TElPKCS11SlotInfo> Slots = new List<TElPKCS11SlotInfo>();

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
        internal TElPKCS11SessionInfo()
        {
        }

        /// <summary>The provider whose key operations run in this session.</summary>
        public TElCustomCryptoProvider CryptoProvider { get; internal set; }

        /// <summary>Logs in; UserType is the PKCS#11 user type (CKU_USER = 1).</summary>
        public void Login(int UserType, string Pin)
        {
            throw new NotImplementedException();
        }

        public void Logout()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>An object (key, certificate...) found on the token.</summary>
    public partial class TElPKCS11Object
    {
        internal TElPKCS11Object()
        {
        }

        public TSBPKCS11ObjectType ObjectType { get; internal set; }

        /// <summary>CKA_LABEL; setting it rewrites the label on the token.</summary>
        public string ObjectLabel
        {
            get { return label; }
            set { throw new NotImplementedException(); }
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
    using SBPKCS11Base;
    using SBX509;

    /// <summary>The certificates and objects on the tokens of a PKCS#11 module (DLLName).</summary>
    public partial class TElPKCS11CertStorage : SBCustomCertStorage.TElCustomCertStorage
    {
        // the token's certificates are kept in the base storage's list (Count, get_Certificates)
        internal readonly List<TElPKCS11Object> Objects = new List<TElPKCS11Object>();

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

        /// <summary>Loads the module named by DLLName.</summary>
        public void Open()
        {
            throw new NotImplementedException();
        }

        /// <summary>Unloads the module, if one is loaded.</summary>
        public void Close()
        {
            if (Module == null)
                return;
            throw new NotImplementedException();
        }

        /// <summary>Opens a session on the slot; ReadOnly false gives write access (key generation, labels, import).</summary>
        public TElPKCS11SessionInfo OpenSession(int SlotIndex, bool ReadOnly)
        {
            throw new NotImplementedException();
        }

        /// <summary>Reads the token's object list again (after a key pair was generated).</summary>
        public void RefreshObjectList(int SessionIndex)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
    }
}
