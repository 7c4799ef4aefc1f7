using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.IO;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
#line hidden
public class FlareRibbon : Microsoft.Windows.Controls.Ribbon.Ribbon, System.Windows.Markup.IComponentConnector {

	internal System.Windows.Controls.ItemsControl _RecentProjectData;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Styles;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup CreateSingleSource;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Attributes;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup FindAndReplace;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Properties;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Text;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup HelpControl;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Script;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Proxy;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup File;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Common;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Reference;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup PrintLayout;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Resources;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Info;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Content;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Build;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup PrimaryFiles;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SaveProject;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup ExternalResources;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Locate;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup ProjectProperties;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup DynamicReports;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Analysis;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Packages;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup ChangesProject;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Locks;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup ReviewOptions;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SpellCheck;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Hyphenation;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Templates;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup ContextSensitiveHelp;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Update;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup Launch;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SourceControlChanges;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SourceControlFile;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SourceControlProject;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SourceControlBranch;
	internal Microsoft.Windows.Controls.Ribbon.RibbonGroup SourceControlNetwork;
	internal TELTATRO.ThemeEditorKit.ThemeRibbonGroup Theme;
    private bool _contentLoaded;

    public FlareRibbon()
    {
        this.InitializeComponent();
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;

        System.Uri resourceLocater = new System.Uri("/TELTATRO.CatapultWpfKit;component/ribbon/flareribbon.xaml", System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
        case 1:
        this._RecentProjectData = ((System.Windows.Controls.ItemsControl)(target));
        return;
        case 2:
        this.Styles = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 3:
        this.CreateSingleSource = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 4:
        this.Attributes = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 5:
        this.FindAndReplace = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 6:
        this.Properties = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 7:
        this.Text = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 8:
        this.HelpControl = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 9:
        this.Script = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 10:
        this.Proxy = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 11:
        this.File = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 12:
        this.Common = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 13:
        this.Reference = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 14:
        this.PrintLayout = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 15:
        this.Resources = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 16:
        this.Info = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 17:
        this.Content = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 18:
        this.Build = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 19:
        this.PrimaryFiles = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 20:
        this.SaveProject = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 21:
        this.ExternalResources = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 22:
        this.Locate = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 23:
        this.ProjectProperties = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 24:
        this.DynamicReports = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 25:
        this.Analysis = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 26:
        this.Packages = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 27:
        this.ChangesProject = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 28:
        this.Locks = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 29:
        this.ReviewOptions = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 30:
        this.SpellCheck = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 31:
        this.Hyphenation = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 32:
        this.Templates = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 33:
        this.ContextSensitiveHelp = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 34:
        this.Update = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 35:
        this.Launch = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 36:
        this.SourceControlChanges = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 37:
        this.SourceControlFile = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 38:
        this.SourceControlProject = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 39:
        this.SourceControlBranch = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 40:
        this.SourceControlNetwork = ((Microsoft.Windows.Controls.Ribbon.RibbonGroup)(target));
        return;
        case 41:
        this.Theme = ((TELTATRO.ThemeEditorKit.ThemeRibbonGroup)(target));
        return;
        }
        this._contentLoaded = true;
    }
}
#line default
#line hidden

}

namespace TELTATRO.CatapultWpfKit {
    using TELTATRO.CoreKit;
    
    
    internal abstract class S : StringManager {
        
        public static string Get(int id, string s) {
            return StringManager.Get(typeof(S), id, s);
        }

        public static string Get(StringList langs, int id, string s) {
            return StringManager.Get(langs, typeof(S), id, s);
        }

        public static string GetSL(int id, string s) {
            return StringManager.GetSL(typeof(S), id, s);
        }

        protected S() {
        }
    }
}
