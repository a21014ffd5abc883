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
        /// <summary>Answers one request on 127.0.0.1 with the reply and keeps what arrived.</summary>
        class Server
        {
            public string Url, Cookie, ContentType, Body;
            readonly Task task;

            public Server(byte[] reply, bool chunked)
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
                    HttpListenerContext context = listener.GetContext();
                    MemoryStream body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    Body = Latin1(body.ToArray());
                    Cookie = context.Request.Headers["Cookie"];
                    ContentType = context.Request.ContentType;
                    context.Response.SendChunked = chunked;
                    if (!chunked)
                        context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    listener.Close();
                });
            }

            public void Wait() { Assert.True(task.Wait(20000)); }
        }

        static string Latin1(byte[] bytes) { return Encoding.GetEncoding(28591).GetString(bytes); }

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

            // A chunked reply has no Content-Length, so the byte count differs: the file is removed.
            server = new Server(new byte[100], true);
            Assert.Throws<IOException>(() => FileDownload.DownloadFile(new Uri(server.Url + "f"), path, null, null));
            server.Wait();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void U2_MultipartUploadArrivesWholeWithTheCookie()
        {
            string one = TempFile(50000), two = TempFile(10);
            Server server = new Server(Encoding.UTF8.GetBytes("stored"), false);
            Hashtable files = new Hashtable();
            files["one"] = one;
            files["two"] = two;
            string reply = new FileUpload(new Uri(server.Url + "up")).UploadFiles(files,
                new List<IClientData> { new CookieClientData("sid", "abc") });
            server.Wait();
            Assert.Equal("stored", reply);
            Assert.Equal("sid=abc", server.Cookie);
            string boundary = "--" + server.ContentType.Substring(server.ContentType.IndexOf("boundary=") + 9);
            Assert.Contains("name=\"one\"; filename=\"" + one + "\"\r\n\r\n" + Latin1(File.ReadAllBytes(one)) + "\r\n" + boundary, server.Body);
            Assert.Contains("name=\"two\"; filename=\"" + two + "\"\r\n\r\n" + Latin1(File.ReadAllBytes(two)) + "\r\n" + boundary, server.Body);
            Assert.EndsWith(boundary + "--\r\n", server.Body);
        }

        [Fact]
        public void U3_RawUploadSendsTheFileAsTheBody()
        {
            string path = TempFile(30000);
            Server server = new Server(new byte[0], false);
            new FileUpload(new Uri(server.Url + "up")).UploadFile(path, null, (ICredentials)null);
            server.Wait();
            Assert.Equal(Latin1(File.ReadAllBytes(path)), server.Body);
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
