using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    public partial class Application
    {
        /// <summary>
        /// The pages File > Properties shows for the file a PropertiesEditor holds (set by the start).
        /// </summary>
        public Func<PropertiesEditor, IEnumerable<Dialog>> PropertiesPages { get; set; }

        /// <summary>
        /// File > Properties: the properties dialog of the active editor's file, its unsaved changes saved first; OK saves the file.
        /// </summary>
        private bool OnEditPropertiesCommand(CommandContext cc)
        {
            Editor active = PrimaryEditor.FindActiveEditor();
            if (cc.InUpdate)
            {
                cc.Enabled = PropertiesPages != null && active.CurrentUrl != null && active.CurrentUrl.DoesFileExist();
                return true;
            }
            if (active.HasChangesToSave() && !active.Save())
            {
                cc.Aborted = true;
                return true;
            }
            using (PropertiesEditor editor = new PropertiesEditor())
            using (PropertiesDialog dialog = new PropertiesDialog())
            {
                try
                {
                    editor.Open(active.CurrentUrl);
                }
                catch (System.Xml.XmlException e)
                {
                    active.UA.ReportException(e); // only an XML file has properties here
                    cc.Aborted = true;
                    return true;
                }
                foreach (Dialog page in PropertiesPages(editor))
                {
                    dialog.AddPage(page);
                }
                if (dialog.Run(active) != DialogResult.OK)
                {
                    return true;
                }
                if (!editor.Save())
                {
                    cc.Aborted = true;
                    return true;
                }
                // the editors of the file read what the pages saved (the active one would write its old values back)
                NotifyFileSet(new FileSetEventArgs(FileSetAction.Modify, new List<IUrl> { editor.CurrentUrl }, new List<IUrl> { editor.CurrentUrl }));
            }
            return true;
        }
    }
}
