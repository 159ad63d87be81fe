/*
 * Stores a content object and a callback; GoBack hands the stored content to the callback, which
 * decides how to navigate back to it.
 */
using System;

namespace EvriNia.Main
{
    public class GoBackAction
    {
        public GoBackAction()
        {
        }

        public GoBackAction(object goBackContent, Action<object> goBack)
        {
            GoBackContent = goBackContent;
            _goBack = goBack;
        }

        public object GoBackContent { get; set; }

        private Action<object> _goBack;

        public virtual void GoBack()
        {
            _goBack.Invoke(GoBackContent);
        }
    }
}
