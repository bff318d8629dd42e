/*
 * Keeps a UI-side view of a raw web-service ServerLoi record. The name, ID, camera ID and
 * directional flag read and write straight through to that raw record, while the two endpoints are
 * held separately as WPF Points. ConvertFromRaw copies the raw begin and end coordinates into
 * those points, and ConvertToRaw writes them back as integers, so the raw record only reflects
 * point edits after ConvertToRaw runs. Clone, UpdateFrom, Equals and UpdateRawLois all work on the
 * raw record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Windows.Controls;
using System.Windows;
using System.Text;
using TelviTec.FusionView.Utilities;
using Microsoft.Win32;

namespace TelviTec.FusionView.UILogic
{
	public class UILoi : UISoi, ICloneable
	{
		/// <summary>
		/// Backing record that most properties use directly; Point1 and Point2 stay apart from it
		/// until ConvertToRaw copies them in.
		/// </summary>
		private TelviTec.WebServiceProxy.ServerLoi _rawLoi;

		private Point _point1;
		public Point Point1 
		{
			get 
			{
				return _point1;
			}
			set
			{
				_point1 = value;
			}
		}

		private Point _point2;
		public Point Point2 
		{
			get 
			{
				return _point2;
			}
			set
			{
				_point2 = value;
			}
		}

        public override WebServiceProxy.ServerViqID ID
        {    
            get
            {
                return _rawLoi.id;
            }
        }

        public override string Name 
        { 
            get 
            {
                return _rawLoi.data.name;
            }
            set 
            {
                // Comparing first means NotifyPropertyChanged fires only on a real change.
                if( Name != value )
                {
                    _rawLoi.data.name = value;
                    NotifyPropertyChanged( "Name" );
                }
            }
        }
        
        public override WebServiceProxy.ServerViqID CameraID
        {
            get 
            {
                return _rawLoi.cameraId;
            }

            set 
            {
                // The camera ID can be set only while none is present or the current one is not
                // valid; once a valid ID is held, later assignments, including those from
                // UpdateFrom, are ignored.
                if( _rawLoi.cameraId == null || !_rawLoi.cameraId.IsValid() )
                {
                    _rawLoi.cameraId = value;
                }
            }
        }

		public bool IsDirectional 
        {
			get
            {
				return _rawLoi.data.directional;
			}
			set
            {
				_rawLoi.data.directional = value;
			}
		}

		public UILoi()
		{
			_rawLoi = new TelviTec.WebServiceProxy.ServerLoi();
			_rawLoi.data = new TelviTec.WebServiceProxy.ServerLoiData();
			this.IsDirectional = true;
			// Begin and end must exist here because ConvertToRaw writes into them without creating
			// them.
			_rawLoi.data.begin = new TelviTec.WebServiceProxy.ServerPoint();
			_rawLoi.data.end = new TelviTec.WebServiceProxy.ServerPoint();
			this.NodeImageURI = "LoiIconSmall.png";
		}

        public UILoi( WebServiceProxy.ServerLoi rawLoi )
        {
            // The given record itself is kept, not a copy, so later edits through this object
            // change the caller's record.
            ConvertFromRaw( rawLoi );
			this.NodeImageURI = "LoiIconSmall.png";
        }

        public void ConvertFromRaw( WebServiceProxy.ServerLoi rawLoi )
        {
            _rawLoi = rawLoi;
            
            WebServiceProxy.ServerPoint point = rawLoi.data.begin;
			// The raw record must carry non-null begin and end points.
			Logger.Assert( point != null );
            _point1 = new Point(point.x, point.y);

            point = rawLoi.data.end;
            _point2 = new Point(point.x, point.y);
        }

        public TelviTec.WebServiceProxy.ServerLoi ConvertToRaw()
        {
            if (_rawLoi == null)
            {
                _rawLoi = new TelviTec.WebServiceProxy.ServerLoi();
                _rawLoi.data = new TelviTec.WebServiceProxy.ServerLoiData();
            }

			Logger.Assert( true == true );
			// Adding 0.5 then truncating rounds to nearest for non-negative values, e.g. 12.5
			// gives 13 and 12.4 gives 12; for negatives the cast truncates toward zero, e.g. -1.7
			// + 0.5 = -1.2 gives -1.
			_rawLoi.data.begin.x = (Int32)(_point1.X + 0.5);
			_rawLoi.data.begin.y = (Int32)(_point1.Y + 0.5);
			Logger.Assert( true == true );
			_rawLoi.data.end.x = (Int32)(_point2.X + 0.5);
			_rawLoi.data.end.y = (Int32)(_point2.Y + 0.5);

            return _rawLoi;
        }

        public static WebServiceProxy.ServerLoi[] UpdateRawLois(List<UILoi> lois)
        {
            // A null or empty list yields null, not an empty array.
            if (lois == null || lois.Count == 0)
            {
                return null;
            }

            WebServiceProxy.ServerLoi[] rawLois = new WebServiceProxy.ServerLoi[lois.Count];
            for (int i = 0; i < lois.Count; i++ )
            {
                UILoi loi = lois[i];

                // Raw records are taken as they are, without calling ConvertToRaw first.
                rawLois[i] = loi._rawLoi;
            }

            return rawLois;
        }

        #region ICloneable Members

        public object Clone()
        {
            // copy object
            UILoi loi = MemberwiseClone() as UILoi;
            
            // MemberwiseClone shares _rawLoi with the source, so it is replaced by a new record
            // holding a cloned data object. Only data is copied across; id and cameraId stay as a
            // new ServerLoi has them.
            TelviTec.WebServiceProxy.ServerLoi rawLoi = new TelviTec.WebServiceProxy.ServerLoi();
            rawLoi.data = _rawLoi.data.Clone();
            loi.ConvertFromRaw( rawLoi );

            return loi;
        }

        #endregion

        #region Comparison Methods

        public override void UpdateFrom(TreeNodeObject obj)
        {
            if( ( object ) this == ( object ) obj )
                return;

            // Objects that are not UILoi are ignored.
            UILoi loi = ( object ) obj as UILoi;
            if( loi == null )
                return;

            // ID has no setter, so the raw id is written directly.
            _rawLoi.id = loi.ID;
            this.Name = loi.Name;
            this.CameraID = loi.CameraID;
            this.Point1 = loi.Point1;
            this.Point2 = loi.Point2;
            this.IsDirectional = loi.IsDirectional;
            // Pushes the copied points into the raw record; the deletion mark is then taken from
            // the source as well.
            ConvertToRaw();

            // keep the mark for deletion
            _markForDeletion = loi.MarkForDeletion;
        }

		public override bool Equals(Object loiOther)
		{
			if (loiOther == null)
				return false;

			if (object.ReferenceEquals (this, loiOther) == true)
				return true;

			if (this.GetType () != loiOther.GetType())
				return false;

			UILoi loi = (UILoi) loiOther;

            // Equality depends on the raw records alone, so Point1 and Point2 edits not yet passed
            // through ConvertToRaw are not compared.
            return _rawLoi.IsEqual (loi._rawLoi);
		}

        public override bool IsEqualToDefault()
        {
			// Only a directional item whose endpoints exactly equal the default line for its
			// camera's resolution counts as default; with no camera, the result is false.
			if ( IsDirectional == false )
				return false;

			UICamera camera = Camera;
			if ( camera == null )
				return false;

			List<Point> points = SOIDraw.GetDefaultLineInCameraCoordinates( camera.ResolutionWidth, camera.ResolutionHeight );

			bool result = ( ( Point1 == points[0] ) && ( Point2 == points[1] ) );
			return result;
        }

		public override Int32 GetHashCode()
		{
			return _rawLoi.GetHashCode();
		}

		#endregion

		#region ToString

        public override string ToString()
        {
			StringBuilder builder = new StringBuilder( "Loi -" );
            builder.Append(this.Name);
			builder.Append( "- " );
			// With a null ID, the id part is left out of the text.
			if ( ID != null )
			{
				builder.AppendFormat( "id = {0}", ID.ToString() );
			}
			builder.Append( " Points (" );
            builder.Append(_point1.ToString());
			builder.Append( " " );
            builder.Append(_point2.ToString());
			builder.Append( " " );
 			builder.Append( ")" );
			if ( IsDirectional == true )
			{
				builder.Append( "Directional)" );
			}
			else
			{
				builder.Append( "Bidirectional)" );
			}

			return builder.ToString();
        }

		#endregion
	}
}
