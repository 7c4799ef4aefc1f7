/*
 * Loads the meta tag sets of one or more files into grouped view models, shows them in the pane,
 * and writes edits back into in-memory XML containers. With a single caller-supplied root element,
 * Init(url, rootElement) builds the view at once through Update1Sync. Init(urls) only marks the
 * view stale, and Activate later runs ReloadMetaAsync in the background, which loads tag set files
 * and containers and merges equal definitions across files. PaneState picks which of the progress,
 * warning or metadata areas is shown. Each rebuild first calls SaveExpanded and SaveTags, so edits
 * and expansion survive a change of target, master page, condition or variables, and Export
 * returns the edited containers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using TELTATRO.WpfKit.Extensions;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// View for meta tags pane on editors' properties dialogs
	/// </summary>
	public partial class MetaPropertiesPaneView : PaneView, IUIUpdateConsumer, INotifyPropertyChanged, IMetaTagsView
	{
		/// <summary>
		/// Registry value name under which EvaluateVariables is kept; LoadSettings reads it and the
		/// EvaluateVariables setter writes it.
		/// </summary>
		private const string RegistryValueEvaluateVariables = "MetaTagsEvaluateVariables";

		/// <summary>
		/// Runs ReloadMetaAsync and cancels it; cancellation comes from InvalidateViewModel,
		/// CancelBackgroundTask and a switch to a DITA target during loading.
		/// </summary>
		private readonly AsyncTaskManager _asyncTaskManager = new AsyncTaskManager();
		/// <summary>
		/// Expansion state kept across rebuilds, keyed by the tag set's definition URL; in each
		/// inner map the empty-string key holds the set's own flag and other keys are names of Set
		/// or StringSet tags. Custom sets use _customExpanded instead.
		/// </summary>
		private readonly Dictionary<IUrl, Dictionary<string, bool>> _expanded = new Dictionary<IUrl, Dictionary<string, bool>>();
		private readonly WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();

		/// <summary>
		/// Change only through PaneState, so the bound Display* and WarningMessage properties are
		/// notified.
		/// </summary>
		private MetadataPaneState _paneState;
		private int _progress;
		/// <summary>
		/// True when the view models are stale; Activate rebuilds only then, and UpdateViewAsync
		/// clears it.
		/// </summary>
		private bool _needToUpdateViewModel;
		private bool _evaluateVariables;
		private bool _directValuesMode;
		private bool _hasCustomMeta;
		private bool _supportTargets;
		private bool _customExpanded;
		/// <summary>
		/// Choices for the target selector; the last entry is always Maybe.Null, meaning no target.
		/// </summary>
		private List<Maybe<CatapultTargetFile>> _targets;
		private CatapultTargetFile _target;
		private IUrl _currentMasterPageUrl;
		private string _currentConditionalExpression;
		private VariableSet _currentVariables;
		private List<CatapultFileTagSetFile> _fileTagSetFiles;
		private IEnumerable<IUrl> _urls;
		/// <summary>
		/// Pairs of container URL and root element that SaveTags writes into; null until supplied
		/// or loaded, which DirectValuesAreInMemory reports.
		/// </summary>
		private List<Tuple<IUrl, XmlElement>> _xmlContainers;
		/// <summary>
		/// Snapshot of the meta container taken by Init(url, rootElement), compared in Export to
		/// detect an unchanged file.
		/// </summary>
		private XmlNode _initialMeta;

		public MetaPropertiesPaneView()
		{
			HelpSystemCSHID = "Meta_Tags_Editor";

			InitializeComponent();
			MetaTagSetViewModels = new ViewModelCollection<MassMetaTagSetViewModel>();

			// The XAML binds directly to this pane's own properties.
			DataContext = this;
		}

		#region Properties

		private MetadataPaneState PaneState
		{
			get => _paneState;
			set
			{
				// Equal states raise nothing; otherwise all four dependent display properties are
				// raised together.
				if (value == _paneState)
					return;

				_paneState = value;

				_propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayProgress)));
				_propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayWarning)));
				_propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayMetadata)));
				_propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(WarningMessage)));
			}
		}

		public bool DirectValuesAreInMemory => _xmlContainers != null;
		public bool DisplayMetadata => _paneState == MetadataPaneState.Metadata;

		public bool DisplayProgress => _paneState == MetadataPaneState.Loading;

		public bool DisplayWarning => _paneState == MetadataPaneState.NotSupportedWarning || _paneState == MetadataPaneState.ExcludedWarning;

		public string WarningMessage
		{
			get
			{
				if (_paneState == MetadataPaneState.ExcludedWarning)
					return MetaTagsViewStrings.MetaIsExcludedWarning;

				if (_paneState == MetadataPaneState.NotSupportedWarning)
					return MetaTagsViewStrings.MetaIsNotSupportedWarning;

				return string.Empty;
			}
		}

		public Registry Registry { get; set; }
		public CatapultProject Project { get; set; }

		public ViewModelCollection<MassMetaTagSetViewModel> MetaTagSetViewModels { get; }

		public bool SupportTargets
		{
			get => _supportTargets;
			set => SetProperty(ref _supportTargets, value);
		}

		public bool DirectValuesMode
		{
			get => _directValuesMode;
			private set => SetProperty(ref _directValuesMode, value);
		}

		public bool EvaluateVariables
		{
			get => _evaluateVariables;
			set
			{
				SetProperty(ref _evaluateVariables, value);
				// The value is written to the registry on every set, even when SetProperty found
				// it unchanged.
				Registry?.Set(RegistryValueEvaluateVariables, value);
			}
		}

		public bool IsPropertiesDialog => true;
		public bool IsDefinitionsMode => false;

		public bool SupportSealed => false;
		public bool SupportIncludeToOutput => false;
		public bool EnableIncludeToOutput => false;

		public PropertyChangeInfo LastUndoRedoProperty => null;

		public CatapultTargetFile Target
		{
			get => _target;
			set
			{
				if (ReferenceEquals(_target, value)) return;

				// While the shown tags have errors the target is not changed; raising Target later
				// at Render priority makes the bound selector read back the old value.
				if (DisplayMetadata && !Validate())
				{
					Dispatcher.InvokeAsync(() => _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(Target))),
						System.Windows.Threading.DispatcherPriority.Render);
					return;
				}

				SetProperty(ref _target, value);

				// One container is rebuilt synchronously; several go through the background
				// reload.
				if (_xmlContainers != null && _xmlContainers.Count == 1)
					Update1Sync(_xmlContainers[0].Item1, _xmlContainers[0].Item2);
				else
					UpdateViewAsync();
			}
		}

		public IUrl TopicMasterPageUrl
		{
			get => _currentMasterPageUrl;
			set
			{
				// Null-aware equality, so setting null twice or an equal URL does nothing.
				if (value == null && _currentMasterPageUrl == null ||
					value != null && value.Equals(_currentMasterPageUrl))
				{
					return;
				}

				_currentMasterPageUrl = value;

				// In direct values mode these context values do not affect the shown tags;
				// otherwise the view is only marked stale and rebuilt on the next Activate.
				if (DisplayMetadata && !DirectValuesMode)
					InvalidateViewModel();
			}
		}

		public string SnippetConditionalExpression
		{
			get => _currentConditionalExpression;
			set
			{
				if (_currentConditionalExpression == value)
					return;

				// Empty strings are stored as null.
				_currentConditionalExpression = string.IsNullOrEmpty(value) ? null : value;

				if (DisplayMetadata && !DirectValuesMode)
					InvalidateViewModel();
			}
		}

		public VariableSet VariableSet
		{
			get => _currentVariables;
			set
			{
				if (ReferenceEquals(_currentVariables, value))
					return;

				_currentVariables = value;

				if (DisplayMetadata && !DirectValuesMode)
					InvalidateViewModel();
			}
		}

		/// <summary>
		/// Unlike the VariableSet setter, this stores the set without marking the view stale.
		/// </summary>
		public void SetCurrentVariables(VariableSet overriddenVariables)
		{
			_currentVariables = overriddenVariables;
		}

		public List<Maybe<CatapultTargetFile>> Targets => _targets;

		public int Progress
		{
			get => _progress;
			set => SetProperty(ref _progress, value);
		}

		#endregion

		#region Public methods

		public void LoadSettings()
		{
			if (Registry != null)
				EvaluateVariables = Registry.GetBool(RegistryValueEvaluateVariables, EvaluateVariables);
		}

		/// <summary>
		/// Targets are turned off if any URL is a picture, multimedia file or the project source.
		/// The target is stored through SetProperty rather than the Target setter, which skips
		/// validation and reload; the view is built later by Activate.
		/// </summary>
		public void Init(IEnumerable<IUrl> urls)
		{
			// set urls
			_urls = urls;

			var supportTargets = true;

			foreach (var url in urls)
			{
				if (url.HasExtensionIn(CatapultPictureFile.ExtensionList) ||
					url.HasExtensionIn(CatapultMultimediaFile.ExtensionList) ||
					url.Equals(Project.SourceUrl))
				{
					supportTargets = false;
					break;
				}
			}

			var target = LoadTargets(supportTargets);

			SupportTargets = supportTargets;
			_needToUpdateViewModel = true;
			SetProperty(ref _target, target, nameof(Target));
		}

		/// <summary>
		/// Wraps the single URL into a one-item list for the multi-file path.
		/// </summary>
		public void Init(IUrl url)
		{
			var urls = new List<IUrl>();
			urls.Add(url);
			Init(urls);
		}

		/// <summary>
		/// The caller owns rootElement and edits are written straight into it; the snapshot is
		/// taken before any view model can change it, and tag sets are loaded synchronously here.
		/// </summary>
		public void Init(IUrl url, XmlElement rootElement)
		{
			_xmlContainers = new List<Tuple<IUrl, XmlElement>>
			{
				Tuple.Create(url, rootElement)
			};

			_initialMeta = GetMetaTagsContainerClone(rootElement, url);

			LoadFileTagSets();

			// This check excludes property files rather than pictures, unlike Init(urls).
			var supportTargets = !url.HasExtensionIn(FileSystem.PropertyFileExtension) &&
								 !url.HasExtensionIn(CatapultMultimediaFile.ExtensionList) &&
								 !url.Equals(Project.SourceUrl);

			SupportTargets = supportTargets;

			var primaryTarget = LoadTargets(supportTargets);

			SetProperty(ref _target, primaryTarget, nameof(Target));
			Update1Sync(url, rootElement);
		}

		/// <summary>
		/// Returns null when nothing was loaded, or when a single container's meta part still
		/// equals the snapshot; otherwise returns every container for the caller to apply.
		/// </summary>
		public MetaAfterShowingDialog Export()
		{
			if (DisplayMetadata)
			{
				SaveTags();
			}

			if (DirectValuesAreInMemory)
			{
				// Both sides are clones built by GetMetaTagsContainerClone, so the comparison does
				// not change the live tree.
				if (_initialMeta != null && _xmlContainers != null && _xmlContainers.Count == 1)
				{
					var url = _xmlContainers[0].Item1;
					var headContainer = GetMetaTagsContainerClone(_xmlContainers[0].Item2, url);
					if (XmlNodeWrapper.Equals(_initialMeta, headContainer))
						return null;
				}

				return new MetaAfterShowingDialog(_xmlContainers);
			}

			return null;
		}

		/// <summary>
		/// Stops at the first tag with errors in display order, reports its first Name error,
		/// expands and focuses it, and returns false.
		/// </summary>
		public new bool Validate()
		{
			foreach (var tagSet in MetaTagSetViewModels)
			{
				foreach (var tag in tagSet.MetaTags)
				{
					if (!tag.HasErrors)
						continue;

					var msg = tag.GetErrors(nameof(tag.Name)).Cast<string>().ToArray()[0];
					UA.ReportException(msg);
					ActivateMetaTagElement(tag);
					return false;
				}
			}
			return true;
		}

		public void Activate()
		{
			// A rebuild happens only if Init(urls) or InvalidateViewModel marked the view stale.
			if (_needToUpdateViewModel)
			{
				if (_xmlContainers != null && _xmlContainers.Count == 1)
					Update1Sync(_xmlContainers[0].Item1, _xmlContainers[0].Item2);
				else
					UpdateViewAsync();
			}
		}

		public void CancelBackgroundTask()
		{
			_asyncTaskManager.CancelAsync();
		}
		#endregion

		#region IUIUpdateConsumer Members

		void IUIUpdateConsumer.InitiateUpdate()
		{
		}

		#endregion

		#region Overrides of Consumer

		/// <summary>
		/// Commands are matched by type; any other command goes to the base consumer.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			switch (cc.Command)
			{
			case ShowVariablesCommand _:
				return OnShowVariablesCommand(cc);
			case InsertVariableCommand _:
				return OnInsertVariableCommand(cc);
			case MetaTagNewCommand _:
				return OnMetaTagTextNewCommand(cc);
			case TreeExpandAllCommand _:
				return OnExpandAllCommand(cc);
			case TreeCollapseAllCommand _:
				return OnCollapseAllCommand(cc);
			}

			return base.OnCommand(cc);
		}
		#endregion

		#region Event INotyPropertyChanged

		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add => _propertyChanged.Add(value);
			remove => _propertyChanged.Remove(value);
		}

		#endregion

		#region Protected

		/// <summary>
		/// Returns false and raises nothing when object.Equals finds the values equal; the property
		/// name defaults to the calling member.
		/// </summary>
		protected bool SetProperty<T>(ref T storage, T value,
									  [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (Equals(storage, value))
				return false;

			storage = value;
			_propertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));

			return true;
		}

		/// <summary>
		/// Focus goes first to a visible enabled text box that is editable or shows a caret, and
		/// otherwise to the first Expander.
		/// </summary>
		protected override IInputElement DefaultElement =>
			(IInputElement)gridMain.FindVisualChild<TextBox>(x => x.Focusable && x.IsEnabled && x.IsVisible && (!x.IsReadOnly || x.IsReadOnlyCaretVisible)) ??
				gridMain.FindVisualChild<Expander>(x => true);
		#endregion

		#region Private methods

		/// <summary>
		/// Makes every custom tag set carry the same names. Example: set A has author and year, set
		/// B has only author; the sorted union is author, year, so B gets a placeholder for year
		/// appended after its own tags.
		/// </summary>
		private void NormalizeCustom(List<MetaTagSetModel> files)
		{
			// gather all names from all custom meta tags
			var allUniqueNames = new HashSet<string>();
			foreach (var tagSet in files)
			{
				foreach (var tag in tagSet)
				{
					allUniqueNames.Add(tag.Name);
				}
			}

			// make a sorted list of names
			var allOrdinalNames = new List<string>(allUniqueNames);
			allOrdinalNames.Sort();

			// add missed tags with a default value
			foreach (var tagSet in files)
			{
				var uniqueTagNames = new HashSet<string>();
				foreach (var tag in tagSet)
				{
					uniqueTagNames.Add(tag.Name);
				}

				foreach (var name in allOrdinalNames)
				{
					if (!uniqueTagNames.Contains(name))
					{
						tagSet.Add(MetaTagModel.CreatePlaceholderForMissingTag(tagSet, name));
					}
				}
			}
		}

		/// <summary>
		/// Expansion and edits are saved first because the view models are cleared below.
		/// </summary>
		private void Update1Sync(IUrl url, XmlElement rootElement)
		{
			SaveExpanded();
			SaveTags();

			// DITA targets only show a warning; the existing view models are left in place.
			if (_target != null && _target.IsDita)
			{
				PaneState = MetadataPaneState.NotSupportedWarning;
				return;
			}


			// With no target, values are edited directly, except for the project source file.
			var directValues = _target == null && !url.Equals(Project.SourceUrl);

			var metaUI = MetaTagsHelper.GetMetaUI(Project, rootElement, url, directValues,
				new ChangeTracker(), new SnippetCache(false), EditorHelper.XmlDocumentLoader,
				_target, null, null, _currentMasterPageUrl, _currentConditionalExpression, _currentVariables);

			MetaTagSetViewModels.Clear();

			DirectValuesMode = directValues;

			// SetProperty on the field skips the setter, so direct mode turns variable evaluation
			// off without writing the registry.
			if (DirectValuesMode)
				SetProperty(ref _evaluateVariables, false, nameof(EvaluateVariables));

			// With two or fewer sets each starts expanded; for example two sets give a default of
			// true.
			var isSingleMeta = metaUI.Count <= 2;

			_hasCustomMeta = false;
			foreach (var tagSetModel in metaUI.OrderBy(x => x))
			{
				var tagSetViewModel = new MassMetaTagSetViewModel(Project, directValues, tagSetModel, _fileTagSetFiles);

				if (_target != null && _target.IsEpub)
					tagSetViewModel.IncludeToOutput = false;

				RestoreExpanded(tagSetViewModel, isSingleMeta);
				MetaTagSetViewModels.Add(tagSetViewModel);

				// A set without a definition URL is custom meta, which enables the new meta tag
				// command.
				if (tagSetModel.DefinitionUrl == null)
					_hasCustomMeta = true;
			}

			// No tag sets at all means the file's meta is excluded.
			if (MetaTagSetViewModels.Count == 0)
			{
				PaneState = MetadataPaneState.ExcludedWarning;
			}
			else
			{
				PaneState = MetadataPaneState.Metadata;
			}
		}

		/// <summary>
		/// The stale flag is cleared first; tags are saved only when metadata is shown, since only
		/// then do the view models hold current edits.
		/// </summary>
		private void UpdateViewAsync()
		{
			_needToUpdateViewModel = false;

			if (DisplayMetadata)
			{
				SaveExpanded();
				SaveTags();
			}

			if (_target == null || !_target.IsDita)
			{
				_asyncTaskManager.RunAsync(ReloadMetaAsync);
				return;
			}

			if (DisplayProgress)
			{
				// If a reload is running, the warning is shown only after its cancellation
				// completes.
				_asyncTaskManager.CancelAsync().ContinueWith(_ => PaneState = MetadataPaneState.NotSupportedWarning);
			}
			else
			{
				PaneState = MetadataPaneState.NotSupportedWarning;
			}
		}

		/// <summary>
		/// The Loading state appears only if loading takes over 500 ms. On a fast load, cts cancels
		/// the delay, its task ends as Canceled, and the continuation does nothing.
		/// </summary>
		private async Task ReloadMetaAsync(CancellationToken token)
		{
			using (var cts = new CancellationTokenSource())
			{
				var delayTask = Task.Delay(500, cts.Token).ContinueWith(t =>
				{
					if (t.Status == TaskStatus.RanToCompletion)
						PaneState = MetadataPaneState.Loading;
				});

				try
				{
					// Tag set files and containers load once, on the thread pool, then stay
					// cached.
					if (_fileTagSetFiles == null)
					{
						await Task.Run(() => LoadFileTagSets(), token);
					}

					if (_xmlContainers == null)
					{
						await Task.Run(() => LoadXmlContainers(_urls), token);
					}

					List<MetaTagSetModel> normalized = null;
					// Groups sets with the same definition URL across all files in first-seen
					// order, and gathers custom sets into one list. Example: three files each with
					// definition D and custom meta give D with three models plus three custom
					// models, so two view models.
					var xml2Normalized = new OrderedDictionary<IUrl, List<MetaTagSetModel>>();
					// Progress<T> reports on the context captured here, so Progress changes on the
					// UI thread.
					var progress = new Progress<int>(x => Progress = x);
					var allContainers = _xmlContainers;

					var metaTags = await MetaTagsHelper.GetMetaUIAsync(Project, allContainers, _target,
						_currentMasterPageUrl, _currentConditionalExpression, _currentVariables, new SnippetCache(false), progress, token);
					foreach (var tagSetModel in metaTags)
					{
						token.ThrowIfCancellationRequested();

						foreach (var m in tagSetModel.OrderBy(x => x))
						{
							if (m.DefinitionUrl == null)
							{
								if (normalized == null)
									normalized = new List<MetaTagSetModel>(allContainers.Count);
								normalized.Add(m);
								continue;
							}

							if (xml2Normalized.TryGetValue(m.DefinitionUrl, out var list))
							{
								list.Add(m);
							}
							else
							{
								xml2Normalized.Add(m.DefinitionUrl, new List<MetaTagSetModel>(allContainers.Count) { m });
							}
						}
					}

					MetaTagSetViewModels.Clear();

					var startWithPrimaryTarget = allContainers.Count == 1 && Project.SourceUrl.Equals(allContainers[0].Item1);

					// With no target, direct values are used unless the only container is the
					// project source.
					DirectValuesMode = _target == null && !startWithPrimaryTarget;
					if (DirectValuesMode)
						SetProperty(ref _evaluateVariables, false, nameof(EvaluateVariables));

					// Counts the view models about to be built, including the single custom one.
					var isSingleMeta = xml2Normalized.Count + (normalized != null ? 1 : 0) <= 2;

					foreach (var pair in xml2Normalized)
					{
						token.ThrowIfCancellationRequested();

						var tagSetViewModel = new MassMetaTagSetViewModel(Project, _directValuesMode,
							pair.Value, _fileTagSetFiles);

						if (_target != null && _target.IsEpub)
							tagSetViewModel.IncludeToOutput = false;

						RestoreExpanded(tagSetViewModel, isSingleMeta);
						MetaTagSetViewModels.Add(tagSetViewModel);
					}

					if (normalized != null)
					{
						// Placeholders are added before the merged custom view model is built, so
						// all files show the same custom names.
						NormalizeCustom(normalized);

						var tagSetViewModel = new MassMetaTagSetViewModel(Project, _directValuesMode, normalized,
							_fileTagSetFiles);

						if (_target != null && _target.IsEpub)
							tagSetViewModel.IncludeToOutput = false;

						RestoreExpanded(tagSetViewModel, isSingleMeta);
						MetaTagSetViewModels.Add(tagSetViewModel);
					}

					_hasCustomMeta = normalized != null;

				}
				finally
				{
					// This runs on success, cancellation and failure; a cancellation or error then
					// propagates and skips the final PaneState update.
					cts.Cancel();
					// Awaiting ensures the delay continuation cannot set Loading after the final
					// state below.
					await delayTask;
				}

				if (MetaTagSetViewModels.Count == 0)
				{
					PaneState = MetadataPaneState.ExcludedWarning;
				}
				else
				{
					PaneState = MetadataPaneState.Metadata;
				}
			}
		}

		private void LoadFileTagSets()
		{
			// Loads once; files that fail to load return null and are skipped.
			if (_fileTagSetFiles != null)
				return;

			var files = Project.CollectFileTagSets();

			var filesFound = new List<CatapultFileTagSetFile>();
			foreach (Url url in files)
			{
				var loadedFile = Project.TryLoadFileTagSet(url);
				if (loadedFile != null)
					filesFound.Add(loadedFile);
			}
			_fileTagSetFiles = filesFound;
		}

		private Tuple<IUrl, XmlElement> LoadXmlContainer(IUrl url)
		{
			XmlDocument doc;
			IUrl containerUrl = url;

			// The project source uses a deep copy of the project document, so edits stay off the
			// live project until exported.
			if (url.Equals(Project.SourceUrl))
				doc = Project.Document.CloneNode(true) as XmlDocument;
			else if (url.HasExtensionIn(CatapultPictureFile.ExtensionList) || url.HasExtensionIn(CatapultMultimediaFile.ExtensionList))
			{
				// Pictures and multimedia use a property document, and containerUrl is replaced by
				// the URL returned for it.
				doc = FilePropertyWrapper.GetFilePropertyDocument(url, out containerUrl, out _);
			}
			else
			{
				var loadedFile = Project.LoadFile(url, false, false);
				doc = loadedFile.Document;
			}

			return Tuple.Create(containerUrl, doc.DocumentElement);
		}

		private void LoadXmlContainers(IEnumerable<IUrl> urls)
		{
			if (urls == null)
				throw new ArgumentNullException(nameof(urls));

			// Already supplied or loaded containers are kept.
			if (_xmlContainers != null)
				return;

			var containers = new List<Tuple<IUrl, XmlElement>>();

			foreach (var url in urls)
				containers.Add(LoadXmlContainer(url));

			_xmlContainers = containers;
		}

		/// <summary>
		/// Without target support the list holds only Maybe.Null. Otherwise targets that fail to
		/// load are skipped, the rest are sorted, and the one matching the primary target URL is
		/// returned, or null.
		/// </summary>
		private CatapultTargetFile LoadTargets(bool supportTargets)
		{
			CatapultTargetFile primaryTarget = null;
			if (!supportTargets)
			{
				_targets = new List<Maybe<CatapultTargetFile>>();
				_targets.Add(Maybe<CatapultTargetFile>.Null);
				return primaryTarget;
			}

			var loadedTargets = new List<CatapultTargetFile>();
			var sorted = new List<Tuple<string, int>>();

			var primaryTargetUrl = Project.GetPrimaryTargetUrl();

			foreach (var url in Project.CollectTargets())
			{
				var loadedFile = Project.TryLoadTarget(url);
				if (loadedFile == null)
					continue;

				if (url.EqualsPlain(primaryTargetUrl))
				{
					primaryTarget = loadedFile;
				}

				loadedTargets.Add(loadedFile);
				// Sorting compares the relative path first and the load index second. Example:
				// path b at index 0 and path a at index 1 sort to (a,1),(b,0), giving targets t1,
				// t0, then Null.
				sorted.Add(Tuple.Create(loadedFile.SourceUrl.ToRelative(loadedFile.TopFolder).ToFileSystemPath(), sorted.Count));
			}

			sorted.Sort();

			_targets = new List<Maybe<CatapultTargetFile>>();
			for (var i = 0; i < sorted.Count; ++i)
				_targets.Add(new Maybe<CatapultTargetFile>(loadedTargets[sorted[i].Item2]));

			_targets.Add(Maybe<CatapultTargetFile>.Null);
			return primaryTarget;
		}

		private void SaveTags()
		{
			// Gathers every model behind the view models by its asset URL, then writes each group
			// into the root element of the container with that URL; models with no matching
			// container are not written.
			var assetUrl2Model = new Dictionary<IUrl, List<MetaTagSetModel>>();

			foreach (var tagSetModel in MetaTagSetViewModels)
			{
				foreach (var metaTagSetOut in tagSetModel.GroupBehind)
				{
					if (!assetUrl2Model.TryGetValue(metaTagSetOut.Url, out var tagSetModelList))
					{
						tagSetModelList = new List<MetaTagSetModel>();
						assetUrl2Model[metaTagSetOut.Url] = tagSetModelList;
					}
					tagSetModelList.Add(metaTagSetOut);
				}
			}

			foreach (var pair in _xmlContainers)
			{
				if (assetUrl2Model.TryGetValue(pair.Item1, out var tagSetModelList))
				{
					foreach (var tagSetModel in tagSetModelList)
					{
						tagSetModel.SaveTags(pair.Item2, pair.Item1);
					}
				}
			}
		}

		private bool OnInsertVariableCommand(CommandContext cc)
		{
			// In the update pass the command is always enabled; the argument is expected to be the
			// target TextBox.
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			using (var dlg = new SelectVariableDialog())
			{
				dlg.Project = RootEditor.GetCurrentProject();
				var tbox = cc.Argument as TextBox;
				var result = dlg.Run(this);
				tbox.Focus();

				if (result == System.Windows.Forms.DialogResult.OK)
				{
					VariableManager.Instance.AddToRecent(dlg.Selected);
					string text = VariableFormatter.FormatTextVariable(dlg.Selected);
					// Read-only boxes get the variable appended to the view model content, with
					// undefined content treated as empty.
					if (tbox.IsReadOnly)
					{
						var dataContext = tbox.DataContext as MassMetaTagViewModel;
						dataContext.Content = new Maybe<string>((dataContext.Content.IsDefined ? dataContext.Content.Value : string.Empty) + text);
					}
					else
					{
						var ctrlText = tbox.Text;
						var pos = tbox.SelectionStart;
						var sel = tbox.SelectionLength;

						// Replaces the selection and puts the caret after the insert. Example:
						// text abcd, start 1, length 2, variable X gives aXd with the caret at 2.
						if (sel > 0)
							ctrlText = ctrlText.Remove(pos, sel);

						tbox.Text = ctrlText.Insert(pos, text);
						tbox.SelectionStart = pos + text.Length;
					}
				}
			}
			return true;
		}

		private bool OnShowVariablesCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = DisplayMetadata;
				cc.Checked = EvaluateVariables;
				return true;
			}

			// Focus returns to the button after toggling.
			EvaluateVariables = !EvaluateVariables;
			btnShowVariables.Focus();
			Keyboard.Focus(btnShowVariables);
			return true;
		}

		private void SaveExpanded()
		{
			foreach (var metaTagSet in MetaTagSetViewModels)
			{
				if (metaTagSet.IsTopicCustomMeta)
				{
					_customExpanded = metaTagSet.IsExpanded;
				}
				else
				{
					if (!_expanded.ContainsKey(metaTagSet.DefinitionUrl))
						_expanded.Add(metaTagSet.DefinitionUrl, new Dictionary<string, bool>());

					// The empty-string key stores the set's own expanded flag.
					_expanded[metaTagSet.DefinitionUrl][string.Empty] = metaTagSet.IsExpanded;
					foreach (var meta in metaTagSet.MetaTags)
					{
						if (meta.ContentType == MetaTagContentType.Set || meta.ContentType == MetaTagContentType.StringSet)
							_expanded[metaTagSet.DefinitionUrl][meta.Name] = meta.IsExpandedEnum;
					}
				}
			}
		}

		private void RestoreExpanded(MassMetaTagSetViewModel metaTagSet, bool defaultExpanded)
		{
			if (metaTagSet.IsTopicCustomMeta)
			{
				// Custom sets open when defaulted or when the last custom set was open.
				metaTagSet.IsExpanded = defaultExpanded || _customExpanded;
				return;
			}

			if (!_expanded.TryGetValue(metaTagSet.DefinitionUrl, out var values))
				values = new Dictionary<string, bool>();

			values.TryGetValue(string.Empty, out var tagSetExpanded);

			// A missing entry reads as false; tags with no remembered value keep the view model's
			// own state.
			metaTagSet.IsExpanded = defaultExpanded | tagSetExpanded;

			foreach (var metaTag in metaTagSet.MetaTags)
			{
				if (values.TryGetValue(metaTag.Name, out var recentValue))
					metaTag.IsExpandedEnum = recentValue;
			}
		}

		private bool OnMetaTagTextNewCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// Enabled only when a custom set exists to receive the new tag.
				cc.Enabled = DisplayMetadata && _hasCustomMeta;
				return true;
			}

			var metaTag = MetaTagSetViewModels.FirstOrDefault(x => x.IsTopicCustomMeta)?.AddCustomMetaTag();
			ActivateMetaTagElement(metaTag);

			return true;
		}

		private bool OnExpandAllCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = DisplayMetadata;
				return true;
			}

			foreach (var tagSetModel in MetaTagSetViewModels)
			{
				tagSetModel.IsExpanded = true;
			}

			return true;
		}

		private bool OnCollapseAllCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = DisplayMetadata;
				return true;
			}

			foreach (var tagSetModel in MetaTagSetViewModels)
			{
				tagSetModel.IsExpanded = false;
			}

			return true;
		}
		#endregion

		#region Private methods

		private void InvalidateViewModel()
		{
			// Only the first call cancels the running reload; the rebuild waits for the next
			// Activate or Target change.
			if (_needToUpdateViewModel)
				return;

			_needToUpdateViewModel = true;
			_asyncTaskManager.CancelAsync();
		}

		private void ActivateMetaTagElement(MassMetaTagViewModel tag)
		{
			// The set is expanded first so the tag's container can exist before it is looked up.
			tag.Set.IsExpanded = true;
			var metaTagElement = GetMetaTagElement(tag);
			SetElementFocus(metaTagElement, tag, nameof(tag.Name));
		}

		private void SetElementFocus(FrameworkElement container, object dataContext, string propertyName)
		{
			if (container == null)
				return;

			container.BringIntoView();

			// Deferred to Loaded priority so containers generated after expansion and layout can
			// be found.
			Dispatcher.InvokeAsync(() =>
				{
					container.FindVisualChild<TextBox>(x => x.DataContext == dataContext &&
						x.GetBindingExpression(TextBox.TextProperty)?.ResolvedSourcePropertyName == propertyName)?.Focus();
				},
				System.Windows.Threading.DispatcherPriority.Loaded);
		}

		private FrameworkElement GetMetaTagSetElement(MassMetaTagSetViewModel set)
		{
			// Returns null when the container has not been generated yet.
			return metaTagSetList.ItemContainerGenerator.ContainerFromItem(set) as FrameworkElement;
		}

		private FrameworkElement GetMetaTagElement(MassMetaTagViewModel tag)
		{
			var setElement = GetMetaTagSetElement(tag.Set);
			// Finds the ItemsControl inside the set element that is bound to this set's MetaTags.
			var listControl =
				setElement?.FindVisualChild<ItemsControl>(x => x.DataContext == tag.Set &&
					x.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.ResolvedSourcePropertyName == nameof(tag.Set.MetaTags));
			var tagElement = listControl?.ItemContainerGenerator.ContainerFromItem(tag);
			return tagElement as FrameworkElement;
		}

		private XmlNode GetMetaTagsContainerClone(XmlNode parent, IUrl url)
		{
			string containerPath = MetaTagSetModel.GetContainerPath(url);
			// Uses a deep clone of the existing container; if none exists, AcquireContainer works
			// on a deep clone of the parent, so the caller's tree is not changed.
			XmlNode headContainer = (XmlNodeWrapper.LookupNode(parent, containerPath)?.CloneNode(true) ?? 
				MetaTagSetModel.AcquireContainer(parent.CloneNode(true), containerPath));
			return headContainer;
		}
		#endregion
	}
}
