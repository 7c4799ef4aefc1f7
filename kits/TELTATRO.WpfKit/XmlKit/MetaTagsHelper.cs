/*
 * Builds the meta tag set models for one file. A meta tag set file gets only the set it defines.
 * Any other file gets a model per loadable project set. Each model starts from the definition's
 * default, then the ancestors in turn (the project file, the target, the master page), each
 * overriding the inherited value. Next come the file's own values, and last a custom set of the
 * file's loose tags. GetMetaUIAsync runs GetMetaUI once per file on a background task, reporting
 * progress as a percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// Gathers the meta tag sets that apply to a file: the project's meta tag sets with the values the file holds
    /// and those it inherits (from the meta tag set's defaults, the project file, the target, the master page),
    /// and the file's custom tags.
    /// </summary>
    public static class MetaTagsHelper
    {
        /// <summary>
        /// A null url stays null, through the null-conditional call.
        /// </summary>
        public static IUrl MakeEnumUrlRelative(IUrl url, CatapultProject project)
        {
            return url?.ToRelative(project.BaseUrl);
        }

        /// <summary>
        /// The inverse of MakeEnumUrlRelative: the url is resolved against the project's base url,
        /// and null stays null.
        /// </summary>
        public static IUrl MakeEnumUrlAbsolute(IUrl url, CatapultProject project)
        {
            return url == null ? null : new Url(project.BaseUrl, url.ToString());
        }

        /// <summary>
        /// Only a relative definition url is resolved against the meta tag set folder; null and
        /// absolute urls come back unchanged.
        /// </summary>
        public static IUrl MakeDefinitionUrlAbsolute(IUrl definitionUrl, CatapultProject project)
        {
            return definitionUrl != null && definitionUrl.ToUrl().IsRelative ? new Url(project.MetaTagSetFolder, definitionUrl.ToString()) : definitionUrl;
        }

        /// <summary>
        /// The meta tag sets of the file <paramref name="url"/> of root <paramref name="rootElement"/>: for a meta tag
        /// set file, the set it defines; else each of the project's sets (those a target or the project excludes from
        /// the output only when <paramref name="includeExcluded"/>) and the file's custom tags.
        /// </summary>
        public static List<MetaTagSetModel> GetMetaUI(CatapultProject project, XmlElement rootElement, IUrl url, bool directValues,
            ChangeTracker changeTracker, SnippetCache snippetCache, Func<IUrl, XmlDocument> xmlDocumentLoader, CatapultTargetFile target,
            object reserved1, object reserved2, IUrl masterPageUrl, string conditionalExpression, VariableSet variables, bool includeExcluded = false)
        {
            // A definition file is edited as a definition, so it gets no ancestors and no custom
            // set.
            if (url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList))
            {
                return new List<MetaTagSetModel> { ReadDefinition(rootElement, url, project) };
            }

            // The order matters: each later ancestor overrides the default of the earlier ones, so
            // the master page wins over the target, and the target over the project.
            List<Tuple<IUrl, XmlElement>> ancestors = new List<Tuple<IUrl, XmlElement>>();
            // The file edited is never its own ancestor, so the project file itself does not
            // inherit from itself.
            if (!url.Equals(project.SourceUrl))
            {
                ancestors.Add(Tuple.Create(project.SourceUrl, project.Document.DocumentElement));
            }
            if (target != null && !url.Equals(target.SourceUrl))
            {
                ancestors.Add(Tuple.Create(target.SourceUrl, target.Document.DocumentElement));
            }
            // When the cache yields no document, no master page ancestor is added.
            XmlDocument masterPage = masterPageUrl != null ? snippetCache.Load(masterPageUrl, xmlDocumentLoader) : null;
            if (masterPage != null)
            {
                ancestors.Add(Tuple.Create(masterPageUrl, masterPage.DocumentElement));
            }

            // Project variables are collected lazily, at most once, and only when the variable set
            // has no definition for the name. The lookup is shared by every set's
            // EvaluatedContent.
            Dictionary<string, string> projectVariables = null;
            Func<string, string> lookup = name => variables?.Lookup(name)?.Definition
                ?? (projectVariables ?? (projectVariables = project.CollectVariables())).GetValueOrDefault(name);
            List<MetaTagSetModel> sets = new List<MetaTagSetModel>();
            foreach (Url definitionUrl in project.CollectMetaTagSets())
            {
                // A set whose definition does not load is left out.
                XmlElement definition = snippetCache.Load(definitionUrl, xmlDocumentLoader)?.DocumentElement;
                if (definition == null)
                {
                    continue;
                }
                MetaTagSetModel set = ReadDefinition(definition, definitionUrl, project);
                set.Url = url;
                set.Variables = lookup;
                // The set's path relative to the meta tag set folder is the key that a file's
                // MetaTagSet DefinitionUrl attribute is matched against.
                string name = definitionUrl.ToRelativeFileNameAndExtension(project.MetaTagSetFolder);
                bool excluded = false;
                bool sealedAbove = false;
                // The definition's Content is the first default. The url list is empty when the
                // definition gives no Content.
                foreach (MetaTagModel tag in set)
                {
                    tag.HasAncestors = true;
                    tag.DefaultContent = tag.Content;
                    tag.DefaultContentSetUrl = tag.Content != null ? new List<IUrl> { definitionUrl } : new List<IUrl>();
                }
                foreach (Tuple<IUrl, XmlElement> ancestor in ancestors)
                {
                    XmlElement values = FindSet(ancestor.Item2, ancestor.Item1, name);
                    // The flags are OR'ed: one ancestor marking the set Excluded or Sealed is
                    // enough, and a later ancestor cannot clear it.
                    excluded |= values?.GetAttribute("ExcludeFromOutput") == "true";
                    sealedAbove |= values?.GetAttribute("Sealed") == "true";
                    foreach (MetaTagModel tag in set)
                    {
                        XmlElement value = FindTag(values, tag.Name);
                        if (value != null)
                        {
                            tag.DefaultContent = ContentOf(value);
                            // Insert at 0 keeps the list nearest first. With defaults A
                            // (definition), B (project) and C (target), DefaultContent ends as C
                            // and the list reads target, project, definition.
                            tag.DefaultContentSetUrl.Insert(0, ancestor.Item1);
                        }
                    }
                }
                XmlElement own = FindSet(rootElement, url, name);
                // The set's own Sealed and ExcludeFromOutput come from the file alone, not from
                // its ancestors.
                set.Sealed = own?.GetAttribute("Sealed") == "true";
                set.ExcludeFromOutput = own?.GetAttribute("ExcludeFromOutput") == "true";
                foreach (MetaTagModel tag in set)
                {
                    // Under a seal from above, the file's own values are ignored. SaveTags keeps
                    // those values in the file untouched.
                    XmlElement value = sealedAbove ? null : FindTag(own, tag.Name);
                    tag.Sealed = sealedAbove;
                    if (value != null)
                    {
                        tag.Content = ContentOf(value);
                    }
                    else
                    {
                        // ReadDefinition's Content setter had marked the value direct. This resets
                        // that flag and shows the inherited value instead.
                        tag.DoNotUseDirectValue();
                    }
                }
                // Only the ancestors' exclusion hides a set; the file's own ExcludeFromOutput does
                // not.
                if (!excluded || includeExcluded)
                {
                    sets.Add(set);
                }
            }

            // With no DefinitionUrl, the set sorts last (CompareTo), and each of its tags counts
            // as a direct value.
            MetaTagSetModel custom = new MetaTagSetModel { Url = url, Variables = lookup };
            XmlNode container = XmlNodeWrapper.LookupNode(rootElement, MetaTagSetModel.GetContainerPath(url));
            // Only MetaTag elements directly in the container are custom tags; MetaTagSet children
            // belong to the defined sets.
            foreach (XmlElement element in container?.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == MetaTagSetModel.TagElement) ?? Enumerable.Empty<XmlElement>())
            {
                custom.Add(new MetaTagModel(custom) { Name = element.GetAttribute("Name"), Content = ContentOf(element) });
            }
            sets.Add(custom);
            return sets;
        }

        /// <summary>
        /// The meta tag sets of each of <paramref name="containers"/> (a file's url and root element), in their order,
        /// gathered in the background.
        /// </summary>
        public static Task<List<List<MetaTagSetModel>>> GetMetaUIAsync(CatapultProject project, List<Tuple<IUrl, XmlElement>> containers,
            CatapultTargetFile target, IUrl masterPageUrl, string conditionalExpression, VariableSet variables, SnippetCache snippetCache,
            IProgress<int> progress, CancellationToken token)
        {
            // The token cancels a task that has not started, and it is checked again before each
            // file.
            return Task.Run(() =>
            {
                List<List<MetaTagSetModel>> result = new List<List<MetaTagSetModel>>();
                foreach (Tuple<IUrl, XmlElement> container in containers)
                {
                    token.ThrowIfCancellationRequested();
                    bool directValues = target == null && !container.Item1.Equals(project.SourceUrl);
                    // Each file gets a fresh ChangeTracker and the editor's document loader.
                    result.Add(GetMetaUI(project, container.Item2, container.Item1, directValues, new ChangeTracker(), snippetCache,
                        EditorHelper.XmlDocumentLoader, target, null, null, masterPageUrl, conditionalExpression, variables));
                    // Integer percent: with 3 files it reports 33, 66, 100. With no files the loop
                    // never runs, so nothing divides by zero.
                    progress?.Report(result.Count * 100 / containers.Count);
                }
                return result;
            }, token);
        }

        /// <summary>
        /// The set the meta tag set file <paramref name="url"/> of root <paramref name="root"/> defines.
        /// </summary>
        private static MetaTagSetModel ReadDefinition(XmlElement root, IUrl url, CatapultProject project)
        {
            // Url is the definition file itself. GetMetaUI then points it at the file being
            // edited.
            MetaTagSetModel set = new MetaTagSetModel
            {
                Name = root.GetAttribute("Name"),
                Description = root.GetAttribute("Description"),
                Sealed = root.GetAttribute("Sealed") == "true",
                ExcludeFromOutput = root.GetAttribute("ExcludeFromOutput") == "true",
                DefinitionUrl = url,
                Url = url,
                MetaTagSetFolder = project.MetaTagSetFolder,
            };
            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == MetaTagSetModel.TagElement))
            {
                // An unknown or missing ContentType leaves the default, 0, which is Text. Aliases
                // parse to their kind, so "FileList" gives EnumUrl.
                Enum.TryParse(element.GetAttribute("ContentType"), out MetaTagContentType type);
                // An empty or missing EnumUrl becomes null rather than an empty url.
                string enumUrl = element.GetAttribute("EnumUrl");
                MetaTagModel tag = new MetaTagModel(set)
                {
                    Name = element.GetAttribute("Name"),
                    ContentType = type,
                    Description = element.GetAttribute("Description"),
                    Enum = element.HasAttribute("Enum") ? element.GetAttribute("Enum") : null,
                    EnumUrl = string.IsNullOrEmpty(enumUrl) ? null : new Url(enumUrl),
                    Content = ContentOf(element),
                };
                set.Add(tag);
            }
            return set;
        }

        /// <summary>
        /// The first MetaTagSet in the file's container whose DefinitionUrl matches, ignoring case;
        /// null when there is no container or no match.
        /// </summary>
        private static XmlElement FindSet(XmlElement root, IUrl url, string definitionName)
        {
            XmlNode container = XmlNodeWrapper.LookupNode(root, MetaTagSetModel.GetContainerPath(url));
            return container?.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == MetaTagSetModel.SetElement &&
                string.Equals(x.GetAttribute("DefinitionUrl"), definitionName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A null set gives null, so callers can pass a missing set. Tag names match
        /// case-sensitively.
        /// </summary>
        private static XmlElement FindTag(XmlElement set, string name)
        {
            return set?.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == MetaTagSetModel.TagElement && x.GetAttribute("Name") == name);
        }

        /// <summary>
        /// A missing attribute gives null, which leaves the inherited value in place, whereas
        /// Content="" is a real empty value.
        /// </summary>
        private static string ContentOf(XmlElement element)
        {
            return element.HasAttribute("Content") ? element.GetAttribute("Content") : null;
        }
    }
}
