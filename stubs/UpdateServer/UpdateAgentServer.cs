// Stand-in for the update server (the "UpdateAgent" SOAP web service DCT's update check asks, and
// the download address of its files). It serves the files of one folder on 127.0.0.1: a file
// "*.vcx" is the language file (dated by its last write time), every other file a drive
// description package; a package's drive identification is read from "<file>.ident" next to it
// (the XML elements of the identification). It answers GetServiceVersion, GetPackageUpdateInfos
// and GetUpdateInfo (SOAP 1.1, document/literal) and hands out the files by GET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace UpdateServer
{
    public class UpdateAgentServer : IDisposable
    {
        private const string ServiceNamespace = "http://www.welvovia.com";
        private const string IdentificationExtension = ".ident";
        private const int ServiceVersion = 3;

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly Thread thread;
        private int requestCount;

        public UpdateAgentServer(string folder, int port)
        {
            this.folder = folder;
            Address = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(Address);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "UpdateAgentServer" };
            thread.Start();
        }

        /// <summary>
        /// The base address; the service is at ServiceAddress, the files below "files/".
        /// </summary>
        public string Address { get; private set; }

        public string ServiceAddress
        {
            get { return Address + "UpdateAgent.asmx"; }
        }

        /// <summary>
        /// Number of service requests answered so far.
        /// </summary>
        public int RequestCount
        {
            get { return requestCount; }
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    if (context.Request.HttpMethod == "GET")
                    {
                        SendFile(context);
                    }
                    else
                    {
                        Answer(context);
                    }
                }
                catch (Exception ex)
                {
                    Send(context.Response, 500, "text/plain", ex.Message);
                }
            }
        }

        private void SendFile(HttpListenerContext context)
        {
            string name = Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath));
            string path = Path.Combine(folder, name);
            if (!File.Exists(path))
            {
                Send(context.Response, 404, "text/plain", "not found");
                return;
            }
            byte[] content = File.ReadAllBytes(path);
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string action = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                reader.ReadToEnd();
            }
            Interlocked.Increment(ref requestCount);

            string result;
            switch (operation)
            {
                case "GetServiceVersion":
                    result = ServiceVersion.ToString(CultureInfo.InvariantCulture);
                    break;
                case "GetPackageUpdateInfos":
                    result = PackageUpdateInfo();
                    break;
                case "GetUpdateInfo":
                    result = string.Empty;
                    break;
                default:
                    Send(context.Response, 400, "text/plain", "unknown action " + action);
                    return;
            }

            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<" + operation + "Response xmlns=\"" + ServiceNamespace + "\">"
                + "<" + operation + "Result>" + result + "</" + operation + "Result>"
                + "</" + operation + "Response></s:Body></s:Envelope>";
            Send(context.Response, 200, "text/xml; charset=utf-8", body);
        }

        private string PackageUpdateInfo()
        {
            StringBuilder packages = new StringBuilder();
            string language = string.Empty;
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string path in files)
            {
                if (path.EndsWith(IdentificationExtension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string common = "<URL>" + SecurityElement.Escape(Address + "files/" + Uri.EscapeDataString(Path.GetFileName(path))) + "</URL>"
                    + "<SizeInBytes>" + new FileInfo(path).Length.ToString(CultureInfo.InvariantCulture) + "</SizeInBytes>";
                if (path.EndsWith(".vcx", StringComparison.OrdinalIgnoreCase))
                {
                    language = "<LangugageFile>" + common
                        + "<Date>" + XmlConvert.ToString(File.GetLastWriteTime(path), XmlDateTimeSerializationMode.RoundtripKind) + "</Date>"
                        + "</LangugageFile>";
                }
                else
                {
                    string identPath = path + IdentificationExtension;
                    string ident = File.Exists(identPath) ? File.ReadAllText(identPath) : string.Empty;
                    packages.Append("<SupportFile>" + common + "<FileInfo>" + ident + "</FileInfo></SupportFile>");
                }
            }
            return "<Packages>" + packages + "</Packages>" + language;
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] content = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
        }
    }
}
