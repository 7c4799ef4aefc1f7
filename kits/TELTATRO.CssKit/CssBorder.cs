using System.Drawing;

namespace TELTATRO.CssKit
{
    /// <summary>A CSS color value.</summary>
    public struct CssColor
    {
        public CssColor(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }

        /// <summary>The color of a CSS color text ("black", "#333", "#1a2b3c"); <paramref name="fallback"/> if it is none.</summary>
        public static CssColor FromCssString(string text, CssColor fallback)
        {
            try
            {
                Color color = ColorTranslator.FromHtml((text ?? string.Empty).Trim());
                return color.IsEmpty ? fallback : new CssColor(color);
            }
            catch (System.Exception e) when (e is System.ArgumentException || e is System.FormatException)
            {
                return fallback;
            }
        }

        public override string ToString()
        {
            return Color.IsEmpty ? string.Empty : ColorTranslator.ToHtml(Color).ToLowerInvariant();
        }
    }

    /// <summary>The style of a border line, as its CSS keyword.</summary>
    public class CssBorderStyle
    {
        public static readonly CssBorderStyle DottedBorderStyle = new CssBorderStyle("dotted");

        private CssBorderStyle(string keyword)
        {
            Keyword = keyword;
        }

        public string Keyword { get; private set; }

        public override string ToString()
        {
            return Keyword;
        }
    }

    /// <summary>A CSS length unit.</summary>
    public enum Unit
    {
        Pixel
    }

    /// <summary>One edge of a border: style, width, color, as in "dotted 2px black".</summary>
    public class BorderEdge
    {
        public BorderEdge(CssBorderStyle style, int width, CssColor color, Unit unit)
        {
            Style = style;
            Width = width;
            Color = color;
            Unit = unit;
        }

        public CssBorderStyle Style { get; private set; }

        public int Width { get; private set; }

        public CssColor Color { get; private set; }

        public Unit Unit { get; private set; }

        public override string ToString()
        {
            return Style + " " + Width + "px " + Color;
        }
    }
}
