/*
 * One rule of the cascade that styles an element, as the formatting pane's inheritance stack
 * shows it: its selector, medium, comment and declarations (one CssProperty each).
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
	public class StyleRuleset : PropertyChangedBase, IStylePropertySet, IEnumerable<CssProperty>
	{
		private readonly StyleNode _node;
		private readonly StyleEditorViewModel _viewModel;
		private readonly List<CssProperty> _properties = new List<CssProperty>();
		private bool _isEditable;
		private bool _isInputtingComment;
		private string _activeProperty;

		public StyleRuleset(StyleNode sNode, StyleEditorViewModel localFormattingViewModel)
		{
			_node = sNode;
			_viewModel = localFormattingViewModel;
		}

		public IStyleEditorViewModel ViewModel => _viewModel;

		public CssRulesetItem CssRuleset { get; private set; }

		/// <summary>Shows the rule's declarations; a rule of a stylesheet outside the project (a factory style) is not editable.</summary>
		public void Load(CssRulesetItem ruleset)
		{
			CssRuleset = ruleset;
			_properties.Clear();
			foreach (CssDeclarationItem declaration in ruleset.Declarations)
				_properties.Add(NewProperty(declaration.Name, declaration));
			IsEditable = !IsFactory;
			OnPropertyChanged("CssRuleset");
		}

		private CssProperty NewProperty(string name, CssDeclarationItem declaration)
		{
			CssProperty property = CssProperty.Create(name);
			property.StyleSheet = CssRuleset?.Stylesheet;
			property.Declaration = declaration;
			property.StyleRuleset = this;
			return property;
		}

		/// <summary>Writes a property of the rule (its comment: CommentProperty) through the editor of its stylesheet, as the pane's other rule edits.</summary>
		public void SaveValue(string propertyName, string val, CssDeclarationItem declaration)
		{
			_viewModel.SaveValue(propertyName, val, Selector, Medium, _viewModel.AcquireEditor(SourceUrl), Node, CssRuleset, declaration);
		}

		/// <summary>True for a rule of a stylesheet outside the project (one the program comes with).</summary>
		public bool IsFactory
		{
			get
			{
				IUrl root = _viewModel?.Editor?.ProjectRootUrl;
				return SourceUrl == null || root == null || !root.IsPrefixOf(SourceUrl);
			}
		}

		public bool IsEditable
		{
			get => _isEditable;
			set { _isEditable = value; OnPropertyChanged("IsEditable"); }
		}

		public bool IsInputtingComment
		{
			get => _isInputtingComment;
			set { _isInputtingComment = value; OnPropertyChanged("IsInputtingComment"); }
		}

		public string Comment
		{
			get => CssRuleset?.Comment;
			set { SaveValue(SetPropertyCssEditorChange.CommentProperty, value, null); OnPropertyChanged("Comment"); }
		}

		public bool HasSelector => !Selector.IsNullOrWhiteSpace();

		public IUrl SourceUrl => CssRuleset?.SourceUrl;

		public string Selector => CssRuleset?.SelectorString;

		public string Medium => CssRuleset?.SourceMedia?.MediaString ?? string.Empty;

		public XmlNode Node => _node?.Node;

		public bool CanAddNewProperty => IsEditable;

		public string ActiveProperty
		{
			get => _activeProperty;
			set { _activeProperty = value; OnPropertyChanged("ActiveProperty"); }
		}

		public CssProperty GetProperty(string propertyName)
		{
			return _properties.FirstOrDefault(x => x.Name == propertyName);
		}

		public CssProperty GetProperty(string propertyName, string group)
		{
			return _properties.FirstOrDefault(x => x.Name == propertyName && (group == null || x.Category == group));
		}

		/// <summary>Shows a property just added to the rule.</summary>
		public void AddProperty(string propertyName, string value)
		{
			if (GetProperty(propertyName) == null)
				_properties.Add(NewProperty(propertyName, CssRuleset?.Declarations.FirstOrDefault(x => x.Name == propertyName)));
			OnPropertyChanged("Properties");
		}

		/// <summary>Tells the bindings that the stylesheet's editor was saved, opened or closed.</summary>
		public void OnEditorStatusChanged()
		{
			OnPropertyChanged("IsEditable");
			OnPropertyChanged("IsFactory");
		}

		public IEnumerator<CssProperty> GetEnumerator() => _properties.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
