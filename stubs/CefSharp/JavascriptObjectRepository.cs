// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

using System;
using System.Collections.Generic;

namespace CefSharp
{
    /// <summary>
    /// The .NET objects that a browser offers to its page's scripts, by name. The stand-in runs no
    /// script, so the objects are only kept (and listed by the developer tools window).
    /// </summary>
    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public JavascriptObjectRepository()
        {
            Settings = new JavascriptBindingSettings();
        }

        /// <summary>How the objects are offered.</summary>
        public JavascriptBindingSettings Settings { get; private set; }

        /// <summary>Offers <paramref name="objectToBind"/> to the page under <paramref name="name"/>; a name is registered once.</summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An object needs a name.", nameof(name));
            }
            if (objectToBind == null)
            {
                throw new ArgumentNullException(nameof(objectToBind));
            }
            if (_objects.ContainsKey(name))
            {
                throw new ArgumentException("An object named '" + name + "' is already registered.", nameof(name));
            }
            _objects.Add(name, objectToBind);
        }

        /// <summary>The registered names and the types of their objects, for the developer tools window.</summary>
        internal IEnumerable<string> Describe()
        {
            foreach (KeyValuePair<string, object> entry in _objects)
            {
                yield return entry.Key + ": " + entry.Value.GetType().FullName;
            }
        }
    }
}
