using System.Linq;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// Gives the definitions of variables by their long name ("Set.Name").
    /// </summary>
    public interface IVariableSource
    {
        Variable LookupVariable(string name);
    }

    /// <summary>
    /// The project's variables, for the micro content editor's variable overrides: the variable sets are the
    /// variable set files of the project folder, each named by its file name.
    /// </summary>
    public partial class CatapultProject : IVariableSource
    {
        public Variable LookupVariable(string name)
        {
            int dot = name?.IndexOf('.') ?? -1;
            if (dot < 0)
            {
                return null;
            }
            IUrl setUrl = CollectFiles(ProjectFolder, CatapultVariableSetFile.ExtensionList)
                .FirstOrDefault(url => url.GetFileName() == name.Substring(0, dot));
            var set = new VariableSet();
            set.LoadFromString(setUrl == null ? null : TryLoadFile(setUrl, false)?.Document?.OuterXml);
            return set.Lookup(name.Substring(dot + 1));
        }
    }

    /// <summary>
    /// The editing of variable override sets.
    /// </summary>
    public static class VariableHelper
    {
        /// <summary>
        /// Sets in <paramref name="overrides"/> the variable <paramref name="setName"/>.<paramref name="variableName"/> (its type when
        /// <paramref name="typeOverride"/>) to <paramref name="value"/>; the override goes when the value is empty or the project's own.
        /// </summary>
        public static void ComputeVariableOverride(IVariableSource source, VariableSet overrides, string setName, string variableName, bool typeOverride, object value)
        {
            string name = setName + "." + variableName + (typeOverride ? ".Type" : string.Empty);
            string definition = value?.ToString();
            Variable own = typeOverride ? null : source?.LookupVariable(setName + "." + variableName);
            overrides.Remove(name);
            if (!string.IsNullOrEmpty(definition) && definition != own?.Definition)
            {
                overrides.Add(new Variable { Name = name, Definition = definition });
            }
        }
    }

    public partial class VariableSet
    {
        public System.Collections.Generic.IEnumerable<Variable> Variables => _variables;

        public void Add(Variable variable)
        {
            _variables.Add(variable);
        }

        public void Remove(string name)
        {
            _variables.RemoveAll(v => v.Name == name);
        }
    }
}
