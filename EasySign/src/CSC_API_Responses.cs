using System.Runtime.Serialization;

namespace EasySign
{
    /// <summary>
    /// Raspunsurile JSON ale serviciului de semnare la distanta (Cloud Signature Consortium API
    /// v0) citite de CSC_API_Client. As in the _IT contracts, the property names are the JSON
    /// member names.
    /// </summary>
    [DataContract]
    public class Error_Response
    {
        [DataMember]
        public string error { get; set; }
        [DataMember]
        public string error_description { get; set; }
    }

    /// <summary>
    /// credentials/list
    /// </summary>
    [DataContract]
    public class Credentials_List_Response
    {
        [DataMember]
        public string[] credentialIDs { get; set; }
    }

    /// <summary>
    /// credentials/info with certInfo: the certificate chain (cert.certificates, Base64 DER, the
    /// signer's first) and the description, which holds "Card alias: " + the alias.
    /// </summary>
    [DataContract]
    public class Credentials_Info_Response
    {
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public Certificate_IT cert { get; set; }
    }

    /// <summary>
    /// credentials/authorize: the Signature Activation Data.
    /// </summary>
    [DataContract]
    public class Credentials_Authorize_Response
    {
        [DataMember]
        public string SAD { get; set; }
    }

    /// <summary>
    /// credentials/extendTransaction: the renewed Signature Activation Data.
    /// </summary>
    [DataContract]
    public class Credentials_ExtendTransaction_Response
    {
        [DataMember]
        public string SAD { get; set; }
    }

    /// <summary>
    /// signatures/signHash: one Base64 signature per hash sent.
    /// </summary>
    [DataContract]
    public class Signatures_SignHash_Response
    {
        [DataMember]
        public string[] signatures { get; set; }
    }
}
