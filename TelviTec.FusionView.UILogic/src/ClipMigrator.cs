using System.IO;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Works out where the clips are: the deep layout (camera\yyyy\mm\dd\clip) that the client
    /// writes, or the old flat one (camera\clip) that older versions left behind. With flat clips
    /// present, ClipManager also looks for a clip in the old place.
    /// </summary>
    internal static class ClipMigrator
    {
        public static void Initialize()
        {
            string clipRoot = Config.GetInstance().GetClipFolder();
            if (!Directory.Exists(clipRoot))
            {
                return;
            }
            foreach (string cameraFolder in Directory.GetDirectories(clipRoot))
            {
                if (Directory.GetFiles(cameraFolder).Length > 0)
                {
                    ClipManager.ClipFolderHasDeepStructure = false;
                    return;
                }
            }
        }
    }
}
