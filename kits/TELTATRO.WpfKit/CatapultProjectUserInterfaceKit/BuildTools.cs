using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    /// <summary>
    /// The browsers a target's output can be viewed with: name to program path, from the setting
    /// "ViewOutputBrowsers" ("name=path;name=path"). With none the output opens in the system's default program.
    /// </summary>
    public class TargetViewWithController
    {
        public static TargetViewWithController Instance { get; } = new TargetViewWithController();

        public Dictionary<string, string> GetOpenWithMap(object targetType, Lazy<CatapultProject> project, Url targetUrl, object options)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (string entry in Registry.Shared.GetString("ViewOutputBrowsers", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2)
                {
                    map[pair[0]] = pair[1];
                }
            }
            return map;
        }

        /// <summary>
        /// Adds one "view with" item per browser under <paramref name="parent"/>; the browser's path is the command's argument.
        /// </summary>
        public void CreateBrowserMapToolStripMenu(IResponder responder, Dictionary<string, string> map, ToolStripMenuItem parent, bool fromBuildWindow)
        {
            foreach (KeyValuePair<string, string> browser in map)
            {
                new ProjectViewTargetOutputWithBrowserCommand { IsFromBuildWindow = fromBuildWindow }
                    .AddTo(responder, parent.DropDown, browser.Value).Text = browser.Key;
            }
        }

        public void CreateBrowserMapContextMenu(IResponder responder, Dictionary<string, string> map, ContextMenuStrip menu, bool fromBuildWindow)
        {
            foreach (KeyValuePair<string, string> browser in map)
            {
                new ProjectViewTargetOutputWithBrowserCommand { IsFromBuildWindow = fromBuildWindow }
                    .AddTo(responder, menu, browser.Value).Text = browser.Key;
            }
        }
    }

    /// <summary>
    /// Deletes the generated files of a target (its output folders).
    /// </summary>
    public static class DeleteFilesController
    {
        public static void DeleteFiles(Editor owner, Url targetUrl, UrlList folders)
        {
            foreach (Url folder in folders)
            {
                try
                {
                    Directory.Delete(folder.ToFileSystemPath(), true);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    owner.UA.ReportException(string.Format("The folder {0} cannot be deleted - {1}", folder.ToUIString(), e.Message));
                }
            }
        }
    }
}
