/*
 * Looks up localised text by key in the assembly's embedded string resources and can fill
 * placeholders in that text. Every Format overload gets its template through Get and passes it to
 * string.Format with one to five arguments. A FormatException becomes a trace line and an error
 * message naming the key.
 */
using System;
using System.Resources;
namespace TelviTec.FusionView.Resources
{
    public static class UIText
    {
        /// <summary>
        /// Created once for the whole type; reads the resource set named
        /// TelviTec.FusionView.Resources.Strings from the assembly that contains UIText.
        /// </summary>
        private static ResourceManager _resourceManager =
            new ResourceManager("TelviTec.FusionView.Resources.Strings", typeof(UIText).Assembly);

        /// <summary>
        /// Retreives a string from the resource data
        /// </summary>
        /// <param name="key">The key of the resource</param>
        /// <returns>A string of localised text</returns>
        public static string Get(string key)
        {
            string ret = "";
            // A null key is treated as an empty one, so GetString, which rejects null names, is
            // never given null.
            if (key == null)
                key = "";
            if (_resourceManager != null)
            {
                ret = _resourceManager.GetString(key);
                // A key with no entry is returned as it is, so Get("Foo") with no Foo resource
                // yields "Foo"; the result is never null.
                if (ret == null)
                    ret = key;
            }
            else
            {
                // Reached only when the field is null; the returned text still names the key.
                ret = string.Format("Failed to get resources for '{0}'", key);
            }

            return ret;
        }

        /// <summary>
        /// Returns formatted text
        /// </summary>
        /// <param name="key">the key/name of the resource</param>
        /// <param name="param">paramter to put into the string</param>
        /// <returns>Formatted string</returns>
        public static string Format(string key, object param)
        {
            try
            {
                // A missing key comes back as itself and is then used as the format string, e.g.
                // key "Open {0}" with param "a.txt" gives "Open a.txt".
                string _resource = Get(key);
                return string.Format(_resource, param);
            }
            catch (FormatException exception)
            {
                // A template that asks for more arguments than were given, e.g. "{0} of {1}" with
                // one param, throws at string.Format. The message goes to trace listeners and the
                // caller gets this error text instead of an exception.
                System.Diagnostics.Trace.WriteLine(exception.Message);
                return string.Format("Error formatting text for '{0}'. ", key);
            }
        }
        /// <summary>
        /// Returns formatted text
        /// </summary>
        /// <param name="key">the key/name of the resource</param>
        /// <param name="param">paramter(1) to put into the string</param>
        /// <param name="param2">paramter(2) to put into the string</param> 
        /// <returns>Formatted string</returns>
        public static string Format(string key, object param, object param2)
        {
            // Same lookup-then-format steps as the one-argument overload, with two arguments.
            try
            {
                string _resource = Get(key);
                return string.Format(_resource, param, param2);
            }
            catch (FormatException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
                return string.Format("Error formatting text for '{0}'. ", key);
            }
        }

        public static string Format(string key, object param, object param2, object param3)
        {
            try
            {
                string _resource = Get(key);
                return string.Format(_resource, param, param2, param3);
            }
            catch (FormatException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
                return string.Format("Error formatting text for '{0}'. ", key);
            }
        }
        public static string Format(string key, object param, object param2, object param3, object param4)
        {
            try
            {
                string _resource = Get(key);
                return string.Format(_resource, param, param2, param3, param4);
            }
            catch (FormatException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
                return string.Format("Error formatting text for '{0}'. ", key);
            }
        }

        /// <summary>
        /// Same pattern with five arguments; exceptions other than FormatException are not caught
        /// and reach the caller.
        /// </summary>
        public static string Format(string key, object param, object param2, object param3, object param4, object param5)
        {
            try
            {
                string _resource = Get(key);
                return string.Format(_resource, param, param2, param3, param4, param5);
            }
            catch (FormatException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
                return string.Format("Error formatting text for '{0}'. ", key);
            }
        }
    }
}
