/*
 * Builds HTTP requests and XML documents that authenticate as the current Windows user. Each
 * request gets its own empty cookie container, so, unlike ApplicationRequestProvider, no cookies
 * carry over from one request to the next.
 */
using System;
using System.Net;
using System.Xml;

namespace Aras.Net
{
    /// <summary>
    /// Creates requests and XML documents that sign in with the current Windows credentials.
    /// </summary>
    public static class WindowsAuthenticationHelper
    {
        public static HttpWebRequest CreateHttpWebRequest(Uri uri)
        {
            // The cast throws InvalidCastException for a URI whose scheme is not HTTP or HTTPS.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Credentials = CredentialCache.DefaultCredentials;
            request.CookieContainer = new CookieContainer();
            return request;
        }

        public static XmlDocument CreateXmlDocument()
        {
            XmlDocument doc = new XmlDocument();
            XmlUrlResolver resolver = new XmlUrlResolver();
            resolver.Credentials = CredentialCache.DefaultCredentials;
            doc.XmlResolver = resolver;
            return doc;
        }
    }
}
