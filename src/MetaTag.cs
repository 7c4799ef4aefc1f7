#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// View model for the meta tag.
	/// </summary>
	public class MetaTag : ViewModelBase, IResponderController, INotifyDataErrorInfo
	{
		#region Private Members

		// Indicates whether the enum values are expanded in the editor
		private bool _isExpandedEnum;

		private readonly Dictionary<string, string> _errors;
		private readonly WeakEvent<EventHandler<DataErrorsChangedEventArgs>> _errorsChanged;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates new instance of the <see cref="MetaTag"/>.
		/// </summary>
		/// <param name="metaTag">The set of meta tags.</param>
		/// <param name="parentModel">Reference to the parent view.</param>
		public MetaTag(MetaTagModel metaTag, MetaTagSet parentModel)
		{
			_errors = new Dictionary<string, string>();
			_errorsChanged = new WeakEvent<EventHandler<DataErrorsChangedEventArgs>>();

			Model = metaTag;
			ParentModel = parentModel;

			// needed for the validate operation
			Set = parentModel;

			EnumValues = new ViewModelCollection<MetaEnumValue>();
			EnumValues.ItemPropertyChanged += OnPropertyChanged;

			ParseEnum();

			ValidateName();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the model.
		/// </summary>
		public MetaTagModel Model { get; }

		/// <summary>
		/// The set which the meta tag belongs to.
		/// </summary>
		public MetaTagSet Set { get; }

		/// <summary>
		/// Content of the meta tag.
		/// </summary>
		/// <remarks>The set is able to set the direct value of the meta tag.</remarks>
		public string Content
		{
			get
			{
				if (HasDirectValue)
				{
					return Model.Content;
				}

				return Set.MetaTagsView.DirectValuesMode
					? null
					: Model.Content;
			}

			set
			{
				if (HasDirectValue)
				{
					if (ContentType == MetaTagContentType.Text)
					{
						SetStringProperty(
							nameof(Content),
							Content,
							value,
							UpdateDirectValue);
					}
					else
					{
						SetProperty(
							nameof(Content),
							Content,
							value,
							UpdateDirectValue);
					}
				}
				else
				{
					if (ContentType == MetaTagContentType.Text)
					{
						SetStringProperty(
							nameof(Content),
							Content,
							value,
							CreateDirectValue,
							ResetDirectValue);
					}
					else
					{
						SetProperty(
							nameof(Content),
							Content,
							value,
							CreateDirectValue,
							ResetDirectValue);
					}
				}
			}
		}

		/// <summary>
		/// Content type of the meta tag.
		/// </summary>
		public MetaTagContentType ContentType => Model.ContentType;

		/// <summary>
		/// Gets the collections of all possible enum value.
		/// Only items from the <see cref="EnumAttribute"/> are used.
		/// </summary>
		public ViewModelCollection<MetaEnumValue> EnumValues { get; }

		/// <summary>
		/// Address of the data definition.
		/// </summary>
		public IUrl DefinitionUrl => Model.DefinitionUrl;

		/// <summary>
		/// Brief description of the tag.
		/// </summary>
		public string Description
		{
			get => Model.Description;
			set
			{
				SetStringProperty(
					nameof(Description),
					Description,
					value,
					val => Model.Description = val);
			}
		}

		/// <summary>
		/// Values that are allowed for the meta tag.
		/// </summary>
		public string Enum
		{
			get => Model.Enum;
			set
			{
				SetStringProperty(
					nameof(Enum),
					Enum,
					value,
					val => Model.Enum = val);
			}
		}

		/// <summary>
		/// Gets or sets values for tag from the set of file tags.
		/// </summary>
		public IUrl EnumUrl
		{
			get => Model.EnumUrl;
			set
			{
				var operation = StartOperation($"Change {nameof(EnumUrl)}");
				operation.Originator = OperationManager.Owner as IOperationOriginator;
				var change = new SetMetaEnumUrlChange(this, value);
				operation.AddChange(change);
				operation.Run();
			}
		}

		/// <summary>
		/// Name of the meta tag, which may have to be unique in one meta tag set.
		/// </summary>
		public string Name
		{
			get => Model.Name;
			set
			{
				SetStringProperty(
					nameof(Name),
					Model.Name,
					value,
					val =>
					{
						Model.Name = val;
						Set.MetaTags.ValidateNames();
					});
			}
		}

		/// <summary>
		/// Content of the meta tag after variable evaluation.
		/// </summary>
		public string EvaluatedContent
		{
			get
			{
				if (HasDirectValue)
				{
					return Model.EvaluatedContent;
				}

				return Set.MetaTagsView.DirectValuesMode
					? null
					: Model.EvaluatedContent;
			}
		}

		/// <summary>
		/// Gets value indicating whether the tag can be deleted.
		/// </summary>
		public bool AllowDelete => Set.AllowSchemeChanges && !Model.HasAncestors;

		/// <summary>
		/// Gets or sets value indicating whether direct value will be stored in the document.
		/// If value is false, tag is inherited from the parent.
		/// </summary>
		public bool HasDirectValue
		{
			get => Model.HasDirectValue;

			set
			{
				if (HasDirectValue)
				{
					SetProperty(
						nameof(HasDirectValue),
						HasDirectValue,
						value,
						UseInheritedValue,
						BuildUndoUseInheritedValue(Content));
				}
				else
				{
					SetProperty(
						nameof(HasDirectValue),
						HasDirectValue,
						value,
						UseDirectValue,
						UseInheritedValue);
				}
			}
		}

		/// <summary>
		/// List of inherited files.
		/// </summary>
		public List<IUrl> InheritedFrom => Model.InheritedFrom;

		/// <summary>
		/// Gets value indicating whether the tag ValueTooltip should be displayed.
		/// </summary>
		public bool ShowInheritedToolTip => !HasDirectValue && !Set.MetaTagsView.DirectValuesMode;

		/// <summary>
		/// Gets value indicating whether tag name or content can be changed.
		/// </summary>
		public bool Sealed => Model.Sealed;

		/// <summary>
		/// Gets value indicating whether the tag has errors in its name.
		/// </summary>
		public bool HasNameErrors => _errors.ContainsKey(nameof(Name));

		/// <summary>
		/// Gets value indicating whether the tag as errors in its values.
		/// </summary>
		public bool HasEnumErrors => EnumValues.Any(x => x.HasErrors);

		/// <summary>
		/// Indicates whether enum value editor part is visible.
		/// </summary>
		public bool IsExpandedEnum
		{
			get => _isExpandedEnum;
			set => SetProperty(ref _isExpandedEnum, value, nameof(IsExpandedEnum));
		}

		#endregion

		#region Interface Implementations

		event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
		{
			add => _errorsChanged.Add(value);
			remove => _errorsChanged.Remove(value);
		}

		bool INotifyDataErrorInfo.HasErrors => _errors.Count != 0;

		IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName) ||
				!_errors.ContainsKey(propertyName))
			{
				return null;
			}

			return new List<string> {_errors[propertyName]};
		}

		#endregion

		#region Protected Members

		/// <summary>
		/// Raises <see cref="System.ComponentModel.INotifyDataErrorInfo.ErrorsChanged"/> event.
		/// </summary>
		/// <param name="propertyName">Property which was changed.</param>
		protected virtual void OnErrorsChanged(string propertyName)
		{
			_errorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
			OnPropertyChanged(nameof(HasNameErrors));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Parses the enum value and sets <see cref="EnumValues"/> properties.
		/// </summary>
		public void ParseEnum()
		{
			EnumValues.Clear();
			if ((ContentType == MetaTagContentType.RestrictedSharedWeb) ||
				(ContentType == MetaTagContentType.RestrictedFileTags))
			{
				var contentSet = SplitEnumContent();
				var items = SplitEnumValues();
				var collection = new List<MetaEnumValue>();
				foreach (var item in items)
				{
					collection.Add(new MetaEnumValue(item, contentSet.Contains(item), this));
				}

				// add ordered enum values
				EnumValues.AddRange(collection.OrderBy(x => x.Name));
			}
		}

		/// <summary>
		/// Refreshes the enum values from the raw values and content set.
		/// It is called by editor view when it is switched on or off.
		/// </summary>
		/// <returns>True if values were refreshed.</returns>
		/// <remarks>This method is called on collapsing of the tag enum value editor</remarks>
		public bool RefreshEnumValues()
		{
			if (ContentType == MetaTagContentType.RestrictedSharedWeb)
			{
				if (!RefreshEnum())
				{
					return false;
				}
			}

			return RefreshEnumContent();
		}

		/// <summary>
		/// Refreshes enum raw values.
		/// </summary>
		/// <returns>True if values were refreshed.</returns>
		/// <remarks>Only items without errors are added to the new raw value.</remarks>
		public bool RefreshEnum()
		{
			var noErrors = true;
			var values = new List<string>();

			foreach (var value in EnumValues)
			{
				if (!value.RefreshData())
				{
					noErrors = false;
				}

				values.Add(value.Name);
			}

			if (noErrors)
			{
				var enumValue = string.Join(",", values);
				if (string.IsNullOrWhiteSpace(enumValue))
				{
					enumValue = null;
				}

				Enum = enumValue;
			}

			OnPropertyChanged(nameof(HasEnumErrors));
			return noErrors;
		}

		/// <summary>
		/// Refreshes tag content.
		/// </summary>
		/// <returns>True if values were refreshed.</returns>
		/// <remarks>Only items without errors are added to the set.</remarks>
		public bool RefreshEnumContent()
		{
			var noErrors = true;
			var values = new List<string>();
			foreach (var value in EnumValues)
			{
				if (!value.Validate())
				{
					noErrors = false;
				}

				if (value.IsChecked)
				{
					values.Add(value.Name);
				}
			}

			if (noErrors)
			{
				var enumValue = string.Join(",", values);
				if (string.IsNullOrWhiteSpace(enumValue))
				{
					enumValue = null;
				}

				Content = enumValue;
			}

			return noErrors;
		}

		/// <summary>
		/// Checks tag name against a same of other tag in the set.
		/// </summary>
		/// <returns>True, if name is unique and can be used.</returns>
		public bool ValidateName()
		{
			const string name = nameof(Name);

			if (string.IsNullOrEmpty(Name))
			{
				SetError(name, S.Get(256, "The meta tag name cannot be empty."));
				return false;
			}

			var exists = Set.MetaTags.Any(x => (x != this) && (x.Name == Name));
			if (exists)
			{
				SetError(name, string.Format(S.Get(255, "The set already contains meta tag with '{0}' name."), Name));
				return false;
			}

			SetError(name, null);
			return true;
		}

		#region Commands

		/// <summary>
		/// Handles commands
		/// <list type="bullet">
		/// <item><see cref="MetaTagDeleteCommand"/></item>
		/// <item><see cref="MetaTagEnumNewCommand"/></item>
		/// <item><see cref="MetaTagFileTagSetsDialogCommand"/></item>
		/// </list>
		/// </summary>
		/// <param name="cc">Command context.</param>
		/// <returns>True if command was handled.</returns>
		public bool OnCommand(CommandContext cc)
		{
			if (cc.Command is MetaTagDeleteCommand)
			{
				return OnMetaTagDeleteCommand(cc);
			}
			if (cc.Command is MetaTagEnumNewCommand)
			{
				return OnMetaTagEnumNewCommand(cc);
			}
			return (cc.Command is MetaTagFileTagSetsDialogCommand) && OnMetaTagFileTagSetsDialogCommand(cc);
		}

		#endregion

		#endregion

		#region Private Members

		private HashSet<string> SplitEnumContent()
		{
			var retVal = new HashSet<string>();
			foreach (var value in SplitEnumValues(Content))
			{
				retVal.Add(value);
			}

			return retVal;
		}

		private string[] SplitEnumValues()
		{
			string[] values;
			if (ContentType == MetaTagContentType.RestrictedFileTags)
			{
				values = new string[0];
				foreach (var tagSetFile in Set.MetaTagsView.FileTagSetFiles)
				{
					if (MetaTagsHelper.MakeEnumUrlRelative(tagSetFile.SourceUrl, Set.MetaTagsView.Project)
							.Equals(EnumUrl))
					{
						values = tagSetFile.CollectNames().ToArray();
						break;
					}
				}
			}
			else
			{
				values = SplitEnumValues(Enum);
			}

			return values;
		}

		private string[] SplitEnumValues(string enumValues)
		{
			if (string.IsNullOrEmpty(enumValues))
			{
				return new string[0];
			}

			return enumValues.Split(new char[] {','});
		}

		private void UpdateEnumState()
		{
			if ((ContentType != MetaTagContentType.RestrictedSharedWeb) &&
				(ContentType != MetaTagContentType.RestrictedFileTags))
			{
				return;
			}

			var contentSet = SplitEnumContent();

			foreach (var value in EnumValues)
			{
				value.IsChecked = contentSet.Contains(value.Name);
			}
		}

		private bool OnMetaTagFileTagSetsDialogCommand(CommandContext cc)
		{
			cc.Argument = this;
			if (cc.InUpdate)
			{
				cc.Enabled = true;

				return false;
			}

			return false;
		}

		private bool OnMetaTagDeleteCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			var operation = StartOperation(cc.Command.OperationName);
			operation.Originator = OperationManager.Owner as IOperationOriginator;
			var change = new RemoveMetaTagChange(Set.MetaTags, Set.MetaTags.IndexOf(this));

			operation.AddChange(change);
			operation.Run();

			return true;
		}

		private bool OnMetaTagEnumNewCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			var operation = StartOperation(cc.Command.OperationName);
			operation.Originator = OperationManager.Owner as IOperationOriginator;
			var change = new InsertMetaTagEnumChange(EnumValues, new MetaEnumValue(string.Empty, false, this));

			operation.AddChange(change);
			operation.Run();

			return true;
		}

		private void UseInheritedValue(bool _)
		{
			var oldValue = Model.Content;
			Model.DoNotUseDirectValue();

			ChangesTracker?.PropertyChanged(this, nameof(Content), oldValue, Model.Content);

			OnPropertyChanged(nameof(InheritedFrom));
			OnPropertyChanged(nameof(Content));
			OnPropertyChanged(nameof(EvaluatedContent));
			OnPropertyChanged(nameof(ShowInheritedToolTip));
			UpdateEnumState();
		}

		private void UseDirectValue(bool _)
		{
			Model.UseDirectValue();

			OnPropertyChanged(nameof(InheritedFrom));
			OnPropertyChanged(nameof(Content));
			OnPropertyChanged(nameof(EvaluatedContent));
			OnPropertyChanged(nameof(ShowInheritedToolTip));
			UpdateEnumState();
		}

		private Action<bool> BuildUndoUseInheritedValue(string directValue)
		{
			return _ =>
			{
				var oldValue = Model.Content;
				Model.Content = directValue;

				ChangesTracker?.PropertyChanged(this, nameof(Content), oldValue, Model.Content);

				OnPropertyChanged(nameof(InheritedFrom));
				OnPropertyChanged(nameof(Content));
				OnPropertyChanged(nameof(EvaluatedContent));
				OnPropertyChanged(nameof(ShowInheritedToolTip));
				UpdateEnumState();
			};
		}

		private void UpdateDirectValue(string value)
		{
			Model.Content = value;
			OnPropertyChanged(nameof(EvaluatedContent));
			UpdateEnumState();
		}

		private void CreateDirectValue(string value)
		{
			Model.Content = value;

			ChangesTracker?.PropertyChanged(this, nameof(HasDirectValue), false, true);

			OnPropertyChanged(nameof(HasDirectValue));
			OnPropertyChanged(nameof(EvaluatedContent));
			OnPropertyChanged(nameof(InheritedFrom));
			OnPropertyChanged(nameof(ShowInheritedToolTip));
			UpdateEnumState();
		}

		private void ResetDirectValue(string _)
		{
			Model.DoNotUseDirectValue();

			ChangesTracker?.PropertyChanged(this, nameof(HasDirectValue), true, false);

			OnPropertyChanged(nameof(HasDirectValue));
			OnPropertyChanged(nameof(EvaluatedContent));
			OnPropertyChanged(nameof(InheritedFrom));
			OnPropertyChanged(nameof(ShowInheritedToolTip));
			UpdateEnumState();
		}

		private void SetError(string propertyName, string error)
		{
			var inError = _errors.ContainsKey(propertyName);
			if (string.IsNullOrEmpty(error))
			{
				if (inError)
				{
					_errors.Remove(propertyName);
					OnErrorsChanged(propertyName);
				}
			}
			else
			{
				if (!inError || (_errors[propertyName] != error))
				{
					// new or different error
					_errors[propertyName] = error;
					OnErrorsChanged(propertyName);
				}
			}
		}

		#endregion
	}
}
