using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.XmlStylesKit
{
    /// <summary>
    /// The medium a skin style applies to. Default applies to every medium.
    /// </summary>
    public enum Medium
    {
        None,
        Default,
        Desktop,
        Mobile,
        Print
    }

    /// <summary>
    /// Gives the CSS rules of a part of a skin's styles for one medium.
    /// </summary>
    public interface ICssRulesetGenerator
    {
        /// <summary>
        /// True while the skin sets none of the generator's values.
        /// </summary>
        bool IsDefault { get; }

        Medium Medium { get; }

        /// <summary>
        /// The rules; relative urls in values are resolved against <paramref name="tempFolder"/>, and
        /// <paramref name="includeChildren"/> adds the rules of the nested styles for the same medium.
        /// </summary>
        IEnumerable<CssRulesetItem> ToCssRulesetItems(IUrl tempFolder, bool includeChildren, XmlComputedStylesDocument computedDocument);
    }

    /// <summary>
    /// A node of a skin's styles tree, read from an element of the skin file's &lt;Styles&gt;:
    /// &lt;Style&gt; and &lt;Class&gt; (a style and a variant of it), &lt;Properties Medium="..."&gt; and &lt;Property Name="..."&gt;.
    /// </summary>
    public class XmlStyleNode : PropertyChangedBase
    {
        private bool _isVisible = true;
        private bool _isExpanded;
        private bool _isSelected;

        public XmlStyleNode(XmlElement element, XmlStyleNode parent)
        {
            Element = element;
            Parent = parent;
            Children = new ObservableCollection<XmlStyleNode>();
            if (element == null)
            {
                return;
            }
            Medium medium;
            Medium = Enum.TryParse(element.GetAttribute("Medium"), out medium) ? medium : (parent != null ? parent.Medium : Medium.Default);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                XmlStyleNode node = Create(child, this);
                if (node != null)
                {
                    Children.Add(node);
                }
            }
        }

        internal static XmlStyleNode Create(XmlElement element, XmlStyleNode parent)
        {
            switch (element.LocalName)
            {
                case "Style": return new XmlStyleContainerNode(element, parent);
                case "Class": return new XmlStyleClassNode(element, parent);
                case "Properties": return new XmlStylePropertyContainerNode(element, parent);
                case "Property": return new XmlStylePropertyNode(element, parent);
                default: return null;
            }
        }

        /// <summary>
        /// The element of the skin file the node stands for; null for the root.
        /// </summary>
        public XmlElement Element { get; private set; }

        public XmlStyleNode Parent { get; private set; }

        public ObservableCollection<XmlStyleNode> Children { get; private set; }

        /// <summary>
        /// The nested styles, as the styles tree shows them.
        /// </summary>
        public IEnumerable<XmlStyleContainerNode> Styles
        {
            get { return Children.OfType<XmlStyleContainerNode>(); }
        }

        public Medium Medium { get; private set; }

        public virtual string Title
        {
            get { return Attribute("Title") ?? Attribute("Name"); }
        }

        /// <summary>
        /// The name the preview page knows the style by (its data-mc-style); null for the root.
        /// </summary>
        public string LookupTag
        {
            get { return this is XmlStyleContainerNode ? Attribute("Name") : null; }
        }

        /// <summary>
        /// The CSS selector of the style's rules.
        /// </summary>
        public string Selector
        {
            get { return Attribute("Selector") ?? (Parent != null ? Parent.Selector : null); }
        }

        /// <summary>
        /// The CSS selector of the elements of the preview page the style shows in.
        /// </summary>
        public string TargetElement
        {
            get { return Attribute("Target") ?? Selector; }
        }

        /// <summary>
        /// False while a filter hides the node.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value, "IsVisible"); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(ref _isExpanded, value, "IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value, "IsSelected"); }
        }

        public bool IsVisibleInMedium(Medium medium)
        {
            return Medium == Medium.Default || Medium == medium;
        }

        /// <summary>
        /// The child of type <typeparamref name="T"/> with the lookup tag <paramref name="tag"/> shown in <paramref name="medium"/>.
        /// </summary>
        public T GetChild<T>(object tag, Medium medium) where T : XmlStyleNode
        {
            return Children.OfType<T>().FirstOrDefault(x => Equals(x.LookupTag, tag) && x.IsVisibleInMedium(medium));
        }

        /// <summary>
        /// The node and all nodes below it.
        /// </summary>
        public IEnumerable<XmlStyleNode> Descendants()
        {
            yield return this;
            foreach (XmlStyleNode node in Children.SelectMany(x => x.Descendants()))
            {
                yield return node;
            }
        }

        protected string Attribute(string name)
        {
            return Element != null && Element.HasAttribute(name) ? Element.GetAttribute(name) : null;
        }

        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }

    /// <summary>
    /// A style: an element of the skin's output, shown on the preview page.
    /// </summary>
    public class XmlStyleContainerNode : XmlStyleNode
    {
        public XmlStyleContainerNode(XmlElement element, XmlStyleNode parent)
            : base(element, parent)
        {
        }

        /// <summary>
        /// The page the preview frame shows for the style: its own Page, else its nearest ancestor's; null for none.
        /// </summary>
        public string PagePath
        {
            get { return Attribute("Page") ?? (Parent as XmlStyleContainerNode)?.PagePath; }
        }
    }

    /// <summary>
    /// A variant of a style (a state or a class of its element), possibly for one medium.
    /// </summary>
    public class XmlStyleClassNode : XmlStyleContainerNode
    {
        public XmlStyleClassNode(XmlElement element, XmlStyleNode parent)
            : base(element, parent)
        {
        }

        public string Tag
        {
            get { return LookupTag; }
        }
    }

    /// <summary>
    /// The properties of a style for one medium; gives that style's rules.
    /// </summary>
    public class XmlStylePropertyContainerNode : XmlStyleNode, ICssRulesetGenerator
    {
        public XmlStylePropertyContainerNode(XmlElement element, XmlStyleNode parent)
            : base(element, parent)
        {
        }

        public override string Title
        {
            get { return Medium.ToString(); }
        }

        public IEnumerable<XmlStylePropertyNode> Properties
        {
            get { return Children.OfType<XmlStylePropertyNode>(); }
        }

        /// <summary>
        /// True when no property has a value of its own or takes one from a skin setting.
        /// </summary>
        public bool IsDefault
        {
            get { return Properties.All(x => string.IsNullOrEmpty(x.Value) && x.Setting == null); }
        }

        public IEnumerable<CssRulesetItem> ToCssRulesetItems(IUrl tempFolder, bool includeChildren, XmlComputedStylesDocument computedDocument)
        {
            CssRulesetItem rule = new CssRulesetItem(new CssSelectorItem(Selector));
            foreach (XmlStylePropertyNode property in Properties)
            {
                string value = computedDocument.ComputeValue(property, tempFolder);
                if (!string.IsNullOrEmpty(value))
                {
                    rule.Set(property.Property, value);
                }
            }
            yield return rule;
            if (!includeChildren)
            {
                yield break;
            }
            foreach (XmlStyleContainerNode style in Parent.Styles)
            {
                foreach (XmlStylePropertyContainerNode properties in style.Children.OfType<XmlStylePropertyContainerNode>().Where(x => x.Medium == Medium))
                {
                    foreach (CssRulesetItem item in properties.ToCssRulesetItems(tempFolder, true, computedDocument))
                    {
                        yield return item;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A CSS property of a style: &lt;Property Name="color"&gt;red&lt;/Property&gt;. A property with a Setting attribute
    /// takes the value of that skin setting while the skin sets no value of its own.
    /// </summary>
    public class XmlStylePropertyNode : XmlStyleNode
    {
        private string _value;

        public XmlStylePropertyNode(XmlElement element, XmlStyleNode parent)
            : base(element, parent)
        {
            _value = element.InnerText;
        }

        /// <summary>
        /// The CSS property name.
        /// </summary>
        public string Property
        {
            get { return Attribute("Name"); }
        }

        /// <summary>
        /// The skin setting the value comes from when none is set; null for none.
        /// </summary>
        public string Setting
        {
            get { return Attribute("Setting"); }
        }

        /// <summary>
        /// The value the skin sets; empty for none. The skin file holds it once a change writes it.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { Set(ref _value, value ?? string.Empty, "Value"); }
        }

        public ICssRulesetGenerator RulesetGenerator
        {
            get { return Parent as ICssRulesetGenerator; }
        }

        /// <summary>
        /// The selector of the style the property belongs to.
        /// </summary>
        public string ParentStyleSelector
        {
            get { return Selector; }
        }
    }
}
