using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;

namespace TELTATRO.CssKit
{
    /// <summary>The font families installed on the machine, which the font editors offer.</summary>
    public class FontManager
    {
        private static FontManager _shared;
        private HashSet<string> _fontNames;

        public static FontManager Shared
        {
            get
            {
                if (_shared == null)
                {
                    _shared = new FontManager();
                }
                return _shared;
            }
        }

        /// <summary>The names of the installed font families; read once.</summary>
        public HashSet<string> FontNames
        {
            get
            {
                if (_fontNames == null)
                {
                    using (InstalledFontCollection fonts = new InstalledFontCollection())
                    {
                        _fontNames = new HashSet<string>(fonts.Families.Select(x => x.Name));
                    }
                }
                return _fontNames;
            }
        }
    }
}
