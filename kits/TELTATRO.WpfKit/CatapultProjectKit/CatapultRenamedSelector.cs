using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A rename of a meta tag (OldVarName/NewVarName: the long names "&lt;set&gt;&lt;separator&gt;&lt;tag&gt;") or of a
    /// meta enum value (OldVarName/NewVarName: the values; OldVarDef/NewVarDef: the long tag name) in the file Path.
    /// </summary>
    public class CatapultRenamedSelector
    {
        public string OldVarName { get; set; }

        public string NewVarName { get; set; }

        public string OldVarDef { get; set; }

        public string NewVarDef { get; set; }

        public Url Path { get; set; }

        /// <summary>
        /// Applies the renames of each file (keyed by its normalized path) to the file and saves it.
        /// <paramref name="kind"/> is "metaTags" or "metaEnums".
        /// </summary>
        public static void PatchSelectorLinks(CatapultProject project, Dictionary<string, List<CatapultRenamedSelector>> renames, string kind)
        {
            foreach (List<CatapultRenamedSelector> fileRenames in renames.Values.Where(list => list.Count > 0))
            {
                CatapultFile file = project.TryLoadFile(fileRenames[0].Path, false);
                if (file == null)
                {
                    continue;
                }
                int changes = fileRenames.Sum(rename => rename.Patch(project, file.Document, kind == "metaEnums"));
                if (changes > 0)
                {
                    file.Save();
                }
                project.ReleaseFile(file);
            }
        }

        private int Patch(CatapultProject project, XmlDocument document, bool enumValue)
        {
            int changes = 0;
            string longName = enumValue ? OldVarDef : OldVarName;
            foreach (XmlElement set in document.SelectNodes("//*[local-name()='MetaTagSet'][@DefinitionUrl]"))
            {
                // the long name is the set's file name (relative to the meta tag set folder), one separator and the tag name
                string setName = new Url(project.MetaTagSetFolder, set.GetAttribute("DefinitionUrl")).ToRelativeFileNameAndExtension(project.MetaTagSetFolder);
                if (longName.Length <= setName.Length + 1 || !longName.StartsWith(setName))
                {
                    continue;
                }
                string tagName = longName.Substring(setName.Length + 1);
                foreach (XmlElement tag in set.ChildNodes.OfType<XmlElement>().Where(t => t.LocalName == "MetaTag" && t.GetAttribute("Name") == tagName))
                {
                    if (!enumValue)
                    {
                        tag.SetAttribute("Name", NewVarName.Substring(setName.Length + 1));
                        changes++;
                        continue;
                    }
                    string[] values = tag.GetAttribute("Content").Split(',');
                    if (values.Contains(OldVarName))
                    {
                        tag.SetAttribute("Content", string.Join(",", values.Select(v => v == OldVarName ? NewVarName : v)));
                        changes++;
                    }
                }
            }
            return changes;
        }
    }
}
