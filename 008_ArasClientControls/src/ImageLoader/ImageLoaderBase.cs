/*
 * Downloads image URLs with the current Windows credentials into a process-wide cache keyed by the
 * URL text, then calls the subclass's AssignImages, which reads the results through GetImage. When
 * every URL is already cached, or there is no control with a window handle, fetching and assigning
 * run on the calling thread. Otherwise the loader is registered with ImageLoaderManager, the fetch
 * runs on the thread pool, and AssignImages is marshalled to the control's thread unless Break
 * dropped the loader first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    /// <summary>
    /// Loads each image URL once into a process-wide cache (relative URLs against
    /// InternalUtils.ApplicationBaseUri), then runs AssignImages on the control's UI thread.
    /// Already cached images, or a control without a window yet, are assigned at once.
    /// </summary>
    public abstract class ImageLoaderBase
    {
        /// <summary>
        /// A failed download is stored as null, so that URL counts as cached and is not tried
        /// again, and GetImage returns null for it.
        /// </summary>
        private static readonly Dictionary<string, Image> cache = new Dictionary<string, Image>();
        internal readonly Control invokeControl;
        private readonly string[] imageUrls;

        protected ImageLoaderBase(Control invokeControl, string[] imageUrls)
        {
            this.invokeControl = invokeControl;
            this.imageUrls = imageUrls;
        }

        protected ImageLoaderBase(Control invokeControl, string imageUrl)
            : this(invokeControl, new string[] { imageUrl })
        {
        }

        public abstract void AssignImages();

        public virtual void LoadImages()
        {
            bool cached = true;
            lock (cache)
            {
                foreach (string url in imageUrls)
                    cached &= url == null || cache.ContainsKey(url);
            }
            if (cached || invokeControl == null || !invokeControl.IsHandleCreated)
            {
                Fetch();
                AssignImages();
                return;
            }
            ImageLoaderManager.Add(this);
            ThreadPool.QueueUserWorkItem(delegate
            {
                Fetch();
                // False when Break removed this loader during the fetch; the images stay cached,
                // but AssignImages is not called.
                if (!ImageLoaderManager.Remove(this))
                    return;
                try
                {
                    invokeControl.BeginInvoke((MethodInvoker)AssignImages);
                }
                catch (InvalidOperationException)
                {
                    // the window went away meanwhile
                }
            });
        }

        private void Fetch()
        {
            foreach (string url in imageUrls)
            {
                if (url == null)
                    continue;
                lock (cache)
                {
                    // The lock is released before Download, so other loaders can read and fill the
                    // cache while this one waits on the network.
                    if (cache.ContainsKey(url))
                        continue;
                }
                Image image = Download(url);
                lock (cache)
                {
                    cache[url] = image;
                }
            }
        }

        private static Image Download(string url)
        {
            try
            {
                // An absolute url replaces the base; a relative one such as "icons/up.gif"
                // resolves against ApplicationBaseUri.
                Uri uri = new Uri(InternalUtils.ApplicationBaseUri, url);
                WebRequest request = WebRequest.Create(uri);
                request.Credentials = CredentialCache.DefaultCredentials;
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // Image.FromStream needs its stream for as long as the image lives, so the
                    // response is copied into memory, decoded, and copied again into a new Bitmap
                    // that depends on no stream.
                    MemoryStream copy = new MemoryStream();
                    stream.CopyTo(copy);
                    copy.Position = 0;
                    using (Image image = Image.FromStream(copy))
                        return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The cached image of the URL, or null when it is not loaded or failed to load.</summary>
        public static Image GetImage(string url)
        {
            Image image;
            lock (cache)
            {
                return url != null && cache.TryGetValue(url, out image) ? image : null;
            }
        }
    }

    /// <summary>Keeps the loads in flight, so that a control going away drops those aimed at it.</summary>
    public static class ImageLoaderManager
    {
        private static readonly List<ImageLoaderBase> pending = new List<ImageLoaderBase>();

        internal static void Add(ImageLoaderBase loader)
        {
            lock (pending)
                pending.Add(loader);
        }

        internal static bool Remove(ImageLoaderBase loader)
        {
            lock (pending)
                return pending.Remove(loader);
        }

        /// <summary>
        /// Drops every pending loader aimed at the control; their fetches still finish and fill the
        /// cache, but none of them reaches the control.
        /// </summary>
        public static void Break(Control control)
        {
            lock (pending)
                pending.RemoveAll(loader => loader.invokeControl == control);
        }
    }
}
