using LEGO.DBIX.UI;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class BackButtonHandler: MonoBehaviour
    {
        private void Start()
        {
            // The subscription is never removed, so InputManager keeps a reference to this handler
            // after it is destroyed.
            InputManager.Instance.OnLockInput += InputLocked;
        }

        /// <summary>
        /// Escape first goes to popups. Only when no popup was dismissed and input is not fully
        /// locked does the newest action run. A full lock holds only while every zone is still
        /// locked, so unlocking after it frees the key.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape) && !DbixApplication.PopupManager.DismissActivePopup())
            {
                if (!(_inputLocked && InputManager.Instance.LockedZone == InputManager.Zone.ALL) && _actionList.Count > 0)
                {
                    // The action is invoked but stays on the stack; callers must remove it
                    // themselves.
                    _actionList[_actionList.Count - 1]?.Invoke();
                }
            }
        }

        /// <summary>
        /// Only a full lock (Zone.ALL) blocks back actions. Partial zone locks clear the flag.
        /// </summary>
        private void InputLocked(InputManager.Zone zone)
        {
            _inputLocked = zone == InputManager.Zone.ALL;
        }
        
        /// <summary>
        /// Adds an action to the top of the action history. That is, the latest action added will be performed when
        /// the back button is pressed.
        /// </summary>
        /// <param name="buttonAction">The action to perform.</param>
        public void AddAction(System.Action buttonAction)
        {
            _actionList.Add(buttonAction);
        }

        /// <summary>
        /// Removes a specific given action from the action list. This action will no longer be performed when the
        /// back button is pressed
        /// </summary>
        /// <param name="buttonAction">The action to remove</param>
        public void RemoveAction(System.Action buttonAction)
        {
            // List.Remove drops the first matching delegate, so an action added twice needs to be
            // removed twice.
            _actionList.Remove(buttonAction);
        }
        
        private readonly List<System.Action> _actionList = new List<System.Action>();
        private bool _inputLocked;
    }
}
