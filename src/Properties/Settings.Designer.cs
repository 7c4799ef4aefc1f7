namespace TELTATRO.CatapultWpfKit.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("165")]
        public double CssKit_NewMedium_Height {
            get {
                return ((double)(this["CssKit_NewMedium_Height"]));
            }
            set {
                this["CssKit_NewMedium_Height"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("230")]
        public double CssKit_NewSelector_Height {
            get {
                return ((double)(this["CssKit_NewSelector_Height"]));
            }
            set {
                this["CssKit_NewSelector_Height"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("440")]
        public double CssKit_NewSelector_Width {
            get {
                return ((double)(this["CssKit_NewSelector_Width"]));
            }
            set {
                this["CssKit_NewSelector_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public double CssKit_NewMedium_Width {
            get {
                return ((double)(this["CssKit_NewMedium_Width"]));
            }
            set {
                this["CssKit_NewMedium_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public double MicroContentPhraseDialog_Width {
            get {
                return ((double)(this["MicroContentPhraseDialog_Width"]));
            }
            set {
                this["MicroContentPhraseDialog_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("150")]
        public double MicroContentPhraseDialog_Height {
            get {
                return ((double)(this["MicroContentPhraseDialog_Height"]));
            }
            set {
                this["MicroContentPhraseDialog_Height"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public double MicroContentLinkDialog_Width {
            get {
                return ((double)(this["MicroContentLinkDialog_Width"]));
            }
            set {
                this["MicroContentLinkDialog_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public double MicroContentLinkDialog_Height {
            get {
                return ((double)(this["MicroContentLinkDialog_Height"]));
            }
            set {
                this["MicroContentLinkDialog_Height"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public double MicroContentUnlinkDialog_Width {
            get {
                return ((double)(this["MicroContentUnlinkDialog_Width"]));
            }
            set {
                this["MicroContentUnlinkDialog_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double MicroContentUnlinkDialog_Height {
            get {
                return ((double)(this["MicroContentUnlinkDialog_Height"]));
            }
            set {
                this["MicroContentUnlinkDialog_Height"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public double MicroContentSelectDialog_Width {
            get {
                return ((double)(this["MicroContentSelectDialog_Width"]));
            }
            set {
                this["MicroContentSelectDialog_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double MicroContentSelectDialog_Height {
            get {
                return ((double)(this["MicroContentSelectDialog_Height"]));
            }
            set {
                this["MicroContentSelectDialog_Height"] = value;
            }
        }
    }
}
