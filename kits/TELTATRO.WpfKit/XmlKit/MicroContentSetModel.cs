/*
 * Reads a micro content set from an XmlDocument into a collection of models and writes the models
 * back into a document. Load keeps each model's source element in XmlElement. Save updates those
 * elements where they are, so child nodes other than phrases and responses stay, and it creates
 * elements for models whose element belongs to another document. Adding or replacing an item sets
 * its SetModel to this set, and CreateMicroContent and AcquireXmlElement create elements in the
 * current Document, which Load and Save replace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// The micro contents of a micro content file, in file order. The file:
    /// <code>
    /// &lt;MicroContentSet sortByPhrase="true" stylesheets="a.css;b.css" onlyLocalStylesheets="true"&gt;
    ///   &lt;Properties&gt;&lt;MetaTagList&gt;...&lt;/MetaTagList&gt;&lt;/Properties&gt;
    ///   &lt;MicroContent id="reset-password" title="..." searchable="false" feedback="true" conditions="Default.PrintOnly"
    ///       conditionTagExpression="..." variablesOverride="..." linkTo="../Topics/Reset.htm#step2"&gt;
    ///     &lt;MicroContentPhrase&gt;Reset password&lt;/MicroContentPhrase&gt;   (the main phrase)
    ///     &lt;MicroContentPhrase&gt;Forgot password&lt;/MicroContentPhrase&gt;  (alternatives)
    ///     &lt;Properties&gt;&lt;MetaTagList&gt;...&lt;/MetaTagList&gt;&lt;/Properties&gt;
    ///     &lt;MicroContentResponse&gt;&lt;html&gt;&lt;body&gt;...&lt;/body&gt;&lt;/html&gt;&lt;/MicroContentResponse&gt;
    ///   &lt;/MicroContent&gt;
    /// &lt;/MicroContentSet&gt;
    /// </code>
    /// Attributes with their default value (false, empty; searchable true) are left out.
    /// </summary>
    public class MicroContentSetModel : ObservableCollection<MicroContentModel>
    {
        public const string RootElement = "MicroContentSet";
        public const string MicroContentElement = "MicroContent";
        public const string PhraseElement = "MicroContentPhrase";
        public const string ResponseElement = "MicroContentResponse";

        public XmlDocument Document { get; private set; }

        public bool IsSortedByPhrase { get; set; }

        /// <summary>The inner xml of the file's Properties/MetaTagList.</summary>
        public string MetaTagsProps { get; set; }

        public IList<string> Stylesheets { get; } = new List<string>();

        public bool OnlyLocalStylesheets { get; set; }

        public void Load(XmlDocument document)
        {
            // Document, the collection and the stylesheets are reset before the null check, so a
            // null or empty document gives an empty set; the other root properties keep their
            // earlier values in that case.
            Document = document;
            Clear();
            Stylesheets.Clear();
            XmlElement root = document?.DocumentElement;
            if (root == null)
            {
                return;
            }

            IsSortedByPhrase = root.GetAttribute("sortByPhrase") == "true";
            OnlyLocalStylesheets = root.GetAttribute("onlyLocalStylesheets") == "true";
            // Empty entries are dropped, so "a.css;;b.css;" gives two stylesheets and a missing
            // attribute gives none.
            foreach (string stylesheet in root.GetAttribute("stylesheets").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                Stylesheets.Add(stylesheet);
            }
            MetaTagsProps = GetMetaTagList(root)?.InnerXml;

            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>().Where(e => e.Name == MicroContentElement))
            {
                // Phrase elements are taken in file order: the first is the main phrase (empty
                // when there is none) and the rest become alternatives.
                var phrases = element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == PhraseElement).Select(e => e.InnerText).ToList();
                // Attribute returns null for a missing attribute, so a missing attribute and an
                // empty one are kept apart. Searchable is false only for the exact text "false",
                // and Feedback is true only for "true".
                var mc = new MicroContentModel(element.GetAttribute("id"), phrases.FirstOrDefault() ?? string.Empty)
                {
                    Title = Attribute(element, "title"),
                    Searchable = element.GetAttribute("searchable") != "false",
                    Feedback = element.GetAttribute("feedback") == "true",
                    Conditions = Attribute(element, "conditions"),
                    ConditionTagExpression = Attribute(element, "conditionTagExpression"),
                    VariablesOverride = Attribute(element, "variablesOverride"),
                    LinkTo = Attribute(element, "linkTo"),
                    MetaTagsProps = GetMetaTagList(element)?.InnerXml,
                    Response = XmlNodeWrapper.LookupChild(element, ResponseElement)?.InnerXml,
                    XmlElement = element
                };
                foreach (string alternative in phrases.Skip(1))
                {
                    mc.Phrase.Alternatives.Add(new MicroContentPhraseBaseModel(mc, alternative));
                }
                // Add goes through InsertItem, which sets SetModel on the model.
                Add(mc);
            }
        }

        /// <summary>
        /// Writes the set into <paramref name="document"/>: the micro content elements in collection order,
        /// new ones added and removed ones dropped; other content of the elements stays.
        /// </summary>
        public void Save(XmlDocument document)
        {
            // Document becomes the target document before AcquireXmlElement runs, so any model
            // whose element belongs to another document gets a new, empty MicroContent element
            // here.
            Document = document;
            XmlElement root = document.DocumentElement;
            if (root == null)
            {
                root = document.CreateElement(RootElement);
                document.AppendChild(root);
            }

            // The bool overload removes the attribute when the value is false, so defaults are not
            // written.
            SetAttribute(root, "sortByPhrase", IsSortedByPhrase);
            SetAttribute(root, "onlyLocalStylesheets", OnlyLocalStylesheets);
            SetAttribute(root, "stylesheets", string.Join(";", Stylesheets));
            SetMetaTagList(root, MetaTagsProps);

            // The kept set has the element of every model. Any MicroContent element under the root
            // that is not in it belongs to a removed model and is dropped.
            var kept = new HashSet<XmlElement>(this.Select(AcquireXmlElement));
            foreach (XmlElement old in root.ChildNodes.OfType<XmlElement>().Where(e => e.Name == MicroContentElement && !kept.Contains(e)).ToList())
            {
                root.RemoveChild(old);
            }

            foreach (MicroContentModel mc in this)
            {
                XmlElement element = mc.XmlElement;
                SetAttribute(element, "id", mc.Id);
                SetAttribute(element, "title", mc.Title);
                // Searchable is written only when false, because true is its default.
                SetAttribute(element, "searchable", mc.Searchable ? null : "false");
                SetAttribute(element, "feedback", mc.Feedback);
                SetAttribute(element, "conditions", mc.Conditions);
                SetAttribute(element, "conditionTagExpression", mc.ConditionTagExpression);
                SetAttribute(element, "variablesOverride", mc.VariablesOverride);
                SetAttribute(element, "linkTo", mc.LinkTo);

                // Old phrase and response children are removed and rewritten from the model. Other
                // children, such as Properties, stay where they are.
                foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == PhraseElement || e.Name == ResponseElement).ToList())
                {
                    element.RemoveChild(child);
                }
                // All phrases go in before the same node, so they keep their order (main, then
                // alternatives) at the start of the element. If the element has no children left,
                // before is null and InsertBefore appends.
                XmlNode before = element.FirstChild;
                foreach (string phrase in new[] { mc.Phrase.Value }.Concat(mc.Phrase.Alternatives.Select(a => a.Value)))
                {
                    XmlElement phraseElement = document.CreateElement(PhraseElement);
                    phraseElement.InnerText = phrase ?? string.Empty;
                    element.InsertBefore(phraseElement, before);
                }
                SetMetaTagList(element, mc.MetaTagsProps);
                // An empty or null Response writes no response element, which is the case for
                // linked content.
                if (!string.IsNullOrEmpty(mc.Response))
                {
                    element.AppendChild(document.CreateElement(ResponseElement)).InnerXml = mc.Response;
                }
                // Appending an element that is already in the root moves it to the end. After the
                // loop, the micro contents follow the root's other children in collection order.
                root.AppendChild(element);
            }
        }

        /// <summary>
        /// Puts the micro contents in the order of <paramref name="ids"/>; those not named keep their order after them.
        /// </summary>
        public void Order(string[] ids)
        {
            // next is the first position not yet filled. The search starts there, so contents
            // already placed are not found again. Example: a,b,c with ids c,a moves c to 0, giving
            // c,a,b; then a is already at 1. Ids that are not found are skipped.
            int next = 0;
            foreach (string id in ids)
            {
                int index = IndexOfId(id, next);
                if (index >= 0)
                {
                    Move(index, next++);
                }
            }
        }

        public IEnumerable<string> GetIds()
        {
            return this.Select(mc => mc.Id);
        }

        /// <summary>
        /// An id made of the phrase's letters and digits that no other micro content of the set has;
        /// <paramref name="currentId"/> is the id of the content it is for, which does not count.
        /// </summary>
        public string GetUniqueId(string phrase, string currentId)
        {
            var text = new StringBuilder();
            // Each character that is not a letter or digit becomes '-', and the dashes are then
            // trimmed at both ends only. "Reset Password!" gives "reset-password", while "a  b"
            // gives "a--b".
            foreach (char c in (phrase ?? string.Empty).Trim().ToLowerInvariant())
            {
                text.Append(char.IsLetterOrDigit(c) ? c : '-');
            }
            string baseId = text.ToString().Trim('-');
            if (baseId.Length == 0)
            {
                baseId = "microcontent";
            }

            // Ids are compared ignoring case. Null ids and currentId are left out, so renaming a
            // content can give it back its own id.
            var taken = new HashSet<string>(GetIds().Where(id => id != null && id != currentId), StringComparer.OrdinalIgnoreCase);
            string result = baseId;
            // Suffixes start at 2. If "reset-password" and "reset-password-2" are both taken, the
            // result is "reset-password-3".
            for (int i = 2; taken.Contains(result); i++)
            {
                result = baseId + "-" + i;
            }
            return result;
        }

        /// <summary>A new micro content of this set; the caller adds it.</summary>
        public MicroContentModel CreateMicroContent(string id, string phrase)
        {
            // SetModel is set here because the content is not added to the collection, and adding
            // it would set it through InsertItem anyway.
            var mc = new MicroContentModel(id, phrase) { SetModel = this };
            AcquireXmlElement(mc);
            return mc;
        }

        /// <summary>The element of the content in the set's document, created when it has none yet.</summary>
        public XmlElement AcquireXmlElement(MicroContentModel microContent)
        {
            // A set that was never loaded or saved gets an empty document, so new elements have an
            // owner. Save later replaces Document with its target.
            if (Document == null)
            {
                Document = new XmlDocument();
            }
            // An element owned by another document cannot be inserted into this one, so a new
            // empty element replaces it.
            if (microContent.XmlElement == null || microContent.XmlElement.OwnerDocument != Document)
            {
                microContent.XmlElement = Document.CreateElement(MicroContentElement);
            }
            return microContent.XmlElement;
        }

        /// <summary>
        /// Every way of adding or replacing an item sets its SetModel. Removing an item leaves
        /// SetModel as it is.
        /// </summary>
        protected override void InsertItem(int index, MicroContentModel item)
        {
            item.SetModel = this;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, MicroContentModel item)
        {
            item.SetModel = this;
            base.SetItem(index, item);
        }

        private int IndexOfId(string id, int from)
        {
            for (int i = from; i < Count; i++)
            {
                if (this[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Attribute(XmlElement element, string name)
        {
            // GetAttribute returns an empty string for a missing attribute, so HasAttribute is
            // what lets a missing attribute read as null.
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        private static void SetAttribute(XmlElement element, string name, bool value)
        {
            SetAttribute(element, name, value ? "true" : null);
        }

        private static void SetAttribute(XmlElement element, string name, string value)
        {
            // Null and empty both remove the attribute, which is how default values are left out
            // of the file.
            if (string.IsNullOrEmpty(value))
            {
                element.RemoveAttribute(name);
            }
            else
            {
                element.SetAttribute(name, value);
            }
        }

        private static XmlNode GetMetaTagList(XmlElement element)
        {
            // LookupChild returns null for a null parent, so the chained lookup gives null when
            // Properties is missing.
            return XmlNodeWrapper.LookupChild(XmlNodeWrapper.LookupChild(element, "Properties"), "MetaTagList");
        }

        private static void SetMetaTagList(XmlElement element, string innerXml)
        {
            XmlNode properties = XmlNodeWrapper.LookupChild(element, "Properties");
            // An empty list removes MetaTagList, and also removes Properties when nothing else is
            // left in it. Otherwise Properties and MetaTagList are created at the end of the
            // element as needed, and the inner xml is replaced.
            if (string.IsNullOrEmpty(innerXml))
            {
                if (properties != null)
                {
                    XmlNode list = XmlNodeWrapper.LookupChild(properties, "MetaTagList");
                    if (list != null)
                    {
                        properties.RemoveChild(list);
                    }
                    if (!properties.HasChildNodes)
                    {
                        element.RemoveChild(properties);
                    }
                }
                return;
            }

            XmlDocument document = element.OwnerDocument;
            properties = properties ?? element.AppendChild(document.CreateElement("Properties"));
            XmlNode metaTagList = XmlNodeWrapper.LookupChild(properties, "MetaTagList") ?? properties.AppendChild(document.CreateElement("MetaTagList"));
            metaTagList.InnerXml = innerXml;
        }
    }
}
