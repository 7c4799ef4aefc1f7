using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TELTATRO.CssKit
{
    /// <summary>How a CssWriter lays out the text.</summary>
    public class CssWriterSettings
    {
        public CssWriterSettings()
        {
            Indent = "    ";
            NewLine = "\r\n";
        }

        /// <summary>The text for one level of indentation (four spaces by default).</summary>
        public string Indent { get; set; }

        /// <summary>The line break ("\r\n" by default).</summary>
        public string NewLine { get; set; }
    }

    /// <summary>
    /// Writes stylesheets as text. Selectors and braces stand on lines of their own, one declaration per line, a blank line
    /// between rules. Everything written is flushed to the underlying writer or stream at the end of each stylesheet.
    /// </summary>
    public class CssWriter
    {
        private readonly TextWriter _writer;
        private CssWriterSettings _settings = new CssWriterSettings();
        private int _depth;

        private CssWriter(TextWriter writer)
        {
            _writer = writer;
        }

        /// <summary>A writer into <paramref name="stream"/> (UTF-8); the stream is left open.</summary>
        public static CssWriter Create(Stream stream, bool emitByteOrderMark)
        {
            return new CssWriter(new StreamWriter(stream, new UTF8Encoding(emitByteOrderMark), 1024, true));
        }

        public static CssWriter Create(TextWriter writer)
        {
            return new CssWriter(writer);
        }

        public CssWriterSettings Settings
        {
            get { return _settings; }
            set { _settings = value ?? new CssWriterSettings(); }
        }

        internal void WriteStylesheet(CssStylesheet stylesheet, bool writeMetaData)
        {
            _depth = 0;
            bool separate = false;
            if (writeMetaData && !string.IsNullOrEmpty(stylesheet.BrandingTemplateUrl))
            {
                WriteComment(" " + CssStylesheet.BrandingTemplateMarker + " " + stylesheet.BrandingTemplateUrl + " ");
                separate = true;
            }
            WriteItems(stylesheet.Items, separate);
            _writer.Flush();
        }

        private void WriteItems(IEnumerable<CssItem> items, bool separateFirst)
        {
            bool separate = separateFirst;
            foreach (CssItem item in items)
            {
                if (separate)
                {
                    _writer.Write(_settings.NewLine);
                }
                item.Write(this);
                separate = !(item is CssCommentItem);
            }
        }

        internal void WriteComment(string text)
        {
            WriteLine("/*" + text + "*/");
        }

        internal void WriteRaw(string text)
        {
            WriteLine(text);
        }

        internal void WriteRuleset(CssRulesetItem rule)
        {
            WriteLine(rule.ToSelectorString());
            WriteLine("{");
            _depth++;
            if (rule.Comment != null)
            {
                WriteComment(rule.Comment);
            }
            foreach (CssDeclarationItem declaration in rule.Declarations)
            {
                string line = declaration.Name + ": " + declaration.Value + ";";
                if (declaration.Comment != null)
                {
                    line += " /*" + declaration.Comment + "*/";
                }
                WriteLine(line);
            }
            _depth--;
            WriteLine("}");
        }

        internal void WriteMedia(CssMedia media)
        {
            WriteLine("@media " + media.MediaString);
            WriteLine("{");
            _depth++;
            WriteItems(media.Items, false);
            _depth--;
            WriteLine("}");
        }

        private void WriteLine(string text)
        {
            for (int i = 0; i < _depth; i++)
            {
                _writer.Write(_settings.Indent);
            }
            _writer.Write(text);
            _writer.Write(_settings.NewLine);
        }
    }
}
