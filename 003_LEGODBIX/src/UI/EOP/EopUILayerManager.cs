/*
 * Owns the overlay elements drawn over the EOP view and keeps them aligned with the camera. Init
 * must run first: it stores the cameras and the canvas, takes the sibling factory and subscribes
 * to two messages. CreateUIElements rebuilds the element list for a set of brick groups.
 * LateUpdate projects element anchors again while the rendering camera is dirty, and Scale
 * animates element size between the bounds set by SetStartEndScale. Fullscreen and small events
 * and the two messages switch on-demand rendering depending on whether an alignment indicator
 * exists.
 */
using System;
using System.Collections.Generic;
using LEGO.DBIX.AlignmentElements;
using LEGO.DBIX.ConflictingElements;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using TMPro;
using UnityEngine;
using static LEGO.DBIX.UI.EOP.EopUIElementFactory;
using Type = LEGO.DBIX.UI.EOP.EopUIElementFactory.Type;

namespace LEGO.DBIX.UI.EOP
{
    public class EopUILayerManager : MonoBehaviour, IDbixMessageReceiver
    {
        public EopUIElementFactory ElementFactory { get; private set; }
        /// <summary>
        /// Each entry pairs a spawned object with its world anchor; entries are structs, so changes
        /// must be written back by index.
        /// </summary>
        private List<EopUIElement> _uiElementsList = new List<EopUIElement>();
        /// <summary>
        /// Bounds of the scale animation; both stay 0 until SetStartEndScale is called.
        /// </summary>
        private float _startScale;
        private float _endScale;
        private EopRenderingCamera _eopRenderingCamera;
        private Camera _eopCamera;
        private Canvas _eopCanvas;

        public void Init(EopRenderingCamera eopRenderingCamera, EopCamera eopCamera, Canvas eopCanvas)
        {
            _eopRenderingCamera = eopRenderingCamera;
            _eopCamera = eopCamera.GetComponent<Camera>();
            _eopCanvas = eopCanvas;
            ElementFactory = GetComponent<EopUIElementFactory>();
            DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSB_EOP_BRICK_FINISHED_ROTATING);
            DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED);
        }

        /// <summary>
        /// Linear scan that returns true as soon as it finds one alignment indicator in the list.
        /// </summary>
        public bool HasAlignmentIndicator()
        {
            for (int i = 0; i < _uiElementsList.Count; i++)
            {
                if (_uiElementsList[i].type == Type.AlignmentIndicator)
                {
                    return true;
                }
            }

            return false;
        }

        void OnEnable()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent += EnableRefreshEOP;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += DisableRefreshEOP;
        }

        void OnDisable()
        {
            // The check skips unsubscribing when EopManager is not available, as can happen during
            // teardown.
            if (DbixApplication.Instance.DbixUI.EopManager)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent -= EnableRefreshEOP;
                DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= DisableRefreshEOP;
            }
        }

        void OnDestroy()
        {
            DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSB_EOP_BRICK_FINISHED_ROTATING);
            DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED);
        }
        
        private void EnableRefreshEOP()
        {
            // Fullscreen stops the step camera's coroutine and calls StartOnDemandRendering with
            // false only when an alignment indicator is present; without one nothing changes.
            if (HasAlignmentIndicator())
            {
                DbixApplication.Instance.StepCamera.GetComponent<DbixRenderingCamera>().DisableODRCoroutine();
                OnDemandRenderingController.Instance.StartOnDemandRendering(false);
            }
        }
        
        private void DisableRefreshEOP()
        {
            // Going small calls it with true whether or not any indicators exist.
            OnDemandRenderingController.Instance.StartOnDemandRendering(true);
        }
        public void CreateUIElements(List<EopBrickGroup> brickGroups)
        {
            // Old elements are destroyed first, so calling this again replaces the overlay instead
            // of adding to it.
            ClearUIElements();
            foreach (EopBrickGroup brickGroup in brickGroups)
            {
                // Each group always gets a counter, then, in this order, a conflict indicator, a
                // sticker number and an alignment indicator when their checks pass.
                var element = ElementFactory.Create(brickGroup, Type.BrickCounter, _eopCamera, _eopCanvas);
                _uiElementsList.Add(element);

                if (DbixApplication.Instance.DbixAppConfig.EnableConflictingElements && ConflictingElementsController.Instance.HasConflictingBricks(brickGroup.Brick.SceneBrick.Brick))
                {
                    element = ElementFactory.Create(brickGroup, Type.ConflictIndicator, _eopCamera, _eopCanvas);
                    _uiElementsList.Add(element);
                }

                if (brickGroup.Brick.IsStickerBrick)
                {
                    element = ElementFactory.Create(brickGroup, Type.StickerNumber, _eopCamera, _eopCanvas);
                    _uiElementsList.Add(element);
                }
                
                if (DbixApplication.Instance.DbixAppConfig.EnableEOPAlignmentElements && AlignmentElementsController.Instance.HasAlignmentConflictingBricks(brickGroup.Brick.SceneBrick.Brick))
                {
                    element = ElementFactory.Create(brickGroup, Type.AlignmentIndicator, _eopCamera, _eopCanvas);
                    _uiElementsList.Add(element);
                }
            }
            // Alignment indicators are lined up on one row: the highest viewport y among them is
            // found first, then each one's anchor is moved up to it. With anchors at viewport y
            // 0.4 and 0.6, both end at 0.6. With no indicators both loops do nothing.
            float highestYPosition = float.MinValue;
            for (int i = 0; i < _uiElementsList.Count; i++)
            {
                if (_uiElementsList[i].type == Type.AlignmentIndicator)
                {
                    Vector3 viewportPoint = _eopCamera.WorldToViewportPoint(_uiElementsList[i].position);

                    if (highestYPosition < viewportPoint.y)
                    {
                        highestYPosition = viewportPoint.y;
                    }
                }
            }

            for (int i = 0; i < _uiElementsList.Count; i++)
            {
                if (_uiElementsList[i].type == Type.AlignmentIndicator)
                {
                    EopUIElement element = _uiElementsList[i];
                    Vector3 elementScreenPoint = _eopCamera.WorldToViewportPoint(element.position);

                    float difference = highestYPosition - elementScreenPoint.y;

                    // x and depth are kept so only the height changes; the new anchor takes effect
                    // when UpdateEopUIElementLocalPosition next runs in LateUpdate.
                    Vector3 newElementWorldPoint = _eopCamera.ViewportToWorldPoint(new Vector3(elementScreenPoint.x, elementScreenPoint.y + difference, elementScreenPoint.z));

                    EopUIElement newElement = new EopUIElement()
                    {
                        gameObject = element.gameObject,
                        position = newElementWorldPoint,
                        type = element.type
                    };

                    // The struct copy must be stored back, or the list keeps the old anchor.
                    _uiElementsList[i] = newElement;
                }
            }
        }
        
        public void ClearUIElements()
        {
            for (int i = 0; i < _uiElementsList.Count; i++)
            {
                // Unity's Destroy is deferred to the end of the frame, while the list is emptied
                // at once.
                Destroy(_uiElementsList[i].gameObject);
            }
            _uiElementsList.Clear();
        }

        public void Scale(float progress)
        {
            // Progress 0 gives the start scale and 1 the end; start 0.5, end 1 and progress 0.5
            // give 0.75. Lerp clamps progress to 0..1.
            var scale = Mathf.Lerp(_startScale, _endScale, progress);
            var scaleVector = Vector3.one * scale;
            for (int i = 0; i < _uiElementsList.Count; i++)
            {
                if (_uiElementsList[i].type == Type.StickerNumber)
                {
                    Rect eopCanvasRect = _eopCanvas.pixelRect;
                    
                    // Game crashes randomly at app startup when "NaNs are not allowed", caused by size containing NaN values due to eopCanvasRect containing 0
                    if (eopCanvasRect.width > 0 && eopCanvasRect.height > 0)
                    {
                        EopStickerNumber eopStickerNumber = _uiElementsList[i].gameObject.GetComponent<EopStickerNumber>();
                        Bounds b = eopStickerNumber.Brick.GetBounds();
                        Vector3 viewportMin = _eopCamera.WorldToViewportPoint(b.min);
                        Vector3 viewportMax = _eopCamera.WorldToViewportPoint(b.max);
                        // Sticker frames are resized to the bounds' projected span instead of
                        // being scaled, so only the number and peel corner take the scale.
                        Vector2 uiImageSize = new Vector2(eopCanvasRect.size.x * (viewportMax.x - viewportMin.x), eopCanvasRect.size.y * (viewportMax.y - viewportMin.y));

                        // A NaN projection would put NaN into the frame size, so the resize and
                        // the scale are both skipped for that element.
                        if (!float.IsNaN(viewportMin.x) && !float.IsNaN(viewportMax.x))
                        {
                            eopStickerNumber.SetStickerFrameSize(uiImageSize);
                            eopStickerNumber.SetScale(scaleVector);
                        }
                    }
                }
                else
                {
                    // Every other element type scales as a whole.
                    _uiElementsList[i].gameObject.transform.localScale = scaleVector;
                }
            }
        }

        public void SetStartEndScale(float start, float end)
        {
            this._startScale = start;
            this._endScale = end;
        }
        
        void LateUpdate()
        {
            // Repositioning happens only while the rendering camera reports dirty; otherwise
            // elements stay where they were last put.
            if (_eopRenderingCamera.IsDirty())
            {
                for (int i = 0; i < _uiElementsList.Count; i++)
                {
                    // Inactive elements are not moved; they catch up only if shown again while the
                    // camera is still dirty.
                    if (_uiElementsList[i].gameObject.activeSelf)
                    {
                        UpdateEopUIElementLocalPosition(_uiElementsList[i]);
                    }
                }
            }
        }

        private void UpdateEopUIElementLocalPosition(EopUIElement element)
        {
            Rect eopCanvasRect = _eopCanvas.pixelRect;
            Vector3 eopPosition = _eopCamera.WorldToViewportPoint(element.position);

            GameObject gameObject = element.gameObject;
            
            // A NaN projection leaves the element at its previous position.
            if (!eopPosition.IsNaN())
            {
                // Position the created element for the EOP view position calculated above, taking into account the 2d uiImage anchor point is at the center
                gameObject.transform.localPosition = new Vector3(eopCanvasRect.size.x * eopPosition.x - eopCanvasRect.size.x * 0.5f,
                    eopCanvasRect.size.y * eopPosition.y - eopCanvasRect.size.y * 0.5f, 0);
            }
        }

        public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
        {
            // Either message has the same effect: with an alignment indicator present, the EOP
            // camera is marked dirty and StartOnDemandRendering gets false.
            if (message == DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED ||
                message == DbixMessages.MessageType.MSB_EOP_BRICK_FINISHED_ROTATING)
            {
                Debug.Log("transition finished or brick finished rotating:" + message.ToString());
                if (HasAlignmentIndicator())
                {
                    _eopCamera.GetComponent<RenderingCamera>().SetDirty(true);
                    OnDemandRenderingController.Instance.StartOnDemandRendering(false);
                }
            }
        }

        public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            throw new NotImplementedException();
        }

        public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            throw new NotImplementedException();
        }
    }
}
