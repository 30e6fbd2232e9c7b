/*
 * Plays the VideoPlayer on this object on a loop into a RenderTexture, which a RawImage on the
 * same object shows. Playback starts whenever the component is enabled and stops when it is
 * disabled. The texture is static, so every instance draws into one shared texture sized from the
 * first player's video.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class LoadingBricks : MonoBehaviour
{
    private VideoPlayer _videoPlayer;
    private static RenderTexture _bricksTexture;

    void Start()
    {
        _videoPlayer = GetComponent<VideoPlayer>();
        Init();
    }

    void Update()
    {
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so on the first enable the player is fetched and set up
        // here, and Start then calls Init again.
        if(_videoPlayer == null)
        {
            _videoPlayer = GetComponent<VideoPlayer>();
            Init();
        }
        StartCoroutine(PlayVideo());
    }

    IEnumerator PlayVideo()
    {
        if(!_videoPlayer.isPrepared)
        {
            _videoPlayer.Prepare();
            while(!_videoPlayer.isPrepared)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        _videoPlayer.Play();
    }

    private void OnDisable()
    {
        _videoPlayer.Stop();
    }

    private void Init()
    {
        if (_bricksTexture == null)
            _bricksTexture = new RenderTexture((int)_videoPlayer.width, (int)_videoPlayer.height, 24, RenderTextureFormat.ARGB32);

        if (!_bricksTexture.IsCreated())
            _bricksTexture.Create();

        _videoPlayer.targetTexture = _bricksTexture;
        _videoPlayer.GetComponent<RawImage>().texture = _bricksTexture;
        // Removing the handler before adding it keeps a single subscription when Init runs twice.
        _videoPlayer.loopPointReached -= VideoLoopPointReached;
        _videoPlayer.loopPointReached += VideoLoopPointReached;
        _videoPlayer.Prepare();
    }

    void VideoLoopPointReached(VideoPlayer source)
    {
        _videoPlayer.Play();
    }
}
