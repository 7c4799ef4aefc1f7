/*
 * Lets the user pick a project and tick the targets to build in it, then packs that choice into a
 * ProjectTargetBuildSelection. When the dialog opens it shows the application's current project,
 * if there is one, and Browse replaces it with a project file the user picks. Each time a project
 * is shown, the target list is rebuilt from that project, with its primary target ticked. On
 * validation, every ticked target gets the same Build and Publish flags from the two check boxes.
 * The result is stored in Selection, but with no project shown the validation is cancelled and
 * Selection keeps its earlier value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    /// <summary>
    /// A target to build, and whether it is compiled and published.
    /// </summary>
    public class ProjectTargetBuildItem
    {
        public Url TargetPath { get; set; }

        public bool Build { get; set; }

        public bool Publish { get; set; }
    }

    /// <summary>
    /// The project and the targets chosen in SelectProjectTargetsDialog.
    /// </summary>
    public class ProjectTargetBuildSelection
    {
        public Url ProjectPath { get; set; }

        public List<ProjectTargetBuildItem> Selection { get; } = new List<ProjectTargetBuildItem>();
    }

    /// <summary>
    /// Chooses a project (the open one at first) and the targets of it to build.
    /// </summary>
    public class SelectProjectTargetsDialog : Dialog
    {
        private readonly TextBox _project = new TextBox { Location = new Point(12, 12), Width = 360, ReadOnly = true };
        private readonly Button _browse = new Button { Location = new Point(380, 10), Width = 80, Text = "Browse..." };
        private readonly CheckedListBox _targets = new CheckedListBox { Location = new Point(12, 44), Size = new Size(448, 200), CheckOnClick = true };
        private readonly CheckBox _build = new CheckBox { Location = new Point(12, 252), Text = "Build", Checked = true };
        private readonly CheckBox _publish = new CheckBox { Location = new Point(120, 252), Text = "Publish" };
        /// <summary>
        /// The project url now shown, or null when there is none; OnValidateInput refuses to accept
        /// the dialog while it is null.
        /// </summary>
        private Url _projectUrl;

        public SelectProjectTargetsDialog()
        {
            Text = "Build Targets";
            ClientSize = new Size(472, 284);
            Controls.AddRange(new Control[] { _project, _browse, _targets, _build, _publish });
            _browse.Click += (sender, e) => BrowseProject();
        }

        /// <summary>
        /// The folder the project is browsed in first.
        /// </summary>
        public string InitialDirectory { get; set; }

        public ProjectTargetBuildSelection Selection { get; private set; }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
            // The project or its SourceUrl may be null; either way ShowProject gets null and shows
            // an empty box and an empty list.
            ShowProject(TELTATRO.AppKit.Application.Shared.Project?.SourceUrl?.ToUrl());
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            base.OnValidateInput(e);
            if (_projectUrl == null)
            {
                // a selection always has its project
                e.Cancel = true;
                return;
            }
            // A new selection object is built on each accepted validation, so a later run does not
            // add to an earlier result.
            Selection = new ProjectTargetBuildSelection { ProjectPath = _projectUrl };
            // Build and Publish come from the two dialog-wide check boxes, so all ticked targets
            // share them; with nothing ticked the selection is valid but empty.
            Selection.Selection.AddRange(_targets.CheckedItems.Cast<TargetItem>()
                .Select(t => new ProjectTargetBuildItem { TargetPath = t.Url, Build = _build.Checked, Publish = _publish.Checked }));
        }

        private void BrowseProject()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { InitialDirectory = InitialDirectory })
            {
                AddFilterExtensionList(dialog, "Projects", FileExtensions.FlareProject);
                // Cancelling the file dialog keeps the current project and its ticks.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    ShowProject(new Url(dialog.FileName));
                }
            }
        }

        private void ShowProject(Url url)
        {
            // The url is kept even when the project fails to load, so the dialog can still be
            // accepted, with an empty selection.
            _projectUrl = url;
            _project.Text = url?.ToUIString() ?? string.Empty;
            _targets.Items.Clear();
            // A using statement on a null project is allowed and skips Dispose; a null project
            // leaves the loop with an empty UrlList.
            using (CatapultProject project = url == null ? null : CatapultProject.TryLoadProject(url))
            {
                foreach (Url target in project?.CollectTargets() ?? new UrlList())
                {
                    // Inside the loop the project is never null, since only a loaded project
                    // yields targets; the second argument ticks the project's primary target.
                    _targets.Items.Add(new TargetItem(target, project.TargetFolder), target.EqualsPlain(project.GetPrimaryTargetUrl()));
                }
            }
        }

        // a target shown by its path relative to the targets folder
        private class TargetItem
        {
            private readonly string _name;

            public TargetItem(Url url, IUrl folder)
            {
                Url = url;
                // The display name, the target path relative to the project's target folder, is
                // computed once here, and ToString hands it to the CheckedListBox.
                _name = url.ToRelative(folder).ToFileSystemPath();
            }

            public Url Url { get; }

            public override string ToString()
            {
                return _name;
            }
        }
    }
}
