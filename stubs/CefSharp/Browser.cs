// Stand-in for CefSharp (not the library's code): the browser, request and script interfaces the client calls. Plain.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>
    /// Declares the browser members the client calls and two plain data carriers; nothing here
    /// renders.
    /// </summary>
    public interface IWebBrowser : IDisposable
    {
        string Address { get; set; }
        IResourceHandlerFactory ResourceHandlerFactory { get; set; }
        void ExecuteScriptAsync(string script);
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(string url, bool isMainFrame)
        {
            Url = url;
            IsMainFrame = isMainFrame;
        }

        public string Url { get; private set; }
        public bool IsMainFrame { get; private set; }
    }
}
