/*
 * Concrete provider that forwards every settings operation to the web service wrapper with the
 * bound Camera.
 */
using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{

    public class WebServiceSettingsProvider : CameraSettingsProvider
    {
        public WebServiceSettingsProvider(UICamera camera)
            : base(camera)
        {
        }
        
        public override ServerTypedNamedValue[] GetCameraSettings(String[] settingNames)
        {
            return _wsw.GetCameraSettings(Camera, settingNames);
        }

        public override void SetCameraSettings(ServerTypedNamedValue[] values, Dictionary<String, String> allWorkingSettings)
        {
            // Sends only the changed values; allWorkingSettings is not used.
            _wsw.SetCameraSettings(Camera, values);
        }

        public override void SaveCameraSettings()
        {
            _wsw.SaveCameraSettings(Camera);
        }

        public override void SaveCameraImagerSettings() {
            _wsw.SaveCameraImagerSettings(Camera);
        }
    }
}
