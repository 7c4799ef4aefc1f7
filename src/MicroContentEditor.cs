/*
 * Hosts a micro content pane inside the editor framework: Init creates the MicroContentEditorView,
 * and most overrides call base and then hand the same event or request to that pane. Loading
 * copies every node's Id into OriginalId. On save, nodes whose Id no longer matches are looked up
 * among the incoming links recorded by the project's content analyzer, and the linking files are
 * checked out together with this one. This file is then written, the old fragment links in those
 * files or in the project file are rewritten, and the snapshot is refreshed. Init must run before
 * any member that reads _paneView.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
    public partial class MicroContentEditor :
        Editor,
        IUIUpdateConsumer
    {
        /// <summary>
        /// Created in Init and null until then; members that dereference it without a null check,
        /// ViewModel included, throw if they are called earlier.
        /// </summary>
        private MicroContentEditorView _paneView;

        public override IPaneView PaneView
        {
            get { return _paneView; }
        }

        public override string RegistryRoot
        {
            get { return "MicroContentEditor"; }
        }

        public MicroContentEditorViewModel ViewModel
        {
            get { return _paneView.MicroContentEditorViewModel; }
        }

        public MicroContentEditor()
        {
			EnableInfoBar = true;
		}


        public override void Init()
        {
            // The pane is assigned before base.Init, so PaneView already returns it rather than
            // null while the base initialization runs.
            _paneView = new MicroContentEditorView(this);
            base.Init();
        }


        protected override void Open1(IUrl url)
        {
            // After the pane loads the URL, each node's Id is copied into OriginalId. Save later
            // treats any node whose two values differ as renamed, for example a node with
            // OriginalId "intro" and Id "overview".
            _paneView.Load(url);
            foreach (MicroContentNode mc in ViewModel.Nodes)
            {
                mc.OriginalId = mc.Id;
            }
            base.Open1(url);
        }


        public override bool Save()
        {
            // A non-null result from StartSaving ends the save at once with that value; only null
            // lets the save continue.
            bool? handled = StartSaving();
            if (handled != null)
            {
                return (bool)handled;
            }

            // True only when a file-scheme URL has no file on disk yet, as on the first save of a
            // new file. It is read before anything is written and is later passed to
            // FinalizeSaving.
            bool before        = !CurrentUrl.DoesFileExist() && CurrentUrl.Scheme == "file";
            bool saved         = false;

            try
            {
                // Incremented here and decremented in finally, so the counter stays balanced
                // through the early Cancel returns and through exceptions.
                WithinSaving++;

                // save editors contained in this editor
                foreach (Editor ed in RootEditor.ContainedEditors)
                {
                    // Nested editors owned by this one are saved first when they have pending
                    // changes; editors owned by another editor are skipped.
                    if (ed.OwnerEditor == this && ed.HasChangesToSave())
                    {
                        ed.Save();
                    }
                }

                bool autoCheckOutOnSave    = Registry.Shared.GetBool("SourceControl/AutoCheckOutOnSave", true);
                bool autoLockOnSave        = Registry.Shared.GetBool("SourceControl/AutoLockOnSave", false);
                CheckOutAction action      = autoCheckOutOnSave ? CheckOutAction.CheckOut : CheckOutAction.NoCheckOut;

                // Holds null or a map from each other file that links to a renamed ID to the old
                // IDs it links. With no such files, only this file is checked out, and that step
                // is skipped during a save-all batch. Otherwise this file and every affected file
                // are checked out together, even in a batch. Cancel in either case aborts the save
                // with false.
                Dictionary<Url, HashSet<string>> otherFiles = GetOtherFilesAffectedByIdsRenaming();
                if (otherFiles == null || otherFiles.Count == 0)
                {
                    if (!SaveAllBatch && TryCheckOut(action, autoLockOnSave) == DialogAllResult.Cancel)
                    {
                        return false;
                    }
                }
                else
                {
                    UrlList urls = new UrlList {CurrentUrl.ToUrl()};
                    urls.AddRange(otherFiles.Keys);
                    if (TryCheckOut(urls, action, autoLockOnSave) == DialogAllResult.Cancel)
                    {
                        return false;
                    }
                }

                // synchronization service integration:
                ISynchronizeProject syncPro = MainRootEditor?.GetCurrentProject() as ISynchronizeProject;
                if (syncPro != null)
                {
                    // The original URL is preferred when it is set; for a mapped file, the sync
                    // provider saves the base file before the new content is written.
                    IUrl origUrl = CurrentOriginalUrl ?? CurrentUrl;
                    if (syncPro.IsMappedFile(origUrl))
                    {
                        syncPro.FileSyncProvider?.SaveBaseFile(origUrl);
                    }
                }


                // save ourself
                saved = SaveTo(CurrentUrl);
                // Links in other files are rewritten, and OriginalId refreshed, only after this
                // file was written successfully; the refresh keeps the next save from finding the
                // same renames again.
                if (saved)
                {
                    if (otherFiles != null)
                    {
                        UpdateOtherAffectedFiles(otherFiles);
                    }

                    foreach (MicroContentNode mc in ViewModel.Nodes)
                    {
                        mc.OriginalId = mc.Id;
                    }
                }
            }
            finally
            {
                WithinSaving--;
            }

            if (saved)
            {
                // Runs only after a successful write; a non-null result from FinalizeSaving
                // replaces the plain saved flag.
                handled        = FinalizeSaving(before);
                if (handled != null)
                {
                    return (bool)handled;
                }
            }

            return saved;
        }


        public override MemoryStream SaveToMemory(IUrl url)
        {
            _paneView.FinishEditing();
            return _paneView.Save();
        }

        public override void OnAfterDoOperation(Operation op)
        {
            // Each before/after hook for doing and undoing runs the base handling first and then
            // forwards the same operation to the pane.
            base.OnAfterDoOperation(op);

            _paneView.OnAfterDoOperation(op);
        }


        public override void OnAfterUndoOperation(Operation op)
        {
            base.OnAfterUndoOperation(op);

            _paneView.OnAfterUndoOperation(op);
        }


        public override void OnBeforeUndoOperation(Operation op)
        {
            base.OnBeforeUndoOperation(op);

            _paneView.OnBeforeUndoOperation(op);
        }


        public override void OnBeforeDoOperation(Operation op)
        {
            base.OnBeforeDoOperation(op);

            _paneView.OnBeforeDoOperation(op);
        }


        public override void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
            // File system notifications follow the same order: the base handler runs first, then
            // the pane's.
            base.OnFileSystemChangedOutside(e);
            _paneView.OnFileSystemChangedOutside(e);
        }


        public override void OnFileRenamedOutside(RenamedEventArgs e)
        {
            base.OnFileRenamedOutside(e);
            _paneView.OnFileRenamedOutside(e);
        }


        public override void OnMainThreadFileSetEvent(FileSetEventArgs e)
        {
            base.OnMainThreadFileSetEvent(e);
            _paneView.OnMainThreadFileSetEvent(e);
        }


        public override void OnFileSystemEventsReenabled()
        {
            base.OnFileSystemEventsReenabled();
            _paneView.OnFileSystemEventsReenabled();
        }


        public override bool Opens(string openAs)
        {
            // Claims the "find-replace" open mode unconditionally; every other mode is decided by
            // the base class.
            if (openAs == "find-replace")
            {
                return true;
            }

            return base.Opens(openAs);
        }


        public override IResponder GetFirstResponder()
        {
            return _paneView.GetFirstResponder();
        }


        public override void SelectPrimary()
        {
            // Does nothing when the pane is null, so a call before Init is tolerated.
            _paneView?.SelectPrimary();
        }


        public override Editor GetFindAndReplaceDialogHost()
        {
            // The active node's response editor hosts the find-and-replace dialog only when that
            // node has no LinkTo. With no active node, or with a linked one, null is returned.
            var activeNode = ViewModel?.ActiveContentNode;
            if (activeNode != null && activeNode.LinkTo == null)
            {
                return activeNode.AssociatedResponseEditor;
            }
            return null;
        }

        public override IFindAndReplaceable GetFindAndReplaceable()
        {
            // The pane is the find-and-replace target, while the dialog host comes from
            // GetFindAndReplaceDialogHost.
            return _paneView;
        }

        public override bool Select(IUrl url)
        {
            return _paneView.SelectFromUrl(url);
        }


        public override void AddPropertyBagChanges(Operation op, PropertyBag bag)
        {
            // The operation is named and tied to the currently selected path before base adds the
            // property changes.
            op.Name             = S.Get(199, "Change Properties");
            op.OperationSelection = ViewModel.SelectedPath;

            base.AddPropertyBagChanges(op, bag);
        }


        protected override void OnClosed(EventArgs e)
        {
            // Closes each node's associated response editor and clears the reference. It then
            // detaches the pane from the shared find-replace controller before the base close
            // logic runs.
            if (ViewModel != null)
            {
                foreach (MicroContentNode mc in ViewModel.Nodes)
                {
                    if (mc.AssociatedResponseEditor != null)
                    {
                        mc.AssociatedResponseEditor.PerformClose();
                        mc.AssociatedResponseEditor = null;
                    }
                }
            }

            Application.Shared.PrimaryMdiEditor.FindReplaceController.ResetCurrentInFilesController(_paneView);
            
            base.OnClosed(e);
        }


        protected override void OnOpened()
        {
            base.OnOpened();

            // After opening, the pane selects what CurrentUrl points to; OnReopened does the same
            // with the reopened URL.
            if (CurrentUrl != null)
            {
                _paneView.SelectFromUrl(CurrentUrl);
            }
        }


        protected override void OnReopened(IUrl url)
        {
            base.OnReopened(url);

            _paneView.SelectFromUrl(url);
        }


        /// <summary>
        /// Update requests go to the pane through its own IUIUpdateConsumer implementation.
        /// </summary>
        void IUIUpdateConsumer.InitiateUpdate()
        {
            ((IUIUpdateConsumer) _paneView).InitiateUpdate();
        }

		protected override void RunApplyMicroContentPropertyBagOperation(PropertyBag bag, string pretty)
		{
			// Applies the bag to the active node as one named operation holding a single
			// PropertyChange, then refreshes the command UI for the originator when it is a
			// responder.
			Operation op = StartOperation(pretty);

			op.AddChange(new PropertyChange(ViewModel.ActiveContentNode, bag));

			op.Run();

			if (op.Originator is IResponder)
			{
				CommandRouter.UpdateUI(op.Originator as IResponder);
			}
		}

		/// <summary>
		/// Collects the old IDs of renamed nodes, then scans the project's incoming links to this
		/// file and keeps the rows whose fragment is one of those IDs. Rows with a DBNull path or
		/// fragment are skipped, and a file that links the same old ID twice stores it once.
		/// Returns null when nothing was renamed, there is no project, or no link matches. Example:
		/// "intro" renamed to "overview" plus a row with Path "Topics/a.htm" and Fragment "intro"
		/// gives { BaseUrl+Topics/a.htm: {"intro"} }.
		/// </summary>
		private Dictionary<Url, HashSet<string>> GetOtherFilesAffectedByIdsRenaming()
        {
            Dictionary<Url, HashSet<string>> otherFiles = null;

            HashSet<string> originalIdsChanged          = new HashSet<string>();
            foreach (MicroContentNode mc in ViewModel.Nodes)
            {
                if (mc.OriginalId != mc.Id)
                {
                    originalIdsChanged.Add(mc.OriginalId);
                }
            }
            if (originalIdsChanged.Count == 0)
            {
                return otherFiles;
            }

            CatapultProject pro = RootEditor.GetCurrentProject();
            if (pro == null)
            {
                return otherFiles;
            }

            DataTable linksTable = pro.ContentAnalyzer.LookupIncomingFileLinks(CurrentUrl);
            foreach (DataRow row in linksTable.Rows)
            {
                object targetPath      = row["Path"];
                object targetFragment  = row["Fragment"];
                if (targetPath != DBNull.Value && targetFragment != DBNull.Value)
                {
                    string filePath = targetPath as string;
                    string fragment = targetFragment as string;
                    if (originalIdsChanged.Contains(fragment))
                    {
                        if (otherFiles == null)
                        {
                            otherFiles = new Dictionary<Url, HashSet<string>>();
                        }
                        Url target             = new Url(pro.BaseUrl, filePath);
                        HashSet<string> ids;
                        if (!otherFiles.TryGetValue(target, out ids))
                        {
                            ids                     = new HashSet<string>();
                            otherFiles[target]      = ids;
                        }
                        ids.Add(fragment);
                    }
                }
            }

            return otherFiles;
        }

        /// <summary>
        /// Rewrites links to renamed IDs in the files that GetOtherFilesAffectedByIdsRenaming
        /// found, and returns how many links changed. For every renamed node, oldUrls and newUrls
        /// map its old ID to this file's URL carrying the old or the new fragment: "intro" maps to
        /// file#intro in oldUrls and to file#overview in newUrls. Entries for this file itself and
        /// for files missing on disk are skipped. The project source file is updated through the
        /// project object, any other file is loaded and updated itself, and each is saved only if
        /// its own count rose.
        /// </summary>
        private int UpdateOtherAffectedFiles(Dictionary<Url, HashSet<string>> otherFiles)
        {
            int changes         = 0;
            
            CatapultProject pro = RootEditor.GetCurrentProject();
            if (pro == null)
            {
                return changes;
            }

            Dictionary<string, Url> oldUrls     = new Dictionary<string, Url>();
            Dictionary<string, Url> newUrls     = new Dictionary<string, Url>();
            
            foreach (MicroContentNode mc in ViewModel.Nodes)
            {
                // Nodes with a null OriginalId are left out, so their IDs never produce a rename.
                if (mc.OriginalId != null && mc.OriginalId != mc.Id)
                {
                    Url oldUrl              = CurrentUrl.Clone();
                    oldUrl.Fragment         = mc.OriginalId;
                    oldUrls[mc.OriginalId]  = oldUrl;

                    Url newUrl              = CurrentUrl.Clone();
                    newUrl.Fragment         = mc.Id;
                    newUrls[mc.OriginalId]  = newUrl;
                }
            }

            List<CatapultFile> tempFiles        = new List<CatapultFile>();

            foreach (var kvp in otherFiles)
            {
                Url url             = kvp.Key;

                if (url.Equals(CurrentUrl))
                {
                    continue;
                }

                HashSet<string> ids = kvp.Value;
                if (url.DoesFileExist())
                {
                    if (url.Equals(pro.SourceUrl))
                    {
                        int originChanges = changes;
                        foreach (string id in ids)
                        {
                            Url originalTarget;
                            Url newTarget;
                            if (oldUrls.TryGetValue(id, out originalTarget) && newUrls.TryGetValue(id, out newTarget))
                            {
                                changes += pro.RenameLinks(originalTarget, newTarget);
                            }
                        }
                        if (changes > originChanges)
                        {
                            pro.Save();
                        }
                        continue;
                    }
                    Url propertyUrl     = url.Clone();
                    // A URL ending in one of the FileSystem.PropertyFileExtension extensions is
                    // loaded with that extension removed.
                    if (propertyUrl.HasExtensionIn(FileSystem.PropertyFileExtension))
                    {
                        propertyUrl     = url.RemoveExtension();
                    }
                    CatapultFile file   = pro.TryLoadFile(propertyUrl, false);
                    if (file != null)
                    {
                        // The running total is captured before this file, so the file is saved
                        // only when it gained changes itself, not because earlier files did.
                        int fileChanges = changes;
                        foreach (string id in ids)
                        {
                            Url originalTarget;
                            Url newTarget;
                            if (oldUrls.TryGetValue(id, out originalTarget) && newUrls.TryGetValue(id, out newTarget))
                            {
                                changes += file.RenameLinks(originalTarget, newTarget);
                            }
                        }
                        if (changes > fileChanges)
                        {
                            file.Save();
                        }
                    }
                }
            }

            foreach (CatapultFile tempFile in tempFiles)
            {
                pro.ReleaseFile(tempFile);
            }

            return changes;
        }
    }
}
