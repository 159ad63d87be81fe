/*
 * Chromium browser control that sends resource requests through the custom resource handler
 * factory set in its constructor.
 */
using CefSharp;
using CefSharp.Wpf;

namespace EvriNia.Routes.GoogleMapsComponent
{
    public class dravivioBrowser : ChromiumWebBrowser
    {
        public dravivioBrowser()
            : base()
        {
            this.ResourceHandlerFactory = new dravivioResouceHandlerFactory();
        }
    }
}
