// Stand-in for the build engine, which compiles a target into a help system and is not rebuilt here:
// it writes one page per topic (the topic copied as it is) into the target's output folder, with the
// output file that lists them. FrameMaker output is not available.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultMdiEditorApi
{
    /// <summary>
    /// The settings of the build engine.
    /// </summary>
    public class CompilerSettings
    {
        public static CompilerSettings Shared { get; } = new CompilerSettings();

        /// <summary>
        /// True: builds run apart from the user interface (in the build queue).
        /// </summary>
        public bool UseOutOfProcessBuild => true;
    }

    public static class TargetCompilerLoaderClient
    {
        public static TargetCompiler CreateCompiler(CatapultTargetFile target)
        {
            return new TargetCompiler();
        }
    }

    public class TargetCompiler : ITargetCompiler
    {
        public bool Compile(CatapultProject project, CatapultTargetFile target, TextWriter log, IProgress<double> progress, CancellationToken token)
        {
            if (target.IsFrameMaker)
            {
                log.WriteLine("FrameMaker is not available: the target cannot be built.");
                return false;
            }
            UrlList topics = FileSystem.Shared.CollectFiles(project.ContentFolder, Url.ExtensionListToPatternList(FileExtensions.Topic), FileTreeOperation.Everything, HiddenAttributeOperation.DoNotShow);
            string output = target.OutputFolder.ToFileSystemPath();
            Directory.CreateDirectory(output);
            XmlDocument list = new XmlDocument();
            XmlElement root = (XmlElement)list.AppendChild(list.CreateElement("CatapultTargetOutput"));
            for (int i = 0; i < topics.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                string page = topics[i].ToRelative(project.ContentFolder).ToFileSystemPath();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(output, page)));
                File.Copy(topics[i].ToFileSystemPath(), Path.Combine(output, page), true);
                log.WriteLine("Compiled " + page);
                ((XmlElement)root.AppendChild(list.CreateElement("File"))).SetAttribute("Path", page.Replace('\\', '/'));
                progress.Report(100.0 * (i + 1) / topics.Count);
            }
            if (topics.Count > 0)
            {
                root.SetAttribute("GeneratedTarget", root.FirstChild.Attributes["Path"].Value);
            }
            list.Save(CatapultTargetOutputFile.GetUrl(target, null).ToFileSystemPath());
            log.WriteLine("{0} topics written to {1}", topics.Count, output);
            return true;
        }

        public bool Publish(CatapultTargetFile target, string cloud, TextWriter log)
        {
            log.WriteLine("Publishing to {0} is not available.", cloud);
            return false;
        }

        /// <summary>
        /// Opens the output file in <paramref name="browser"/> (a program's path), or in the system's default program.
        /// </summary>
        public Task ViewFinalTargetAsync(Url outputFile, string browser)
        {
            if (string.IsNullOrEmpty(browser))
            {
                FileSystem.Shared.SendFile("default", outputFile);
            }
            else
            {
                Process.Start(browser, "\"" + outputFile.ToFileSystemPath() + "\"");
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
