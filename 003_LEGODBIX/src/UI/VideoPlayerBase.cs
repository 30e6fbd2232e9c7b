using UnityEngine;
using UnityEngine.UI;

using LEGO.DBIX.Model;
using static LEGO.DBIX.Model.Submodel.Path;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Base for video players; every operation does nothing here and is meant to be overridden.
    /// </summary>
    public class VideoPlayerBase : MonoBehaviour, IVideoPlayerEvents
    {
        public enum FileLocation
        {
            AbsolutePathOrURL = 0,                  // Default. String is an absolute path on the file system (should start with file://) or a URL (starting with http - only certain implementations can play URLs)
            RelativeToProjectFolder,                // String is a path to the file relative to the unity project folder      
            RelativeToStreamingAssetsFolder,        // String is a path to a file relative to the unity Streaming Assets folder
            RelativeToDataFolder,                   // String is a path to a file relative to the unity game data folder
            RelativeToPersistentDataFolder,         // String is a path to a file relative to the unity persistent data folder
        }

        /// <summary>
        /// Codes spaced by hundreds; None is 0.
        /// </summary>
        public enum Error
        {
            None,
            LoadFailed = 100,
            DecodeFailed = 200,
            Unknown = 300,
        }

        /// <summary>
        /// Static, so one value is shared by every player instance.
        /// </summary>
        public static bool PLAY_STREAM = true;

        public virtual void LoadVideo(VideoPlayerDataInfo videoData)
        {
        }

        /// <summary>
        /// The string is read according to fileLocation, absolute path or URL by default.
        /// </summary>
        public virtual void LoadVideo(string videoURL, FileLocation fileLocation = FileLocation.AbsolutePathOrURL)
        {
        }

        public virtual void Play()
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void Stop()
        {
        }

        public virtual void Close()
        {
        }

        /// <summary>
        /// Base reports not muted and not playing.
        /// </summary>
        protected virtual bool IsMuted()
        {
            return false;
        }

        protected virtual bool IsPlaying()
        {
            return false;
        }
        
        #region Browser IVideoPlayerEvents Implementation

        /// <summary>
        /// Event hooks are empty so subclasses override only those they need.
        /// </summary>
        public virtual void OnVideoReadyToPlay() { }

        public virtual void OnVideoMetaDataReady() { }

        public virtual void OnVideoStalled () {}

        public virtual void OnVideoUnstalled () {}

        public virtual void OnVideoFinishedPlaying(){}

        public virtual void OnVideoError(Error err) { }

        #endregion
    }
}
