#region Using Directives

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms.Integration;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Meta tags editor (as a main editor).
	/// </summary>
	public class MetaTagsDialogPage : Dialog, IMetaTagsViewer
	{
		private readonly CatapultProject _project;
		private readonly Editor _editor;
		private readonly XmlDocument _xmlDocument;
		private readonly IUrl _url;
		private MetaTagsEditorView _view;
		private VariableSet _initOverriddenVariables;
		private IContainer components;
		private ElementHost _wpfHost;
		private bool _enableIncludeToOutput = true;

		/// <summary>
		/// Creates new instance of the <see cref="MetaTagsDialogPage"/>.
		/// </summary>
		public MetaTagsDialogPage(CatapultProject project, Editor editor, XmlDocument xmlDocument, IUrl url)
		{
			_project = project;
			_editor = editor;
			_xmlDocument = xmlDocument;
			_url = url;
			InitializeComponent();
		}

		#region TELTATRO.AppKit.Dialog overrides

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();

			_wpfHost.Text = S.Get(257, "elementHost1");
			Text = S.Get(258, "Meta Tags");
		}

		/// <inherited/>
		public override void SelectPrimary()
		{
			_view.SelectPrimary();
		}

		/// <inherited/>
		protected override void OnDialogInit(EventArgs e)
		{
			_view = new MetaTagsEditorView(_editor);
			_view.IsDefinitionsMode = false;
			_view.Project = _project;
			_wpfHost.Child = _view;
			if (_initOverriddenVariables != null)
			{
				_view.SetCurrentVariables(_initOverriddenVariables);
				_initOverriddenVariables = null;
			}

			_view.EnableIncludeToOutput = _enableIncludeToOutput;
			_view.Load(_xmlDocument.DocumentElement, _url);

			_editor.OnSavingEvent += editor_OnSavingEvent;
		}

		/// <summary>
		/// On closing event.
		/// </summary>
		/// <param name="e">Cancel event parameters.</param>
		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);
			if (e.Cancel)
			{
				return;
			}

			e.Cancel = !_view.Validate();
		}

		/// <summary>
		/// Check if any documents on file system were changed.
		/// </summary>
		public override void OnFileSystemChangedOutside(FileSystemEventArgs e)
		{
			var url = new Url(e.FullPath);
			if (CheckForUpdateMetaTags(url, out var updateFileTags))
			{
				UpdateMetaTags(updateFileTags);
			}
		}

		/// <inherited/>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (disposing)
			{
				_editor.OnSavingEvent -= editor_OnSavingEvent;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		private void editor_OnSavingEvent(object sender, CancelEventArgs e)
		{
			if (e.Cancel || !HasInit || !_view.HasChanges)
			{
				return;
			}

			if (!(sender is PropertiesEditor visualEditor))
			{
				return;
			}

			// update xml
			foreach (var model in _view.MetaTagSetModels)
			{
				model.SaveTags(visualEditor.Document, model.Url, false);
			}

			_view.FixOriginalValues();
		}

		private bool CheckForUpdateMetaTags(IUrl modifiedFile, out bool updateFileTags)
		{
			updateFileTags = false;

			if (modifiedFile.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList))
			{
				return true;
			}

			if (modifiedFile.HasExtensionIn(CatapultFileTagSetFile.ExtensionList))
			{
				updateFileTags = true;
				return true;
			}

			if (modifiedFile.HasExtensionIn(CatapultVariableSetFile.ExtensionList))
			{
				return true;
			}

			if (modifiedFile.HasExtensionIn(FileExtensions.FlareProject) &&
				_view.Project.CollectMetaTagSets().Any())
			{
				return true;
			}

			return false;
		}

		private void InitializeComponent()
		{
			_wpfHost = new ElementHost();
			SuspendLayout();
			// 
			// _wpfHost
			// 
			_wpfHost.Anchor = System.Windows.Forms.AnchorStyles.Top
				| System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Left
				| System.Windows.Forms.AnchorStyles.Right;
			_wpfHost.Location = new System.Drawing.Point(12, 12);
			_wpfHost.Name = "_wpfHost";
			_wpfHost.Size = new System.Drawing.Size(498, 355);
			_wpfHost.TabIndex = 0;
			_wpfHost.Text = "elementHost1";
			_wpfHost.Child = null;
			// 
			// MetaTagsDialogPage
			// 
			ClientSize = new System.Drawing.Size(522, 379);
			Controls.Add(_wpfHost);
			MinimizeBox = false;
			MinimumSize = new System.Drawing.Size(538, 418);
			Name = "MetaTagsDialogPage";
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			Text = "Meta Tags";
			ResumeLayout(false);
		}

		#endregion

		#region IMetaTagsViewer Implementations

		/// <summary>
		/// Sets the master page used by the viewer.
		/// </summary>
		/// <param name="masterPageUrl">URL of the master page.</param>
		public void SetMasterPage(IUrl masterPageUrl)
		{
			// nothing to do here
		}

		/// <summary>
		/// Sets the conditional expression used for snippets.
		/// </summary>
		/// <param name="conditionalExpression">The conditional expression.</param>
		public void SetSnippetConditionalExpression(string conditionalExpression)
		{
			// nothing to do here, the editor doesn't affect other topics
		}

		/// <summary>
		/// Sets the variables that override the project variables.
		/// </summary>
		/// <param name="overriddenVariables">The overridden variables.</param>
		public void SetOverriddenVariables(VariableSet overriddenVariables)
		{
			if (HasInit)
			{
				// reread all MetaTagVaiables
				_view.SetCurrentVariables(overriddenVariables);
			}
			else
			{
				_initOverriddenVariables = overriddenVariables;
			}
		}

		/// <summary>
		/// Update meta tag sets and meta tags in the view.
		/// </summary>
		/// <param name="updateFileTags">True if update meta tag sets or simple project url.</param>
		public void UpdateMetaTags(bool updateFileTags)
		{
			_view.UpdateMetaTags(save: true, updateFileTags: updateFileTags);
		}

		/// <summary>
		/// Sets whether the IncludeToOutput switcher is visible and can be changed.
		/// </summary>
		/// <param name="value">True, if switcher should be visible.</param>
		public void SetEnableIncludeToOutput(bool value)
		{
			if (HasInit)
			{
				_view.EnableIncludeToOutput = value;
			}
			else
			{
				_enableIncludeToOutput = value;
			}
		}

		#endregion
	}
}
