using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Servers;

namespace EasySign.Tests
{
    /// <summary>Puts certificates of the stand-in's test CA into Mono's stores, as a user's setup would.</summary>
    public static class TestStore
    {
        static void Certmgr(string arguments)
        {
            var start = new ProcessStartInfo("certmgr", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new Exception("certmgr " + arguments + ": " + output);
            }
        }

        /// <summary>The test CA trusted (user's ROOT store).</summary>
        public static void TrustCa(StandInServer server)
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(server.Ca.Certificate.GetEncoded()));
            }
        }

        /// <summary>The test CA taken out of the user's ROOT store again.</summary>
        public static void Distrust(StandInServer server)
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(new X509Certificate2(server.Ca.Certificate.GetEncoded()));
            }
        }

        static readonly string KeyPairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");

        /// <summary>
        /// A signer issued by the test CA, with its private key, in the user's "My" store; returned
        /// as the store shows it, with its key. Remove it with Remove when done.
        /// </summary>
        public static X509Certificate2 AddSigner(StandInServer server, string commonName, DateTime? notAfter = null)
        {
            // certmgr now and then imports a key that the store does not give back: a new key pair is drawn then
            for (int attempt = 1; ; attempt++)
            {
                X509Certificate2 signer = AddSignerOnce(server, commonName, notAfter);
                if (signer.HasPrivateKey) return signer;
                Remove(signer);
                if (attempt == 5) throw new Exception("the store gives no signer back with its key");
            }
        }

        static X509Certificate2 AddSignerOnce(StandInServer server, string commonName, DateTime? notAfter)
        {
            var keys = TestCa.NewKeyPair();
            var certificate = server.Ca.Issue("CN=" + commonName + ", O=Test Organisation, OU=Tests, C=RO", keys.Public, DateTime.UtcNow.AddDays(-1), notAfter ?? DateTime.UtcNow.AddYears(1));
            string folder = Path.Combine(Path.GetTempPath(), "signer-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var pkcs12 = new Pkcs12StoreBuilder()
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc).Build();
            var entry = new X509CertificateEntry(certificate);
            pkcs12.SetKeyEntry("signer", new AsymmetricKeyEntry(keys.Private), new[] { entry });
            using (var pfx = new MemoryStream())
            {
                pkcs12.Save(pfx, "test".ToCharArray(), new SecureRandom());
                // Mono's certmgr reads definite-length DER only.
                File.WriteAllBytes(Path.Combine(folder, "signer.pfx"), Pkcs12Utilities.ConvertToDefiniteLength(pfx.ToArray(), "test".ToCharArray()));
            }
            File.WriteAllBytes(Path.Combine(folder, "signer.cer"), certificate.GetEncoded());
            Certmgr("-add -c My " + Path.Combine(folder, "signer.cer"));
            Certmgr("-importKey -c -p test My " + Path.Combine(folder, "signer.pfx"));
            Directory.Delete(folder, true);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // found by thumbprint: a serial whose hex has an odd length or a leading zero is not found by FindBySerialNumber
                return store.Certificates.Find(X509FindType.FindByThumbprint, new X509Certificate2(certificate.GetEncoded()).Thumbprint, false)[0];
            }
        }

        /// <summary>Takes the certificate out of "My", and its key file out of Mono's key pairs.</summary>
        public static void Remove(X509Certificate2 certificate)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
            string modulus = Convert.ToBase64String(((System.Security.Cryptography.RSA)certificate.PublicKey.Key).ExportParameters(false).Modulus);
            if (Directory.Exists(KeyPairs))
                foreach (string file in Directory.GetFiles(KeyPairs).Where(f => File.ReadAllText(f).Contains(modulus)))
                    File.Delete(file);
        }
    }
}
