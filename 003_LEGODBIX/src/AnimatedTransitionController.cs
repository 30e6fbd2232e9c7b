/*
 * Plays animated transitions between building steps in a Unity scene as coroutines that fade
 * bricks, move the step camera and switch rendering features, UI and input locks around them.
 * ShowAnimatedTransition checks whether the requested transition applies, records it in
 * _currentTransition, sends the start message and launches the multibuild or subbuild coroutine.
 * Each coroutine invokes the caller's callback when it ends. The multibuild path clears
 * _currentTransition itself. The subbuild path leaves it set and records the bricks it showed or
 * hid, so FinishCurrentTransition must follow to restore their visibility, camera and explosions
 * and end the transition. Init must run first, since the transition methods use the camera and
 * explosions manager it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX
{
	public class AnimatedTransitionController : MonoBehaviour
	{
		/// <summary>
		/// Durations in seconds handed to FadeBricks, the camera pan and WaitForSeconds below; a
		/// name does not always match the direction of the fade it is used for.
		/// </summary>
		private const float FADE_OUT_GHOSTING_TIME = 1f;
		private const float FADE_IN_SUBBUILD_TIME = 1f;
		private const float FADE_OUT_BRICKS_TIME = 0.5f;
		private const float FADE_OUT_MODEL_TO_GHOST_TIME = 1f;
		private const float WAIT_FOR_UI_TIME = 0f;
		private const float FADE_OUT_SUBBUILD_BRICKS_TIME = 1.0f;
		private const float FADE_IN_MODEL_TO_GHOST_TIME = 1.0f;
		
		private StepCamera _stepCamera;
		private ExplosionsManager _explosionsManager;
		private PathInfo _pathInfo;

		/// <summary>
		/// True from ShowAnimatedTransition until the multibuild coroutine ends or
		/// FinishCurrentTransition runs after a subbuild; while true, new requests are skipped and
		/// their callback runs at once.
		/// </summary>
		public bool IsTransitioning => _currentTransition != AnimatedTransition.None;

		private AnimatedTransition _currentTransition;
		/// <summary>
		/// Bricks a subbuild transition faded in (_enabledBricks) or out (_disabledBricks);
		/// FinishSubbuildTransition hides the first list, shows the second again and clears both.
		/// </summary>
		private List<SceneBrick> _enabledBricks = new List<SceneBrick>();
		private List<SceneBrick> _disabledBricks = new List<SceneBrick>();
		
		public void Init(PathInfo pathInfo, StepCamera stepCamera, ExplosionsManager explosionsManager)
		{
			_stepCamera = stepCamera;
			_explosionsManager = explosionsManager;
			_pathInfo = pathInfo;
			_currentTransition = AnimatedTransition.None;
		}

		/// <summary>
		/// When no animation applies, one is already running, or no rendering camera exists,
		/// onComplete is invoked immediately so the caller can move on without waiting.
		/// </summary>
		public void ShowAnimatedTransition(StepTransition stepTransition, AnimatedTransition transitionType, Action onComplete)
		{
			if (!HasAnimatedTransition(stepTransition, transitionType) || IsTransitioning ||
			    _stepCamera.RenderingCamera == null)
			{
				onComplete?.Invoke();
				return;
			}
			
			// Set before the coroutine starts so IsTransitioning blocks re-entry and the ended
			// message can report the type.
			_currentTransition = transitionType;
			
			DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED,
				transitionType, stepTransition);

			switch (transitionType)
			{
				case AnimatedTransition.Multibuild:
				{
					StartCoroutine(ShowMultibuildTransition(stepTransition, onComplete));
					break;
				}
				case AnimatedTransition.Subbuild:
				{
					StartCoroutine(ShowSubbuildTransition(stepTransition, onComplete));
					break;
				}
			}
		}
		
		/// <summary>
		/// Returns false for any transition with a pay-attention step, any sliding transition, when
		/// the matching debug flag skips it, and for any type other than Multibuild or Subbuild.
		/// </summary>
		private bool HasAnimatedTransition(StepTransition stepTransition, AnimatedTransition transitionType)
		{
			if (stepTransition.HasStepWithPayAttention)
			{
				return false;
			}
			
			bool hasAnimation = false;
	        
			switch (transitionType)
			{
				case AnimatedTransition.Multibuild:
 					hasAnimation = stepTransition.IsEnteringMultibuildPreview && !stepTransition.IsSliding &&
 					               !DebugConfiguration.SkipMultibuildTransitions;
					break;
				case AnimatedTransition.Subbuild:
 					hasAnimation = stepTransition.HasSubBuildAnimation && !stepTransition.IsSliding &&
 					               !DebugConfiguration.SkipTransitions;
					break;
			}
	        
			return hasAnimation;
		}
		
		/// <summary>
		/// Only a subbuild needs this call; the multibuild coroutine resets its own state, and with
		/// no subbuild running nothing happens.
		/// </summary>
		public void FinishCurrentTransition(StepTransition stepTransition)
		{
			if (_currentTransition == AnimatedTransition.Subbuild)
			{
				FinishSubbuildTransition(stepTransition);
			}
		}

		/// <summary>
		/// Maps each level to an alpha (One 1, Zero 0, Ghost the renderer's default ghost alpha)
		/// and a final visibility; for example One to Zero fades alpha from 1 to 0 over duration
		/// and leaves the bricks at None. An empty list ends at once without touching alpha or
		/// visibility.
		/// </summary>
		private static IEnumerator FadeBricks(List<SceneBrick> bricks, AlphaLevel start, AlphaLevel end, float duration)
		{
			if (bricks.Count == 0)
			{
				yield break;
			}
			
			var startValue = 0f;
			
			switch (start)
			{
				case AlphaLevel.One:
					startValue = 1.0f;
					break;
				case AlphaLevel.Zero:
					startValue = 0.0f;
					break;
				case AlphaLevel.Ghost:
					startValue = RenderingManager.DEFAULT_GHOST_ALPHA;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(start), start, null);
			}

			var endValue = 0.0f;
			var endVisibility = SceneBrickVisibility.None;
			
			switch (end)
			{
				case AlphaLevel.One:
					endValue = 1.0f;
					endVisibility = SceneBrickVisibility.Visible;
					break;
				case AlphaLevel.Zero:
					endValue = 0.0f;
					endVisibility = SceneBrickVisibility.None;
					break;
				case AlphaLevel.Ghost:
					endValue = RenderingManager.DEFAULT_GHOST_ALPHA;
					endVisibility = SceneBrickVisibility.Ghosted;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(end), end, null);
			}
			
			// FadeAlpha gets no brick list, so the bricks are put in the Ghosted state for the
			// fade and only then given the visibility that matches end.
			VisibilityManager.SetVisibility(bricks, SceneBrickVisibility.Ghosted);
			yield return RenderingManager.FadeAlpha(startValue, endValue, duration);
			VisibilityManager.SetVisibility(bricks, endVisibility);
		}
		
		/// <summary>
		/// Called with false at the start of a transition (no flashing or outline, NoAA on,
		/// on-demand rendering told false) and with true at the end to restore them; GhostAlpha is
		/// reset to -1 either way.
		/// </summary>
		private void ToggleRenderingFeatures(bool on)
		{
			_stepCamera.RenderingCamera.ToggleFlashing(on);
			_stepCamera.RenderingCamera.ToggleOutline(on);
			RenderingManager.GhostAlpha = -1f;
			_stepCamera.RenderingCamera.ToggleFeature(Features.NoAA, !on);
			OnDemandRenderingController.Instance?.StartOnDemandRendering(on);
		}
		
		private IEnumerator ShowMultibuildTransition(StepTransition stepTransition, Action onComplete)
		{
			// Input, UI and all input zones stay locked for the whole multibuild sequence and are
			// released in the closing block.
			DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_ANIM_INPUT_LOCK, true);
			RenderingManager.IsInTransition = true;
			_stepCamera.RenderingCamera.Revert(stepTransition);
			DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, false);
			InputManager.Instance.LockZones(InputManager.Zone.ALL);
			ToggleRenderingFeatures(false);
			
			_explosionsManager.RevertStepExplosions(stepTransition.from, false);
			_explosionsManager.RefreshArrows();
			
			yield return FadeBricks(stepTransition.from.ActiveBricks, AlphaLevel.One, AlphaLevel.Zero, FADE_OUT_BRICKS_TIME);
			VisibilityManager.SetVisibility(stepTransition.from.ActiveBricks, SceneBrickVisibility.None);

			// Focuses the last step of the target's parent, where the just-finished subbuild is
			// framed before it is shown.
			yield return _stepCamera.AnimateFocus(stepTransition.to.Parent.LastStep);

			yield return FadeBricks(stepTransition.to.SubBuildBricks, AlphaLevel.Zero, AlphaLevel.One, FADE_OUT_BRICKS_TIME);
			VisibilityManager.SetVisibility(stepTransition.to.SubBuildBricks, SceneBrickVisibility.Visible);

			yield return new WaitForSeconds(0.1f);
			
			var multiplier = stepTransition.to.Parent.Multiplier;
			
			// Images of the subbuild are made for the parent's multiplier, then the real bricks
			// are hidden so only the images appear during the entry and exit animations with a
			// two-second hold between.
			yield return MultiBuildAnimationController.Instance.CreateBuildImages(multiplier);
			VisibilityManager.SetVisibility(stepTransition.to.SubBuildBricks, SceneBrickVisibility.None);
			
			yield return MultiBuildAnimationController.Instance.EntryAnimation(multiplier, 1f);
			yield return new WaitForSeconds(2f);
			yield return MultiBuildAnimationController.Instance.ExitAnimation(multiplier, 1f);
			
			MultiBuildAnimationController.Instance.CleanUp();

			// Real subbuild bricks return once the images are cleaned up, before the camera moves
			// to the target step.
			VisibilityManager.SetVisibility(stepTransition.to.SubBuildBricks, SceneBrickVisibility.Visible);
			
			yield return new WaitForSeconds(0.1f);

			yield return _stepCamera.AnimateFocus(stepTransition.to);

			yield return FadeBricks(stepTransition.to.InactiveBricks, AlphaLevel.One, AlphaLevel.Zero,
				FADE_OUT_MODEL_TO_GHOST_TIME);
			
			ToggleRenderingFeatures(true);
			
			DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, true);
			DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED,
				_currentTransition, stepTransition);
			
			InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
			
			DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_ANIM_INPUT_LOCK, false);
			RenderingManager.IsInTransition = false;
			// Cleared before onComplete so the callback may start another transition.
			_currentTransition = AnimatedTransition.None;

			onComplete?.Invoke();
		}

		/// <summary>
		/// Fades out a step's active bricks outside the transition state; it does not set
		/// _currentTransition, so IsTransitioning stays unchanged.
		/// </summary>
		public void FadeOutBricks(StepInfo stepInfo, Action onComplete)
		{
			StartCoroutine(DoFadeOutBricks(stepInfo, onComplete));
		}

		private IEnumerator DoFadeOutBricks(StepInfo stepInfo, Action onComplete)
		{
			RenderingManager.IsInTransition = true;
			_stepCamera.RenderingCamera.Revert(null);

			if (RenderingManager.IsLowTierDevice())
			{
				// On low-tier devices arrows are hidden here and not turned back on by this
				// method.
				_explosionsManager.ToggleArrows(false);
			}
			ToggleRenderingFeatures(false);

			RenderingManager.GhostArrows = true;

			yield return FadeBricks(stepInfo.ActiveBricks, AlphaLevel.One, AlphaLevel.Zero, FADE_OUT_BRICKS_TIME);

			RenderingManager.GhostArrows = false;
			ToggleRenderingFeatures(true);
			RenderingManager.IsInTransition = false;
			onComplete?.Invoke();
		}

		/// <summary>
		/// Three cases: a small subbuild animation, entering a subbuild, and any other subbuild
		/// transition; _currentTransition stays set until FinishCurrentTransition.
		/// </summary>
		private IEnumerator ShowSubbuildTransition(StepTransition stepTransition, Action onComplete)
		{
			RenderingManager.IsInTransition = true;
			_stepCamera.RenderingCamera.Revert(stepTransition);

			if (RenderingManager.IsLowTierDevice())
			{
				_explosionsManager.ToggleArrows(false);
			}
			InputManager.Instance.LockZones(InputManager.Zone.ALL);
			ToggleRenderingFeatures(false);

			if (stepTransition.HasSmallSubBuildAnimation)
			{
				RenderingManager.GhostArrows = true;
				
				_explosionsManager.RevertStepExplosions(stepTransition.from, true);
				_explosionsManager.RefreshArrows();
				
				DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, false);

				// The pan is started separately and not awaited, so it runs alongside the fade of
				// the same length.
				StartCoroutine(_stepCamera.AnimatePanToTopLeft(FADE_OUT_GHOSTING_TIME));

				yield return FadeBricks(stepTransition.from.ActiveBricks, AlphaLevel.One, AlphaLevel.Zero,
					FADE_OUT_GHOSTING_TIME);
				
				// Recorded so FinishSubbuildTransition makes these bricks visible again.
				_disabledBricks.AddRange(stepTransition.from.ActiveBricks);

				_explosionsManager.ApplyStepExplosions(stepTransition.to, false);
				_explosionsManager.RefreshArrows();
			
				_stepCamera.ResetPosition();
				
				DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, true);
				DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED,
					_currentTransition, stepTransition);

				RenderingManager.GhostArrows = false;

				// Low-tier devices already hid arrows at the start; here other devices hide them
				// too, and FinishSubbuildTransition turns them back on for small animations.
				if (!RenderingManager.IsLowTierDevice())
				{
					_explosionsManager.ToggleArrows(false);
				}
			}
			else if (stepTransition.IsEnteringSubBuild)
			{
				_explosionsManager.RevertStepExplosions(stepTransition.from, true);
				_explosionsManager.RefreshArrows();

				// The camera first frames the step two levels above the target before the subbuild
				// bricks fade in.
				StepInfo targetFocusedStep = stepTransition.to.Parent.Parent;
				yield return _stepCamera.AnimateFocus(targetFocusedStep);

				yield return FadeBricks(stepTransition.to.SubBuildBricks, AlphaLevel.Zero, AlphaLevel.One,
					FADE_OUT_GHOSTING_TIME);
				_enabledBricks.AddRange(stepTransition.to.SubBuildBricks);

				RenderingManager.GhostArrows = true;

				DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, false);

				yield return FadeBricks(stepTransition.from.ActiveBricks, AlphaLevel.One, AlphaLevel.Zero,
					FADE_OUT_SUBBUILD_BRICKS_TIME);
				_disabledBricks.AddRange(stepTransition.from.ActiveBricks);
				
				yield return _stepCamera.AnimateFocus(stepTransition.to);

				DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, true);
				DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED,
					_currentTransition, stepTransition);

				yield return new WaitForSeconds(WAIT_FOR_UI_TIME);
				// Fades the target's inactive bricks from full alpha to none after the UI is back.
				yield return FadeBricks(stepTransition.to.InactiveBricks, AlphaLevel.One, AlphaLevel.Zero, FADE_IN_SUBBUILD_TIME);

				_explosionsManager.ApplyStepExplosions(stepTransition.to, false);
				_explosionsManager.RefreshArrows();
			
				RenderingManager.GhostArrows = false;
			}
			else
			{
				_explosionsManager.ProcessExplosions(stepTransition);
				
				// Ghost alpha starts at zero so the previous subbuild step's bricks can fade up
				// from invisible.
				RenderingManager.GhostAlpha = 0.0f;
				RenderingManager.GhostArrows = true;
				
				var previousStep = stepTransition.to.PreviousSubBuildStep;
				if (previousStep != null)
				{
					DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, false);

					yield return _stepCamera.AnimateFocus(stepTransition.to);

					yield return FadeBricks(previousStep.ActiveBricks, AlphaLevel.Zero, AlphaLevel.One,
						FADE_OUT_GHOSTING_TIME);
					_enabledBricks.AddRange(previousStep.ActiveBricks);

					DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_TOGGLE_UI, true);
					DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED,
						_currentTransition, stepTransition);
				}
				else
				{
					// With no previous subbuild step there is no animation and no ended message;
					// input is unlocked here and again after the branches.
					InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
				}


				RenderingManager.GhostArrows = false;
			}

			ToggleRenderingFeatures(true);
			
			// JustEnabled is true when either step has no end-of-part bricks, or when entering a
			// subbuild without the small animation.
			DbixApplication.Instance.DbixUI.EopManager.JustEnabled = stepTransition.to.EopBricks.Count == 0 ||
			                                                         stepTransition.from.EopBricks.Count == 0 ||
			                                                         (!stepTransition.HasSmallSubBuildAnimation &&
			                                                          stepTransition.IsEnteringSubBuild);

			InputManager.Instance.UnlockZones(InputManager.Zone.ALL);

			RenderingManager.IsInTransition = false;
			onComplete?.Invoke();
		}

		/// <summary>
		/// Undoes what the subbuild coroutine left behind: restores arrows for small animations or
		/// low-tier devices, repositions the camera on the target step and resets the recorded
		/// brick visibility.
		/// </summary>
		private void FinishSubbuildTransition(StepTransition stepTransition)
		{
			if (stepTransition.HasSmallSubBuildAnimation || RenderingManager.IsLowTierDevice())
			{
				_explosionsManager.ToggleArrows(true);
			}
			
			_currentTransition = AnimatedTransition.None;
			
			_stepCamera.Position(stepTransition.to);
			_stepCamera.UpdateBoundsWithFocusPoint();
			
			VisibilityManager.SetVisibility(_enabledBricks, SceneBrickVisibility.None);
			_enabledBricks.Clear();

			VisibilityManager.SetVisibility(_disabledBricks, SceneBrickVisibility.Visible);
			_disabledBricks.Clear();

			// The transition is rebuilt with its two steps in swapped order, and its from and to
			// drive how explosions are reverted and reapplied below.
			var stepToRevert = new StepTransition();
			stepToRevert.Setup(_pathInfo, stepTransition.to, stepTransition.from, false);

			if (stepTransition.HasSmallSubBuildAnimation || stepTransition.IsEnteringSubBuild)
			{
				_explosionsManager.RevertStepExplosions(stepToRevert.from, false);
				_explosionsManager.ApplyStepExplosions(stepToRevert.to, true);
				_explosionsManager.RefreshArrows();
			}
			else
			{
				_explosionsManager.ProcessExplosions(stepToRevert);
			}
		}
	}
}
