/*
 * Wraps a remote signing service's JSON-over-HTTP API for a desktop app. Each public method builds
 * a request body by string concatenation, posts it to BASE_URL plus a fixed path, blocks until the
 * reply arrives, and parses it with DataContractJsonSerializer. The methods' inputs and outputs
 * link together: Credentials_List yields credential IDs, Credentials_Info and Credentials_SendOTP
 * act on one ID, Credentials_Authorize trades a PIN and OTP for a SAD string, Sign_Hash takes that
 * SAD, and Credentials_ExtendTransactions returns a new one. Service errors are shown in a modal
 * FMessage dialog and reported to the caller as null or false. The constructor and
 * LoadProxySettings change process-wide networking state rather than per-instance state.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Windows.Forms;
using System.Security.Authentication;

namespace EasySign
{
    /// <summary>
    /// Each method creates and disposes its own HttpClient, so an instance holds no connection
    /// between calls; only the two fields below persist.
    /// </summary>
    public class CSC_API_Client
    {
        /// <summary>
        /// Proxy built by LoadProxySettings. It stays null until that method finds a non-empty
        /// proxy host, and it is also installed as WebRequest.DefaultWebProxy.
        /// </summary>
        private System.Net.WebProxy webProxy;
        /// <summary>
        /// Read once per instance from application settings. Endpoint paths are appended by plain
        /// concatenation, so the setting must end with a slash: a base ending in "/v1/" plus
        /// "credentials/list" gives ".../v1/credentials/list", while without the slash the segments
        /// run together.
        /// </summary>
        private readonly string BASE_URL = EasySign.Properties.Settings.Default.CSC_API_Base_URL;

        /// <summary>
        /// The constructor changes global state, not instance state.
        /// </summary>
        public CSC_API_Client()
        {
            // Assigns the process-wide protocol set and replaces any earlier value, so creating
            // any instance limits every later ServicePointManager-based connection in the process
            // to TLS 1.1 or 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns the credential IDs registered for a phone number. It returns null after showing
        /// the service's error_description, or returns null silently when the reply cannot be
        /// parsed.
        /// </summary>
        public String[] Credentials_List(string Mobile_Phone)
        {
            Task<string> task;
            string data;
            string responseBody;
            // Starts null so the finally block can tell whether a stream was ever created.
            MemoryStream jsonMemoryStream = null;
            Credentials_List_Response Credentials_List_Response;
            Error_Response errorResponse;
            FMessage fmessage;

            //URL-ul
            String url = BASE_URL + "credentials/list";

            //Se apeleaza in HttpClient, care stie ce proxy-uri sa foloseasca
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> httpResponseMessage;
                HttpContent httpBodyContent;
                // The phone number goes out unescaped as the userID field.
                data = "{ \"userID\": \"" + Mobile_Phone + "\"}";
                httpBodyContent = new StringContent(data, Encoding.UTF8, "application/json");
                using (httpResponseMessage = httpClient.PostAsync(url, httpBodyContent))
                {
                    //Trebuie deserializate un raspuns de exceptie si un raspuns valid
                    DataContractJsonSerializer jsonSerializerCredList = new DataContractJsonSerializer(typeof(Credentials_List_Response));
                    //Raspunsul in format json
                    task = this.ReadResponseContentAsString(httpResponseMessage.Result);
                    // Blocking on .Result makes the call synchronous. A failed request throws
                    // here, outside the try below, so transport errors reach the caller as
                    // exceptions rather than as a null return.
                    responseBody = task.Result;
                    //Conversia in raspunssuri de tip json
                    try
                    {
                        // Encoding.Unicode produces UTF-16 bytes. The serializer's JSON reader
                        // detects that encoding, so the string round-trips without a declared
                        // charset.
                        jsonMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody));
                        // as yields null for an object of another type. A null here makes the next
                        // line throw, and the catch turns that into a null return.
                        Credentials_List_Response = jsonSerializerCredList.ReadObject(jsonMemoryStream) as Credentials_List_Response;

                        //Raspunsul credentialIDs == null -> a aparut o eroare
                        if (Credentials_List_Response.credentialIDs == null)
                        {
                            //Se reseteaza pozitia MemoryStreemului
                            jsonMemoryStream.Position = 0;

                            //Se deserializeaza raspunsul de eroare
                            DataContractJsonSerializer jsonSerializerErrorResponse = new DataContractJsonSerializer(typeof(Error_Response));
                            // The first ReadObject consumed the stream, which is why the Position
                            // reset above is needed. The same body is reread against the error
                            // shape so that its error_description can be shown.
                            errorResponse = jsonSerializerErrorResponse.ReadObject(jsonMemoryStream) as Error_Response;

                            // The dialog is modal, so the method does not return until the user
                            // dismisses it.
                            using (fmessage = new FMessage(errorResponse.error_description + "!", "Accepta"))
                            {
                                fmessage.ShowDialog();
                            }

                            return (null);
                        }
                        else
                            return (Credentials_List_Response.credentialIDs);
                    }
                    catch
                    {
                        // Any exception during parsing is swallowed here and reported as null with
                        // no message shown. This includes a malformed error body or a null error
                        // object.
                        return (null);
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the return paths, so the
                        // stream is released whichever return fires.
                        try
                        {
                            if (jsonMemoryStream != null)
                            {
                                jsonMemoryStream.Dispose();
                                jsonMemoryStream = null;
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches details for one credential, with certificate information requested. It returns
        /// null when the reply has no cert object or cannot be parsed, and unlike the other methods
        /// it shows no error dialog.
        /// </summary>
        public Credentials_Info_Response Credentials_Info(string credentialId)
        {
            //URL-ul
            String url = BASE_URL + "credentials/info";

            //Se apeleaza in HttpClient, care stie ce proxy-uri sa foloseasca
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> httpResponseMessage;
                //Stabilirea parametrilor
                string data = "{ \"credentialID\": \"" + credentialId + "\",\"certInfo\": \"true\"}";
                // certInfo is sent as the JSON string "true", not as a boolean literal, and
                // credentialId is inserted unescaped.
                HttpContent httpBodyContent = new StringContent(data, Encoding.UTF8, "application/json");
                MemoryStream jsonMemoryStream = null;

                // As in Credentials_List, a transport failure surfaces at .Result below, outside
                // the try, and propagates to the caller.
                using (httpResponseMessage = httpClient.PostAsync(url, httpBodyContent))
                {
                    //Trebuie deserializate un raspuns de exceptie si un raspuns valid
                    DataContractJsonSerializer jsonSerializerCredInfo = new DataContractJsonSerializer(typeof(Credentials_Info_Response));
                    //Raspunsul in format json
                    var task = this.ReadResponseContentAsString(httpResponseMessage.Result);
                    var responseBody = task.Result;

                    //Conversia in cont. Raspunsul poate sa fie si null daca apare o eroare
                    try
                    {
                        jsonMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody));
                        Credentials_Info_Response cont = jsonSerializerCredInfo.ReadObject(jsonMemoryStream) as Credentials_Info_Response;

                        // A reply without cert counts as failure. The body is not reread as an
                        // error here, so the user sees nothing.
                        if (cont.cert == null)
                        {
                            return (null);
                        }

                        return cont;
                    }
                    catch
                    {
                        return (null);
                    }
                    finally
                    {
                        try
                        {
                            if (jsonMemoryStream != null)
                            {
                                jsonMemoryStream.Dispose();
                                jsonMemoryStream = null;
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to send a one-time password for the credential. Success is judged by
        /// the HTTP status alone, and the body is read only on failure.
        /// </summary>
        public bool Credentials_SendOTP(string credentialId)
        {
            //URL-ul
            String url = BASE_URL + "credentials/sendOTP";

            //Se apeleaza in HttpClient, care stie ce proxy-uri sa foloseasca
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> httpResponseMessage;
                //Stabilirea parametrilor
                string data = "{ \"credentialID\": \"" + credentialId + "\"}";
                HttpContent httpBodyContent = new StringContent(data, Encoding.UTF8, "application/json");

                using (httpResponseMessage = httpClient.PostAsync(url, httpBodyContent))
                {
                    //Raspunsul Is Successful -> return true
                    if (httpResponseMessage.Result.IsSuccessStatusCode)
                    {
                        return (true);
                    }
                    else
                    {
                        //Raspunsul in format json
                        var responseBody = this.ReadResponseContentAsString(httpResponseMessage.Result).Result;

                        //Se deserializeaza raspunsul de eroare
                        DataContractJsonSerializer jsonSerializerErrorResponse = new DataContractJsonSerializer(typeof(Error_Response));
                        // This error path has no try/catch. A body that does not parse, or an
                        // error object that comes back null, throws to the caller instead of
                        // returning false.
                        MemoryStream jsonMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody));
                        Error_Response errorResponse = jsonSerializerErrorResponse.ReadObject(jsonMemoryStream) as Error_Response;

                        jsonMemoryStream.Dispose();
                        jsonMemoryStream = null;

                        //FMessage-ul
                        FMessage fmessage = new FMessage(errorResponse.error_description + "!", "Accepta");
                        // Dispose runs only after the modal dialog has closed.
                        fmessage.ShowDialog();
                        fmessage.Dispose();

                        return (false);
                    }
                }
            }
        }

        /// <summary>
        /// Exchanges a PIN and OTP for a SAD string covering hash_number signatures. It returns
        /// null after showing the service's error_description, or returns null silently on a parse
        /// failure.
        /// </summary>
        public string Credentials_Authorize(string credentialId, string pin, string otp, string hash, int hash_number)
        {
            //URL-ul
            String url = BASE_URL + "credentials/authorize";
            // Declared outside the HttpClient block but used the same way as in the other methods:
            // it is created in the try and released in the finally.
            MemoryStream jsonMemoryStream = null;

            //Se apeleaza in HttpClient, care stie ce proxy-uri sa foloseasca
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> httpResponseMessage;
                //Stabilirea parametrilor
                string data = "{ \"credentialID\": \"" + credentialId + "\", \"numSignatures\": \"" + hash_number + "\", \"hash\": [" + hash + "], \"PIN\": \"" + JsonEscape(pin) + "\", \"OTP\": \"" + otp + "\"  }";
                // hash is placed between brackets as-is, so the caller must pass already-quoted,
                // comma-separated JSON strings, such as "a","b" for two hashes. numSignatures goes
                // out as a quoted string, and only the PIN passes through JsonEscape.
                HttpContent httpBodyContent = new StringContent(data, Encoding.UTF8, "application/json");

                using (httpResponseMessage = httpClient.PostAsync(url, httpBodyContent))
                {
                    //Trebuie deserializate un raspuns de exceptie si un raspuns valid
                    DataContractJsonSerializer jsonSerializerCredAutho = new DataContractJsonSerializer(typeof(Credentials_Authorize_Response));
                    //Raspunsul in format json
                    var task = this.ReadResponseContentAsString(httpResponseMessage.Result);
                    var responseBody = task.Result;

                    //Conversia in authorizeResponse. Raspunsul poate sa fie si null daca apare o eroare

                    try
                    {
                        jsonMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody));
                        // A null result here throws on the SAD check, and the catch maps that to
                        // null.
                        Credentials_Authorize_Response authorizeResponse = jsonSerializerCredAutho.ReadObject(jsonMemoryStream) as Credentials_Authorize_Response;

                        //Raspunsul SAD == null -> a aparut o eroare
                        if (authorizeResponse.SAD == null)
                        {
                            //Se reseteaza pozitia MemoryStreemului
                            jsonMemoryStream.Position = 0;

                            //Se deserializeaza raspunsul de eroare
                            DataContractJsonSerializer jsonSerializerErrorResponse = new DataContractJsonSerializer(typeof(Error_Response));
                            // Rereads the same bytes, after the Position reset, as an error object
                            // to get error_description.
                            Error_Response errorResponse = jsonSerializerErrorResponse.ReadObject(jsonMemoryStream) as Error_Response;

                            using (FMessage fmessage = new FMessage(errorResponse.error_description + "!", "Accepta"))
                            {
                                fmessage.ShowDialog();
                            }

                            return (null);
                        }
                        return (authorizeResponse.SAD);
                    }
                    catch
                    {
                        return (null);
                    }
                    finally
                    {
                        try
                        {
                            if (jsonMemoryStream != null)
                            {
                                jsonMemoryStream.Dispose();
                                jsonMemoryStream = null;
                            }
                        }
                        catch { }
                    }

                }
            }
        }

        /// <summary>
        /// Requests a signature over one hash using a SAD from Credentials_Authorize. The hash
        /// length in bytes selects the signAlgo and hashAlgo identifier pair sent with it.
        /// </summary>
        public string[] Sign_Hash(string credentialId, string sad, string hash, int hashLength)
        {
            //URL-ul
            String url = BASE_URL + "signatures/signHash";

            //Se apeleaza in HttpClient, care stie ce proxy-uri sa foloseasca
            using (HttpClient httpClient = new HttpClient())
            {
                //Stabilirea parametrilor
                string data = "";
                Task<HttpResponseMessage> httpResponseMessage;

                // The four length checks are independent ifs on distinct values, so at most one of
                // them assigns data; for example, hashLength 32 matches only the second. In each
                // case the hash is quoted and sent as the only element of the hash array.
                if (hashLength == 20)
                {
                    data = "{ \"credentialID\": \"" + credentialId + "\", \"signAlgo\": \"1.3.14.3.2.29\", \"hashAlgo\": \"1.3.14.3.2.26\", \"signAlgoParams\": \"\", \"SAD\": \"" + sad + "\", \"hash\": [\"" + hash + "\"]}";
                }

                if (hashLength == 32)
                {
                    data = "{ \"credentialID\": \"" + credentialId + "\", \"signAlgo\": \"1.2.840.113549.1.1.11\", \"hashAlgo\": \"2.16.840.1.101.3.4.2.1\", \"signAlgoParams\": \"\", \"SAD\": \"" + sad + "\", \"hash\": [\"" + hash + "\"]}";
                }

                if (hashLength == 36)
                {
                    data = "{ \"credentialID\": \"" + credentialId + "\", \"signAlgo\": \"1.2.840.113549.1.1.1\", \"hashAlgo\": \"1.3.6.1.4.1.2706.2.4.1.1\", \"signAlgoParams\": \"\", \"SAD\": \"" + sad + "\", \"hash\": [\"" + hash + "\"]}";
                }

                if (hashLength == 64)
                {
                    data = "{ \"credentialID\": \"" + credentialId + "\", \"signAlgo\": \"1.2.840.113549.1.1.13\", \"hashAlgo\": \"2.16.840.1.101.3.4.2.3\", \"signAlgoParams\": \"\", \"SAD\": \"" + sad + "\", \"hash\": [\"" + hash + "\"]}";
                }

                HttpContent httpBodyContent = new StringContent(data, Encoding.UTF8, "application/json");
                MemoryStream jsonMemoryStream = null;

                // The reply handling below follows the same pattern as Credentials_Authorize:
                // parse the success shape, reread it as an error if signatures is missing, and
                // catch anything else as null.
                using (httpResponseMessage = httpClient.PostAsync(url, httpBodyContent))
                {
                    //Trebuie deserializat raspunsul valid
                    DataContractJsonSerializer jsonSerializerSignHash = new DataContractJsonSerializer(typeof(Signatures_SignHash_Response));
                    //Raspunsul in format json
                    var task = this.ReadResponseContentAsString(httpResponseMessage.Result);
                    var responseBody = task.Result;

                    //Conversia in signatures_signHash_response. Raspunsul poate sa fie si null daca apare o eroare
                    try
                    {
                        jsonMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody));
                        Signatures_SignHash_Response signatures_signHash_response = jsonSerializerSignHash.ReadObject(jsonMemoryStream) as Signatures_SignHash_Response;

                        //Raspunsul signatures == null -> a aparut o eroare
                        if (signatures_signHash_response.signatures == null)
                        {
                            //Se reseteaza pozitia MemoryStreemului
                            jsonMemoryStream.Position = 0;

                            //Se deserializeaza raspunsul de eroare
                            DataContractJsonSerializer jsonSerializerErrorResponse = new DataContractJsonSerializer(typeof(Error_Response));
                            // Reached only when signatures is null; the reset position lets the
                            // error shape be read from the start.
                            Error_Response errorResponse = jsonSerializerErrorResponse.ReadObject(jsonMemoryStream) as Error_Response;

                            using (FMessage fmessage = new FMessage(errorResponse.error_description + "!", "Accepta"))
                            {
                                fmessage.ShowDialog();
                            }

                            return (null);
                        }
                        // Returns the service's signatures array unchanged.
                        return (signatures_signHash_response.signatures);
                    }
                    catch
                    {
                        return (null);
                    }
                    finally
                    {
                        try
                        {
                            if (jsonMemoryStream != null)
                            {
                                jsonMemoryStream.Dispose();
                                jsonMemoryStream = null;
                            }
                        }
                        catch { }
                    }

                }
            }
        }

        /// <summary>
        /// Posts the current SAD and returns the SAD the service sends back. It returns null after
        /// an error dialog or on a parse failure.
        /// </summary>
        public string Credentials_ExtendTransactions(string credentialId, string currentSAD)
        {
            //URL-ul
            String url = BASE_URL + "credentials/extendTransaction";

            //Se apeleaza in HttpClient, care stie ce proxy-uri sa foloseasca
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> httpResponseMessage;
                //Stabilirea parametrilor
                string data = "{ \"credentialID\": \"" + credentialId + "\",\"SAD\": \"" + currentSAD + "\"}";
                HttpContent httpBodyContent = new StringContent(data, Encoding.UTF8, "application/json");
                MemoryStream jsonMemoryStream = null;

                using (httpResponseMessage = httpClient.PostAsync(url, httpBodyContent))
                {
                    //Trebuie deserializat raspunsul valid
                    DataContractJsonSerializer jsonSerializerExtendTransaction = new DataContractJsonSerializer(typeof(Credentials_ExtendTransaction_Response));
                    //Raspunsul in format json
                    var task = this.ReadResponseContentAsString(httpResponseMessage.Result);
                    var responseBody = task.Result;

                    //Conversia in extendsTransaction_response. Raspunsul poate sa fie si null daca apare o eroare
                    try
                    {
                        jsonMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(responseBody));
                        // The check after this call also tests the object itself for null, so a
                        // reply of another shape takes the error-dialog path instead of going
                        // straight to the catch.
                        Credentials_ExtendTransaction_Response extendsTransaction_response = jsonSerializerExtendTransaction.ReadObject(jsonMemoryStream) as Credentials_ExtendTransaction_Response;

                        //Raspunsul SAD == null -> a aparut o eroare
                        if ((extendsTransaction_response == null) || (extendsTransaction_response.SAD == null))
                        {
                            //Se reseteaza pozitia MemoryStreemului
                            jsonMemoryStream.Position = 0;

                            //Se deserializeaza raspunsul de eroare
                            DataContractJsonSerializer jsonSerializerErrorResponse = new DataContractJsonSerializer(typeof(Error_Response));
                            // If the error body does not parse either, the null error object
                            // throws on the next line and the catch returns null without a dialog.
                            Error_Response errorResponse = jsonSerializerErrorResponse.ReadObject(jsonMemoryStream) as Error_Response;

                            using (FMessage fmessage = new FMessage(errorResponse.error_description + "!", "Accepta"))
                            {
                                fmessage.ShowDialog();
                            }

                            return (null);
                        }
                        return (extendsTransaction_response.SAD);
                    }
                    catch
                    {
                        return (null);
                    }
                    finally
                    {
                        try
                        {
                            if (jsonMemoryStream != null)
                            {
                                jsonMemoryStream.Dispose();
                                jsonMemoryStream = null;
                            }
                        }
                        catch { }
                    }

                }
            }
        }

        /// <summary>
        /// Reads the body as a string, decoded using the charset in the response headers.
        /// </summary>
        private Task<string> ReadResponseContentAsString(HttpResponseMessage response)
        {
            // Callers take .Result on this task, which blocks the calling thread until the whole
            // body has been read.
            return response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Escapes backslashes first, then quotes: the input a"b\ becomes a\"b\\. Reversing the
        /// order would double the backslash added before the quote, giving a\\"b, which ends the
        /// JSON string early. Null is returned as null, and concatenating null into the body yields
        /// an empty PIN value.
        /// </summary>
        private static string JsonEscape(string value)
        {
            if (value == null)
                return value;

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Chooses a proxy from settings: none for a direct connection, the operating system's
        /// proxy when importing is enabled, and otherwise the manually entered IP and port. A
        /// result with a host replaces WebRequest.DefaultWebProxy for the whole process.
        /// </summary>
        private void LoadProxySettings()
        {
            string proxyUrl = "";
            string proxyPort = "";
            string proxyUsername = "";
            string proxyPassword = "";

            if (!EasySign.Properties.Settings.Default.Direct_Internet_Connection_No_Proxy)
            {
                // The setting is a string compared case-sensitively, so only exactly "true"
                // selects the system proxy.
                if (EasySign.Properties.Settings.Default.Import_SO_Internet_Connection_Settings.Equals("true"))
                {
                    // GetProxy returns the probe URI itself when no proxy applies to it. The host
                    // comparison below detects this case and clears both values.
                    proxyUrl = (WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.dradavel.ro"))).Host;
                    proxyPort = (WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.dradavel.ro"))).Port.ToString();

                    if (proxyUrl.Equals("www.dradavel.ro"))
                    {
                        proxyUrl = "";
                        proxyPort = "";
                    }
                }
                else
                {
                    proxyUrl = EasySign.Properties.Settings.Default.Proxy_IP;
                    proxyPort = EasySign.Properties.Settings.Default.Proxy_Port;
                }

                // The username and password are read in both modes, system or manual.
                proxyUsername = EasySign.Properties.Settings.Default.Proxy_Username;
                proxyPassword = EasySign.Properties.Settings.Default.Proxy_Password;
            }

            // An empty host leaves both webProxy and the default proxy unchanged. This happens in
            // direct mode, when the system bypasses the proxy, or when the manual IP is empty.
            if (proxyUrl != "")
            {
                // int.Parse throws FormatException when the port setting is not a number, for
                // example an empty manual port next to a filled-in IP.
                webProxy = new System.Net.WebProxy(proxyUrl, int.Parse(proxyPort));

                if (proxyUsername == "")
                {
                    // With no username, the proxy authenticates as the logged-on user; otherwise
                    // the stored name and password are sent.
                    webProxy.UseDefaultCredentials = true;
                }
                else
                {
                    webProxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                }

                WebRequest.DefaultWebProxy = webProxy;
            }
        }
    }
}
