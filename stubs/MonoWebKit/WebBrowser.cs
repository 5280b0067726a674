// Stand-in for the browser engine of the WebBrowser control (assembly "mono-webkit").
// Mono's WinForms creates it when MONO_BROWSER_ENGINE=webkit. It renders nothing and runs no
// script: navigating reads the page file named by the URL and raises the load events, so the
// control's Navigating, Navigated and DocumentCompleted follow and its Document is ready.
// Members Mono's WinForms never calls throw NotSupportedException.
using System;
using System.IO;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        Document document;

        internal static NotSupportedException No() { return new NotSupportedException("The browser engine stand-in has no such feature."); }

        // Loads synchronously: the events are raised before Go returns.
        void Open(string url)
        {
            if (string.IsNullOrEmpty(url)) url = "about:blank";
            LoadStartedEventArgs started = new LoadStartedEventArgs(url, null);
            LoadStarted?.Invoke(this, started);
            if (started.Cancel) return;
            Uri uri = new Uri(url);
            document = new Document(url, uri.IsFile && File.Exists(uri.LocalPath) ? File.ReadAllText(uri.LocalPath) : null);
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
        }

        public bool Load(IntPtr handle, int width, int height) { Initialized = true; return true; }
        public void Shutdown() { document = null; }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { throw No(); }
        public void Render(string html) { throw No(); }
        public void Render(string html, string uri, string contentType) { throw No(); }
        public void ExecuteScript(string script) { throw No(); }

        public bool Initialized { get; private set; }
        public IWindow Window { get { return null; } }
        public IDocument Document { get { return document; } }
        public bool Offline { get; set; }
        public INavigation Navigation { get { return this; } }

        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        // INavigation: one page, no history.
        public void Go(string url) { Open(url); }
        public void Go(string url, LoadFlags flags) { Open(url); }
        public void Reload() { if (document != null) Open(document.Url); }
        public void Reload(ReloadOption option) { Reload(); }
        public void Stop() { }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public void Home() { throw No(); }
        public void Go(int index) { throw No(); }
        public void Go(int index, bool relative) { throw No(); }
        public int HistoryCount { get { throw No(); } }
    }
}
