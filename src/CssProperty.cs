/*
 * Turns one CSS declaration into an editable row of a formatting pane and writes the row's edits
 * back to the stylesheet. A CssProperty reads its text from the declaration it holds, and
 * assigning Value sends the new text through ValidateDeclaration and UpdateRuleset to either a
 * StyleRuleset or the property set's view model. Facts from the schema, such as type, category,
 * description, syntax, enum values and the CSS default, are looked up by name and cached on first
 * use. Create picks a subclass for some properties. The background and font classes split the text
 * into named parts, and the four-side length class splits it by position; each rebuilds the text
 * from its parts in ConcatenatedExpressionString and writes it back through UpdateValue.
 * CssPropertyGroup gathers rows under a name and reports whether any of them is visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Selector, Medium, IsSameMedia and ToolTipText read through CssPropertySet, and
    /// IsInActiveCssFile also reads its ViewModel, so those members need the set to be assigned.
    /// </summary>
    public class CssProperty : PropertyChangedBase, IStyleProperty
    {
        private string _name;
        private string _category;
        private string _description;
        private string _syntax;
        private string _type;
        private string _cssDefault;

        private object _defaultValue;

        private bool _showEvenIfEmpty = false;
        private bool _isSetSomewhere;
        private bool _isExpanded;
        private bool _hasFocus;
        private bool _visible;

        /// <summary>
        /// Holds the text rebuilt from the parts in the shorthand subclasses, whose Value getters
        /// return it instead of the declaration's text. In the base class
        /// ConcatenatedExpressionString returns it unchanged.
        /// </summary>
        protected string _value;

        /// <summary>
        /// Counts UpdateValue calls that are still writing. While it is above zero, the background
        /// and font ParseExpression overrides leave their parts alone, so a reparse that arrives
        /// during the write-back keeps what the user is editing.
        /// </summary>
        protected int _controlsUpdating;

        private string[] _enumItems;

        private CssDeclarationItem _declaration;
        /// <summary>
        /// Holds the declaration text seen when Declaration was last accepted. The setter compares
        /// against it to notice an in-place edit of the same declaration.
        /// </summary>
        private string _declarationValue;

        private CssPropertySet _cssPropertySet;
        private CssStylesheet _styleSheet;

        /// <summary>
        /// Ruleset, Selector and Medium come from the owning property set and change with it.
        /// CssPropertySet_PropertyChanged relays their notifications.
        /// </summary>
        public CssRulesetItem Ruleset
        {
            get
            {
                return CssPropertySet.Ruleset;
            }
        }

        public string Selector
        {
            get
            {
                return CssPropertySet.Selector;
            }
        }

        public string Medium
        {
            get
            {
                return CssPropertySet.Medium;
            }
        }

        /// <summary>
        /// Moves the change subscription from the old set to the new one, so a row stops listening
        /// to a set it has left. Assigning null only unsubscribes.
        /// </summary>
        public CssPropertySet CssPropertySet
        {
            get { return _cssPropertySet; }
            set
            {
                if (_cssPropertySet != null)
                {
                    _cssPropertySet.CollectionPropertyChanged -= CssPropertySet_PropertyChanged;
                }
                _cssPropertySet = value;
                if (_cssPropertySet != null)
                {
                    _cssPropertySet.CollectionPropertyChanged += CssPropertySet_PropertyChanged;
                }
            }
        }

        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Label
        {
            get { return _name + ": "; }
        }

        /// <summary>
        /// Reading returns the declaration text; the subclasses return their rebuilt text instead.
        /// Writing stores nothing here but sends the text through ValidateDeclaration to the
        /// ruleset, so the base getter shows the new text only once the Declaration it reads from
        /// carries it.
        /// </summary>
        public virtual string Value
        {
            get
            {
                return ExpressionString;
            }
            set
            {
                ValidateDeclaration(value);
                OnPropertyChanged("Value");
                // Visible is re-announced only when the new text is non-blank. IsSetLocally is
                // re-announced in either case.
                if(!value.IsNullOrWhiteSpace())
                {
                    OnPropertyChanged("Visible");
                }
                OnPropertyChanged("IsSetLocally");
            }
        }

        public CssDeclarationItem Declaration
        {
            get { return _declaration; }
            set
            {
                // An edit changes the declaration in place: the same declaration is read again when its value changed.
                if (_declaration != value || (value != null && value.Value != _declarationValue))
                {
                    _declaration = value;
                    // Read after the assignment, so it records the new declaration's text, or an
                    // empty string when value is null. For example, re-assigning the same
                    // declaration after its text changed from red to blue passes the check once
                    // and then stores blue.
                    _declarationValue = ExpressionString;
                    // The subclasses split the text into their parts here; the base version only
                    // raises Value.
                    ParseExpression(ExpressionString);
                    OnPropertyChanged("Value");
                    OnPropertyChanged("IsSetLocally");
                    OnPropertyChanged("ToolTipText");
                }
            }
        }

        public string ExpressionString
        {
            get
            {
                return Declaration == null ? string.Empty : Declaration.Value;
            }
        }

        /// <summary>
        /// A hook for subclasses that split the declaration text into editable parts. The
        /// background and four-side overrides end by calling this; the font override does not.
        /// </summary>
        protected virtual void ParseExpression(string value)
        {
            OnPropertyChanged("Value");
        }
        
        /// <summary>
        /// Cached after the first lookup once Name is set. An unknown name yields "composite" from
        /// GetType, and that answer is cached like any other.
        /// </summary>
        public virtual string Type
        {
            get
            {
                if (_type == null && Name != null)
                {
                    _type = GetType(Name);
                }
                return _type;
            }
        }

        /// <summary>The value editor the popup (StylePropertyControl) picks for the property.</summary>
        public string EditorType
        {
            get { return CssEditorKit.StyleProperty.ToEditorType(Type); }
        }

        /// <summary>
        /// Category, Description and Syntax are cached only once the lookup gives a non-null
        /// result, so a name the schema lacks is looked up again on every read.
        /// </summary>
        public string Category
        {
            get
            {
                if (_category == null && Name != null)
                {
                    _category = CssSchemaWrapper.Shared.GetCategoryFor(Name);
                }
                return _category;
            }
        }

        public string Description
        {
            get
            {
                if (_description == null && Name != null)
                {
                    CssPropertyInfo info;
                    if (CssSchemaWrapper.Shared.TryGetValue(Name, out info))
                    {
                        _description = info.Description;
                    }
                }
                return _description;
            }
        }

        public string Syntax
        {
            get
            {
                if (_syntax == null && Name != null)
                {
                    CssPropertyInfo info;
                    if (CssSchemaWrapper.Shared.TryGetValue(Name, out info))
                    {
                        _syntax = info.Syntax;
                    }
                }
                return _syntax;
            }
        }

        /// <summary>
        /// Fetched even when Name is null, and fetched again on each read while the result stays
        /// null.
        /// </summary>
        public string[] EnumItems
        {
            get
            {
                if (_enumItems == null)
                {
                    _enumItems = CssExpressionValues.Shared.GetValues(Name);
                }
                return _enumItems;
            }
        }

        public string CssDefault
        {
            get
            {
                if (_cssDefault == null && Name != null)
                {
                    _cssDefault = CssExpressionValues.Shared.GetDefault(Name);
                }
                return _cssDefault;
            }
        }

        /// <summary>
        /// Built on first read and kept. For every type except composite-border the default is an
        /// empty string, which is non-null and so is cached as well.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                if (_defaultValue == null)
                {
                    if (Type == "composite-border")
                    {
                        CssColor color = default(CssColor);
                        color = CssColor.FromCssString("black", color);
                        // A dotted, 2-pixel, black edge is the starting value for a composite
                        // border.
                        _defaultValue = new BorderEdge(CssBorderStyle.DottedBorderStyle, 2, color, Unit.Pixel);
                    }
                    else
                    {
                        _defaultValue = string.Empty;
                    }
                }
                return _defaultValue;
            }
        }

        public CssRulesetItem SourceRule
        {
            get
            {
                if (_declaration != null)
                {
                    return _declaration.ParentRuleset;
                }
                return null;
            }
        }

        public bool ShowEvenIfEmpty
        {
            get { return _showEvenIfEmpty; }
            // Changing the flag raises a Visible notification but leaves the stored Visible value
            // as it is.
            set
            {
                if (_showEvenIfEmpty != value)
                {
                    _showEvenIfEmpty = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public bool IsSetSomewhere
        {
            get { return _isSetSomewhere; }
            set
            {
                if(_isSetSomewhere != value)
                {
                    _isSetSomewhere = value;
                }
                // Visible is raised even when the flag did not change, so every assignment prompts
                // listeners such as CssPropertyGroup to re-check.
                OnPropertyChanged("Visible");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Stays -1 until an order is assigned.
        /// </summary>
        private int _orderNumber = -1;
        public int OrderNumber
        {
            get { return _orderNumber; }
            set
            {
                if (_orderNumber != value)
                {
                    _orderNumber = value;
                    OnPropertyChanged("OrderNumber");
                }
            }
        }

        /// <summary>
        /// A row counts as set locally only when all four conditions hold: a declaration exists,
        /// its value is non-blank, it comes from the current medium, and it lives in the stylesheet
        /// being edited. A value that comes from another medium or another file reads as not local.
        /// </summary>
        public bool IsSetLocally
        {
            get
            {
                if (Declaration == null || Value.IsNullOrWhiteSpace() || IsSameMedia == false || IsInActiveCssFile == false)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsInsideProject
        {
            get
            {
                if(ProjectUrl == null || SourceUrl == null)
                {
                    return false;
                }
                // If ToRelative leaves the URL unchanged, the stylesheet is treated as lying
                // outside the project root; any other result counts as inside.
                return !SourceUrl.Equals(SourceUrl.ToRelative(ProjectUrl));
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if(_visible != value)
                {
                    _visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Builds the hover text from where the value comes from. Example: selector h1, a rule
        /// under media print while the row's medium is blank, in the same file and inside the
        /// project, gives "h1  [print]". When neither the medium nor the file differs, all three
        /// parts stay null and the concatenation yields an empty string.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                if(Value.IsNullOrWhiteSpace())
                {
                    return S.Get(43, "(property not set)");
                }
                string selector = null;
                string fileUrl = null;
                string mediaString = null;
                bool showSelector = false;
                if(Declaration != null && Declaration.ParentRuleset != null)
                {
                    selector = Declaration.ParentRuleset.SelectorString;
                }
                if(IsSameMedia == false)
                {
                    // A rule with no media is shown with the default-medium text.
                    mediaString = "  [" + (MediumInheritedFrom != null ? MediumInheritedFrom : S.Get(44, "Default Medium")) + "]";
                    showSelector = true;
                }
                if (IsInActiveCssFile == false)
                {
                    // The file is shown relative to the project root.
                    fileUrl = SourceUrl == null ? null : "  (" + SourceUrl.ToRelative(ProjectUrl) + ")";
                    showSelector = true;
                }
                // Outside the project, the result is the selector followed by the default-style
                // text, and the file and medium parts are dropped.
                if (IsInsideProject == false)
                {
                    return selector + "  " + S.Get(45, "(Default Style)");
                }
                return (showSelector ? selector : null) + fileUrl + mediaString;
            }
        }

        public IUrl SourceUrl
        {
            get
            {
                if (Declaration != null && Declaration.Stylesheet != null)
                {
                    return Declaration.Stylesheet.SourceUrl;
                }
                return null;
            }
        }

        public CssStylesheet StyleSheet
        {
            get { return _styleSheet; }
            set
            {
                _styleSheet = value;
            }
        }

        public IUrl ProjectUrl
        {
            get
            {
                // Taken from the application's primary editor on every read, not cached.
                return TELTATRO.AppKit.Application.Shared.PrimaryEditor.ProjectRootUrl;
            }
        }

        public bool IsSameMedia
        {
            get
            {
                // Null, empty and whitespace media all count as the same, so a rule outside any
                // media block matches a row with no medium.
                string inherited = MediumInheritedFrom;
                if (inherited == Medium || (inherited.IsNullOrWhiteSpace() && Medium.IsNullOrWhiteSpace()))
                {
                    return true;
                }
                return false;
            }
        }

        public string MediumInheritedFrom
        {
            get
            {
                if (Declaration != null && Declaration.ParentRuleset != null)
                {
                    return Declaration.ParentRuleset.SourceMedia == null ? null : Declaration.ParentRuleset.SourceMedia.MediaString;
                }
                return null;
            }
        }

        public bool IsInActiveCssFile
        {
            get
            {
                // Gives false for a missing or blank declaration. Otherwise it compares the
                // declaration's stylesheet URL with that of the stylesheet open in the property
                // set's view model.
                if (Declaration == null || Declaration.Value.IsNullOrWhiteSpace() || Declaration.Stylesheet == null)
                {
                    return false;
                }
                if (Declaration.Stylesheet.SourceUrl.Equals(CssPropertySet.ViewModel.Stylesheet.SourceUrl))
                {
                    return true;
                }
                return false;
            }
        }

        public CssMedia SourceMedia
        {
            get
            {
                if (SourceRule != null)
                {
                    return SourceRule.SourceMedia;
                }
                return null;
            }
        }

        public CssProperty()
        {
            ShowEvenIfEmpty = false;
        }

        public CssProperty(string name)
        {
            ShowEvenIfEmpty = false;
            Name = name;
        }

        /// <summary>
        /// Chooses the row class by name and schema type. Background and font, in any letter case,
        /// get their shorthand editors, composite-enum and composite-enum-length get their own
        /// classes, and every other name, including one the schema lacks, gets a plain CssProperty.
        /// </summary>
        public static CssProperty Create(string name)
        {
            if (name.ToLower() == "background")
            {
                return new CssBackgroundProperty();
            }
            if (name.ToLower() == "font")
            {
                return new CssFontProperty();
            }
            if (GetType(name) == "composite-enum")
            {
                return new CssCompositeEnumProperty(name);
            }
            if (GetType(name) == "composite-enum-length")
            {
                return new CssCompositeLengthProperty(name);
            }
            return new CssProperty(name);
        }

        /// <summary>
        /// Falls back to "composite" for a name the schema does not know, which Create then treats
        /// as a plain property.
        /// </summary>
        public static string GetType(string propertyName)
        {
            CssPropertyInfo info;
            if (CssSchemaWrapper.Shared.TryGetValue(propertyName, out info))
            {
                return info.CssType;
            }
            return "composite";
        }

        public virtual bool IsValidSyntax(string val)
        {
            Type.EndsWith("olor");
            return true;
        }

        /// <summary>The rule of the formatting pane's inheritance stack the property is a row of (it has no CssPropertySet then).</summary>
        public CssEditorKit.StyleRuleset StyleRuleset { get; set; }

        protected void UpdateRuleset(string val)
        {
            if (StyleRuleset != null)
            {
                StyleRuleset.SaveValue(Name, val, Declaration);
                return;
            }
            // Written through the view model: one undoable change in the editor of the stylesheet, which adds the rule when it is missing.
            CssPropertySet.ViewModel.SaveValue(Name, val, Selector, Medium, null, null, Ruleset, Declaration);
        }

        public void ValidateDeclaration(string val)
        {
            // The "(default)" menu entry becomes null before the write, so the ruleset receives
            // null rather than that literal text.
            if (val == "(default)")
            {
                val = null;
            }
            if(IsValidSyntax(val))
            {
                UpdateRuleset(val);
            }
        }

        public void Refresh()
        {
            OnPropertyChanged("Visible");
        }

        public CssPropertySet PropertySet
        {
            get { return CssPropertySet; }
        }

        public CssStylesheet Stylesheet
        {
            // An explicitly assigned StyleSheet wins. Otherwise the property set's stylesheet is
            // used, or null when there is no set.
            get { return StyleSheet ?? (CssPropertySet == null ? null : CssPropertySet.StyleSheet); }
        }

        public CssExpressionItem Expression
        {
            get { return Declaration == null ? null : Declaration.Expression; }
        }

        /// <summary>The value that applies to the selector: the cascade's, set here or inherited from another rule or medium.</summary>
        public string ComputedValue
        {
            get { return ExpressionString; }
        }

        /// <summary>The value shown when nothing is set: the computed value, else the CSS default.</summary>
        public string ResolvedComputedValue
        {
            get { return ComputedValue.IsNullOrWhiteSpace() ? CssDefault : ComputedValue; }
        }

        /// <summary>The value the rules give the selector, which a dialog starts from (the same as the computed value).</summary>
        public string InheritedValue
        {
            get { return ComputedValue; }
        }

        private bool _isActive;

        /// <summary>True while the property's value box has the keyboard focus.</summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>A copy of the property for a popup or dialog, which writes its Value back.</summary>
        public CssEditorKit.StyleProperty ToStyleProperty()
        {
            // Copies the current text and the CSS default into a separate object. The view model
            // is passed on only when the row belongs to a property set, so a StyleRuleset row
            // yields a copy without one.
            var property = new CssEditorKit.StyleProperty(Name, Type) { Value = Value, DefaultValue = CssDefault };
            if (CssPropertySet != null)
            {
                property.ViewModel = CssPropertySet.ViewModel;
            }
            return property;
        }

        /// <summary>The CSS default of the property, which a new property starts with; null if it has none.</summary>
        public static object GetDefaultValue(string propertyName)
        {
            string value = CssExpressionValues.Shared.GetDefault(propertyName);
            // A blank default maps to null, so callers test for its absence with one null check.
            return value.IsNullOrWhiteSpace() ? null : value;
        }

        public static string InvalidVariableNameAlert
        {
            get { return "A variable name starts with '--' and holds only letters, digits, '-' and '_'."; }
        }

        /// <summary>True for a custom property name such as "--main-color".</summary>
        public static bool IsValidVariableName(string name)
        {
            // The pattern is anchored at both ends. "--main-color" and "--x_1" match, while "-x",
            // "--" (nothing after the dashes) and "--a b" (a space) do not.
            return name != null && System.Text.RegularExpressions.Regex.IsMatch(name, "^--[A-Za-z0-9_-]+$");
        }

        /// <summary>
        /// This is the shared write-back path for the part setters. It raises the part's
        /// notification, rebuilds the text from all parts into _value, and writes that text through
        /// UpdateRuleset. The counter brackets the whole write, so ParseExpression overrides that
        /// check it keep the parts while the write is under way.
        /// </summary>
        protected virtual void UpdateValue(string propertyName = null)
        {
            _controlsUpdating++;
            if(!propertyName.IsNullOrWhiteSpace())
            {
                OnPropertyChanged(propertyName);
            }
            _value = ConcatenatedExpressionString();
            // Value is read after the assignment above. In the shorthand subclasses it returns
            // _value, so the freshly rebuilt text is what gets written.
            UpdateRuleset(Value);
            _controlsUpdating--;
        }

        protected virtual string ConcatenatedExpressionString()
        {
            return _value;
        }

        protected string Fix(string value)
        {
            // Blank text, or text containing "default" anywhere, becomes empty, so a default menu
            // choice clears a part. For example, "(default)" gives an empty string and "repeat-x"
            // is kept.
            return (!value.IsNullOrWhiteSpace() && !value.Contains("default")) ? value : string.Empty;
        }

        void CssPropertySet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays the set's Selector, Medium and Ruleset changes as this row's own, since those
            // properties read through the set. A new selector also raises Visible.
            if (e.PropertyName == "Selector" || e.PropertyName == "Medium" || e.PropertyName == "Ruleset")
            {
                OnPropertyChanged(e.PropertyName);
            }
            if (e.PropertyName == "Selector")
            {
                OnPropertyChanged("Visible");
            }
        }

        void Declaration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Expression")
            {
                ParseExpression(ExpressionString);
            }
        }
    }

    /// <summary>
    /// Edits the background shorthand as separate parts. ParseExpression fills the parts from the
    /// declaration text, each part setter calls UpdateValue, and ConcatenatedExpressionString joins
    /// the parts in a fixed order.
    /// </summary>
    public class CssBackgroundProperty : CssProperty
    {
        private string _color;
        private string _positionX;
        private string _positionY;
        private string _size;
        private string _repeat;
        private string _origin;
        private string _clip;
        private string _attachment;
        private string _image;

        /// <summary>
        /// Name and Type are fixed whatever name the row was given. The inherited Name setter still
        /// stores a name, but this getter ignores it.
        /// </summary>
        public override string Name { get { return "background"; } }

        public override string Value
        {
            // Reading returns the rebuilt text; writing still goes through the base setter to the
            // ruleset.
            get { return _value; }
            set { base.Value = value; }
        }

        public override string Type { get { return "background"; } }

        public CssExpressionValues MenuItems { get { return CssExpressionValues.Shared; } }

        public string Color
        {
            get { return _color; }
            set
            {
                // Color and PositionX skip the write when the value is unchanged; the other part
                // setters write on every assignment. Every part except Color and Image turns blank
                // or default entries into empty text before writing.
                if(_color != value)
                {
                    _color = value;
                    UpdateValue("Color");
                }
            }
        }

        public string PositionX
        {
            get { return _positionX; }
            set
            {
                if (_positionX != value)
                {
                    _positionX = Fix(value);
                    UpdateValue("PositionX");
                }
            }
        }

        public string PositionY
        {
            get { return _positionY; }
            set
            {
                _positionY = Fix(value);
                UpdateValue("PositionY");
            }
        }

        public string Size
        {
            get { return _size; }
            set
            {
                _size = Fix(value);
                UpdateValue("Size");
            }
        }

        public string Repeat
        {
            get { return _repeat; }
            set
            {
                _repeat = Fix(value);
                UpdateValue("Repeat");
            }
        }

        public string Origin
        {
            get { return _origin; }
            set
            {
                _origin = Fix(value);
                UpdateValue("Origin");
            }
        }

        public string Clip
        {
            get { return _clip; }
            set
            {
                _clip = Fix(value);
                UpdateValue("Clip");
            }
        }

        public string Attachment
        {
            get { return _attachment; }
            set
            {
                _attachment = Fix(value);
                UpdateValue("Attachment");
            }
        }

        public string Image
        {
            get { return _image; }
            set
            {
                // "none" is stored as empty, so HasImage is false and no image is written.
                _image = value == "none" ? string.Empty : value;
                UpdateValue("Image");
            }
        }

        public bool HasColor
        {
            get { return !Color.IsNullOrWhiteSpace(); }
        }

        public bool HasPositionX
        {
            get { return !PositionX.IsNullOrWhiteSpace(); }
        }

        public bool HasPositionY
        {
            get { return !PositionY.IsNullOrWhiteSpace(); }
        }

        public bool HasSize
        {
            get { return !Size.IsNullOrWhiteSpace(); }
        }

        public bool HasRepeat
        {
            get { return !Repeat.IsNullOrWhiteSpace(); }
        }

        public bool HasOrigin
        {
            get { return !Origin.IsNullOrWhiteSpace(); }
        }

        public bool HasClip
        {
            get { return !Clip.IsNullOrWhiteSpace(); }
        }

        public bool HasAttachment
        {
            get { return !Attachment.IsNullOrWhiteSpace(); }
        }

        public bool HasImage
        {
            get { return !Image.IsNullOrWhiteSpace(); }
        }

        protected virtual bool IsValidSyntax()
        {
            return true;
        }

        protected override void ParseExpression(string value)
        {
            // Skipped while UpdateValue is writing, so the parts the user just set are kept. The
            // notifications below are raised in either case.
            if (_controlsUpdating < 1)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _value = string.Empty;
                }
                else
                {
                    _value = value;
                }
                _color = string.Empty;
                _positionX = string.Empty;
                _positionY = string.Empty;
                _size = string.Empty;
                _repeat = string.Empty;
                _origin = string.Empty;
                _clip = string.Empty;
                _attachment = string.Empty;
                _image = string.Empty;
                // The parser is given a full declaration, such as "background: red url(a.png)".
                // When it yields a background declaration, the color, both positions, the repeat
                // and the image come from it, and the scan below finds the remaining parts.
                string propertyExpression = Name + ": " + value;
                CssDeclarationItem declItem = CssReader.TryParseDeclaration(propertyExpression);
                CssBackgroundDeclarationItem item = declItem as CssBackgroundDeclarationItem;
                if (item != null)
                {
                    _color = item.BackgroundColor == null ? string.Empty : item.BackgroundColor.Value;
                    _positionX = item.BackgroundPositionX == null ? string.Empty : item.BackgroundPositionX.Value;
                    _positionY = item.BackgroundPositionY == null ? string.Empty : item.BackgroundPositionY.Value;
                    _repeat = item.BackgroundRepeat == null ? string.Empty : item.BackgroundRepeat.Value;
                    _image = item.BackgroundImage == null ? string.Empty : item.BackgroundImage.Value;
                }

                // The scan splits on single spaces and matches whole tokens, so a keyword is
                // recognised only as a separate word.
                string[] values = _value.Split(' ');
                for (int i = 0; i < values.Length; i++)
                {
                    string val = values[i];
                    switch (val)
                    {
                        case "normal":
                            break;
                        case "scroll":
                        case "fixed":
                        case "local":
                            _attachment = val;
                            break;
                        case "content-box":
                        case "padding-box":
                        case "border-box":
                            // The first box keyword is the origin and a second one is the clip,
                            // the same order ConcatenatedExpressionString writes them in.
                            if (_origin == string.Empty)
                            {
                                _origin = val;
                            }
                            else
                            {
                                _clip = val;
                            }
                            break;
                        default:
                            // A slash in a token that does not start with url marks the size.
                            // Example: "0/10px 20px" gives size 10px from the first token. Then
                            // 20px is appended and its token skipped, giving "10px 20px", if
                            // ContainsNumber accepts it and it does not start with url.
                            if (val.Contains('/') && !val.StartsWith("url")) //size
                            {
                                string[] sizes = val.Split('/');
                                if (sizes.Length > 1)
                                {
                                    _size = sizes[1];
                                }
                                if (values.Length > i + 1 && values[i + 1].ContainsNumber() && !values[i + 1].StartsWith("url"))
                                {
                                    i++;
                                    _size = _size + " " + values[i];
                                }
                            }
                            break;
                    }
                }
            }
            // Every part is re-announced and base raises Value, even when the parse was skipped.
            OnPropertyChanged("Color");
            OnPropertyChanged("PositionX");
            OnPropertyChanged("PositionY");
            OnPropertyChanged("Size");
            OnPropertyChanged("Repeat");
            OnPropertyChanged("Origin");
            OnPropertyChanged("Clip");
            OnPropertyChanged("Attachment");
            OnPropertyChanged("Image");
            base.ParseExpression(value);
        }

        /// <summary>
        /// Rebuilds the shorthand text in the order color, positions, slash and size, repeat,
        /// origin, clip, attachment, image. Example: color red, size 10px and image url(a.png) give
        /// "red center/ 10px url(a.png)".
        /// </summary>
        protected override string ConcatenatedExpressionString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string value = _value == null ? string.Empty : _value.ToLower().Trim();
            // The keyword inherit or initial is kept only while no part has a value. _value holds
            // the previous text here, so setting any part replaces the keyword with the parts.
            if (_value != null && (value == "inherit" || value == "initial") && !(HasColor || HasPositionX || HasPositionY || HasSize || HasRepeat || HasOrigin || HasClip || HasAttachment || HasImage))
            {
                stringBuilder.Append(value);
                return stringBuilder.ToString().Trim();
            }
            if (HasColor)
            {
                stringBuilder.Append(Color + " ");
            }
            if (HasPositionX)
            {
                stringBuilder.Append(PositionX + " ");
            }
            if (HasPositionY)
            {
                stringBuilder.Append(PositionY + " ");
            }
            if (HasSize)
            {
                // A size must follow a position in the shorthand, so center is written when
                // neither position is set.
                if (!HasPositionX && !HasPositionY)
                {
                    stringBuilder.Append("center");
                }
                stringBuilder.Append("/ ");
            }
            if (HasSize)
            {
                stringBuilder.Append(Size + " ");
            }
            if (HasRepeat)
            {
                stringBuilder.Append(Repeat + " ");
            }
            if (HasOrigin)
            {
                stringBuilder.Append(Origin + " ");
            }
            if (HasClip)
            {
                // A single box keyword would be read as the origin. So padding-box is written
                // first when only a clip is set, which keeps the clip in second place.
                if (!HasOrigin)
                {
                    stringBuilder.Append("padding-box ");
                }
                stringBuilder.Append(Clip + " ");
            }
            if (HasAttachment)
            {
                stringBuilder.Append(Attachment + " ");
            }
            if (HasImage)
            {
                stringBuilder.Append(Image);
            }
            return stringBuilder.ToString().Trim();
        }
    }

    /// <summary>
    /// Used for properties whose schema type is composite-enum; it adds only a fixed Type to the
    /// base behaviour.
    /// </summary>
    public class CssCompositeEnumProperty : CssProperty
    {
        public override string Type { get { return "composite-enum"; } }

        public CssCompositeEnumProperty(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Edits a property of one to four values by position: top, right, bottom, left. The parse and
    /// the rebuild below both use this order.
    /// </summary>
    public class CssCompositeLengthProperty : CssProperty
    {
        public override string Value
        {
            get { return _value; }
            set { base.Value = value; }
        }
        public override string Type { get { return "composite-enum-length"; } }

        private string _top;
        public string Top
        {
            get { return _top; }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    // Clearing a side clears the next one, which clears the one after, so the
                    // sides stay filled from Top onward without gaps. Each step writes the text
                    // again through UpdateValue.
                    if (_top.IsNullOrWhiteSpace())
                    {
                        Right = null;
                    }
                    UpdateValue("Top");
                    OnPropertyChanged("HasTop");
                }
            }
        }

        private string _right;
        public string Right
        {
            get { return _right; }
            set
            {
                if (_right != value)
                {
                    _right = value;
                    if (_right.IsNullOrWhiteSpace())
                    {
                        Bottom = null;
                    }
                    UpdateValue("Right");
                    OnPropertyChanged("HasRight");
                }
            }
        }

        private string _bottom;
        public string Bottom
        {
            get { return _bottom; }
            set
            {
                if (_bottom != value)
                {
                    _bottom = value;
                    if (_bottom.IsNullOrWhiteSpace())
                    {
                        Left = null;
                    }
                    UpdateValue("Bottom");
                    OnPropertyChanged("HasBottom");
                }
            }
        }

        private string _left;
        public string Left
        {
            get { return _left; }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    UpdateValue("Left");
                }
            }
        }

        public bool HasTop
        {
            get { return !Top.IsNullOrWhiteSpace(); }
        }

        public bool HasRight
        {
            get { return !Right.IsNullOrWhiteSpace(); }
        }

        public bool HasBottom
        {
            get { return !Bottom.IsNullOrWhiteSpace(); }
        }

        public bool HasLeft
        {
            get { return !Left.IsNullOrWhiteSpace(); }
        }

        public CssCompositeLengthProperty(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Has the same signature as the base's protected virtual method but no override, so it
        /// hides it, and calls in this class land here. It does not touch _controlsUpdating, and
        /// this class's ParseExpression does not check that counter.
        /// </summary>
        public void UpdateValue(string propertyName = null)
        {
            if (!propertyName.IsNullOrWhiteSpace())
            {
                OnPropertyChanged(propertyName);
            }
            _value = ConcatenatedExpressionString();
            UpdateRuleset(Value);
        }

        protected override void ParseExpression(string value)
        {
            // Empty text clears all sides to empty. Otherwise tokens are taken by position and
            // missing trailing sides become null; for example, "1px 2px 3px" gives top 1px, right
            // 2px, bottom 3px and left null.
            if (string.IsNullOrEmpty(value))
            {
                _value = "";
                _top = "";
                _right = "";
                _bottom = "";
                _left = "";
            }
            else
            {
                _value = value;
                string[] splitExpression = _value.Trim().Split(' ');
                if (splitExpression.Length < 4)
                {
                    _left = null;
                }
                else
                {
                    _left = splitExpression[3];
                }
                if (splitExpression.Length < 3)
                {
                    _bottom = null;
                }
                else
                {
                    _bottom = splitExpression[2];
                }
                if (splitExpression.Length < 2)
                {
                    _top = splitExpression[0];
                    _right = null;
                }
                else
                {
                    _top = splitExpression[0];
                    _right = splitExpression[1];
                }
            }
            OnPropertyChanged("Top");
            OnPropertyChanged("Right");
            OnPropertyChanged("Bottom");
            OnPropertyChanged("Left");
            OnPropertyChanged("HasTop");
            OnPropertyChanged("HasRight");
            OnPropertyChanged("HasBottom");
            OnPropertyChanged("HasLeft");
            base.ParseExpression(value);
        }

        protected override string ConcatenatedExpressionString()
        {
            // Writes the sides in order and stops at the first blank one. Top 1px, Right 2px, a
            // blank Bottom and Left 4px give "1px 2px".
            StringBuilder stringBuilder = new StringBuilder();
            string value = _value == null ? string.Empty : _value.ToLower().Trim();
            // While the stored text is inherit or initial, that keyword is written alone and the
            // sides are ignored.
            if (value == "inherit" || value == "initial")
            {
                stringBuilder.Append(value);
            }
            else if (HasTop)
            {
                stringBuilder.Append(_top + " ");
                if (HasRight)
                {
                    stringBuilder.Append(_right + " ");
                    if (HasBottom)
                    {
                        stringBuilder.Append(_bottom + " ");
                        if (HasLeft)
                        {
                            stringBuilder.Append(_left);
                        }
                    }
                }
            }
            return stringBuilder.ToString().Trim();
        }
    }

    /// <summary>
    /// Edits the font shorthand as style, variant, weight, size, line height and family, or as one
    /// whole-value keyword from the font menu list, held in _value and set through Option.
    /// </summary>
    public class CssFontProperty : CssProperty
    {
        private string _fontFamily;
        private string _fontStyle;
        private string _fontVariant;
        private string _fontWeight;
        private string _fontSize;
        private string _lineHeight;

        public override string Name { get { return "font"; } }

        public override string Value
        {
            get { return _value; }
            set { base.Value = value; }
        }

        public override string Type { get { return "font-composite"; } }

        public CssExpressionValues MenuItems { get { return CssExpressionValues.Shared; } }

        public string FontFamily
        {
            get { return _fontFamily; }
            set
            {
                if (_fontFamily != value)
                {
                    _fontFamily = value;
                    UpdateValue("FontFamily");
                }
            }
        }

        public string FontStyle
        {
            get { return _fontStyle; }
            set
            {
                if (_fontStyle != value)
                {
                    _fontStyle = value;
                    UpdateValue("FontStyle");
                }
            }
        }

        public string FontVariant
        {
            get { return _fontVariant; }
            set
            {
                if (_fontVariant != value)
                {
                    _fontVariant = value;
                    UpdateValue("FontVariant");
                }
            }
        }

        public string FontWeight
        {
            get { return _fontWeight; }
            set
            {
                _fontWeight = value;
                UpdateValue("FontWeight");
            }
        }

        public string FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                UpdateValue("FontSize");
            }
        }

        public string LineHeight
        {
            get { return _lineHeight; }
            set
            {
                _lineHeight = value;
                UpdateValue("LineHeight");
            }
        }

        /// <summary>
        /// Option is the whole-value keyword itself. Setting it stores it as the text and rebuilds,
        /// and the rebuild writes it alone when the font menu list contains it in lower case.
        /// </summary>
        public string Option
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    UpdateValue("OptionNotSet");
                }
            }
        }

        public bool OptionNotSet
        {
            // True when the text is null or, once trimmed, is not in the font menu list, meaning
            // the separate parts are in use.
            get { return _value == null || !MenuItems.Font.Contains(_value.Trim()); }
        }

        public bool HasFontFamily
        {
            get { return !FontFamily.IsNullOrWhiteSpace(); }
        }

        public bool HasFontStyle
        {
            get { return !FontStyle.IsNullOrWhiteSpace(); }
        }

        public bool HasFontVariant
        {
            get { return !FontVariant.IsNullOrWhiteSpace(); }
        }

        public bool HasFontWeight
        {
            get { return !FontWeight.IsNullOrWhiteSpace(); }
        }

        public bool HasFontSize
        {
            get { return !FontSize.IsNullOrWhiteSpace(); }
        }

        public bool HasLineHeight
        {
            get { return !LineHeight.IsNullOrWhiteSpace(); }
        }

        protected virtual bool IsValidSyntax()
        {
            return true;
        }

        protected override void ParseExpression(string value)
        {
            // Skipped while UpdateValue is writing. Unlike the background override, the
            // notifications sit inside this check and base.ParseExpression is not called.
            if (_controlsUpdating < 1)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _value = string.Empty;
                }
                else
                {
                    _value = value;
                }
                _fontFamily = string.Empty;
                _fontSize = string.Empty;
                _fontStyle = string.Empty;
                _fontWeight = string.Empty;
                _fontVariant = string.Empty;
                _lineHeight = string.Empty;
                // Tokens are sorted by keyword. Any other token becomes the size if no size is set
                // yet and ContainsNumber accepts it, and otherwise starts the family. Example:
                // "italic bold 12px/1.5 Arial, sans-serif" gives style italic, weight bold, size
                // 12px with line height 1.5 (when ContainsNumber accepts that token), and family
                // "Arial, sans-serif".
                string[] values = _value.Split(' ');
                for (int i = 0; i < values.Length; i++)
                {
                    string val = values[i];
                    switch (val)
                    {
                        case "normal":
                            break;
                        case "italic":
                        case "oblique":
                            _fontStyle = val;
                            break;
                        case "small-caps":
                            _fontVariant = val;
                            break;
                        case "bold":
                        case "bolder":
                        case "lighter":
                        case "100":
                        case "200":
                        case "300":
                        case "400":
                        case "500":
                        case "600":
                        case "700":
                        case "800":
                        case "900":
                            _fontWeight = val;
                            break;
                        default:
                            if (_fontSize.IsNullOrWhiteSpace() && val.ContainsNumber())
                            {
                                // The part before a slash is the size and the part after it the
                                // line height. A token without a slash leaves the line height
                                // empty.
                                string[] sizes = val.Split('/');
                                _fontSize = sizes[0];
                                if (sizes.Length > 1)
                                {
                                    _lineHeight = sizes[1];
                                }
                            }
                            else
                            {
                                // The first family token takes every remaining token with it, so
                                // the family must come last; a keyword after it ends up inside the
                                // family.
                                _fontFamily = val;
                                while (i < values.Length - 1)
                                {
                                    i++;
                                    string val2 = values[i];
                                    _fontFamily += " " + val2;
                                }
                            }
                            break;
                    }
                }
                OnPropertyChanged("FontFamily");
                OnPropertyChanged("FontStyle");
                OnPropertyChanged("FontVariant");
                OnPropertyChanged("FontWeight");
                OnPropertyChanged("FontSize");
                OnPropertyChanged("LineHeight");
                OnPropertyChanged("Option");
                OnPropertyChanged("OptionNotSet");
            }
        }

        protected void ValidateDeclaration()
        {
            // Writes the current text without the "(default)" mapping that the base overload
            // applies.
            if (IsValidSyntax())
            {
                UpdateRuleset(Value);
            }
        }

        protected override string ConcatenatedExpressionString()
        {
            // Writes either the menu keyword alone, or the parts in the order style, variant,
            // weight, size and line height, family. Example: weight bold, line height 1.5 and
            // family serif with no size give "bold medium / 1.5 serif".
            StringBuilder stringBuilder = new StringBuilder();
            string value = _value == null ? string.Empty : _value.ToLower().Trim();
            if (MenuItems.Font.Contains(value))
            {
                stringBuilder.Append(value);
            }
            else
            {
                if (HasFontStyle)
                {
                    stringBuilder.Append(FontStyle + " ");
                }
                if (HasFontVariant)
                {
                    stringBuilder.Append(FontVariant + " ");
                }
                if (HasFontWeight)
                {
                    stringBuilder.Append(FontWeight + " ");
                }
                if (HasFontSize)
                {
                    stringBuilder.Append(FontSize + " ");
                }
                if (HasLineHeight)
                {
                    // A line height is valid only after a size, so medium is written when no size
                    // is set.
                    if (!HasFontSize)
                    {
                        stringBuilder.Append("medium ");
                    }
                    stringBuilder.Append("/ " + LineHeight + " ");
                }
                if (HasFontFamily)
                {
                    stringBuilder.Append(FontFamily);
                }
            }
            return stringBuilder.ToString().Trim();
        }
    }

    /// <summary>
    /// Groups rows under a name for the pane; the group counts as visible when any of its rows is.
    /// </summary>
    public class CssPropertyGroup: ViewModelCollection<CssProperty>
    {
        public IEnumerable<CssProperty> Properties
        {
            get { return this; }
        }

        public bool Visible
        {
            get
            {
                // Computed on each read by scanning the rows, so an empty group is not visible.
                foreach(CssProperty prop in this)
                {
                    if(prop.Visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Name { get; private set; }

        public CssPropertyGroup(string name, IEnumerable<CssProperty> props)
        {
            Name = name;
            foreach(CssProperty prop  in props)
            {
                Add(prop);
            }
            // Subscribed after the initial rows are added. Each row's Visible change is raised
            // again as the group's own, so a bound view re-reads this property.
            ItemPropertyChanged += CssPropertyGroup_ItemPropertyChanged;
        }

        void CssPropertyGroup_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Visible")
            {
                OnPropertyChanged("Visible");
            }
        }
    }
}
