using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Navigation;
using TELTATRO.AppKit.WebBrowser;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// A panel that shows HTML (the style previews) in a web browser control, driven through
    /// <see cref="WebBrowser"/>.
    /// </summary>
    public class WebBrowserPanel : UserControl
    {
        private readonly BrowserAdapter _browser;

        public WebBrowserPanel()
        {
            System.Windows.Controls.WebBrowser control = new System.Windows.Controls.WebBrowser();
            _browser = new BrowserAdapter(control);
            Content = control;
        }

        public IWebBrowser WebBrowser
        {
            get { return _browser; }
        }

        // the IWebBrowser of a WPF WebBrowser control
        private sealed class BrowserAdapter : IWebBrowser, IDisposable
        {
            private readonly System.Windows.Controls.WebBrowser _control;

            public BrowserAdapter(System.Windows.Controls.WebBrowser control)
            {
                _control = control;
                _control.LoadCompleted += Control_LoadCompleted;
            }

            public Func<object, object, Task> DocumentCompleted { get; set; }

            public Stream DocumentStream
            {
                set
                {
                    if (value != null)
                    {
                        value.Position = 0;
                        _control.NavigateToStream(value);
                    }
                }
            }

            public object ObjectForScripting
            {
                get { return _control.ObjectForScripting; }
                set { _control.ObjectForScripting = value; }
            }

            /// <summary>
            /// Shows the page of the url; "resources:/path" names a page of the program's Resources folder.
            /// </summary>
            public void Navigate(string url)
            {
                if (url.StartsWith("resources:", StringComparison.OrdinalIgnoreCase))
                {
                    url = new Uri(Path.Combine(AppContext.BaseDirectory, "Resources", url.Substring("resources:".Length).TrimStart('/'))).AbsoluteUri;
                }
                _control.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
            }

            /// <summary>
            /// Runs the script in the page once the dispatcher is free; its result is not waited for.
            /// </summary>
            public void ExecuteScriptAsync(string script)
            {
                _control.Dispatcher.BeginInvoke(new Action(() => Eval(script)));
            }

            /// <summary>
            /// Runs the script in the page, at once on the control's own thread (so a caller that awaits it goes on before
            /// it returns); the task ends with its result.
            /// </summary>
            public Task<object> EvaluateScriptAsync(string script)
            {
                return _control.Dispatcher.CheckAccess() ? Task.FromResult(Eval(script)) : _control.Dispatcher.InvokeAsync(() => Eval(script)).Task;
            }

            /// <summary>
            /// Shows the page as for the medium: "print" turns off the style sheets that are only for
            /// other media and turns on those for print, made to apply on the screen; an empty medium
            /// restores the page's own setting. The own media are kept on the sheet's element, which
            /// outlives the sheet a rewritten &lt;style&gt; gets.
            /// </summary>
            public void SetMedium(string medium)
            {
                string script =
                    "(function(m){var s=document.styleSheets;for(var i=0;i<s.length;i++){var x=s[i],n=x.ownerNode||x;" +
                    "if(n.origMedia===undefined){var md=x.media;n.origMedia=(typeof md==='string'?md:(md?md.mediaText:''))||'all';}" +
                    "var o=n.origMedia.toLowerCase();n.media=m&&o.indexOf(m)>=0?'all':n.origMedia;" +
                    "x.disabled=m?(o.indexOf(m)<0&&o.indexOf('all')<0):(o.indexOf('screen')<0&&o.indexOf('all')<0);}})('" +
                    System.Web.HttpUtility.JavaScriptStringEncode(medium) + "');";
                ExecuteScriptAsync(script);
            }

            public void Dispose()
            {
                _control.LoadCompleted -= Control_LoadCompleted;
                _control.Dispose();
            }

            private object Eval(string script)
            {
                if (_control.Document == null)
                {
                    return null;
                }
                return _control.InvokeScript("eval", script);
            }

            private async void Control_LoadCompleted(object sender, NavigationEventArgs e)
            {
                Func<object, object, Task> completed = DocumentCompleted;
                if (completed == null)
                {
                    return;
                }
                foreach (Func<object, object, Task> handler in completed.GetInvocationList())
                {
                    await handler(this, e);
                }
            }
        }
    }
}
