using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Aras.Utils;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        /// <summary>Answers count requests on 127.0.0.1 with the reply and keeps what arrived last.</summary>
        class Server
        {
            public string Url, Cookie, Body;
            readonly Task task;

            /// <summary>With cut, the reply stops 10 bytes short of its Content-Length; chunked, it has none.</summary>
            public Server(byte[] reply, bool cut, bool chunked = false, int count = 1)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
                free.Stop();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add(Url);
                listener.Start();
                task = Task.Run(delegate
                {
                    for (int i = 0; i < count; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        MemoryStream body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        Body = Latin1(body.ToArray());
                        Cookie = context.Request.Headers["Cookie"];
                        // Mono's listener answers a chunked request in chunks unless told not to, and
                        // closing it while it waits for a next request on the connection sends an extra reply.
                        context.Response.SendChunked = chunked;
                        context.Response.KeepAlive = false;
                        if (!chunked)
                            context.Response.ContentLength64 = reply.Length + (cut ? 10 : 0);
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        if (cut)
                            context.Response.Abort();
                        else
                            context.Response.Close();
                    }
                    listener.Close();
                });
            }

            public void Wait() { Assert.True(task.Wait(20000)); }
        }

        /// <summary>Takes one chunked request on 127.0.0.1 as it comes over the wire and answers "stored". Gives
        /// the request's head and its body read as a strict server reads it: up to the first empty chunk.
        /// (Mono's HttpListener reads on past an empty chunk, so it would not see a cut body.)</summary>
        static Task<string[]> ServeChunked(out string url)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            return Task.Run(delegate
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[65536];
                    string raw = "";
                    int count;
                    while (!raw.EndsWith("--\r\n\r\n0\r\n\r\n") && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                        raw += Latin1(buffer, count);
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 6\r\nConnection: close\r\n\r\nstored");
                    stream.Write(reply, 0, reply.Length);
                    listener.Stop();
                    int at = raw.IndexOf("\r\n\r\n") + 4, size;
                    string head = raw.Substring(0, at), body = "";
                    for (int end; (size = Convert.ToInt32(raw.Substring(at, (end = raw.IndexOf("\r\n", at)) - at), 16)) > 0; at = end + size + 4)
                        body += raw.Substring(end + 2, size);
                    return new[] { head, body };
                }
            });
        }

        static string Latin1(byte[] bytes, int count = -1) { return Encoding.GetEncoding(28591).GetString(bytes, 0, count < 0 ? bytes.Length : count); }

        static string TempFile(int size)
        {
            byte[] bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void U1_DownloadWritesTheFileAndSendsTheCookie()
        {
            string source = TempFile(70000), path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "f.bin");
            Server server = new Server(File.ReadAllBytes(source), false);
            FileDownload.DownloadFile(new Uri(server.Url + "f"), path,
                new List<IClientData> { new CookieClientData("sid", "abc") }, null);
            server.Wait();
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(path));
            Assert.Equal("sid=abc", server.Cookie);

            // A reply short of its Content-Length: the file is removed.
            server = new Server(File.ReadAllBytes(source), true);
            Assert.Throws<IOException>(() => FileDownload.DownloadFile(new Uri(server.Url + "f"), path, null, null));
            server.Wait();
            Assert.False(File.Exists(path));

            // A chunked reply, with no Content-Length: the file is kept whole.
            server = new Server(File.ReadAllBytes(source), false, true);
            FileDownload.DownloadFile(new Uri(server.Url + "f"), path, null, null);
            server.Wait();
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(path));
        }

        [Fact]
        public void U2_MultipartUploadArrivesWholeWithTheCookie()
        {
            string one = TempFile(50000), two = TempFile(10), url;
            Task<string[]> server = ServeChunked(out url);
            Hashtable files = new Hashtable();
            files["one"] = one;
            files["two"] = two;
            string reply = new FileUpload(new Uri(url + "up")).UploadFiles(files,
                new List<IClientData> { new CookieClientData("sid", "abc") });
            Assert.True(server.Wait(20000));
            string head = server.Result[0], body = server.Result[1];
            Assert.Equal("stored", reply);
            Assert.Contains("\r\nCookie: sid=abc\r\n", head);
            string boundary = "--" + head.Substring(head.IndexOf("boundary=") + 9).Split('\r')[0];
            Assert.Contains("name=\"one\"; filename=\"" + one + "\"\r\n\r\n" + Latin1(File.ReadAllBytes(one)) + "\r\n" + boundary, body);
            Assert.Contains("name=\"two\"; filename=\"" + two + "\"\r\n\r\n" + Latin1(File.ReadAllBytes(two)) + "\r\n" + boundary, body);
            Assert.EndsWith(boundary + "--\r\n", body);
        }

        [Fact]
        public void U3_RawUploadSendsTheFileAsTheBody()
        {
            string path = TempFile(30000);
            Server server = new Server(new byte[0], false);
            new FileUpload(new Uri(server.Url + "up")).UploadFile(path, null, (ICredentials)null);
            server.Wait();
            Assert.Equal(Latin1(File.ReadAllBytes(path)), server.Body);

            // Three in a row to one host, whose replies have a body: none waits for a connection
            // an earlier one still holds (two a host).
            server = new Server(Encoding.ASCII.GetBytes("stored"), false, false, 3);
            Task uploads = Task.Run(delegate
            {
                for (int i = 0; i < 3; i++)
                    new FileUpload(new Uri(server.Url + "up")).UploadFile(path, null, (ICredentials)null);
            });
            Assert.True(uploads.Wait(20000), "the third upload waits for a connection");
            server.Wait();
        }

        [Fact]
        public void U4_SizeAndChecksum()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            Assert.Equal(3, EasyFileInfo.GetFileSize(path));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", EasyFileInfo.GetFileChecksum(path));
        }
    }
}
