using System.Collections.Generic;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// One meta tag of a set: its definition (name, kind, description, list items) and its value in a file.
    /// A tag with no direct value takes the value it inherits (DefaultContent, from InheritedFrom).
    /// </summary>
    public class MetaTagModel
    {
        private string _content;

        /// <summary>
        /// A tag of <paramref name="set"/>; it is not added to the set. A tag of the custom set (no definition)
        /// lives only as a direct value.
        /// </summary>
        public MetaTagModel(MetaTagSetModel set)
        {
            Set = set;
            HasDirectValue = set != null && set.DefinitionUrl == null;
        }

        public MetaTagSetModel Set { get; }

        public string Name { get; set; }

        public MetaTagContentType ContentType { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The items of a list tag, comma separated.
        /// </summary>
        public string Enum { get; set; }

        /// <summary>
        /// The file tag set of a file-tag list tag, relative to the project folder.
        /// </summary>
        public IUrl EnumUrl { get; set; }

        public IUrl DefinitionUrl => Set?.DefinitionUrl;

        /// <summary>
        /// The value: the direct value, or the inherited one. Setting it makes it the direct value.
        /// </summary>
        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                HasDirectValue = true;
            }
        }

        /// <summary>
        /// The value with its variables replaced.
        /// </summary>
        public string EvaluatedContent => Set?.Variables != null ? VariableFormatter.Evaluate(_content, Set.Variables) : _content;

        public bool HasDirectValue { get; set; }

        /// <summary>
        /// True when the tag is defined outside the file edited (a meta tag set), so the file cannot delete it.
        /// </summary>
        public bool HasAncestors { get; set; }

        /// <summary>
        /// True when a target or the project sealed the tag's set: its value cannot be changed here.
        /// </summary>
        public bool Sealed { get; set; }

        /// <summary>
        /// The value inherited when the tag has no direct value.
        /// </summary>
        public string DefaultContent { get; set; }

        /// <summary>
        /// The files the inherited value comes from, nearest first.
        /// </summary>
        public List<IUrl> DefaultContentSetUrl { get; set; } = new List<IUrl>();

        public List<IUrl> InheritedFrom => HasDirectValue ? new List<IUrl>() : DefaultContentSetUrl;

        public void UseDirectValue()
        {
            HasDirectValue = true;
        }

        public void DoNotUseDirectValue()
        {
            HasDirectValue = false;
            _content = DefaultContent;
        }

        /// <summary>
        /// The name a file uses for the tag <paramref name="name"/> of the meta tag set file <paramref name="namespaceName"/>.
        /// </summary>
        public static string FormatLongMetaTagName(string namespaceName, string name)
        {
            return namespaceName + "/" + name;
        }

        /// <summary>
        /// A tag named <paramref name="name"/> without a value, standing in a set for a tag other files have.
        /// </summary>
        public static MetaTagModel CreatePlaceholderForMissingTag(MetaTagSetModel tagSet, string name)
        {
            return new MetaTagModel(tagSet) { Name = name, HasDirectValue = false };
        }
    }
}
