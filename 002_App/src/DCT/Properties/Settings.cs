namespace DCT.Properties {
    
    /// <summary>
    /// The user settings of DCT, kept by ApplicationSettingsBase in the user's configuration file.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        #region Printing Specific Settings
        
        /// <summary>
        /// A NaN zoom means no zoom has been saved.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NaN")]
        public double PrintWindowZoom {
            get {
                return ((double)(this["PrintWindowZoom"]));
            }
            set {
                this["PrintWindowZoom"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PrintWindowMaxPagesAcross {
            get {
                return ((int)(this["PrintWindowMaxPagesAcross"]));
            }
            set {
                this["PrintWindowMaxPagesAcross"] = value;
            }
        }
        #endregion Printing Specific Settings
    }
}
