// Part of the stand-in servers: the test certificate authority. Its certificates name this
// server's CRL (ca.crl), OCSP (ocsp) and issuer (ca.cer) addresses, so revocation checks run for real.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Servers
{
    public class TestCa
    {
        public X509Certificate Certificate { get; private set; }
        public AsymmetricKeyParameter Key { get; private set; }
        public string BaseUrl { get; }
        private readonly Dictionary<BigInteger, DateTime> revoked = new Dictionary<BigInteger, DateTime>();
        private static readonly SecureRandom random = new SecureRandom();

        /// <summary>A new CA, or the one kept in folder (made there on first start) when a folder is given.</summary>
        public TestCa(string baseUrl, string folder = null)
        {
            BaseUrl = baseUrl;
            string keyFile = folder == null ? null : Path.Combine(folder, "ca.key.pem");
            if (keyFile != null && File.Exists(keyFile))
            {
                Key = ((AsymmetricCipherKeyPair)new PemReader(new StringReader(File.ReadAllText(keyFile))).ReadObject()).Private;
                Certificate = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(folder, "ca.cer")));
                return;
            }
            AsymmetricCipherKeyPair keys = NewKeyPair();
            Key = keys.Private;
            var builder = Builder(new X509Name("CN=EasySign Test CA, O=Test Organisation, C=RO"), keys.Public, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(10));
            builder.SetIssuerDN(new X509Name("CN=EasySign Test CA, O=Test Organisation, C=RO"));
            builder.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            builder.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            Certificate = builder.Generate(new Asn1SignatureFactory("SHA256WithRSA", Key));
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                using (var writer = new StreamWriter(keyFile)) new PemWriter(writer).WriteObject(keys);
                File.WriteAllBytes(Path.Combine(folder, "ca.cer"), Certificate.GetEncoded());
            }
        }

        public static AsymmetricCipherKeyPair NewKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            return generator.GenerateKeyPair();
        }

        private static X509V3CertificateGenerator Builder(X509Name subject, AsymmetricKeyParameter publicKey, DateTime notBefore, DateTime notAfter)
        {
            var builder = new X509V3CertificateGenerator();
            // 8 bytes whose first is 0x40-0x7F: the same length and no sign byte for every certificate
            builder.SetSerialNumber(new BigInteger(62, random).SetBit(62));
            builder.SetSubjectDN(subject);
            builder.SetNotBefore(notBefore);
            builder.SetNotAfter(notAfter);
            builder.SetPublicKey(publicKey);
            return builder;
        }

        /// <summary>
        /// A certificate for subject's key, naming this CA's CRL, OCSP and issuer addresses. The key
        /// usage is digital signature and non-repudiation unless given; extendedUsage is added when set.
        /// </summary>
        public X509Certificate Issue(string subject, AsymmetricKeyParameter publicKey, DateTime notBefore, DateTime notAfter, int keyUsage = KeyUsage.DigitalSignature | KeyUsage.NonRepudiation, KeyPurposeID extendedUsage = null)
        {
            var builder = Builder(new X509Name(subject), publicKey, notBefore, notAfter);
            builder.SetIssuerDN(Certificate.SubjectDN);
            builder.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            builder.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            if (extendedUsage != null)
                builder.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(extendedUsage));
            builder.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "ca.crl"))), null, null) }));
            builder.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(new[] {
                new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "ocsp")),
                new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "ca.cer")) }));
            builder.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(Certificate.GetPublicKey())));
            return builder.Generate(new Asn1SignatureFactory("SHA256WithRSA", Key));
        }

        public void Revoke(BigInteger serial)
        {
            lock (revoked) revoked[serial] = DateTime.UtcNow.AddSeconds(-1);
        }

        /// <summary>When serial was revoked, or null.</summary>
        public DateTime? RevokedAt(BigInteger serial)
        {
            lock (revoked) return revoked.TryGetValue(serial, out DateTime at) ? at : (DateTime?)null;
        }

        /// <summary>The CRL as of now, listing every revoked serial.</summary>
        public X509Crl Crl()
        {
            var builder = new X509V2CrlGenerator();
            builder.SetIssuerDN(Certificate.SubjectDN);
            builder.SetThisUpdate(DateTime.UtcNow.AddMinutes(-1));
            builder.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            lock (revoked)
                foreach (var entry in revoked) builder.AddCrlEntry(entry.Key, entry.Value, CrlReason.KeyCompromise);
            builder.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks)));
            return builder.Generate(new Asn1SignatureFactory("SHA256WithRSA", Key));
        }
    }
}
