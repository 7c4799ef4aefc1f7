using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// A dialog that shows dialog pages in tabs. OK accepts only when every page validates;
    /// Cancel cancels every page.
    /// </summary>
    public class PropertiesDialog : Dialog
    {
        private readonly List<Dialog> _pages = new List<Dialog>();

        public PropertiesDialog()
        {
            Text = "Properties";
            ClientSize = new Size(560, 460);
            MinimumSize = new Size(420, 360);
            SizeGripStyle = SizeGripStyle.Show;
            TabSheet = new TabSheet { Dock = DockStyle.Fill };
            TabSheet.SelectedIndexChanged += (sender, e) =>
            {
                Dialog page = SelectedPage;
                if (page != null)
                {
                    page.ActivatePage(EventArgs.Empty);
                }
            };
            Controls.Add(TabSheet);
        }

        /// <summary>
        /// The values the pages show; a page puts what it changes in NewPropertyBag.
        /// </summary>
        public PropertyBag PropertyBag { get; set; }

        /// <summary>
        /// Shows the dialog over <paramref name="editor"/>; on OK the editor applies the values the pages changed.
        /// </summary>
        public DialogResult Run(Editor editor)
        {
            DialogResult result = Run((IWin32Window)editor);
            if (result == DialogResult.OK && NewPropertyBag.Count > 0)
            {
                NewPropertyBag.Tag = PropertyBag?.Tag;
                editor.ApplyPropertyBag(NewPropertyBag);
            }
            return result;
        }

        /// <summary>
        /// The tab control that holds the pages.
        /// </summary>
        public TabSheet TabSheet { get; }

        public Dialog SelectedPage
        {
            get
            {
                int index = TabSheet.SelectedIndex;
                return index >= 0 && index < _pages.Count ? _pages[index] : null;
            }
        }

        /// <summary>
        /// Adds <paramref name="page"/> as a tab titled with the page's text.
        /// </summary>
        public void AddPage(Dialog page)
        {
            AddPage(page, page.Name, null);
        }

        /// <summary>
        /// Adds <paramref name="page"/> as the tab <paramref name="name"/> titled <paramref name="title"/>.
        /// </summary>
        public void AddPage(Dialog page, string name, string title)
        {
            page.OwnerDialog = this;
            page.InitDialog();
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;

            TabPage tab = new TabPage(title ?? page.Text);
            tab.Name = name ?? string.Empty;
            tab.Controls.Add(page);
            page.Visible = true;
            TabSheet.TabPages.Add(tab);
            _pages.Add(page);
        }

        public override void SelectPrimary()
        {
            Dialog page = SelectedPage;
            if (page != null)
            {
                page.SelectPrimary();
            }
        }

        public override void CancelDialog()
        {
            base.CancelDialog();
            foreach (Dialog page in _pages)
            {
                page.CancelDialog();
            }
        }

        internal override bool ValidateDialog()
        {
            if (!base.ValidateDialog())
            {
                return false;
            }
            for (int i = 0; i < _pages.Count; i++)
            {
                if (!_pages[i].ValidateDialog())
                {
                    TabSheet.SelectedIndex = i;
                    return false;
                }
            }
            return true;
        }

        public override void OnFileSystemChangedOutside(System.IO.FileSystemEventArgs e)
        {
            foreach (Dialog page in _pages.ToList())
            {
                page.OnFileSystemChangedOutside(e);
            }
        }

        public override void OnFileRenamedOutside(System.IO.RenamedEventArgs e)
        {
            foreach (Dialog page in _pages.ToList())
            {
                page.OnFileRenamedOutside(e);
            }
        }

        public override void OnMainThreadFileSetEvent(TELTATRO.CommonInterfacesKit.FileSetEventArgs e)
        {
            foreach (Dialog page in _pages.ToList())
            {
                page.OnMainThreadFileSetEvent(e);
            }
        }
    }

    /// <summary>
    /// The tab control of a PropertiesDialog.
    /// </summary>
    public class TabSheet : TabControl
    {
        /// <summary>
        /// When true each tab is as wide as its title; otherwise the tabs have one width.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoAdjustTabWidth
        {
            get { return SizeMode != TabSizeMode.Fixed; }
            set { SizeMode = value ? TabSizeMode.Normal : TabSizeMode.Fixed; }
        }
    }
}
