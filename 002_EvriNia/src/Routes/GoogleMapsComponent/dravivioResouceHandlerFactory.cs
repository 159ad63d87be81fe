/*
 * Serves requests under a fixed local prefix from the application's packed image resources, and
 * hands every other request, plus handler registration and removal, to a default CefSharp factory.
 * The file name after the prefix is resolved through UIImageHelper.GetImageUri and given a MIME
 * type by its extension.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using EvriNia.Helper;

namespace EvriNia.Routes.GoogleMapsComponent
{
    public class dravivioResouceHandlerFactory : IResourceHandlerFactory
    {
        private readonly string localDefUrl = "http://local.resources.example/";
        private DefaultResourceHandlerFactory def = new DefaultResourceHandlerFactory();

        public ResourceHandler GetResourceHandler(IWebBrowser browser, IRequest request)
        {
            // Lower-casing makes the prefix and extension checks case-insensitive, but the file
            // name passed on for lookup is lower case as well.
            string urlRequest = request.Url.ToLower();
            if (urlRequest.Contains(localDefUrl))
            {
                // Takes the text after the prefix; for a request to the prefix followed by
                // Icons/Map.PNG, fileName becomes icons/map.png.
                string fileName = urlRequest.Substring(urlRequest.IndexOf(localDefUrl) + localDefUrl.Length);
                StreamResourceInfo resource = Application.GetResourceStream(UIImageHelper.GetImageUri(fileName));
                ResourceHandler resourceHandler = null;
                // Extensions are tested with Contains in the order png, jpg, bmp, so the first
                // match wins; any other file gets the MIME type FromStream picks by default.
                if (fileName.Contains(".png"))
                {
                    resourceHandler = ResourceHandler.FromStream(resource.Stream, "image/png");
                }
                else if (fileName.Contains(".jpg"))
                {
                    resourceHandler = ResourceHandler.FromStream(resource.Stream, "image/jpg");
                }
                else if (fileName.Contains(".bmp"))
                {
                    resourceHandler = ResourceHandler.FromStream(resource.Stream, "image/bmp");
                }
                else
                {
                    resourceHandler = ResourceHandler.FromStream(resource.Stream);
                }
                return resourceHandler;
            }
            return def.GetResourceHandler(browser, request);
        }

        public bool HasHandlers
        {
            // Fixed at true, so handlers are reported as present even when none are registered
            // with the default factory.
            get { return true; }
        }

        public void RegisterHandler(string url, ResourceHandler handler)
        {
            def.RegisterHandler(url, handler);
        }

        public void UnregisterHandler(string url)
        {
            def.UnregisterHandler(url);
        }
    }
}
