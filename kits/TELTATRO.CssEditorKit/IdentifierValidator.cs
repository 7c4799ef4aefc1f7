using System.Text.RegularExpressions;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// Checks a class name or id (a CSS identifier such as "note" or "-x_1"), or with IsHtmlElement an element name
    /// ("p", "my-widget"). LastExceptionString tells why the last text was refused.
    /// </summary>
    public class IdentifierValidator
    {
        private static readonly Regex IdentifierRegex = new Regex(@"^-?([_a-zA-Z]|[^\x00-\x7F])([_a-zA-Z0-9-]|[^\x00-\x7F])*$", RegexOptions.CultureInvariant);
        private static readonly Regex ElementRegex = new Regex(@"^[a-zA-Z][a-zA-Z0-9-]*$", RegexOptions.CultureInvariant);

        /// <param name="label">What the text is ("Class", "ID"), for the message.</param>
        /// <param name="allowEmpty">Whether an empty text passes.</param>
        public IdentifierValidator(string label, bool allowEmpty)
        {
            Label = label;
            AllowEmpty = allowEmpty;
        }

        public string Label { get; private set; }

        public bool AllowEmpty { get; private set; }

        public bool IsHtmlElement { get; set; }

        public string LastExceptionString { get; private set; }

        public bool TryValidate(string text)
        {
            LastExceptionString = null;
            if (string.IsNullOrEmpty(text))
            {
                if (!AllowEmpty)
                {
                    LastExceptionString = Label + " is empty.";
                }
                return AllowEmpty;
            }
            if (!(IsHtmlElement ? ElementRegex : IdentifierRegex).IsMatch(text))
            {
                LastExceptionString = Label + " '" + text + "' is not valid: " + (IsHtmlElement
                    ? "it must start with a letter and hold only letters, digits and '-'."
                    : "it must start with a letter or '_' (after an optional '-') and hold only letters, digits, '-' and '_'.");
                return false;
            }
            return true;
        }
    }
}
