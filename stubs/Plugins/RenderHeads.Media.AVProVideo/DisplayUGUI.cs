// Stand-in for AVPro Video's DisplayUGUI (RenderHeads.Media.AVProVideo): the UI graphic that shows the video of its
// media player; draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
        [SerializeField] private MediaPlayer _mediaPlayer;

        public MediaPlayer CurrentMediaPlayer
        {
            get { return _mediaPlayer; }
            set { _mediaPlayer = value; }
        }

        /// <summary>The texture shown: the media player's current frame, null before it has one.</summary>
        public Texture mainTexture
        {
            get { return _mediaPlayer != null ? _mediaPlayer.TextureProducer.GetTexture() : null; }
        }
    }
}
