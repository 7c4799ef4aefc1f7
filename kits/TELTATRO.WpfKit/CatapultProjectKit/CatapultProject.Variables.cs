/*
 * Gathers the Variable elements of the project's variable set files into one map from long name to
 * definition text, passing over files that cannot be read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    public partial class CatapultProject
    {
        /// <summary>
        /// The project's variables by long name ("set file name.variable name"), with their definitions.
        /// </summary>
        public Dictionary<string, string> CollectVariables()
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            foreach (Url url in CollectFiles(ProjectFolder, CatapultVariableSetFile.ExtensionList))
            {
                XmlDocument document = SnippetCache.TryLoad(url, EditorHelper.XmlDocumentLoader);
                // A null document from a failed read gives an empty sequence, and only Variable
                // children of the root element count.
                foreach (XmlElement element in document?.SelectNodes("/*/Variable").Cast<XmlElement>() ?? Enumerable.Empty<XmlElement>())
                {
                    // The indexer makes a repeated long name replace its earlier entry instead of
                    // throwing.
                    variables[VariableFormatter.FormatLongVariable(url.GetFileName(), element.GetAttribute("Name"))] = element.InnerText;
                }
            }
            return variables;
        }
    }
}
