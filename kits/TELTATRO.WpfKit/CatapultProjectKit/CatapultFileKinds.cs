using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A target: &lt;CatapultTarget Type="HTML5" OutputFolder="Output/HTML5/"/&gt;. The type names the output
    /// format (HTML5, XPS, FrameMaker, EPUB, DITA, PDF, ...); the output folder is relative to the project's folder.
    /// </summary>
    public class CatapultTargetFile : CatapultFile
    {
        public CatapultTargetFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => "fltar";

        public static string ExtensionList => Extension;

        /// <summary>
        /// The output format.
        /// </summary>
        public string Type => Document.DocumentElement?.GetAttribute("Type") ?? string.Empty;

        public bool IsXps => IsType("XPS");

        public bool IsFrameMaker => IsType("FrameMaker");

        public bool IsEpub => IsType("EPUB");

        public bool IsDita => IsType("DITA");

        /// <summary>
        /// The folder the build writes the output to: OutputFolder of the target, else Output/&lt;target name&gt;/.
        /// </summary>
        public IUrl OutputFolder
        {
            get
            {
                string folder = Document.DocumentElement?.GetAttribute("OutputFolder");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = "Output/" + SourceUrl.GetFileName() + "/";
                }
                return new Url(Project.BaseUrl, folder.EndsWith("/") ? folder : folder + "/");
            }
        }

        /// <summary>
        /// The folder of the project's targets, which target names are shown relative to.
        /// </summary>
        public IUrl TopFolder => Project.TargetFolder;

        /// <summary>
        /// The file that tells what the last build of the target wrote (in <paramref name="outputFolder"/>,
        /// an IUrl, or in OutputFolder when null); null when the target was not built.
        /// </summary>
        public CatapultTargetOutputFile LoadOutputFile(object outputFolder)
        {
            Url url = CatapultTargetOutputFile.GetUrl(this, outputFolder as IUrl);
            if (!url.DoesFileExist())
            {
                return null;
            }
            CatapultTargetOutputFile file = new CatapultTargetOutputFile(Project, url);
            file.Load();
            return file;
        }

        /// <summary>
        /// The small image of the type of the target <paramref name="url"/> ("Target&lt;Type&gt;16"), or null.
        /// </summary>
        public static Image GetSmallImagePathForType(ExternalImageManager images, Url url)
        {
            using (CatapultProject project = new CatapultProject())
            {
                CatapultTargetFile target = project.TryLoadFile(url, false) as CatapultTargetFile;
                return target == null ? null : images.GetImage("Target" + target.Type + "16");
            }
        }

        private bool IsType(string type)
        {
            return string.Equals(Type, type, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// What a build wrote, in the output folder: &lt;CatapultTargetOutput GeneratedTarget="Default.htm"&gt;&lt;File Path="..."/&gt;...
    /// (paths relative to the output folder).
    /// </summary>
    public class CatapultTargetOutputFile : CatapultFile
    {
        public CatapultTargetOutputFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => "fltarout";

        /// <summary>
        /// The main file of the output (the one a viewer opens), or null.
        /// </summary>
        public IUrl GeneratedTarget
        {
            get
            {
                string path = Document.DocumentElement?.GetAttribute("GeneratedTarget");
                return string.IsNullOrEmpty(path) ? null : new Url(SourceUrl.ToFolder(), path);
            }
        }

        /// <summary>
        /// Every file the build wrote.
        /// </summary>
        public IEnumerable<Url> Files
        {
            get
            {
                return Document.SelectNodes("/*/File/@Path").Cast<XmlAttribute>()
                    .Select(a => new Url(SourceUrl.ToFolder(), a.Value)).ToList();
            }
        }

        /// <summary>
        /// Where the output file of <paramref name="target"/> lies: &lt;output folder&gt;/&lt;target name&gt;.fltarout.
        /// </summary>
        public static Url GetUrl(CatapultTargetFile target, IUrl outputFolder)
        {
            return new Url(outputFolder ?? target.OutputFolder, target.SourceUrl.GetFileName() + "." + Extension);
        }
    }

    /// <summary>
    /// A file tag set: &lt;CatapultFileTagSet&gt;&lt;FileTag Name="..."/&gt;...&lt;/CatapultFileTagSet&gt;.
    /// </summary>
    public class CatapultFileTagSetFile : CatapultFile
    {
        public CatapultFileTagSetFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => "flfts";

        public static string ExtensionList => Extension;

        public string Name => SourceUrl.GetFileName();

        /// <summary>
        /// The names of the set's tags, in file order.
        /// </summary>
        public string[] CollectNames()
        {
            return Document.SelectNodes("/*/FileTag/@Name").Cast<XmlAttribute>().Select(a => a.Value).ToArray();
        }
    }

    /// <summary>
    /// A meta tag set: the definitions of its meta tags (read and written by the meta tag model).
    /// </summary>
    public class CatapultMetaTagSetFile : CatapultFile
    {
        public CatapultMetaTagSetFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => "flmts";

        public static string ExtensionList => Extension;
    }

    /// <summary>
    /// A micro content set (see the micro content model for its elements).
    /// </summary>
    public class CatapultMicroContentFile : CatapultFile
    {
        public CatapultMicroContentFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => FileExtensions.MicroContent;

        public static string ExtensionList => Extension;

        /// <summary>
        /// The tags a response may not hold: they are removed from a response that is pasted or loaded.
        /// </summary>
        public static string[] TagsToRemove { get; } = { "html", "head", "title", "link", "meta", "script", "style" };

        /// <summary>
        /// The tags whose content stays in a response while the tag itself is removed.
        /// </summary>
        public static string[] TagsToUnbind { get; } = { "body", "div", "span" };

        public XmlElement XmlRoot => Document.DocumentElement;
    }

    public class CatapultMultimediaFile
    {
        public static string ExtensionList => "avi;mov;mp3;mp4;mpg;mpeg;ogg;swf;wav;webm;wmv";
    }

    public class CatapultPictureFile
    {
        public static string ExtensionList => "bmp;emf;gif;ico;jpe;jpeg;jpg;png;svg;tif;tiff;webp;wmf";
    }

    /// <summary>
    /// A variable set file: its content is a <see cref="VariableSet"/>.
    /// </summary>
    public class CatapultVariableSetFile : CatapultFile
    {
        public CatapultVariableSetFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => "flvar";

        public static string ExtensionList => Extension;
    }

    /// <summary>
    /// A variable: its name and its definition (the text it stands for).
    /// </summary>
    public class Variable
    {
        public string Name { get; set; }

        public string Definition { get; set; }
    }

    /// <summary>
    /// Variables by name, written as &lt;CatapultVariableSet&gt;&lt;Variable Name="..."&gt;definition&lt;/Variable&gt;...
    /// (the content of a variable set file, and the overrides a snippet or micro content holds).
    /// </summary>
    public partial class VariableSet
    {
        private readonly List<Variable> _variables = new List<Variable>();

        public int Count => _variables.Count;

        /// <summary>
        /// The variable named <paramref name="name"/>, or null.
        /// </summary>
        public Variable Lookup(string name)
        {
            return _variables.FirstOrDefault(v => v.Name == name);
        }

        /// <summary>
        /// Replaces the variables with those of <paramref name="text"/> (none for a null or empty text).
        /// </summary>
        public void LoadFromString(string text)
        {
            _variables.Clear();
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            foreach (XmlElement element in document.SelectNodes("/*/Variable"))
            {
                _variables.Add(new Variable { Name = element.GetAttribute("Name"), Definition = element.InnerText });
            }
        }

        /// <summary>
        /// The variables as text; empty when there are none.
        /// </summary>
        public string SaveToString()
        {
            if (_variables.Count == 0)
            {
                return string.Empty;
            }
            XmlDocument document = new XmlDocument();
            XmlElement root = (XmlElement)document.AppendChild(document.CreateElement("CatapultVariableSet"));
            foreach (Variable variable in _variables)
            {
                XmlElement element = (XmlElement)root.AppendChild(document.CreateElement("Variable"));
                element.SetAttribute("Name", variable.Name);
                element.InnerText = variable.Definition ?? string.Empty;
            }
            return document.OuterXml;
        }
    }
}
