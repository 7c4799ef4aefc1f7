using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The names of variables in text: a variable "Set.Name" stands in text as the token {{Set.Name}}.
    /// </summary>
    public static class VariableFormatter
    {
        private static readonly Regex Token = new Regex(@"\{\{([^{}]+)\}\}");

        /// <summary>
        /// The long name of the variable <paramref name="name"/> of the variable set <paramref name="setName"/>.
        /// </summary>
        public static string FormatLongVariable(string setName, string name)
        {
            return setName + "." + name;
        }

        /// <summary>
        /// The token that stands in text for the variable of long name <paramref name="longName"/>.
        /// </summary>
        public static string FormatTextVariable(string longName)
        {
            return "{{" + longName + "}}";
        }

        /// <summary>
        /// <paramref name="text"/> with each variable token replaced by the value <paramref name="lookup"/> gives;
        /// a token of an unknown variable stays.
        /// </summary>
        public static string Evaluate(string text, Func<string, string> lookup)
        {
            return text == null ? null : Token.Replace(text, m => lookup(m.Groups[1].Value) ?? m.Value);
        }
    }

    /// <summary>
    /// The variables the user inserted last, most recent first.
    /// </summary>
    public class VariableManager
    {
        private const int MaxRecent = 10;

        public static VariableManager Instance { get; } = new VariableManager();

        public List<string> Recent { get; } = new List<string>();

        public void AddToRecent(string longName)
        {
            Recent.Remove(longName);
            Recent.Insert(0, longName);
            if (Recent.Count > MaxRecent)
            {
                Recent.RemoveAt(MaxRecent);
            }
        }
    }
}
