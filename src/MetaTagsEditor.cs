/*
 * Wraps the meta tags pane view as a document editor. Init creates the view and gives it the
 * project, Open1 loads the URL into it, and validation, saving to memory and selection are
 * delegated to the view. Save writes the file and then patches selector links across the project
 * for renamed tags and enum values. File system and file set events for file tag set files keep
 * the view's list of sets in step.
 */
using System;
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit {
    public class MetaTagsEditor : Editor, IUIUpdateConsumer {
        /// <summary>
        /// Null until Init runs. Of the members that use it, only SelectPrimary checks for null.
        /// </summary>
        public MetaTagsEditorView MetaTagsPaneView { get; private set; }

        public override IPaneView PaneView {
            get {
                return MetaTagsPaneView;
            }
        }

        public override string RegistryRoot {
            get {
                return "MetaTagsEditor";
            }
        }

        public CatapultProject Project {
            get;
        }

        public MetaTagsEditor(CatapultProject project) {
            this.Project = project;
        }

        public override void Init() {
            // The view is created and given the project before base.Init runs, so PaneView is
            // already non-null at that point.
            MetaTagsPaneView = new MetaTagsEditorView(this);
            MetaTagsPaneView.Project = Project;
            base.Init();
        }

        protected override void Open1(IUrl url) {
            MetaTagsPaneView.Load(url);
            base.Open1(url);
        }

        protected override bool ValidateInput() {
            if (!base.ValidateInput()) {
                return false;
            }
            return MetaTagsPaneView.Validate();
        }

        public override bool Save() {
            // StartSaving can decide the outcome early, and a non-null result is returned as-is.
            var earlyReturn = StartSaving();
            if (earlyReturn != null) {
                return earlyReturn.Value;
            }

            // A file counts as new only if it is a local file that does not exist yet. This flag
            // is passed to FinalizeSaving later.
            var isNew = !CurrentUrl.DoesFileExist() && CurrentUrl.Scheme == "file";

            bool savedSuccessfully = false;
            try {
                // The counter is decremented in finally, so it is restored even when saving fails
                // or throws.
                WithinSaving++;

                // For projects that synchronize files, the base copy of a mapped file is saved
                // first, using the original URL when one is set.
                var project = MainRootEditor?.GetCurrentProject() as ISynchronizeProject;
                if (project != null) {
                    var url = CurrentOriginalUrl ?? CurrentUrl;
                    if (project.IsMappedFile(url)) {
                        project.FileSyncProvider?.SaveBaseFile(url);
                    }
                }

                // Renames are gathered before SaveTo and FixOriginalValues run. Selector links are
                // patched only after a successful write, once for tag names and once for enum
                // values.
                var gatheredRenames = MetaTagsPaneView.GatherRenamedTags();
                var gatheredRenamesForEnums = MetaTagsPaneView.GatherRenamedTagEnumValues();
                savedSuccessfully = SaveTo(CurrentUrl);
                if (!savedSuccessfully) {
                    return false;
                }
                MetaTagsPaneView.FixOriginalValues();

                if (gatheredRenames.Count > 0) {
                    CatapultRenamedSelector.PatchSelectorLinks(Project, gatheredRenames, "metaTags");
                }

                if (gatheredRenamesForEnums.Count > 0) {
                    CatapultRenamedSelector.PatchSelectorLinks(Project, gatheredRenamesForEnums, "metaEnums");
                }
            } finally {
                WithinSaving--;
            }
            if (savedSuccessfully) {
                earlyReturn = FinalizeSaving(isNew);
                if (earlyReturn != null) {
                    return earlyReturn.Value;
                }
            }
            return true;
        }

        public override MemoryStream SaveToMemory(IUrl url) {
            return MetaTagsPaneView.Save(url);
        }

        public override void OnAfterDoOperation(Operation op) {
            base.OnAfterDoOperation(op);
        }

        public override void OnAfterUndoOperation(Operation op) {
            base.OnAfterUndoOperation(op);
        }

        public override void OnBeforeUndoOperation(Operation op) {
            base.OnBeforeUndoOperation(op);
        }

        public override void OnBeforeDoOperation(Operation op) {
            base.OnBeforeDoOperation(op);
        }

        /// <summary>
        /// For file tag set files, a change refreshes the set in the view and a creation adds it.
        /// Other files and other change kinds reach only the base handler.
        /// </summary>
        public override void OnFileSystemChangedOutside(FileSystemEventArgs e) {
            var url = new Url(e.FullPath);
            if (e.ChangeType == WatcherChangeTypes.Changed && url.HasExtensionIn(CatapultFileTagSetFile.ExtensionList)) {
                MetaTagsPaneView.UpdateFileTagSet(url);
            }
            if (e.ChangeType == WatcherChangeTypes.Created && url.HasExtensionIn(CatapultFileTagSetFile.ExtensionList)) {
                MetaTagsPaneView.AddFileTagSet(url);
            }
            base.OnFileSystemChangedOutside(e);
        }

        public override void OnFileRenamedOutside(RenamedEventArgs e) {
            base.OnFileRenamedOutside(e);
        }

        public override void OnMainThreadFileSetEvent(FileSetEventArgs e) {
            // Sources and Targets are read at the same index, so they must line up. Add uses the
            // target, Modify renames from source to target, and Delete removes by source.
            for (int i = 0; i < e.Sources.Count; ++i) {
                var url = new Url(e.Sources[i]);
                if (url.HasExtensionIn(CatapultFileTagSetFile.ExtensionList)) {
                    if (e.Action == FileSetAction.Delete) {
                        MetaTagsPaneView.RemoveFileTagSet(url, true);
                    } else if (e.Action == FileSetAction.Add) {
                        MetaTagsPaneView.AddFileTagSet(e.Targets[i]);
                    } else if (e.Action == FileSetAction.Modify) {
                        MetaTagsPaneView.RenameFileTagSet(url, e.Targets[i]);
                    }
                }
            }
            base.OnMainThreadFileSetEvent(e);
        }

        public override void OnFileSystemEventsReenabled() {
            base.OnFileSystemEventsReenabled();
        }

        public override bool Opens(string openAs) {
            // Accepts the find-replace open mode in addition to the modes the base accepts.
            if (openAs == "find-replace") {
                return true;
            }
            return base.Opens(openAs);
        }

        public override IResponder GetFirstResponder() {
            return MetaTagsPaneView.GetFirstResponder();
        }

        public override void SelectPrimary() {
            if (MetaTagsPaneView != null) {
                MetaTagsPaneView.SelectPrimary();
            }
        }

        public override IFindAndReplaceable GetFindAndReplaceable() {
            return null;
        }

        public override bool Select(IUrl url) {
            return MetaTagsPaneView.SelectFromUrl(url);
        }

        protected override void OnOpened() {
            base.OnOpened();
            if (CurrentUrl != null) {
                MetaTagsPaneView.SelectFromUrl(CurrentUrl);
            }
        }

        protected override void OnReopened(IUrl url) {
            base.OnReopened(url);
            MetaTagsPaneView.SelectFromUrl(url);
        }

        void IUIUpdateConsumer.InitiateUpdate() {
            ((IUIUpdateConsumer)MetaTagsPaneView).InitiateUpdate();
        }
    }
}
