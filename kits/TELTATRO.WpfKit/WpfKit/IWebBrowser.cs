using System;
using System.IO;
using System.Threading.Tasks;

namespace TELTATRO.AppKit.WebBrowser
{
    /// <summary>
    /// A web browser control as the previews drive it (WebBrowserPanel.WebBrowser).
    /// </summary>
    public interface IWebBrowser : IDisposable
    {
        /// <summary>
        /// Called (sender, event args) when a document has finished loading.
        /// </summary>
        Func<object, object, Task> DocumentCompleted { get; set; }

        /// <summary>
        /// Shows the HTML document in the stream.
        /// </summary>
        Stream DocumentStream { set; }

        /// <summary>
        /// The object the page's scripts reach as window.external.
        /// </summary>
        object ObjectForScripting { get; set; }

        void Navigate(string url);

        /// <summary>
        /// Runs a script in the page without waiting for it.
        /// </summary>
        void ExecuteScriptAsync(string script);

        /// <summary>
        /// Runs a script in the page; the task gives its result.
        /// </summary>
        Task<object> EvaluateScriptAsync(string script);

        /// <summary>
        /// Shows the page as for the CSS medium ("print"; empty for the screen).
        /// </summary>
        void SetMedium(string medium);
    }
}
