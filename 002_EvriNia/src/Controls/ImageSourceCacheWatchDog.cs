/*
 * Keeps the Source of a WPF element in step with data held in a dravivioURLCache, keyed by the URL
 * that VTBind.GetCachedSource returns for that element. While the element is loaded it listens to
 * URLUpdated. When the updated URL matches its own case-insensitively, it rebuilds the image from
 * the cached data and writes it through reflection. Unloading removes the handler so cache updates
 * stop reaching it.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using alroVel;
using alroVel.Cache;

namespace EvriNia.Controls
{
    public class ImageSourceCacheWatchDog
    {
        private readonly dravivioURLCache _urlCache;
        private FrameworkElement _image;

        public ImageSourceCacheWatchDog(dravivioURLCache urlCache, FrameworkElement image)
        {
            _urlCache = urlCache;
            _image = image;
            _image.Loaded += Image_Loaded;
            _image.Unloaded += Image_Unloaded;

            // Loaded has already fired for an element that is in the tree, so the load path runs
            // at once to subscribe and push the current image.
            if (_image.IsLoaded) Image_Loaded(null, null);
        }

        private void PushImageSource()
        {
            var url = GetUrl();
            var urlData = _urlCache.GetData(url);

            // A missing cache entry, or data that ImageSourceConverter cannot convert, leaves
            // source null, which clears the element's image.
            ImageSource source = null;
            if (urlData != null)
                try
                {
                    source = new ImageSourceConverter().ConvertFrom(urlData) as ImageSource;
                }
                catch (Exception ex)
                {
                    dravivioLogger.GetLogger(this).Error("Wrong image url=" + url, ex);
                    source = null;
                }

            PushImageSource(source);
        }

        private void PushImageSource(ImageSource source)
        {
            var type = _image.GetType();
            // Tries a Source typed ImageSource first, as on Image, then one typed object; this
            // GetProperty overload needs an exact return type.
            var property = type.GetProperty("Source", typeof(ImageSource));
            if (property == null)
                property = type.GetProperty("Source", typeof(object));

            if (property == null)
                throw new InvalidOperationException("Element does not have property Source, type=" + type);

            property.SetValue(_image, source);
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            _urlCache.URLUpdated += URLCache_URLUpdated;
            PushImageSource();
        }

        private void Image_Unloaded(object sender, RoutedEventArgs e)
        {
            _urlCache.URLUpdated -= URLCache_URLUpdated;
        }

        private string GetUrl()
        {
            return VTBind.GetCachedSource(_image);
        }

        #region Event handlers

        private void URLCache_URLUpdated(dravivioURLCacheItem value)
        {
            var url = GetUrl();
            if (string.IsNullOrEmpty(url)) return;

            if (value.URL.Equals(url, StringComparison.InvariantCultureIgnoreCase))
                PushImageSource();
        }

        #endregion
    }
}
