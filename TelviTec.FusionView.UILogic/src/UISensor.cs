/*
 * Pairs a RawSensor with the UISoi it refers to, resolving the UISoi through the shared
 * DataManager. A sensor can come from a rule (which also supplies the name), from a raw sensor, or
 * from a UISoi, in which case a new RawSensor pointing at that UISoi is created with alarm input
 * off. The alarm-input properties read and write through to the RawSensor. When resolution fails,
 * no sensor is kept, and those properties log or return defaults.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
	public class UISensor
	{
		public UISensor(UIRule rule)
		{
			_ruleName = rule.Name;
			init(rule.Sensor);
		}

		public UISensor(RawSensor sensor)
		{
			init(sensor);
		}

		public UISensor(UISoi soi)
		{
			init(soi);
		}

		public UISoi Soi
		{
			get { return _soi; }
		}

		public RawSensor Sensor
		{
			get { return _sensor; }
		}

		public string RuleName
		{
			get { return _ruleName; }
		}

		public bool AlarmInputRequired
		{
			get
			{
				if (_sensor != null)
				{
					// Only 1 counts as required; any other stored value reads as false.
					return _sensor.AlarmInputUsage == 1;
				}
				else
				{
					Logger.Fail("Invalid sensor");
				}
				return false;
			}
			set
			{
				if (_sensor != null)
				{
					// Stores true as 1 and false as 0.
					_sensor.AlarmInputUsage = value ? 1 : 0;
				}
				else
				{
					Logger.Fail("Invalid sensor");
				}
			}
		}

		public List<int> AlarmInputs
		{
			get {
                if (_sensor != null)
                {
                    return _sensor.AlarmInputs;
                }
                // Without a sensor the getter returns null, and the setter ignores assignments
                // without logging.
                return null;
            }
			set
			{
				if (_sensor != null)
				{
					_sensor.AlarmInputs = value;
				}
			}
		}

		public bool AlarmInputAlways
		{
			// Kept only in this wrapper and never written to the RawSensor.
			set { _alarmInputAlways = value; }
			get { return _alarmInputAlways; }
		}

		#region Private Members

		private void init(RawSensor sensor)
		{
			_soi = null;

			if (sensor != null)
			{
				_soi = _dm.FindSoi(sensor.SoiId);
			}

			// If the lookup fails and objectId is "-1", the camera's full-field-of-view UISoi is
			// found or created instead.
			if ((_soi == null) && (sensor != null) && (sensor.SoiId.objectId == "-1"))
			{
				UICamera cam = _dm.FindCameraForSoi(sensor.SoiId);
				if (cam != null)
				{
					_soi = cam.FindOrCreateFullFieldOfView();
				}
			}

			if (_soi == null)
			{
				Logger.Fail("Invalid sensor!!");
				// Returning here leaves _sensor null.
				return;
			}

			_sensor = sensor;
		}

		private void init(UISoi soi)
		{
			_soi = null;

			if (soi != null)
			{
				// A full-field-of-view UISoi is kept as passed; any other is replaced by the
				// instance DataManager holds for its ID.
				if (soi.IsCameraFullFieldOfView)
				{
					_soi = soi;
				}
				else
				{
					_soi = _dm.FindSoi(soi.ID);
				}
			}

			if (_soi == null)
			{
				Logger.Fail("Invalid SOI!!");
				return;
			}

			_ruleName = "";

			_sensor = new RawSensor();
			_sensor.SoiId = Soi.ID;
			// Goes through the property setter, which now sees the new _sensor and stores 0.
			AlarmInputRequired = false;
		}

		private UISoi _soi;
		private RawSensor _sensor;
		private string _ruleName;
		private bool _alarmInputAlways;
		/// <summary>
		/// Field initializers run before constructor bodies, so init can use _dm.
		/// </summary>
		private DataManager _dm = DataManager.GetInstance();

		#endregion Private Members
	}
}
