/*
 * Wraps one name/value pair as a Cookie with no domain or path set; the download and multipart
 * upload code add it to the request's cookie container for that request's URI.
 */
using System.Net;

namespace Aras.Utils
{
    public class CookieClientData : IClientData
    {
        private Cookie cookie;
        private string name;
        public CookieClientData(string name, string value)
        {
            this.name = name;
            cookie = new Cookie(name, value);
        }

        public Cookie Cookie
        {
            get { return cookie; }
        }
        public string Name
        {
            get { return name; }
        }
    }
}
