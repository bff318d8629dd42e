/*
 * Wraps the sensor part of an alarm rule: a source object id, an alarm-input usage value and a
 * list of alarm input ids. It is read from a ServerRuleSensor, copied from another RawSensor,
 * compared with IsEqual and turned back into a ServerRuleSensor by CreateServerRuleSensor.
 */
using System.Collections.Generic;
using System.Linq;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class RawSensor
    {
        private ServerViqID _soiId;
        private int _alarmInputUsage;
        private List<int> _alarmInputs;

        public RawSensor()
        {
	        _alarmInputs = new List<int>();
        }
        
		public RawSensor(ServerRuleSensor sensor) : this()
        {
            _soiId = sensor.soiId;
            _alarmInputUsage = sensor.alarmInputUsage;
	        // Input ids are read only when the usage value is non-zero; with zero the list stays
	        // empty even if the server sent ids.
	        if (_alarmInputUsage != 0)
	        {
		        if (sensor.alarmInputIds != null && sensor.alarmInputIds.Length > 0)
		        {
			        foreach (var input in sensor.alarmInputIds)
			        {
				        _alarmInputs.Add(input);
			        }
		        }
		        else
		        {
					// With usage set but no ids, a camera found by the source id for which
					// IsVersion("3.7.0", "") is false gets input 1 added; if no camera is found
					// the list stays empty.
					UICamera camera = UICamera.FindCameraByObjectId(_soiId);
			        if (camera != null && !camera.IsVersion("3.7.0", ""))
			        {
				        _alarmInputs.Add(1);
			        }
		        }
	        }
        }

		public RawSensor(RawSensor sensor)
		{
			_alarmInputs = new List<int>();

			// A null source yields an empty list with default id and usage; inputs are copied one
			// by one so the two sensors never share a list.
			if (sensor != null)
			{
				_soiId = sensor._soiId;
				_alarmInputUsage = sensor._alarmInputUsage;
				foreach (var input in sensor._alarmInputs)
				{
					_alarmInputs.Add(input);
				}
			}
		}

	    public ServerRuleSensor CreateServerRuleSensor()
	    {
		    ServerRuleSensor newSensor = new ServerRuleSensor();
			newSensor.soiId = SoiId;
		    newSensor.alarmInputUsage = AlarmInputUsage;
			if (_alarmInputs != null)
			{
				newSensor.alarmInputIds = new int[_alarmInputs.Count];
				for (int i = 0; i < _alarmInputs.Count; i++ )
				{
					newSensor.alarmInputIds[i] = _alarmInputs[i];
				}
		}
			return newSensor;
	    }

	    public bool IsEqual(RawSensor other)
	    {
		    if (other == null)
		    {
			    return false;
		    }

		    if (_soiId != other._soiId || _alarmInputUsage != other._alarmInputUsage)
		    {
			    return false;
		    }

		    // Inputs are compared only when usage is non-zero, and order matters: [1, 2] and [2,
		    // 1] count as different.
		    if (_alarmInputUsage != 0 && !AreSameInputs(_alarmInputs, other._alarmInputs))
		    {
			    return false;
		    }

		    return true;
	    }

	    private static bool AreSameInputs(List<int> first, List<int> second)
	    {
		    if (first == second)
		    {
			    return true;
		    }

		    if (first == null || second == null)
		    {
			    return false;
		    }

		    return first.SequenceEqual(second);
	    }
        
        public ServerViqID SoiId
        {
            get { return _soiId; }
            set { _soiId = value; }
        }

        public int AlarmInputUsage
        {
            get { return _alarmInputUsage; }
            set { _alarmInputUsage = value; }
        }

        public List<int> AlarmInputs
        {
            get { return _alarmInputs; }
            set { _alarmInputs = value; }
        }
    }
}
