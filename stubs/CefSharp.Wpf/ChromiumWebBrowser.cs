// Stand-in for CefSharp.Wpf (not the library's code): the WPF browser control. Plain: no page is loaded or run.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser));

        /// <summary>
        /// Nothing here sets it, so it stays false and IsBrowserInitializedChanged never fires;
        /// CefSharp sets it once the browser exists.
        /// </summary>
        public static readonly DependencyProperty IsBrowserInitializedProperty =
            DependencyProperty.Register("IsBrowserInitialized", typeof(bool), typeof(ChromiumWebBrowser),
                new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        private readonly Dictionary<string, object> _jsObjects = new Dictionary<string, object>();

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;
        /// <summary>
        /// Never raised in this stub; CefSharp raises it as each frame starts loading.
        /// </summary>
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public bool IsBrowserInitialized
        {
            get { return (bool)GetValue(IsBrowserInitializedProperty); }
        }

        public IResourceHandlerFactory ResourceHandlerFactory { get; set; }

        /// <summary>The underlying browser; null as long as no engine runs, which is always here.</summary>
        public IWebBrowser WebBrowser { get { return null; } }

        public void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true)
        {
            _jsObjects[name] = objectToBind;
        }

        public void ExecuteScriptAsync(string script)
        {
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No browser engine." });
        }

        public void Dispose()
        {
            _jsObjects.Clear();
        }
    }
}
