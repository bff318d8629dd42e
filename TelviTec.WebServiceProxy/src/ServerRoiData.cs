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
    public partial class ServerRoiData : ServerViqObjectData {
        
        private int dotAngleField;
        
        private int dotToleranceAngleField;
        
        private bool hasDotField;
        
        private ServerPolygon regionField;
        
        private ServerPolygon[] rodsField;
        
        private int typeField;
        
        /// <remarks/>
        public int dotAngle {
            get {
                return this.dotAngleField;
            }
            set {
                this.dotAngleField = value;
            }
        }
        
        /// <remarks/>
        public int dotToleranceAngle {
            get {
                return this.dotToleranceAngleField;
            }
            set {
                this.dotToleranceAngleField = value;
            }
        }
        
        /// <remarks/>
        public bool hasDot {
            get {
                return this.hasDotField;
            }
            set {
                this.hasDotField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerPolygon region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerPolygon[] rods {
            get {
                return this.rodsField;
            }
            set {
                this.rodsField = value;
            }
        }
        
        /// <remarks/>
        public int type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public bool IsEqual(ServerRoiData otherRoiData) {
            if (otherRoiData == null) {
                return false;
            }
            if (Object.ReferenceEquals(this, otherRoiData)) {
                return true;
            }
            
            //validate all the basic property
            if (name != otherRoiData.name || description != otherRoiData.description || type != otherRoiData.type) {
                return false;
            }
            if (hasDot != otherRoiData.hasDot) {
                return false;
            }
            
            if (hasDot && (otherRoiData.dotAngle != dotAngle || otherRoiData.dotToleranceAngle != dotToleranceAngle)) {
                return false;
            }
            
            //validate region
            if (region != null || otherRoiData.region != null) {
                if (region == null || otherRoiData.region == null) {
                    return false;
                }
                if (!region.Equals(otherRoiData.region)) {
                    return false;
                }
            }
            
            //validate rod array
            if (rods != null || otherRoiData.rods != null) {
                if (rods == null || otherRoiData.rods == null) {
                    return false;
                }
                if (rods.Length != otherRoiData.rods.Length) {
                    return false;
                }
                //check each rod
                int i = 0;
                foreach (ServerPolygon rod in rods) {
                    if (!rod.Equals(otherRoiData.rods[i++])) {
                        return false;
                    }
                }
            }
            return true;
        }
        
        public ServerRoiData Clone() {
            ServerRoiData retval = new ServerRoiData();
            retval.UpdateFrom(this);
            return retval;
        }
        
        public void UpdateFrom(ServerRoiData roiDataSource) {
            name = roiDataSource.name;
            description = roiDataSource.description;
            type = roiDataSource.type;
            dotAngle = roiDataSource.dotAngle;
            dotToleranceAngle = roiDataSource.dotToleranceAngle;
            hasDot = roiDataSource.hasDot;

            if (roiDataSource.region == null) {
                region = null;
            } else if (region == null || !region.Equals(roiDataSource.region)) {
                region = roiDataSource.region.Clone();                
            }

            if (roiDataSource.rods == null) {
                rods = null;
            } else {
                rods = new ServerPolygon[roiDataSource.rods.Length];
                for (int i = 0; i < rods.Length; i++) {
                    rods[i] = roiDataSource.rods[i].Clone();
                }
            }
        }
    }
}
