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
    public partial class ServerPolygon {

        private ServerPoint[] pointsField;

        private bool reservedField;

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerPoint[] points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
        
        /// <remarks/>
        public bool reserved {
            get {
                return this.reservedField;
            }
            set {
                this.reservedField = value;
            }
        }

        public override bool Equals(object poly2) {
            if (poly2 == null) {
                return false;
            }
            //lets do some speed up
            if (Object.ReferenceEquals(this, poly2)) {
                return true;
            }
            if (GetType() != poly2.GetType()) {
                return false;
            }
            
            ServerPolygon polyobj2 = poly2 as ServerPolygon;
            
            if (points == null || polyobj2.points == null) {
                return points == polyobj2.points;
            }
            int loopCount = points.Length;
            //compare number of points
            if (polyobj2.points.Length != loopCount) {
                return false;
            }
            for (int i = 0; i < loopCount; i++) {
                ServerPoint thisPoint = points[i];
                ServerPoint point2 = polyobj2.points[i];
                if (thisPoint.x != point2.x || thisPoint.y != point2.y) {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
        
        public ServerPolygon Clone() {
            ServerPolygon polygon = new ServerPolygon();

            if (points == null) {
                polygon.points = null;
            } else {
                polygon.points = new ServerPoint[points.Length];
                for (int i = 0; i < points.Length; i++) {
                    ServerPoint point = new ServerPoint();
                    point.x = points[i].x;
                    point.y = points[i].y;
                    polygon.points[i] = point;
                }
            }
            
            return polygon;
        }
    }
}
