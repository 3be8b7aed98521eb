using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 7: time-stamping a signed file or any file (FTimeStamp) against the stand-in TSA.</summary>
    [Collection("UI")]
    public class TimeStampTests
    {
        /// <summary>Runs EasySign.exe -s_ts_silent input output with Timestamp_Server set, presses
        /// "Marcare" and returns the messages shown.</summary>
        static List<string> TimeStamp(string server, string input, string output)
        {
            string saved = Properties.Settings.Default.Timestamp_Server;
            Properties.Settings.Default.Timestamp_Server = server;
            var messages = new List<string>();
            try
            {
                Ui.Run(() => Ui.Main("-s_ts_silent", input, output), form =>
                {
                    if (form is FMessage) { messages.Add(Ui.Answer(form)); return; }
                    Ui.Handler(form, "btnSemneaza_Click");
                    if (!form.IsDisposed) form.Close();
                });
            }
            finally { Properties.Settings.Default.Timestamp_Server = saved; }
            return messages;
        }

        /// <summary>What `openssl ts -verify` says of token as a stamp of data, trusting the server's CA.</summary>
        static string OpensslVerify(StandInServer server, byte[] token, byte[] data)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "token.der"), token);
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), data);
            File.WriteAllText(Path.Combine(folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(server.Ca.Certificate.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            var start = new ProcessStartInfo("openssl", "ts -verify -token_in -in token.der -data data.bin -CAfile ca.pem")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
            using (var process = Process.Start(start))
            {
                string said = process.StandardOutput.ReadToEnd().Trim(), errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Directory.Delete(folder, true);
                return process.ExitCode == 0 ? said : said + " " + errors;
            }
        }

        [Fact]
        public void TimeStamp_SignedFile_AddsATokenOverTheSignatureThatOpensslAccepts()
        {
            var server = new StandInServer(18120, null);
            server.Start();
            string folder = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                var keys = TestCa.NewKeyPair();
                X509Certificate signer = server.Ca.Issue("CN=Time Stamp Tester, O=Test Organisation, C=RO", keys.Public, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1));
                var generator = new CmsSignedDataGenerator();
                generator.AddSigner(keys.Private, signer, CmsSignedGenerator.DigestSha256);
                generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new List<X509Certificate> { signer, server.Ca.Certificate }));
                string input = Path.Combine(folder, "contract.txt.p7m"), output = Path.Combine(folder, "stamped.p7m");
                File.WriteAllBytes(input, generator.Generate(new CmsProcessableByteArray(Encoding.UTF8.GetBytes("contract")), true).GetEncoded());

                var messages = TimeStamp(server.TsaUrl, input, output);

                Assert.Equal(new[] { Ui.Text("Timestamp_Success") }, messages);
                SignerInformation stamped = new CmsSignedData(File.ReadAllBytes(output)).GetSignerInfos().GetSigners().Single();
                Assert.True(stamped.Verify(signer));
                byte[] token = stamped.UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken].AttrValues[0].GetEncoded();
                Assert.Equal("Verification: OK", OpensslVerify(server, token, stamped.GetSignature()));
            }
            finally { server.Stop(); Directory.Delete(folder, true); }
        }

        [Theory]
        [InlineData("up")]
        [InlineData("down")]
        [InlineData("none")]
        public void TimeStamp_PlainFile_SavesATokenOfItsHash_OrSaysWhyNot(string tsa)
        {
            var server = new StandInServer(18121, null);
            if (tsa == "up") server.Start();
            string folder = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                string input = Path.Combine(folder, "report.txt"), output = Path.Combine(folder, "report.txt.p7s");
                File.WriteAllText(input, "a report to date");

                var messages = TimeStamp(tsa == "none" ? "" : server.TsaUrl, input, output);

                if (tsa == "up")
                {
                    Assert.Equal(new[] { Ui.Text("Timestamp_Success") }, messages);
                    Assert.Equal("Verification: OK", OpensslVerify(server, File.ReadAllBytes(output), File.ReadAllBytes(input)));
                }
                else
                {
                    Assert.Equal(new[] { Ui.Text(tsa == "down" ? "Timestamp_Error" : "Sign_Missing_Timestamp") }, messages);
                    Assert.False(File.Exists(output));
                }
            }
            finally { if (tsa == "up") server.Stop(); Directory.Delete(folder, true); }
        }
    }
}
