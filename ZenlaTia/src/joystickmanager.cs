/*
 * Wraps a natively allocated JoystickController behind one lazily created shared instance, and
 * turns raw joystick readings into axis values and a direction code for subscribers.
 * ProcessJoyInfo centers each axis on 32767, zeroes small X and Y deflections, updates the static
 * stationary flag and raises EventJoystickPosition. Adding a handler sets evt_c_joystickposition,
 * and removing the last handler resets it. Dispose destructs and frees the native controller once.
 */
using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;

namespace ZenlaTia
{
    public class JoystickManager : IDisposable
    {
        /// <summary>
        /// True after construction, and after any reading whose trimmed X and Y are both zero.
        /// </summary>
        public static bool IsJoystickStationary;
        private static JoystickManager _instance = null;
        /// <summary>
        /// Owned by this object; null after Dispose or if Module1.@new returned null.
        /// </summary>
        unsafe private JoystickController* m_pJC = null;

        unsafe public JoystickManager()
        {
            // If constructing the controller throws, the raw block is freed and the exception
            // rethrown, so nothing leaks.
            JoystickController* pJc =
                (JoystickController*) (Module1.@new (1));
            try
            {
                m_pJC = (pJc != null) ?
                    Module1.ConstructJoystickController (pJc) : null;
            }
            catch
            {
                Module1.delete (pJc);
                throw;
            }
            IsJoystickStationary = true;
        }
        /// <summary>
        /// Nulling the pointer makes a second call do nothing instead of freeing twice.
        /// </summary>
        unsafe private void Dispose_nopublish ()
        {
            if (m_pJC != null)
            {
                Module1.DestructJoystickController (m_pJC);
                Module1.delete (m_pJC);
                m_pJC = null;
            }
        }
        /// <summary>
        /// Later reads return the same object, even after it has been disposed.
        /// </summary>
        public static JoystickManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new JoystickManager ();
                return _instance;
            }
        }
        unsafe public void ProcessJoyInfo(joyinfoex_tag* pJoyInfo)
        {
            // Maps the raw reading to roughly -1..1, e.g. 0 gives -1.0, 32767 gives 0 and 65535
            // gives about 1.00003.
            double x = (double) ((int) pJoyInfo->dwXpos - 32767) / 32767;
            double y = (double) ((int) pJoyInfo->dwYpos - 32767) / 32767;
            double z = (double) ((int) pJoyInfo->dwZpos - 32767) / 32767;

            // Trim stationary position
            if (-0.2 < x && x < 0.2) x = 0;
            if (-0.2 < y && y < 0.2) y = 0;

            // Z is never trimmed and does not affect the stationary flag.
            if (x == 0 && y == 0)
                IsJoystickStationary = true;
            else
                IsJoystickStationary = false;

            uint directionCode = 0;
            // Direction is read only when dwButtonNumber is nonzero; the first mask that matches
            // wins, and 0 means no direction.
            if (pJoyInfo->dwButtonNumber != 0)
            {
                uint direction = pJoyInfo->dwButtons;
                if ((direction & Module1.JOY_POVFORWARD) != 0) directionCode = 1; // N
                else if ((direction & Module1.JOY_POVBACKWARD) != 0) directionCode = 2; // S
                else if ((direction & Module1.JOY_POVRIGHT) != 0) directionCode = 3; // E
                else if ((direction & Module1.JOY_POVLEFT) != 0) directionCode = 4; // W
                else if ((direction & Module1.JOY_POVFORWARDLEFT) != 0) directionCode = 5;
                else if ((direction & Module1.JOY_POVFORWARDRIGHT) != 0) directionCode = 6;
                else if ((direction & Module1.JOY_POVBACKWARDLEFT) != 0) directionCode = 7;
                else if ((direction & Module1.JOY_POVBACKWARDRIGHT) != 0) directionCode = 8;
            }

            // With no subscribers the reading is computed but not reported.
            if (m_joystickPosition != null)
                m_joystickPosition ((int) directionCode, x, y, z);
        }
        public event GenericEventHandler<int, double, double, double> EventJoystickPosition
        {
            add
            {
                // Every add sets the native event, even when handlers already exist.
                m_joystickPosition = (GenericEventHandler<int, double, double, double>)
                    Delegate.Combine (m_joystickPosition, value);
                unsafe
                {
                    Module1.SetEvent (Module1.evt_c_joystickposition);
                }
            }
            remove
            {
                m_joystickPosition = (GenericEventHandler<int, double, double, double>)
                    Delegate.Remove (m_joystickPosition, value);
                unsafe
                {
                    // The event stays set while any handler remains.
                    if (m_joystickPosition == null)
                        Module1.ResetEvent (Module1.evt_c_joystickposition);
                }
            }
        }
        private GenericEventHandler<int, double, double, double> m_joystickPosition = null;

        /// <summary>
        /// With disposing false nothing is freed.
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
            if (disposing)
                Dispose_nopublish ();
        }

        #region IDisposable Members

        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }
        #endregion

    }
}
