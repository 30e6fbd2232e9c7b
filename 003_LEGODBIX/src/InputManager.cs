/*
 * Turns TouchKit touch gestures into events tagged with the screen zone where they happened, and
 * keeps per-zone lock counts that gate both those zones and the UI raycasts. Init builds two
 * rectangles, a restricted area above a bottom UI band and the full screen, and registers one
 * recognizer per gesture kind against them. Each recognizer callback maps the touch position to a
 * Zone through the registered InputZone cameras, which are sorted by depth, and skips zones that
 * are locked. Continuous gestures share _currentGestureStartZone, so later callbacks reuse the
 * zone where the gesture began. Only the fullscreen pan end, fullscreen pinch end and any-touch
 * exit handlers clear that field. Awake must run before AddInputZone, and Init before any gesture
 * is reported.
 */
using LEGO.DBIX.UI;

using System;
using System.Collections.Generic;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    /// <summary>
    /// Gesture Inputs.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to run Awake; later instances leave it unchanged, and Dispose
        /// sets it back to null.
        /// </summary>
        public static InputManager Instance { get; private set; }

        /// <summary>
        /// Passed to both one-finger pan recognizers as their recognition threshold.
        /// </summary>
        [SerializeField, Range(0, 1)] private float swipeDistance = 0.1f;
        /// <summary>
        /// Passed to both two-finger pan recognizers as their recognition threshold.
        /// </summary>
        [SerializeField, Range(0, 1)] private float panDistance = 0.1f;
        /// <summary>
        /// Used as minimumScaleDistanceToRecognize on both pinch recognizers.
        /// </summary>
        [SerializeField, Range(0, 1)] private float pinchDistance = 0.25f;
        /// <summary>
        /// Only its canvas group's local Y scale is read, in Init, to scale the bottom band height
        /// when the restricted area is built.
        /// </summary>
        [SerializeField] private CanvasGroupSO restrictedAreaCanvas;
        /// <summary>
        /// Each entry's blocksRaycasts is turned off while MAIN has a lock count above zero;
        /// entries with no canvas group are skipped.
        /// </summary>
        [FormerlySerializedAs("uiCanvasGroup"),SerializeField] private CanvasGroupSO[] mainZoneCanvasGroups;
        /// <summary>
        /// Each entry's blocksRaycasts follows the PREVNEXT lock state; entries with no canvas
        /// group are skipped.
        /// </summary>
        [SerializeField] private CanvasGroupSO[] prevNextZoneCanvasGroups;
        /// <summary>
        /// Both EOP groups are set together from the EOP lock state and are not null-checked, so
        /// they must be assigned before LockZones or UnlockZones runs.
        /// </summary>
        [SerializeField] private CanvasGroup eopCanvasGroup;
        [SerializeField] private CanvasGroup eopBackgroundCanvasGroup;
        /// <summary>
        /// Every group here follows the ALIGNMENT lock state, with no null check per entry.
        /// </summary>
        [SerializeField]List<CanvasGroup> alignmentCanvasGroups = new List<CanvasGroup>();
    
        /// <summary>
        /// The swipe and pan deltas reported by these events are the recognizer's deltaTranslation
        /// divided by the screen DPI read in Init.
        /// </summary>
        public delegate void SwipeGestureRecognizedHandler(Zone zone, Vector3 delta);
        public event SwipeGestureRecognizedHandler SwipeGestureRecognized;

        public delegate void FullscreenSwipeGestureRecognizedHandler(Zone zone, Vector3 delta);
        public event FullscreenSwipeGestureRecognizedHandler FullscreenSwipeGestureRecognized;

        public delegate void PanGestureRecognizedHandler(Zone zone, Vector2 delta);
        public event PanGestureRecognizedHandler PanGestureRecognized;

        public delegate void FullscreenPanGestureRecognizedHandler(Zone zone, Vector2 delta);
        public event FullscreenPanGestureRecognizedHandler FullscreenPanGestureRecognized;

        public delegate void FullscreenPanGestureEndedHandler(Zone zone);
        public event FullscreenPanGestureEndedHandler FullscreenPanGestureEnded;

        /// <summary>
        /// The restricted-area pinch reports deltaScale multiplied by 0.25 along with the touch
        /// position; the fullscreen pinch reports the raw deltaScale and no position.
        /// </summary>
        public delegate void PinchGestureRecognizedHandler(Zone zone, float delta, Vector2 position);
        public event PinchGestureRecognizedHandler PinchGestureRecognized;

        public delegate void FullscreenPinchGestureRecognizedHandler(Zone zone, float delta);
        public event FullscreenPinchGestureRecognizedHandler FullscreenPinchGestureRecognized;

        public delegate void FullscreenPinchGestureEndedHandler(Zone zone);
        public event FullscreenPinchGestureEndedHandler FullscreenPinchGestureEnded;

        public delegate void AnyTouchEnterRecognizedHandler(Zone zone, Vector2 position);
        public event AnyTouchEnterRecognizedHandler AnyTouchEnterRecognized;

        public delegate void AnyTouchExitRecognizedHandler(Zone zone, Vector2 position);
        public event AnyTouchExitRecognizedHandler AnyTouchExitRecognized;

        public delegate void TapRecognizedHandler(Zone zone, Vector2 position);
        public event TapRecognizedHandler TapRecognized;

        public delegate void DoubleTapRecognizedHandler(Zone zone, Vector2 position);
        public event DoubleTapRecognizedHandler DoubleTapRecognized;
    
        public delegate void LongPressRecognizedHandler(Zone zone, Vector2 position);
        public event LongPressRecognizedHandler LongPressRecognized;
    
        /// <summary>
        /// Raised at the start of LockZones with the zones that were asked for, before any count
        /// changes, so handlers see the request and not the resulting lock state.
        /// </summary>
        public delegate void LockInputHandler(Zone zone);
        public event LockInputHandler OnLockInput;

        /// <summary>
        /// The recognizers come in restricted-area and fullscreen pairs. They are kept only so
        /// Dispose can drop them, because the callbacks receive the recognizer itself.
        /// </summary>
        private TKPanRecognizer _swipeRecognizer;
        private TKPanRecognizer _panRecognizer;
        private TKPinchRecognizer _pinchRecognizer;
        private TKAnyTouchRecognizer _anyTouchRecognizer;
        private TKTapRecognizer _tapRecognizer;
        private TKTapRecognizer _doubleTapRecognizer;
        private TKPanRecognizer _panFullRecognizer;
        private TKPinchRecognizer _pinchFullRecognizer;
        private TKPanRecognizer _fullScreenSwipeRecognizer;
        private TKLongPressRecognizer _longPressRecognizer;

        /// <summary>
        /// Holds the zone a continuous gesture started in. NONE means the next recognized callback
        /// resolves the zone again from the live touch position.
        /// </summary>
        private Zone _currentGestureStartZone = Zone.NONE;
        /// <summary>
        /// Read once in Init and used to divide every pan and swipe delta, which keeps deltas
        /// comparable across screen densities.
        /// </summary>
        private float _screenDpi;
        /// <summary>
        /// Holds a nested lock count per single-bit zone. Each LockZones call adds one and each
        /// UnlockZones call removes one, so a zone stays locked until every lock on it is released.
        /// </summary>
        public Dictionary<Zone,int> LockedZones = new Dictionary<Zone, int>()
        {
            {Zone.EOP,0},
            {Zone.MAIN,0},
            {Zone.PREVNEXT,0},
            {Zone.ALIGNMENT,0}
        };
        
        /// <summary>
        /// Rebuilt on every read by ORing each zone whose count is above zero. For example, MAIN=2,
        /// EOP=0, PREVNEXT=1 and ALIGNMENT=0 give MAIN|PREVNEXT, which is 5.
        /// </summary>
        public Zone LockedZone
        {
            get
            {
                Zone allZones = Zone.NONE;
                foreach (KeyValuePair<Zone, int> element in LockedZones)
                {
                    if (element.Value > 0)
                    {
                        allZones |= element.Key;
                    }
                }

                return allZones;
            }
        }
        public CanvasGroupSO[] CanvasGroupsMainZone => mainZoneCanvasGroups;

        /// <summary>
        /// Kept sorted by camera depth, highest first, so GetInputCameraZone picks the front-most
        /// camera whose pixel rect holds the touch.
        /// </summary>
        private List<InputZone> _camerasList;
        /// <summary>
        /// Left unassigned when Init finds no DbixApplication UI, and the restricted recognizers
        /// and gizmo then use that value as it stands.
        /// </summary>
        private TKRect _inputRestrictedArea;
        private TKRect _inputFullscreenArea;
        
        /// <summary>
        /// Each zone is a distinct bit so that zones can be combined in one value; ALL is 15.
        /// </summary>
        [Flags] public enum Zone
        {
            NONE = 0,
            MAIN = 1 << 0,
            EOP = 1 << 1,
            PREVNEXT = 1 << 2,
            ALIGNMENT = 1 << 3,
            ALL = MAIN | EOP | PREVNEXT | ALIGNMENT
        }

        /// <summary>
        /// Pairs a zone with the camera whose viewport defines it. Equals compares both members,
        /// and List.Contains and Remove use it through IEquatable, so the same pair is never added
        /// twice.
        /// </summary>
        public class InputZone : IEquatable<InputZone>
        {
            public Zone zone { get; private set; }
            public Camera camera { get; private set; }
            
            public InputZone(Zone z, Camera cam)
            {
                zone = z;
                camera = cam;
            }

            public bool Equals(InputZone other)
            {
                if (zone == other.zone && camera == other.camera)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Creates the camera list here, so AddInputZone called before this Awake would fail on a
        /// null list.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            _camerasList = new List<InputZone>();
        }

        /// <summary>
        /// Can be called again, because it first removes every TouchKit recognizer and then builds
        /// a fresh set. The screen size is captured now, so a later resolution change needs another
        /// Init.
        /// </summary>
        public void Init()
        {
            _inputFullscreenArea = new TKRect(0, 0, Screen.width, Screen.height);
            
            if (DbixApplication.Instance != null && DbixApplication.Instance.DbixUI != null)
            {
                // The band at the bottom of the screen is its height times the restricted canvas
                // scale plus its Y position; the restricted area starts above that band.
                float height = DbixApplication.Instance.DbixUI.BottomAreaSize.y;
                Vector2 position = DbixApplication.Instance.DbixUI.BottomAreaPosition;
        
                //Fix to get the scale of the RestrictedObject.
                float scale = restrictedAreaCanvas.canvasGroup.transform.localScale.y;

                // Height is the screen height minus the band, and the vertical midpoint lies
                // halfway between the band top and the screen top. For example, a 1080x1920 screen
                // with height 200, scale 1 and position.y 40 gives a band of 240, a height of 1680
                // and a midpoint Y of 1080, which covers 240 to 1920.
                _inputRestrictedArea = new TKRect(
                    Screen.width,
                    Screen.height - height * scale - position.y,
                    new Vector2(Screen.width * 0.5f, (Screen.height + height * scale + position.y) * 0.5f)
                );
            }

            _screenDpi = Utils.GetScreenDpi();
            // Clears recognizers from any earlier Init so the callbacks are not registered twice.
            TouchKit.removeAllGestureRecognizers();

            // A one-finger pan limited to the area above the bottom band is reported as a swipe.
            _swipeRecognizer = new TKPanRecognizer(swipeDistance)
            {
                boundaryFrame = _inputRestrictedArea,
                minimumNumberOfTouches = 1,
                maximumNumberOfTouches = 1
            };
            _swipeRecognizer.gestureRecognizedEvent += OnSwipeRecognized;
            TouchKit.addGestureRecognizer(_swipeRecognizer);

            // The same one-finger swipe over the whole screen, reported through the fullscreen
            // event.
            _fullScreenSwipeRecognizer = new TKPanRecognizer(swipeDistance)
            {
                boundaryFrame = _inputFullscreenArea,
                minimumNumberOfTouches = 1,
                maximumNumberOfTouches = 1
            };
            _fullScreenSwipeRecognizer.gestureRecognizedEvent += OnFullscreenSwipeRecognized;
            TouchKit.addGestureRecognizer(_fullScreenSwipeRecognizer);


            // A pan needs exactly two fingers, which separates it from the one-finger swipe
            // recognizers.
            _panRecognizer = new TKPanRecognizer(panDistance)
            {
                boundaryFrame = _inputRestrictedArea,
                minimumNumberOfTouches = 2,
                maximumNumberOfTouches = 2
            };
            _panRecognizer.gestureRecognizedEvent += OnPanRecognized;
            TouchKit.addGestureRecognizer(_panRecognizer);

            // Only the fullscreen two-finger pan also listens for gesture completion, which ends
            // the stored start zone.
            _panFullRecognizer = new TKPanRecognizer(panDistance)
            {
                boundaryFrame = _inputFullscreenArea,
                minimumNumberOfTouches = 2,
                maximumNumberOfTouches = 2
            };
            _panFullRecognizer.gestureRecognizedEvent += OnFullscreenPanRecognized;
            _panFullRecognizer.gestureCompleteEvent += OnFullscreenPanEnded;
            TouchKit.addGestureRecognizer(_panFullRecognizer);

            // Restricted-area pinch; it has no completion handler, so it does not clear the start
            // zone.
            _pinchRecognizer = new TKPinchRecognizer()
            {
                boundaryFrame = _inputRestrictedArea,
                minimumScaleDistanceToRecognize = pinchDistance
            };
            _pinchRecognizer.gestureRecognizedEvent += OnPinchRecognized;
            TouchKit.addGestureRecognizer(_pinchRecognizer);

            _pinchFullRecognizer = new TKPinchRecognizer()
            {
                boundaryFrame = _inputFullscreenArea,
                minimumScaleDistanceToRecognize = pinchDistance
            };
            _pinchFullRecognizer.gestureRecognizedEvent += OnFullscreenPinchRecognized;
            _pinchFullRecognizer.gestureCompleteEvent += OnFullscreenPinchEnded;
            TouchKit.addGestureRecognizer(_pinchFullRecognizer);

            // Watches touches entering and leaving the full screen. Its exit callback is one of
            // the places that clear the stored start zone.
            _anyTouchRecognizer = new TKAnyTouchRecognizer(_inputFullscreenArea);
            _anyTouchRecognizer.onEnteredEvent += OnAnyTouchEnterRecognized;
            _anyTouchRecognizer.onExitedEvent += OnAnyTouchExitRecognized;
            TouchKit.addGestureRecognizer(_anyTouchRecognizer);

            // Single taps are accepted anywhere on screen.
            _tapRecognizer = new TKTapRecognizer(0.25f, 0.25f)
            {
                boundaryFrame = _inputFullscreenArea,
                numberOfTapsRequired = 1,
                numberOfTouchesRequired = 1
            };
            _tapRecognizer.gestureRecognizedEvent += OnTapRecognized;
            TouchKit.addGestureRecognizer(_tapRecognizer);

            // Double taps count only inside the restricted area, so taps on the bottom band never
            // report a double tap.
            _doubleTapRecognizer = new TKTapRecognizer(0.5f, 0.2f)
            {
                boundaryFrame = _inputRestrictedArea,
                numberOfTapsRequired = 2,
                numberOfTouchesRequired = 1
            };
            _doubleTapRecognizer.gestureRecognizedEvent += OnDoubleTapRecognized;
            TouchKit.addGestureRecognizer(_doubleTapRecognizer);
            
            // A single finger held for at least one unit of minimumPressDuration anywhere on
            // screen.
            _longPressRecognizer = new TKLongPressRecognizer()
            {
                boundaryFrame = _inputFullscreenArea,
                minimumPressDuration = 1,
                requiredTouchesCount = 1
            };
            _longPressRecognizer.gestureRecognizedEvent += OnLongPressRecognized;
            TouchKit.addGestureRecognizer(_longPressRecognizer);
        }

        /// <summary>
        /// Clears every recognizer, subscriber, camera and the singleton. After this, AddInputZone
        /// and gesture resolution need a new Awake and Init.
        /// </summary>
        public void Dispose()
        {
            TouchKit.removeAllGestureRecognizers();
            
            SwipeGestureRecognized = null;
            FullscreenSwipeGestureRecognized = null;
            PanGestureRecognized = null;
            FullscreenPanGestureRecognized = null;
            FullscreenPanGestureEnded = null;
            PinchGestureRecognized = null;
            FullscreenPinchGestureRecognized = null;
            FullscreenPinchGestureEnded = null;
            AnyTouchEnterRecognized = null;
            AnyTouchExitRecognized = null;
            TapRecognized = null;
            DoubleTapRecognized = null;
            LongPressRecognized = null;
            OnLockInput = null;

            _swipeRecognizer = null;
            _panRecognizer = null;
            _pinchRecognizer = null;
            _anyTouchRecognizer = null;
            _tapRecognizer = null;
            _doubleTapRecognizer = null;
            _panFullRecognizer = null;
            _pinchFullRecognizer = null;
            _fullScreenSwipeRecognizer = null;
            _longPressRecognizer = null;

            _camerasList = null;

            Instance = null;
        }

        /// <summary>
        /// Ignores a zone/camera pair that is already present and re-sorts by depth, highest first,
        /// after each add. For example, depths 0, 2 and 1 end up ordered 2, 1, 0.
        /// </summary>
        public void AddInputZone(InputZone inputCamera)
        {
            if (!_camerasList.Contains(inputCamera))
            {
                _camerasList.Add(inputCamera);
                _camerasList.Sort((x, y) => y.camera.depth.CompareTo(x.camera.depth));
            }
        }

        /// <summary>
        /// Removing a pair that is not present does nothing. Otherwise the list is re-sorted by
        /// depth after the removal.
        /// </summary>
        public void RemoveInputZone(InputZone inputCamera)
        {
            if (_camerasList.Contains(inputCamera))
            {
                _camerasList.Remove(inputCamera);
                _camerasList.Sort((x, y) => y.camera.depth.CompareTo(x.camera.depth));
            }
        }

        /// <summary>
        /// Each zone flag in the argument raises its count by one, so LockZones(MAIN|EOP) called
        /// twice leaves both MAIN and EOP at 2 until two unlocks each. NONE still raises
        /// OnLockInput and refreshes the canvas groups.
        /// </summary>
        public void LockZones(Zone zone)
        {
            Debug.Log("InputManager - Lock zone: " + zone.ToString());
            OnLockInput?.Invoke(zone);

            if (zone.HasFlag(Zone.MAIN))
            {
                LockedZones[Zone.MAIN] ++;
            }
            if (zone.HasFlag(Zone.EOP))
            {
                LockedZones[Zone.EOP] ++;
            }            
            if (zone.HasFlag(Zone.PREVNEXT))
            {
                LockedZones[Zone.PREVNEXT] ++;
            }
            if (zone.HasFlag(Zone.ALIGNMENT))
            {
                LockedZones[Zone.ALIGNMENT] ++;
            }
            
            //Main Zone
            for (int i = 0; i < mainZoneCanvasGroups.Length; i++)
            {
                // Unity's object truthiness skips entries whose canvas group is unassigned or
                // destroyed.
                if(mainZoneCanvasGroups[i].canvasGroup)
                {
                    // Uses the combined LockedZone state rather than the argument, so a zone
                    // locked earlier stays blocked.
                    mainZoneCanvasGroups[i].canvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.MAIN);
                }
            }
            
            //Prev Next Zone
            for (int i = 0; i < prevNextZoneCanvasGroups.Length; i++)
            {
                if (prevNextZoneCanvasGroups[i].canvasGroup)
                {
                    prevNextZoneCanvasGroups[i].canvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.PREVNEXT);
                }
            }
            
            //EOP Zone
            eopCanvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.EOP);
            // The EOP background is blocked and unblocked together with the EOP canvas group.
            eopBackgroundCanvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.EOP);
            
            //Alignment Zone
            for (int i = 0; i < alignmentCanvasGroups.Count; i++)
            {
                // Every alignment group gets the same state taken from the ALIGNMENT lock.
                alignmentCanvasGroups[i].blocksRaycasts = !LockedZone.HasFlag(Zone.ALIGNMENT);
            }
        }

        /// <summary>
        /// Each zone flag lowers its count by one. A count that would drop below zero is logged and
        /// clamped to 0, so extra unlocks cannot build up credit against later locks.
        /// </summary>
        public void UnlockZones(Zone zone)
        {
            // NONE returns before logging or refreshing any canvas group.
            if (zone == Zone.NONE) return;

            Debug.Log("InputManager - Unlock zone: " + zone.ToString());
            if (zone.HasFlag(Zone.MAIN))
            {
                LockedZones[Zone.MAIN]--;
                // The clamp keeps the count at 0 or above, which is the range LockedZone relies on
                // when it tests for counts above zero.
                if (LockedZones[Zone.MAIN] < 0)
                {
                    Debug.LogWarning("InputManager - " + Zone.MAIN.ToString() + " is already unlocked");
                    LockedZones[Zone.MAIN] = 0;
                }
            }
            if (zone.HasFlag(Zone.EOP))
            {
                LockedZones[Zone.EOP] --;
                if (LockedZones[Zone.EOP] < 0)
                {
                    Debug.LogWarning("InputManager - " + Zone.EOP.ToString() + " is already unlocked");
                    LockedZones[Zone.EOP] = 0;
                }
            }
            if (zone.HasFlag(Zone.PREVNEXT))
            {
                LockedZones[Zone.PREVNEXT] --;
                if (LockedZones[Zone.PREVNEXT] < 0)
                {
                    Debug.LogWarning("InputManager - " + Zone.PREVNEXT.ToString() + " is already unlocked");
                    LockedZones[Zone.PREVNEXT] = 0;
                }
            }
            if (zone.HasFlag(Zone.ALIGNMENT))
            {
                LockedZones[Zone.ALIGNMENT] --;
                if (LockedZones[Zone.ALIGNMENT] < 0)
                {
                    Debug.LogWarning("InputManager - " + Zone.ALIGNMENT.ToString() + " is already unlocked");
                    LockedZones[Zone.ALIGNMENT] = 0;
                }
            }

            //Main Zone
            for (int i = 0; i < mainZoneCanvasGroups.Length; i++)
            {
                if(mainZoneCanvasGroups[i].canvasGroup)
                {
                    mainZoneCanvasGroups[i].canvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.MAIN);
                }
            }
            
            //Prev Next Zone
            for (int i = 0; i < prevNextZoneCanvasGroups.Length; i++)
            {
                if(prevNextZoneCanvasGroups[i].canvasGroup)
                {
                    prevNextZoneCanvasGroups[i].canvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.PREVNEXT);
                }
            }
            
            //EOP Zone
            eopCanvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.EOP);
            eopBackgroundCanvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.EOP);
            
            //Alignment Zone
            for (int j = 0; j < alignmentCanvasGroups.Count; j++)
            {
                alignmentCanvasGroups[j].blocksRaycasts = !LockedZone.HasFlag(Zone.ALIGNMENT);
            }
        }

        /// <summary>
        /// Walks the zone bits 1, 2, 4 and 8, stopping at 16, and calls UnlockZones once per
        /// outstanding lock. Every count ends at 0 and the canvas groups are refreshed, but
        /// OnLockInput is not raised.
        /// </summary>
        public void ResetAllLocks()
        {
            for (int i = (int)Zone.MAIN; i < ((int)Zone.ALIGNMENT) << 1; i = i<<1)
            {
                // The count is read before the inner loop because each UnlockZones call lowers it.
                int lockCount = LockedZones[(Zone)i];
                for (int j = 0; j < lockCount; j++)
                {
                    UnlockZones((Zone)i);
                }
            }
            Debug.Log("ResetAllLocks");
        }

        /// <summary>
        /// Turns the delta's angle into one of eight 45-degree sectors. The angle is mirrored, so a
        /// positive Y delta falls at 270 and maps to Up. For example, (1,1) gives 45, mirrored to
        /// 315, which is UpRight.
        /// </summary>
        public TKSwipeDirection DirectionFromDelta(Vector3 delta)
        {
            // Normalizing the 3D vector first keeps the X to Y ratio, so Atan2 returns the same
            // direction whatever the Z value is.
            Vector2 normalized = delta.normalized;
            float angle = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg;
            // Atan2 returns -180 to 180; adding 360 to negative values puts them in 0 to 360
            // before the mirror.
            if (angle < 0f) angle = 360 + angle;
            angle = 360 - angle;

            // The ranges share their edge values and the first match wins, so exactly 292.5
            // returns UpRight.
            if (angle >= 292.5f && angle <= 337.5f)
            {
                return TKSwipeDirection.UpRight;
            }

            if (angle >= 247.5f && angle <= 292.5f)
            {
                return TKSwipeDirection.Up;
            }
            else if (angle >= 202.5f && angle <= 247.5f)
            {
                return TKSwipeDirection.UpLeft;
            }
            else if (angle >= 157.5f && angle <= 202.5f)
            {
                return TKSwipeDirection.Left;
            }
            else if (angle >= 112.5f && angle <= 157.5f)
            {
                return TKSwipeDirection.DownLeft;
            }
            else if (angle >= 67.5f && angle <= 112.5f)
            {
                return TKSwipeDirection.Down;
            }
            else if (angle >= 22.5f && angle <= 67.5f)
            {
                return TKSwipeDirection.DownRight;
            }

            // Angles from 337.5 up to 360 and below 22.5 fall through to Right. A zero delta also
            // lands here, since Atan2(0,0) is 0 and mirrors to 360.
            return TKSwipeDirection.Right;
        }

        /// <summary>
        /// On the first recognized callback the zone is resolved from the touch and stored; later
        /// callbacks reuse it even if the finger moves into another zone. A NONE result is stored
        /// as NONE, so the next callback tries again.
        /// </summary>
        private void OnSwipeRecognized(TKPanRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());

            if (_currentGestureStartZone == Zone.NONE)
            {
                _currentGestureStartZone = currentInputZone;
            }
            else
            {
                currentInputZone = _currentGestureStartZone;
            }
            
            SwipeGestureRecognized?.Invoke(currentInputZone, gestureRecognizer.deltaTranslation / _screenDpi);
        }

        /// <summary>
        /// Shares _currentGestureStartZone with the restricted swipe, pan and pinch handlers, so
        /// whichever fires first fixes the zone for all of them.
        /// </summary>
        private void OnFullscreenSwipeRecognized(TKPanRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            
            if (_currentGestureStartZone == Zone.NONE)
            {
                _currentGestureStartZone = currentInputZone;
            }
            else
            {
                currentInputZone = _currentGestureStartZone;
            }
            
            FullscreenSwipeGestureRecognized?.Invoke(currentInputZone, gestureRecognizer.deltaTranslation / _screenDpi);
        }

        /// <summary>
        /// Two-finger pan handling, with the same first-callback zone capture as the swipe
        /// handlers.
        /// </summary>
        private void OnPanRecognized(TKPanRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());

            if (_currentGestureStartZone == Zone.NONE)
            {
                _currentGestureStartZone = currentInputZone;
            }
            else
            {
                currentInputZone = _currentGestureStartZone;
            }

            PanGestureRecognized?.Invoke(currentInputZone, gestureRecognizer.deltaTranslation / _screenDpi);
        }

        /// <summary>
        /// The fullscreen two-finger pan reports its delta in DPI-scaled units, the same as the
        /// restricted pan.
        /// </summary>
        private void OnFullscreenPanRecognized(TKPanRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            if (_currentGestureStartZone == Zone.NONE)
            {
                _currentGestureStartZone = currentInputZone;
            }
            else
            {
                currentInputZone = _currentGestureStartZone;
            }
            FullscreenPanGestureRecognized?.Invoke(currentInputZone, gestureRecognizer.deltaTranslation / _screenDpi);
        }
        
        /// <summary>
        /// Reports the stored start zone, which is NONE if no callback stored one, and then clears
        /// it so the next gesture resolves its zone afresh.
        /// </summary>
        private void OnFullscreenPanEnded(TKPanRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());

            if (_currentGestureStartZone != Zone.NONE)
            {
                currentInputZone = _currentGestureStartZone;
            }
            FullscreenPanGestureEnded?.Invoke(_currentGestureStartZone);
            _currentGestureStartZone = Zone.NONE;
        }

        /// <summary>
        /// Reports the touch location read from the recognizer at this moment, while the zone stays
        /// the one where the gesture began.
        /// </summary>
        private void OnPinchRecognized(TKPinchRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            if (_currentGestureStartZone == Zone.NONE)
            {
                _currentGestureStartZone = currentInputZone;
            }
            else
            {
                currentInputZone = _currentGestureStartZone;
            }
            PinchGestureRecognized?.Invoke(currentInputZone, gestureRecognizer.deltaScale*.25f, gestureRecognizer.touchLocation());
        }

        /// <summary>
        /// Passes deltaScale through without the 0.25 factor applied by the restricted pinch.
        /// </summary>
        private void OnFullscreenPinchRecognized(TKPinchRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            if (_currentGestureStartZone == Zone.NONE)
            {
                _currentGestureStartZone = currentInputZone;
            }
            else
            {
                currentInputZone = _currentGestureStartZone;
            }
            FullscreenPinchGestureRecognized?.Invoke(currentInputZone, gestureRecognizer.deltaScale);
        }
        
        /// <summary>
        /// Copies the stored zone and clears the field before invoking, so handlers already see no
        /// active gesture zone.
        /// </summary>
        private void OnFullscreenPinchEnded(TKPinchRecognizer gestureRecognizer)
        {
            Zone currentInputZone = _currentGestureStartZone;
            _currentGestureStartZone = Zone.NONE;
            FullscreenPinchGestureEnded?.Invoke(currentInputZone);
        }
        
                
        /// <summary>
        /// Resolves the zone from the live position and does not read or change the stored start
        /// zone.
        /// </summary>
        private void OnAnyTouchEnterRecognized(TKAnyTouchRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            AnyTouchEnterRecognized?.Invoke(currentInputZone, gestureRecognizer.touchLocation());
        }
        
        /// <summary>
        /// Prefers the stored start zone over the live one, reports the recognizer's EndPoint, and
        /// then clears the stored zone for the next gesture.
        /// </summary>
        private void OnAnyTouchExitRecognized(TKAnyTouchRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            if (_currentGestureStartZone != Zone.NONE)
            {
                currentInputZone = _currentGestureStartZone;
            }
            AnyTouchExitRecognized?.Invoke(currentInputZone, gestureRecognizer.EndPoint);
            _currentGestureStartZone = Zone.NONE;
        }
        
        /// <summary>
        /// Taps are resolved per call and never touch the stored gesture zone.
        /// </summary>
        private void OnTapRecognized(TKTapRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            TapRecognized?.Invoke(currentInputZone, gestureRecognizer.touchLocation());
        }
        
        private void OnDoubleTapRecognized(TKTapRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            DoubleTapRecognized?.Invoke(currentInputZone, gestureRecognizer.touchLocation());
        }

        /// <summary>
        /// Long presses are resolved from the current touch location and never touch the stored
        /// gesture zone.
        /// </summary>
        private void OnLongPressRecognized(TKLongPressRecognizer gestureRecognizer)
        {
            Zone currentInputZone = GetInputCameraZone(gestureRecognizer.touchLocation());
            LongPressRecognized?.Invoke(currentInputZone, gestureRecognizer.touchLocation());
        }

        /// <summary>
        /// Checks cameras in descending depth order and returns the first whose pixel rect holds
        /// the screen position and whose zone is not locked. A locked front camera is skipped, so a
        /// lower camera under the same point can claim the touch; if none matches, NONE is
        /// returned.
        /// </summary>
        private Zone GetInputCameraZone(Vector2 position)
        {
            for (int i = 0; i < _camerasList.Count; i++)
            {
                if (_camerasList[i].camera.pixelRect.Contains(position) && !LockedZone.HasFlag(_camerasList[i].zone))
                {
                    return _camerasList[i].zone;
                }
            }

            return Zone.NONE;
        }

        /// <summary>
        /// Draws the four edges of the restricted input rect in blue in screen-pixel coordinates,
        /// then restores the previous gizmo colour.
        /// </summary>
        private void OnDrawGizmos()
        {
            var defaultColor = Gizmos.color;

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y, 0),
                new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width, _inputRestrictedArea.y, 0));
            Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y, 0),
                new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y + _inputRestrictedArea.height, 0));
            Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y + _inputRestrictedArea.height, 0),
                new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width,
                    _inputRestrictedArea.y + _inputRestrictedArea.height, 0));
            Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width, _inputRestrictedArea.y, 0),
                new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width,
                    _inputRestrictedArea.y + _inputRestrictedArea.height, 0));

            Gizmos.color = defaultColor;
        }
    }
}
