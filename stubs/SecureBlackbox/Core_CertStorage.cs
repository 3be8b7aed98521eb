// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// certificate storages (SBCustomCertStorage, SBWinCertStorage). The Windows system stores are read
// through Mono's X509Store, so the program's own X509Store code and the stand-in see the same certificates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace SBCustomCertStorage
{
    /// <summary>Lookup criteria bits (TElCertificateLookup.Criteria).</summary>
    [Flags]
    public enum TSBCertificateLookupCriteria
    {
        clcIssuer = 1,
        clcSubject = 2,
        clcSerialNumber = 1024,
        clcPublicKeyHash = 2048
    }

    /// <summary>Lookup option bits (TElCertificateLookup.Options).</summary>
    [Flags]
    public enum TSBCertificateLookupOption
    {
        cloExactMatch = 1,
        cloMatchAll = 2,
        cloFilterExpired = 4
    }

    /// <summary>Search criteria for FindFirst / FindNext. Every criterion set in Criteria must match;
    /// with cloFilterExpired, certificates that are expired now are skipped.</summary>
    public partial class TElCertificateLookup : Component
    {
        internal int Position = -1;

        public TElCertificateLookup()
        {
            IssuerRDN = new SBRDN.TElRelativeDistinguishedName();
            SubjectRDN = new SBRDN.TElRelativeDistinguishedName();
        }

        public int Criteria { get; set; }
        public int Options { get; set; }
        public byte[] SerialNumber { get; set; }
        /// <summary>SHA-1 of the subject public key (the OCSP responder's key hash).</summary>
        public byte[] PublicKeyHash { get; set; }
        public SBRDN.TElRelativeDistinguishedName IssuerRDN { get; private set; }
        public SBRDN.TElRelativeDistinguishedName SubjectRDN { get; private set; }

        internal bool Matches(TElX509Certificate cert)
        {
            if ((Options & (int)TSBCertificateLookupOption.cloFilterExpired) != 0 && cert.ValidTo < DateTime.UtcNow)
                return false;
            if ((Criteria & (int)TSBCertificateLookupCriteria.clcIssuer) != 0 && !cert.IssuerRDN.SameAs(IssuerRDN))
                return false;
            if ((Criteria & (int)TSBCertificateLookupCriteria.clcSubject) != 0 && !cert.SubjectRDN.SameAs(SubjectRDN))
                return false;
            if ((Criteria & (int)TSBCertificateLookupCriteria.clcSerialNumber) != 0 &&
                !global::SecureBlackbox.Core.Der.Equal(cert.SerialNumber, SerialNumber))
                return false;
            if ((Criteria & (int)TSBCertificateLookupCriteria.clcPublicKeyHash) != 0)
            {
                byte[] key = cert.Certificate.CertificateStructure.SubjectPublicKeyInfo.PublicKey.GetBytes();
                byte[] hash = Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SHA-1", key);
                if (!global::SecureBlackbox.Core.Der.Equal(hash, PublicKeyHash))
                    return false;
            }
            return true;
        }
    }

    /// <summary>A list of certificates.</summary>
    public partial class TElCustomCertStorage : Component
    {
        internal readonly List<TElX509Certificate> List = new List<TElX509Certificate>();

        /// <summary>Hook for storages that fill the list on demand.</summary>
        internal virtual void EnsureLoaded()
        {
        }

        internal List<TElX509Certificate> Items
        {
            get { EnsureLoaded(); return List; }
        }

        public int Count { get { return Items.Count; } }

        /// <summary>The certificate at Index; null past the end.</summary>
        public TElX509Certificate get_Certificates(int Index) { return Index >= 0 && Index < Items.Count ? Items[Index] : null; }

        /// <summary>Certificates[i], the same as get_Certificates(i).</summary>
        public SBUtils.TElIndexedProperty<TElX509Certificate> Certificates
        {
            get { return new SBUtils.TElIndexedProperty<TElX509Certificate>(i => Items[i], () => Items.Count); }
        }

        /// <summary>The certificates as a list of objects.</summary>
        public ArrayList CertificateList
        {
            get { return new ArrayList(Items); }
        }

        /// <summary>A CRL used by Validate for the revocation check.</summary>
        public SBCRL.TElCertificateRevocationList CRL { get; set; }

        /// <summary>Adds a copy of Certificate (with its private key when CopyPrivateKey); returns its index.</summary>
        public int Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
        {
            Items.Add(Certificate.Clone(CopyPrivateKey));
            return Items.Count - 1;
        }

        public void Remove(int Index)
        {
            Items.RemoveAt(Index);
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>Index of the same certificate, or -1.</summary>
        public int IndexOf(TElX509Certificate Certificate)
        {
            List<TElX509Certificate> items = Items;
            for (int i = 0; i < items.Count; i++)
                if (items[i].SameAs(Certificate))
                    return i;
            return -1;
        }

        public int FindFirst(TElCertificateLookup Lookup)
        {
            Lookup.Position = -1;
            return FindNext(Lookup);
        }

        public int FindNext(TElCertificateLookup Lookup)
        {
            List<TElX509Certificate> items = Items;
            for (int i = Lookup.Position + 1; i < items.Count; i++)
            {
                if (Lookup.Matches(items[i]))
                {
                    Lookup.Position = i;
                    return i;
                }
            }
            Lookup.Position = items.Count;
            return -1;
        }

        /// <summary>Index of the certificate that issued Certificate (its name matches and the signature
        /// checks), never Certificate itself; -1 when there is none.</summary>
        public int GetIssuerCertificate(TElX509Certificate Certificate)
        {
            List<TElX509Certificate> items = Items;
            for (int i = 0; i < items.Count; i++)
                if (!items[i].SameAs(Certificate) && items[i].IsIssuerOf(Certificate))
                    return i;
            return -1;
        }

        /// <summary>Validates Certificate at ValidityMoment against the certificates of this storage.
        /// Reason bits: 1 bad data, 2 revoked (per CRL), 4 not yet valid, 8 expired, 16 invalid signature,
        /// 32 unknown CA. A self-signed certificate is trusted (cvOk) when it is in the storage, else
        /// cvSelfSigned. A chain that fails above the certificate makes it cvInvalid, with the issuer's reasons.</summary>
        public TSBCertificateValidity Validate(TElX509Certificate Certificate, ref int Reason, DateTime ValidityMoment)
        {
            Reason = 0;
            return ValidateChain(Certificate, ref Reason, ValidityMoment, 0);
        }

        private TSBCertificateValidity ValidateChain(TElX509Certificate cert, ref int reason, DateTime moment, int depth)
        {
            try
            {
                cert.Certificate.GetHashCode();
            }
            catch
            {
                reason |= 1;
                return TSBCertificateValidity.cvInvalid;
            }
            if (moment < cert.ValidFrom)
                reason |= 4;
            if (moment > cert.ValidTo)
                reason |= 8;
            if (CRL != null && CRL.Issuer.SameAs(cert.IssuerRDN) && CRL.IsPresent(cert))
                reason |= 2;

            if (cert.IsIssuerOf(cert))
            {
                if (IndexOf(cert) >= 0)
                    return reason == 0 ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
                return TSBCertificateValidity.cvSelfSigned;
            }

            int issuer = GetIssuerCertificate(cert);
            if (issuer < 0)
            {
                foreach (TElX509Certificate c in Items)
                    if (c.Certificate.SubjectDN.Equivalent(cert.Certificate.IssuerDN))
                    {
                        reason |= 16;
                        return TSBCertificateValidity.cvInvalid;
                    }
                reason |= 32;
                return TSBCertificateValidity.cvInvalid;
            }
            if (depth > 16)
            {
                reason |= 32;
                return TSBCertificateValidity.cvInvalid;
            }
            int issuerReason = 0;
            TSBCertificateValidity issuerValidity = ValidateChain(Items[issuer], ref issuerReason, moment, depth + 1);
            if (issuerValidity != TSBCertificateValidity.cvOk)
            {
                reason |= issuerReason == 0 ? 32 : issuerReason;
                return TSBCertificateValidity.cvInvalid;
            }
            return reason == 0 ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
        }
    }

    /// <summary>Certificates held in memory.</summary>
    public partial class TElMemoryCertStorage : TElCustomCertStorage
    {
        public TElMemoryCertStorage()
        {
        }
    }
}

namespace SBUtils
{
    /// <summary>A list of strings with BeginUpdate/EndUpdate; Changed fires after each change
    /// outside an update and once at the end of an update.</summary>
    public partial class TElStringList
    {
        private readonly List<string> items = new List<string>();
        private int updating;
        private bool changedInUpdate;

        internal event EventHandler Changed;

        public int Count { get { return items.Count; } }

        public string this[int Index]
        {
            get { return items[Index]; }
            set { items[Index] = value; OnChanged(); }
        }

        public int Add(string S)
        {
            items.Add(S);
            OnChanged();
            return items.Count - 1;
        }

        public void Clear()
        {
            items.Clear();
            OnChanged();
        }

        public int IndexOf(string S) { return items.IndexOf(S); }

        /// <summary>The lines joined with line breaks.</summary>
        public string Text
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (string s in items)
                    sb.Append(s).Append(Environment.NewLine);
                return sb.ToString();
            }
        }

        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (updating > 0 && --updating == 0 && changedInUpdate)
            {
                changedInUpdate = false;
                OnChanged();
            }
        }

        private void OnChanged()
        {
            if (updating > 0)
            {
                changedInUpdate = true;
                return;
            }
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}

namespace SBWinCertStorage
{
    using SBCustomCertStorage;

    /// <summary>The Windows system certificate stores named in SystemStores ("MY", "CA", "ROOT"...),
    /// read through Mono's X509Store: the current user's store, plus the machine's for CA and ROOT.
    /// Certificates of "MY" keep the store's X509Certificate2 and so its private key.</summary>
    public partial class TElWinCertStorage : TElCustomCertStorage
    {
        private bool loaded;

        public TElWinCertStorage()
        {
            SystemStores = new SBUtils.TElStringList();
            SystemStores.Changed += delegate { loaded = false; };
        }

        public SBUtils.TElStringList SystemStores { get; private set; }

        internal override void EnsureLoaded()
        {
            if (loaded)
                return;
            loaded = true;
            List.Clear();
            for (int s = 0; s < SystemStores.Count; s++)
            {
                string name = SystemStores[s];
                string upper = name.ToUpperInvariant();
                List<StoreLocation> locations = new List<StoreLocation>();
                locations.Add(StoreLocation.CurrentUser);
                if (upper == "ROOT" || upper == "CA")
                    locations.Add(StoreLocation.LocalMachine);
                foreach (StoreLocation location in locations)
                {
                    X509Store store = OpenStore(upper, name, location);
                    try
                    {
                        store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                        foreach (X509Certificate2 c in store.Certificates)
                        {
                            TElX509Certificate cert;
                            try
                            {
                                cert = TElX509Certificate.FromDer(c.RawData);
                            }
                            catch
                            {
                                continue;
                            }
                            if (IndexOfInStore(cert, upper) >= 0)
                                continue;
                            cert.SystemCertificate = c;
                            cert.StorageName = upper;
                            List.Add(cert);
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        // the store does not exist: it holds no certificates
                    }
                    finally
                    {
                        store.Close();
                    }
                }
            }
        }

        private int IndexOfInStore(TElX509Certificate cert, string storeName)
        {
            for (int i = 0; i < List.Count; i++)
                if (List[i].StorageName == storeName && List[i].SameAs(cert))
                    return i;
            return -1;
        }

        private static X509Store OpenStore(string upper, string name, StoreLocation location)
        {
            switch (upper)
            {
                case "MY": return new X509Store(StoreName.My, location);
                case "ROOT": return new X509Store(StoreName.Root, location);
                case "CA": return new X509Store(StoreName.CertificateAuthority, location);
                case "TRUST": return new X509Store(StoreName.TrustedPublisher, location);
                case "ADDRESSBOOK": return new X509Store(StoreName.AddressBook, location);
                case "DISALLOWED": return new X509Store(StoreName.Disallowed, location);
                default: return new X509Store(name, location);
            }
        }
    }
}
