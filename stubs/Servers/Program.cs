// Stand-in for the remote services EasySign calls (update feed; later the time-stamp authority,
// test CA with CRL and OCSP, cloud signature API and renewal services). Listens on 127.0.0.1 only.
// Usage: Servers.exe <port> [latestVersion|-]; keys are kept in standin-data beside it. Each service is a part of StandInServer in its own file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Servers
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var server = new StandInServer(int.Parse(args[0]), args.Length > 1 && args[1] != "-" ? args[1] : null,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-data"));
            server.Start();
            Console.WriteLine("Listening on " + server.BaseUrl);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }

    public partial class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, Func<HttpListenerRequest, byte[], Reply>> routes = new Dictionary<string, Func<HttpListenerRequest, byte[], Reply>>();
        public string BaseUrl { get; }
        public string LatestVersion { get; set; }

        public class Reply
        {
            public int Status = 200;
            public string ContentType = "application/octet-stream";
            public byte[] Body = new byte[0];
            public static Reply Text(string text, string type) => new Reply { ContentType = type, Body = Encoding.UTF8.GetBytes(text) };
        }

        /// <param name="dataFolder">where the test CA and the services keep their keys between starts (null: nowhere)</param>
        public StandInServer(int port, string latestVersion, string dataFolder = null)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            LatestVersion = latestVersion;
            listener.Prefixes.Add(BaseUrl);
            routes["/release.xml"] = ReleaseFeed;
            Ca = new TestCa(BaseUrl, dataFolder);
            DataFolder = dataFolder;
            AddTimeStampRoutes();
            AddCaRoutes();
            AddCloudSignatureRoutes();
            AddRenewalRoutes();
        }

        /// <summary>Where the services keep their keys between starts (null: nowhere).</summary>
        public string DataFolder { get; }

        /// <summary>The test CA whose certificates name this server's CRL and OCSP addresses.</summary>
        public TestCa Ca { get; }

        partial void AddTimeStampRoutes();
        partial void AddCaRoutes();
        partial void AddCloudSignatureRoutes();
        partial void AddRenewalRoutes();

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop() => listener.Close();

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(ar); } catch (Exception) { return; }
            listener.BeginGetContext(OnRequest, null);
            Reply reply;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream()) { context.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                Func<HttpListenerRequest, byte[], Reply> route;
                reply = routes.TryGetValue(context.Request.Url.AbsolutePath, out route) ? route(context.Request, body) : new Reply { Status = 404 };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                reply = new Reply { Status = 500 };
            }
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = reply.Body.Length;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }

        /// <summary>The update feed: announces LatestVersion; there is no feed when none is set.</summary>
        private Reply ReleaseFeed(HttpListenerRequest request, byte[] body)
        {
            if (LatestVersion == null)
                return new Reply { Status = 404 };
            string item = "<item><version>" + LatestVersion + "</version><url>" + BaseUrl + "EasySign-" + LatestVersion + ".msi</url>" +
                "<changelog>" + BaseUrl + "changelog.html</changelog><mandatory>false</mandatory></item>";
            return Reply.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + item, "text/xml");
        }
    }
}
