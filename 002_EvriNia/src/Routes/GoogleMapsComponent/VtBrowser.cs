/*
 * Serves requests under a fixed local host from the WPF application's resource streams, choosing
 * the MIME type from the file extension, and hands every other request and every handler
 * registration to CefSharp's default factory.
 */
using System;
using CefSharp;
using CefSharp.Wpf;
using EvriNia.Helper;
using System.Windows.Resources;
using System.Windows;

namespace EvriNia.Routes.GoogleMapsComponent
{
	public class VtBrowser : ChromiumWebBrowser
	{
		public VtBrowser()
		{
			base.ResourceHandlerFactory = new VtBrowserResouceHandlerFactory();
		}
	}

	public class VtBrowserResouceHandlerFactory : IResourceHandlerFactory
	{
		public ResourceHandler GetResourceHandler(IWebBrowser browser, IRequest request)
		{
			var url = request.Url.ToLower();
			if (url.Contains(localDefUrl))
			{
				// Keeps the part after the host, so a url ending in the host plus images/a.png
				// gives images/a.png; it is lowercase because url was lowered.
				var resourceUrl = url.Substring(url.IndexOf(localDefUrl) + localDefUrl.Length);

				StreamResourceInfo resource = Application.GetResourceStream(UIImageHelper.GetImageUri(resourceUrl));
				ResourceHandler res = null;
				if (resourceUrl.Contains(".png"))
				{
					res = ResourceHandler.FromStream(resource.Stream, "image/png");
				}
				else if (resourceUrl.Contains(".jpg"))
				{
					res = ResourceHandler.FromStream(resource.Stream, "image/jpg");
				}
				else if (resourceUrl.Contains(".bmp"))
				{
					res = ResourceHandler.FromStream(resource.Stream, "image/bmp");
				}
				else
				{
					// Extensions other than png, jpg and bmp get no explicit MIME type.
					res = ResourceHandler.FromStream(resource.Stream);
				}

				return res;
			}

			return def.GetResourceHandler(browser, request);
		}

		public bool HasHandlers
		{
			// Returning true lets the browser consult this factory for each request.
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

		private readonly string localDefUrl = "http://local.trainer.example/";
		private DefaultResourceHandlerFactory def = new DefaultResourceHandlerFactory(null);
	}
}
