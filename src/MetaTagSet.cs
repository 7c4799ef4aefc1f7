#region Using Directives

using System;
using System.IO;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Contains information in one meta tag set.
	/// </summary>
	public class MetaTagSet : ViewModelBase, IResponderController
	{
		// Indicates whether the set is expanded in the editor
		private bool _isExpanded;

		/// <summary>
		/// Creates new instance of the view model.
		/// </summary>
		/// <param name="parentView">Reference to the parent view.</param>
		public MetaTagSet(IMetaTagsView parentView)
		{
			MetaTagsView = parentView;
			Model = new MetaTagSetModel();

			MetaTags = new MetaTagCollection(Model, this);
			MetaTags.ItemPropertyChanged += OnPropertyChanged;
		}

		/// <summary>
		/// The meta tag set model.
		/// </summary>
		public MetaTagSetModel Model { get; private set; }

		/// <summary>
		/// Gets reference to the parent editor view.
		/// </summary>
		public IMetaTagsView MetaTagsView { get; private set; }

		/// <summary>
		/// Gets value indicating whether the editor is working with definitions set or with custom meta tag.
		/// </summary>
		public bool IsDefinitionsMode => MetaTagsView.IsDefinitionsMode;

		/// <summary>
		/// Gets value indicating whether user can delete the set or to change its scheme.
		/// </summary>
		/// <remarks>It returns true when:
		/// <list type="bullet">
		/// <item> editor is working with definitions;</item>
		/// <item> editor is working with direct values and this is the primary set.</item>
		/// </list>
		/// </remarks>
		public bool AllowSchemeChanges => IsDefinitionsMode || IsTopicCustomMeta;

		/// <summary>
		/// Gets whether this set is only from direct topic values.
		/// </summary>
		public bool IsTopicCustomMeta => !IsDefinitionsMode && Model.DefinitionUrl == null;

		/// <summary>
		/// Gets the meta tags in the set.
		/// </summary>
		public MetaTagCollection MetaTags { get; }

		/// <summary>
		/// Gets URL of file containing the definition.
		/// </summary>
		/// <remarks>If the set comes from the topic, this function returns null.</remarks>
		public IUrl DefinitionUrl => Model.DefinitionUrl;

		/// <summary>
		/// Gets or sets brief description of the meta tag set.
		/// </summary>
		public string Description
		{
			get
			{
				return Model.DefinitionUrl != null
					? Model.Description
					: S.Get(252, "Not from meta tag set");
			}

			set
			{
				SetProperty(
					nameof(Description),
					Description,
					value,
					val => Model.Description = val);
			}
		}

		/// <summary>
		/// Gets or sets custom name of the set which will be displayed in the meta tags editor.
		/// </summary>
		public string Name
		{
			get
			{
				// meta tag set without definition is 'custom'
				return Model.DefinitionUrl != null
					? Model.Name
					: S.Get(253, "Custom");
			}

			set
			{
				SetProperty(
					nameof(Name),
					Name,
					value,
					val =>
					{
						Model.Name = val;
						OnPropertyChanged(nameof(FullName));
					});
			}
		}

		/// <summary>
		/// Gets or sets whether meta tags should be inserted into the resulting output.
		/// </summary>
		public bool IncludeToOutput
		{
			get => MetaTagsView.EnableIncludeToOutput && !Model.ExcludeFromOutput;

			set
			{
				SetProperty(
					nameof(IncludeToOutput),
					IncludeToOutput,
					value,
					val => Model.ExcludeFromOutput = !val);
			}
		}

		/// <summary>
		/// Gets or sets whether set of meta tags can be changed in the topic or project.
		/// </summary>
		public bool Sealed
		{
			get => Model.Sealed;

			set
			{
				SetProperty(
					nameof(Sealed),
					Sealed,
					value,
					val => Model.Sealed = val);
			}
		}

		/// <summary>
		/// Gets URL of file where the set is defined.
		/// </summary>
		public IUrl Url => Model.Url;

		/// <summary>
		/// Gets absolute URL of the definition file.
		/// </summary>
		public IUrl AbsoluteDefinitionUrl
		{
			get
			{
				return MetaTagsHelper.MakeDefinitionUrlAbsolute(DefinitionUrl, MetaTagsView.Project);
			}
		}

		/// <summary>
		/// Full name of the meta tag set.
		/// </summary>
		public string FullName
		{
			get
			{
				if (DefinitionUrl == null)
				{
					return S.Get(254, "(custom set)");
				}

				var fullName = DefinitionUrl?.ToFileSystemPath() ?? string.Empty;
				if (!string.IsNullOrEmpty(Name))
				{
					fullName = Name + " - " + fullName;
				}

				return fullName;
			}
		}

		/// <summary>
		/// Gets or sets whether the set is expanded in the editor.
		/// </summary>
		[ChangesTrackerIgnoreProperty]
		public bool IsExpanded
		{
			get => _isExpanded;
			set => SetProperty(ref _isExpanded, value, nameof(IsExpanded));
		}

		/// <summary>
		/// Loads the set.
		/// </summary>
		/// <param name="model">Meta tag set model.</param>
		public void Load(MetaTagSetModel model)
		{
			Model = model;
			MetaTags.BindToDataCollection(Model, this);
		}

		/// <summary>
		/// Saves the file to the memory stream.
		/// </summary>
		/// <param name="url">URL of the saved file.</param>
		/// <returns>Stream with the file.</returns>
		public MemoryStream SaveToMemoryStream(IUrl url)
		{
			var stream = new MemoryStream();
			var document = MetaTagsView.XmlRootElement.OwnerDocument;

			if (document != null)
			{
				if (IsDefinitionsMode)
				{
					Model.SaveDefinitions(document, url, MetaTagsView.Project.MetaTagSetFolder);
				}
				else
				{
					Model.SaveTags(MetaTagsView.XmlRootElement, url, false);
				}

				XmlDocumentWrapper.SaveAsXhtml(document, stream);
			}

			return stream;
		}

		/// <summary>
		/// Inherited method that should perform command handling.
		/// CommandInfoNode is empty, because view has no commands.
		/// </summary>
		/// <param name="cc">Command context.</param>
		/// <returns>Always false.</returns>
		public bool OnCommand(CommandContext cc)
		{
			// nothing to do here
			return false;
		}

		/// <summary>
		/// Add new meta tag to the set.
		/// </summary>
		/// <param name="type">Content type.</param>
		/// <param name="operationName">A name of the operation that will be used in the undo/redo queue.</param>
		/// <param name="enumUrl">URL of the file tag set used for the values.</param>
		public void AddMetaTag(MetaTagContentType type, string operationName, IUrl enumUrl = null)
		{
			Operation operation = StartOperation(operationName);
			operation.Originator = OperationManager.Owner as IOperationOriginator;

			var metaTag = new MetaTag(
				new MetaTagModel(Model) {ContentType = type},
				this);

			if (type == MetaTagContentType.RestrictedSharedWeb)
			{
				// Add default enum value
				metaTag.IsExpandedEnum = true;
				metaTag.EnumValues.Add(new MetaEnumValue(string.Empty, false, metaTag));
			}
			else if (type == MetaTagContentType.RestrictedFileTags)
			{
				// Enum value is taken from the file tag sets
				// In this case there are no default values,
				// because those values can be dynamically changed in the meta tags editor.
				metaTag.IsExpandedEnum = true;
				metaTag.EnumUrl = enumUrl;
			}

			var change = new InsertMetaTagChange(MetaTags, metaTag);
			operation.AddChange(change);
			operation.Run();
		}
	}
}
