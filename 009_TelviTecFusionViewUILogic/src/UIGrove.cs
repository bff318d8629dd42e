using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Owns the camera tree shown in the camera explorer.
    /// </summary>
    public class UIGrove
    {
        private static UIGrove _me;
        public static UIGrove GetInstance() { if (_me == null) _me = new UIGrove(); return _me; }
    }
}
