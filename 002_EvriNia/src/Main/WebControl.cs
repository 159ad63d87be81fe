using System;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;
using EvriNia.Controls;

namespace EvriNia.Main
{
    /// <summary>
    /// A dialog window with a browser, used for the sign-in pages of outside services: it reports the
    /// browser's navigations and its closing by the user.
    /// </summary>
    public class WebControl : VTDialog
    {
        private readonly ChromiumWebBrowser _browser = new ChromiumWebBrowser();
        private readonly bool _modal;
        private bool _closingByCode;

        public event EventHandler<FrameLoadStartEventArgs> Navigating;

        public event Action OnDialogClosed;

        public WebControl(bool modal)
        {
            Width = 800;
            Height = 600;
            Content = _browser;
            _browser.FrameLoadStart += (s, e) => Navigating?.Invoke(this, e);
            Closed += (s, e) => { if (!_closingByCode) OnDialogClosed?.Invoke(); };
            _modal = modal;
        }

        public void ShowDialog(Uri url)
        {
            _browser.Address = url.AbsoluteUri;
            if (_modal)
                ShowDialog();
            else
                Show();
        }

        public void CloseDialog()
        {
            _closingByCode = true;
            Close();
        }
    }
}
