using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The icons of alert types and filters, fetched from the server once and kept
    /// (IConnectionMaster.ImageCacheManager). GetAlert and GetFilter answer at once: the icon when it is
    /// here, else null while it is asked for; CachedImageAvailable says when one has arrived, so a window
    /// asks again. An icon the server could not give is asked for again on the next call.
    /// <para>On the wire: command "image" with kind ("alert" or "filter") and code; the answer is the
    /// image's bytes (PNG).</para>
    /// </summary>
    public class ImageCacheManager
    {
        private readonly ISendManager _sendManager;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();
        private readonly HashSet<string> _asked = new HashSet<string>();

        public ImageCacheManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// An icon has arrived; on the connection's thread.
        /// </summary>
        public event CachedImageAvailableHandler CachedImageAvailable;

        /// <summary>
        /// The icon of an alert type (e.g. "NHP"), or null until it has arrived.
        /// </summary>
        public Image GetAlert(string internalCode)
        {
            return Get("alert", internalCode);
        }

        /// <summary>
        /// The icon of a filter, named by its code or by its key in a config ("MinPrice"), or null until it
        /// has arrived.
        /// </summary>
        public Image GetFilter(string internalCode)
        {
            return Get("filter", internalCode);
        }

        private Image Get(string kind, string code)
        {
            if (string.IsNullOrEmpty(code))
                return null;
            string key = kind + "\n" + code;
            lock (_lock)
            {
                Image image;
                if (_images.TryGetValue(key, out image))
                    return image;
                if (!_asked.Add(key))
                    return null;
            }
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "image", "kind", kind, "code", code),
                (body, clientId) => OnImage(key, body));
            return null;
        }

        private void OnImage(string key, byte[] body)
        {
            Image image = null;
            if (null != body && body.Length > 0)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(body))
                    using (Image read = Image.FromStream(stream))
                        image = new Bitmap(read);
                }
                catch (ArgumentException)
                {
                    // Not an image (the server refused): asked for again next time.
                }
            }
            lock (_lock)
            {
                _asked.Remove(key);
                if (null == image)
                    return;
                _images[key] = image;
            }
            CachedImageAvailable?.Invoke();
        }
    }
}
