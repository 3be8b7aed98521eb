/*
 * Makes RSA key pairs and X.509 v3 certificates with BouncyCastle, self-signed or signed by
 * another TestPki's private key, and wraps content in CMS SignedData signed by that certificate.
 * The constructor fills both public fields, and SignCms reads them.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace EasySign.Tests
{
    /// <summary>Keys and certificates with neutral names, made for the tests.</summary>
    public class TestPki
    {
        public AsymmetricCipherKeyPair Keys;
        public X509Certificate Certificate;

        /// <summary>A certificate for subject, issued by issuer (self-signed when issuer is null).</summary>
        public TestPki(string subject, TestPki issuer = null)
        {
            var generator = new RsaKeyPairGenerator();
            // RSA keys of 2048 bits from a fresh SecureRandom.
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            Keys = generator.GenerateKeyPair();
            var builder = new X509V3CertificateGenerator();
            // The serial is the current tick count, so two certificates made in one tick share a
            // serial.
            builder.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            builder.SetSubjectDN(new X509Name(subject));
            builder.SetIssuerDN(issuer == null ? new X509Name(subject) : issuer.Certificate.SubjectDN);
            // Valid from a day back, so it already counts as valid when used at once, and for one
            // year.
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
            builder.SetPublicKey(Keys.Public);
            // Critical basic constraints mark only the self-signed certificates as a CA.
            builder.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(issuer == null));
            Certificate = builder.Generate(new Asn1SignatureFactory("SHA256WithRSA", (issuer ?? this).Keys.Private));
        }

        /// <summary>A CMS SignedData holding content, signed by this certificate.</summary>
        public byte[] SignCms(byte[] content)
        {
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(Keys.Private, Certificate, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new List<X509Certificate> { Certificate }));
            // true encapsulates the content in the SignedData, and the store adds the signer's
            // certificate, so a reader can verify from these bytes alone.
            return generator.Generate(new CmsProcessableByteArray(content), true).GetEncoded();
        }
    }
}
