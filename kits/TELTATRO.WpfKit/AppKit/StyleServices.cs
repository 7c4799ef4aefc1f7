using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    /// <summary>Lets the user pick condition tags of the project ("Set.Tag"); the editors' ServiceProvider offers it.</summary>
    public interface IConditionTagProvider
    {
        /// <summary>Shows the project's tags with <paramref name="selected"/> checked; <paramref name="dialogOk"/> tells whether the user accepted.</summary>
        StringList SelectConditionTags(StringList selected, object owner, out bool dialogOk);

        /// <summary>The color of the tag; Color.Empty if it has none or is unknown.</summary>
        Color GetConditionTagColor(string tag);
    }

    /// <summary>Lets the user pick an image file; the editors' ServiceProvider offers it.</summary>
    public interface IImageProvider
    {
        IUrl PickImage(Editor editor, IUrl selected, string filter, UrlList recent, IWin32Window owner);

        /// <summary>Adds the images the project holds to <paramref name="images"/>.</summary>
        void CollectImages(UrlList images);
    }

    /// <summary>Small images drawn for the editors.</summary>
    public static class GraphicsHelper
    {
        /// <summary>A 16x16 checkerboard in the colors of the condition tags (gray for a tag without color); null without tags.</summary>
        public static Bitmap GetIndicatorImageCheckered(StringList conditionsList, IConditionTagProvider conditionTagProvider)
        {
            List<Color> colors = conditionsList.Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => conditionTagProvider == null ? Color.Empty : conditionTagProvider.GetConditionTagColor(x.Trim()))
                .Select(x => x.IsEmpty ? Color.Gray : x).ToList();
            if (colors.Count == 0)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(16, 16);
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    bitmap.SetPixel(x, y, colors[(x / 4 + y / 4) % colors.Count]);
                }
            }
            return bitmap;
        }
    }

    /// <summary>The dialog that lists the project's condition tags, each with a check box.</summary>
    public class SelectConditionTagsDialog : Dialog
    {
        private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public SelectConditionTagsDialog()
        {
            Text = "Select Condition Tags";
            Size = new Size(320, 400);
            Controls.Add(_list);
        }

        /// <summary>Shows <paramref name="tags"/>, those of <paramref name="selected"/> checked (compared without case).</summary>
        public void SetTags(IEnumerable<string> tags, StringList selected)
        {
            _list.Items.Clear();
            foreach (string tag in tags)
            {
                _list.Items.Add(tag, selected.Any(x => string.Equals(x.Trim(), tag, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public StringList SelectedTags
        {
            get { return new StringList(_list.CheckedItems.Cast<string>().ToArray()); }
        }
    }

    /// <summary>Edits a format (a style's mc-format text).</summary>
    public class EditFormatDialog : Dialog
    {
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Fill, Multiline = true };

        public EditFormatDialog()
        {
            Text = "Edit Format";
            Size = new Size(400, 240);
            Controls.Add(_text);
        }

        public string XmlFormat
        {
            get { return _text.Text; }
            set { _text.Text = value ?? string.Empty; }
        }
    }

    /// <summary>Edits an auto-number format (mc-auto-number-format).</summary>
    public class EditAutoNumberFormatDialog : EditFormatDialog
    {
        public EditAutoNumberFormatDialog()
        {
            Text = "Edit Auto-Number Format";
        }

        /// <summary>Whether the position of the number may be set too.</summary>
        public bool EnablePosition { get; set; }

        /// <summary>The stylesheet whose counters the format may use.</summary>
        public object Stylesheet { get; set; }
    }

    /// <summary>The dialog that lists the bookmarks of a file, to pick one.</summary>
    public class SelectBookmarkDialog : Dialog
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };

        public SelectBookmarkDialog()
        {
            Text = "Select Bookmark";
            Size = new Size(320, 400);
            Controls.Add(_list);
        }

        /// <summary>Shows <paramref name="bookmarks"/>, <paramref name="selected"/> selected when it is one of them.</summary>
        public void SetBookmarks(IEnumerable<string> bookmarks, string selected)
        {
            _list.Items.Clear();
            _list.Items.AddRange(bookmarks.ToArray());
            _list.SelectedItem = selected;
        }

        public string SelectedBookmark
        {
            get { return _list.SelectedItem as string; }
        }
    }

    /// <summary>Also the editor of table stylesheets (kept in a TableStyles folder), as XmlTableStyleEditor.</summary>
    public partial class PropertiesEditor : Editor
    {
    }

    public partial class ProjectEditor : IConditionTagProvider, IImageProvider, IHyperlinkProvider
    {
        public StringList SelectConditionTags(StringList selected, object owner, out bool dialogOk)
        {
            using (SelectConditionTagsDialog dialog = new SelectConditionTagsDialog())
            {
                dialog.SetTags(Project == null ? new List<string>() : Project.CollectConditionTags().Select(x => x.Key), selected ?? new StringList());
                dialogOk = dialog.Run(this) == DialogResult.OK;
                return dialogOk ? dialog.SelectedTags : selected;
            }
        }

        public Color GetConditionTagColor(string tag)
        {
            string color = Project == null ? null : Project.CollectConditionTags().Where(x => string.Equals(x.Key, tag, StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).FirstOrDefault();
            try
            {
                return string.IsNullOrEmpty(color) ? Color.Empty : ColorTranslator.FromHtml(color);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                return Color.Empty;
            }
        }

        public void CollectImages(UrlList images)
        {
            if (Project != null)
            {
                images.AddRange(FileSystem.Shared.CollectFiles(Project.ContentFolder, "*.*", FileTreeOperation.Everything, HiddenAttributeOperation.DoNotShow).Where(x => Url.IsKnownImageFileExtension(x.Extension)));
            }
        }

        public IUrl PickImage(Editor editor, IUrl selected, string filter, UrlList recent, IWin32Window owner)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = filter ?? "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.svg|All files|*.*";
                if (Project != null && Project.BaseUrl != null)
                {
                    dialog.InitialDirectory = Project.BaseUrl.ToFileSystemPath();
                }
                return dialog.ShowDialog(owner) == DialogResult.OK ? new Url(dialog.FileName) : null;
            }
        }

        public string PickBookmark(object selectedFile, string bookmark, TELTATRO.WpfKit.WpfDialog owner)
        {
            CatapultFile file = Project == null ? null : Project.TryLoadFile(selectedFile as IUrl, true);
            string[] bookmarks = file == null ? new string[0] : file.CollectBookmarks();
            if (file != null)
            {
                Project.ReleaseFile(file);
            }
            using (SelectBookmarkDialog dialog = new SelectBookmarkDialog())
            {
                dialog.SetBookmarks(bookmarks, bookmark);
                return dialog.Run(TELTATRO.WpfKit.WpfIntegration.GetWin32Window(owner)) == DialogResult.OK ? dialog.SelectedBookmark : null;
            }
        }
    }
}
