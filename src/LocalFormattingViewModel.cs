/*
 * Keeps a style panel in step with the boxes selected in the current box view, and writes property
 * edits back either to the document or to a stylesheet. Assigning LastBoxes rebuilds two things:
 * the property names declared locally on any selected box, stored under the empty-string key of
 * LocalUsedProperties, and, when exactly one box is selected, the stack of rulesets it inherits
 * from. PropertyFilter then decides which properties count as active, reading those local names or
 * the relevant set. Edits pass through SaveValue or SetValue. When the target editor is a
 * CssEditor or BrandingEditor, a change is added to an Operation; otherwise a format operation
 * runs on the current BoxView. FindEditor and AcquireEditor locate, or open, the editor for a URL.
 */
namespace TELTATRO.CatapultWpfKit
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using TELTATRO.AppKit;
	using TELTATRO.CatapultWpfKit;
	using TELTATRO.CloudKit;
	using TELTATRO.CommonInterfacesKit;
	using TELTATRO.CoreKit;
	using TELTATRO.CssEditorKit;
	using TELTATRO.CssKit;
	using TELTATRO.XmlStylesKit;
	using TELTATRO.XmlTextKit;


	public class LocalFormattingViewModel : StyleEditorViewModel
	{
		private CssStylesheet _stylesheet;
		/// <summary>
		/// Boxes the panel reflects. ComputeProperties and GetInheritanceStack read this field
		/// directly instead of through the lazy LastBoxes getter. GetInheritanceStack treats
		/// null or empty as having no stack, ComputeProperties null (a cleared selection) as no boxes.
		/// </summary>
		private
		List<IBox> _lastBoxes;
		private
		bool _hideEmptyRules;
		private
		bool _includeSystemStyles;
		/// <summary>
		/// Cached inheritance stack. InheritanceStack builds it on first read, and
		/// RefreshInheritanceStack updates the existing collection when both the old and the new
		/// stack are non-null.
		/// </summary>
		private
		IList<StyleRuleset> _inheritanceStack;
		private
		bool _isNotificationActive;
		/// <summary>
		/// Written only by the LastCssUrl setter, which makes it true whenever a non-null URL is
		/// assigned.
		/// </summary>
		private
		bool _justModifiedCss = false;
		private IUrl _activeUrl;
		private IUrl _lastCssUrl;
		private bool _isLocalStyleEditorVisible;
		private bool _isStyleInspectorVisible;
		/// <summary>
		/// Each read builds a new StringList, so changing the returned list does not affect later
		/// reads.
		/// </summary>
		public static StringList DisabledFileTypes => new StringList("mcco", "mcpgl");

		#region Properties

		/// <summary>
		/// Resolved on every read, so this is null while ActiveUrl is null or no matching editor is
		/// open.
		/// </summary>
		public Editor ActiveEditor => FindEditor(_activeUrl);

		/// <summary>
		/// Raises no change notification. SaveValue and SetValue assign it from GetUrlFrom before
		/// routing an edit.
		/// </summary>
		public IUrl ActiveUrl
		{
			get => _activeUrl;
			set
			{
				if (_activeUrl != value)
				{
					_activeUrl = value;
				}
			}
		}

		/// <summary>
		/// The editor the base class works against is always the topic editor of the current box
		/// view.
		/// </summary>
		public override Editor Editor => TopicEditor;

		public Editor TopicEditor
		{
			get
			{
				// Null when there is no current box view or it has no editor; BuildImageList
				// returns early in that case.
				if (BoxView.CurrentBoxView != null && BoxView.CurrentBoxView.Editor != null)
					return BoxView.CurrentBoxView.Editor;
				return null;
			}
		}

		public IUrl LastCssUrl
		{
			get => _lastCssUrl;
			set
			{
				// The flag is refreshed even when the same URL is assigned again, but notification
				// fires only on a real change, and only for the derived LastCssFileName.
				JustModifiedCss = (value != null);
				if (_lastCssUrl != value)
				{
					_lastCssUrl = value;
					OnPropertyChanged("LastCssFileName");
				}
			}
		}

		public string LastCssFileName => _lastCssUrl == null ? null : _lastCssUrl.Name;

		public bool JustModifiedCss
		{
			get => _justModifiedCss;
			set => _justModifiedCss = value;
		}

		public override bool GroupProperties
		{
			get
			{
				return _groupProperties;
			}
			set
			{
				if (_groupProperties != value)
				{
					_groupProperties = value;
					// Both this view model and the master set are notified, then the set rebuilds
					// its properties and column widths for the new grouping.
					this.OnPropertyChanged("GroupProperties");
					MasterPropertySet.OnPropertyChanged("GroupProperties");
					MasterPropertySet.UpdateProperties();
					MasterPropertySet.SetPanelColumnWidths();
				}
			}
		}

		public List<IBox> LastBoxes
		{
			get
			{
				if (_lastBoxes == null)
				{
					_lastBoxes = new List<IBox>();
				}
				return _lastBoxes;
			}
			set
			{
				if (_lastBoxes != value)
				{
					// Runs only when a different list reference is assigned. Changing the existing
					// list in place does not recompute the stack or the local property names.
					_lastBoxes = value;
					RefreshInheritanceStack();
					ComputeProperties();
				}
			}
		}

		public IList<StyleRuleset> InheritanceStack
		{
			get
			{
				if (_inheritanceStack == null)
				{
					// GetInheritanceStack returns null for zero boxes or several boxes, so in
					// those cases every read builds the stack again.
					_inheritanceStack = GetInheritanceStack();
				}
				return _inheritanceStack;
			}
		}

		public bool HideEmptyRules
		{
			get
			{
				return _hideEmptyRules;
			}
			set
			{
				if (_hideEmptyRules != value)
				{
					_hideEmptyRules = value;
					OnPropertyChanged("HideEmptyRules");
					// GetInheritanceStack passes this flag to the computed stylesheet, so the
					// stack must be rebuilt.
					RefreshInheritanceStack();
				}
			}
		}

		public bool IncludeSystemStyles
		{
			get
			{
				return _includeSystemStyles;
			}
			set
			{
				if (_includeSystemStyles != value)
				{
					_includeSystemStyles = value;
					OnPropertyChanged("IncludeSystemStyles");
					// Factory rulesets are kept or dropped in GetInheritanceStack based on this
					// flag, so the stack is rebuilt.
					RefreshInheritanceStack();
				}
			}
		}

		public bool IsNotificationActive
		{
			get
			{
				return _isNotificationActive;
			}
			set
			{
				if (_isNotificationActive != value)
				{
					// Set to true after CSS edits by SetValueCSS and SaveValueCSS, and to false at
					// the end of SetValueXML.
					_isNotificationActive = value;
					OnPropertyChanged("IsNotificationActive");
				}
			}
		}

		public bool IsLocalStyleEditorVisible
		{
			get { return _isLocalStyleEditorVisible; }
			set
			{
				if (_isLocalStyleEditorVisible != value)
				{
					_isLocalStyleEditorVisible = value;
					OnPropertyChanged("IsLocalStyleEditorVisible");
				}
			}
		}

		public bool IsStyleInspectorVisible
		{
			get { return _isStyleInspectorVisible; }
			set
			{
				if (_isStyleInspectorVisible != value)
				{
					_isStyleInspectorVisible = value;
					OnPropertyChanged("IsStyleInspectorVisible");
				}
			}
		}

		#endregion

		public override CssPropertySet MasterPropertySet
		{
			get
			{
				if (_masterPropertySet == null)
				{
					// Created on first use and bound to this view model.
					_masterPropertySet = new CssPropertySet(this);
				}
				return _masterPropertySet;
			}
		}

		public override CssPropertyFilter PropertyFilter
		{
			get => _propertyFilter;
			set
			{
				if (_propertyFilter != value)
				{
					_propertyFilter = value;
					OnPropertyChanged("PropertyFilter");
					// SetActiveProperties runs first, so ActiveSetProperties and
					// ActiveRelevantProperties match the new filter before the master set
					// refreshes and IsPropertyActive is consulted.
					SetActiveProperties();
					MasterPropertySet.UpdateProperties();
					MasterPropertySet.OnPropertyChanged("CanAddNewProperty");
				}
			}
		}

		#region Public Instance Methods
		public CssStylesheet Stylesheet
		{
			get { return _stylesheet; }
			set
			{
				if (_stylesheet != value)
				{
					_stylesheet = value;
				}
			}
		}

		public override string SelectedSelector
		{
			get
			{
				return _selectedSelector;
			}
			set
			{
				if (_selectedSelector != value)
				{
					_selectedSelector = value;
					// Only a real change calls OnSelectorChanged.
					OnSelectorChanged();
				}
			}
		}

		public override string SelectedProperty
		{
			get
			{
				return base.SelectedProperty;
			}
			set
			{
				if (value != base.SelectedProperty)
				{
					base.SelectedProperty = value;
					// The master set exposes four bound views of the selected property, so each of
					// them is notified.
					if (MasterPropertySet != null)
					{
						MasterPropertySet.OnPropertyChanged("SelectedProperty");
						MasterPropertySet.OnPropertyChanged("SelectedPropertyName");
						MasterPropertySet.OnPropertyChanged("SelectedPropertyDescription");
						MasterPropertySet.OnPropertyChanged("SelectedPropertySyntax");
					}
				}
			}
		}

		public LocalFormattingViewModel()
		{
			// Properties are loaded before categories.
			LoadProperties();
			LoadCategories();
		}

		/// <summary>
		/// Build the list of images that were used in the current document
		/// and list them in the list of available images on the Properties tab
		/// </summary>
		public override void BuildImageList()
		{
			// The collection is created once and kept across calls, so bindings have a collection
			// even when there is no topic editor.
			if (_images == null)
			{
				_images = new SortedObservableCollection<System.Tuple<string, string>>();
			}
			if (TopicEditor == null)
			{
				return;
			}
			UrlList imagesList = new UrlList();
			// An editor whose service provider is not an IImageProvider contributes no images;
			// only the "none" entry is added.
			IImageProvider imgProvider = TopicEditor.ServiceProvider as IImageProvider;
			if (imgProvider != null)
			{
				imgProvider.CollectImages(imagesList);
			}
			// The "none" entry is checked by name, so repeated calls add it only once.
			var none = "none";
			// If none is not already in the collection, add it.
			if (_images.FirstOrDefault(x => x.Item1 == none) == null)
			{
				_images.Add(new Tuple<String, String>(none, none));
			}
			foreach (Url url in imagesList)
			{
				// Collected URLs without a known image extension are skipped.
				if (Url.IsKnownImageFileExtension(url.Extension))
				{
					AddImage(url);
				}
			}
		}

		/// <summary>
		/// Updates the LocalUsedProperties to have the values that apply to the LastBoxes.
		/// </summary>
		public void ComputeProperties()
		{
			// Used as a set of names across all boxes. If two boxes both declare color locally,
			// color appears once. Only declarations from each box's local style count, not
			// inherited rules.
			Dictionary<string, string> propDict = new Dictionary<string, string>();
			foreach (IBox box in _lastBoxes ?? new List<IBox>())
			{
				CssStyle localStyle = box.GetStyle().GetLocalStyle();
				foreach (CssDeclarationItem declaration in localStyle.Declarations)
				{
					propDict[declaration.Name] = declaration.Name;
				}
			}
			StringList localList = new StringList();
			foreach (string s in propDict.Keys)
			{
				localList.Add(s);
			}
			// Stored under the empty-string key, which IsPropertyActive, SetActiveProperties and
			// AddPropertyToStructures read.
			LocalUsedProperties[string.Empty] = localList;
		}

		public override CssComputedStylesheet GetComputedStylesheet(string medium)
		{
			// Returns the cached computed stylesheet whatever medium is asked for.
			return _computedStylesheet;
		}

		public override Editor FindEditor(IUrl url)
		{
			if (url == null)
			{
				return null;
			}

			// Editors are searched only inside the first shared editor.
			Editor mainEditor = Application.Shared.Editors[0];

			if (mainEditor != null)
			{
				// For a .css URL, the table style editor, branding editor and CSS editor are tried
				// in that order, and disposed instances are skipped. If none matches, the search
				// falls through to the XmlEditor lookup below.
				if (url.HasExtensionIn("css"))
				{
					XmlTableStyleEditorKit.XmlTableStyleEditor cssEditor = mainEditor.FindContainedEditor(typeof(XmlTableStyleEditorKit.XmlTableStyleEditor), url) as XmlTableStyleEditorKit.XmlTableStyleEditor;
					if (cssEditor != null && !cssEditor.IsDisposed)
					{
						return cssEditor;
					}

					BrandingEditor brandingEditor = mainEditor.FindContainedEditor(typeof(BrandingEditor), url) as BrandingEditor;
					if (brandingEditor != null && !brandingEditor.IsDisposed)
					{
						return brandingEditor;
					}

					CssEditorKit.CssEditor editor = mainEditor.FindContainedEditor(typeof(CssEditorKit.CssEditor), url) as CssEditorKit.CssEditor;
					if (editor != null && !editor.IsDisposed)
					{
						return editor;
					}
				}

				Editor docEditor = mainEditor.FindContainedEditor(typeof(XmlEditorKit.XmlEditor), url);
				if (docEditor != null)
					return docEditor;
			}
			return null;
		}

		public override Editor AcquireEditor(IUrl url)
		{
			if (url == null)
			{
				// A null URL means the topic editor.
				return Editor;
			}

			Editor urlEditor = FindEditor(url);

			if (urlEditor != null)
			{
				return urlEditor;
			}

			Editor mainEditor = Application.Shared.Editors[0];
			Url fileUrl = url.ToUrl();
			// The hidden tag is set on the URL before any of the open commands below receive it.
			if (fileUrl.HasExtensionIn("css"))
			{
				//  No CssEditor is open. Let's open one
				fileUrl.Tag = "hidden";
				if (url.HasExtensionIn("css"))
				{
					// The CSS file type decides which editor type is looked up after opening:
					// Standard gives the CssEditor the program opens it with, Theme gives
					// BrandingEditor, and any other type is opened as css and looked up as a CssEditor.
					CssFileType type = FileSystem.GetCssFileType(fileUrl);
					if (type == CssFileType.Standard)
					{
						CommandRouter.TryInvoke(mainEditor, this, new FileOpenThisFileCommand(fileUrl));
						return (mainEditor.FindContainedEditor(typeof(CssEditorKit.CssEditor), url));
					}
					else if (type == CssFileType.Theme)
					{
						CommandRouter.TryInvoke(mainEditor, this, new FileOpenThisFileCommand(fileUrl));
						return (mainEditor.FindContainedEditor(typeof(BrandingEditor), url));
					}
					else
					{
						fileUrl.OpenAs = "css";
					}
				}
				CommandRouter.TryInvoke(mainEditor, this, new FileOpenThisFileCommand(fileUrl));
				return (mainEditor.FindContainedEditor(typeof(CssEditorKit.CssEditor), url));
			}
			else if (BoxView.CurrentBoxView != null && BoxView.CurrentBoxView.Editor != null)
			{
				return BoxView.CurrentBoxView.Editor;
			}
			else
			{
				//  No XmlEditor is open. Let's open one
				CommandRouter.TryInvoke(mainEditor, this, new FileOpenThisFileCommand(fileUrl));
				return (mainEditor.FindContainedEditor(typeof(Editor), url));
			}
		}

		public override void CalculateAvailableProperties()
		{
			base.CalculateAvailableProperties();
			// This property name is removed from the list the base class computes.
			AvailableProperties.Remove("mc-master-page");
		}

		public override CssExpressionItem GetValue(string medium, string property, bool prioritizeExactMatch=false)
		{
			// The value comes from the current view's generic selection. The medium and
			// exact-match arguments are not used, and the result is null when there is no view.
			var view = BoxView.CurrentBoxView;
			if( view == null )
				return( null );
			return( view.GenericSelection.GetCssStyleProperty(property, true));
		}

		public override CssDeclarationItem GetDeclaration(string medium, string property)
		{
			// The selected element's declaration, whose value GetValue gives.
			IBox box = BoxView.CurrentBoxView?.GenericSelection.BlockBoxesForPropertyLookup.FirstOrDefault();
			return box?.GetStyle().Declarations.LastOrDefault(x => string.Equals(x.Name, property, StringComparison.OrdinalIgnoreCase));
		}

		public void RefreshInheritanceStack()
		{
			IList<StyleRuleset> inheritanceStack = GetInheritanceStack();
			// When either the old or the new stack is null, the new one replaces the field.
			// Otherwise the existing collection is updated. The notification fires in every case.
			if (_inheritanceStack == null || inheritanceStack == null)
			{
				_inheritanceStack = inheritanceStack;
			}
			else
			{
				_inheritanceStack.Update(inheritanceStack);
			}
			OnPropertyChanged("InheritanceStack");
		}

		public IList<StyleRuleset> GetInheritanceStack()
		{
			if (_lastBoxes == null || _lastBoxes.Count == 0)
			{
				return null;
			}
			// A stack is built only for a single box. Several selected boxes give null, just like
			// no selection.
			if (_lastBoxes.Count > 1)
			{
				return null;
			}
			XmlNode node = _lastBoxes[0].SourceNode;
			List<StyleNode> styleNodes = ComputedStylesheet.GetInheritanceStack(node, HideEmptyRules);
			IList<StyleRuleset> inheritNodes = new ViewModelCollection<StyleRuleset>();
			foreach (StyleNode sNode in styleNodes)
			{
				if (sNode != null && sNode.Ruleset != null)
				{
					StyleRuleset ruleset = new StyleRuleset(sNode, this);
					// Each ruleset is loaded before the factory check below.
					ruleset.Load(sNode.Ruleset);
					// Factory rulesets are dropped unless IncludeSystemStyles is on.
					if (IncludeSystemStyles || !ruleset.IsFactory)
					{
						inheritNodes.Add(ruleset);
					}
				}
			}
			return inheritNodes;
		}

		public override bool IsPropertyActive(string propName)
		{
			if (PropertyFilter == CssPropertyFilter.All)
				return true;
			if (PropertyFilter == CssPropertyFilter.Relevant)
			{
				return ActiveRelevantProperties.Contains(propName);
			}
			// PropertyFilter == CssPropertyFilter.Set
			return LocalUsedProperties[string.Empty].Contains(propName);
		}

		public override bool IsAtLeastOneSelectedPropertySet(bool locally = true)
		{
			// The result depends only on how many properties are selected.
			if (SelectedProperties.Count < 1)  // Nothing clicked on
				return false;
			return true;
		}

		public override void PropertyValueChanged()
		{
			// Active properties are recomputed before the property list updates.
			SetActiveProperties();
			UpdateProperties();
		}

		public override void SaveEditor(Editor e)
		{
			// Only a successfully routed save brings the topic editor to the front and clears
			// SaveNeeded; a failed save leaves SaveNeeded as it was.
			if (e != null && CommandRouter.TryInvoke(e, this, new FileSaveCommand()))
			{
				BoxView view = BoxView.CurrentBoxView;
				if (view != null && view.Editor != null)
					view.Editor.BringEditorToFront();
				SaveNeeded = false;
			}
		}

		public override void SaveValue(string propertyName, string val, string selector, string medium, Editor e = null, XmlNode node = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null)
		{
			//  Okay, we've changed an application value!
			ActiveUrl = GetUrlFrom(ruleset, node);
			this.FindEditor(_activeUrl);

			// Only CSS and branding editors take the file path. Every other editor, including
			// null, edits the document through the box view and then recomputes the computed
			// stylesheet.
			if (e != null && (e is CssEditorKit.CssEditor || e is BrandingEditor))
			{
				SaveValueCSS(propertyName, val, selector, medium, e, ruleset, declaration);
			}
			else
			{
				SetValueXML(propertyName, val, medium, node);
				_computedStylesheet.Recompute();
				SaveNeeded = false;
			}

			// Cleared on both paths.
			OneClickPropertySetMode = false;
		}

		private void SaveValueCSS(string propertyName, string val, string selector, string medium, Editor e = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null)
		{
			// Save to the CSS file, whether branding or standard
			if (e != null)
			{
				// One named operation wraps the change. It runs before the editor saves, so the
				// saved file includes the edit. A null editor makes the whole call do nothing.
				Operation op = e.StartOperation(S.Get(136, "Set ") + propertyName);
				SetValue(propertyName, val, selector, medium, op, e, null, ruleset, declaration);
				op.Run();
				SaveEditor(e);

				IsNotificationActive = true;
			}
		}

		/// <summary>
		/// Unlike SaveValue, this only adds to the caller's operation, and the caller runs it. On
		/// the XML path the operation is not used, because SetValueXML runs its own on the box
		/// view.
		/// </summary>
		public override void SetValue(string propertyName, string val, string selector, string medium, Operation op, Editor e = null, XmlNode node = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null)
		{
			//  Okay, we've changed an application value!
			ActiveUrl = GetUrlFrom(ruleset, node);

			if (e != null && (e is CssEditorKit.CssEditor || e is BrandingEditor))
			{
				SetValueCSS(propertyName, val, selector, medium, op, e, ruleset, declaration);
			}
			else
			{
				SetValueXML(propertyName, val, medium, node);
			}
		}

		private void SetValueCSS(string propertyName, string val, string selector, string medium, Operation op, Editor e, CssRulesetItem ruleset, CssDeclarationItem declaration)
		{
			// A null ruleset assigns null here, which also sets JustModifiedCss to false.
			LastCssUrl = ruleset?.SourceUrl;
			IsNotificationActive = true;

			CssSelectorItem selectorItem = new CssSelectorItem(selector);
			string newMedium = this.MediumToUpdateForSelector(selector, val, medium, e);
			Change change = null;
			// A selector list such as "h1, h2" is parsed by wrapping it as "h1, h2{}" to get every
			// selector. A branding editor skips this branch and receives the whole selector
			// string. If parsing fails, no change is created and nothing is added to the
			// operation.
			if (selector != null && selector.Contains(",") && !(e is BrandingEditor))  // Multiple Selectors can only be mapped through CSS.
			{
				CssRulesetItem mediumCompatibleRule = CssReader.TryParseRule($"{selector}{{}}");
				if (mediumCompatibleRule != null && mediumCompatibleRule.Selectors != null)
				{
					change = new SetPropertyCssEditorChange(newMedium, mediumCompatibleRule.Selectors, propertyName, val, ruleset, declaration);
				}
			}
			else if (selectorItem != null)
			{
				if (e is BrandingEditor)
				{
					// The branding change takes the raw selector and no medium or ruleset.
					change = new SetPropertyBrandingEditorChange(selector, propertyName, val, declaration);
				}
				else
				{
					// This uses the medium chosen by MediumToUpdateForSelector, which may differ
					// from the medium passed in.
					change = new SetPropertyCssEditorChange(newMedium, selectorItem, propertyName, val, ruleset, declaration);
				}
			}

			if (change != null)
			{
				op.AddChange(change);
			}
		}

		/// Paint method when formatting is in an XML file.
		private void SetValueXML(string propertyName, string val, string medium, XmlNode node = null)
		{
			//  Okay, we've changed an application value!
			BoxView view = BoxView.CurrentBoxView;

			// Without a view or operation manager nothing changes, and IsNotificationActive is not
			// reset.
			if (view == null || view.OperationManager == null)
			{
				return;
			}

			string comment;
			comment = string.Format(S.Get(43, "Set Formatting '{0}'"), propertyName);

			// A table selection wins over box selections. One recorded box uses the set operation
			// together with the node, and any other box selection uses the toggle operation.
			if (!view.TableSelection.IsEmpty)
			{
				// It is possible to have more than one box selected but not select a full table that spans those items so we need to
				// full table select and then apply the table selection style operation.
				view.RunToggleCellFormatOperation(view.TableSelection, propertyName, val, comment, true);
			}
			else if (LastBoxes.Count == 1)
			{
				view.RunSetBlockFormatOperation(LastBoxes[0], propertyName, val, comment, true, node);
			}
			else if (!view.BoxSelection.IsEmpty)
			{
				view.RunToggleBlockFormatOperation(view.BoxSelection, propertyName, val, comment, true);
			}

			// Any name containing "image", such as background-image, rebuilds the image list,
			// because the new value may reference a new file.
			if (propertyName.Contains("image"))
			{
				BuildImageList();
				OnPropertyChanged("Images");
			}

			IsNotificationActive = false;
		}

		public override void StartDialogOperation()
		{
			BoxView view = BoxView.CurrentBoxView;

			if (view == null || view.OperationManager == null)
			{
				return;
			}

			// Opens an operation that EndDialogOperation later ends or discards. Both return early
			// without a view, so they stay paired.
			view.OperationManager.StartOperation("Formatting Dialog Open");
		}

		public override void EndDialogOperation(bool acceptChanges)
		{
			BoxView view = BoxView.CurrentBoxView;

			if (view == null || view.OperationManager == null)
			{
				return;
			}

			// Acts only when an operation is open. Rejected changes are discarded, accepted ones
			// are ended.
			if (view.OperationManager.CurrentOperation != null)
			{
				if (acceptChanges == false)
				{
					view.OperationManager.DiscardOperation();
				}
				else
				{
					view.OperationManager.EndOperation();
				}
			}
		}

		private List<KeyValuePair<string, CssPropertyFilter>> _propertyFilterItems;
		public List<KeyValuePair<string, CssPropertyFilter>> PropertyFilterItems
		{
			get
			{
				// Built once. Each label starts with the localized "Show" prefix and a colon, and
				// the order here is the order the filters are offered.
				if (_propertyFilterItems == null)
				{
					String show = S.Get(97, "Show") + ": ";
					string set = show + S.Get(89, "Set (Locally) Properties");
					string assorted = show + S.Get(98, "Assorted Relevant Properties");
					string all = show + S.Get(91, "All Properties");

					_propertyFilterItems = new List<KeyValuePair<string, CssPropertyFilter>>();
					_propertyFilterItems.Add(new KeyValuePair<string, CssPropertyFilter>(set, CssPropertyFilter.Set));
					_propertyFilterItems.Add(new KeyValuePair<string, CssPropertyFilter>(assorted, CssPropertyFilter.Relevant));
					_propertyFilterItems.Add(new KeyValuePair<string, CssPropertyFilter>(all, CssPropertyFilter.All));
				}
				return _propertyFilterItems;
			}
		}

		public override void SetActiveProperties()
		{
			CssSelectorItem selector = SelectedSelectorItem;
			ActiveSetProperties.Clear();

			if (selector != null)
			{
				if (PropertyFilter == CssPropertyFilter.Set || PropertyFilter == CssPropertyFilter.LocalSet)
				{
					// Local names are copied only when a selector is selected and the filter is
					// Set or LocalSet. Any other filter leaves the active set empty after the
					// clear above.
					ActiveSetProperties = LocalUsedProperties[string.Empty].Clone();
				}
			}

			if (selector != null && this.PropertyFilter == CssPropertyFilter.Relevant)
			{
				ActiveRelevantProperties = GetRelevantProperties(SelectedSelector);
			}

			// A reset is needed unless a selector is selected and every property is shown.
			_needsActivePropertiesReset = (selector == null) || (this.PropertyFilter != CssPropertyFilter.All);

			CalculateAvailableProperties();
			MasterPropertySet.OnPropertyChanged("AvailableProperties");
		}

		protected override void AddPropertyToStructures(string propertyName, string value, string medium, Editor e)
		{
			// Only edits to the topic editor are recorded. The property is added to the master set
			// if it is missing, and its name is added to the local list once.
			if (e == this.Editor)
			{
				base.AddPropertyToStructures(propertyName, value, medium, e);

				// Now that we know medium, potentially add this for this specific Media.
				if (MasterPropertySet.FirstOrDefault(x => x.Name == propertyName) == null)
				{
					MasterPropertySet.AddProperty(propertyName, value, false);
				}
				LocalUsedProperties[string.Empty].AddUnique(propertyName);
			}
		}

		public override void RefreshMasterPages()
		{
			CollectMasterPages();
			// Master pages are collected before the properties are told to refresh.
			MasterPropertySet.InvokePropertyChangedOnProperties("MasterPages");
		}

		public override string MediumToUpdateForSelector(string selector, string value, string medium, Editor e)
		{
			string enforcedMedium = medium;
			CssRulesetItem selectorRule = CssReader.TryParseRule($"{selector}{{}}");
			BoxView blockView = BoxView.CurrentBoxView;
			CssEditor cssEditor = e as CssEditor;
			// The medium changes only when the value is non-null, the selector parses, the layout
			// has settings, and the editor is a CssEditor with a stylesheet. Otherwise the given
			// medium is returned unchanged.
			if (value != null && selectorRule != null && blockView != null && blockView.CurrentLayout != null && blockView.CurrentLayout.Settings != null && cssEditor != null && cssEditor.Document != null && cssEditor.Document.Stylesheet != null)
			{
				// For Layouts with specific media setting we can just pick that medium and write there without overriding media styles as they will not be visable.
				// For situations where media is hidden, we can only consider specific properties (such as widths) that we already know are overriden in other media
				// and the rule doesn't exist and should not be empty.
				string layoutMedium = blockView.CurrentLayout.Settings.Medium;
				CssRulesetItem rule = cssEditor.Document.Stylesheet.FindRule(selectorRule.Selectors, layoutMedium);
				// Example: with a layout medium of "web", a different incoming medium, and no rule
				// for the selector in "web", the result is "web". If the rule exists and either
				// has inherited properties or HideEmptyRules is off, the incoming medium is kept.
				bool isValidRuleExists = (rule != null && (rule.HasInheritedProperties || !HideEmptyRules));
				if (medium != layoutMedium && !isValidRuleExists)
				{
					enforcedMedium = layoutMedium;
				}
			}

			return enforcedMedium;
		}

		public IUrl GetUrlFrom(CssRulesetItem item = null, System.Xml.XmlNode node = null)
		{
			// A ruleset attached to a stylesheet takes precedence. Otherwise the node's BaseURI is
			// parsed into a Url. With neither, the result is null.
			if (item != null && item.Stylesheet != null)
			{
				return item.SourceUrl;
			}
			if (node != null && node.BaseURI != null)
			{
				return new Url(node.BaseURI, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			}
			return null;
		}
		#endregion
	}
}
