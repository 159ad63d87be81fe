/*
 * Sets up CefSharp's global browser engine with a cache directory that is emptied on start and on
 * stop. Configure clears the cache synchronously and then initializes Cef; ShutDown stops Cef
 * first and then clears in the background. The cache path is fixed at construction.
 */
using alroVel;
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace EvriNia.Container
{
    internal class CefSharpConfig
    {
        private CefSharp.CefSettings _settings = new CefSharp.CefSettings();
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        internal CefSharpConfig(string cachePath)
        {
            _settings.CachePath = cachePath;
        }

        internal void Configure()
        {
            log.Debug("Configure Start");
            // Emptying happens before Initialize, so the browser starts with an empty cache
            // directory.
            ClearCache();
            CefSharp.Cef.Initialize(_settings);
            log.Debug("Configure End");
        }

        internal void ShutDown()
        {
            CefSharp.Cef.Shutdown();
            // The cache is cleared only after Shutdown, on the thread pool, so shutdown does not
            // wait for the deletion.
            ClearCacheAsync();
        }

        internal void ClearCacheAsync()
        {
            Task.Run(new System.Action(ClearCache));
        }

        internal void ClearCache()
        {
            var path = _settings.CachePath;
            // No cache path means nothing to delete.
            if (String.IsNullOrEmpty(path))
                return;

            try
            {
                // Recursive delete then recreate leaves an empty directory; if the delete fails,
                // for example when the directory is missing or locked, the error is logged and the
                // directory is not recreated.
                Directory.Delete(path, true);
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                log.Error("Cannot delete browser cache.", e);
            }
        }
    }
}
