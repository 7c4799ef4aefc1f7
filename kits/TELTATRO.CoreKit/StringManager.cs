using System;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Base of the generated string classes (S). No translated resources exist, so every lookup
    /// returns the default text written in the code.
    /// </summary>
    public abstract class StringManager
    {
        protected StringManager()
        {
        }

        public static string Get(Type type, int id, string s)
        {
            return s;
        }

        public static string Get(StringList langs, Type type, int id, string s)
        {
            return s;
        }

        public static string GetSL(Type type, int id, string s)
        {
            return s;
        }

        /// <summary>
        /// For a text "ID|default text", the default text; a text without '|' is returned as it is.
        /// </summary>
        public static string Get(string idAndText)
        {
            if (idAndText == null)
            {
                return null;
            }
            int bar = idAndText.IndexOf('|');
            return bar >= 0 ? idAndText.Substring(bar + 1) : idAndText;
        }
    }
}
