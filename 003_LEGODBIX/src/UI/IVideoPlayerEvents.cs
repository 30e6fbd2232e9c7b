namespace LEGO.DBIX.UI
{
    /// <summary>
	/// Events that the VideoPlayerBase Object sends.
	/// </summary>
	public interface IVideoPlayerEvents
    {
        // The video is ready to play.
        void OnVideoReadyToPlay();

        // The video metadata is ready.
        void OnVideoMetaDataReady();

        // The video Stalled.
        void OnVideoStalled();

        // Called when video stalling has been cleared.
        void OnVideoUnstalled();

        // The video has played until the end.
        void OnVideoFinishedPlaying();

        // The video encountered an error of type VideoPlayerBase.Error.
        void OnVideoError(VideoPlayerBase.Error err);
    }
}
