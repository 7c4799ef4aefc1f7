/*
 * Tests the CSS library directly. Stylesheets are loaded from temporary files, written back
 * through CssWriter, and compared by a structural Dump rather than raw text, so layout differences
 * don't matter but media, selectors, declarations and comments do. Other tests cover parsing of
 * selectors, rules and media queries, where bad text gives null. They also cover the cascade and
 * inheritance stack computed against an XmlDocument, @import of a linked sheet, detection of value
 * types, and removing declarations through Set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class CssKitTests
    {
        private static CssStylesheet Load(string css)
        {
            // Unique file name; the file is deleted in finally, so the stylesheet is used only
            // from memory once Load returns.
            string path = Path.Combine(Path.GetTempPath(), "csskit-" + Guid.NewGuid().ToString("N") + ".css");
            File.WriteAllText(path, css);
            try
            {
                var stylesheet = new CssStylesheet();
                stylesheet.Load(new Url(path), true);
                return stylesheet;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string Write(CssStylesheet stylesheet)
        {
            var text = new StringWriter();
            stylesheet.Write(CssWriter.Create(text), true);
            return text.ToString();
        }

        // A structural listing of the stylesheet: media, selectors, declarations and comments.
        private static List<string> Dump(IEnumerable<CssItem> items)
        {
            var lines = new List<string>();
            foreach (var item in items)
            {
                // Items of any other type add no line, so they take no part in the comparison.
                switch (item)
                {
                    case CssCommentItem comment:
                        lines.Add("comment " + comment.Text);
                        break;
                    case CssRawItem raw:
                        lines.Add("raw " + raw.Text);
                        break;
                    case CssMedia media:
                        lines.Add("@media " + media.MediaString);
                        // Items inside a medium are dumped recursively and indented two spaces, so
                        // nesting shows in the comparison.
                        lines.AddRange(Dump(media.Items).Select(x => "  " + x));
                        break;
                    case CssRulesetItem rule:
                        // Comments sit between slashes; a null comment shows as nothing between
                        // them.
                        lines.Add(rule.ToSelectorString() + " /" + rule.Comment + "/");
                        lines.AddRange(rule.Declarations.Select(d => "  " + d.Name + "=" + d.Value + " /" + d.Comment + "/"));
                        break;
                }
            }
            return lines;
        }

        [Fact]
        public void StylesheetReadsWritesAndReadsBackTheSame()
        {
            // Covers an @import, custom properties including a url, a trailing comment, a selector
            // list with a combinator, !important, a shorthand font, an attribute selector with a
            // pseudo-element and escaped content, and two media blocks, one holding a comment.
            const string css = @"@import url('base.css');
/* Colors */
:root { --Primary: #0066cc; --Logo: url('images/logo.png'); /* brand */ }
h1, h2.title>span { color: var(--Primary) !important; font: italic bold 12px/1.5 'Open Sans', serif }
a[href^=""http""]:hover::after { content: ""\2192"" }
@media print { /* paper */ p { margin: 0; } }
@media only screen and (max-width: 48em) { div#main { display: none } }";
            var first = Load(css);
            // Writes the first load out and loads that text again; the two listings must match.
            var second = Load(Write(first));

            Assert.Equal(Dump(first.Items), Dump(second.Items));
            Assert.Equal(2, second.CollectMedia().Count);
            // Five rules: :root, the h1/h2 list, the a[href] rule, and p and div#main inside the
            // media.
            Assert.Equal(5, second.AllRules.Count);
            Assert.Equal("#0066cc", second.FindRule(new CssSelectorItem(":root")).LookupNakedString("--Primary"));
            // AllRules[1] is the h1, h2.title>span rule; the !important marker stays part of the
            // declaration's value.
            Assert.Equal("var(--Primary) !important", second.AllRules[1].Declarations[0].Value);
            Assert.Equal("paper", second.FindMedium("print").Items.OfType<CssCommentItem>().Single().Text.Trim());
        }

        [Fact]
        public void BrandingTemplateUrlIsKeptInTheWrittenFile()
        {
            var stylesheet = Load(":root { --Primary: red; }");
            // The value must survive Write and Load while Items still holds only the :root rule,
            // so it is not kept as an extra item.
            stylesheet.BrandingTemplateUrl = "C:/Templates/Blue Sky";

            var reread = Load(Write(stylesheet));

            Assert.Equal("C:/Templates/Blue Sky", reread.BrandingTemplateUrl);
            Assert.Single(reread.Items);
        }

        [Theory]
        [InlineData("selector", "p..note")]
        [InlineData("selector", "div >")]
        [InlineData("selector", "h1, h2")]
        [InlineData("selector", "#1st")]
        [InlineData("rule", "p { color red }")]
        [InlineData("rule", "p { color: red;")]
        [InlineData("rule", "{ color: red }")]
        [InlineData("rule", "p {} h1 {}")]
        [InlineData("media", "screen and")]
        [InlineData("media", "(max-width 30em)")]
        [InlineData("media", "screen and (max-width: wide)")]
        [InlineData("media", "")]
        public void BadTextGivesNull(string kind, string text)
        {
            // The kind chooses the parser; anything other than selector or rule goes to
            // TryParseMedia. The h1, h2 case shows that TryParseSelector takes one selector, not a
            // list.
            object result = kind == "selector" ? CssReader.TryParseSelector(text)
                : kind == "rule" ? CssReader.TryParseRule(text)
                : CssReader.TryParseMedia(text);
            Assert.Null(result);
        }

        [Fact]
        public void CascadeTakesTheMoreSpecificThenTheLaterDeclarationAndStacksRulesInOrder()
        {
            // Specificity and source order both decide here: two p.note rules set color, and the
            // later one sets red.
            var stylesheet = Load(@"body { font-family: serif; margin: 0 }
div { border: 1px solid }
p { color: black }
.note { color: blue }
p.note { color: green }
div p.note { margin: 1em }
p.note { color: red }
@media print { p.note { color: gray } }");
            var document = new XmlDocument();
            document.LoadXml("<body><div><p class='note'>x</p></div></body>");
            var p = document.SelectSingleNode("//p");
            var computed = new CssComputedStylesheet(stylesheet);

            // For p, color is red: p.note outranks p and .note, and the later p.note wins. Margin
            // is 1em from div p.note rather than body's 0, font-family comes from body, and div's
            // border does not reach p.
            var style = computed.GetStyle(p).Declarations.ToDictionary(x => x.Name, x => x.Value);
            Assert.Equal("red", style["color"]);
            Assert.Equal("1em", style["margin"]);
            Assert.Equal("serif", style["font-family"]);
            Assert.False(style.ContainsKey("border"));
            Assert.Equal("blue", computed.LookupDeclaration(new CssSelectorItem(".note"), "color").Value);
            // With print passed, the print medium's p.note rule gives gray even for the longer
            // selector div p.note.
            Assert.Equal("gray", new CssComputedStylesheet(stylesheet, "print").LookupDeclaration(new CssSelectorItem("div p.note"), "color").Value);

            var stack = computed.GetInheritanceStack(p, true).Select(x => x.Ruleset.ToSelectorString() + ":" + x.Node.Name);
            // The stack runs from the most specific rule down to body, with the later p.note (red)
            // ahead of the earlier one, as index 1 shows next; with true, div's rule is left out,
            // and with false it is listed.
            Assert.Equal(new[] { "div p.note:p", "p.note:p", "p.note:p", ".note:p", "p:p", "body:body" }, stack);
            Assert.Equal("red", computed.GetInheritanceStack(p, true)[1].Ruleset.LookupNakedString("color"));
            Assert.Contains("div:div", computed.GetInheritanceStack(p, false).Select(x => x.Ruleset.ToSelectorString() + ":" + x.Node.Name));
        }

        [Fact]
        public void LinkedStylesheetsComeBeforeTheStylesheetThatLinksThem()
        {
            string folder = Path.Combine(Path.GetTempPath(), "csskit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // base.css sets color blue and margin 0 on p and declares --Accent; main.css
                // imports it and overrides only color.
                File.WriteAllText(Path.Combine(folder, "base.css"), "p { color: blue; margin: 0 } :root { --Accent: red }");
                File.WriteAllText(Path.Combine(folder, "main.css"), "@import url('base.css');\np { color: green }");
                var stylesheet = new CssStylesheet();
                stylesheet.Load(new Url(Path.Combine(folder, "main.css")), true);

                var computed = new CssComputedStylesheet(stylesheet);
                var p = new CssSelectorItem("p");
                var names = new StringList();
                // Only --Accent is found, since main.css declares no variables of its own.
                computed.CollectVariableNames(names);

                Assert.Equal("base.css", computed.Links.Single().Link.Name);
                // The linking sheet's green wins over blue from base.css, while margin, set only
                // in base.css, still comes through.
                Assert.Equal("green", computed.LookupDeclaration(p, "color").Value);
                Assert.Equal("0", computed.LookupDeclaration(p, "margin").Value);
                Assert.Equal(new[] { "--Accent" }, names);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData("#0066cc", CssPropertyType.Color)]
        [InlineData("rgb(0, 0, 0)", CssPropertyType.Color)]
        [InlineData("url('logo.png')", CssPropertyType.ImageUrl)]
        [InlineData("12px", CssPropertyType.Size)]
        [InlineData("1px solid red", CssPropertyType.Border)]
        [InlineData("'Open Sans', sans-serif", CssPropertyType.FontFamily)]
        [InlineData("Arial", CssPropertyType.FontFamily)]
        [InlineData("ACME Inc.", CssPropertyType.Custom)]
        public void DetectTypeFromValueRecognisesTheKindOfValue(string value, string expected)
        {
            // The set lists Arial as a known font name, which is then typed FontFamily; ACME Inc.
            // is typed Custom.
            Assert.Equal(expected, CssPropertyType.DetectTypeFromValue(value, new HashSet<string> { "Arial" }));
        }

        [Fact]
        public void MediaQueryParsesIntoTypeFeaturesAndValues()
        {
            // A leading @media keyword is accepted, and the comma splits the text into two
            // queries.
            var media = CssReader.TryParseMedia("@media only screen and (max-width: 48em) and (orientation: landscape), print");

            var query = media.MediaQueryList[0];
            Assert.Equal(CssExpressionType.Only, query.ExpressionType);
            Assert.Equal("screen", query.MediaType);
            Assert.Equal(new[] { CssMediaFeature.MaxWidth, CssMediaFeature.Orientation }, query.Expressions.Select(x => x.MediaFeature));
            Assert.Equal(new[] { "48em", "landscape" }, query.Expressions.Select(x => x.Value));
            Assert.Equal("print", media.MediaQueryList[1].MediaType);
            // 48em compares equal to 768px, so GetMaxWidthValue converts em at 16px each: 48 × 16
            // = 768.
            Assert.Equal(0, media.GetMaxWidthValue().CompareTo(Value.Parse("768px")));
            // Text with a feature in parentheses counts as a media query; a bare media type such
            // as print does not.
            Assert.True(CssMedia.IsMediaQuery(media.MediaString));
            Assert.False(CssMedia.IsMediaQuery("print"));
        }

        [Fact]
        public void SetWithNullRemovesTheDeclarationAndSettingItAgainPutsItBack()
        {
            // color appears twice; margin is kept so that the same declaration object can be put
            // back later.
            var rule = CssReader.TryParseRule("p { color: red; margin: 0; color: blue }");
            var margin = rule.Declarations[1];

            // Setting null removes both color declarations, not only the first.
            rule.Set("color", null);
            Assert.Null(rule.LookupNakedString("color"));
            Assert.Equal(new[] { "margin" }, rule.Declarations.Select(x => x.Name));

            // Passing the declaration targets it directly: removing it empties the rule, and
            // setting it again with a value reattaches that same object, as ParentRuleset shows.
            rule.Set("margin", null, margin);
            Assert.Empty(rule.Declarations);
            rule.Set("margin", "0", margin);
            Assert.Same(rule, margin.ParentRuleset);
            Assert.Equal("margin: 0;", rule.ToBodyString());
        }
    }
}
