/*
 * Downloads a URL into a local file and uploads files over HTTP POST, either as a raw body or as a
 * multipart/form-data form. IClientData items carry extra request data: header items become
 * URL-encoded request headers on download and raw upload, or form fields in multipart uploads, and
 * cookie items go into a CookieContainer. A multipart upload computes its exact Content-Length
 * first, sends the form fields, and checks for a 401 before streaming the files. On a Negotiate or
 * NTLM challenge it aborts, builds a fresh authenticated request and resends everything once,
 * reading non-public HttpWebRequest members by reflection to decide how.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Authentication;
using Aras.Net;

namespace Aras.Utils
{
	#region FileDownload

	public static class FileDownload
    {
        /// <summary>
        /// Downloads uri to path, overwriting any existing file and creating missing directories;
        /// credentials are set on the request only when not null. Throws WebException when the
        /// server call fails and IOException when the byte count disagrees with Content-Length.
        /// </summary>
        public static void DownloadFile(Uri uri, string path, IList<IClientData> clientData, ICredentials credentials)
        {
            DownloadFile_implementation(uri, path, clientData, credentials);
        }

        private static void DownloadFile_implementation(Uri uri, string path, IList<IClientData> clientData, ICredentials cred)
        {
            HttpWebRequest webRequest = WindowsAuthenticationHelper.CreateHttpWebRequest(uri);
            // NoCacheNoStore sends every download to the server and keeps the body out of the
            // local cache.
            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // -1 is Timeout.Infinite, so the request waits indefinitely for the server's response.
            webRequest.Timeout = -1;
            if (cred != null)
            {
                webRequest.Credentials = cred;
            }
            // Applied after credentials; see SetRequestClientData for how header values are
            // encoded and where cookies go.
            SetRequestClientData(webRequest, clientData);
            WebResponse webResponse = null;
            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException e)
            {
                // A WebException that carries a response, such as a 404, reports the server's
                // status text; one without a response, such as a connection failure, reports its
                // own message. Either way the original is kept as the inner exception.
                string err_description = "Server Error: ";

                if (e.Response != null)
                {
                    err_description += ((HttpWebResponse)e.Response).StatusDescription;
                }
                else
                {
                    err_description += e.Message;
                }
                throw new WebException(err_description, e);
            }


            // The response stream is wrapped by bufRStream below and is closed when that wrapper
            // is disposed.
            Stream responseStream = webResponse.GetResponseStream();
            // A missing Content-Length gives -1, and the size check is then skipped.
            long responseSize = webResponse.ContentLength;

            long bytes_downloaded = 0;

            // DirectoryName is the target's parent folder; CreateDirectory makes the whole chain
            // and does nothing when it already exists.
            FileInfo destinationFI = new FileInfo(path);
            String destinationDir = destinationFI.DirectoryName;
            Directory.CreateDirectory(destinationDir);

            // FileMode.Create truncates any existing file at this path before writing.
            using (FileStream fileStream = new FileStream(destinationFI.FullName, FileMode.Create))
            {
                using (BufferedStream bufferedStream = new BufferedStream(fileStream))
                {
                    using (BufferedStream bufRStream = new BufferedStream(responseStream, 8 * 1024))
                    {
                        byte[] buffer = new byte[8 * 1024];
                        // Copies in 8 KB chunks until Read returns 0, the end of the response
                        // body, counting the bytes for the size check below.
                        while (true)
                        {
                            int bytes = bufRStream.Read(buffer, 0, 8 * 1024);

                            if (bytes == 0)
                                break;
                            bufferedStream.Write(buffer, 0, bytes);

                            bytes_downloaded += bytes;
                        }
                    }
                }
            }

            // Example: Content-Length 5000 with only 4096 bytes received gives a mismatch, so the
            // written file is deleted and IOException thrown; with responseSize -1 any length is
            // accepted.
            if (responseSize >= 0 && bytes_downloaded != responseSize)
            {
                if (File.Exists(destinationFI.FullName))
                {
                    File.Delete(destinationFI.FullName);
                }
                throw new IOException("Client Error: Downloaded and expected file size do not match.");
            }
        }


        /// <summary>
        /// A null list adds nothing. Each item is tested against both concrete types, and an item
        /// of any other IClientData type is skipped.
        /// </summary>
        private static void SetRequestClientData(HttpWebRequest request, IList<IClientData> clientData)
        {
            if (clientData != null)
            {
                foreach (IClientData item in clientData)
                {
                    HeaderClientData headerData = item as HeaderClientData;
                    CookieClientData cookieData = item as CookieClientData;
                    if (headerData != null)
                    {
                        // Header values are URL-encoded, so "a b" is sent as "a+b" and non-ASCII
                        // text as %XX UTF-8 escapes; a null or empty value gives a null or empty
                        // result and no header is added.
                        string encodedValue = HttpUtility.UrlEncode(headerData.Value);
                        if (!string.IsNullOrEmpty(encodedValue))
                        {
                            try
                            {
                                // Headers.Add throws ArgumentException for restricted or malformed
                                // headers; it is rethrown with the header name prepended to the
                                // message.
                                request.Headers.Add(headerData.Name, encodedValue);
                            }
                            catch (ArgumentException e)
                            {
                                throw new ArgumentException
                                ("Couldn't set header '" + headerData.Name + "'. " + e.Message);
                            }
                        }
                    }
                    // Precondition: request.CookieContainer is non-null here, since nothing in
                    // this method creates one. An ArgumentException from Add, such as for an
                    // invalid cookie name, is rethrown naming the cookie.
                    if (cookieData != null)
                    {
                        try
                        {
                            // The cookie has no domain of its own, so it takes the request's.
                            request.CookieContainer.Add(request.RequestUri, cookieData.Cookie);
                        }
                        catch (ArgumentException e)
                        {
                            throw new ArgumentException
                            ("Couldn't set cookie '" + cookieData.Name + "'. " + e.Message);
                        }
                    }
                }
            }
        }

    }
	#endregion


    #region BFileUpload
    
	/// <summary>
	/// Each instance is bound to one target URI that every upload method posts to; the Random and
	/// boundary helpers are static and shared across instances.
	/// </summary>
	public class FileUpload
    {
        private Uri uri;

        public FileUpload(Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Called after the form-field bytes are written and flushed. If the server has already
        /// answered, the response is read through the non-public _HttpResponse field rather than
        /// GetResponse, leaving the request stream open. When there is no response or the status is
        /// not 401, the outputs stay false and Anonymous.
        /// </summary>
        private static void CheckForNotAuthorized(
            HttpWebRequest httpWebRequest, out bool requiresAuthentication, out AuthenticationSchemes authenticationSchema)
        {
            requiresAuthentication = false;
            authenticationSchema = AuthenticationSchemes.Anonymous;

            if (httpWebRequest.HaveResponse)
            {
                FieldInfo theResponseField = typeof(HttpWebRequest).GetField("_HttpResponse", BindingFlags.Instance | BindingFlags.NonPublic);
                HttpWebResponse httpWebResponse = (HttpWebResponse)theResponseField.GetValue(httpWebRequest);

                requiresAuthentication = HttpStatusCode.Unauthorized == httpWebResponse.StatusCode;

                if (requiresAuthentication)
                {
                    string[] authHeaders = httpWebResponse.Headers.GetValues("WWW-Authenticate");

                    if (authHeaders == null || authHeaders.Length == 0)
                    {
                        throw new NotImplementedException("Doesn't support 401 with no WWW-Authenticate headers defined.");
                    }

                    // Only the first WWW-Authenticate value is examined, and it must equal
                    // "Negotiate" or "NTLM" exactly. A value carrying a token or any other scheme,
                    // such as Basic, reaches the default case and throws.
                    string authHeader = authHeaders[0];

                    switch (authHeader)
                    {
                        case "Negotiate":
                            authenticationSchema = AuthenticationSchemes.Negotiate;
                            break;
                        case "NTLM":
                            authenticationSchema = AuthenticationSchemes.Ntlm;
                            break;
                        default:
                            throw new NotImplementedException("WWW-Authenticate: " + authHeader + " is not supported");
                    }
                }
            }
        }

        #region Authentication helper methods

        /// <summary>
        /// Write buffering is off, so file bytes go straight to the network instead of memory; the
        /// framework therefore cannot replay the body after a 401, which is why UploadFiles detects
        /// the challenge and resends the body itself. ReadWriteTimeout is 300000 ms, five minutes
        /// per read or write, while Timeout -1 waits indefinitely for the response.
        /// </summary>
        private static HttpWebRequest CreateHttpWebRequestForFileUpload(Uri uri, string brline, int contentLength)
        {
            HttpWebRequest httpWebRequest = WindowsAuthenticationHelper.CreateHttpWebRequest(uri);
            httpWebRequest.AllowWriteStreamBuffering = false;
            httpWebRequest.Timeout = -1;
            httpWebRequest.ReadWriteTimeout = 300 * 1000;
            httpWebRequest.SendChunked = true;
            httpWebRequest.Method = WebRequestMethods.Http.Post;
            httpWebRequest.KeepAlive = true;
            httpWebRequest.ProtocolVersion = HttpVersion.Version11;
            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; MyIE2; .NET CLR 1.1.4322)";
            // brline carries two extra leading dashes: the header boundary drops them, and each
            // part line in the body is "--" plus the boundary, as multipart requires. Example: 27
            // dashes plus 14 characters make a 41-character brline and a 39-character boundary.
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + brline.Substring(2);
            // Set before anything is sent, so it must equal exactly the bytes UploadFiles later
            // writes.
            httpWebRequest.ContentLength = contentLength;
            return httpWebRequest;
        }

        /// <summary>
        /// Passes the failed request and its credentials to the framework's Negotiate module, then
        /// reads the non-public CurrentAuthenticationState.SecurityContext.IsKerberos from that
        /// same request by reflection. That flag chooses between the Kerberos and NTLM builders,
        /// which both return a new request; the failed request is only inspected.
        /// </summary>
        private static HttpWebRequest CreateNegotiateAuthenticatedHttpWebRequestForFileUpload(
            HttpWebRequest failedHttpWebRequest, Uri uri, string brline, int contentLength)
        {
            AuthenticationManager.Authenticate(AuthenticationSchemes.Negotiate.ToString(), failedHttpWebRequest, failedHttpWebRequest.Credentials);
            PropertyInfo currentAuthenticationState = typeof(HttpWebRequest).GetProperty("CurrentAuthenticationState", BindingFlags.Instance | BindingFlags.NonPublic);
            object currentAuthenticationStateValue = currentAuthenticationState.GetValue(failedHttpWebRequest, null);
            FieldInfo securityContextField = currentAuthenticationStateValue.GetType().GetField("SecurityContext", BindingFlags.Instance | BindingFlags.NonPublic);
            object securityContextValue = securityContextField.GetValue(currentAuthenticationStateValue);
            Type huhu = securityContextValue.GetType();
            PropertyInfo isKerberosProperty = huhu.GetProperty("IsKerberos", BindingFlags.Instance | BindingFlags.NonPublic);
            bool isKerberos = (bool)isKerberosProperty.GetValue(securityContextValue, null);

            if (isKerberos)
            {
                return CreateKerberosAuthenticatedHttpWebRequestForFileUpload(uri, brline, contentLength);
            }
            else
            {
                return CreateNtlmAuthenticatedHttpWebRequestForFileUpload(uri, brline, contentLength);
            }
        }

        private static HttpWebRequest CreateKerberosAuthenticatedHttpWebRequestForFileUpload(
            Uri uri, string brline, int contentLength)
        {
            return CreateKerberosOrNtlmAuthenticatedHttpWebRequestForFileUpload(true, uri, brline, contentLength);
        }

        private static HttpWebRequest CreateNtlmAuthenticatedHttpWebRequestForFileUpload(
            Uri uri, string brline, int contentLength)
        {
            return CreateKerberosOrNtlmAuthenticatedHttpWebRequestForFileUpload(false, uri, brline, contentLength);
        }

        /// <summary>
        /// Primes an authenticated connection: a HEAD request to the same URI lets the handshake
        /// finish without a body, and UnsafeAuthenticatedConnectionSharing lets the following POST
        /// reuse that connection.
        /// </summary>
        private static HttpWebRequest CreateKerberosOrNtlmAuthenticatedHttpWebRequestForFileUpload(
            bool isKerberos, Uri uri, string brline, int contentLength)
        {
            HttpWebRequest httpWebRequest = WindowsAuthenticationHelper.CreateHttpWebRequest(uri);
            httpWebRequest.PreAuthenticate = isKerberos; // Need PreAuthenticate when Kerberos authentication is used
            httpWebRequest.UnsafeAuthenticatedConnectionSharing = true;
            httpWebRequest.Method = WebRequestMethods.Http.Head;

            try
            {
                // The response is disposed at once; only the completed handshake on the connection
                // is needed.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                }
            }
            catch (WebException webException)
            {
                bool shouldRethrow = true;

                if (webException.Response != null)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)webException.Response;

                    if (HttpStatusCode.NotFound == httpWebResponse.StatusCode)
                    {
                        shouldRethrow = false;
                    }
                }

                // Ignore the exception only if Url wasn't found.
                // Rethrow any other WebExceptions at this point.
                if (shouldRethrow)
                {
                    throw;
                }
            }

            // A new POST request with the same settings as the first attempt; the two
            // authentication settings are repeated because they were set only on the HEAD request.
            httpWebRequest = CreateHttpWebRequestForFileUpload(uri, brline, contentLength);
            httpWebRequest.PreAuthenticate = isKerberos; // Need PreAuthenticate when Kerberos authentication is used
            httpWebRequest.UnsafeAuthenticatedConnectionSharing = true;

            return httpWebRequest;
        }

        #endregion

        /// <summary>
        /// Writes one full attempt. If the server answered 401 after the form fields, it returns
        /// with the out values set and the file parts are never sent; otherwise it streams every
        /// file and then the closing boundary.
        /// </summary>
        private static void UploadFiles(HttpWebRequest httpWebRequest,
             byte[] postDatabytes, Hashtable files, byte[] endLinebytes,
             out bool requiresAuthentication, out AuthenticationSchemes authenticationSchema)
        {
            using (Stream outStream = httpWebRequest.GetRequestStream())
            {
                // Send POST data. An empty write to a chunked stream ends the body under Mono.
                if (postDatabytes.Length > 0)
                    outStream.Write(postDatabytes, 0, postDatabytes.Length);
                outStream.Flush();


                // Checked after the form fields and before the files, so large file bodies are not
                // sent into a request the server has already rejected.
                CheckForNotAuthorized(httpWebRequest, out requiresAuthentication, out authenticationSchema);

                if (requiresAuthentication)
                {
                    return;
                }

                // Send files
                WriteFilesContentIntoStream(outStream, files);

                // The closing delimiter, brline followed by "--\r\n", ends the multipart body; its
                // length was counted in ContentLength.
                outStream.Write(endLinebytes, 0, endLinebytes.Length);
                outStream.Flush();
            }
        }

        /// <summary>
        /// Each entry's key is a FileInfo and its value the part header text built in UploadFiles.
        /// Per file it writes the header, the raw bytes, then CRLF, the 2 bytes added per file to
        /// ContentLength. Hashtable order is not fixed, but the total length is the same in any
        /// order.
        /// </summary>
        private static void WriteFilesContentIntoStream(Stream outStream, Hashtable files)
        {
            foreach (DictionaryEntry de in files)
            {
                byte[] daimableendbytes = Encoding.UTF8.GetBytes((string)de.Value);
                outStream.Write(daimableendbytes, 0, daimableendbytes.Length);
                outStream.Flush();
                FileInfo FI = (FileInfo)de.Key;
                // FileShare.ReadWrite lets the file be opened while another process still holds it
                // open for writing.
                using (Stream fis = new FileStream(FI.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] rdt_buffer = new byte[1024];
                    int rdt_count;
                    // Reads up to MAX_UPLOAD_BUFFER_SIZE (1024) bytes, the same size as
                    // rdt_buffer.
                    while ((rdt_count = fis.Read(rdt_buffer, 0, MAX_UPLOAD_BUFFER_SIZE)) != 0)
                    {
                        outStream.Write(rdt_buffer, 0, rdt_count);
                    }
                    outStream.Flush();
                    byte[] last_bytes = new byte[] { 13, 10 };
                    outStream.Write(last_bytes, 0, last_bytes.Length);
                }
            }
        }


        /// <summary>
        /// Number of random characters appended to the dash prefix of each boundary.
        /// </summary>
        private const int session_hash_len = 14;
        /// <summary>
        /// Each read builds a new random value, so a caller must read it once and reuse that value
        /// for the Content-Type header, every part and the end line.
        /// </summary>
        private static string BreakLine
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder("---------------------------", "---------------------------".Length + session_hash_len);
                for (int i = 0; i < session_hash_len; i++)
                {
                    // Appends characters drawn from symbols, all ASCII letters and digits, so the
                    // boundary needs no quoting in the Content-Type header.
                    stringBuilder.Append(symbols[(int)(rnd.NextDouble() * (symbols.Length - 1))]);
                }
                string retVal = stringBuilder.ToString();
                return retVal;
            }
        }

        /// <summary>
        /// Created once and shared by all instances and calls.
        /// </summary>
        private static Random rnd = new Random();
        private const string symbols = "qwertyuiopasdfghjklzxcvbnm1234567890" +
                                        "QWERTYUIOPASDFGHJKLZXCVBNM";

        /// <summary>
        /// Sends the file bytes as the whole POST body, with no multipart framing and no
        /// Content-Type set here. Only HeaderClientData items are used, added as URL-encoded
        /// headers with null or empty results skipped. A missing file throws IOException before the
        /// request stream is opened.
        /// </summary>
        public void UploadFile(string filePath, IList<IClientData> clientData, ICredentials credentials)
        {
            WebRequest webRequest = WindowsAuthenticationHelper.CreateHttpWebRequest(uri);
            webRequest.Method = "POST";
            webRequest.Timeout = -1;
            if (credentials != null)
            {
                webRequest.Credentials = credentials;
            }
            if (clientData != null)
            {
                foreach (IClientData item in clientData)
                {
                    HeaderClientData headerData = item as HeaderClientData;
                    if (headerData != null)
                    {
                        string encodedValue = HttpUtility.UrlEncode(headerData.Value);
                        if (!string.IsNullOrEmpty(encodedValue))
                        {
                            try
                            {
                                webRequest.Headers.Add(headerData.Name, encodedValue);
                            }
                            catch (ArgumentException e)
                            {
                                throw new ArgumentException
                                ("Couldn't set header '" + headerData.Name + "'. " + e.Message);
                            }
                        }
                    }
                }
            }
            FileInfo fs = new FileInfo(filePath);
            if (!File.Exists(fs.FullName))
            {
                throw new IOException("Client Error: File " + filePath + " does not exists.");
            }

            int bytes_uploaded = 0;
            using (var inStream = new FileStream(fs.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BufferedStream bufInStream = new BufferedStream(inStream))
                {
                    // The buffered wrapper writes to the request stream in blocks of up to 1024
                    // bytes; disposing it flushes the last bytes and closes the request stream,
                    // which has to happen before GetResponse below.
                    using (BufferedStream bufOutStream = new BufferedStream(webRequest.GetRequestStream(), MAX_UPLOAD_BUFFER_SIZE))
                    {
                        // - Get stream data
                        byte[] buffer = new byte[MAX_UPLOAD_BUFFER_SIZE];
                        while (true)
                        {
                            int bytes = bufInStream.Read(buffer, 0, MAX_UPLOAD_BUFFER_SIZE);
                            if (bytes == 0)
                            {
                                break;
                            }
                            bufOutStream.Write(buffer, 0, bytes);
                            bytes_uploaded += bytes;
                        }
                    }
                }
            }

            // - Get response
            try
            {
                // The response body is not read, and closing releases the connection; success
                // means only that no exception was thrown.
                webRequest.GetResponse().Close();
            }
            catch (WebException we)
            {
                // An HTTP error response is reported by its status description, with the original
                // as inner exception; a failure without a response, such as a connection error, is
                // rethrown unchanged.
                if (we.Response != null)
                {
                    string err_description = ((HttpWebResponse)we.Response).StatusDescription;
                    throw new WebException(err_description, we);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// One-file form: fileFieldName becomes the form field name and fileName the path. Returns
        /// the server's response body.
        /// </summary>
        public string UploadFile(string fileName, string fileFieldName, IList<IClientData> clientData)
        {
            Hashtable fileList = new Hashtable();
            fileList[fileFieldName] = fileName;
            return UploadFiles(fileList, clientData);
        }

        private const int MAX_UPLOAD_BUFFER_SIZE = 1024;
        /// <summary>
        /// Posts every file in fileList (keys are form field names, values are file paths) together
        /// with header items as form fields in one multipart/form-data request, and returns the
        /// response body as text. The full body length is computed before sending because
        /// Content-Length is fixed up front.
        /// </summary>
        public string UploadFiles(Hashtable fileList, IList<IClientData> clientData)
        {
            string brline = BreakLine;
            StringBuilder datastrTmp = new StringBuilder();
            string res = "";
            string endline = brline + "--\r\n";
            int ContentLength = 0;
            // Cookie items go with the request as cookies.
            CookieContainer cookies = new CookieContainer();

            // Inject the data fields in to the POST form using StringBuilder appending
            if (clientData != null)
            {
                foreach (IClientData item in clientData)
                {
                    HeaderClientData headerData = item as HeaderClientData;
                    if (item is CookieClientData)
                        cookies.Add(uri, ((CookieClientData)item).Cookie);
                    // Header items become form-field parts here, with the value written as-is:
                    // they are not HTTP headers and are not URL-encoded as in the other methods.
                    if (headerData != null)
                    {
                        datastrTmp.Append(brline);
                        datastrTmp.Append("\r\n");
                        datastrTmp.Append("Content-Disposition: form-data; name=\"");
                        datastrTmp.Append(headerData.Name);
                        datastrTmp.Append("\"\r\n\r\n");
                        datastrTmp.Append(headerData.Value);
                        datastrTmp.Append("\r\n");
                    }
                }
            }

            string postdataTmp = datastrTmp.ToString();
            // Content-Length needs the UTF-8 byte count, not the character count; any non-ASCII
            // value makes the two differ.
            byte[] postdatabytes = Encoding.UTF8.GetBytes(postdataTmp);
            // The length of the post data. I am going to use it for content length
            ContentLength = postdatabytes.Length;
            Hashtable infoTable = new Hashtable();

            // Retrieve File data, because we need its length before send type
            IEnumerator enumerableFilelist = fileList.Keys.GetEnumerator();
            while (enumerableFilelist.MoveNext())
            {
                // Keys and values must be strings, or these casts throw InvalidCastException.
                string fName = (string)fileList[(string)enumerableFilelist.Current];
                string fTag = (string)enumerableFilelist.Current;

                FileInfo fi = new FileInfo(fName);
                if (!File.Exists(fi.FullName))
                {
                    // A missing file is reported before any request is created.
                    throw new IOException("File " + fName + " does not exist");
                }

                string datastr = "";
                datastr = datastr + brline + "\r\n";
                // The filename attribute carries the full local path, not just the file name.
                datastr = datastr +
                    @"Content-Disposition: form-data; name=""" +
                    fTag +
                    @"""; filename=""" +
                    fi.FullName +
                    "\"" +
                    "\r\n";
                // The blank line ends the part headers; the file bytes follow directly.
                datastr = datastr + "\r\n";

                // Add the file info to the collection
                infoTable.Add(fi, datastr);
                // Save the formatted string
                byte[] datbytes = System.Text.Encoding.UTF8.GetBytes(datastr);
                // Adding the file content lenght plus the 2 last by \r\n
                ContentLength += datbytes.Length + (int)(fi.Length) + 2;
            }

            // Save the endLine
            byte[] endLinebytes = System.Text.Encoding.UTF8.GetBytes(endline);
            // Add the lenght to the content length size
            ContentLength += endLinebytes.Length;

            // Example: no form fields (0 bytes), one 100-byte file with a 120-byte part header,
            // and a 45-byte end line (a 41-character brline plus "--\r\n") give 0 + 120 + 100 + 2
            // + 45 = 267.
            var httpWebRequest = CreateHttpWebRequestForFileUpload(uri, brline, ContentLength);
            // The cookie container is attached here and again after re-authentication, since that
            // step builds a new request object.
            httpWebRequest.CookieContainer = cookies;
            bool requiresAuthentication;
            AuthenticationSchemes authenticationSchema;
            UploadFiles(httpWebRequest, postdatabytes, infoTable, endLinebytes,
                out requiresAuthentication, out authenticationSchema);

            // - Consider auth if needed
            if (requiresAuthentication)
            {
                // The first request is aborted, and the same postdatabytes and infoTable are
                // resent so ContentLength stays correct.
                httpWebRequest.Abort();
                switch (authenticationSchema)
                {
                    case AuthenticationSchemes.Negotiate:
                        // A Negotiate challenge inspects the failed request to pick Kerberos or
                        // NTLM; an NTLM challenge goes straight to the NTLM path.
                        httpWebRequest = CreateNegotiateAuthenticatedHttpWebRequestForFileUpload(httpWebRequest, uri, brline, ContentLength);
                        break;
                    case AuthenticationSchemes.Ntlm:
                        httpWebRequest = CreateNtlmAuthenticatedHttpWebRequestForFileUpload(uri, brline, ContentLength);
                        break;
                    default:
                        throw new NotImplementedException("Authentication Schema " + authenticationSchema + " is not supported");
                }
                httpWebRequest.CookieContainer = cookies;

                UploadFiles(httpWebRequest, postdatabytes, infoTable, endLinebytes,
                    out requiresAuthentication, out authenticationSchema);

                // A second 401 is not retried: only one re-authentication round is attempted.
                if (requiresAuthentication)
                {
                    throw new NotImplementedException("Double authentication is not implemented");
                }
            }

            // StreamReader detects the encoding from a byte-order mark and otherwise decodes as
            // UTF-8; disposing the reader also closes the response stream.
            Stream responseStream = httpWebRequest.GetResponse().GetResponseStream();
            using (StreamReader streamReader = new StreamReader(responseStream, true))
            {
                res = streamReader.ReadToEnd();
                return res;
            }
        }
    }
	#endregion
}
