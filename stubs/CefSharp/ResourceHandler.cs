// Stand-in for CefSharp (not the library's code): resource handlers answering browser requests from streams.
using System;
using System.Collections.Generic;
using System.IO;

namespace CefSharp
{
    public class ResourceHandler
    {
        public Stream Stream { get; private set; }
        public string MimeType { get; private set; }

        public static ResourceHandler FromStream(Stream stream, string mimeType = "text/html")
        {
            return new ResourceHandler { Stream = stream, MimeType = mimeType };
        }
    }

    public interface IResourceHandlerFactory
    {
        bool HasHandlers { get; }
        ResourceHandler GetResourceHandler(IWebBrowser browser, IRequest request);
        void RegisterHandler(string url, ResourceHandler handler);
        void UnregisterHandler(string url);
    }

    /// <summary>Answers a request with the handler registered for its exact address.</summary>
    public class DefaultResourceHandlerFactory : IResourceHandlerFactory
    {
        private readonly Dictionary<string, ResourceHandler> _handlers;

        public DefaultResourceHandlerFactory(IEqualityComparer<string> comparer = null)
        {
            _handlers = new Dictionary<string, ResourceHandler>(comparer ?? StringComparer.OrdinalIgnoreCase);
        }

        public bool HasHandlers { get { return _handlers.Count > 0; } }

        public ResourceHandler GetResourceHandler(IWebBrowser browser, IRequest request)
        {
            ResourceHandler handler;
            return _handlers.TryGetValue(request.Url, out handler) ? handler : null;
        }

        /// <summary>
        /// CefSharp registers only an absolute URI, keyed by its normalised form, and returns false
        /// otherwise; this stub stores any address as given and returns nothing.
        /// </summary>
        public void RegisterHandler(string url, ResourceHandler handler)
        {
            _handlers[url] = handler;
        }

        public void UnregisterHandler(string url)
        {
            _handlers.Remove(url);
        }
    }
}
