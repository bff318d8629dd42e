/*
 * Carries one PTZ command as a camera identifier, a command type, an optional integer parameter
 * array and a flag. It gives the command a readable text form and compares commands by value
 * through == and !=, matching only when camera, type, flag and every integer parameter agree.
 */
using System;
using System.Net.NetworkInformation;

using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

using WinDebug = System.Diagnostics.Debug;

namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// Defines PTZ command state
    /// </summary>
    class PtzCommand
    {
        public ServerViqID CameraID;
        public PtzCommandType CmdType;
        /// <summary>
        /// When null, ToString prints the flag in its place, and == treats it as different from any
        /// array, even an empty one.
        /// </summary>
        public int[] IntParams;
        public Boolean BoolParam;

        public PtzCommand(ServerViqID cameraID, PtzCommandType cmdType, int[] intParams, Boolean boolParam)
        {
            CameraID = cameraID;
            CmdType = cmdType;
            IntParams = intParams;
            BoolParam = boolParam;
        }

        /// <summary>
        /// Returns a string representation of this class
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For parameters {3, 5} this yields "<camera>, <type>(3, 5)"; with a null array it
            // yields "<camera>, <type>(True)" or "(False)".
            string description = String.Format("{0}, {1}(", CameraID, CmdType);
            if (IntParams != null)
            {
                for (int i = 0; i < IntParams.Length; ++i)
                {
                    // Puts a separator before every element except the first.
                    if (i != 0)
                        description += ", ";
                    description += IntParams[i].ToString();
                }
            }
            else
            {
                description += BoolParam.ToString();
            }
            description += ")";
            return description;
        }

        /// <summary>
        /// Compares two commands
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Boolean operator ==(PtzCommand a, PtzCommand b)
        {
            // Reference checks are used so that testing for null does not call this operator
            // again. Two nulls match, but a single null does not.
            if (Object.ReferenceEquals(a, null))
            {
                if (Object.ReferenceEquals(b, null))
                    return true;
                else
                    return false;
            }
            else if (Object.ReferenceEquals(b, null))
            {
                return false;
            }
            
            // Make sure these are the same command
            if (a.CameraID != b.CameraID || a.CmdType != b.CmdType || a.BoolParam != b.BoolParam)
                return false;

            // If either array is null, the result is true only when both are null.
            if (a.IntParams == null  ||  b.IntParams == null)
                return (a.IntParams == null && b.IntParams == null);

            // Make sure all int parameters are the same
            if (a.IntParams.Length != b.IntParams.Length)
                return false;
            // The lengths are already known to be equal, so indexing b stays in range.
            for (int i = 0; i < a.IntParams.Length; ++i)
            {
                if (a.IntParams[i] != b.IntParams[i])
                    return false;
            }

            return true;
        }

        public static Boolean operator !=(PtzCommand a, PtzCommand b)
        {
            // Defined as the negation of == so that the two operators cannot disagree.
            return !(a == b);
        }

        // This silences a compiler warning
        public override int GetHashCode()
        {
            // Returns the base object hash, not one built from the fields compared by ==.
            return base.GetHashCode();
        }

        // This silences a compiler warning
        public override bool Equals(object obj)
        {
            // Uses the base object comparison rather than the field comparison done by ==.
            return base.Equals(obj);
        }
    }
}
