/*
 * Presents one MicroContentModel entry as a selectable tree node and keeps the model, its phrase
 * alternatives and an optional response editor in step. Property setters write through to the
 * model via the base SetProperty helper. Some setters also push the value into the editor's box
 * view or into an attribute on the response document's root. The response lives either in the
 * attached editor's XML document, which is copied into MicroContent.Response on demand, or behind
 * a LinkTo target, in which case the stored response is kept empty. TryGetProperty and SetProperty
 * expose the same data through path keys: "prop", "conditionTag" and "variable".
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.TextAnalysisKit;
using TELTATRO.XmlFormatUserInterfaceKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Tree-node view model over a MicroContentModel; it also answers editor commands and
    /// path-based property requests.
    /// </summary>
    public class MicroContentNode : ViewModelBase, IMicroContentNode, ITreeNode, IResponderController, IPropertyHolder
    {
        private bool _isSelected;
        private bool _isExpanded;
        /// <summary>
        /// Nodes start visible; hiding one also deselects it (see IsVisible).
        /// </summary>
        private bool _isVisible = true;

        /// <summary>
        /// Editor showing this entry's response, or null when the response exists only as text on
        /// the model.
        /// </summary>
        private MicroContentResponseEditor _associatedResponseEditor;

        /// <summary>
        /// Subscribes to both the model and its phrase so that their change events are re-raised
        /// from this node; Alternatives wraps the phrase's alternatives with this node as parent.
        /// </summary>
        public MicroContentNode(MicroContentModel microContent, IViewModel parentModel)
        {
            MicroContent = microContent;
            ParentModel = parentModel;
            Alternatives = new MicroContentPhraseNodeCollection(MicroContent.Phrase.Alternatives, this);
            MicroContent.PropertyChanged += MicroContent_PropertyChanged;
            MicroContent.Phrase.PropertyChanged += Phrase_PropertyChanged;
        }

        public string Id
        {
            get { return MicroContent.Id; }
            set { SetProperty(nameof(Id), Id, value, val => MicroContent.Id = val); }
        }

        public string Title
        {
            get { return MicroContent.Title; }
            set
            {
                // Besides the model, the open editor's box view gets the new title so the
                // displayed heading follows without a reload.
                SetProperty(nameof(Title), Title, value, val =>
                {
                    MicroContent.Title = val;

                    var boxView = AssociatedResponseEditor?.TextControl?.BoxView;
                    if (boxView != null)
                        boxView.MicroContentTitle = val;
                });
            }
        }

        public bool Searchable
        {
            get { return MicroContent.Searchable; }
            set { SetProperty(nameof(Searchable), Searchable, value, val => MicroContent.Searchable = val); }
        }

        public string Conditions
        {
            get { return MicroContent.Conditions; }
            set { SetProperty(nameof(Conditions), Conditions, value, val => MicroContent.Conditions = val); }
        }

        public string ConditionTagExpression
        {
            get { return MicroContent.ConditionTagExpression; }
            // The expression is also stored as an attribute on the response root, or triggers a
            // reload of linked content, after the model value is set so the reload reads the new
            // value.
            set { SetProperty(nameof(ConditionTagExpression), ConditionTagExpression, value, val =>
            {
                MicroContent.ConditionTagExpression = val;
                SetResponseTorbeTraAttribute("conditionTagExpression", val);
            }); }
        }

        public string VariablesOverride
        {
            get { return MicroContent.VariablesOverride; }
            set
            {
                // Same pattern as ConditionTagExpression: model first, then the "snippetVariables"
                // root attribute or a linked reload.
                SetProperty(nameof(VariablesOverride), VariablesOverride, value, val =>
                {
                    MicroContent.VariablesOverride = val;
                    SetResponseTorbeTraAttribute("snippetVariables", val);
                });
            }
        }

        public MicroContentPhraseNodeCollection Alternatives { get; private set; }

        public string OriginalId { get; set; }

        /// <summary>
        /// Returns true when the model's Response is up to date. A linked entry stores no response
        /// of its own, so it is blanked. Otherwise the editor's XML document is serialized into
        /// Response. Returns false when no editor document is available, leaving Response
        /// unchanged.
        /// </summary>
        public bool TrySendResponseToDataModel()
        {
            if (!string.IsNullOrWhiteSpace(LinkTo))
            {
                MicroContent.Response = string.Empty;
                return true;
            }

            var doc = _associatedResponseEditor?.TextControl?.BoxDocument?.XmlDocument;
            if (doc == null)
                return false;

            UpdateTopic(doc);
            return true;
        }

        /// <summary>
        /// Switches the entry to linked mode: the viewer shows the target and the entry's own
        /// response text is dropped.
        /// </summary>
        public void SetLinkToAndViewer(string linkTo, MicroContentResponseEditor viewer)
        {
            MicroContent.LinkTo = linkTo;
            AssociatedResponseEditor = viewer;
            MicroContent.Response = string.Empty;
        }

        /// <summary>
        /// LinkTo must be cleared before the sync call, otherwise TrySendResponseToDataModel would
        /// take the linked branch and blank the response instead of copying the editor's document.
        /// </summary>
        public void RestoreEditor(MicroContentResponseEditor editor)
        {
            MicroContent.LinkTo = null;
            AssociatedResponseEditor = editor;
            TrySendResponseToDataModel();
        }

        /// <summary>
        /// Unlinked mode with no editor: the given text becomes the response and later syncs are
        /// no-ops that return false.
        /// </summary>
        public void RestoreResponseWithoutEditor(string response)
        {
            MicroContent.LinkTo = null;
            AssociatedResponseEditor = null;
            MicroContent.Response = response;
        }

        #region Conversions between view and data model

        public void UpdateTopic(XmlDocument raw)
        {
            if (raw == null)
                return;

            MicroContent.Response = MicroContentHelper.DocumentToResponse(raw);
        }

        /// <summary>
        /// Stores the root's inner XML, not the root element itself; a null root leaves the value
        /// as it is.
        /// </summary>
        public void UpdateMetaTags(XmlNode root)
        {
            if (root == null)
                return;

            MetaTagsProps = root.InnerXml;
        }
        #endregion

        /// <summary>
        /// Writes straight to the model, bypassing this node's SetProperty, so only the model's own
        /// events report the change; a null id keeps the current one.
        /// </summary>
        public void SetPhraseNoOperation(string phrase, string id)
        {
            MicroContent.Phrase.Value = phrase;

            if (id != null)
            {
                MicroContent.Id = id;
            }

            if (AssociatedResponseEditor != null)
            {
                AssociatedResponseEditor.TextControl.BoxView.MicroContentPhrase = phrase;
            }
        }

        public MicroContentModel MicroContent { get; }

        public string Phrase
        {
            get { return MicroContent.Phrase.Value; }
            // Uses the name "Value" as the phrase's own property name; Phrase_PropertyChanged maps
            // that name back to Phrase.
            set { SetProperty("Value", Phrase, value, val => SetPhraseNoOperation(val, null)); }
        }

        public bool Feedback
        {
            get { return MicroContent.Feedback; }
            set
            {
                SetProperty(nameof(Feedback), Feedback, value, val => MicroContent.Feedback = val);
            }
        }

        public string LinkTo
        {
            get { return MicroContent.LinkTo; }
            set { SetProperty(nameof(LinkTo), LinkTo, value, val => MicroContent.LinkTo = val); }
        }

        /// <summary>
        /// Reading has a side effect: the editor's current document is first flushed into the
        /// model, so the value returned reflects unsaved edits.
        /// </summary>
        public string Response
        {
            get
            {
                TrySendResponseToDataModel();
                return MicroContent.Response;
            }
        }

        public IList<string> Stylesheets => MicroContent.SetModel.Stylesheets;

        public bool OnlyLocalStylesheets => MicroContent.SetModel.OnlyLocalStylesheets;

        public string MetaTagsProps
        {
            get { return MicroContent.MetaTagsProps; }
            set { SetProperty(nameof(MetaTagsProps), MetaTagsProps, value, val => MicroContent.MetaTagsProps = val); }
        }

        /// <summary>
        /// Expands the parent on every assignment, including deselection, so a selected node is
        /// never hidden inside a collapsed parent; selection also forces the node visible.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (IParentNode != null)
                    IParentNode.IsExpanded = true;

                SetProperty(ref _isSelected, value);
                if (_isSelected)
                    IsVisible = true;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            // Hiding a selected node deselects it; the nested IsSelected set does not loop back
            // here because the node then stays visible.
            set
            {
                SetProperty(ref _isVisible, value);
                if (!_isVisible && IsSelected)
                    IsSelected = false;
            }
        }

        public object Tag { get; set; }

        public ITreeNode IParentNode => ParentModel as ITreeNode;

        /// <summary>
        /// The phrase alternatives are this node's only children in the tree.
        /// </summary>
        public IEnumerable<ITreeNode> INodes => Alternatives;

        public MicroContentResponseEditor AssociatedResponseEditor
        {
            get { return _associatedResponseEditor; }
            set { _associatedResponseEditor = value; }
        }

        public IUrl SourceUrl => (ParentModel as MicroContentEditorViewModel)?.SourceUrl;

        /// <summary>
        /// Routes the four add/remove/link/unlink commands to one handler and the expand toggle to
        /// another; any other command returns false.
        /// </summary>
        public bool OnCommand(CommandContext cc)
        {
            if (cc.Command is MicroContentAddPhraseCommand || cc.Command is MicroContentRemovePhraseCommand
                || cc.Command is MicroContentLinkCommand || cc.Command is MicroContentUnlinkCommand)
                return OnMicroContentNodeCommand(cc);
            else if (cc.Command is MicroContentToggleExpandCommand)
                return OnMicroContentToggleExpandCommand(cc);

            return false;
        }

        /// <summary>
        /// In the update phase it enables the command and fills in this node as the default
        /// argument; it returns false in both phases.
        /// </summary>
        private bool OnMicroContentNodeCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;

                if (cc.Argument == null)
                    cc.Argument = this;

                return false;
            }

            return false;
        }

        /// <summary>
        /// Enables the toggle and returns true in both phases; it does not change IsExpanded
        /// itself.
        /// </summary>
        private bool OnMicroContentToggleExpandCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Paths are read segment by segment: "prop/&lt;name&gt;" returns a field,
        /// "conditionTag/&lt;a&gt;/&lt;b&gt;" tests membership of "a.b" in the comma-separated
        /// Conditions, and "variable/&lt;a&gt;/&lt;b&gt;" resolves a variable. Unknown keys fall
        /// back to defValue.
        /// </summary>
        public object TryGetProperty(PropertyPath path, object defValue)
        {
            var cur = path[0];

            switch (cur)
            {
                case "prop":
                    switch (path.TryGetAt(1))
                    {
                        case "id":
                            return Id;

                        case "title":
                            return Title;

                        case "searchable":
                            return Searchable;

                        case "conditions":
                            return Conditions;

                        case "conditionTagExpression":
                            return ConditionTagExpression;

                        case "meta":
                            // A deep clone is returned so callers cannot change the model's
                            // element directly.
                            return MicroContent.XmlElement.CloneNode(true);
                    }
                    break;

                case "conditionTag":
                    if (string.IsNullOrWhiteSpace(Conditions))
                        return false;

                    // Example: path conditionTag/Default/Print builds "Default.Print"; with
                    // Conditions "Default.Print,Default.Web" the result is true.
                    string tag = path.TryGetAt(1) + "." + path.TryGetAt(2);
                    var tags = new StringList(Conditions, ',', false);

                    return tags.Contains(tag);

                case "variable":
                    // The entry's own overrides win; the current project's variables are consulted
                    // only when no override matches.
                    var ovrs = new VariableSet();
                    ovrs.LoadFromString(VariablesOverride);
                    var name = VariableFormatter.FormatLongVariable(path.TryGetAt(1), path.TryGetAt(2));
                    var v = ovrs.Lookup(name);

                    if (v == null)
                        v = GetRootVariableSource()?.LookupVariable(name);

                    if (v != null)
                        return v.Definition;

                    break;
            }

            return defValue;
        }

        /// <summary>
        /// Mirror of TryGetProperty: the same path keys, each writing back through the typed
        /// properties so notifications and document attributes stay in step.
        /// </summary>
        public void SetProperty(PropertyPath path, object value)
        {
            var cur = path[0];

            switch (cur)
            {
                case "prop":
                    switch (path.TryGetAt(1))
                    {
                        case "id":
                            Id = value?.ToString();
                            break;

                        case "title":
                            Title = value?.ToString();
                            break;

                        case "searchable":
                            // Here the value has to be a boxed bool; unlike the string cases there
                            // is no conversion.
                            Searchable = (bool)value;
                            break;

                        case "conditions":
                            Conditions = value?.ToString();
                            break;

                        case "conditionTagExpression":
                            ConditionTagExpression = value?.ToString();
                            break;

                        case "meta":
                            // Accepts either the element itself or a MetaAfterShowingDialog
                            // wrapper, from which the element for this entry's SourceUrl is taken.
                            XmlElement newProps = value as XmlElement;
                            if (newProps == null)
                            {
                                var wrapper = value as MetaAfterShowingDialog;
                                wrapper?.TryGetValue(SourceUrl, out newProps);
                            }

                            
                            // MetaTagsProps is refreshed from Properties/MetaTagList only when
                            // UpdateIfNeeded returns true. It is assigned on the model, not
                            // through this node's MetaTagsProps setter.
                            if (newProps != null && MetaTagBundle.UpdateIfNeeded(MicroContent.XmlElement, SourceUrl, newProps))
                            {
                                var metaTagList = XmlNodeWrapper.LookupChild(XmlNodeWrapper.LookupChild(MicroContent.XmlElement, "Properties"), "MetaTagList");
                                MicroContent.MetaTagsProps = metaTagList?.InnerXml;
                            }

                            break;
                    }
                    break;
                    
                case "conditionTag":
                    string val = Conditions;
                    if (string.IsNullOrWhiteSpace(val))
                        val = null;

                    var tags = new StringList(val, ',', false);
                    var tag = path.TryGetAt(1) + "." + path.TryGetAt(2);

                    // Removing every copy before an optional re-add keeps the tag unique. Example:
                    // Conditions "A.x" with A.x set false leaves an empty list, so Conditions
                    // becomes null rather than an empty string.
                    tags.RemoveAll(tag);
                    bool on = Value.GetBooleanValue(value, false);
                    if (on)
                        tags.Add(tag);

                    Conditions = tags.Count == 0 ? null : tags.ToString();
                    break;

                case "variable":
                    var name = path.TryGetAt(1);
                    var varName = path.TryGetAt(2);
                    // A fourth segment equal to "Type" marks the change as a type override rather
                    // than a value override.
                    var typeOverride = path.TryGetAt(3) == "Type";
                    var set = new VariableSet();
                    set.LoadFromString(VariablesOverride);
                    
                    VariableHelper.ComputeVariableOverride(GetRootVariableSource(), set, name, 
                        varName, typeOverride, value);
                    // An empty override set is stored as null instead of an empty string.
                    VariablesOverride = set.SaveToString().NullIfEmpty();
                    break;
            }
        }

        /// <summary>
        /// Linked entries have no stored response, so the linked content is reloaded instead,
        /// picking up the model's new expression and variables. Otherwise the live editor document
        /// is preferred, or the stored response is parsed when no editor is open. The attribute is
        /// set or, for a blank value, removed. The layout is rebuilt and the document is written
        /// back to Response.
        /// </summary>
        private void SetResponseTorbeTraAttribute(string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(LinkTo))
            {
                ReloadLinkedResponse();
                return;
            }

            var boxView = AssociatedResponseEditor?.TextControl?.BoxView;
            var doc = boxView?.CurrentXmlDocument ?? MicroContentHelper.ResponseToDocument(MicroContent.Response, null);

            if (!string.IsNullOrWhiteSpace(value))
                XmlNodeWrapper.SetTorbeTraAttributeString(doc.DocumentElement, name, value);
            else
                XmlNodeWrapper.RemoveTorbeTraAttribute(doc.DocumentElement, name);

            boxView?.CurrentLayout.InvalidateFullLayout();
            boxView?.UpdateBoxLayout();

            UpdateTopic(doc);
        }

        /// <summary>
        /// Without an open editor there is nothing to show, so nothing is reloaded. The load uses
        /// the model's current condition expression, variable overrides and stylesheet settings,
        /// and the result replaces the editor's document.
        /// </summary>
        private void ReloadLinkedResponse()
        {
            var textControl = AssociatedResponseEditor?.TextControl;
            if (textControl == null)
                return;

            
            var loaded = MicroContentHelper.LoadLink(AssociatedResponseEditor.BaseUrl, LinkTo, 
                new MicroContentHelper.LoadLinkOptions {  TryToLoadFromEditor = true, ConditionTagExpression = MicroContent.ConditionTagExpression,
                    VariablesOverride = MicroContent.VariablesOverride, 
                    Stylesheets = MicroContent.SetModel.Stylesheets, OnlyLocalStylesheets = MicroContent.SetModel.OnlyLocalStylesheets },
                new ChangeTracker(null), EditorHelper.XmlDocumentLoader);

            AssociatedResponseEditor.Reload(loaded.Document, null);
        }

        /// <summary>
        /// Current project of the primary editor; null when no application or editor is available,
        /// in which case only local overrides apply.
        /// </summary>
        private IVariableSource GetRootVariableSource()
        {
            return Application.Shared?.PrimaryEditor?.GetCurrentProject();
        }

        private void Phrase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
                OnPropertyChanged(nameof(Phrase));
        }

        /// <summary>
        /// Phrase changes are excluded here because they reach this node through
        /// Phrase_PropertyChanged.
        /// </summary>
        private void MicroContent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Phrase))
                OnPropertyChanged(e.PropertyName);
        }
    }
}
