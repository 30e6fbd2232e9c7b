/*
 * Maps each state to the screen that shows it and switches screens when a state is entered.
 * Screens are registered from the list in Awake, and if two share a state the first one listed
 * wins. ChangeTo hides the current screen and shows the new one; a state with no screen changes
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild 
{
    using ScreenManagement;

    public class ScreenManager : Singleton<ScreenManager> 
    {
        private Dictionary<StateManager.State, Screen> stateToScreen;
        public List<Screen> screens;
        private Screen currentScreen;
        
        public StateManager stateManager;

        void Awake()
        {
            stateToScreen = new Dictionary<StateManager.State, Screen>();
            Init();
        }

        void Init()
        {
            foreach( Screen screen in screens) 
            {
                RegisterScreen(screen, screen.associatedState);
            }
        }
        
        public void RegisterScreen(Screen screen, StateManager.State state) 
        {
            if (!stateToScreen.ContainsKey(state))
            {
                stateToScreen.Add(state, screen);
            }
        }

        public void ChangeTo(StateManager.State state) 
        {
            Screen screen = null;
            
            if (stateToScreen.ContainsKey(state))
            {
                screen = stateToScreen[state];
            }
            
            
            if (screen != null) 
            {
                // Re-entering the same state deactivates the screen without its hide animation, so
                // SetVisible can show it again from the start.
                if (currentScreen == screen)
                {
                    currentScreen.gameObject.SetActive(false);
                }
                else if (currentScreen != null) 
                {
                    currentScreen.SetVisible(false);
                }

                currentScreen = screen;

                // When the change came from the back button, the screen is not moved in the
                // sibling order.
                currentScreen.SetVisible(true, !stateManager.StateChangedViaBackButton());
            }
        }

        public void HideAllScreens() 
        {
            foreach(Screen screen in screens) 
            {
                // Init deactivates each screen and caches its CanvasGroup, which SetVisible and
                // the animation callbacks rely on.
                screen.Init();
            }
        }
    }        
}
