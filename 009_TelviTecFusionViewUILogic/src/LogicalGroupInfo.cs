using System.Collections.Generic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class LogicalGroupInfo
    {
    }
}
