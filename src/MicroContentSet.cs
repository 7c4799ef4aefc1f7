/*
 * Gives one way to work with a micro content set, whether it is open in an editor or exists only
 * as a file. Load first looks for an open editor that contains the URL. If it finds one, it uses
 * that editor's model and loads no file; otherwise it loads the file into a new model. Save,
 * Unlink and RemoveLinked check Editor: with an open editor, Save hands off to it and the other
 * two do nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MicroContentSet
    {
        public MicroContentSet(CatapultProject project, IUrl url) {
            Project = project;
            Load(url);
        }

        public CatapultProject Project { get; }
        public CatapultFile File { get; private set; }

        public MicroContentEditor Editor { get; private set; }
        public MicroContentSetModel Model { get; private set; }
        /// <summary>
        /// The editor's saved url is preferred; otherwise the loaded file's source url is used.
        /// </summary>
        public IUrl Url => Editor?.SavedUrl ?? File?.SourceUrl;

        public bool Save() {
            if (Editor != null) {
                return Editor.Save();
            }

            // The model is written into the file's document before the file is serialized to
            // memory and written to disk.
            Model.Save(Model.Document);
            using (var memory = File.SaveToMemory()) {
                return FileSystem.Shared.TryWriteToDisk(memory, File.SourceUrl);
            }
        }

        public MicroContentModel[] FindLinkedContents(IUrl url) {
            // The url is made relative to this set's url and compared with each entry's link,
            // using invariant culture and ignoring case.
            var link = url.ToUrl().ToRelativeFile(Url).ToString();
            return Model.Where(mc => string.Equals(link, mc.LinkTo, StringComparison.InvariantCultureIgnoreCase)).ToArray();
        }

        /// <summary>
        ///     This method should be called by removing the associated file, the node don't have the .xml response
        /// </summary>
        /// <param name="url">Url to associated file</param>
        /// <param name="responseXml">The xml of the associated file</param>
        public void Unlink(IUrl url, string responseXml) {
            if (Editor != null) {
                return;
            }

            // Each link is resolved against the set's base url. The given XML is passed as the
            // data to load, so the content comes from that text.
            var linkUrl = Url.ToBaseUrl();
            foreach (var mc in FindLinkedContents(url)) {
                var result = MicroContentHelper.LoadLink(linkUrl, mc.LinkTo, new MicroContentHelper.LoadLinkOptions {
                    Data = responseXml,
                    UpdateRelativeLinks = true,
                    WriteErrorToBody = false,
                    ConditionTagExpression = mc.ConditionTagExpression,
                    VariablesOverride = mc.VariablesOverride,
                    Stylesheets = mc.SetModel.Stylesheets,
                    OnlyLocalStylesheets = mc.SetModel.OnlyLocalStylesheets
                }, new ChangeTracker(null), EditorHelper.XmlDocumentLoader);

                // The link is cleared and the loaded document becomes the entry's own response.
                mc.LinkTo = null;
                mc.Response = MicroContentHelper.DocumentToResponse(result.Document);
            }
        }

        /// <summary>
        ///     Removes the links to the given URL.
        /// </summary>
        /// <param name="url">The URL of the file that got removed.</param>
        public void RemoveLinked(IUrl url) {
            if (Editor != null) {
                return;
            }

            foreach (var mc in FindLinkedContents(url)) {
                Model.Remove(mc);
            }
        }

        protected void Load(IUrl url) {
            // When there is no application or no matching editor, the set is loaded from the
            // project file.
            Editor = Application.Shared?.PrimaryEditor?.FindContainedEditor(url) as MicroContentEditor;
            if (Editor != null) {
                Model = Editor.ViewModel.MicroContentSet;
                return;
            }

            Model = new MicroContentSetModel();
            File = Project.LoadFile(url, false, true);
            Model.Load(File.Document);
        }
    }
}
