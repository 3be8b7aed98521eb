// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign:
// the HTTP(S) client and the clients built on it (SBHTTPSClient, SBHTTPTSPClient, SBOCSPClient,
// SBHTTPOCSPClient, SBHTTPCRL, SBHTTPCertRetriever, SBLDAPCRL, SBLDAPCertRetriever).
// Settings are kept here; the requests are made in Core_TSP.cs (time stamps) and Core_OCSP.cs (OCSP).
using System;
using System.ComponentModel;
using SBCustomCertStorage;
using SBX509;

namespace SBHTTPSClient
{
    /// <summary>HTTP/HTTPS client settings: protocol versions, proxy or web tunnel, server certificate check.</summary>
    public partial class TElHTTPSClient : Component
    {
        public TElHTTPSClient()
        {
        }

        /// <summary>Allowed SSL/TLS versions (bit set).</summary>
        public int Versions { get; set; }
        public bool UseInternalValidation { get; set; }

        public bool UseHTTPProxy { get; set; }
        public string HTTPProxyHost { get; set; }
        public int HTTPProxyPort { get; set; }
        public string HTTPProxyUsername { get; set; }
        public string HTTPProxyPassword { get; set; }
        /// <summary>0 none, 1 basic.</summary>
        public int HTTPProxyAuthentication { get; set; }

        public bool UseWebTunneling { get; set; }
        public string WebTunnelAddress { get; set; }
        public int WebTunnelPort { get; set; }
        public string WebTunnelUserId { get; set; }
        public string WebTunnelPassword { get; set; }

        /// <summary>Asks the application to judge the server's certificate.</summary>
        public event TSBCertificateValidateEvent OnCertificateValidate;

        /// <summary>Closes the connection; the stand-in keeps none open, so there is nothing to close.</summary>
        public void Close(bool Silent)
        {
        }
    }
}

namespace SBHTTPTSPClient
{
    /// <summary>RFC 3161 time-stamp client over HTTP(S).</summary>
    public partial class TElHTTPTSPClient : Component
    {
        public TElHTTPTSPClient()
        {
        }

        public SBHTTPSClient.TElHTTPSClient HTTPClient { get; set; }
        public string URL { get; set; }
        /// <summary>Hash algorithm of the message imprint (28932 SHA-256).</summary>
        public int HashAlgorithm { get; set; }
        /// <summary>Ask the TSA to include its certificate (certReq).</summary>
        public bool IncludeCertificates { get; set; }
    }
}

namespace SBOCSPClient
{
    /// <summary>The status of one certificate in an OCSP response.</summary>
    public partial class TElOCSPSingleResponse
    {
        internal TElOCSPSingleResponse()
        {
        }

        /// <summary>0 good, 1 revoked, 2 unknown.</summary>
        public int CertStatus { get; internal set; }
        public DateTime RevocationTime { get; internal set; }
        // CertMatches: in Core_OCSP.cs
    }

    /// <summary>A parsed OCSP response.</summary>
    public partial class TElOCSPResponse
    {
        // constructor, get_Responses and Validate: in Core_OCSP.cs
    }

    /// <summary>OCSP client: asks about the certificates of CertStorage, issued by those of IssuerCertStorage.</summary>
    public partial class TElOCSPClient : Component
    {
        public TElOCSPClient()
        {
            RequestorName = new SBX509Ext.TElGeneralName();
            ReplyCertificates = new TElMemoryCertStorage();
        }

        public TElCustomCertStorage CertStorage { get; set; }
        public TElCustomCertStorage IssuerCertStorage { get; set; }
        /// <summary>Certificates (with keys) to sign the request with.</summary>
        public TElCustomCertStorage SigningCertStorage { get; set; }
        public SBX509Ext.TElGeneralName RequestorName { get; private set; }
        public bool IncludeSignature { get; set; }

        /// <summary>Of the last reply: the responder's key hash (ResponderID byKey), or null.</summary>
        public byte[] ServerCertKeyHash { get; internal set; }
        /// <summary>Of the last reply: the responder's name (ResponderID byName), or null.</summary>
        public SBRDN.TElRelativeDistinguishedName ServerName { get; internal set; }
        public TElMemoryCertStorage ReplyCertificates { get; private set; }
        public DateTime ReplyProducedAt { get; internal set; }
        public TElOCSPResponse Response { get; internal set; }
    }
}

namespace SBHTTPOCSPClient
{
    public static partial class __Global
    {
        internal static bool FactoryRegistered;

        /// <summary>Lets the certificate validator make OCSP requests over HTTP.</summary>
        public static void RegisterHTTPOCSPClientFactory()
        {
            FactoryRegistered = true;
        }
    }

    /// <summary>OCSP client over HTTP(S).</summary>
    public partial class TElHTTPOCSPClient : SBOCSPClient.TElOCSPClient
    {
        public TElHTTPOCSPClient()
        {
            HTTPClient = new SBHTTPSClient.TElHTTPSClient();
        }

        public SBHTTPSClient.TElHTTPSClient HTTPClient { get; set; }
        public string URL { get; set; }

        // PerformRequest: in Core_OCSP.cs
    }
}

namespace SBHTTPCRL
{
    public static partial class __Global
    {
        internal static bool FactoryRegistered;

        /// <summary>Lets the certificate validator download CRLs over HTTP.</summary>
        public static void RegisterHTTPCRLRetrieverFactory()
        {
            FactoryRegistered = true;
        }
    }

    /// <summary>Downloads CRLs over HTTP(S).</summary>
    public partial class TElHTTPCRLRetriever : SBCRLStorage.TElCustomCRLRetriever
    {
        public TElHTTPCRLRetriever()
        {
            HTTPClient = new SBHTTPSClient.TElHTTPSClient();
        }

        public SBHTTPSClient.TElHTTPSClient HTTPClient { get; set; }
    }
}

namespace SBHTTPCertRetriever
{
    public static partial class __Global
    {
        internal static bool FactoryRegistered;

        /// <summary>Lets the certificate validator download issuer certificates over HTTP.</summary>
        public static void RegisterHTTPCertificateRetrieverFactory()
        {
            FactoryRegistered = true;
        }
    }

    /// <summary>Downloads certificates (issuers named in AIA) over HTTP(S).</summary>
    public partial class TElHTTPCertificateRetriever : Component
    {
        public TElHTTPCertificateRetriever()
        {
            HTTPClient = new SBHTTPSClient.TElHTTPSClient();
        }

        public SBHTTPSClient.TElHTTPSClient HTTPClient { get; set; }
    }
}

namespace SBLDAPCRL
{
    public static partial class __Global
    {
        internal static bool FactoryRegistered;

        /// <summary>Lets the certificate validator download CRLs over LDAP.</summary>
        public static void RegisterLDAPCRLRetrieverFactory()
        {
            FactoryRegistered = true;
        }
    }
}

namespace SBLDAPCertRetriever
{
    public static partial class __Global
    {
        internal static bool FactoryRegistered;

        /// <summary>Lets the certificate validator download certificates over LDAP.</summary>
        public static void RegisterLDAPCertificateRetrieverFactory()
        {
            FactoryRegistered = true;
        }
    }
}
