/*
 * Keeps the Button on this GameObject from being pressed while a gesture is in progress. It
 * listens to five events on the InputManager singleton. Pan, pinch and swipe make the button
 * non-interactable, and touch enter and touch exit make it interactable again. The zone, position
 * and delta arguments are ignored. Handlers are attached in Awake and detached in OnDestroy, so
 * InputManager.Instance has to exist for the whole lifetime of this component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ButtonInteraction : MonoBehaviour
    {
        #region Variables

        private Button _button;

        #endregion

        #region Functions

        private void Awake()
        {
            // Requires a Button on the same GameObject, because every handler writes to it.
            _button = GetComponent<Button>();
            // Subscribing in Awake means the singleton must already be set up when this object is
            // created.
            InputManager.Instance.PanGestureRecognized += PanGestureRecognized;
            InputManager.Instance.PinchGestureRecognized += PinchGestureRecognized;
            InputManager.Instance.SwipeGestureRecognized += SwipeGestureRecognized;
            InputManager.Instance.AnyTouchEnterRecognized += AnyTouchEnterRecognized;
            InputManager.Instance.AnyTouchExitRecognized += AnyTouchExitRecognized;
        }

        private void OnDestroy()
        {
            // The same method groups are removed here, so a destroyed button no longer receives
            // gesture callbacks.
            InputManager.Instance.PanGestureRecognized -= PanGestureRecognized;
            InputManager.Instance.PinchGestureRecognized -= PinchGestureRecognized;
            InputManager.Instance.SwipeGestureRecognized -= SwipeGestureRecognized;
            InputManager.Instance.AnyTouchEnterRecognized -= AnyTouchEnterRecognized;
            InputManager.Instance.AnyTouchExitRecognized -= AnyTouchExitRecognized;
        }

        private void AnyTouchExitRecognized(InputManager.Zone zone, Vector2 position)
        {
            // A touch leaving and a touch entering both restore interactability, which undoes any
            // earlier gesture lock.
            _button.interactable = true;
        }

        private void AnyTouchEnterRecognized(InputManager.Zone zone, Vector2 position)
        {
            _button.interactable = true;
        }

        private void SwipeGestureRecognized(InputManager.Zone zone, Vector3 delta)
        {
            // Pan, pinch and swipe all lock the button the same way, whatever their delta.
            _button.interactable = false;
        }

        private void PinchGestureRecognized(InputManager.Zone zone, float delta, Vector2 position)
        {
            _button.interactable = false;
        }

        private void PanGestureRecognized(InputManager.Zone zone, Vector2 delta)
        {
            _button.interactable = false;
        }

        #endregion
    }
}
