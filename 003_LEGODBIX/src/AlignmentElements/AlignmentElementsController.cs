using System.Collections.Generic;
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX.AlignmentElements
{
    /// <summary>
    /// Keeps the alignment markers of the EOP view, the unit the rulers measure in, and the
    /// measuring panel a marker opens.
    /// </summary>
    public class AlignmentElementsController : MonoBehaviour
    {
        public static AlignmentElementsController Instance { get; private set; }

        [SerializeField] private AlignmentLayoutElement layoutElement = null;
        [SerializeField] private AlignmentIndicatorsAnimationController indicatorsAnimationController = null;

        /// <summary>
        /// The unit the rulers measure in; changing it while the panel is open redraws the ruler and the length
        /// bubble in the new unit at once.
        /// </summary>
        public AlignmentLayoutElement.MetricUnits CurrentMetricUnits
        {
            get { return _metricUnits; }
            set
            {
                _metricUnits = value;
                if (layoutElement != null && layoutElement.gameObject.activeInHierarchy)
                {
                    StopAllCoroutines();
                    layoutElement.InstantShowAllAnimatedElements();
                    DrawRuler(false);
                }
            }
        }

        private readonly List<AlignmentElementsButton> _alignmentIndicators = new List<AlignmentElementsButton>();
        private AlignmentLayoutElement.MetricUnits _metricUnits = AlignmentLayoutElement.MetricUnits.Centimeters;
        private float _legoLength;
        private Sprite _brickSprite;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// True when the parts list names other parts of the same kind as this one.
        /// </summary>
        public bool HasAlignmentConflictingBricks(Brick brick)
        {
            var model = DbixApplication.Instance.AlignmentElements;
            var bricks = model?.GetAlignmentConflictingBricks(DbixApplication.Instance.SkuDraft.SkuId, brick);
            return bricks != null && bricks.Count > 0;
        }

        public void Register(AlignmentElementsButton button)
        {
            // The EOP manager exists once a marker does, so the first marker hooks the close event.
            if (_alignmentIndicators.Count == 0)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += EopSmallCallback;
            }

            _alignmentIndicators.Add(button);
            button.RemoveAllListeners();
            button.AddListener(() => Open(button));
            if (indicatorsAnimationController != null)
            {
                indicatorsAnimationController.UpdateIndicatorsList(_alignmentIndicators);
            }
        }

        public void Unregister(AlignmentElementsButton button)
        {
            _alignmentIndicators.Remove(button);
            button.RemoveAllListeners();
            if (_alignmentIndicators.Count == 0 && DbixApplication.Instance.DbixUI && DbixApplication.Instance.DbixUI.EopManager)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= EopSmallCallback;
            }
        }

        private void Open(AlignmentElementsButton button)
        {
            var alignmentBrick = DbixApplication.Instance.AlignmentElements.GetAlignmentConflictBrick(button.EopBrick.SceneBrick.Brick);
            _legoLength = alignmentBrick.LegoBrickLength;
            layoutElement.gameObject.SetActive(true);
            layoutElement.SetLegoLength(alignmentBrick.LegoBrickLength.ToString());
            TakeBrickSnapshot(button.EopBrick.SceneBrick);
            DrawRuler(true);
            StartCoroutine(layoutElement.ShowAlignmentElements());
        }

        /// <summary>
        /// The length bubble in the current unit, placed after the brick, and the ruler under the brick; with
        /// initialSetup the ruler's pieces wait for the reveal to fade them in.
        /// </summary>
        private void DrawRuler(bool initialSetup)
        {
            layoutElement.SetBrickBubbleTextSize(_legoLength);
            layoutElement.PositionBrickBubble();
            layoutElement.SetupRuler(_legoLength, initialSetup);
        }

        /// <summary>
        /// Photographs the brick as the parts panel shows it (same orthographic size) and hands the brick's part of
        /// the picture to the panel's brick image, whose width the ruler then measures as the brick's length.
        /// </summary>
        private void TakeBrickSnapshot(SceneBrick sceneBrick)
        {
            Camera eopCamera = DbixApplication.Instance.DbixUI.EopManager.EopCamera.Camera;
            Rect brickInViewport = new Rect(0f, 0f, 1f, 1f);
            float orthographicMultiplier = 1f;

            // The brick is moved to the snapshot layers for the picture, then back to the panel's.
            var layers = new Dictionary<Renderer, int>();
            foreach (Renderer r in sceneBrick.Renderers)
            {
                layers[r] = r.gameObject.layer;
                r.gameObject.layer = (int)RenderingManager.SNAPSHOT_LAYER;
            }
            foreach (Renderer r in sceneBrick.TransparentRendererList)
            {
                layers[r] = r.gameObject.layer;
                r.gameObject.layer = (int)RenderingManager.SNAPSHOT_TRANSPARENT_LAYER;
            }

            ScreenshotCamera.Instance.SetBehaviour(new AlignmentElementsScreenshotBehaviour());
            RenderTexture snapshot = ScreenshotCamera.Instance.TakeSnapshot(eopCamera.transform, sceneBrick.transform, LEGO.Base.DeviceUtils.GetAspectRatio(),
                new RenderingCamera.BackgroundData { overlayColor = new Color(1f, 1f, 1f, 0f) }, () =>
                {
                    Camera snapshotCamera = ScreenshotCamera.Instance.GetCamera();
                    sceneBrick.CalculateVerticesBounds();
                    brickInViewport = CameraTricks.BoundsToViewPortBounds(sceneBrick.GetBrickBounds(), snapshotCamera);
                    orthographicMultiplier = snapshotCamera.orthographicSize / eopCamera.orthographicSize;
                });
            foreach (var pair in layers)
            {
                pair.Key.gameObject.layer = pair.Value;
            }

            // The brick's rectangle of the picture, in pixels, kept inside the picture.
            float x = Mathf.Clamp(brickInViewport.x * snapshot.width, 0f, snapshot.width - 1f);
            float y = Mathf.Clamp(brickInViewport.y * snapshot.height, 0f, snapshot.height - 1f);
            var imageInfo = new Rect(x, y, Mathf.Clamp(brickInViewport.width * snapshot.width, 1f, snapshot.width - x), Mathf.Clamp(brickInViewport.height * snapshot.height, 1f, snapshot.height - y));

            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = snapshot;
            var picture = new Texture2D((int)imageInfo.width, (int)imageInfo.height);
            picture.ReadPixels(imageInfo, 0, 0);
            picture.Apply();
            RenderTexture.active = previous;
            snapshot.Release();

            if (_brickSprite != null)
            {
                Destroy(_brickSprite.texture);
                Destroy(_brickSprite);
            }
            _brickSprite = Sprite.Create(picture, new Rect(0f, 0f, picture.width, picture.height), new Vector2(0.5f, 0.5f));
            layoutElement.GetBrickImage().Setup(_brickSprite, imageInfo, orthographicMultiplier, _legoLength);
        }

        /// <summary>
        /// Closing the fullscreen EOP closes the panel and tells the player that the markers are
        /// closing.
        /// </summary>
        private void EopSmallCallback()
        {
            StopAllCoroutines();
            if (layoutElement != null)
            {
                layoutElement.gameObject.SetActive(false);
            }
            DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP);
        }
    }
}
