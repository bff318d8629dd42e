namespace TelviTec.FusionView.UILogic

{
    using System;
#pragma warning disable 1591
    [System.Xml.Serialization.XmlType("Setting")]
    public class CameraSetting : IComparable<CameraSetting>
    {

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer to rebuild the setting from the admin
        /// file.
        /// </summary>
        public CameraSetting()
        {
        }

        public CameraSetting(string name, string value)
        {
            Name = name;
            Value = value;
        }

        private string _name; // Setting Name
        private string _value; // setting Value

        /// <summary>
        /// A string containing the Name of the Setting.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }


        /// <summary>
        /// A string containing the value of the Setting.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public int CompareTo(CameraSetting other)
        {
            // Orders settings by Name alone, so two settings with the same Name compare as equal
            // whatever their values. Throws if this Name is null or if other is null.
            return (Name.CompareTo(other.Name));
        }
    }

    /// <summary>
    /// Used for serializing camera settings.  Adds a "Type" field for more precise casting when
    /// deserializing.
    /// </summary>
    [System.Xml.Serialization.XmlType("SettingDefinition")]
    public class TypedCameraSetting : CameraSetting
    {
        public TypedCameraSetting()
        {
        }

        public TypedCameraSetting(string name, int type, string value) :
            base(name, value)
        {
            // The assert only reports a type outside 0 to 4; the value is still stored unchanged.
            Utilities.Logger.Assert(type >= 0 && type <= 4);
            Type = type;
        }
        private int _type; // Setting Format/Type
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
    }
#pragma warning restore 1591
}
