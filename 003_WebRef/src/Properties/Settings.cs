/*
 * Application settings for this assembly, holding the web service address that the wsProdutos
 * constructor reads through one shared instance.
 */
namespace WebRef.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so concurrent reads and writes of settings are
        /// thread-safe.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped with no setter, so code cannot change it; the default below applies
        /// when the config file has no entry.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.brasiltributario.com.br/webservices/wsProdutos.asmx")]
        public string WebRef_br_com_brasiltributario_www_wsProdutos {
            get {
                // Looked up by property name in the settings store.
                return ((string)(this["WebRef_br_com_brasiltributario_www_wsProdutos"]));
            }
        }
    }
}
