using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Dependency Injections in lack of a better name.
    /// This class stores reference to a GameObjectLink, and sets a reference to the game object 
    /// this script is attached to in the awake function. 
    /// </summary>
    public class GameObjectLinkSetter : MonoBehaviour
    {
        [SerializeField]
        private GameObjectLink gameObjectLink;
        public GameObjectLink GameObjectLink => gameObjectLink;
        [SerializeField]
        private bool deactivateAfterSet;

        private void Awake()
        {
            // The first setter to wake up keeps the link; later ones leave it alone unless SetLink
            // is called.
            if (gameObjectLink.gameObject == null)
            {
                gameObjectLink.gameObject = gameObject;
            }
            if (deactivateAfterSet)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // This cleanup is relevant in cases where we have heirarchies that are repeatedly unloaded and loaded
            if (gameObjectLink.gameObject == gameObject)
            {
                gameObjectLink.gameObject = null;
            }
        }

        public void SetLink()
        {
            // Overwrites the link without checking, unlike Awake.
            gameObjectLink.gameObject = gameObject;
        }
    }
}
