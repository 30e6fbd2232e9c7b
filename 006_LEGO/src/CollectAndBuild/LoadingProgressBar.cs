/*
 * Drives a segmented loading bar. Each frame it reads a progress fraction, taken either from a
 * FileDownloader or from the width of one RectTransform relative to another, and lights that many
 * pieces plus one, with the front piece pulsing. Progress state is reset on every enable, which
 * also subscribes to the remote data service's network error event; disabling unsubscribes.
 * Nothing updates while the container is inactive.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

namespace LEGO.CollectAndBuild
{
    public class LoadingProgressBar : MonoBehaviour
    {
        public GameObject progressBarContainer;
        public Image[] progressPieces;
        public RectTransform progressInputImage;
        public RectTransform referenceInputImage;
        float lastProgress = 0;
        float lastProgressChangeTime = 0;
        int progressIndex = -1;
        public GameObject gameScreenObj;
        float noProgressErrorTriggerSec = 5.0f;
        float refreshScreenNoConnectionTimer = 15.0f;
        bool connectionError = false;
        public FileDownloader fileDownloader;

        public void OnEnable()
        {
            progressBarContainer.SetActive(true);
            // A computed index is always at least 1, so -1 guarantees that the first reading below
            // 1 lights the pieces.
            progressIndex = -1;
            // -1 means no progress has been seen since enabling; SetProgress replaces it with the
            // current time on its first call.
            lastProgressChangeTime = -1;
            lastProgress = -1;
            connectionError = false;
            RDS.RemoteDataService.Instance.onNetworkConnectionError += NetworkConnectionError;
        }

        public void OnDisable()
        {
            RDS.RemoteDataService.Instance.onNetworkConnectionError -= NetworkConnectionError;
        }

        void Update()
        {
            if (!progressBarContainer.activeSelf)
            {
                return;
            }

            // A FileDownloader takes priority over the two-image width ratio when both are
            // assigned.
            if (fileDownloader != null)
            {
                SetProgress(fileDownloader.DownloadProgress);
            }
            else if (progressInputImage != null && referenceInputImage != null)
            {
                // This is the ratio of the two widths; for example, 300 against 600 gives 0.5.
                float progress = progressInputImage.rect.width / referenceInputImage.rect.width;
                SetProgress(progress);
            }
        }

        void SetProgress(float progress)
        {
            progress = Mathf.Clamp(progress, 0, 1);
            int pieces = progressPieces.Length;
            // With 10 pieces, progress 0 gives 1 and 0.45 gives 5. TurnOnPieces and FlashPiece
            // then take 4 as a count and as an index, lighting pieces 0 to 3 and pulsing piece 4.
            int progressPieceIndex = ((int)(progress * pieces)) + 1; //we want to have at least one piece on load
            if (progress >= 1)
            {
                // Reaching 1 only re-enables multi-touch; the pieces keep their last state.
                Input.multiTouchEnabled = true;
            }
            else
            {
                float timeNow = Time.realtimeSinceStartup;
                if (lastProgressChangeTime < 0)
                {
                    lastProgressChangeTime = timeNow;
                }

                // Pieces are rebuilt only when the index changes, which restarts the pulse on the
                // new front piece.
                if (progressIndex != progressPieceIndex)
                {
                    lastProgressChangeTime = timeNow;
                    progressIndex = progressPieceIndex;
                    TurnOnPieces(progressPieceIndex-1);
                    FlashPiece(progressPieceIndex-1);
                }

                // A MEDIUM rendering performance profile is requested on every call while progress
                // is below 1.
                OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.MEDIUM, 1.0f);

                lastProgressChangeTime = timeNow;
                lastProgress = progress;
            }
        }

        void TurnOnPieces(int count)
        {
            // Every piece's running tween is killed and its colour is reset to the same opaque
            // value, so no old fade survives. Only pieces with an index below count stay enabled.
            for (int i = 0; i < progressPieces.Length; ++i)
            {
                progressPieces[i].enabled = i < count ? true : false;
                progressPieces[i].DOKill();
                progressPieces[i].color = new Color32(252, 217, 1, 255);
            }
        }

        void FlashPiece(int index)
        {
            // Ignores out-of-range indices, such as index 0 when the piece array is empty.
            if (index < 0 || index >= progressPieces.Length)
            {
                return;
            }
            progressPieces[index].enabled = true;
            // Fades alpha to 0.1 over 0.3 s and back, looping until TurnOnPieces kills the tween.
            progressPieces[index].DOFade(0.1f, 0.3f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).Play();
        }

        void NetworkConnectionError()
        {
            // Only records the error; OnEnable clears the flag again.
            connectionError = true;
        }
    }
}
