/*
 * Hosts a Windows Forms WebBrowser for a medium's preview. When a document finishes loading, it
 * stretches the browser's height so the browser at least fills the visible area of the surrounding
 * scroll viewer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for CssMediaPreviewPanel.xaml
    /// </summary>
    public partial class CssMediaPreviewPanel : UserControl
    {
        public WinForms.WebBrowser Browser { get { return _browser; } }

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="CssMediaPreviewPanel"/> class.
        /// </summary>
        public CssMediaPreviewPanel()
        {
            InitializeComponent();
        }

        #endregion Constructors

        private void _browser_DocumentCompleted(object sender, WinForms.WebBrowserDocumentCompletedEventArgs e)
        {
            WinForms.WebBrowser browser = (WinForms.WebBrowser)sender;
            // Height is the larger of the viewport height and the active element's scroll height.
            // For example, a 600 viewport with 400 of content gives 600, while 1200 of content
            // gives 1200.
            browser.Height = (int)Math.Max(this.GetScrollViewerHeight(), browser.Document.ActiveElement.ScrollRectangle.Height);
        }

        private double GetScrollViewerHeight()
        {
            var host = _host.Host;
            if (host != null && host.ScrollViewer != null)
            {
                return host.ScrollViewer.ViewportHeight;
            }

            // With no host or no scroll viewer this returns 0, so the document's own height alone
            // decides in the Max above.
            return 0.0;
        }
    }
}
