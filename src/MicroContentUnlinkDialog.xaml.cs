/*
 * Asks whether to unlink a file from micro content phrases and whether to delete the linked
 * phrases too, listing the affected sets as expanded nodes sorted by URL text. The delete checkbox
 * comes from the control template; it starts from the value stored under
 * RemoveLinkedMicroContentKey and writes its state back there on close. Once the native window
 * exists, its maximize and minimize boxes are removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Displays a dialog window for deciding on deleting the linked CML from micro content phrase(es)
    /// </summary>
    [TemplatePart(Name = MicroContentUnlinkDialog.PART_NoButton, Type = typeof(Button))]
    public partial class MicroContentUnlinkDialog : WpfDialog
    {
        /// <summary>
        /// GWL_STYLE is the Win32 index of the window style; the next two constants are the style
        /// bits for the maximize and minimize boxes.
        /// </summary>
        private const int GWL_STYLE = (-16);
        private const int WS_MAXIMIZEBOX = 0x10000; //maximize button
        private const int WS_MINIMIZEBOX = 0x20000; //minimize button

        /// <summary>
        /// One key shared by OnApplyTemplate and OnClosed, so the checkbox choice carries over from
        /// one opening of the dialog to the next.
        /// </summary>
        private const string RemoveLinkedMicroContentKey = "RemoveLinkedMicroContent";

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        private CheckBox _removeLinkedMicroContentCheckbox;

        private List<MicroContentSetNode> _nodes = new List<MicroContentSetNode>();

        public MicroContentUnlinkDialog(Dictionary<MicroContentSet, MicroContentModel[]> microContentSets)
        {
            base.HelpSystemCSHID = "Unlink_Micro_Content_Dialog";

            if (microContentSets != null)
            {
                foreach (var kvp in microContentSets.OrderBy(kvp => kvp.Key.Url.ToString()))
                {
                    var node = new MicroContentSetNode(kvp.Key, kvp.Value);
                    node.IsExpanded = true;
                    _nodes.Add(node);
                }
            }

            InitializeComponent();
            this.Loaded += MicroContentUnlinkDialog_Loaded;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The checkbox is found by part name in the applied template, and it starts unchecked
            // when no value has been stored.
            _removeLinkedMicroContentCheckbox = (CheckBox)Template.FindName(PART_OptionCheckbox, this);
            _removeLinkedMicroContentCheckbox.IsChecked = base.Registry.GetBool(RemoveLinkedMicroContentKey, false);
            _removeLinkedMicroContentCheckbox.Content = S.Get(163, @"Delete associated micro content phrase(s)");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The window handle exists by the time this override runs, so the style is changed
            // here. Masking out both bits removes the maximize and minimize buttons and keeps
            // every other style bit.
            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, (value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stored before the base close logic runs, so the next dialog starts from this choice.
            base.Registry.Set(RemoveLinkedMicroContentKey, RemoveLinkedMicroContent);
            base.OnClosed(e);
        }

        public bool RemoveLinkedMicroContent
        {
            // Reads the template checkbox directly, so it has a value only after OnApplyTemplate
            // has run.
            get { return _removeLinkedMicroContentCheckbox.IsChecked.Value; }
        }

        public MicroContentSetNode[] Nodes
        {
            get { return _nodes.ToArray(); }
        }

        public string WindowCaption
        {
            get { return S.Get(194, @"Unlink Micro Content"); }
        }

        public string MessageText
        {
            get { return S.Get(195, @"Do you want to unlink the file from the micro content phrase(s)?"); }
        }

        private void MicroContentUnlinkDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Brings the dialog to the front and puts keyboard focus in the tree.
            Activate();
            _microContentTree.Focus();
        }
    }
}
