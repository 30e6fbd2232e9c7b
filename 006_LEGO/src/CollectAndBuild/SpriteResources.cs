/*
 * Scene-wide holder of sprites assigned in the inspector, reached through a lazily found static
 * Instance. Its Awake registers the instance and loads the app start background from Resources. It
 * carries a lower ScriptExecutionOrder value than StartScreenBackgroundApplier (-1000 against
 * -500), which reads that background in its own Awake.
 */
using UnityEngine;
using LEGO.Core.Utilities;

namespace LEGO.CollectAndBuild
{
    [ScriptExecutionOrder(-1000)]
    public class SpriteResources : MonoBehaviour
    {
        static SpriteResources _instance;
        public static SpriteResources Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SpriteResources>();
                }
                return _instance;
            }
        }

#region sprites in use

        public Sprite sprImageNavigationPrevious;
        public Sprite sprImageNavigationNext;
        public Sprite sprImageNavigationCurrent;
        public Sprite sprBuildButtonBlue;
        public Sprite sprBuildButtonGreen;
        public Sprite sprBuildButtonYellow;
        public Sprite sprAppStartBackground;

#endregion

        void Awake()
        {
            // The first instance to wake keeps the slot; later ones still load their sprite but
            // are never registered.
            if (_instance == null)
            {
                _instance = this;
            }
            LoadDynamicSprites();
        }

        void LoadDynamicSprites()
        {
            sprAppStartBackground = Resources.Load<Sprite>("SplashScreensUsedInAppUI/ios_1242x2208");
        }
    }
}
