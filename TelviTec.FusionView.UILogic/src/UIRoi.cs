/*
 * Wraps a ServerRoi held in _rawRoi, which backs ID, name, camera, type and direction-of-travel
 * settings directly. The polygon and rods are kept as Point lists: ConvertFromRaw fills them from
 * the raw object, and ConvertToRaw, which the Polygon and Rods setters call, writes them back.
 * NodeImageURI is chosen from the type and direction-of-travel flags. Equality and hashing defer
 * to the raw ROI. UpdateRawRois gathers raw objects from many ROIs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    public class UIRoi : UISoi, ICloneable {
		#region Private Fields
		private ServerRoi _rawRoi;
		private List<Point> _polygon;
		private List<List<Point>> _rods;
		/// <summary>
		/// Icon files chosen by RoiType and DirectionOfTravelEnabled.
		/// </summary>
		private string _defaultNodeImageURI = "RoiIconSmall.png";
        private string _ooiNodeImageURI = "OoiIconSmall.png";
        private string _dotNodeImageURI = "ROIDirOfTravel.png";
		#endregion Private Fields

		#region Public Properties
		public override ServerViqID ID {
			get {
				return _rawRoi.id;
			}
		}

		public override string Name {
			get {
				Logger.Assert(_rawRoi.data != null);

				// A null name is replaced by "" in the raw data itself, so reading Name also
				// mutates _rawRoi.
				if (_rawRoi.data.name == null) {
					_rawRoi.data.name = "";
				}

				return _rawRoi.data.name;
			}

			set {
				// Compared through the getter, so setting the current name raises no change
				// notification.
				if (value == Name) {
					return;
				}

				_rawRoi.data.name = value;
				NotifyPropertyChanged("Name");
			}
		}

		public override ServerViqID CameraID {
			get {
				return _rawRoi.cameraId;
			}

			set {
				_rawRoi.cameraId = value;
			}
		}

		public Boolean IsOOI {
			get {
				return _rawRoi.data.type == 1;
			}
		}

		public int RoiType {
			get {
				return _rawRoi.data.type;
			}

			set {
				_rawRoi.data.type = value;
				// Type 1 always gets the OOI icon; otherwise an enabled direction of travel takes
				// precedence over the default icon.
				if (_rawRoi.data.type == 1) {
					this.NodeImageURI = this._ooiNodeImageURI;
				}else {
					this.NodeImageURI = this._defaultNodeImageURI;
					if (this.DirectionOfTravelEnabled) {
						this.NodeImageURI = this._dotNodeImageURI;
					}
				}
			}
		}

		public List<Point> Polygon {
			get {
				return _polygon;
			}

			// Stores the caller's list reference, then rebuilds the raw region; with fewer than 3
			// points ConvertToRaw writes nothing.
			set {
				_polygon = value;
				ConvertToRaw();
			}
		}

		public List<List<Point>> Rods {
			get {
				return _rods;
			}

			// Rods reach the raw data only if the polygon has at least 3 points, because
			// ConvertToRaw returns early otherwise.
			set {
				_rods = value;
				ConvertToRaw();
			}
		}

        public bool DirectionOfTravelEnabled {
            get { return this._rawRoi.data.hasDot;  }
            set {
                // An unchanged value returns before the icon is reset or any notification fires.
                if (value == this.DirectionOfTravelEnabled) {
                    return;
                }
                this._rawRoi.data.hasDot = value;
                if (value) {
                    this.NodeImageURI = this._dotNodeImageURI;
                } else {
                    this.NodeImageURI = this._defaultNodeImageURI;
                }
                NotifyPropertyChanged("DirectionOfTravelEnabled");
            }
        }

        public int DirectionOfTravelAngle {
            get { return this._rawRoi.data.dotAngle;}
            set {
                if (value == this.DirectionOfTravelAngle) {
                    return;
                }
                this._rawRoi.data.dotAngle = value;
                NotifyPropertyChanged("DirectionOfTravelAngle"); 
            }
        }


		#endregion Public Properties

		#region Constructors/Destructors
		public UIRoi() : base() {
			ObjectCounter.Add("UIRoi");

			// Fresh raw data, so the direction-of-travel check reads whatever hasDot a new
			// ServerRoiData holds.
			_rawRoi = new ServerRoi();
			_rawRoi.data = new ServerRoiData();
            this.NodeImageURI = this._defaultNodeImageURI;
            if (this.DirectionOfTravelEnabled) {
                this.NodeImageURI = this._dotNodeImageURI;
            }
        }

		public UIRoi(ServerRoi rawRoi) : base() {
			ObjectCounter.Add("UIRoi");

			ConvertFromRaw(rawRoi);
            if (this.IsOOI) {
                this.NodeImageURI = this._ooiNodeImageURI;
            } else {
                this.NodeImageURI = this._defaultNodeImageURI;
            }
            // Checked after the type, so here an enabled direction of travel replaces even the OOI
            // icon.
            if (this.DirectionOfTravelEnabled) {
                this.NodeImageURI = this._dotNodeImageURI;
            } 
        }

		/// <summary>
		/// Balances the ObjectCounter.Add made in both constructors.
		/// </summary>
		~UIRoi() {
			ObjectCounter.Remove("UIRoi");
		}
		#endregion Constructors/Destructors


		#region Methods
		/// <summary>
		/// This reads a Raw Roi and convertis it into a UIRoi
		/// </summary>
		public void ConvertFromRaw(ServerRoi rawRoi) {
            Logger.Assert(rawRoi != null);

			// Adopts the raw object itself, so later edits through properties change the caller's
			// ServerRoi.
			_rawRoi = rawRoi;

			Logger.Assert(rawRoi.data != null);

			ServerPolygon poly = rawRoi.data.region;
			// With no region, _polygon and _rods keep their previous contents.
			if (poly != null) {
				if (_polygon == null) {
					_polygon = new List<Point>();
				}else {
					_polygon.Clear();
				}

				for (int n = 0; n < rawRoi.data.region.points.GetLength(0); n++) {
					ServerPoint p = rawRoi.data.region.points[n];

					Logger.Assert(p != null);

					_polygon.Add(new Point(p.x, p.y));
				}

				// Null raw rods clear _rods to null; an empty array clears the existing list but
				// keeps it; otherwise a new list is built.
				if (_rawRoi.data.rods == null) {
					_rods = null;
				}else {
					int numRods = _rawRoi.data.rods.Length;
					if (numRods > 0) {
						_rods = new List<List<Point>>();
						foreach (ServerPolygon sp in _rawRoi.data.rods) {
							List<Point> rod = new List<Point>();
							foreach (ServerPoint sPoint in sp.points) {
								Point p = new Point(sPoint.x, sPoint.y);
								rod.Add(p);
							}

							_rods.Add(rod);
						}
					} else {
						if (_rods != null) {
							_rods.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// This converts a UIRoi into a Raw Roi
		/// </summary>
		public ServerRoi ConvertToRaw() {
			// A polygon with 0 to 2 points leaves _rawRoi, including its old region and rods,
			// untouched.
			if (this._polygon == null || this._polygon.Count < 3) {
				return _rawRoi;
			}

			if (_rawRoi == null) {
				_rawRoi = new ServerRoi();
				_rawRoi.data = new ServerRoiData();
			}

			// A new region object each call, so the raw ROI never shares a point array with an
			// earlier conversion.
			_rawRoi.data.region = new ServerPolygon();

			if (_polygon != null) {
				// Convert the Polygon on the UIRoi into an array of ServerPoints for the underlying RawRoi
				_rawRoi.data.region.points = new ServerPoint[_polygon.Count];
				int index = 0;
				foreach (Point p in _polygon) {
					ServerPoint point = new ServerPoint();
					// Polygon points truncate toward zero (10.7 becomes 10), whereas rod points
					// below add 0.5 first and round (10.7 becomes 11).
					point.x = (int) p.X;
					point.y = (int) p.Y;
					_rawRoi.data.region.points[index] = point;
					index++;
				}
			}else {
				_rawRoi.data.region.points = null;
			}

			if (_rods == null || _rods.Count <= 0) {
				_rawRoi.data.rods = null;
			}else {
				if (_rods.Count > 0) {
					_rawRoi.data.rods = new ServerPolygon[_rods.Count];
					int index = 0;
					foreach (List<Point> rod in _rods) {
						// Each rod is expected to be a polygon of at least 3 points.
						Logger.Assert(rod.Count > 2);
						ServerPolygon sp = new ServerPolygon();
						sp.points = new ServerPoint[rod.Count];
						int i = 0;
						foreach (Point p in rod) {
							sp.points[i] = new ServerPoint();
							sp.points[i].x = (int) (p.X + 0.5);
							sp.points[i++].y = (int) (p.Y + 0.5);
						}
						_rawRoi.data.rods[index++] = sp;
					}
				}
			}

			return _rawRoi;
		}

		/// <summary>
		/// This method creates an array of RawRoi objects from a list of UIRoi objects
		/// </summary>
		public static ServerRoi[] UpdateRawRois(List<UIRoi> rois){
			// Null or empty input yields null, not an empty array.
			if (rois == null || rois.Count == 0) {
				return null;
			}

			ServerRoi[] sr = new ServerRoi[rois.Count];
			for(int i = 0; i < rois.Count; i++){
				UIRoi uiRoi = rois[i];
				// Takes each ROI's current raw object as is; ConvertToRaw is not called here.
				sr[i] = uiRoi._rawRoi;
			}
			return sr;
		}
		#endregion Methods

		#region overrides
		public override bool Equals(object roiOther) {
			if (roiOther == null) {
				return false;
			}

			if (Object.ReferenceEquals(this, roiOther)) {
				return true;
			}

			// Exact type match, so a subclass instance never equals a plain UIRoi.
			if (this.GetType() != roiOther.GetType()) {
				return false;
			}

			UIRoi uiRoiOther = (UIRoi)roiOther;
			return _rawRoi.IsEqual(uiRoiOther._rawRoi);
		}

		public override int GetHashCode() {
			return _rawRoi.GetHashCode();
		}

		private UIRoi createSimilar() {
			UIRoi newroi = new UIRoi();
			ServerRoi rawCopy = new ServerRoi();
			// Data is cloned and the camera is kept. The id is left unset, so createSimilar yields
			// an ROI without identity.
			rawCopy.data = this._rawRoi.data.Clone();
			rawCopy.cameraId = this._rawRoi.cameraId;
			// This Logger.Assert() won't hold for the full fov roi which shares the camera region
			if (!IsCameraFullFieldOfView) {
				Logger.Assert(!System.Object.ReferenceEquals(_rawRoi.data.region, rawCopy.data.region));
			}
			newroi.ConvertFromRaw(rawCopy);
			// Deletion mark is carried over, so the copy behaves like the original in pending
			// deletes.
			newroi._markForDeletion = this._markForDeletion;
			return newroi;
        }

		public object Clone() {
			UIRoi newroi = createSimilar();

			if (ID != null) {
				// Unlike createSimilar, Clone gives the copy the clone of this ID, so it keeps the
				// original's identity.
				newroi._rawRoi.id = ID.Clone();
			}

			return newroi;
		}

		public override void UpdateFrom(TreeNodeObject obj) {
			if (this == obj) {
				return;
			}

			UIRoi roi = obj as UIRoi;
			
			if (roi == null) {
				return;
			}

			_rawRoi.id = roi.ID;
			Name = roi.Name;
			CameraID = roi.CameraID;
			// Polygon and Rods take the other ROI's list references, so both ROIs share those
			// lists afterwards.
			Polygon = roi.Polygon;
			Rods = roi.Rods;
            DirectionOfTravelEnabled = roi.DirectionOfTravelEnabled;
            DirectionOfTravelAngle = roi.DirectionOfTravelAngle;
			// A final conversion makes sure the raw data reflects every copied value.
			ConvertToRaw();
			_markForDeletion = roi.MarkForDeletion;
		}

		public override bool IsEqualToDefault() {
			// Any rods, an enabled direction of travel or a nonzero angle disqualify the default
			// at once.
			if (Rods != null && Rods.Count > 0) {
				return false;
			}
            if (this.DirectionOfTravelEnabled) {
                return false;
            }
            if (this.DirectionOfTravelAngle != 0) {
                return false;
            }

            UICamera camera = Camera;
			if (camera == null) {
				return false;
			}
			// The polygon must match the camera's full default ROI point by point and in the same
			// order.
			List<Point> defaultPolygon = SOIDraw.GetFullDefaultROIInCameraCoordinates(camera.ResolutionWidth, camera.ResolutionHeight);
			if (_polygon == null || _polygon.Count != defaultPolygon.Count) {
				return false;
			}
			for (int i = 0; i < _polygon.Count; i++) {
				if (_polygon[i] != defaultPolygon[i]) {
					return false;
				}
			}
			return true;
		}

		public override bool IsCameraFullFieldOfView {
			get {
				return IsCameraFullFieldOfViewID(this.ID);
			}
		}

		public static bool IsCameraFullFieldOfViewID(ServerViqID id) {
			// An objectId of "-1" marks the camera's full-field-of-view ROI.
			return id != null && id.objectId == "-1";
		}
		
		public override string ToString() {
			// The full-view ROI prints only its id; others print name, id when set, and polygon
			// points.
			if (IsCameraFullFieldOfView) {
				return "Full View Roi: id = " + this.ID.ToString();
			}
			System.Text.StringBuilder builder = new System.Text.StringBuilder("Roi -");
			builder.Append(this.Name);
			builder.Append("- ");
			if (ID != null) {
				builder.AppendFormat("id = {0}", ID.ToString());
			}
			builder.Append(" Polygon: (");
			foreach (Point p in _polygon) {
				builder.Append(p.ToString());
				builder.Append(" ");
			}
			builder.Append(")");
			return builder.ToString();
		}
		#endregion overrides
    }
}
