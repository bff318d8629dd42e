using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The value types of camera settings, as ServerTypedNamedValue.type carries them.
    /// </summary>
    public static class SettingType
    {
        public const int String = ServerNamedValueTypes.STRING;
        public const int Integer = ServerNamedValueTypes.INTEGER;
        public const int Bool = ServerNamedValueTypes.BOOLEAN;
    }

    /// <summary>
    /// Names of settings that exist once per input, output or channel: the setting's name, '#',
    /// then the suffix (e.g. "Alarm.Input.Name#1").
    /// </summary>
    public static class SuffixedName
    {
        public const string SEPARATOR = "#";

        /// <summary>
        /// name with suffix; without a suffix, the prefix that a suffix is later added to.
        /// </summary>
        public static string Make(string name, string suffix = null)
        {
            string prefix = name.EndsWith(SEPARATOR) ? name : name + SEPARATOR;
            return suffix == null ? prefix : prefix + suffix;
        }

        public static bool Is(string name)
        {
            return name != null && name.Contains(SEPARATOR);
        }
    }
}
