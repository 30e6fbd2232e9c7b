/*
 * Instantiates the overlay elements of the EOP view under one parent and places them on the EOP
 * canvas. Create picks a prefab and a world anchor point from the brick group by element type,
 * fills the element's data, projects the anchor through the EOP camera to viewport coordinates,
 * and sets a canvas-centred local position. The returned struct keeps the world anchor so
 * EopUILayerManager can reposition the element when the camera changes.
 */
using LEGO.DBIX.AlignmentElements;
using LEGO.DBIX.ConflictingElements;
using LEGO.ModelSDK.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI.EOP
{
    public class EopUIElementFactory : MonoBehaviour
    {
        public struct EopUIElement
        {
            /// <summary>
            /// World-space anchor point, projected again through the EOP camera on every
            /// reposition.
            /// </summary>
            public Vector3 position;
            public GameObject gameObject;
            public Type type;
        }

        [SerializeField]
        private GameObject counterText2DPrefab;

        [SerializeField]
        private GameObject conflictButtonPrefab;

        [SerializeField]
        private GameObject stickerNumberPrefab;

        [SerializeField]
        private GameObject alignmentIndicatorPrefab;

        [SerializeField]
        private Transform parent;

        public EopUIElement Create(EopBrickGroup brickGroup, Type elementType, Camera eopCamera, Canvas eopCanvas)
        {
            EopUIElement uiElement = new EopUIElement
            {
                type = elementType
            };
            // Despite its name this holds a world point; it is converted to viewport space after
            // the switch.
            Vector3 viewportPoint = Vector3.zero;
            GameObject gameObject = null;
            Rect eopCanvasRect = eopCanvas.pixelRect;
            switch (elementType)
            {
                case Type.BrickCounter:
                    gameObject = Instantiate(counterText2DPrefab, parent);
                    viewportPoint = brickGroup.Brick.Bounds.min;
                    gameObject.GetComponentInChildren<TextMeshProUGUI>(true).text = $"x{brickGroup.Brick.Count}";
                    break;
                case Type.ConflictIndicator:
                    gameObject = Instantiate(conflictButtonPrefab, parent);
                    viewportPoint = brickGroup.GetBounds().max;
                    // Record the conflicting brick data for the button handler to use
                    gameObject.GetComponent<ConflictingElementsButton>().SetPayloadData(brickGroup.Brick, eopCanvas);
                    break;
                case Type.AlignmentIndicator:
                    gameObject = Instantiate(alignmentIndicatorPrefab, parent);
                    // Left, top and far corner of the group's bounds.
                    viewportPoint = new Vector3(brickGroup.GetBounds().min.x, brickGroup.GetBounds().max.y, brickGroup.GetBounds().max.z);
                    // Record the AlignmentBrick data for the button handler to use
                    gameObject.GetComponent<AlignmentElementsButton>().SetPayloadData(brickGroup.Brick, eopCanvas);
                    break;
                case Type.StickerNumber:
                    gameObject = Instantiate(stickerNumberPrefab, parent);
                    EopStickerNumber eopStickerNumber = gameObject.GetComponent<EopStickerNumber>();
                    eopStickerNumber.SetStickerNumber((brickGroup.Brick.SceneBrick.Draft as StickerDraft)?.StickerNumber);
                    // CalculateBounds is called before GetBounds here, unlike in the other cases.
                    brickGroup.CalculateBounds();
                    Bounds b = brickGroup.GetBounds();
                    viewportPoint = b.center;
                    // Calculate the uiImage size in the UI canvas based on the EOP bounds
                    Vector3 viewportMin = eopCamera.WorldToViewportPoint(b.min);
                    Vector3 viewportMax = eopCamera.WorldToViewportPoint(b.max);
                    // The frame covers the bounds' projected span: a 2048 by 1536 canvas with a
                    // viewport span of 0.1 by 0.2 gives 204.8 by 307.2.
                    Vector2 uiImageSize = new Vector2(eopCanvasRect.size.x * (viewportMax.x - viewportMin.x), eopCanvasRect.size.y * (viewportMax.y - viewportMin.y));
                    eopStickerNumber.SetStickerFrameSize(uiImageSize);
                    eopStickerNumber.Brick = brickGroup;
                    break;
            }

            // Each Type value has a case above; any other value leaves gameObject null, and the
            // GetComponent call below throws.
            Vector3 eopPosition = eopCamera.WorldToViewportPoint(viewportPoint);

            // Position the created element for the EOP view position calculated above, taking into account the 2d uiImage anchor point is at the center
            gameObject.GetComponent<RectTransform>().localPosition = new Vector3(eopCanvasRect.size.x * eopPosition.x - eopCanvasRect.size.x * 0.5f, eopCanvasRect.size.y * eopPosition.y - eopCanvasRect.size.y * 0.5f, 0);

            uiElement.position = viewportPoint;
            uiElement.gameObject = gameObject;
            return uiElement;
        }

        public Rect GetBrickCountUiTextRect()
        {
            // Counter UI text prefab should always haver the same dimensions
            return ((RectTransform)counterText2DPrefab.transform).rect;
        }

        public Rect GetStickerNumberUiTextRect()
        {
            // Sticker number UI image prefab should always have the same dimensions as its child background image
            return stickerNumberPrefab.GetComponent<EopStickerNumber>().NumberBackgroundTransform.rect;
        }

        public enum Type
        {
            BrickCounter=0,
            ConflictIndicator=1,
            StickerNumber=2,
            AlignmentIndicator=3
        }
    }
}
