/*
 * Holds one deferred content factory to be used once after the first login. SetMainContent stores
 * a non-null factory and logs a warning when it replaces an earlier one. GetAndResetMainContent
 * runs the factory and clears it, so a second call returns null until a new factory is set.
 */
using alroVel;
using System;

namespace EvriNia.Main {
    /// <summary>
    /// Service holding the main content to be shown once the first login has completed
    /// </summary>
    public class FirstLoginActionsService
    {
        private Func<object> _mainContent;

        public FirstLoginActionsService()
        {
        }

        public void SetMainContent(Func<object> mainContent)
        {
            Preconditions.CheckNotNull(mainContent);
            if (_mainContent != null)
            {
                dravivioLogger.GetLogger(this).Warn("_mainContent func already set, replacing.");
            }
            _mainContent = mainContent;
        }

        public object GetAndResetMainContent()
        {
            if (_mainContent == null)
            {
                return null;
            }
            var content = _mainContent();
            _mainContent = null;
            return content;
        }
    }
}
