using System.Collections.ObjectModel;
using System.Xml;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// A view that shows meta tag sets: the meta tag set editor's view and the meta properties pane.
	/// MetaTagSet reads its view through it.
	/// </summary>
	public interface IMetaTagsView
	{
		bool IsDefinitionsMode { get; }

		bool DirectValuesMode { get; }

		bool EnableIncludeToOutput { get; }

		CatapultProject Project { get; }

		/// <summary>
		/// The root element of the file the view edits; the meta properties pane edits several and has none.
		/// </summary>
		XmlElement XmlRootElement => null;

		/// <summary>
		/// The project's file tag sets, for the file-tag list tags; the meta properties pane keeps its own list.
		/// </summary>
		ObservableCollection<CatapultFileTagSetFile> FileTagSetFiles => null;
	}

	/// <summary>
	/// A dialog page that shows a file's meta tags and hears of the other pages' changes.
	/// </summary>
	public interface IMetaTagsViewer
	{
		void SetMasterPage(IUrl masterPageUrl);

		void SetSnippetConditionalExpression(string conditionalExpression);

		void SetOverriddenVariables(VariableSet overriddenVariables);

		void UpdateMetaTags(bool updateFileTags);

		void SetEnableIncludeToOutput(bool value);
	}

	/// <summary>
	/// What the meta properties pane shows. The first value is not Metadata: nothing is shown before the first load.
	/// </summary>
	public enum MetadataPaneState
	{
		Loading,
		Metadata,
		NotSupportedWarning,
		ExcludedWarning,
	}
}
