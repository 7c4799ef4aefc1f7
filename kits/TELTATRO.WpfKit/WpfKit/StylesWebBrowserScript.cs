using System;
using System.Runtime.InteropServices;

namespace TELTATRO.AppKit.WebBrowser.Events
{
    /// <summary>
    /// The preview page selected another style (StylesWebBrowserScript.SelectedStyle).
    /// </summary>
    public class StyleChangedEventArgs : EventArgs
    {
    }
}

namespace TELTATRO.AppKit.WebBrowser.Models
{
    using TELTATRO.AppKit.WebBrowser.Events;

    /// <summary>
    /// The object the skin preview page calls as window.external: OnInitialized() once the page is ready,
    /// OnSelectedStyleChanged(tag) when the user clicks an element that shows a style (its data-mc-style).
    /// </summary>
    [ComVisible(true)]
    public class StylesWebBrowserScript
    {
        public event EventHandler Initialized;

        public event EventHandler<StyleChangedEventArgs> SelectedStyleChanged;

        /// <summary>
        /// The lookup tag of the style selected on the page.
        /// </summary>
        public string SelectedStyle { get; private set; }

        public void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        public void OnSelectedStyleChanged(string style)
        {
            SelectedStyle = style;
            SelectedStyleChanged?.Invoke(this, new StyleChangedEventArgs());
        }
    }
}
