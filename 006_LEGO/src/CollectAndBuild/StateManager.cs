using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using LEGO.CollectAndBuild;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// <para>StateManager is the class where all the state transitions are implemented. No other place should have calls
    /// to Animator.SetTrigger setting a state transition since they are already defined here.</para>
    /// The Instance of the class is ScriptableObject in _Global folder: ApplicationAssets/_Global/StateManager
    /// </summary>
    [CreateAssetMenu(fileName = "StateManager", menuName = "ScriptableObjects/StateManager", order = 1)]
    public class StateManager : ScriptableObject
    {
        /// <summary>
        /// Enum used to refer to the states, this is the source of truth to define the state in the Animator component,
        /// the name of the state in Animator Editor, the states of Animator Editor must have the same name <br /> 
        /// </summary>
        public enum State 
        { 
            HOME,
            CAMERA, 
            CATALOG,
            CONFIRMATION, 
            CATEGORY,
            PRODUCT_DETAILS,
            BUILDING_IDEAS,
            SETTINGS,
            PDF_VIEWER,
            PDF_INSTRUCTIONS,
            WELCOME,
            VERSION            
        };
        
        /// <summary>The first state show after load, setter is available to change the default value in Editor, deploy this field into the corresponding ScriptableObject.</summary>
        [SerializeField] protected State initialState = State.HOME;


        /// <summary>
        /// Instead of a generic Stack<State> we prefer to use a Stack<int> where int corresponds to the a hash, given by:
        /// Animator.StringToHash(state.ToString().ToLower()). We reduced the operations and computing time of the existing Stack<State> and Dictionary<State,int> structures.
        /// </summary>
        Stack<int> previousStateStack;
        
        /// <summary>Same thing as previousStateStack, stateComingFromHash has a hash, given by the state, that is being left.</summary>
        int stateComingFromHash;
        
        /// <summary>The hash representation of the current state.</summary>
        int currentStateHash;

        /// <summary>Reference to the Unity Animator, set in Inspector.</summary>
        public Animator animator;

        /// <summary>
        /// Property to set and get initialState.
        /// </summary>
        public State InitialState
        {
            get { return initialState; }
            set { initialState = value; }
        }

        /// <summary>
        ///     OnEnable gets called by each Holder and StateMachineControler monobehavior.
        ///     OnEnable in the holder is used to know the system is loaded.
        /// </summary>
        void OnEnable()
        {
            // The stack is rebuilt whenever the asset is enabled, which wipes the back history.
            previousStateStack = new Stack<int>();
        }

        /// <summary>
        /// Method to go from the Prebuilding or Home state to the Welcome state in the Animator.
        /// </summary>
        public void GoToWelcome()
        {
            // Every GoTo pushes first and then triggers, because the push reads PreviousState from
            // the animator before the transition changes it.
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToWelcome");
            // Also updates the serialized initial state, so a top-level screen becomes the one
            // shown at the next load.
            initialState = State.WELCOME;
        }

        /// <summary>
        /// Method to go from the Home or Catalog state to the Camera state in the Animator.
        /// </summary>
        public void GoToCamera()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToCamera");
            IntegrationHubTracking.Instance.TrackStateScan();
            initialState = State.CAMERA;
        }

        /// <summary>
        /// Method to go from the Home or Catalog state to the Home state in the Animator.
        /// </summary>
        public void GoToHome()
        {
            AddCurrentStateToPreviousStateStack();
            // Home, Catalog and Settings are root screens: after the push, only the bottom entry
            // of the history is kept.
            ClearPreviousStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToHome");
            IntegrationHubTracking.Instance.TrackStateMySets();
            initialState = State.HOME;
        }

        /// <summary>
        /// Method to go from the Home or Catalog state to the Catalog state in the Animator.
        /// </summary>
        public void GoToCatalog()
        {
            AddCurrentStateToPreviousStateStack();
            ClearPreviousStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToCatalog");
            IntegrationHubTracking.Instance.TrackStateCatalog();
            initialState = State.CATALOG;
        }

        /// <summary>
        /// Method to cancel going to the Confirmation state in the Animator.
        /// </summary>
        public void CancelGoToConfirmation()
        {
            // Clears a pending trigger so that an unconsumed GoToConfirmation cannot fire later.
            animator.ResetTrigger("GoToConfirmation");
        }
        
        /// <summary>
        /// Method to go to the Confirmation state in the Animator.
        /// </summary>
        public void GoToConfirmation()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToConfirmation");
        }

        /// <summary>
        /// Method to go to the Category state in the Animator.
        /// </summary>
        public void GoToCategory()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToCategory");
        }

        /// <summary>
        /// Method to go to the Product Details state in the Animator.
        /// </summary>
        public void GoToProductDetails()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToProductDetails");
        }

        /// <summary>
        /// Method to go to the Building Ideas state in the Animator.
        /// </summary>
        public void GoToBuildingIdeas()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToBuildingIdeas");
        }

        /// <summary>
        /// Method to go to the Pdf Instructions state in the Animator.
        /// </summary>
        public void GoToPdfInstructions()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToPdfInstructions");
        }

        /// <summary>
        /// Method to go to the Pdf Viewer state in the Animator.
        /// </summary>
        public void GoToPDFViewer()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToPDFViewer");
        }

        /// <summary>
        /// Method to go to the Settings state in the Animator.
        /// </summary>
        public void GoToSettings()
        {
            AddCurrentStateToPreviousStateStack();
            ClearPreviousStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToSettings");
            IntegrationHubTracking.Instance.TrackStateSettings();
            initialState = State.SETTINGS;
        }

        /// <summary>
        /// Method to go to the Version state in the Animator.
        /// </summary>
        public void GoToVersion()
        {
            AddCurrentStateToPreviousStateStack();
            ResetBackButtonSemaphore();
            animator.SetTrigger("GoToVersion");
            IntegrationHubTracking.Instance.TrackStateVersion();
        }

        /// <summary>Sets stateChangedViaBackButton to false.</summary>
        private void ResetBackButtonSemaphore()
        {
            stateChangedViaBackButton = false;
        }

        /// <summary>Performs a peek(), and then pushes to the stack, if peek() is not new stateComingFrom.</summary>
        private void AddCurrentStateToPreviousStateStack()
        {
            // Reads the hash that the animator states write into PreviousState; it also becomes
            // the state coming from.
            int stateId = animator.GetInteger("PreviousState");
            this.stateComingFromHash = stateId;

            if (previousStateStack.Count > 0)
            {
                // Skips a push that would repeat the top entry, so two pushes in a row from one
                // state leave one entry.
                if (previousStateStack.Peek() != stateId)
                {
                    previousStateStack.Push(stateId);
                }
                else
                {
                    Debug.Log("Already in Stack!");
                }
            }
            else
            {
                previousStateStack.Push(stateId);
            }
        }

        public int GetPreviousStackSize()
        {
            if (previousStateStack == null)  return 0;
            return previousStateStack.Count;
        }

        /// <summary>Leaves only WELCOME, used when going to HOME, or CATALOG.</summary>
        public void ClearPreviousStack()
        {
            if (previousStateStack == null) return;
            // Keeps the bottom entry, which is the first state pushed since the stack was created.
            while (previousStateStack.Count > 1)
            {
                previousStateStack.Pop();
            }
        }

        /// <summary>
        /// Compares the hash from the argument state, with the peek() from the previousState stack.
        /// </summary>
        /// <param name="name">Name of the State = Hierarchy/Animator/State name</param>
        /// <returns></returns>
        public bool LastStateInTheStackIs(string name)
        {
            int hash = Animator.StringToHash(name);
            // Throws InvalidOperationException when the stack is empty.
            int stackPeek = previousStateStack.Peek();
            return hash == stackPeek;
        }

        /// <summary>
        /// Compares the hash from the argument state, with the hash given by stateComingFromHash.
        /// </summary>
        /// <param name="name">Name of the State = Hierarchy/Animator/State name</param>
        /// <returns></returns>
        public bool StateComingFromIs(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == stateComingFromHash;
        }

        /// <summary>Does a Animator.Play(state.ToString()<-capitalized). <br /> Method used when an error has ocurred and there is no other recovery</summary>
        public void ForceGoToState(State state)
        {
            // Turns an enum name into animator state names such as "Home"; PDF_VIEWER becomes
            // "Pdf_viewer".
            String lowStr = state.ToString().ToLower();
            char firstChar = lowStr[0];
            String capStr = firstChar.ToString().ToUpper() + lowStr.Substring(1);
            animator.Play(capStr);
        }

        /// <summary>back button semaphore</summary>
        private bool stateChangedViaBackButton = false;

        /// <summary>Returns whether the last state change was made via the back button.</summary>
        public bool StateChangedViaBackButton()
        {
            return stateChangedViaBackButton;
        }

        /// <summary>Pops from the stack, sets stateChangedViaBackButton, sets animator state to the poped state.  <br />Since it is a quick animation, does not really animate anything between states</summary>
        public void Back()
        {
            // Set before the transition so that states entered by Back can tell they were reached
            // this way.
            stateChangedViaBackButton = true;
            int stateId = animator.GetInteger("PreviousState"); // int from animator to know the previous state
            stateComingFromHash = stateId;

            if (previousStateStack.Count > 0)
            {
                int stateBack = previousStateStack.Pop();
                // Plays the stored hash directly, without a trigger or transition.
                animator.Play(stateBack);
            }
            else
            {
               // With no history, Back falls back to the Welcome state.
               ForceGoToState (StateManager.State.WELCOME);
            }
        }

        /// <summary>
        ///  This will force a reenter of the state without changing the previousState use Home as example
        ///  where we don't wanna enter the Welcome State even if there's something in there
        /// </summary>
        public void ReenterCurrentState()
        {
            // Layer -1 and time 0 restart the current state from its beginning without touching
            // the history.
            animator.Play(currentStateHash, -1, 0);
        }

        /// <summary> Used to propagate the hash computed in State.BehaviourEnter() method  <br />
        /// This method gets called to keep track of the animator state, ste is the state hash that should already be in the Animator.</summary>
        public void SetCurentState(int stateHash)
        {
            this.currentStateHash = stateHash;
        }
    }
}
