using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Net.Sockets;
using System.Net;
using System.Text.RegularExpressions;
using SBWinCertStorage;
using SBX509;
using SBCMS;
using SBSimpleSSL;
using SBTSPCommon;
using SBTSPClient;
using SBCustomCertStorage;
using SBSocketClient;
using SBPKCS7;
using SBMessages;
using SBStrUtils;
using SBTypes;
using SBPDF;
using SBASN1Tree;
using SBRDN;
using log4net;
using SBCRL;
using SBOCSPClient;
using SBHTTPOCSPClient;
using SBX509Ext;
using SBHTTPSClient;
using SBOCSPCommon;
using SBHTTPTSPClient;
using SBUtils;
using SBPDFSecurity;
using EasySign.Helpers;

namespace EasySign.PKCS7
{

    /// <summary>
    /// Has no instance state: every member is static, and the logger is the only field they share.
    /// </summary>
    public class PKCS7_Helper
    {
        /// <summary>
        /// One logger shared by every method; most catch blocks log an empty message plus the
        /// exception, so the exception itself carries the detail.
        /// </summary>
        protected static readonly ILog log = log4net.LogManager.GetLogger(typeof(Registry_Helper));



        /// <summary>
        /// Metoda verifica valabilitatea & Revocarea certificatului primit ca parametru
        /// </summary>
        /// <param name="Certificat">Certificatul pentru verificare</param>
        /// <param name="CRL">CRL-ul emis de emitent</param>
        /// <returns>vector de 4 string: stare, data verificarii, stare revocare, data revocarii</returns>
        public static string[] ValidateCertificate(TElX509Certificate Certificat, TElCertificateRevocationList CRL)
        {
            // Result slots as the code fills them: [0] validity "DA"/"NU"/"??", [1] "DA" or "NU"
            // for whether the walk met a certificate whose StorageName is ROOT, [2] revocation
            // "DA"/"NU"/"??", [3] revocation date in local time. A slot the code never reaches
            // stays null, and [3] is set only when the revocation bit is found.
            string[] returneaza = new string[4];
            // A fresh Windows store view is built on every call, so nothing is cached between
            // validations.
            TElWinCertStorage CertificatSistem = new TElWinCertStorage();

            try
            {
                // BeginUpdate and EndUpdate bracket the store list change so it is applied as one
                // batch; EndUpdate sits in finally so the batch is closed even if an Add throws.
                CertificatSistem.SystemStores.BeginUpdate();
                CertificatSistem.SystemStores.Clear();
                CertificatSistem.SystemStores.Add("MY");
                CertificatSistem.SystemStores.Add("CA");
                CertificatSistem.SystemStores.Add("ROOT");
            }
            finally
            {
                CertificatSistem.SystemStores.EndUpdate();
            }

            try
            {

                // Without a CRL the revocation slot is set to "??" up front, and the cvOk branch
                // below writes "NU" over it only when a CRL was supplied.
                if (CRL != null)
                    CertificatSistem.CRL = CRL;
                else
                {
                    returneaza[2] = "??";
                }



                // Only the first pass, the certificate passed in, writes slots 0, 2 and 3. Issuers
                // met later in the walk are validated too, but their outcome only matters for the
                // ROOT check.
                bool primadata = true;

                // Keeps slot 1 at the first ROOT hit; without it the walk could not tell "never
                // reached ROOT" from "reached it earlier".
                bool gasitroot = false;

                // Climbs from the certificate to its issuer, then to that issuer's issuer, and
                // stops when GetIssuerCertificate returns a negative index.
                while (true)
                {
                    int ValidationResult = 0;

                    // Validation uses the current UTC time, so an expired certificate or issuer
                    // fails here even if it was valid when it signed.
                    TSBCertificateValidity ValabilitateCert = CertificatSistem.Validate(Certificat, ref ValidationResult, DateTime.Now.ToUniversalTime());



                    if (ValabilitateCert == TSBCertificateValidity.cvOk)
                    {
                        if (primadata)
                        {
                            returneaza[0] = "DA";
                            if (CRL != null) returneaza[2] = "NU";

                            primadata = false;
                        }
                    }
                    else if (primadata)
                    {
                        if (ValabilitateCert == TSBCertificateValidity.cvInvalid)
                        {
                            // Within cvInvalid the bit groups are exclusive: any of 1, 16 or 32
                            // gives "??" to both slots and skips the rest; otherwise 4 or 8 gives
                            // "NU" and bit 2 gives revocation "DA".
                            if (((ValidationResult & 1) != 0) ||
                               ((ValidationResult & 16) != 0) ||
                               ((ValidationResult & 32) != 0))
                            {
                                returneaza[0] = "??";
                                returneaza[2] = "??";
                            }
                            else
                            {
                                if (((ValidationResult & 8) != 0) ||
                                    ((ValidationResult & 4) != 0))
                                {
                                    returneaza[0] = "NU";

                                }
                                // The revocation date is read back from the CRL attached to the
                                // store and formatted as yyyy/MM/dd HH:mm:ss in local time.
                                if ((ValidationResult & 2) != 0)
                                {
                                    returneaza[2] = "DA";
                                    TElRevocationItem  reItem = CertificatSistem.CRL.GetCertItem(Certificat);
                                    returneaza[3] = reItem.RevocationDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                }
                            }

                            // Cleared here and in the cvOk branch, so the self-signed and
                            // storage-error branches leave it set and the next certificate in the
                            // walk could still write the slots.
                            primadata = false;
                        }
                        else
                        {
                            // Unlike cvInvalid, these three tests are not chained with else. For
                            // ValidationResult 9 (bits 1 and 8) slot 0 first becomes "??" and is
                            // then overwritten with "NU", while slot 2 stays "??".
                            if (ValabilitateCert == TSBCertificateValidity.cvSelfSigned)
                            {
                                if (((ValidationResult & 1) != 0) ||
                               ((ValidationResult & 16) != 0) ||
                               ((ValidationResult & 32) != 0))
                                {
                                    returneaza[0] = "??";
                                    returneaza[2] = "??";
                                }
                                if (((ValidationResult & 8) != 0) ||
                                    ((ValidationResult & 4) != 0))
                                {
                                    returneaza[0] = "NU";
                                }
                                if ((ValidationResult & 2) != 0)
                                {
                                    returneaza[2] = "DA";
                                    TElRevocationItem reItem = CertificatSistem.CRL.GetCertItem(Certificat);
                                    returneaza[3] = reItem.RevocationDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                }
                            }
                            else
                                if (ValabilitateCert == TSBCertificateValidity.cvStorageError)
                                {
                                    // A storage error leaves the outcome unknown for both validity
                                    // and revocation.
                                    returneaza[0] = "??";
                                    returneaza[2] = "??";
                                }
                        }
                    }


                    // Compares the storage name of the certificate being visited, so the flag
                    // turns on at whichever level of the chain came from the ROOT store.
                    if (!gasitroot && Certificat.StorageName == "ROOT")
                    {
                        returneaza[1] = "DA";
                        gasitroot = true;
                    }



                    // The returned index points into CertificatSistem, and the issuer becomes the
                    // certificate for the next pass.
                    int IndexIssuer = CertificatSistem.GetIssuerCertificate(Certificat);

                    if (IndexIssuer >= 0)
                    {
                        Certificat = CertificatSistem.get_Certificates(IndexIssuer);
                    }
                    else
                    {
                        break;
                    }


                }

                // Reached only when the walk ended without a ROOT-stored certificate; when one was
                // met, slot 1 already holds "DA".
                if (!gasitroot)
                    returneaza[1] = "NU";
            }
            catch (Exception e_general)
            {
                // Any exception marks slots 0 to 2 unknown; slot 3 keeps whatever date was written
                // before the failure.
                returneaza[0] = returneaza[1] = returneaza[2] = "??";
                log.Error("", e_general);
            }


            return returneaza;
        }

        /// <summary>
        /// Returns [status, date], with status "revocat", "nerevocat" or "nedeterminat" and the
        /// date only for a revoked certificate. Tries each URI of each distribution point in order
        /// and stops at the first CRL that parses.
        /// </summary>
        public static string[] CheckCertificateRevocationStatus(TElX509Certificate _TCertificate, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password, bool ForceDownload)
        {
            // Slot 1 stays null unless the certificate is found in a CRL.
            string[] returneaza = new string[2];
            // Set when a CRL was parsed and gave an answer; it also ends the outer loop.
            bool Status = false;

            // Holds the bytes of whichever CRL was read last, from the cache or from the network,
            // and is parsed again after the cache check.
            Byte[] CRL_Data = null;

            Int64 CRL_Dim = -1;




            try
            {
                // A certificate without distribution points cannot be checked this way and is
                // reported "nedeterminat" without any network or disk access.
                if (_TCertificate.Extensions.CRLDistributionPoints.Count > 0)
                {


                    for (int i = 0; i < _TCertificate.Extensions.CRLDistributionPoints.Count; i++)
                    {

                        // Each distribution point can carry several names; every one is tried as a
                        // URL until a CRL parses.
                        for (int j = 0; j < _TCertificate.Extensions.CRLDistributionPoints.get_DistributionPoints(i).Name.Count; j++)
                        {

                            #region Download CRL
                            // Starts true, meaning "fetch"; only a cached CRL that parses and
                            // whose NextUpdate is still ahead clears it.
                            bool DownloadCRLfile = true;




                            // The cache file name is the SHA-1 of this URL, the same scheme
                            // GetCertificateCRL uses, so both methods read and refresh the same
                            // cached files.
                            string CRL_URL = _TCertificate.Extensions.CRLDistributionPoints.get_DistributionPoints(i).Name.get_Names(j).UniformResourceIdentifier;

                            //Folder + Nume_fisier_CRL
                            string Locatie_CRL = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(CRL_URL) + ".crl";

                            //Verific daca CRL-ul a fost descarcat pe local

                            TElCertificateRevocationList CRL_Fisier = new TElCertificateRevocationList();


                            // A cached file is read in full and parsed only to see whether it is
                            // still current; the actual status check comes after the optional
                            // download.
                            if (System.IO.File.Exists(Locatie_CRL))
                            {
                                //se verifica cand a fost modificat ultima data
                                FileStream f_crl = new FileStream(Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(CRL_URL) + ".crl", FileMode.Open, FileAccess.Read);
                                CRL_Data = new byte[f_crl.Length];
                                CRL_Dim = f_crl.Length;

                                // A single Read is trusted to fill the whole buffer sized from the
                                // file length.
                                f_crl.Read(CRL_Data, 0, (int)f_crl.Length);
                                f_crl.Close();



                                TElCertificateRevocationList theList = new TElCertificateRevocationList();
                                // Loading is tried as DER first; a return of 8705 triggers a
                                // second attempt as PEM, and 0 is the only value treated as
                                // success.
                                int aresulttt = theList.LoadFromBuffer(CRL_Data);

                                if (aresulttt == 8705)
                                {
                                    aresulttt = theList.LoadFromBufferPEM(CRL_Data, "");
                                }


                                if (aresulttt == 0)
                                {
                                    // NextUpdate is compared with UTC now. Example: a cached list
                                    // whose NextUpdate is still in the future skips the download
                                    // unless ForceDownload is set.
                                    if (theList.NextUpdate > DateTime.Now.ToUniversalTime())
                                        DownloadCRLfile = false;
                                }

                            }






                            // ForceDownload fetches again even when the cache is current.
                            if (DownloadCRLfile || ForceDownload)
                            {




                                using (System.Net.WebClient wc = new System.Net.WebClient())
                                {

                                    // The proxy is used only for a non-empty Proxy_IP; a
                                    // Proxy_Port that does not parse as an int throws, which the
                                    // outer catch reports as "nedeterminat".
                                    if (Proxy_IP != null && !Proxy_IP.Equals(""))
                                    {
                                        IWebProxy myProxy = new WebProxy(Proxy_IP, int.Parse(Proxy_Port));                                        
                                        myProxy.Credentials = new System.Net.NetworkCredential(Proxy_Username, Proxy_Password);
                                        wc.Proxy = myProxy;
                                    }


                                    // The old cached file is removed before the download so the
                                    // cache path holds only the new copy.
                                    if (File.Exists(Locatie_CRL))
                                        File.Delete(Locatie_CRL);

                                    // A failed download throws straight to the outer catch, so the
                                    // whole call returns "nedeterminat" even if later distribution
                                    // points were never tried.
                                    wc.DownloadFile(CRL_URL, Locatie_CRL);

                                    FileStream f_crl = null;
                                    try
                                    {
                                         f_crl = new FileStream(Locatie_CRL, FileMode.Open, FileAccess.Read);

                                        CRL_Dim = f_crl.Length;
                                        CRL_Data = new byte[CRL_Dim];
                                        f_crl.Read(CRL_Data, 0, (int)CRL_Dim);
                                    }
                                    finally
                                    {
                                        f_crl.Close();
                                    }

                                }

                            }









                            // Parses whichever bytes are now in CRL_Data: the fresh download, or
                            // the cached bytes when no download happened.
                            int aresult = CRL_Fisier.LoadFromBuffer(CRL_Data);

                            if (aresult == 8705)
                            {

                                aresult = CRL_Fisier.LoadFromBufferPEM(CRL_Data, "");
                            }



                            // A parsed list settles the answer either way; both outcomes set
                            // Status and leave the inner loop.
                            if (aresult == 0)
                            {
                                if (CRL_Fisier.IsPresent(_TCertificate))
                                {
                                    returneaza[0] = "revocat";
                                    // IndexOf locates the entry so its revocation date can be
                                    // read; IsPresent has already confirmed it exists.
                                    int PozitieCertificat = CRL_Fisier.IndexOf(_TCertificate);
                                    TElRevocationItem reItem = CRL_Fisier.get_Items(PozitieCertificat);
                                    returneaza[1] = reItem.RevocationDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                    
                                    Status = true;
                                    break;
                                }
                                else
                                {
                                    returneaza[0] = "nerevocat";
                                    Status = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Not final: the loop moves on to the next URI, and a later
                                // successful parse overwrites this value.
                                returneaza[0] = "nedeterminat";
                            }





                            #endregion

                        }

                        // Carries the inner break out of the outer loop so no further distribution
                        // points are contacted.
                        if (Status)
                        {
                            break;
                        }

                    }





                }
                else
                {
                    returneaza[0] = "nedeterminat";
                }

            }
            catch (Exception e)
            {

                // Any exception, from parsing, the proxy port, the download or file access,
                // collapses to "nedeterminat" after logging.
                returneaza[0] = "nedeterminat";

                log.Error("", e);

            }

            return returneaza;



        }

        /// <summary>
        /// Returns [status, date] like the CRL check but from an OCSP responder. Only the first
        /// authority-information-access entry whose method matches the compared OID is used; the
        /// loop stops after it whatever the outcome.
        /// </summary>
        public static string[] CheckCertificateRevocationStatusOCSP(TElX509Certificate _TCertificate, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password, bool ValidateResponse, TElX509Certificate CertificateToSignOCSPRequest)
        {
            string[] returneaza = new string[2];
            bool Status = false;


            try
            {
                // Walks every authority-information-access entry of the certificate; entries with
                // other access methods are skipped.
                for (int i = 0; i < _TCertificate.Extensions.AuthorityInformationAccess.Count; i++)
                {

                    TElAccessDescription accessDescription = _TCertificate.Extensions.AuthorityInformationAccess.get_AccessDescriptions(i);

                    // The access method is compared byte for byte with the encoded OID through
                    // VectoriEgali.
                    if (EasySign.PKCS7.PKCS7_Helper.VectoriEgali(accessDescription.AccessMethod, SBStrUtils.__Global.StrToOID("1.3.6.1.5.5.7.48.1")))
                    {
                        TElHTTPOCSPClient OCSPClient = new TElHTTPOCSPClient();
                        TElMemoryCertStorage ClientCertStorage = new TElMemoryCertStorage();
                        // The request is built for the certificate held in CertStorage.
                        ClientCertStorage.Add(_TCertificate, false);

                        OCSPClient.CertStorage = ClientCertStorage;
                        // The issuer chain comes from the Windows stores through
                        // GetIssuersCertificates and is built again at the CertMatches check
                        // below.
                        OCSPClient.IssuerCertStorage = GetIssuersCertificates(_TCertificate);

                        TElHTTPSClient TheTElHTTPSClient = new TElHTTPSClient();
                        // Proxy settings are applied only for a non-empty Proxy_IP; an unparsable
                        // port throws and ends as "nedeterminat".
                        if (Proxy_IP != null && !Proxy_IP.Equals(""))
                        {
                            TheTElHTTPSClient.UseHTTPProxy = true;
                            TheTElHTTPSClient.HTTPProxyHost = Proxy_IP;
                            TheTElHTTPSClient.HTTPProxyPort = int.Parse(Proxy_Port);
                            TheTElHTTPSClient.HTTPProxyUsername = Proxy_Username;
                            TheTElHTTPSClient.HTTPProxyPassword = Proxy_Password;

                        }

                        OCSPClient.HTTPClient = TheTElHTTPSClient;

                        OCSPClient.URL = accessDescription.AccessLocation.UniformResourceIdentifier;


                        // When a signing certificate is given, the request is signed with it and
                        // the requestor name is set from that certificate's common name, placed in
                        // the RFC822Name field.
                        if (CertificateToSignOCSPRequest != null)
                        {
                            TElMemoryCertStorage SigningCertStorage = new TElMemoryCertStorage();
                            SigningCertStorage.Add(CertificateToSignOCSPRequest, false);
                            OCSPClient.SigningCertStorage = SigningCertStorage;
                            TElGeneralName RequestorName = new TElGeneralName();
                            RequestorName.RFC822Name = CertificateToSignOCSPRequest.SubjectName.CommonName;
                            OCSPClient.RequestorName.Assign(RequestorName);
                            OCSPClient.IncludeSignature = true;                       
                        }

                        Byte[] Raspuns = null;
                        short ServerResponse = -1;
                        // ServerResponse starts at -1 and is written by PerformRequest; only 0
                        // lets the reply be read.
                        OCSPClient.PerformRequest(ref ServerResponse, ref Raspuns);

                        if (ServerResponse == 0)
                        {




                            // With ValidateResponse set, the responder certificate must be found
                            // among the reply certificates and validate as cvOk; every failure
                            // throws, and the outer catch turns it into "nedeterminat".
                            if (ValidateResponse)
                            {
                                int Pozitie_Matching_Certificate_ocsp = -1;

                                // The responder is identified either by key hash or, if no hash
                                // came back, by name; the key-hash path is tried first.
                                if (OCSPClient.ServerCertKeyHash != null && OCSPClient.ServerCertKeyHash.Length != 0)
                                {
                                    TMessageDigest160 KeyHash=new TMessageDigest160();

                                    
                                    // The hash must convert into a 160-bit digest; when it does
                                    // not, validation is refused outright.
                                    if ( SBUtils.__Global.BinaryToDigest(OCSPClient.ServerCertKeyHash,ref KeyHash))
                                    {
                                        TElCertificateLookup _CL = new SBCustomCertStorage.TElCertificateLookup();
                                        // Criteria and Options are the values this lookup uses for
                                        // a public-key-hash search.
                                        _CL.Criteria = 2048;
                                        _CL.Options = 3;
                                        _CL.PublicKeyHash = OCSPClient.ServerCertKeyHash;

                                        Pozitie_Matching_Certificate_ocsp = OCSPClient.ReplyCertificates.FindFirst(_CL);
                                    }
                                    else                                                                        
                                        throw new Exception("Validarea certificatului serverului OCSP nu a putut fi facuta!"); 

                                }
                                else if (OCSPClient.ServerName != null)
                                {
                                    TElCertificateLookup _CL = new TElCertificateLookup();
                                    // Criteria and Options are the values this lookup uses for a
                                    // subject-name search against the responder name.
                                    _CL.Criteria = 2;
                                    _CL.Options = 3;
                                    _CL.SubjectRDN.Assign(OCSPClient.ServerName);
                                    Pozitie_Matching_Certificate_ocsp = OCSPClient.ReplyCertificates.FindFirst(_CL);
                                }

                               


                                   



                                    // Position stays -1 when neither lookup ran or nothing
                                    // matched, and that case is rejected the same way as a failed
                                    // conversion.
                                    if (Pozitie_Matching_Certificate_ocsp != -1)
                                    {
                                        TElX509Certificate OCSPReplyCert = OCSPClient.ReplyCertificates.get_Certificates(Pozitie_Matching_Certificate_ocsp);
                                                                                
                                        int Reasonocsp = -1;
                                        // Validation runs against the reply's own certificate set,
                                        // at the time the reply says it was produced rather than
                                        // at the current time.
                                        TSBCertificateValidity Validity = OCSPClient.ReplyCertificates.Validate(OCSPReplyCert, ref Reasonocsp, OCSPClient.ReplyProducedAt);
                                                                                                                                    
                                        if (Validity != TSBCertificateValidity.cvOk)
                                        {
                                            throw new Exception("Certificatul serverului OCSP este invalid!");
                                           
                                        }                                        
                                    }
                                    else
                                    {                                        
                                        throw new Exception("Validarea certificatului serverului OCSP nu a putut fi facuta!");
                                    }                                                              

                            }



                            // Only the first single response is read, and it must match the
                            // certificate with element 0 of the issuer chain, which
                            // GetIssuersCertificates fills with the direct issuer first. An empty
                            // chain makes the index throw, giving "nedeterminat".
                            if (OCSPClient.Response.get_Responses(0).CertMatches(_TCertificate, (TElX509Certificate)GetIssuersCertificates(_TCertificate).CertificateList[0]))
                            {


                                // CertStatus 0 maps to "nerevocat", 1 to "revocat" with the
                                // revocation time in local time, and anything else to
                                // "nedeterminat".
                                if (OCSPClient.Response.get_Responses(0).CertStatus == 0)
                                {
                                    returneaza[0] = "nerevocat";
                                }
                                else if (OCSPClient.Response.get_Responses(0).CertStatus == 1)
                                {
                                    returneaza[0] = "revocat";                                    
                                    returneaza[1] = OCSPClient.Response.get_Responses(0).RevocationTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                }
                                else
                                {
                                    returneaza[0] = "nedeterminat";
                                }
                            }
                            else
                            {
                                returneaza[0] = "nedeterminat";
                            }


                        }
                        else
                        {
                            returneaza[0] = "nedeterminat";
                        }
                        // Set for any outcome once a matching entry was queried, so a failed or
                        // unknown reply still ends the search.
                        Status = true;
                        break;
                    }



                }
                // No matching access method at all also yields "nedeterminat".
                if (!Status)
                {
                    returneaza[0] = "nedeterminat";
                }

            }
            catch (Exception ocsp_e)
            {
                returneaza[0] = "nedeterminat";
                log.Error("", ocsp_e);
            }

            return returneaza;
        }

        /// <summary>
        /// Same download and cache path as the first CheckCertificateRevocationStatus, but it
        /// returns the parsed CRL. Null comes back when there are no distribution points or an
        /// exception occurs; if every URI fails to parse, the loop simply ends and the same list
        /// object is still returned.
        /// </summary>
        public static TElCertificateRevocationList GetCertificateCRL(TElX509Certificate _TCertificate, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password, bool ForceDownload)
        {
            bool Status = false;

            Byte[] CRL_Data = null;

            Int64 CRL_Dim = -1;

            // One list object serves both the cache freshness check and the final parse, so the
            // caller gets whatever was loaded into it last.
            TElCertificateRevocationList theList = new TElCertificateRevocationList();


            try
            {
                if (_TCertificate.Extensions.CRLDistributionPoints.Count > 0)
                {


                    for (int i = 0; i < _TCertificate.Extensions.CRLDistributionPoints.Count; i++)
                    {

                        for (int j = 0; j < _TCertificate.Extensions.CRLDistributionPoints.get_DistributionPoints(i).Name.Count; j++)
                        {

                            #region Download CRL
                            // Starts true, meaning "fetch"; cleared only by a cached CRL that
                            // parses and is still current.
                            bool DownloadCRLfile = true;



                            string CRL_URL = _TCertificate.Extensions.CRLDistributionPoints.get_DistributionPoints(i).Name.get_Names(j).UniformResourceIdentifier;

                            //Folder + Nume_fisier_CRL
                            string Locatie_CRL = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(CRL_URL) + ".crl";


                            if (System.IO.File.Exists(Locatie_CRL))
                            {
                                //se verifica cand a fost modificat ultima data
                                FileStream f_crl = new FileStream(Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(CRL_URL) + ".crl", FileMode.Open, FileAccess.Read);
                                CRL_Data = new byte[f_crl.Length];
                                CRL_Dim = f_crl.Length;

                                f_crl.Read(CRL_Data, 0, (int)f_crl.Length);
                                f_crl.Close();


                                int aresultt = theList.LoadFromBuffer(CRL_Data);

                                if (aresultt == 8705)
                                {

                                    aresultt = theList.LoadFromBufferPEM(CRL_Data, "");
                                }


                                if (aresultt == 0)
                                {
                                    if (theList.NextUpdate > DateTime.Now.ToUniversalTime())
                                    {
                                        // Status is set here as well, but the final parse below
                                        // decides the result either way.
                                        Status = true;
                                        DownloadCRLfile = false;
                                    }
                                }

                            }








                            // ForceDownload fetches even when the cached list is current.
                            if (DownloadCRLfile || ForceDownload)
                            {



                                using (System.Net.WebClient wc = new System.Net.WebClient())
                                {

                                    // Proxy credentials are attached only for a non-empty
                                    // Proxy_IP; an unparsable port throws and the method returns
                                    // null.
                                    if (Proxy_IP != null && !Proxy_IP.Equals(""))
                                    {
                                        IWebProxy myProxy = new WebProxy(Proxy_IP, int.Parse(Proxy_Port));
                                        myProxy.Credentials = new System.Net.NetworkCredential(Proxy_Username, Proxy_Password);
                                        wc.Proxy = myProxy;
                                    }


                                    // The old cached copy is deleted first so the download writes
                                    // a fresh file at the same path.
                                    if (File.Exists(Locatie_CRL))
                                        File.Delete(Locatie_CRL);

                                    wc.DownloadFile(CRL_URL, Locatie_CRL);

                                    FileStream f_crl = null;
                                    try
                                    {
                                        f_crl = new FileStream(Locatie_CRL, FileMode.Open, FileAccess.Read);
                                        CRL_Dim = f_crl.Length;

                                        CRL_Data = new byte[CRL_Dim];
                                        f_crl.Read(CRL_Data, 0, (int)CRL_Dim);
                                    }
                                    finally
                                    {
                                        f_crl.Close();
                                    }



                                }

                            }




                            // Reloads the list from the current bytes; a successful load ends both
                            // loops with that list as the result.
                            int aresult = theList.LoadFromBuffer(CRL_Data);

                            if (aresult == 8705)
                            {
                                aresult = theList.LoadFromBufferPEM(CRL_Data, "");
                            }


                            if (aresult == 0)
                            {
                                Status = true;
                                break;
                            }



                            #endregion

                        }

                        if (Status)
                        {
                            break;
                        }

                    }





                }
                else
                {
                    // No distribution points means no CRL can be fetched, so the caller gets null.
                    theList = null;
                }


            }
            catch (Exception e)
            {

                // Any failure, including a network or proxy error, is logged and gives null.
                theList = null;
                log.Error("", e);
            }

            return theList;
        }

        /// <summary>
        /// Offline check that reads only the cached file for the first URI of the first
        /// distribution point, and falls back to any matching .crl file under CRL_Directory. It
        /// returns [status, date] like the online overload and never downloads anything.
        /// </summary>
        public static string[] CheckCertificateRevocationStatus(TElX509Certificate _TCertificate, string CRL_Directory)
        {
            #region Calcul verificare revocare certificat

            string[] returneaza = new string[2];
            bool Status = false;

            Byte[] CRL_Data = null;

            Int64 CRL_Dim = -1;

            // In this method the flag turns true when the cached list is still current, the
            // reverse of its meaning in the online overload; the directory fallback runs when it
            // stays false.
            bool DownloadCRLfile = false;

            // Reused across the cache and every directory file, so each load replaces what the
            // previous one put there.
            TElCertificateRevocationList CRL_Fisier = new TElCertificateRevocationList();

            try
            {

                #region Download CRL


                //Choose the first CRL
                string CRL_URL = _TCertificate.Extensions.CRLDistributionPoints.get_DistributionPoints(0).Name.get_Names(0).UniformResourceIdentifier;

                //Folder + Nume_fisier_CRL
                string Locatie_CRL = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(CRL_URL) + ".crl";

                // A certificate with no distribution points throws on the URL lookup above, and
                // the outer catch reports "nedeterminat".
                if (System.IO.File.Exists(Locatie_CRL))
                {
                    

                         


                     FileStream f_crl = null;
                    try 
                    {
                        f_crl = new FileStream(Locatie_CRL, FileMode.Open, FileAccess.Read);
                        CRL_Dim = f_crl.Length;
                      
                        CRL_Data = new byte[CRL_Dim];
                        // A single Read is trusted to fill the buffer sized from the file length.
                        f_crl.Read(CRL_Data, 0, (int)CRL_Dim);
                        f_crl.Close();

                        TElCertificateRevocationList theList = new TElCertificateRevocationList();
                        int aresultt = theList.LoadFromBuffer(CRL_Data);

                        if (aresultt == 8705)
                        {

                            aresultt = theList.LoadFromBufferPEM(CRL_Data, "");
                        }


                        if (aresultt == 0)
                        {
                            // NextUpdate later than UTC now marks the cached list as current
                            // enough to answer from.
                            if (theList.NextUpdate > DateTime.Now.ToUniversalTime())
                                DownloadCRLfile = true;
                        }

                        if (DownloadCRLfile)
                        {
                            // Only a current cache is parsed into CRL_Fisier and used for the
                            // answer.
                            int aresult = CRL_Fisier.LoadFromBuffer(CRL_Data);

                            if (aresult == 8705)
                            {

                                aresult = CRL_Fisier.LoadFromBufferPEM(CRL_Data, "");
                            }



                            if (aresult == 0)
                            {
                                if (CRL_Fisier.IsPresent(_TCertificate))
                                {
                                    returneaza[0] = "revocat";
                                    int PozitieCertificat = CRL_Fisier.IndexOf(_TCertificate);
                                    TElRevocationItem reItem = CRL_Fisier.get_Items(PozitieCertificat);
                                    returneaza[1] = reItem.RevocationDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                   
                                }
                                else
                                {
                                    returneaza[0] = "nerevocat";
                                }
                            }
                            else
                            {
                                returneaza[0] = "nedeterminat";
                            }

                        }


                    }
                    catch (Exception e)
                    {
                        // A failure while reading the cache is logged; the flag stays false, so
                        // the directory search below still runs.
                        returneaza[0] = "nedeterminat";
                        
                        log.Error("", e);
                    }

                  
                }










                // The directory is searched when no cached file exists or the cached one was stale
                // or unreadable.
                if (!System.IO.File.Exists(Locatie_CRL)||!DownloadCRLfile)
                {


                    if (Directory.Exists(CRL_Directory))
                    {

                        // Searches all subfolders recursively and takes files in the order
                        // GetFiles returns them; the first whose issuer matches wins.
                        string[] Fisiere = Directory.GetFiles(CRL_Directory, "*.crl", SearchOption.AllDirectories);

                        if (Fisiere.Length > 0)
                        {


                            for (int ii = 0; ii < Fisiere.Length; ii++)
                            {

                                FileStream f_crl = null;
                                try
                                {
                                    f_crl = new FileStream(Fisiere[ii], FileMode.Open, FileAccess.Read);
                                    CRL_Dim = f_crl.Length;

                                    CRL_Data = new byte[CRL_Dim];
                                    f_crl.Read(CRL_Data, 0, (int)CRL_Dim);
                                    f_crl.Close();

                                    int aresultt = CRL_Fisier.LoadFromBuffer(CRL_Data);

                                    if (aresultt == 8705)
                                    {

                                        aresultt = CRL_Fisier.LoadFromBufferPEM(CRL_Data, "");
                                    }


                                    if (aresultt == 0)
                                    {

                                        // Matching compares only the issuer name, through
                                        // CertificateIssuersComparison, so the first file from
                                        // that issuer answers even if a newer list sits elsewhere.
                                        if (CertificateIssuersComparison(CRL_Fisier.Issuer, _TCertificate.IssuerRDN))
                                        {

                                            // Copies the matched file over the cache path, so the
                                            // next call can answer from the cache while that list
                                            // is still current.
                                            System.IO.File.Copy(Fisiere[ii], Locatie_CRL,true);
                                           

                                            if (CRL_Fisier.IsPresent(_TCertificate))
                                            {
                                                returneaza[0] = "revocat";
                                                int PozitieCertificat = CRL_Fisier.IndexOf(_TCertificate);
                                                TElRevocationItem reItem = CRL_Fisier.get_Items(PozitieCertificat);
                                                returneaza[1] = reItem.RevocationDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                                Status = true;
                                                break;
                                            }
                                            else
                                            {
                                                returneaza[0] = "nerevocat";
                                                Status = true;
                                                break;
                                            }



                                        }


                                    }



                                }
                                catch (Exception e)
                                {
                                    
                                     // A file that cannot be read or parsed is logged and skipped,
                                     // and the loop tries the next one.
                                     log.Error("", e);
                                }

                            }

                            // No file from a matching issuer, or only unreadable ones, leaves the
                            // status undetermined.
                            if (!Status)
                            {
                                returneaza[0] = "nedeterminat";

                            }



                        }
                        else
                        {
                            // An existing directory with no .crl files gives "nedeterminat".
                            returneaza[0] = "nedeterminat";
                        }

                    }
                    else
                    {
                        // A missing CRL_Directory also gives "nedeterminat".
                        returneaza[0] = "nedeterminat";
                    }



                }


                #endregion

            }
            catch (Exception e)
            {

                // Catches failures outside the per-file loop, such as a missing distribution point
                // or a bad path.
                returneaza[0] = "nedeterminat";
                
                log.Error("", e);
            }

            return returneaza;
            #endregion

        }

        /// <summary>
        /// Offline counterpart of GetCertificateCRL. It returns the cached list for the first
        /// distribution URI when that list is still current, otherwise the first .crl under
        /// CRL_Directory whose issuer matches, and null when neither is found.
        /// </summary>
        public static TElCertificateRevocationList GetCertificateCRL(TElX509Certificate _TCertificate, string CRL_Directory)
        {

            bool Status = false;

            Byte[] CRL_Data = null;

            Int64 CRL_Dim = -1;

            // True means the cached list is current; the directory search runs only while it is
            // false.
            bool DownloadCRLfile = false;

            TElCertificateRevocationList CRL_Fisier = new TElCertificateRevocationList();

            try
            {



                #region Download CRL


                //Choose the first CRL
                string CRL_URL = _TCertificate.Extensions.CRLDistributionPoints.get_DistributionPoints(0).Name.get_Names(0).UniformResourceIdentifier;

                //Folder + Nume_fisier_CRL
                string Locatie_CRL = Application.LocalUserAppDataPath + "\\" + CApplication.SHA1Hash(CRL_URL) + ".crl";

                if (System.IO.File.Exists(Locatie_CRL))
                {
                      FileStream f_crl = null;
                    try
                    {
                        f_crl = new FileStream(Locatie_CRL, FileMode.Open, FileAccess.Read);
                        CRL_Dim = f_crl.Length;

                        CRL_Data = new byte[CRL_Dim];
                        f_crl.Read(CRL_Data, 0, (int)CRL_Dim);
                        f_crl.Close();

                        TElCertificateRevocationList theList = new TElCertificateRevocationList();
                        int aresultt = theList.LoadFromBuffer(CRL_Data);

                        if (aresultt == 8705)
                        {

                            aresultt = theList.LoadFromBufferPEM(CRL_Data, "");
                        }

                        if (aresultt == 0)
                        {
                            // Same freshness test as the offline status check: NextUpdate must
                            // still be ahead of UTC now.
                            if (theList.NextUpdate > DateTime.Now.ToUniversalTime())
                                DownloadCRLfile = true;
                        }

                        if (DownloadCRLfile)
                        {
                            // Loads the current cache into the object that will be returned.
                            int aresult = CRL_Fisier.LoadFromBuffer(CRL_Data);

                            if (aresult == 8705)
                            {
                                aresult = CRL_Fisier.LoadFromBufferPEM(CRL_Data, "");
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        // An error while reading the cache sets the result to null; the flag stays
                        // false, so the directory search below still runs.
                        CRL_Fisier = null;
                        log.Error("", e);
                    }

                }






                // Runs when there is no cache file or the cached list was not current.
                if (!System.IO.File.Exists(Locatie_CRL) || !DownloadCRLfile)
                {


                    if (Directory.Exists(CRL_Directory))
                    {

                        // Searched recursively; the first file whose issuer matches is returned.
                        string[] Fisiere = Directory.GetFiles(CRL_Directory, "*.crl", SearchOption.AllDirectories);

                        if (Fisiere.Length > 0)
                        {


                            for (int ii = 0; ii < Fisiere.Length; ii++)
                            {

                                 FileStream f_crl = null;
                                 try
                                {

                                    f_crl = new FileStream(Fisiere[ii], FileMode.Open, FileAccess.Read);
                                    CRL_Dim = f_crl.Length;

                                    CRL_Data = new byte[CRL_Dim];
                                    f_crl.Read(CRL_Data, 0, (int)CRL_Dim);
                                    f_crl.Close();

                                    int aresultt = CRL_Fisier.LoadFromBuffer(CRL_Data);

                                    if (aresultt == 8705)
                                    {

                                        aresultt = CRL_Fisier.LoadFromBufferPEM(CRL_Data, "");
                                    }


                                    if (aresultt == 0)
                                    {

                                        // Matching is by issuer name only, through
                                        // CertificateIssuersComparison; unlike the status method,
                                        // the match is not copied into the cache.
                                        if (CertificateIssuersComparison(CRL_Fisier.Issuer, _TCertificate.IssuerRDN))
                                        {
                                            Status = true;
                                            break;
                                        }


                                    }



                                }
                                catch (Exception e)
                                {
                                    // Unreadable files are logged and skipped.
                                    log.Error("", e);
                                }

                            }

                            // If no file matched, the list may still hold the last file parsed, so
                            // it is replaced by null to keep a non-null result meaning a match.
                            if (!Status)
                            {
                                CRL_Fisier = null;


                            }



                        }
                        else
                        {
                            CRL_Fisier = null;
                        }

                    }
                    else
                    {
                        CRL_Fisier = null;
                    }



                }


                #endregion


            }
            catch (Exception e)
            {

                // Any other failure, such as a certificate without distribution points, gives
                // null.
                CRL_Fisier = null;
                log.Error("", e);
            }

            return CRL_Fisier;
        }

        //metoda pentru a compara doi issueri
        public static bool CertificateIssuersComparison(TElRelativeDistinguishedName IS1, TElRelativeDistinguishedName IS2)
        {
            // Compares values by position, decoded as ASCII, and ignores attribute types. The
            // count comes from IS1 alone, so an IS2 with three values whose first two equal IS1's
            // two returns true. IS1 with no values returns true at once.
            for (int i = 0; i < IS1.Count; i++)
            {
                byte[] value1 = IS1.get_Values(i);
                byte[] value2 = IS2.get_Values(i);

                string id1 = ASCIIEncoding.ASCII.GetString(value1);
                string id2 = ASCIIEncoding.ASCII.GetString(value2);


                // Any differing value at the same position makes the names unequal.
                if (!id1.Equals(id2))
                    return false;
            }
            return true;

        }
        /// <summary>
        /// Metoda returneaza Mesajul asociat unui cod eroare rezultat in urma
        /// executiei metodelor bibliotecii EasySign.
        /// </summary>
        /// <param name="result">Result intors ca urmare a executiei metodelor bibliotecii EasySign.</param>
        /// <returns>Mesajul asociat rezultatului.</returns>
        public static string GetErrorMessage(int result)
        {
            // Maps known library result codes to Romanian user messages; any other value falls to
            // the generic unknown-code text.
            switch (result)
            {
                case (8194): return "Nu a fost gasit niciun certificat al destinatarului / destinatariilor specificati in mesaj (sau nu detineti cheia privata a acestuia)!";
                case (8195): return "Operatia nu a putut fi realizata!";
                case (8198): return "Selectati un fisier conform cu PKCS#7!";
                case (8199): return "Colectia de certificate este goala sau contine certificate invalide!";
                case (8200): return "Algoritmul folosit pentru criptare nu este suportat!";
                case (8203): return "Fisierul nu contine date semnate!";
                case (8204): return "Semnatura digitala este invalida: este posibil ca aceasta sa fi fost corupta!";
                case (8205): return "Semnatura digitala nu contine un hash valid: este posibil ca fisierul original sa fi fost modificat!";
                case (8207): return "Eroare interna! Contactati echipa de suport!";
                case (8208): return "Semnatura digitala contine un MAC invalid: este posibil ca semnatura sa fi fost corupta!";
                case (8209): return "Semnatura este de un tip care nu este suportat!";
                case (8210): return "Contrasemnatura este invalida!";
                case (8211): return "Nu se poate obtine hash-ul mesajului!";
                case (8212): return "Hash-ul mesajului este calculat printr-un algoritm care nu este suportat!";
                case (8213): return "Actiunea a fost anulata de catre utilizator!";
                case (8214): return "O exceptie a aparut la verificare!";
                default: return "Cod de eroare necunoscut!";
            }
        }

        /// <summary>
        /// Returns "DA", "NU" or "??". It walks the chain while each level validates cvOk, and
        /// answers "DA" only when the top certificate, or a self-signed one, is found in the ROOT
        /// store by serial number and issuer. There is no catch, so store exceptions reach the
        /// caller.
        /// </summary>
        public static string IsCertificateTrusted(TElX509Certificate _TCertificate)
        {
            // The default "NU" stands unless the loop assigns another value.
            string Rezultat = "NU";
            try
            {

                // TrustedCertStore is the ROOT store used for the final lookup; CertificateStore
                // is the wider set used to build the chain.
                TElWinCertStorage TrustedCertStore = new TElWinCertStorage();
                TElWinCertStorage CertificateStore = new TElWinCertStorage();

                // Each store's list is changed inside BeginUpdate and EndUpdate, with EndUpdate in
                // finally.
                TrustedCertStore.SystemStores.BeginUpdate();
                try
                {
                    TrustedCertStore.SystemStores.Clear();
                    TrustedCertStore.SystemStores.Add("ROOT");
                }
                finally
                {
                    TrustedCertStore.SystemStores.EndUpdate();
                }

                CertificateStore.SystemStores.BeginUpdate();
                try
                {
                    CertificateStore.SystemStores.Clear();
                    CertificateStore.SystemStores.Add("MY");
                    CertificateStore.SystemStores.Add("CA");
                    CertificateStore.SystemStores.Add("ROOT");
                    CertificateStore.SystemStores.Add("SYSTEM");

                }
                finally
                {
                    CertificateStore.SystemStores.EndUpdate();
                }


                while (true)
                {
                    //trec prin toata ierarhia certificatului cat timp certificatul e valid
                    //pana ajunge la certificatul radacina; astfel verific si cine l-a emis pe ele si daca sunt aprobate
                    int ValidationResult = 0;

                    // Each level is validated at that certificate's own ValidFrom time, not at the
                    // current time, so expiry does not stop the walk.
                    TSBCertificateValidity ValabilitateCert = CertificateStore.Validate(_TCertificate, ref ValidationResult, _TCertificate.ValidFrom);



                    if (ValabilitateCert == TSBCertificateValidity.cvOk)
                    {

                        // While an issuer is found, the walk moves up; the ROOT lookup happens
                        // only at the top.
                        int IndexIssuer = CertificateStore.GetIssuerCertificate(_TCertificate);

                        if (IndexIssuer > -1)
                            _TCertificate = CertificateStore.get_Certificates(IndexIssuer);
                        else
                        {
                            
                            TElCertificateLookup closestMatch = new TElCertificateLookup();
                            // The two lookup criteria are combined with a bitwise OR, so a ROOT
                            // entry must match both serial number and issuer name.
                            closestMatch.Criteria = (int)(TSBCertificateLookupCriteria.clcSerialNumber | TSBCertificateLookupCriteria.clcIssuer);
                            closestMatch.Options = 3;
                            closestMatch.SerialNumber = _TCertificate.SerialNumber;
                            closestMatch.IssuerRDN.Assign(_TCertificate.IssuerRDN);
                            int closestMatchIndex = TrustedCertStore.FindFirst(closestMatch);

                            // A hit means the top of the chain is in ROOT: "DA".
                            if (closestMatchIndex != -1)
                            {
                                Rezultat = "DA";
                                break;
                            }
                            else
                            {

                                Rezultat = "NU";
                                break;
                            }
                        }

                    }
                    else
                    {
                        // A self-signed certificate is checked against ROOT directly with the same
                        // serial-and-issuer lookup.
                        if (ValabilitateCert == TSBCertificateValidity.cvSelfSigned)
                        {
                            
                            TElCertificateLookup closestMatch = new TElCertificateLookup();
                            closestMatch.Criteria = (int)(TSBCertificateLookupCriteria.clcSerialNumber | TSBCertificateLookupCriteria.clcIssuer);
                            closestMatch.Options = 3;
                            closestMatch.SerialNumber = _TCertificate.SerialNumber;
                            closestMatch.IssuerRDN.Assign(_TCertificate.IssuerRDN);
                            int closestMatchIndex = TrustedCertStore.FindFirst(closestMatch);

                            if (closestMatchIndex != -1)
                            {
                                Rezultat = "DA";
                                break;
                            }
                            else
                            {

                                Rezultat = "NU";
                                break;
                            }


                        }
                        else
                            if (ValabilitateCert == TSBCertificateValidity.cvStorageError)
                            {
                                
                                // A storage error leaves the answer unknown.
                                Rezultat = "??";
                                break;
                            }
                            else
                                if (ValabilitateCert == TSBCertificateValidity.cvInvalid)
                                {
                                    
                                    // An invalid certificate at any level of the walk ends with
                                    // "NU".
                                    Rezultat = "NU";
                                    break;
                                }

                    }






                }
            }
            finally
            {

            }

            return Rezultat;
        }




        public static string GetSigningTime(TElPKCS7Signer Signer)
        {
            // Looks the attribute up by OID among the signed attributes; a negative index means it
            // is absent, and an empty string is returned.
            int AtributTimp = Signer.AuthenticatedAttributes.FindAttribute(SBStrUtils.__Global.StrToOID("1.2.840.113549.1.9.5"));

            if (AtributTimp >= 0)
            {
                int ee = 0;
                // Only the first value is used; UnformatAttributeValue returns the bytes that
                // ExtrageDateTime rearranges.
                byte[] Value_Time = SBASN1Tree.__Global.UnformatAttributeValue(Signer.AuthenticatedAttributes.get_Values(AtributTimp)[0], out ee);

                // ExtrageDateTime turns the leading YYMMDDhhmmss characters into dd/MM/yy
                // HH:mm:ss, which is parsed with the invariant culture. Fewer than 12 bytes makes
                // ExtrageDateTime throw, and this method has no catch.
                DateTime t = DateTime.ParseExact(PKCS7_Helper.ExtrageDateTime(Value_Time), "dd/MM/yy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);


                // ParseExact gives a DateTime of Unspecified kind, and ToLocalTime treats that as
                // UTC before converting to local time.
                t = t.ToLocalTime();
                return t.ToString("yyyy/MM/dd HH:mm:ss");
            }


            return "";
        }

        public static string[] GetTimeStamp(TElPKCS7Signer Signer)
        {
            // Returns ["valid", local time] when the timestamp attribute parses, ["invalid", ""]
            // when it does not, and null when the signer has no such attribute.
            string[] Rezultat = new string[2];


            TElClientTSPInfo TimeStampInfo = new TElClientTSPInfo();


            // The timestamp token is read from the unsigned attributes, by OID.
            int AtributTimeStamp = Signer.UnauthenticatedAttributes.FindAttribute(SBStrUtils.__Global.StrToOID("1.2.840.113549.1.9.16.2.14"));

            if (AtributTimeStamp >= 0)
            {


                byte[] ValoareATributTimeStamp = Signer.UnauthenticatedAttributes.get_Values(AtributTimeStamp)[0];

                // "valid" only records that ParseCMS returned 0; no further check of the token
                // appears here.
                if (TimeStampInfo.ParseCMS(ValoareATributTimeStamp) == 0)
                {
                    Rezultat[0] = "valid";
                    // The token time is converted to local time and formatted like the other dates
                    // in this class.
                    DateTime t = TimeStampInfo.Time.ToLocalTime();
                    Rezultat[1] = t.ToString("yyyy/MM/dd HH:mm:ss");
                    return Rezultat;
                }
                else
                {
                    Rezultat[0] = "invalid";
                    Rezultat[1] = "";
                    return Rezultat;
                }


            }







            // Null, not an array, tells the caller that no timestamp attribute exists.
            return null;
        }


        public static string ExtrageDateTime(byte[] data)
        {

            // Each byte is cast straight to a char, so the input is taken as ASCII digits. Bytes
            // 4-5 become the day, 2-3 the month and 0-1 the two-digit year; 6-11 give the time,
            // and anything after byte 11 is ignored.
            string Data = ((char)data[4]).ToString() + ((char)data[5]).ToString() + "/";
            Data = Data + ((char)data[2]).ToString() + ((char)data[3]).ToString() + "/";
            Data = Data + ((char)data[0]).ToString() + ((char)data[1]).ToString() + " ";

            Data = Data + ((char)data[6]).ToString() + ((char)data[7]).ToString() + ":";

            Data = Data + ((char)data[8]).ToString() + ((char)data[9]).ToString() + ":";

            Data = Data + ((char)data[10]).ToString() + ((char)data[11]).ToString();



            return Data;
        }

        public static string BytesToHex(byte[] bytes)
        {
            // The initial capacity is only a hint; the result holds two uppercase hex characters
            // per byte, so {0x0A, 0xFF} becomes "0AFF".
            StringBuilder sb = new StringBuilder(bytes.Length);

            // Recorremos todos los bytes
            for (int ctr = 0; ctr < bytes.Length; ctr++)
            {
                // Con ToString("X2") convertimos a Hexadecimal
                // con 2 caracteres de mínimo amarrados a la derecha
                sb.Append(bytes[ctr].ToString("X2"));
            }

            // Regresamos el String obtenido, utilizando .ToString() de StringBuidler
            return sb.ToString();
        }


        public static string GetDocumentDescription(TElPKCS7Signer Signer)
        {

            // Reads the description attribute that SignFile and CoSignFile add; an absent
            // attribute gives an empty string.
            int AtributDescriereDocument = Signer.AuthenticatedAttributes.FindAttribute(SBStrUtils.__Global.StrToOID("1.3.6.1.4.1.311.88.2.2"));

            //daca exista atributul
            if (AtributDescriereDocument >= 0)
            {

                int ee = 0;
                // Only the first value is used, after UnformatAttributeValue.
                byte[] Value_1 = SBASN1Tree.__Global.UnformatAttributeValue(Signer.AuthenticatedAttributes.get_Values(AtributDescriereDocument)[0], out ee);


                byte[] Value = new byte[Value_1.Length];
                int j = 0;

                // The text was written as UTF-16LE by ASN1BEREncode; dropping every zero byte
                // turns ASCII text back into single bytes. Example: 61 00 62 00 becomes 61 62,
                // read as "ab". Characters outside ASCII do not survive this step.
                for (int i = 0; i < Value_1.Length; i++)
                {
                    if (Value_1[i] != 0)
                        Value[j++] = Value_1[i];
                }


                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string mesaj = asciiEncoding.GetString(Value, 0, j);

                // Removes the fixed prefix written at signing, leaving only the description passed
                // to the signing call.
                return mesaj.Replace("Easy_Sign_Document_Description?FileName=", "");

            }
            else
                return "";
        }

        /// <summary>
        /// Metoda de semnare (Sign) a byte-urilor in format string pasate ca parametru
        /// </summary>
        /// <param name="mesaj">Array-ul de bytes pentru semnat</param>
        /// <param name="ACertificate">Certificatul pentru semnare</param>
        /// <returns>string-ul de byte-uri semnate (Base64), altfel "" daca se generaza eroare</returns>
        public static string SignBytes(string mesaj, string descriere_doc, TElX509Certificate ACertificate,short HashAlgorithm)
        {




            // Turns an ASCII string into a signature with TElMessageSigner and returns it as
            // Base64, or an empty string on any failure.
            try
            {



                // The signer gets the caller's hash algorithm and a storage holding only the
                // signing certificate.
                TElMessageSigner _MessageSigner = new TElMessageSigner();

                _MessageSigner.HashAlgorithm = HashAlgorithm;

                TElMemoryCertStorage _MemoryCertStorage = new TElMemoryCertStorage();

                _MemoryCertStorage.Add(ACertificate, false);

                _MessageSigner.CertStorage = _MemoryCertStorage;

                // ASCII encoding turns any non-ASCII character of mesaj into a substitute byte
                // before signing.
                byte[] _InputData = Encoding.ASCII.GetBytes(mesaj);

                // The first Sign call passes a null buffer with count 0.
                byte[] _OutputData = null;
                int _OutputDataCount = 0;
                int _Result = -1;



                // The code treats a result of 8196 as a request to allocate _OutputDataCount bytes
                // and call Sign again. It repeats while 8196 comes back and stops at any other
                // result.
                do
                {
                    if (_Result == 8196)
                    {
                        _OutputData = new byte[_OutputDataCount];
                        _Result = _MessageSigner.Sign(_InputData, 0, _InputData.Length, _OutputData, 0, ref _OutputDataCount, false);
                    }
                    else
                        _Result = _MessageSigner.Sign(_InputData, 0, _InputData.Length, _OutputData, 0, ref _OutputDataCount, false);
                }
                while (_Result == 8196);

                // Only result 0 yields output; just the first _OutputDataCount bytes are encoded.
                if (_Result == 0)
                {
                    return Convert.ToBase64String(_OutputData, 0, _OutputDataCount);
                }
                else
                {
                    return "";
                }


            }
            catch (Exception e)
            {
                log.Error("", e);
                return "";
            }
        }

        /// <summary>
        /// Signs a PDF through a temporary copy. When setup succeeds, it copies the result to
        /// iesire, or to a name with a time suffix if iesire exists, then deletes the input and the
        /// temporary file. It returns true, or throws: messages containing "Eroare" pass through
        /// and others are replaced with a generic one.
        /// </summary>
        public static bool SignPDFFile(string Fisier_Intrare, string iesire, TElX509Certificate ACertificate, bool TimeStamp, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password, string TSSURL, short HashAlgorithm, string LogoFilePath, bool prima_pagina, bool ultima_pagina,bool stanga, bool sus, int widget_height, int widget_width)
        {
            try
            {

                string LogoFile = LogoFilePath;
                // The document, handler, storage and HTTP(S)/TSP clients are created up front so
                // the timestamp block further down can attach to them.
                TElPDFDocument _Document = new TElPDFDocument();
                TElPDFPublicKeySecurityHandler _Handler = new TElPDFPublicKeySecurityHandler();
                TElMemoryCertStorage _CertStorage = new TElMemoryCertStorage();

                TElHTTPSClient _HTTPClient = new TElHTTPSClient();
                TElHTTPTSPClient _TSPClient = new TElHTTPTSPClient();

                //aici memorez temporar documentul
                string fisier_semnat = Path.GetTempFileName();

                // Stays false until every setup step has run; it is passed to Close and decides
                // which cleanup path follows.
                bool succesfull = false;

                // Holds the setup exception so it can be rethrown after the temporary file is
                // removed.
                Exception exceptie = null;
                try
                {


                    //copiez continutul fisierului in cel temporar
                    System.IO.File.Copy(Fisier_Intrare, fisier_semnat, true);

                    //deschid fisierul temporar
                    FileStream _FileStream = new FileStream(fisier_semnat, FileMode.Open, FileAccess.ReadWrite);

                    try
                    {
                        //deschid proprietatile documentului
                        _Document.Open(_FileStream);
                        //verific daca e criptat 
                        try
                        {

                            // Encrypted documents are rejected before any signature is added.
                            if (_Document.Encrypted)
                            {
                                throw new Exception("Documentul este criptat si nu poate fi semnat");
                            }


                            //setez optiunea 2
                            _Document.AssemblyOptions = 2;

                            // AddSignature returns the index of the new signature; it is the last
                            // one, which the placement loop relies on.
                            int i_signature = _Document.AddSignature();


                            //adaug semnatura
                            TElPDFSignature _PDFSignature = _Document.get_Signatures(i_signature);

                            _PDFSignature.Handler = _Handler;
                            _PDFSignature.AuthorName = "";
                            _PDFSignature.SigningTime = DateTime.Now;
                            _PDFSignature.Reason = "";
                            _PDFSignature.Invisible = false;

                            //adaug certificatul semnatarului pentru semnat
                            _CertStorage.Clear();
                            // The signing certificate is the only entry in a storage cleared just
                            // before, so the handler has nothing else to pick.
                            _CertStorage.Add(ACertificate, true);
                            _Handler.CertStorage = _CertStorage;

                            _Handler.SignatureType = TSBPDFPublicKeySignatureType.pkstPKCS7;

                            _Handler.CustomName = "EasySign";
                            // IgnoreTimestampFailure is set to true on the handler that will later
                            // carry the TSP client.
                            _Handler.IgnoreTimestampFailure = true;

                            // The caller's hash algorithm applies to the PDF signature; the
                            // timestamp request below uses SHA-256 regardless.
                            _Handler.HashAlgorithm = HashAlgorithm;
                            _PDFSignature.WidgetProps.AutoText = false;
                            _PDFSignature.WidgetProps.AlgorithmCaption = "";

                            //munca la caracteristicile widgetului
                            _PDFSignature.WidgetProps.AutoFontSize = false;
                            _PDFSignature.WidgetProps.TimestampFontSize = 10;
                            _PDFSignature.WidgetProps.SectionTextFontSize = 7;
                            _PDFSignature.WidgetProps.SectionTitleFontSize = 10;
                            _PDFSignature.WidgetProps.TitleFontSize = 10;
                            _PDFSignature.WidgetProps.SignerCaption = "";
                            // SignerInfo is assembled from the country, the subject value indexed
                            // by the OID given to IndexOf and the organizational unit, one per
                            // line. Each read sits in its own try nested in the previous finally,
                            // so a failing part is logged and skipped and the rest still run.
                            try
                            {
                                _PDFSignature.WidgetProps.SignerInfo = ACertificate.SubjectName.Country;
                            }
                            catch (Exception e)
                            {
                                _PDFSignature.WidgetProps.SignerInfo = "";
                                log.Error("", e);
                            }
                            finally
                            {

                                try
                                {
                                    _PDFSignature.WidgetProps.SignerInfo += Environment.NewLine + Encoding.ASCII.GetString(ACertificate.SubjectRDN.get_Values(ACertificate.SubjectRDN.IndexOf(SBStrUtils.__Global.StrToOID("2.5.4.10"))));
                                }
                                catch (Exception e)
                                {
                                    _PDFSignature.WidgetProps.SignerInfo += "";
                                    log.Error("", e);
                                }
                                finally
                                {

                                    try
                                    {
                                        _PDFSignature.WidgetProps.SignerInfo += Environment.NewLine + ACertificate.SubjectName.OrganizationUnit;
                                    }
                                    catch (Exception e)
                                    {
                                        _PDFSignature.WidgetProps.SignerInfo += "";
                                        log.Error("", e);
                                    }
                                }

                            }





                            // The widget header is the subject common name, or empty if it cannot
                            // be read.
                            try
                            {
                                _PDFSignature.WidgetProps.Header = ACertificate.SubjectName.CommonName;
                            }
                            catch (Exception e)
                            {
                                _PDFSignature.WidgetProps.Header = "";
                                log.Error("", e);
                            }
                            // With automatic size and position off, the widget uses the caller's
                            // height and width and the offsets computed below.
                            _PDFSignature.WidgetProps.AutoSize = false;
                            _PDFSignature.WidgetProps.AutoPos = false;
                            _PDFSignature.WidgetProps.Height = widget_height;
                            _PDFSignature.WidgetProps.Width = widget_width;

                            //pozitia semnaturii 
                            int coordonata_x = 0;
                            // Offsets are measured from the page's lower-left corner: sus puts the
                            // widget at Height - widget_height. Example: page 595 x 842, widget
                            // 200 x 100, sus and not stanga gives x = 395 and y = 742.
                            int coordonata_y = 0;
                            TElPDFPageInfo info = null;
                            //prima pagina

                            if (prima_pagina)
                            {

                                // The first-page branch does not set _PDFSignature.Page; only the
                                // last-page branch below sets it.
                                info = _Document.get_PageInfos(0);
                                //jos
                                if (sus)
                                {
                                    coordonata_y = info.Height - widget_height;
                                }
                                else
                                {
                                    coordonata_y = 0;
                                }
                                //stanga
                                if (stanga)
                                {
                                    coordonata_x = 0;
                                }
                                else
                                {
                                    coordonata_x = info.Width - widget_width;
                                }
                            }
                            else
                            {
                                // The page index is zero-based, so PageInfoCount - 1 is the last
                                // page.
                                _PDFSignature.Page = _Document.PageInfoCount - 1;
                                info = _Document.get_PageInfos(_Document.PageInfoCount - 1);
                                //jos
                                if (sus)
                                {
                                    coordonata_y = info.Height - widget_height;
                                }
                                else
                                {
                                    coordonata_y = 0;
                                }
                                //stanga
                                if (stanga)
                                {
                                    coordonata_x = 0;
                                }
                                else
                                {
                                    coordonata_x = info.Width - widget_width;
                                }
                            }



                            // a second wrap on the bottom row ends the search at x = 0
                            bool reluat = false;
                            // Moves the candidate slot until no earlier manually placed widget on
                            // the filtered pages sits exactly at it. Example: width 595 and
                            // widget_width 200 gives x = 0, then 200, since 0 + 400 < 595; from x
                            // = 200, 200 + 400 is not below 595, so x goes back to 0 and y drops
                            // one row.
                            while (true)
                            {
                                bool gasit = true;


                                int i = 0;
                                // SignatureCount - 1 leaves out the new signature, which is last,
                                // so only earlier widgets are compared.
                                while (i < _Document.SignatureCount - 1)
                                {

                                    TElPDFSignature sig = _Document.get_Signatures(i);
                                    // Validate is called on each earlier signature before its page
                                    // and widget properties are read.
                                    sig.Validate();
                                    //pentru prima pagina
                                    if (prima_pagina && sig.Page != 0)
                                    {
                                        i++;
                                        continue;
                                    }

                                    //pentru ultima pagina

                                    if (ultima_pagina && (sig.Page != _Document.PageInfoCount - 1))
                                    {
                                        i++;
                                        continue;
                                    }





                                    if (!sig.WidgetProps.AutoPos)
                                    {
                                        // Only an exact match of both offsets counts as taken; a
                                        // widget that only partly overlaps the candidate is not
                                        // detected.
                                        if (sig.WidgetProps.OffsetX == coordonata_x && sig.WidgetProps.OffsetY == coordonata_y)
                                        {

                                            // Moves right only if a second widget would still fit
                                            // after the shifted one; otherwise the next row is
                                            // tried.
                                            if ((coordonata_x + 2 * widget_width) < info.Width)
                                            {
                                                coordonata_x += widget_width;
                                                // Clearing gasit restarts the scan from the first
                                                // earlier signature at the new position.
                                                gasit = false;
                                                break;
                                            }
                                            else
                                            {
                                                coordonata_x = 0;
                                                // Drops one row only if two more rows fit above the
                                                // bottom edge; otherwise the candidate stays on the
                                                // current row at x = 0.
                                                if ((coordonata_y - 2 * widget_height) >= 0)
                                                {
                                                    coordonata_y -= widget_height;
                                                    gasit = false;
                                                    break;
                                                }
                                                if (reluat)
                                                    break;
                                                reluat = true;
                                            }
                                        }
                                    }
                                    i++;
                                }

                                // The outer loop ends after a full pass with no collision, or
                                // after the inner loop breaks on the second wrap.
                                if (gasit)
                                    break;
                            }

                            // The slot found is applied to the new signature's widget.
                            _PDFSignature.WidgetProps.OffsetX = coordonata_x;
                            _PDFSignature.WidgetProps.OffsetY = coordonata_y;


                            //background-ul semnaturii
                            if (LogoFile == null)
                            { _PDFSignature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground; }
                            else
                            {
                                // The logo is read whole and declared as JPEG; any failure in this
                                // block drops the background and signing continues.
                                try
                                {


                                    FileStream fs_image = new System.IO.FileStream(LogoFile, FileMode.Open);

                                    Byte[] Imagine = new Byte[fs_image.Length];
                                    fs_image.Read(Imagine, 0, (int)fs_image.Length);
                                    fs_image.Close();
                                    fs_image.Dispose();
                                    fs_image = null;


                                    _PDFSignature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;

                                    _PDFSignature.WidgetProps.Background.ImageType = TSBPDFImageType.itJPEG;


                                    _PDFSignature.WidgetProps.Background.Data = Imagine;


                                    // These defaults apply only if Image.FromStream fails, and in
                                    // that case the background style is reset to none anyway.
                                    int height = 450;
                                    int width = 900;
                                    try
                                    {
                                        using (Image image = Image.FromStream(new MemoryStream(Imagine)))
                                        {

                                            height = image.Height;
                                            width = image.Width;

                                            // LogoJpegData re-encodes images in other formats, so
                                            // the data matches the declared JPEG type; it runs
                                            // inside the using while the image is still open.
                                            _PDFSignature.WidgetProps.Background.Data = LogoJpegData(image, Imagine);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _PDFSignature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                                        log.Error("", e);
                                    }

                                    _PDFSignature.WidgetProps.Background.Height = height;
                                    _PDFSignature.WidgetProps.Background.Width = width;
                                    // AutoStretchBackground scales the image into the widget, so
                                    // its own size does not have to match the widget's.
                                    _PDFSignature.WidgetProps.AutoStretchBackground = true;



                                }
                                catch (Exception e)
                                {
                                    _PDFSignature.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                                    log.Error("", e);
                                }


                            }


                            // The timestamp client is attached to the handler; no request is sent
                            // in this block.
                            if (TimeStamp)
                            {
                                _PDFSignature.WidgetProps.ShowTimestamp = true;




                                //evenimentul pentru validarea server sertificate
                                _HTTPClient.OnCertificateValidate += new SBX509.TSBCertificateValidateEvent(HTTPClient_OnCertificateValidate);

                                //client HTTPS 
                                _HTTPClient.Versions = 6;

                                // The HTTPS client checks the server certificate through
                                // HTTPClient_OnCertificateValidate, against the CA and ROOT
                                // stores.
                                _TSPClient.HTTPClient = _HTTPClient;


                                //hash-ul necesar semnarii
                                _TSPClient.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;

                                //locatia timestamp-ului
                                _TSPClient.URL = TSSURL;
                                // Timestamp requests use SHA-256 and ask for certificates in the
                                // reply whatever the signing hash is.
                                _TSPClient.IncludeCertificates = true;



                                //setari proxy
                                if (Proxy_IP != null && !Proxy_IP.Equals(""))
                                {
                                    if (!_TSPClient.URL.StartsWith("https://"))
                                    {
                                        _TSPClient.HTTPClient.UseHTTPProxy = true;
                                        _TSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                                        // An unparsable port throws here, so the document is
                                        // closed with false and the failure surfaces as the
                                        // generic error.
                                        _TSPClient.HTTPClient.HTTPProxyPort = int.Parse(Proxy_Port);
                                        _TSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                                        _TSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;
                                    }
                                    else
                                    {
                                        _TSPClient.HTTPClient.UseWebTunneling = true;
                                        _TSPClient.HTTPClient.WebTunnelAddress = Proxy_IP;
                                        _TSPClient.HTTPClient.WebTunnelPort = int.Parse(Proxy_Port);
                                        _TSPClient.HTTPClient.WebTunnelUserId = Proxy_Username;
                                        _TSPClient.HTTPClient.WebTunnelPassword = Proxy_Password;
                                    }
                                }



                                _Handler.TSPClient = _TSPClient;
                            }

                            // Reached only when every setup step above ran without an exception.
                            succesfull = true;
                        }
                        finally
                        {
                            // Close receives the success flag, so any exception above closes the
                            // document with false.
                            _Document.Close(succesfull);
                        }

                    }
                    finally
                    {
                        // The temporary file stream is closed after the document in every case.
                        _FileStream.Close();
                    }


                }
                catch (Exception ex)
                {
                    succesfull = false;
                    exceptie = ex;
                    log.Error("", ex);
                }

                // Output handling runs only on success; otherwise the temporary copy is deleted
                // and the saved exception rethrown.
                if (succesfull)
                {
                    //aici incep sa mut numele
                    try
                    {
                        if (System.IO.File.Exists(iesire))
                        {

                            // The suffix uses the input's last access time. The last four
                            // characters of iesire are dropped on the assumption that they are
                            // ".pdf", so "a.pdf" becomes "a_yyyy-MM-dd-HH-mm-ss.pdf".
                            string DateTimeAccess = System.IO.File.GetLastAccessTime(Fisier_Intrare).ToString("yyyy-MM-dd-HH-mm-ss");
                            iesire = iesire.Remove(iesire.Length - 4, 4);
                            iesire = iesire + "_" + DateTimeAccess + ".pdf";



                        }


                        try
                        {
                            // Overwrite is allowed, so the suffixed name can replace a file that
                            // already has it.
                            System.IO.File.Copy(fisier_semnat, iesire, true);
                        }
                        catch (Exception save)
                        {
                            log.Error("Eroare la salvarea documentului semnat", save);
                            throw new Exception("Eroare la salvarea documentului semnat");
                        }

                        try
                        {
                            // The input is deleted only after the copy; if deletion fails, the
                            // signed output already exists and an error is still thrown.
                            System.IO.File.Delete(Fisier_Intrare);
                        }
                        catch (Exception deleteOriginal)
                        {
                            log.Error("Eroare la stergerea fisierului original", deleteOriginal);
                            throw new Exception("Eroare la stergerea fisierului original");
                        }

                        try
                        {
                            System.IO.File.Delete(fisier_semnat);
                        }
                        catch (Exception deleteTemporareFile)
                        {
                            // Failure to remove the temporary file is only logged; the signing is
                            // considered complete.
                            log.Error("", deleteTemporareFile);
                        }



                    }
                    catch (Exception Closeing)
                    {
                        log.Error("", Closeing);
                        // Messages containing "Eroare" are rethrown as they are so the specific
                        // text reaches the caller; anything else becomes the generic finishing
                        // error.
                        if (Closeing.Message.Contains("Eroare"))
                            throw Closeing;
                        else
                            throw new Exception("Eroare la finalizarea operatiei de semnare");
                    }


                }
                else
                {
                    try
                    {
                        System.IO.File.Delete(fisier_semnat);
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }



                    // Rethrown after cleanup; the outer catch below keeps its message only if it
                    // contains "Eroare".
                    throw exceptie;
                }

            }
            catch (Exception mainE)
            {
                log.Error("", mainE);

                // Same filter as the inner catch: known Romanian errors pass through and anything
                // else becomes "Operatia a generat o eroare".
                if (mainE.Message.Contains("Eroare"))
                    throw mainE;
                else
                    throw new Exception("Operatia a generat o eroare");
            }





            // The only normal exit; every failure leaves by an exception.
            return true;
        }

        /// <summary>
        /// Certificatul serverului de marca temporala e acceptat cand Windows ii construieste lantul,
        /// niciunul revocat, si numele lui e host-ul din adresa serverului.
        /// </summary>
        public static bool IsTimestampServerCertificateTrusted(byte[] CertificateBinary, string TSSURL)
        {
            // The X509Certificate2 and X509Chain wrappers are disposed when the check ends.
            using (System.Security.Cryptography.X509Certificates.X509Certificate2 ServerCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(CertificateBinary))
            using (System.Security.Cryptography.X509Certificates.X509Chain Chain = new System.Security.Cryptography.X509Certificates.X509Chain())
            {
                // Online revocation checking makes chain building contact the revocation sources
                // for each certificate in the chain.
                Chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
                // The && short-circuits, so the host name is compared only when the chain builds.
                // new Uri throws for a TSSURL that is not an absolute URI.
                return Chain.Build(ServerCertificate) && ServerCertificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.DnsName, false).Equals(new Uri(TSSURL).Host, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Datele siglei pentru fundalul widget-ului, declarat JPEG: o imagine in alt format se pune ca JPEG.
        /// </summary>
        public static byte[] LogoJpegData(Image Logo, byte[] Data)
        {
            // JPEG input is returned as the same array, with no copy.
            if (Logo.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                return Data;
            using (MemoryStream Jpeg = new MemoryStream())
            {
                // Other formats are saved as JPEG through System.Drawing into a new array; the
                // image must still be open, which the caller ensures.
                Logo.Save(Jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                return Jpeg.ToArray();
            }
        }

        /// <summary>
        /// Validation callback for the HTTPS clients used by timestamping: it replaces the client's
        /// verdict with the result of validating the server certificate against the CA and ROOT
        /// stores at the current UTC time.
        /// </summary>
        private static void HTTPClient_OnCertificateValidate(object Sender, TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason)
        {
            // A new store view is built on every callback, so store changes show up on the next
            // connection.
            TElWinCertStorage TrustedCertStore = new TElWinCertStorage();
            TrustedCertStore.SystemStores.BeginUpdate();
            try
            {
                TrustedCertStore.SystemStores.Clear();
                TrustedCertStore.SystemStores.Add("CA");
                TrustedCertStore.SystemStores.Add("ROOT");
            }
            finally
            {
                TrustedCertStore.SystemStores.EndUpdate();
            }

            // Both Validity and Reason are written back through ref, so the client sees the
            // store's verdict and reason bits.
            Validity = TrustedCertStore.Validate(Certificate, ref Reason, DateTime.Now.ToUniversalTime());
        }

        /// <summary>
        /// Metoda de semnare a unui fisier pentru un certificat
        /// </summary>
        /// <param name="Fisier_Intrare">String-ul ce contine calea fisierului de semnat</param>
        /// <param name="ACertificate">Certificatul pentru semnat</param>
        /// <returns>array-ul de byte-uri al fisierului semnat sau null daca se genereza exceptii</returns>
        public static byte[] SignFile(string Fisier_Intrare, string descriere_doc, TElX509Certificate ACertificate, bool TimeStamp, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password, string TSSURL, long Dimensiune_Maxima,bool ModCompatibil,short HashAlgorithm)
        {
            // The input is opened once and kept open until the finally at the end, after Save has
            // written the output.
            FileStream f = File.OpenRead(Fisier_Intrare);

            // Empty files and files over Dimensiune_Maxima are rejected after closing the stream.
            if (f.Length == 0)
            {
                f.Close();
                throw new Exception("Fisierul e gol");
            }

            if (f.Length > Dimensiune_Maxima)
            {
                f.Close();
                throw new Exception("Fisierul depaseste dimensiunea maxima");
            }


            try
            {
                // Builds a new signed CMS message around the file content and returns the encoded
                // bytes. The timestamp step rethrows its failures, so no output is produced when a
                // requested timestamp fails.
                TElSignedCMSMessage _PKCS7Msg = new TElSignedCMSMessage();

                _PKCS7Msg.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
                _PKCS7Msg.ContentVersion = 1;
                // UseUndefSize false asks for definite lengths in the encoding.
                _PKCS7Msg.UseUndefSize = false;

                TElCMSSignature _CMSSignature = null;



                TElMemoryCertStorage _CertStorage = new TElMemoryCertStorage();
                // The signing certificate is the only entry in the storage given to both the
                // message and Sign.
                _CertStorage.Add(ACertificate, false);
                _PKCS7Msg.CertStorage = _CertStorage;
                _PKCS7Msg.CreateNew(f, 0, 0);



                // AddSignature returns the index of the new, empty signature entry that is filled
                // below.
                int SignatureIndex = _PKCS7Msg.AddSignature();
                _CMSSignature = _PKCS7Msg.get_Signatures(SignatureIndex);
                _CMSSignature.DigestAlgorithm = HashAlgorithm;

                try
                {
                    ///Modificare PKCS7 fara a deterioara semnaturile precedente (unde este cazul)
                    /// ActiveX = adaugare atribut
                    /// DLL = adaugare atribut de fiecare data cand este semnat fisierul

                    byte[] e_oid = SBStrUtils.__Global.StrToOID("1.3.6.1.4.1.311.88.2.2");

                    // The description is stored as an OCTET STRING holding the UTF-16 text with a
                    // fixed prefix; GetDocumentDescription and ExtrageAtributNumeFisier read it
                    // back.
                    byte[] bytebytes = ASN1BEREncode("Easy_Sign_Document_Description?FileName=" + descriere_doc);

                    ///Modificare PKCS7 fara a deterioara semnaturile precedente (unde este cazul)
                    /// ActiveX = adaugare atribut
                    if (!ModCompatibil)
                    {
                        // ModCompatibil true leaves the attribute out. Count++ grows the
                        // collection and yields the old count as the new index: Count 0 gives
                        // index 0 and Count 1.
                        int attribIndex = _CMSSignature.CustomSignedAttributes.Count++;
                        _CMSSignature.CustomSignedAttributes.set_Attributes(attribIndex, e_oid);
                        _CMSSignature.CustomSignedAttributes.get_Values(attribIndex).Add(bytebytes);
                    }



                }
                catch (Exception e)
                {
                    // A failure while adding the attribute is only logged, and the file is signed
                    // without the description.
                    log.Error("", e);
                }




                _CMSSignature.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;



                // SigningOptions 39 is the value passed to the library for this signature.
                _CMSSignature.SigningOptions = 39;



                // The signing time is recorded in UTC.
                _CMSSignature.SigningTime = DateTime.Now.ToUniversalTime();
                // The signature must be complete before AddTimestamp, which is applied to this
                // signature.
                _CMSSignature.Sign(ACertificate, _CertStorage);

                //Daca se doreste timestamp
                if (TimeStamp)
                {








                    try
                    {

                        //clientul de timestamp

                        TElHTTPTSPClient _TSPClient = new TElHTTPTSPClient();


                        //hash-ul necesar semnarii
                        _TSPClient.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;

                        // Timestamp requests use SHA-256 and ask for certificates whatever
                        // DigestAlgorithm is.
                        _TSPClient.IncludeCertificates = true;


                        //locatia timestamp-ului
                        _TSPClient.URL = TSSURL;


                        TElHTTPSClient TheTElHTTPSClient = new TElHTTPSClient();

                        //evenimentul pentru validarea server sertificate
                        TheTElHTTPSClient.OnCertificateValidate += new SBX509.TSBCertificateValidateEvent(HTTPClient_OnCertificateValidate);

                        //setari proxy
                        _TSPClient.HTTPClient = TheTElHTTPSClient;
                        if (Proxy_IP != null && Proxy_IP != "")
                        {
                            if (!_TSPClient.URL.StartsWith("https://"))
                            {
                                _TSPClient.HTTPClient.UseHTTPProxy = true;
                                _TSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                                _TSPClient.HTTPClient.HTTPProxyPort = int.Parse(Proxy_Port);
                                _TSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                                _TSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;
                            }
                            else
                            {
                                _TSPClient.HTTPClient.UseWebTunneling = true;
                                _TSPClient.HTTPClient.WebTunnelAddress = Proxy_IP;
                                _TSPClient.HTTPClient.WebTunnelPort = int.Parse(Proxy_Port);
                                _TSPClient.HTTPClient.WebTunnelUserId = Proxy_Username;
                                _TSPClient.HTTPClient.WebTunnelPassword = Proxy_Password;
                            }
                        }



                        //aici se semneaza CMS 
                        _CMSSignature.AddTimestamp(_TSPClient);


                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                        // Rethrown so a requested timestamp is never silently left out.
                        throw e;
                    }

                }
                // The message is saved to memory, and the caller writes it through
                // SalveazaFisierIesireSemnare.
                MemoryStream mf = new MemoryStream();
                _PKCS7Msg.Save(mf);
                return mf.ToArray();
            }
            catch (Exception e)
            {

                log.Error("", e);
                throw e;
            }
            finally
            {
                f.Close();
            }
        }

        public static byte[] CoSignFile(string Fisier_Intrare, string descriere_doc, TElX509Certificate ACertificate, bool TimeStamp, string Proxy_IP, string Proxy_Port, string Proxy_Username, string Proxy_Password, string TSSURL, long Dimensiune_Maxima,bool ModCompatibil,short HashAlgorithm)
        {
            // Same size rules as SignFile; the file must already be a signed CMS message.
            FileStream f = File.OpenRead(Fisier_Intrare);

            if (f.Length == 0)
            {
                f.Close();
                throw new Exception("Fisierul e gol");
            }

            if (f.Length > Dimensiune_Maxima)
            {
                f.Close();
                throw new Exception("Fisierul depaseste dimensiunea maxima");
            }

            
            try
            {
                TElSignedCMSMessage _PKCS7Msg = new TElSignedCMSMessage();

                _PKCS7Msg.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
                _PKCS7Msg.ContentVersion = 1;
                _PKCS7Msg.UseUndefSize = false;

                TElCMSSignature _CMSSignature = null;



                TElMemoryCertStorage _CertStorage = new TElMemoryCertStorage();
                _CertStorage.Add(ACertificate, false);
                // Only the new signer's certificate is in this storage.
                _PKCS7Msg.CertStorage = _CertStorage;



                //INCARCA MESAJ


                _PKCS7Msg.Open(f, null, 0, 0);


                // Every existing signature is validated first, and any result other than 0 stops
                // co-signing with an exception before a new signature is added.
                bool verificare = true;
                for (int i = 0; i < _PKCS7Msg.SignatureCount; i++)
                {

                    TElCMSSignature _Sig = _PKCS7Msg.get_Signatures(i);

                    int valoare = (int)_Sig.Validate();

                    switch (valoare)
                    {
                        case 0:
                            break;
                        case 1:
                            verificare = false;
                            break;
                        case 2:
                            verificare = false;
                            break;
                        case 3:
                            verificare = false;
                            break;
                        default: verificare = false;
                            break;

                    }

                    if (!verificare)
                    {
                        throw new Exception("Una dintre semnaturile precedente este invalida");
                    }
                }



                //faci semnatura
                int SignatureIndex = _PKCS7Msg.AddSignature();
                // The new signature is last, so SignatureIndex - 1 is the most recent existing
                // one.
                _CMSSignature = _PKCS7Msg.get_Signatures(SignatureIndex);
                _CMSSignature.DigestAlgorithm = HashAlgorithm;


                _CMSSignature.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;


                try
                {




                    ///Modificare PKCS7 fara a deterioara semnaturile precedente (unde este cazul)
                    /// ActiveX = adaugare atribut
                    /// DLL = adaugare atribut de fiecare data cand este semnat fisierul

                    byte[] e_oid = SBStrUtils.__Global.StrToOID("1.3.6.1.4.1.311.88.2.2");
                    byte[] bytebytes = null;
                    // An empty descriere_doc copies the first value of the description attribute
                    // from the previous signature. A null descriere_doc throws at Equals, and the
                    // catch below then skips the attribute.
                    if (descriere_doc.Equals(""))
                    {
                        int attributIndex = _PKCS7Msg.get_Signatures(SignatureIndex - 1).CustomSignedAttributes.FindAttribute(e_oid);
                        if (attributIndex >= 0)
                        {

                            // The copied value is already encoded and is added unchanged; if the
                            // previous signature has no such attribute, bytebytes stays null.
                            bytebytes = _PKCS7Msg.get_Signatures(SignatureIndex - 1).CustomSignedAttributes.get_Values(attributIndex)[0];
                        }
                    }
                    else
                    { bytebytes = ASN1BEREncode("Easy_Sign_Document_Description?FileName=" + descriere_doc); }



                    ///Modificare PKCS7 fara a deterioara semnaturile precedente (unde este cazul)
                    /// ActiveX = adaugare atribut
                    if (!ModCompatibil)
                    {
                        // As in SignFile, Count++ yields the new attribute's index and
                        // ModCompatibil true skips the step.
                        int attribIndex = _CMSSignature.CustomSignedAttributes.Count++;
                        _CMSSignature.CustomSignedAttributes.set_Attributes(attribIndex, e_oid);
                        _CMSSignature.CustomSignedAttributes.get_Values(attribIndex).Add(bytebytes);
                    }



                }
                catch (Exception e)
                {
                    // Attribute errors are logged and co-signing continues without the
                    // description.
                    log.Error("", e);
                }




                // Same signing options value as in SignFile.
                _CMSSignature.SigningOptions = 39;



                _CMSSignature.SigningTime = DateTime.Now.ToUniversalTime();
                // The new signature is created over the opened content with only the co-signer's
                // certificate in the storage.
                _CMSSignature.Sign(ACertificate, _CertStorage);

                //Daca se doreste timestamp
                if (TimeStamp)
                {








                    try
                    {


                        TElHTTPTSPClient _TSPClient = new TElHTTPTSPClient();


                        //hash-ul necesar semnarii
                        _TSPClient.HashAlgorithm = SBConstants.Unit.SB_ALGORITHM_DGST_SHA256;
                        // Same timestamp settings as SignFile: SHA-256 with certificates included.
                        _TSPClient.IncludeCertificates = true;


                        _TSPClient.URL = TSSURL;
                        TElHTTPSClient TheTElHTTPSClient = new TElHTTPSClient();

                        //evenimentul pentru validarea server sertificate
                        TheTElHTTPSClient.OnCertificateValidate += new SBX509.TSBCertificateValidateEvent(HTTPClient_OnCertificateValidate);

                        _TSPClient.HTTPClient = TheTElHTTPSClient;
                        if (Proxy_IP != null && Proxy_IP != "")
                        {
                            // Same case-sensitive https test choosing web tunneling over a plain
                            // HTTP proxy.
                            if (!_TSPClient.URL.StartsWith("https://"))
                            {
                                _TSPClient.HTTPClient.UseHTTPProxy = true;
                                _TSPClient.HTTPClient.HTTPProxyHost = Proxy_IP;
                                _TSPClient.HTTPClient.HTTPProxyPort = int.Parse(Proxy_Port);
                                _TSPClient.HTTPClient.HTTPProxyUsername = Proxy_Username;
                                _TSPClient.HTTPClient.HTTPProxyPassword = Proxy_Password;
                            }
                            else
                            {
                                _TSPClient.HTTPClient.UseWebTunneling = true;
                                _TSPClient.HTTPClient.WebTunnelAddress = Proxy_IP;
                                _TSPClient.HTTPClient.WebTunnelPort = int.Parse(Proxy_Port);
                                _TSPClient.HTTPClient.WebTunnelUserId = Proxy_Username;
                                _TSPClient.HTTPClient.WebTunnelPassword = Proxy_Password;
                            }
                        }



                        _CMSSignature.AddTimestamp(_TSPClient);


                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                        // Rethrown so no output is produced without the requested timestamp.
                        throw e;
                    }

                }
                // The whole message, old signatures plus the new one, is returned encoded.
                MemoryStream mf = new MemoryStream();
                _PKCS7Msg.Save(mf);
                return mf.ToArray();

            }
            catch (Exception e)
            {

                log.Error("", e);
                throw e;
            }
            finally
            {
                f.Close();
            }


        }




        /// <summary>
        /// Metoda de criptare a unui fisier primit ca parametru in format byte array cu lista de certificate
        /// </summary>
        /// <param name="Fisier_Intrare">fisierul intrare</param>
        /// <param name="CertificateDestinatari">Colectia de certificate</param>
        /// <param name="EncryptingAlgorithm">Metoda de criptare</param>
        /// <param name="Dimensiune_Maxima">Dimensiunea maxima</param>
        /// <returns>un array de bytes ce contine fisierul criptat</returns>
        public static byte[] EncryptFile(string Fisier_Intrare, TElMemoryCertStorage CertificateDestinatari, short EncryptingAlgorithm, long Dimensiune_Maxima)
        {
            // The stream is used only for the size checks; the content to encrypt is loaded again
            // through SCHelper.LoadContentByteArray.
            FileStream f = File.OpenRead(Fisier_Intrare);

            if (f.Length == 0)
            {
                f.Close();
                throw new Exception("Fisierul e gol");
            }

            if (f.Length > Dimensiune_Maxima)
            {
                f.Close();
                throw new Exception("Fisierul depaseste dimensiunea maxima");
            }


            try
            {
                TElMessageEncryptor _MessageEncryptor = new TElMessageEncryptor();

                _MessageEncryptor.Algorithm = EncryptingAlgorithm;
                // The key length is set only for these two algorithm codes; for any other code the
                // encryptor keeps its own setting.
                if (EncryptingAlgorithm == 28673) _MessageEncryptor.BitsInKey = 256;
                if (EncryptingAlgorithm == 28676) _MessageEncryptor.BitsInKey = 128;

                // Every certificate in CertificateDestinatari becomes a recipient.
                _MessageEncryptor.CertStorage = CertificateDestinatari;

                byte[] _InputData = SCHelper.LoadContentByteArray(Fisier_Intrare);
                byte[] _OutputData = null;
                int _OutputDataCount = 0;
                // The first call starts with a null buffer and a count of 0.
                int _Result = _MessageEncryptor.Encrypt(_InputData, ref _OutputData, ref _OutputDataCount);


                // After a result of 8196 the buffer is allocated to _OutputDataCount bytes and
                // Encrypt is called again.
                if (_Result == 8196)
                {
                    do
                    {
                        _OutputData = new byte[_OutputDataCount];
                        _Result = _MessageEncryptor.Encrypt(_InputData, ref _OutputData, ref _OutputDataCount);
                    }
                    while (_Result == 8186);
                }

                // Any non-zero result becomes an exception carrying the message from
                // GetErrorMessage.
                if (_Result != 0)
                {
                    throw new Exception(PKCS7_Helper.GetErrorMessage(_Result));
                }

                return _OutputData;



            }
            catch (Exception e)
            {
                log.Error("", e);
                throw e;
            }
            finally
            {
                f.Close();
            }



        }

        /// <summary>
        /// metoda pentru salvarea fisierului p7m semnat
        /// </summary>
        /// <param name="data">continutul</param>
        /// <param name="iesire">denumirea iesire</param>
        /// <param name="Fisier_Intrare">denumirea intrare</param>
        /// <returns>true daca totul este in regula, da exceptie daca nu</returns>
        public static bool SalveazaFisierIesireSemnare(byte[] data, string Fisier_Iesire, string Fisier_Intrare, bool cosemnare, bool Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
        {


            // Chooses the output name. For a new signature it appends .p7s or .p7m to
            // Fisier_Iesire; for a co-signature Fisier_Iesire is used as it is.
            string iesire = "";
            if (!cosemnare)
            {
                if (Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                {
                    iesire = Fisier_Iesire + ".p7s";
                }
                else
                {
                    iesire = Fisier_Iesire + ".p7m";
                }
            }
            else
            {
                iesire = Fisier_Iesire;
            }

            if (System.IO.File.Exists(iesire))
            {

                // The suffix uses the input's last access time formatted yyyy-MM-dd-HH-mm-ss, so
                // "doc" becomes "doc_yyyy-MM-dd-HH-mm-ss.p7m" when "doc.p7m" is taken.
                string DateTimeAccess = System.IO.File.GetLastAccessTime(Fisier_Intrare).ToString("yyyy-MM-dd-HH-mm-ss");

                if (!cosemnare)
                {
                    if (Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                    {
                        iesire = Fisier_Iesire + "_" + DateTimeAccess + ".p7s";
                    }
                    else
                    {
                        iesire = Fisier_Iesire + "_" + DateTimeAccess + ".p7m";
                    }
                }
                else
                {
                    // For a co-signature the last four characters are taken as the old extension
                    // and dropped before the suffix and the chosen extension are added. If
                    // Fisier_Iesire names the input itself, it always exists, so this renaming
                    // always happens.
                    Fisier_Iesire = Fisier_Iesire.Remove(Fisier_Iesire.Length - 4, 4);
                    if (Foloseste_Extensia_p7s_Pentru_fisiere_semnate)
                    {
                        iesire = Fisier_Iesire + "_" + DateTimeAccess + ".p7s";
                    }
                    else
                    {
                        iesire = Fisier_Iesire + "_" + DateTimeAccess + ".p7m";
                    }

                }



            }

            try
            {

                // Save errors are replaced by a fixed "Eroare" message, which the calling code can
                // pass on unchanged.
                SCHelper.SaveContent(iesire, data);
            }
            catch (Exception save)
            {

                log.Error("Eroare la salvarea documentului semnat", save);
                throw new Exception("Eroare la salvarea documentului semnat");
            }

            try
            {
                // The input is deleted only after the output is written; a failed delete still
                // throws, though the output already exists.
                System.IO.File.Delete(Fisier_Intrare);
                return true;
            }
            catch (Exception deleteOriginal)
            {

                log.Error("Eroare la stergerea fisierului original", deleteOriginal);
                throw new Exception("Eroare la stergerea fisierului original");
            }

        }

        /// <summary>
        /// metoda pentru salvarea fisierului p7e criptat
        /// </summary>
        /// <param name="data">continutul</param>
        /// <param name="iesire">denumirea iesire</param>
        /// <param name="Fisier_Intrare">denumirea intrare</param>
        /// <returns>true daca totul este in regula, da exceptie daca nu</returns>
        public static bool SalveazaFisierIesireCriptare(byte[] data, string Fisier_Iesire, string Fisier_Intrare)
        {


            string iesire = "";

            // Encrypted output always gets .p7e appended to Fisier_Iesire.
            iesire = Fisier_Iesire + ".p7e";


            if (System.IO.File.Exists(iesire))
            {

                // On a name clash the input's last access time is added, as in the signing save.
                string DateTimeAccess = System.IO.File.GetLastAccessTime(Fisier_Intrare).ToString("yyyy-MM-dd-HH-mm-ss");

                iesire = Fisier_Iesire + "_" + DateTimeAccess + ".p7e";

            }

            try
            {

                // A failed save is reported with a fixed message, and the input is kept.
                SCHelper.SaveContent(iesire, data);
            }
            catch (Exception save)
            {

                log.Error("Eroare la salvarea documentului criptat", save);
                throw new Exception("Eroare la salvarea documentului criptat");
            }

            try
            {
                // The input is removed after a successful save; a failed delete throws even though
                // the .p7e already exists.
                System.IO.File.Delete(Fisier_Intrare);
                return true;
            }
            catch (Exception deleteOriginal)
            {

                log.Error("Eroare la stergerea fisierului original", deleteOriginal);
                throw new Exception("Eroare la stergerea fisierului original");
            }

        }



        public static bool WriteKeyValueInAppConfig(string Atribute, string Value)
        {

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The file sits beside the executing assembly and is named after it with ".config"
            // appended, for example EasySign.dll.config.
            FileInfo appConfigFile = new FileInfo(string.Format("{0}.config", assembly.Location));

            // A missing config file returns false without creating one.
            if (!appConfigFile.Exists)
                return false;


            XmlDocument xmlDocument = new XmlDocument();
            // PreserveWhitespace keeps the file's formatting when it is saved back.
            xmlDocument.PreserveWhitespace = true;

            xmlDocument.Load(appConfigFile.FullName);

            // Assumes configuration and appSettings elements exist; if either is missing, the
            // indexer gives null and the loop throws.
            foreach (XmlNode node in xmlDocument["configuration"]["appSettings"])
            {
                // Comment and whitespace nodes have names other than "add", so they are skipped
                // before their attributes are read.
                if ((node.Name == "add") && (node.Attributes["key"].Value == Atribute))
                {
                    // Only the first matching key is changed; if none matches, the file is saved
                    // unchanged and true is still returned.
                    node.Attributes.GetNamedItem("value").Value = Value;
                    break;
                }
            }

            xmlDocument.Save(appConfigFile.FullName);

            return true;
        }






        /// <summary>
        /// Metoda ce returneaza numele fisierului
        /// </summary>
        /// <param name="cale">Calea catre fisier</param>
        /// <returns>numele fisierului cu extensie</returns>
        public static string NumeFisier(string cale)
        {
            // Splits on backslashes only, so "C:\a\b.txt" gives "b.txt" while a path with forward
            // slashes comes back whole.
            string[] aux = cale.Split('\\');

            return aux[aux.Length - 1];
        }

        /// <summary>
        /// Metoda ce returneaza numele si extensia fiserului intr-un array de string
        /// </summary>
        /// <param name="cale">Calea catre fisier</param>
        /// <returns>array de 2 byte-uri (nume + "."+ extensia)</returns>
        public static string[] NumeSiExtensieFisier(string cale)
        {
            string[] aux = new string[2];

            // The split is at the last dot: "a.b.pdf" gives ["a.b", "pdf"], and "readme" gives
            // ["", "readme"].
            string[] temp = NumeFisier(cale).Split('.');

            aux[1] = temp[temp.Length - 1];
            aux[0] = String.Join(".", temp, 0, temp.Length - 1);

            return aux;
        }

        /// <summary>
        /// Metoda extrage descrierea fisierului din atributul custom scris in timpul semnarii
        /// </summary>
        /// <param name="ASN1DEREncoded"></param>
        /// <returns></returns>
        public static string ExtrageAtributNumeFisier(byte[] ASN1DEREncoded)
        {

            try
            {


                // Only an OCTET STRING, first byte 0x04, is read; any other input returns an empty
                // string.
                if (ASN1DEREncoded[0].Equals((byte)0x04))
                {
                    // lungimea DER: un octet (sub 128) sau 0x8N urmat de N octeti de lungime
                    int Inceput = 2, Lungime = ASN1DEREncoded[1];
                    if (Lungime > 0x80)
                    {
                        // Example: 04 81 C8 gives one length byte, so content starts at index 3
                        // with length 200. A length byte of exactly 0x80 is not above 0x80 and is
                        // read as a short length of 128.
                        Inceput = 2 + (Lungime & 0x7F);
                        Lungime = 0;
                        for (int k = 2; k < Inceput; k++) Lungime = (Lungime << 8) | ASN1DEREncoded[k];
                    }

                    // The content is decoded as UTF-16, matching ASN1BEREncode, and parsed as
                    // name=value pairs.
                    Hashtable Properties = PKCS7_Helper.ParseQueryString(Encoding.Unicode.GetString(SBUtils.__Global.CloneArray(ASN1DEREncoded, Inceput, Lungime)));


                    string numefisier = "";
                    try
                    {
                        // The name part of the regex accepts '?', so the whole prefix up to '=' is
                        // the key. A missing key makes ToString throw on null, and the catch
                        // returns "".
                        numefisier = Properties["Easy_Sign_Document_Description?FileName"].ToString();
                    }
                    catch (Exception e)
                    {
                        numefisier = "";
                        log.Error("", e);
                    }

                    return numefisier;
                }
                else
                    return "";
            }
            catch (Exception e)
            {
                log.Error("", e);
                // Any other failure, such as a buffer shorter than its stated length, is logged
                // and gives "".
                return "";
            }

        }


        public static Hashtable ParseQueryString(string qstring)
        {
            // The appended '&' lets the last pair match the same pattern, so "a=1&b=2" gives {a:
            // "1", b: "2"}.
            qstring += "&";
            Hashtable t_aux = new Hashtable();


            // A pair with an empty value does not match and is left out; a name that repeats makes
            // Hashtable.Add throw.
            Regex r = new Regex("(?<name>[^=&]+)=(?<value>[^&]+)&", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            IEnumerator m = r.Matches(qstring).GetEnumerator();
            while (m.MoveNext() && m.Current != null)
            {

                t_aux.Add(((Match)m.Current).Result("${name}"), ((Match)m.Current).Result("${value}"));
            }

            return t_aux;

        }


        public static bool VectoriEgali(byte[] a, byte[] b)
        {

            // Lengths are compared first, so arrays of different sizes never reach the byte loop;
            // a null argument throws.
            if (a.Length != b.Length)
                return false;


            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }


        public static byte[] ASN1BEREncode(string Sir)
        {
            try
            {
                // The string is encoded as UTF-16LE; ExtrageAtributNumeFisier and
                // GetDocumentDescription decode it that way.
                byte[] sir_byte = Encoding.Unicode.GetBytes(Sir);
                TElASN1SimpleTag tag = new TElASN1SimpleTag();
                // Tag 4 makes the value an OCTET STRING, which ExtrageAtributNumeFisier checks
                // for.
                tag.TagId = 4;
                tag.Content = sir_byte;

                int i = 0;
                byte[] buffer = null;

                // The first SaveToBuffer with a null buffer only reports the needed size in i; the
                // second writes into a buffer of that size.
                tag.SaveToBuffer(ref buffer, ref i);

                buffer = new byte[i];
                tag.SaveToBuffer(ref buffer, ref i);

                // A copy of the first i bytes is returned; any exception is logged and gives null.
                return SBUtils.__Global.CloneArray(buffer, 0, i);
            }
            catch (Exception e)
            {
                log.Error("", e);
                return null;
            }
        }


        //Rezolvarea problemei certificatelor neintrodus in Trusted Root
        public static TElMemoryCertStorage GetIssuersCertificates(TElX509Certificate _TCertificate)
        {
            // Collects the issuer chain of a certificate from the MY, CA, ROOT and SYSTEM stores,
            // direct issuer first; the certificate itself is not included. The empty finally means
            // store errors reach the caller.
            TElMemoryCertStorage CertStorage = new TElMemoryCertStorage();

            try
            {

                TElWinCertStorage TrustedCertStore = new TElWinCertStorage();
                TrustedCertStore.SystemStores.BeginUpdate();
                try
                {
                    TrustedCertStore.SystemStores.Clear();
                    TrustedCertStore.SystemStores.Add("MY");
                    TrustedCertStore.SystemStores.Add("CA");
                    TrustedCertStore.SystemStores.Add("ROOT");
                    TrustedCertStore.SystemStores.Add("SYSTEM");
                }
                finally
                {
                    TrustedCertStore.SystemStores.EndUpdate();
                }

                while (true)
                {


                    // Each pass looks for the issuer of the certificate added last and stops when
                    // none is found.
                    int IndexIssuer = TrustedCertStore.GetIssuerCertificate(_TCertificate);

                    if (IndexIssuer > -1)
                    {
                        _TCertificate = TrustedCertStore.get_Certificates(IndexIssuer);
                        // Added in walk order, so element 0 is the direct issuer, which the OCSP
                        // check passes to CertMatches.
                        CertStorage.Add(_TCertificate, false);

                    }
                    else
                    {
                        break;
                    }


                }
            }
            finally
            {

            }
            return CertStorage;
        }



    }
}
