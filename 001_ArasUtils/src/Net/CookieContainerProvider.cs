/*
 * Keeps one cookie container per scheme and authority in a locked process-wide dictionary, and
 * builds requests that carry the current Windows credentials and, for HTTP, that container. A
 * caller gets a provider for a URI from the factory and passes it to GetWebRequest, so requests to
 * one server share the cookies set by earlier responses.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Aras.Net
{
    /// <summary>Gives the cookies of the session a request belongs to.</summary>
    public interface ICookieContainerProvider
    {
        CookieContainer CookieContainer { get; }
    }

    /// <summary>One cookie container per server (scheme and authority), shared by every request to it.</summary>
    public static class CookieContainerProviderFactory
    {
        /// <summary>
        /// Entries are only added, never removed, so a container lives as long as the process.
        /// </summary>
        private static readonly Dictionary<string, ICookieContainerProvider> providers = new Dictionary<string, ICookieContainerProvider>();

        public static ICookieContainerProvider GetContextBasedCookieContainerProvider(Uri uri)
        {
            string key = uri.GetLeftPart(UriPartial.Authority);
            lock (providers)
            {
                ICookieContainerProvider provider;
                if (!providers.TryGetValue(key, out provider))
                    providers[key] = provider = new Provider();
                return provider;
            }
        }

        private class Provider : ICookieContainerProvider
        {
            private readonly CookieContainer cookies = new CookieContainer();

            public CookieContainer CookieContainer
            {
                get { return cookies; }
            }
        }
    }

    /// <summary>Creates the application's web requests: Windows credentials and the session's cookies.</summary>
    public class ApplicationRequestProvider
    {
        public static readonly ApplicationRequestProvider Instance = new ApplicationRequestProvider();

        public WebRequest GetWebRequest(Uri uri, ICookieContainerProvider cookieContainerProvider)
        {
            WebRequest request = WebRequest.Create(uri);
            request.Credentials = CredentialCache.DefaultCredentials;
            HttpWebRequest httpRequest = request as HttpWebRequest;
            // Non-HTTP requests, and a null provider, get no container, so no cookies are sent or
            // kept for them.
            if (httpRequest != null && cookieContainerProvider != null)
                httpRequest.CookieContainer = cookieContainerProvider.CookieContainer;
            return request;
        }
    }
}
