/*
 * Pairs a video server unit with four channel slots indexed by channel number; every slot starts
 * null until a channel is filed there.
 */
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class UIRialtoFamily
    {
        public UIRialtoFamily(UIUnit videoServer)
        {
            VideoServer = videoServer;
            Channel = new UIUnit[4];
        }

        public UIUnit VideoServer;
        public UIUnit[] Channel;
    }
}
