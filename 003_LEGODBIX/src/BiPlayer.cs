/*
 * Plays a path of building steps in Unity: it loads the path's bricks and steps, then moves
 * between steps through a fixed chain of transition, camera and visibility stages, raising events
 * between stages so outside code can step in. Init must run before SetupPath, and SetupPath must
 * run before any navigation; SetupPath ends in GoToInitialStep. A move runs GoToStep, the
 * Multibuild transition, gg, the optional Subbuild transition, and then PreprocessStepEvent. After
 * that, FullScreenEopEnded, called from outside, runs ProcessNextStep, the camera move,
 * PostStepBuildingAdjustments and FinalizeStep. The shared _stepTransition carries the from and to
 * steps through every stage, and _processStepRunning marks a move that has begun but has not yet
 * been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;
using View = LEGO.DBILib.View;

namespace LEGO.DBIX
{
    /// <summary>
    /// Once Init has registered it, it receives the brick-fade and alignment messages from
    /// DbixMessageManager; OnDestroy unregisters it.
    /// </summary>
    public class BiPlayer : MonoBehaviour, IDbixMessageReceiver
    {
        public delegate void FinalizedStepHander(StepTransition stepTransition);

        public delegate void FullScreenEopHandler(StepTransition stepTransition);

        public delegate void PostStepHandler(StepTransition stepTransition);

        public delegate void PreprocessStepHandler(StepTransition stepTransition);

        public delegate void PreStepHandler(StepTransition stepTransition);

        public delegate void SetupFinishedHandler(PathInfo pathInfo);

        /// <summary>
        /// The Action passed to handlers is FinalizeStep; a handler has to invoke it so that a
        /// slide saves progress and raises the step-changed and finalized events.
        /// </summary>
        public delegate void SlidingEndedHander(StepInfo stepInfo, Action slideEndedProcessed);

        public delegate void StepChangedHandler(StepInfo stepInfo);

        /// <summary>
        /// Sticker animations on the outgoing step's bricks are paused in GoToStep and resumed on
        /// the target step's bricks in FinalizeStep.
        /// </summary>
        private StickerManager _stickerManager = new StickerManager();

        /// <summary>
        /// Set when a move begins and cleared at the end of PostStepBuildingAdjustments.
        /// FullScreenEopEnded processes a step only while it is set, and GoToStep ignores requests
        /// while it is set and the target is the last step.
        /// </summary>
        private bool _processStepRunning;

        private StepCamera _stepCamera;

        private ExplosionsManager _explosionManager;

        private AnimatedTransitionController _animatedTransitionController;

        /// <summary>
        /// The record of the move in progress. GoToStep or GoToInitialStep sets it up, and every
        /// later stage reads its from and to steps and its flags.
        /// </summary>
        private StepTransition _stepTransition;

        private PathInfo _pathInfo;

        /// <summary>
        /// The view shown within the current step. Index 0 is the default view, and GoToStep
        /// switches back to it before each move.
        /// </summary>
        private int _currentViewIndex;


        public event SetupFinishedHandler SetupFinishedEvent;

        public event PreprocessStepHandler PreprocessStepEvent;

        public event PreStepHandler PreStepEvent;

        public event PostStepHandler PostStepEvent;

        public event FullScreenEopHandler PreStepFullScreenEopEvent;

        public event FinalizedStepHander FinalizedStepEvent;


        public event SlidingEndedHander SlidingEndedEvent;

        public event StepChangedHandler StepChangedEvent;


        /// <summary>
        /// Reports the source step until the transition is marked finished by
        /// PostStepBuildingAdjustments or ForceStepCompletion, and the target step after that.
        /// </summary>
        public StepInfo CurrentStepInfo => _stepTransition.IsFinished ? _stepTransition.to : _stepTransition.from;

        public int CurrentStep => CurrentStepInfo.Index;

        /// <summary>
        /// The step being moved to; while a move is unfinished it can differ from CurrentStep.
        /// </summary>
        public int TargetStep => _stepTransition.to.Index;

        public int StepCount => _pathInfo.Steps.Count;

        public string PathName => _pathInfo.PathDraft.PathBI.Name;

        public PathProgress PathProgress => _pathInfo.PathProgress;

        public bool IsLastStep => _stepTransition.to.IsLast;


        private void OnDestroy() { RegisterForMessages(false); }

        private void RegisterForMessages(bool register)
        {
            if (register)
            {
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_FADE_BRICKS);
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP);
            }
            else
            {
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_FADE_BRICKS);
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP);
            }
        }


        // ---------------------------- PATH INSTANTIATION ----------------------------
        public void Init(StepCamera stepCamera)
        {
            // SetupPath, CameraResetCallback and UnloadPath all use this camera, so Init has to
            // come first.
            _stepCamera = stepCamera;

            RegisterForMessages(true);
        }

        public void SetupPath(PathConfiguration pathConfiguration, Action onComplete, Action onFail = null)
        {
            // Keeps the screen awake while a path is loaded; UnloadPath restores the system
            // setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            _pathInfo = new PathInfo(pathConfiguration);

            // At each failure point the partly built path is unloaded and onFail is raised;
            // onComplete is not called.
            if (!PathBuilder.CreateBricks(_pathInfo))
            {
                UnloadPath();
                onFail?.Invoke();
                return;
            }

            _pathInfo.SetupSteps();
            _stepTransition = new StepTransition();

            // Clamps the saved step into the path. With 10 steps, a saved step of 12 becomes 9 and
            // -1 becomes 0, and either change logs the warning below.
            var stepIndex = Mathf.Clamp(_pathInfo.PathProgress.SavedStep, 0, StepCount - 1);

            if (stepIndex != _pathInfo.PathProgress.SavedStep)
            {
                LEGOLogger.LogWarning("Saved step could not be restored");
            }

            _stepCamera.Initialize(_pathInfo);
            // Removing the handler before adding it keeps it from being attached twice when
            // SetupPath runs again with the same camera.
            _stepCamera.CameraResetEvent -= CameraResetCallback;
            _stepCamera.CameraResetEvent += CameraResetCallback;
            _stepCamera.SetActive(true);
            RenderingManager.SetBricksRoot(_pathInfo.BricksRoot);

            if (!PathBuilder.CreateExplosionsRoots(_pathInfo))
            {
                UnloadPath();
                onFail?.Invoke();
                return;
            }

            _explosionManager = new ExplosionsManager(_pathInfo);
            // Visibility and camera data are computed only after the explosion roots and manager
            // exist, because the camera data computation takes the explosion manager.
            _pathInfo.ComputeBrickVisibility();
            _pathInfo.ComputeCameraData(_stepCamera.Camera, _explosionManager, pathConfiguration.IsOldVersion);

            if (_pathInfo.IsModular)
            {
                foreach (var step in _pathInfo.Steps)
                {
                    step.GhostableBricks.AddRange(step.InactiveBricks);
                }
            }

            _animatedTransitionController = gameObject.AddComponent<AnimatedTransitionController>();
            _animatedTransitionController.Init(_pathInfo, _stepCamera, _explosionManager);

            _currentViewIndex = 0;
            _processStepRunning = false;

            _stepCamera.RenderingCamera?.ToggleFeature(Features.SELECTION, true);


            // Listeners receive the fully built path before the first step is positioned.
            SetupFinishedEvent?.Invoke(_pathInfo);

            TrackingDBIX.Instance.ResetOneTimeFlags();

            if (!_pathInfo.PathProgress.completed)
            {
                if (_pathInfo.PathProgress.started)
                {
                    // Tracking gets a one-based step number, so saved index 4 is reported as 5.
                    TrackingDBIX.Instance.TrackCustomResumeBuilding(stepIndex+1);
                }
                else
                {
                    TrackingDBIX.Instance.TrackCustomFirstStep();
                }
            }

            GoToInitialStep(stepIndex, onComplete);
        }

        private void CameraResetCallback(bool animated)
        {
            _stepCamera.StopCameraAnimation();
            // Animates only when animation is requested and the target step's camera data differs
            // from the camera's current transform; otherwise it snaps. In both cases
            // OnResetComplete runs when the camera is done.
            TransformCamera(_stepTransition.to.CameraData.WillMove(_stepCamera.transform) && animated, () => { _stepCamera.OnResetComplete(); });
        }


        // ---------------------------- NAVIGATION METHODS ----------------------------
        public void GotoLastStep() { GoToStep(StepCount - 1); }

        public void NextStep()
        {
            if (_pathInfo.IsModular)
            {
                // Modular paths ask the path for the next modular step after the current step
                // instead of adding one.
                var nextIndex = _pathInfo.GetNextModularStep(CurrentStep).Index;
                GoToStep(nextIndex);
            }
            else
            {
                // Counting from TargetStep means that a press during a move goes one past the step
                // already being approached: while moving from 3 to 4, this requests 5.
                GoToStep(TargetStep + 1);
            }
        }

        public void PrevStep()
        {
            if (_pathInfo.IsModular)
            {
                var prevIndex = _pathInfo.GetPreviousModularStep(CurrentStep).Index;
                GoToStep(prevIndex);
            }
            else
            {
                // A request below 0 is rejected by GoToStep's range check rather than clamped.
                GoToStep(TargetStep - 1);
            }
        }

        public void SlideToStep(int stepIndex) { GoToStep(stepIndex, true); }

        /// <summary>
        /// Names must match exactly; the first matching step is slid to, and an unknown name does
        /// nothing.
        /// </summary>
        public void SlideToStep(string stepName)
        {
            foreach (var stepInfo in _pathInfo.Steps)
            {
                if (stepInfo.Name != stepName) continue;
                SlideToStep(stepInfo.Index);
                return;
            }
        }

        /// <remarks>
        /// This method should only be invoked as a callback before finalizing the sliding or setting step (GoToStep). This interception
        /// mechanism was thought after the app-view for Alignment teaching tooltips update.
        /// </remarks>
        public void SlidingEnded() { SlidingEndedEvent?.Invoke(_stepTransition.to, FinalizeStep); }

        /// <summary>
        /// Starts the first step from an empty StepInfo without sliding and places the camera
        /// directly, so no animated transition plays. _processStepRunning stays set so that the
        /// next FullScreenEopEnded processes this step.
        /// </summary>
        private void GoToInitialStep(int stepIndex, Action onComplete)
        {
            _processStepRunning = true;
            _stepTransition.Setup(_pathInfo, new StepInfo(), _pathInfo.Steps[stepIndex], false);
            // A step with augmentation locks the main and previous/next input zones; GoToStep
            // unlocks them when leaving such a step.
            if (_stepTransition.to.HasAugmentation)
            {
                InputManager.Instance.LockZones(InputManager.Zone.MAIN);
                InputManager.Instance.LockZones(InputManager.Zone.PREVNEXT);
            }

            _stepCamera.Position(_stepTransition.to);

            // onComplete runs before PreprocessStepEvent, so the caller of SetupPath sees
            // completion before step listeners begin.
            onComplete?.Invoke();
            PreprocessStepEvent?.Invoke(_stepTransition);
        }

        private void GoToStep(int stepIndex, bool sliding = false)
        {
            // While a move toward the last step is still unprocessed, further requests are
            // ignored.
            if (_processStepRunning && _stepTransition.to.IsLast)
                return;

            // With 10 steps, a request for 10 clamps to 9, differs from the request, and returns
            // without moving.
            var index = Mathf.Clamp(stepIndex, 0, StepCount - 1);
            // This seems similar to the checkings on NextStep() and PrevStep(), however the NextStep() and PrevStep() are slightly
            // modified to broke the encapsulation with the modulars. It is why we have to double-check.
            if (index != stepIndex) // Avoid going to unavailable steps in modulars.
                return;

            // These functions were inside the animated transition or preview camera. Moved to be handled outside of this
            // class except we need an action, then we will check other possibilities.
            _stepCamera.StopCameraAnimation();

            // Set before the transition starts so that FullScreenEopEnded will process this move.
            _processStepRunning = true;

            //Ensure we are showing only 1 bricks is such case
            if (_currentViewIndex != 0)
                ToggleView(0);

            // The source step is read through CurrentStep before Setup replaces the transition, so
            // interrupting an unfinished move starts from that move's source step.
            var from = _pathInfo.Steps[CurrentStep];
            var to = _pathInfo.Steps[index];
            _stepTransition.Setup(_pathInfo, from, to, sliding);

            // A non-sliding move resets the orthographic camera for the step being left and moves
            // the input locks from the old step to the new one. A slide only releases the old
            // step's locks and adds none for the target.
            if (_stepTransition.IsSliding == false)
            {
                _stepCamera.ResetOrtho(_stepTransition.from);
                if (_stepTransition.from.HasAugmentation)
                {
                    if (InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.MAIN))
                    {
                        InputManager.Instance.UnlockZones(InputManager.Zone.MAIN);
                    }

                    if (InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.PREVNEXT))
                    {
                        InputManager.Instance.UnlockZones(InputManager.Zone.PREVNEXT);
                    }
                }
                if (_stepTransition.to.HasAugmentation)
                {
                    InputManager.Instance.LockZones(InputManager.Zone.MAIN);
                    InputManager.Instance.LockZones(InputManager.Zone.PREVNEXT);
                }
            }else if (_stepTransition.from.HasAugmentation)
            {
                if (InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.MAIN))
                {
                    InputManager.Instance.UnlockZones(InputManager.Zone.MAIN);
                }

                if (InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.PREVNEXT))
                {
                    InputManager.Instance.UnlockZones(InputManager.Zone.PREVNEXT);
                }
            }

            // These stay paused until FinalizeStep resumes animations on the target step's bricks.
            _stickerManager.ToggleStickerAnimations(_stepTransition.from.Bricks, false);

            // The Multibuild transition plays first, and gg runs when it ends.
            _animatedTransitionController.ShowAnimatedTransition(_stepTransition, AnimatedTransition.Multibuild, gg);
            
        }
        
        /// <summary>
        /// Second stage of a move. The Subbuild transition is skipped, and PreprocessStepEvent
        /// raised at once, when the move crosses sub-builds and either step's parent is a
        /// multibuild, or in any modular path. Otherwise the event is raised when the Subbuild
        /// transition ends.
        /// </summary>
        private void gg()
        {
            if (!_stepTransition.IsSameSubBuild && (_stepTransition.to.Parent.IsMultibuild || _stepTransition.from.Parent.IsMultibuild) || _pathInfo.IsModular)
            {
                PreprocessStepEvent?.Invoke(_stepTransition);
            }
            else
            {
                _animatedTransitionController.ShowAnimatedTransition(
                    _stepTransition,
                    AnimatedTransition.Subbuild,
                    () => { PreprocessStepEvent?.Invoke(_stepTransition); });
            }
        }

        /// <summary>
        /// Orthographic targets always count as movement. When mounting a sub-build, the camera
        /// moves only if the target's camera data differs from the preceding sub-build step's; if
        /// there is no such step, it does not move. In every other case it moves when the target
        /// camera differs from the current camera transform or HasSameEMT is false.
        /// </summary>
        private bool CurrentTransitionHasMovement()
        {
            var result = false;
            if (_stepTransition.to.IsOrthographic)
            {
                result = true;
            }
            else if (_stepTransition.IsMountingSubBuild)
            {
                var incomingParentSubBuildStep = _stepTransition.to.PreviousSubBuildStep;
                result = incomingParentSubBuildStep != null && _stepTransition.to.CameraData.WillMove(incomingParentSubBuildStep.CameraData);
            }
            else
            {
                result = _stepTransition.to.CameraData.WillMove(_stepCamera.transform) || !_stepTransition.HasSameEMT;
            }
            return result;
        }


        // ---------------------------- STEP UP/PREPROCESSING ----------------------------
        public int GetCurrentView() { return _currentViewIndex; }

        /// <summary>
        /// The old view's explosions are reverted before the new view's are applied so that the two
        /// do not stack. The camera, explosions and brick visibility all follow the new index.
        /// </summary>
        public void ToggleView(int toIndex)
        {
            var from = CurrentStepInfo.GetView(_currentViewIndex);
            var to = CurrentStepInfo.GetView(toIndex);

            _stepCamera.Position(CurrentStepInfo.GetCameraData(toIndex));
            _explosionManager.RevertStepExplosions(from);
            _explosionManager.ApplyStepExplosions(to);

            ToggleBricks(CurrentStepInfo, toIndex);

            _currentViewIndex = toIndex;
        }

        private void ToggleBricks(StepInfo stepInfo) { ToggleBricks(stepInfo, 0); }

        private void ToggleBricks(StepInfo stepInfo, int viewIndex)
        {
            var view = stepInfo.GetView(viewIndex);

            // Every brick is hidden first so that the two later calls override it: only the view's
            // active bricks end up visible, and its ghostable bricks semi-transparent.
            VisibilityManager.SetVisibility(_pathInfo.Bricks, SceneBrickVisibility.Hidden);
            VisibilityManager.SetVisibility(stepInfo.ActiveBricksPerView[view], SceneBrickVisibility.Visible);
            VisibilityManager.SetVisibility(stepInfo.GhostableBricksPerView[view], SceneBrickVisibility.SemiTransparent);
        }

        public void ShowBricks(bool show) { _pathInfo.BricksRoot.SetActive(show); }

        /// <summary>
        /// Runs the visible part of a move after PreprocessStepEvent listeners are done; within
        /// this class it is reached only through FullScreenEopEnded. A transition still playing is
        /// finished first, and in that case the camera snaps instead of animating.
        /// </summary>
        private void ProcessNextStep()
        {
            var transitioning = _animatedTransitionController.IsTransitioning;
            if (transitioning)
            {
                _animatedTransitionController.FinishCurrentTransition(_stepTransition);
            }

            PreStepBuildingAdjustments();


            var cameraHasMovement = CurrentTransitionHasMovement();
            // Animates only when no transition was cut short, the transition has an animated
            // transformation, and the camera actually moves.
            var animateCamera     = !transitioning && _stepTransition.HasAnimatedTransformation && cameraHasMovement;
            // Going backward, the target's bricks and explosions change before the camera moves.
            // Going forward, the bricks change afterwards, in OnCameraAnimationComplete.
            if (!_stepTransition.IsForward)
            {
                ToggleBricks(_stepTransition.to);
                _explosionManager.ProcessExplosions(_stepTransition);
            }
            else if (!_stepTransition.IsSameSubBuild)
            {
                if (_stepTransition.IsMountingSubBuild)
                {
                    // When mounting a sub-build with camera movement, the camera and bricks first
                    // show the preceding sub-build step, so the camera move starts from there.
                    if (cameraHasMovement)
                    {
                        var step = _stepTransition.to.PreviousSubBuildStep;
                        _stepCamera.Position(step);
                        ToggleBricks(step);
                    }
                }

                _explosionManager.ProcessExplosions(_stepTransition);
                // Arrows stay hidden while the camera moves into a new sub-build;
                // OnCameraAnimationComplete shows them again.
                _explosionManager.ToggleArrows(false);
            }

            TransformCamera(animateCamera, OnCameraAnimationComplete);
        }

        /// <summary>
        /// Either animates to the target step and calls onCompleted when the animation ends, or
        /// positions the camera at once and calls onCompleted synchronously.
        /// </summary>
        private void TransformCamera(bool playAnimation, Action onCompleted = null)
        {
            if (playAnimation)
            {
                _stepCamera.AnimateCamera(_stepTransition.to, onCompleted);
            }
            else
            {
                _stepCamera.Position(_stepTransition.to);
                onCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Completes a forward move once the camera arrives. Within the same sub-build it processes
        /// explosions here; across sub-builds it only re-shows the arrows hidden in
        /// ProcessNextStep. Both directions then update the camera bounds and finish the step.
        /// </summary>
        private void OnCameraAnimationComplete()
        {
            if (_stepTransition.IsForward)
            {
                ToggleBricks(_stepTransition.to);

                if (_stepTransition.IsSameSubBuild)
                {
                    _explosionManager.ProcessExplosions(_stepTransition);
                }
                else
                {
                    _explosionManager.ToggleArrows(true);
                }
            }

            _stepCamera.UpdateBoundsWithFocusPoint();
            PostStepBuildingAdjustments();
        }

        private void PreStepBuildingAdjustments()
        {
            // The rendering camera's state is reverted before PreStepEvent listeners run.
            // Afterwards, sticker bricks of the target step get animation controllers, using the
            // target camera position.
            _stepCamera.RenderingCamera?.Revert(_stepTransition);
            PreStepEvent?.Invoke(_stepTransition);
            
            _stickerManager.AddStickerAnimationControllerToStickerBricks(_stepTransition.to.Bricks, _stepTransition.to.CameraData.position);
        }
        
        public void ForceStepCompletion()
        {
            // Marks the transition finished without running the remaining stages, so
            // CurrentStepInfo reports the target step at once.
            _stepTransition.IsFinished = true;
        }

        /// <summary>
        /// Post-step processing that applies eminence AFTER the visibility of the bricks is stablished.
        /// This is needed for example to have proper shadows in the bricks.
        /// </summary>
        private void PostStepBuildingAdjustments()
        {
            // Marked finished first, so listeners that read CurrentStep already see the target
            // step.
            _stepTransition.IsFinished = true;
            _stepCamera.RenderingCamera?.Apply(_stepTransition);
            PostStepEvent?.Invoke(_stepTransition);

            // A slide leaves finalization to SlidingEnded, which hands FinalizeStep to the
            // SlidingEndedEvent listeners.
            if (!_stepTransition.IsSliding)
            {
                FinalizeStep();
            }

            _processStepRunning = false;
        }

        private void FinalizeStep()
        {
            // The target step is saved as progress before listeners are told the step changed.
            _pathInfo.PathProgress.SaveCurrentStep(TargetStep);
            StepChangedEvent?.Invoke(_stepTransition.to);
            FinalizedStepEvent?.Invoke(_stepTransition);
            
            _stickerManager.ToggleStickerAnimations(_stepTransition.to.Bricks, true);
        }

        public void FullScreenEopStarted()
        {
            PreStepFullScreenEopEvent?.Invoke(_stepTransition);
        }

        public void FullScreenEopEnded()
        {
            // Does nothing when no move is pending, so calling it again after a step has been
            // processed has no effect.
            if (_processStepRunning)
                ProcessNextStep();
        }

        // ---------------------------- UNLOAD ----------------------------
        public void UnloadPath()
        {
            // Any running transition and camera animation are stopped before the path data is
            // cleaned up.
            if (_animatedTransitionController != null)
            {
                _animatedTransitionController.FinishCurrentTransition(_stepTransition);
            }
            if (_stepCamera != null)
            {
                _stepCamera.StopCameraAnimation();
            }

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            _pathInfo?.Cleanup();

            _explosionManager?.Clear();
            if (_stepCamera != null)
            {
                _stepCamera.RegisterGestures(false);
            }

            // The rendering camera is given an empty brick list, and the orthographic state is
            // cleared.
            _stepCamera.RenderingCamera?.Setup(new List<SceneBrick>());
            _stepCamera.ResetOrtho(null);
        }

        // ---------------------------- SPECIAL METHODS ----------------------------
        public void RefreshArrows() { _explosionManager.RefreshArrows(); }


        #region IDbixMessageReceiver

        public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
        {
            switch (message)
            {
                case DbixMessages.MessageType.MSG_FADE_BRICKS:
                    // The sender must pass a StepInfo as args[0] and an Action as args[1]; both
                    // are handed to the fade.
                    _animatedTransitionController.FadeOutBricks((StepInfo)args[0], (Action)args[1]);
                    break;
                case DbixMessages.MessageType.MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP:
                    // Turning the target step's sticker animations off and then on again restarts
                    // them.
                    _stickerManager.ToggleStickerAnimations(_stepTransition.to.Bricks, false);
                    _stickerManager.ToggleStickerAnimations(_stepTransition.to.Bricks, true);
                    break;
            }
        }

        /// <summary>
        /// This receiver answers no queries; both query methods return null.
        /// </summary>
        public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args) { return null; }

        public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args) { return null; }

        #endregion
    }
}
