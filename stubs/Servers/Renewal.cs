// Part of the stand-in servers: the two certificate-renewal SOAP services (basicHttpBinding, SOAP 1.1,
// namespace http://tempuri.org/), standing in for the CA's online renewal. Online_Renewal_Request_Service
// checks a request (the PKCS#10 and its signature, the key ID, the agreement PDF signed by a holder of a
// certificate of the test CA, the validity code), issues the certificate for the request's key with the
// agreement signer's name and the validity asked, and "e-mails" an authentication code (prints it);
// Online_Renewal_Certificate_Service gives the certificate and key ID for that code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace Servers
{
    public partial class StandInServer
    {
        const string RequestServicePath = "/Online_Renewal_Request_Service.svc";
        const string CertificateServicePath = "/Online_Renewal_Certificate_Service.svc";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        /// <summary>A registered renewal: what the client sent and what was issued for it.</summary>
        public class RenewalRecord
        {
            public byte[] Request;
            public string KeyId;
            public byte[] SignedAgreement;
            public string Validity;
            public X509Certificate Issued;
            public string Code;
        }

        /// <summary>Renewals registered, newest last.</summary>
        public readonly List<RenewalRecord> Renewals = new List<RenewalRecord>();

        /// <summary>The authentication code last "e-mailed".</summary>
        public string LastRenewalCode { get; private set; }

        partial void AddRenewalRoutes()
        {
            routes[RequestServicePath] = RenewalRequestService;
            routes[CertificateServicePath] = RenewalCertificateService;
        }

        private Reply RenewalRequestService(HttpListenerRequest request, byte[] body)
        {
            XElement call = SoapCall(body);
            switch (call.Name.LocalName)
            {
                case "CheckIfRenewalRequestForCertificateIsNew":
                    return SoapReply(call.Name.LocalName, true, "User_Notification_OK");
                case "RegisterRenewalRequest":
                    string error;
                    RenewalRecord record;
                    try
                    {
                        record = Register(Value(call, "Certificate_Request_BASE64"), Value(call, "Key_ID"),
                            Convert.FromBase64String(Value(call, "Signed_User_Agreement")), Value(call, "Validity"), out error);
                    }
                    catch (Exception e)
                    {
                        record = null;
                        error = e.Message;
                    }
                    if (record == null)
                        Console.WriteLine("Renewal request refused: " + error);
                    return SoapReply(call.Name.LocalName, record != null, record != null ? "User_Notification_OK" : "User_Notification_Request_Refused");
                default:
                    return new Reply { Status = 400 };
            }
        }

        private Reply RenewalCertificateService(HttpListenerRequest request, byte[] body)
        {
            XElement call = SoapCall(body);
            if (call.Name.LocalName != "DownloadCertificateUsingUcode")
                return new Reply { Status = 400 };
            string code = Value(call, "UCode");
            RenewalRecord record;
            lock (Renewals) record = Renewals.LastOrDefault(r => r.Code == code);
            if (record == null)
                Console.WriteLine("Renewal code unknown: " + code);
            return SoapReply(call.Name.LocalName, record != null, record != null ? "User_Notification_OK" : "User_Notification_Invalid_Code",
                new XElement(Tempuri + "Certificate_BASE64", record == null ? "" : Convert.ToBase64String(record.Issued.GetEncoded())),
                new XElement(Tempuri + "Key_ID", record == null ? "" : record.KeyId));
        }

        /// <summary>Checks a renewal request and issues its certificate; null (and why) when refused.</summary>
        private RenewalRecord Register(string requestBase64, string keyId, byte[] agreement, string validity, out string error)
        {
            error = null;
            int years;
            switch (validity)
            {
                case "CC_D_1y": years = 1; break;
                case "CC_D_2y": years = 2; break;
                case "CC_D_3y": years = 3; break;
                default: error = "unknown validity " + validity; return null;
            }
            if (string.IsNullOrEmpty(keyId)) { error = "no key ID"; return null; }
            byte[] der = Convert.FromBase64String(requestBase64);
            var pkcs10 = new Pkcs10CertificationRequest(der);
            if (!pkcs10.Verify()) { error = "the PKCS#10 signature does not verify"; return null; }
            X509Certificate signer = AgreementSigner(agreement, out error);
            if (signer == null) return null;
            var record = new RenewalRecord { Request = der, KeyId = keyId, SignedAgreement = agreement, Validity = validity };
            record.Issued = Ca.Issue(signer.SubjectDN.ToString(), pkcs10.GetPublicKey(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddYears(years));
            record.Code = new Random().Next(10000000, 99999999).ToString();
            lock (Renewals) Renewals.Add(record);
            LastRenewalCode = record.Code;
            if (DataFolder != null)
            {
                string folder = Path.Combine(DataFolder, "renewals");
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, record.Code + "-agreement.pdf"), agreement);
                File.WriteAllBytes(Path.Combine(folder, record.Code + "-request.p10"), der);
                File.WriteAllBytes(Path.Combine(folder, record.Code + "-issued.cer"), record.Issued.GetEncoded());
                Console.WriteLine("Renewal request, agreement and certificate kept in " + folder);
            }
            Console.WriteLine("E-mail to " + signer.SubjectDN + ": your renewal authentication code is " + record.Code);
            return record;
        }

        /// <summary>The certificate of the last signature of the PDF when it verifies and the test CA issued it.</summary>
        private X509Certificate AgreementSigner(byte[] pdf, out string error)
        {
            error = null;
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            Match range = Regex.Matches(text, @"/ByteRange\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s*\]").Cast<Match>().LastOrDefault();
            if (range == null) { error = "the agreement is not signed"; return null; }
            long[] r = range.Groups.Cast<Group>().Skip(1).Select(g => long.Parse(g.Value)).ToArray();
            var signedBytes = new MemoryStream();
            signedBytes.Write(pdf, (int)r[0], (int)r[1]);
            signedBytes.Write(pdf, (int)r[2], (int)r[3]);
            string hex = text.Substring((int)(r[0] + r[1]), (int)(r[2] - r[0] - r[1])).Trim('<', '>', ' ');
            byte[] contents = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(hex);
            var cms = new CmsSignedData(new CmsProcessableByteArray(signedBytes.ToArray()), new Org.BouncyCastle.Asn1.Asn1InputStream(contents).ReadObject().GetEncoded());
            foreach (SignerInformation signerInfo in cms.GetSignerInfos().GetSigners())
                foreach (X509Certificate certificate in cms.GetCertificates().EnumerateMatches(signerInfo.SignerID))
                {
                    if (!signerInfo.Verify(certificate)) { error = "the agreement signature does not verify"; return null; }
                    try { certificate.Verify(Ca.Certificate.GetPublicKey()); }
                    catch (Exception) { error = "the agreement signer is not a certificate of this CA"; return null; }
                    return certificate;
                }
            error = "the agreement signature names no certificate";
            return null;
        }

        private static XElement SoapCall(byte[] body)
        {
            return XDocument.Parse(Encoding.UTF8.GetString(body)).Root.Element(Soap + "Body").Elements().First();
        }

        private static string Value(XElement call, string name)
        {
            return (string)call.Element(Tempuri + name) ?? "";
        }

        /// <summary>The operation's response: its result, the ref values, and the notification.</summary>
        private static Reply SoapReply(string operation, bool result, string notification, params XElement[] values)
        {
            var response = new XElement(Tempuri + operation + "Response", new XElement(Tempuri + operation + "Result", result ? "true" : "false"));
            response.Add(values);
            response.Add(new XElement(Tempuri + "notifications", notification));
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", response));
            return Reply.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }
    }
}
