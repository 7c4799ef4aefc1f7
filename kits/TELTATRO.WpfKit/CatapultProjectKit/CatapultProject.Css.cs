using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    public partial class CatapultProject
    {
        /// <summary>The condition tag sets (.flcts) of the project.</summary>
        public UrlList CollectConditionTagSets()
        {
            UrlList list = new UrlList();
            string folder = BaseUrl == null ? null : BaseUrl.ToFileSystemPath();
            if (folder != null && Directory.Exists(folder))
            {
                list.AddRange(Directory.GetFiles(folder, "*." + FileExtensions.ConditionTagSet, SearchOption.AllDirectories).OrderBy(x => x).Select(x => new Url(x)));
            }
            return list;
        }

        /// <summary>
        /// The condition tags of the project as "Set.Tag" (the set is the file's name) with their color (the
        /// BackgroundColor attribute, "" if none): each element with a Name attribute in a condition tag set.
        /// </summary>
        public List<KeyValuePair<string, string>> CollectConditionTags()
        {
            var tags = new List<KeyValuePair<string, string>>();
            foreach (Url url in CollectConditionTagSets())
            {
                string set = Path.GetFileNameWithoutExtension(url.ToFileSystemPath());
                XmlDocument document = new XmlDocument();
                try
                {
                    document.Load(url.ToFileSystemPath());
                }
                catch (System.Exception e) when (e is XmlException || e is IOException)
                {
                    continue;
                }
                foreach (XmlElement element in document.DocumentElement.SelectNodes("*[@Name]"))
                {
                    tags.Add(new KeyValuePair<string, string>(set + "." + element.GetAttribute("Name"), element.GetAttribute("BackgroundColor")));
                }
            }
            return tags;
        }
    }
}
