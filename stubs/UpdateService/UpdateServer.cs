// Stand-in on 127.0.0.1 for two SOAP 1.1 services the update check calls (namespace http://vendor.example/Notifications):
// - the vendor's update-check service (reached through http_proxy): GetUpdateInfo answers, from the updates file it
//   reads, the <update> elements newer than core_version whose language was asked for (or that have none), as one
//   XML document in `content`, with a SHA-256 digest of it as `signature`. It is no licence server: the key is not checked.
// - the client service scripts/innovatorclient.asmx: StoreToVersionFile writes what it is sent to the version file.
// Usage: UpdateService <port> <updates.xml> <version-file.xml>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs.UpdateService
{
    public class UpdateServer : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://vendor.example/Notifications";
        readonly TcpListener listener;
        readonly string updatesFile, versionFile;

        public UpdateServer(int port, string updatesFile, string versionFile)
        {
            this.updatesFile = updatesFile;
            this.versionFile = versionFile;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public Uri Url
        {
            get { return new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port); }
        }

        static void Main(string[] args)
        {
            using (UpdateServer server = new UpdateServer(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                // request line and headers, then the body by Content-Length (answering Expect: 100-continue)
                List<byte> head = new List<byte>();
                while (head.Count < 4 || Encoding.ASCII.GetString(head.ToArray(), head.Count - 4, 4) != "\r\n\r\n")
                {
                    int b = stream.ReadByte();
                    if (b < 0) return;
                    head.Add((byte)b);
                }
                string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2))
                    .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
                string value;
                if (headers.TryGetValue("expect", out value) && value.StartsWith("100", StringComparison.Ordinal))
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                byte[] body = new byte[headers.TryGetValue("content-length", out value) ? int.Parse(value) : 0];
                for (int read = 0, n; read < body.Length; read += n)
                    if ((n = stream.Read(body, read, body.Length - read)) <= 0) return;

                string status = "200 OK";
                XElement answer;
                try
                {
                    XElement call = XDocument.Parse(Encoding.UTF8.GetString(body)).Root.Element(Soap + "Body").Elements().First();
                    Console.WriteLine(lines[0] + " -> " + call.Name.LocalName);
                    answer = call.Name == Ns + "GetUpdateInfo" ? GetUpdateInfo(call)
                        : call.Name == Ns + "StoreToVersionFile" ? StoreToVersionFile(call)
                        : null;
                    if (answer == null)
                        throw new NotSupportedException(call.Name.ToString());
                }
                catch (Exception e)
                {
                    status = "500 Internal Server Error";
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
                }
                byte[] reply = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", answer)).ToString(SaveOptions.DisableFormatting));
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
                    + reply.Length + "\r\nConnection: close\r\n\r\n"));
                Write(stream, reply);
            }
        }

        static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        XElement GetUpdateInfo(XElement call)
        {
            Version core = new Version((string)call.Element(Ns + "core_version"));
            List<string> languages = call.Elements(Ns + "languages").Elements(Ns + "string").Select(l => l.Value).ToList();
            string content = new XElement("updates", XDocument.Load(updatesFile).Root.Elements("update")
                .Where(u => new Version((string)u.Attribute("version")) > core
                    && (u.Attribute("language") == null || languages.Contains((string)u.Attribute("language")))))
                .ToString(SaveOptions.DisableFormatting);
            string signature;
            using (SHA256 sha = SHA256.Create())
                signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(content)));
            return new XElement(Ns + "GetUpdateInfoResponse", new XElement(Ns + "GetUpdateInfoResult",
                new XElement(Ns + "content", content), new XElement(Ns + "signature", signature)));
        }

        XElement StoreToVersionFile(XElement call)
        {
            lock (this)
                new XDocument(call).Save(versionFile);
            return new XElement(Ns + "StoreToVersionFileResponse");
        }
    }
}
