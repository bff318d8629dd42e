namespace TelviTec.FusionView.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppStorageRootFolder {
            get {
                return ((string)(this["AppStorageRootFolder"]));
            }
            set {
                this["AppStorageRootFolder"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/services/FusionLiteService")]
        public string CyvitixWebServiceUrl {
            get {
                return ((string)(this["CyvitixWebServiceUrl"]));
            }
            set {
                this["CyvitixWebServiceUrl"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int PollingPeriod {
            get {
                return ((int)(this["PollingPeriod"]));
            }
            set {
                this["PollingPeriod"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoLogin {
            get {
                return ((bool)(this["AutoLogin"]));
            }
            set {
                this["AutoLogin"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoLoginName {
            get {
                return ((string)(this["AutoLoginName"]));
            }
            set {
                this["AutoLoginName"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoLoginPassword {
            get {
                return ((string)(this["AutoLoginPassword"]));
            }
            set {
                this["AutoLoginPassword"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LoadServer {
            get {
                return ((bool)(this["LoadServer"]));
            }
            set {
                this["LoadServer"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServerLiteFolder {
            get {
                return ((string)(this["ServerLiteFolder"]));
            }
            set {
                this["ServerLiteFolder"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Logs")]
        public string LogFolder {
            get {
                return ((string)(this["LogFolder"]));
            }
            set {
                this["LogFolder"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FusionView.log")]
        public string LogFileName {
            get {
                return ((string)(this["LogFileName"]));
            }
            set {
                this["LogFileName"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int LogMaxNumberOfFiles {
            get {
                return ((int)(this["LogMaxNumberOfFiles"]));
            }
            set {
                this["LogMaxNumberOfFiles"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000000")]
        public int LogMaxFileLength {
            get {
                return ((int)(this["LogMaxFileLength"]));
            }
            set {
                this["LogMaxFileLength"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ServerTimeout {
            get {
                return ((int)(this["ServerTimeout"]));
            }
            set {
                this["ServerTimeout"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int SearchMaxBatchSize {
            get {
                return ((int)(this["SearchMaxBatchSize"]));
            }
            set {
                this["SearchMaxBatchSize"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int SearchMaxTimeMin {
            get {
                return ((int)(this["SearchMaxTimeMin"]));
            }
            set {
                this["SearchMaxTimeMin"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int SearchMaxTotalSize {
            get {
                return ((int)(this["SearchMaxTotalSize"]));
            }
            set {
                this["SearchMaxTotalSize"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string JavaHome {
            get {
                return ((string)(this["JavaHome"]));
            }
            set {
                this["JavaHome"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogPerf {
            get {
                return ((bool)(this["LogPerf"]));
            }
            set {
                this["LogPerf"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CultureString {
            get {
                return ((string)(this["CultureString"]));
            }
            set {
                this["CultureString"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IncidentLogs")]
        public string IncidentLogFolder {
            get {
                return ((string)(this["IncidentLogFolder"]));
            }
            set {
                this["IncidentLogFolder"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Incidents.log")]
        public string IncidentLogFileName {
            get {
                return ((string)(this["IncidentLogFileName"]));
            }
            set {
                this["IncidentLogFileName"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int IncidentLogMaxNumberOfFiles {
            get {
                return ((int)(this["IncidentLogMaxNumberOfFiles"]));
            }
            set {
                this["IncidentLogMaxNumberOfFiles"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000000")]
        public int IncidentLogMaxFileLength {
            get {
                return ((int)(this["IncidentLogMaxFileLength"]));
            }
            set {
                this["IncidentLogMaxFileLength"] = value;
            }
        }
    }
}
