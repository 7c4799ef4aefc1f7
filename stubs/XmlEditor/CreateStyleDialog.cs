// The XML editor's Create Style Class / Create Style ID dialog (XmlTextKit), in its plainest working form: a name and
// whether the selected element takes it; the new rule goes into the first stylesheet the document links.
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Asks for the name of a new class (or ID) for the selected element and, on OK, writes the rule "p.name" (or
    /// "p#name") with the element's local formatting (its style attribute) into the first stylesheet the document links.
    /// SetClass tells the caller to give the element the class (or ID) in place of its style attribute.
    /// </summary>
    public class CreateStyleDialog : Dialog
    {
        private static readonly Regex NameRegex = new Regex(@"^-?[_a-zA-Z][_a-zA-Z0-9-]*$");
        private readonly TextBox _name = new TextBox { Location = new Point(12, 12), Width = 296 };
        private readonly CheckBox _apply = new CheckBox { Location = new Point(12, 44), Width = 296, Checked = true };
        private BoxView _view;

        public CreateStyleDialog(BoxView view)
        {
            _view = view;
            ClientSize = new Size(320, 76);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(_name);
            Controls.Add(_apply);
        }

        /// <summary>"class" or "id": what the dialog creates.</summary>
        public string ClassOrID { get; set; } = "class";

        public string ClassOrIDName => _name.Text.Trim();

        /// <summary>The dialog shows no stylesheet editor for the new rule in any case.</summary>
        public bool HideCssEditor { get; set; }

        /// <summary>The box of the element the style is made from.</summary>
        public IBox SourceBox { get; set; }

        /// <summary>Whether the element takes the new class (or ID) in place of its style attribute.</summary>
        public bool SetClass => _apply.Checked;

        public DialogResult Run(BoxView view)
        {
            _view = view ?? _view;
            Text = ClassOrID == "id" ? "Create Style ID" : "Create Style Class";
            _apply.Text = ClassOrID == "id" ? "Give the element this ID" : "Give the element this class";
            DialogResult result = Run(_view?.View as IWin32Window);
            if (result == DialogResult.OK)
            {
                IUrl stylesheet = _view.CurrentLayout.ComputeUserStylesheetLinks(true).First();
                WriteRule(stylesheet, SourceBox.SourceElement.LocalName + (ClassOrID == "id" ? "#" : ".") + ClassOrIDName, SourceBox.SourceElement.Attributes?["style"]?.Value);
            }
            return result;
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            if (!NameRegex.IsMatch(ClassOrIDName))
            {
                new UserAssistant(this).ConfirmOK("The name must start with a letter or '_' and hold only letters, digits, '-' and '_'.");
                e.Cancel = true;
            }
        }

        /// <summary>Adds the declarations of <paramref name="style"/> to the rule of <paramref name="selector"/> in the stylesheet file (the rule is added if missing).</summary>
        private static void WriteRule(IUrl stylesheetUrl, string selector, string style)
        {
            CssStylesheet stylesheet = new CssStylesheet();
            stylesheet.Load(stylesheetUrl, true);
            CssSelectorItem selectorItem = new CssSelectorItem(selector);
            CssRulesetItem rule = stylesheet.FindRule(selectorItem) ?? stylesheet.AddRule(selectorItem);
            foreach (CssDeclarationItem declaration in CssReader.TryParseRule("x{" + style + "}")?.Declarations.ToList() ?? new System.Collections.Generic.List<CssDeclarationItem>())
            {
                rule.Set(declaration.Name, declaration.Value);
            }
            using (StreamWriter writer = new StreamWriter(stylesheetUrl.ToFileSystemPath(), false, new UTF8Encoding(false)))
            {
                stylesheet.Write(CssWriter.Create(writer), true);
            }
        }
    }
}
