/*
 * Drives a remote signing service over HTTPS. Each public method posts one JSON request to a fixed
 * endpoint, blocks until it completes, and turns the JSON reply into a response object or a plain
 * value. Auth_Login trades a user name and password for an access token, and every other method
 * sends that token as a Bearer header. Credentials_Authorize returns a SAD string that Sign_Hash
 * takes as sad, so a signing run goes from login, through picking a credential and authorizing a
 * hash with PIN and OTP, to signing that hash. Each call builds and disposes its own HttpClient,
 * so the class keeps no connection or token between calls. On a non-success status every method
 * parses the body as an error object, shows its error_description in a modal FMessage dialog, and
 * returns null, or nothing for the void method.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EasySign
{
   /// <summary>
   /// The class has no instance fields, so any instance behaves the same, and callers must carry
   /// the access token and SAD from one call to the next themselves.
   /// </summary>
   public class CSC_API_Client_IT
      {
       private const string BASE_URL = "https://services.cloudsignature.online/csc/v1/";

         /// <summary>
         /// Returns the access_token field of the login reply, or null after the error dialog. The
         /// request body is an empty JSON object because the credentials travel only in the Basic
         /// header.
         /// </summary>
         public string Auth_Login(string username, string password)
            {

            string requestUri = "https://services.cloudsignature.online/csc/v1/auth/login";
            // This stays null unless the success branch assigns it, so every failed path ends by
            // returning null.
            string access_token = null;

            // The empty object initializer sets nothing. The client lives until the end of this
            // block, after the response body has been fully read.
            using (HttpClient httpClient = new HttpClient()
               {
               })
               {
               // Invia richiesta POST
               string logon = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
               // Name and password are joined with a colon and Base64-encoded, so "user" and "pw"
               // become "user:pw" and then "dXNlcjpwdw==". Encoding.ASCII turns any non-ASCII
               // character into '?', so such a character is not sent as typed.
               httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", logon);
               StringContent httpContent = new StringContent("{ }", System.Text.Encoding.UTF8, "application/json");

               // Reading Result waits synchronously for the POST to finish, so the calling thread
               // is held until the server answers.
               using (var taskPost = httpClient.PostAsync(requestUri, httpContent))
                  {
                  // Analizza la risposta ricevuta 
                  if (taskPost.Result.IsSuccessStatusCode)
                     {
                     DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(OAuth2_Token_Response_IT));
                     // The body is decoded as text using the charset the response declares. It is
                     // then re-encoded as UTF-16 bytes in a memory stream, because the serializer
                     // reads from a stream and not from a string.
                     string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                     MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                     OAuth2_Token_Response_IT tokenResponse = jsonSerializer.ReadObject(stream) as OAuth2_Token_Response_IT;
                     stream.Dispose();
                     stream = null;
                     // Only access_token is kept from the parsed reply, and the rest of the token
                     // object is dropped.
                     access_token = tokenResponse.access_token;
                     }
                  else
                     {
                     // Errore: mostra il messaggio di errore
                     string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                     DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Error_Response_IT));
                     MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                     Error_Response_IT errorResponse = jsonSerializer.ReadObject(stream) as Error_Response_IT;
                     stream.Dispose();
                     stream = null;

                     // ShowDialog is modal, so the method returns null only after the user closes
                     // the message window.
                     FMessage popup_finestra = new FMessage( errorResponse.error_description, "Accepta" );
                     popup_finestra.ShowDialog();
                     popup_finestra.Dispose();
                     access_token = null;
                     }
                  }
               }
            
         return access_token;
         }


      /// <summary>
      /// Posts an empty JSON object with the Bearer token and returns the credentialIDs array from
      /// the reply. An entry of that array can be passed as credentialId to the later calls.
      /// </summary>
      public string[] Credentials_List(string access_token)
         {

         string requestUri = "https://services.cloudsignature.online/csc/v1/credentials/list";

         using (HttpClient httpClient = new HttpClient())
            {

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
            StringContent content = new StringContent("{ }", System.Text.Encoding.UTF8, "application/json");

            using (var taskPost = httpClient.PostAsync(requestUri, content))
               {

               // A failed status leads to the error dialog and a null array, so callers have to
               // check for null before indexing the result.
               if (taskPost.Result.IsSuccessStatusCode)
                  {
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Credentials_List_Response_IT));
                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Credentials_List_Response_IT cert_list = jsonSerializer.ReadObject(stream) as Credentials_List_Response_IT;
                  stream.Dispose();
                  stream = null;
                  return cert_list.credentialIDs;
                  }
               else
                  {

                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Error_Response_IT));
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Error_Response_IT errorResponse = jsonSerializer.ReadObject(stream) as Error_Response_IT;
                  stream.Dispose();
                  stream = null;
                  FMessage popup_finestra = new FMessage(errorResponse.error_description, "Accepta");
                  popup_finestra.ShowDialog();
                  popup_finestra.Dispose();
                  return null;
                  }
               }
            }
         }



      /// <summary>
      /// Unlike the other calls, this one returns the whole parsed info object rather than a single
      /// field, or null after the error dialog.
      /// </summary>
      public Credentials_Info_Response_IT Credentials_Info(string access_token, string credentialId)
         {
         string requestUri = "https://services.cloudsignature.online/csc/v1/credentials/info";

         using (HttpClient httpClient = new HttpClient())
            {

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
            // certInfo is sent as the string "true". credentialId is placed between quotes as
            // given, so for the ID "abc" the body reads { "credentialID": "abc","certInfo":
            // "true"}.
            StringContent content = new StringContent("{ \"credentialID\": \"" + credentialId + "\"," + "\"certInfo\": \"true\"}", System.Text.Encoding.UTF8, "application/json");

            using (var taskPost = httpClient.PostAsync(requestUri, content))
               {
               if (taskPost.Result.IsSuccessStatusCode)
                  {
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Credentials_Info_Response_IT));
                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Credentials_Info_Response_IT cert_info = jsonSerializer.ReadObject(stream) as Credentials_Info_Response_IT;
                  stream.Dispose();
                  stream = null;
                  return cert_info;
                  }

               else
                  {

                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Error_Response_IT));
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Error_Response_IT errorResponse = jsonSerializer.ReadObject(stream) as Error_Response_IT;
                  stream.Dispose();
                  stream = null;

                  FMessage popup_finestra = new FMessage(errorResponse.error_description, "Accepta");
                  popup_finestra.ShowDialog();
                  popup_finestra.Dispose();
                  return null;
                  }
               }
            }
         }


      /// <summary>
      /// Posts only the credential ID. The method returns nothing, so a caller can tell success
      /// from failure only by whether the error dialog appeared.
      /// </summary>
      public void Credentials_SendOTP(string access_token, string credentialId)
         {

         string requestUri = "https://services.cloudsignature.online/csc/v1/credentials/sendOTP";

         using (HttpClient httpClient = new HttpClient())
            {

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
            // For the ID "abc" the concatenation yields { "credentialID": "abc"}.
            StringContent content = new StringContent("{"  + " \"credentialID\": \"" + credentialId + "\""  + "}", System.Text.Encoding.UTF8, "application/json");

            using (var taskPost = httpClient.PostAsync(requestUri, content))
               {
               // A success status ends the method without handing any data back to the caller.
               if (taskPost.Result.IsSuccessStatusCode)
                  {
                  string otp_send = taskPost.Result.Content.ReadAsStringAsync().Result.Replace("\"", "");
                  }
               
               else
                  {
                  // Errore di invio OTP
                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Error_Response_IT));
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Error_Response_IT errorResponse = jsonSerializer.ReadObject(stream) as Error_Response_IT;
                  stream.Dispose();
                  stream = null;

                  FMessage popup_finestra = new FMessage(errorResponse.error_description, "Accepta");
                  popup_finestra.ShowDialog();
                  popup_finestra.Dispose();
                     
                    }
               }
            }
         }


      /// <summary>
      /// Sends the PIN and OTP together with one Base64 hash and asks for a single signature. The
      /// SAD string in the reply is what Sign_Hash later receives as sad.
      /// </summary>
      public string Credentials_Authorize(string hashBase64, string access_token, string credentialId, 
                                  string pin, string otp )
         {

         string requestUri = "https://services.cloudsignature.online/csc/v1/credentials/authorize";

         using (HttpClient httpClient = new HttpClient())
            {

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
            // numSignatures is sent as the string "1", and the hash array holds exactly one
            // element. With ID "c1", hash "AAA=", PIN "1234" and OTP "5678", the body is {
            // "credentialID": "c1", "numSignatures": "1", "hash": ["AAA="], "PIN": "1234", "OTP":
            // "5678"  }.
            StringContent content = new StringContent("{"                                    + 
                                                      " \"credentialID\": \"" + credentialId + "\", \"numSignatures\": \"1\","   + 
                                                      " \"hash\": [\""        + hashBase64   + "\"], \"PIN\": \"" + pin       + "\","          + 
                                                      " \"OTP\": \""          + otp          + "\"" + "  }", 
                                                      System.Text.Encoding.UTF8, "application/json");
            
            using (var taskPost = httpClient.PostAsync(requestUri, content))
               {
               if (taskPost.Result.IsSuccessStatusCode)
                  {
                  DataContractJsonSerializer jsonSerializer = 
                  new DataContractJsonSerializer(typeof(Credentials_Authorize_Response_IT));
                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Credentials_Authorize_Response_IT cred_authorize = jsonSerializer.ReadObject(stream) 
                  as Credentials_Authorize_Response_IT;
                  stream.Dispose();
                  stream = null;
                  // Only the SAD field is returned. A null return means the error dialog has
                  // already been shown.
                  return cred_authorize.SAD;
                  }
                               
               else
                  {
                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Error_Response_IT));
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Error_Response_IT errorResponse = jsonSerializer.ReadObject(stream) as Error_Response_IT;
                  stream.Dispose();
                  stream = null;
                  FMessage popup_finestra = new FMessage(errorResponse.error_description, "Accepta");
                  popup_finestra.ShowDialog();
                  popup_finestra.Dispose();
                  return null;
                  }
               }
               
            }
         }


      /// <summary>
      /// Picks the signAlgo and hashAlgo identifiers from the digest's byte length, sends them with
      /// the SAD and the hash, and returns the signatures array from the reply, or null after the
      /// error dialog.
      /// </summary>
      public string[] Sign_Hash(string hashBase64,   string access_token, string credentialId, 
                                string sad, int hashLength)
         {

         string requestUri = "https://services.cloudsignature.online/csc/v1/signatures/signHash";

         using (HttpClient httpClient = new HttpClient())
            {

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);

            String content_sig = "";  //Contenuto della chiamata in formato JSON

            // hashLength is the raw digest size in bytes, not the Base64 length. For example, a
            // 32-byte SHA-256 digest is 44 Base64 characters but must be passed as 32 to reach the
            // second branch.
            if( hashLength==20 )   //SHA-1 
               {
               // The three branches differ only in the two algorithm identifiers. credentialID,
               // SAD and the one-element hash array are built the same way in each.
               content_sig = "{"                   +
                               " \"credentialID\": \"" + credentialId + "\"," +
                               " \"signAlgo\": \"1.3.14.3.2.29\"," +
                               " \"hashAlgo\": \"1.3.14.3.2.26\"," +
                               " \"SAD\": \"" + sad + "\"," +
                               " \"hash\": [\"" + hashBase64 + "\"]" +
                               "}";
               }
            else if( hashLength==32 )   //SHA-256
               {
               content_sig = "{"                   +
                               " \"credentialID\": \"" + credentialId + "\"," +
                               " \"signAlgo\": \"1.2.840.113549.1.1.11\"," +
                               " \"hashAlgo\": \"2.16.840.1.101.3.4.2.1\"," +
                               " \"SAD\": \"" + sad + "\"," +
                               " \"hash\": [\"" + hashBase64 + "\"]" +
                               "}";
               }
            else if( hashLength==64 )   //SHA-512
               {
               content_sig = "{"                   +
                               " \"credentialID\": \"" + credentialId + "\"," +
                               " \"signAlgo\": \"1.2.840.113549.1.1.13\"," +
                               " \"hashAlgo\": \"2.16.840.1.101.3.4.2.3\"," +
                               " \"SAD\": \"" + sad + "\"," +
                               " \"hash\": [\"" + hashBase64 + "\"]" +
                               "}";
               }

            StringContent content = new StringContent(content_sig, System.Text.Encoding.UTF8, "application/json");

            using (var taskPost = httpClient.PostAsync(requestUri, content))
               {

               // The parsed reply yields only its signatures array, which the caller receives as
               // is.
               if (taskPost.Result.IsSuccessStatusCode)
                  {
                  DataContractJsonSerializer jsonSerializer = 
                  new DataContractJsonSerializer(typeof(Signatures_SignHash_Response_IT));

                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Signatures_SignHash_Response_IT signatures_SignHash_Response = jsonSerializer.ReadObject(stream) as Signatures_SignHash_Response_IT;
                  stream.Dispose();
                  stream = null;
                  return signatures_SignHash_Response.signatures;
                  }
               
                  
               else
                  {
                  // Errore: mostra il messaggio di errore
                  string utf8Response = ReadResponseContentAsString(taskPost.Result).Result;
                  DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Error_Response_IT));
                  MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(utf8Response));
                  Error_Response_IT errorResponse = jsonSerializer.ReadObject(stream) as Error_Response_IT;
                  stream.Dispose();
                  stream = null;

                  FMessage popup_finestra = new FMessage(errorResponse.error_description, "Accepta");
                  popup_finestra.ShowDialog();
                  popup_finestra.Dispose();
                  return null;
                  }
               }
            }
         }


         /// <summary>
         /// Reads the body as a string. The content's declared charset
         /// decides how the bytes are decoded.
         /// </summary>
         private System.Threading.Tasks.Task<string> ReadResponseContentAsString(HttpResponseMessage response)
            {
               // The task is returned without awaiting it, and every caller in this class blocks
               // on its Result.
               return response.Content.ReadAsStringAsync();
            }

      }

}
