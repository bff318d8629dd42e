namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class ArchiverCameraHistoryEntry {
        
        private int archivedEventFilesField;
        
        private int archivedNonEventFilesField;
        
        private ServerViqID cameraIdField;
        
        private System.Nullable<System.DateTime> createdField;
        
        private int droppedEventFilesField;
        
        private int droppedNonEventFilesField;
        
        private System.Nullable<System.DateTime> endPeriodField;
        
        private int errorField;
        
        private int failedEventFilesField;
        
        private int failedNonEventFilesField;

        private ServerViqID historyIdField;
				
		private System.Nullable<System.DateTime> lastUpdatedField;
        
        private System.Nullable<System.DateTime> startPeriodField;
        
        private int stateField;
        
        private int totalEventFilesField;
        
        private int totalNonEventFilesField;
        
        /// <remarks/>
        public int archivedEventFiles {
            get {
                return this.archivedEventFilesField;
            }
            set {
                this.archivedEventFilesField = value;
            }
        }
        
        /// <remarks/>
        public int archivedNonEventFiles {
            get {
                return this.archivedNonEventFilesField;
            }
            set {
                this.archivedNonEventFilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID cameraId {
            get {
                return this.cameraIdField;
            }
            set {
                this.cameraIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
        
        /// <remarks/>
        public int droppedEventFiles {
            get {
                return this.droppedEventFilesField;
            }
            set {
                this.droppedEventFilesField = value;
            }
        }
        
        /// <remarks/>
        public int droppedNonEventFiles {
            get {
                return this.droppedNonEventFilesField;
            }
            set {
                this.droppedNonEventFilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> endPeriod {
            get {
                return this.endPeriodField;
            }
            set {
                this.endPeriodField = value;
            }
        }
        
        /// <remarks/>
        public int error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        /// <remarks/>
        public int failedEventFiles {
            get {
                return this.failedEventFilesField;
            }
            set {
                this.failedEventFilesField = value;
            }
        }
        
        /// <remarks/>
        public int failedNonEventFiles {
            get {
                return this.failedNonEventFilesField;
            }
            set {
                this.failedNonEventFilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID historyId {
            get {
                return this.historyIdField;
            }
            set {
                this.historyIdField = value;
            }
        }
		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public System.Nullable<System.DateTime> lastUpdated {
			get {
				return this.lastUpdatedField;
			}
			set {
				this.lastUpdatedField = value;
			}
		}
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> startPeriod {
            get {
                return this.startPeriodField;
            }
            set {
                this.startPeriodField = value;
            }
        }
        
        /// <remarks/>
        public int state {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        /// <remarks/>
        public int totalEventFiles {
            get {
                return this.totalEventFilesField;
            }
            set {
                this.totalEventFilesField = value;
            }
        }
        
        /// <remarks/>
        public int totalNonEventFiles {
            get {
                return this.totalNonEventFilesField;
            }
            set {
                this.totalNonEventFilesField = value;
            }
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("ArchiverCameraHistoryEntry: ");
            sb.AppendFormat("Camera: {0}; ", cameraId);
            sb.AppendFormat("created: {0}; ", ((created == null) ? "null" : created.Value.ToString()));
            sb.AppendFormat("status: {0}; ", state);
            sb.AppendFormat("period: {0} -", ((startPeriod == null) ? "null" : startPeriod.Value.ToString()));
            sb.AppendFormat(" {0}; ", ((endPeriod == null) ? "null" : endPeriod.Value.ToString()));
            sb.AppendFormat("files: total: event: {0}, non-event: {1}; ", totalEventFiles, totalNonEventFiles);
            sb.AppendFormat("archived: event: {0}, non-event: {1}; ", archivedEventFiles, archivedNonEventFiles);
            sb.AppendFormat("dropped: event: {0}, non-event: {1}; ", droppedEventFiles, droppedNonEventFiles);
            sb.AppendFormat("failed: event: {0}, non-event: {1}", failedEventFiles, failedNonEventFiles);
            return sb.ToString();
        }
    }
}
