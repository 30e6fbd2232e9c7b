// Stand-in for AVPro Video's DisplayUGUI (RenderHeads.Media.AVProVideo): the UI graphic that shows the video; draws nothing.
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
    }
}
