/*
 * xUnit tests that run the program's time-stamping window against a local StandInServer's TSA and
 * check the messages shown and the files written. TimeStamp runs a silent stamp with a given
 * Timestamp_Server and restores the setting afterwards; OpensslVerify checks a token with the
 * openssl command line, trusting the server's CA. The cases stamp a CMS-signed file, a plain file
 * chosen after a broken signed one, and a plain file with the TSA up, down or unset. Each test
 * uses its own port and its own temporary folder, deleted in finally.
 */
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
            // The setting is shared by the whole test process, so the old value is put back in
            // finally even if the run throws.
            string saved = Properties.Settings.Default.Timestamp_Server;
            Properties.Settings.Default.Timestamp_Server = server;
            var messages = new List<string>();
            try
            {
                Ui.Run(() => Ui.Main("-s_ts_silent", input, output), form =>
                {
                    // Message forms are answered and recorded in order; any other form is the
                    // stamping window, whose btnSemneaza handler starts the stamp.
                    if (form is FMessage) { messages.Add(Ui.Answer(form)); return; }
                    Ui.Handler(form, "btnSemneaza_Click");
                    // The handler may close the form itself, so Close is called only while it is
                    // still open.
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
            // The CA as PEM, its DER in base64 with line breaks between the BEGIN and END lines,
            // for -CAfile.
            File.WriteAllText(Path.Combine(folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(server.Ca.Certificate.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            // -token_in means the input is a bare TimeStampToken, not a full response; openssl
            // hashes data.bin and compares it with the token's message imprint.
            var start = new ProcessStartInfo("openssl", "ts -verify -token_in -in token.der -data data.bin -CAfile ca.pem")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
            using (var process = Process.Start(start))
            {
                string said = process.StandardOutput.ReadToEnd().Trim(), errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Directory.Delete(folder, true);
                // On success only standard output is returned, normally Verification: OK;
                // otherwise standard error is added so the failed assertion shows why.
                return process.ExitCode == 0 ? said : said + " " + errors;
            }
        }

        /// <summary>Stamped into another file; or in place, where a temporary file that cannot be written keeps the signed file as it was.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TimeStamp_SignedFile_AddsATokenOverTheSignatureThatOpensslAccepts(bool inPlaceSaveFails)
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
                // When the save is to fail, output is the input itself, so the stamped file would
                // replace the signed one.
                string input = Path.Combine(folder, "contract.txt.p7m"), output = inPlaceSaveFails ? input : Path.Combine(folder, "stamped.p7m");
                byte[] signed = generator.Generate(new CmsProcessableByteArray(Encoding.UTF8.GetBytes("contract")), true).GetEncoded();
                File.WriteAllBytes(input, signed);
                if (inPlaceSaveFails)
                {
                    // the temporary file FTimeStamp writes first, named from the output path, is taken by a folder
                    var data = new ApplicationData(true);
                    data.OutputFilePath = output;
                    // SHA-1 of the output path as ApplicationData stores it, inside
                    // LocalUserAppDataPath; a folder at that name makes writing the temporary file
                    // fail.
                    string temporary = System.Windows.Forms.Application.LocalUserAppDataPath + "/" + CApplication.SHA1Hash(data.OutputFilePath);
                    Directory.CreateDirectory(temporary);
                    try
                    {
                        var refused = TimeStamp(server.TsaUrl, input, output);
                        // The first message starts with Document_Already_Exist_I and carries more
                        // text, so it is cut to that text before comparing; the save failure
                        // follows, and the input must keep its original bytes.
                        Assert.Equal(new[] { Ui.Text("Document_Already_Exist_I"), Ui.Text("Timestamp_Timestamped_CouldNotSave") }, refused.Select(m => m.StartsWith(Ui.Text("Document_Already_Exist_I")) ? Ui.Text("Document_Already_Exist_I") : m));
                        Assert.Equal(signed, File.ReadAllBytes(input));
                        return;
                    }
                    finally { Directory.Delete(temporary); }
                }

                var messages = TimeStamp(server.TsaUrl, input, output);

                Assert.Equal(new[] { Ui.Text("Timestamp_Success") }, messages);
                // Stamping must leave one signer, still verifying against the signer certificate.
                SignerInformation stamped = new CmsSignedData(File.ReadAllBytes(output)).GetSignerInfos().GetSigners().Single();
                Assert.True(stamped.Verify(signer));
                // The token is the unsigned attribute id-aa-signatureTimeStampToken, which under
                // RFC 3161 stamps the signature value, so the signature bytes are what openssl
                // hashes.
                byte[] token = stamped.UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken].AttrValues[0].GetEncoded();
                Assert.Equal("Verification: OK", OpensslVerify(server, token, stamped.GetSignature()));
            }
            finally { server.Stop(); Directory.Delete(folder, true); }
        }

        /// <summary>A signed file whose signature fails is chosen, then a plain file: the plain file is stamped.</summary>
        [Fact]
        public void TimeStamp_PlainFileChosenAfterABrokenSignedOne_IsStamped()
        {
            var server = new StandInServer(18122, null);
            server.Start();
            string folder = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string saved = Properties.Settings.Default.Timestamp_Server;
            // Set here directly because this run uses -s_ts and the file dialog instead of the
            // TimeStamp helper.
            Properties.Settings.Default.Timestamp_Server = server.TsaUrl;
            try
            {
                string broken = Path.Combine(folder, "broken.p7m"), plain = Path.Combine(folder, "plain.txt");
                File.WriteAllText(broken, "not a signed file");
                File.WriteAllText(plain, "plain text");
                var messages = new List<string>();
                Ui.Run(() => Ui.Main("-s_ts"), form =>
                {
                    if (form is FMessage) { messages.Add(Ui.Answer(form)); return; }
                    if (!(form is FTimeStamp)) return;
                    var open = Ui.Field<System.Windows.Forms.FileDialog>(form, "ofdOpen");
                    // The broken file is chosen first and its messages recorded, then the plain
                    // file, so only the last message must be success.
                    Ui.Choose(open, broken);
                    Ui.Handler(form, "btnInputFile_Click");
                    Ui.Choose(open, plain);
                    Ui.Handler(form, "btnInputFile_Click");
                    Ui.Handler(form, "btnSemneaza_Click");
                    if (!form.IsDisposed) form.Close();
                });
                Assert.Equal(Ui.Text("Timestamp_Success"), messages.Last());
                // The output name is the plain file's path plus .p7s or .p7m, after the setting;
                // its content must be a bare token over the plain file's bytes.
                string stamped = plain + (Properties.Settings.Default.Foloseste_Extensia_p7s_Pentru_fisiere_semnate ? ".p7s" : ".p7m");
                Assert.Equal("Verification: OK", OpensslVerify(server, File.ReadAllBytes(stamped), File.ReadAllBytes(plain)));
            }
            finally { Properties.Settings.Default.Timestamp_Server = saved; server.Stop(); Directory.Delete(folder, true); }
        }

        [Theory]
        [InlineData("up")]
        [InlineData("down")]
        [InlineData("none")]
        public void TimeStamp_PlainFile_SavesATokenOfItsHash_OrSaysWhyNot(string tsa)
        {
            var server = new StandInServer(18121, null);
            // down uses the URL of a server that is never started; none passes an empty server
            // setting.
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
                    // A failed stamp must write no output file.
                    Assert.False(File.Exists(output));
                }
            }
            finally { if (tsa == "up") server.Stop(); Directory.Delete(folder, true); }
        }
    }
}
