/*
 * On Awake, calls SetLink on each serialized GameObjectLinkSetter and keeps the GameObjectLink it
 * holds afterwards; on destroy, sets the gameObject of every kept link back to null.
 */
namespace LEGO.DBIX
{
    using UnityEngine;
    using System.Collections.Generic;

    //generic class to put the Dependency links on
    public class DependencyLinker : MonoBehaviour
    {
        [SerializeField]
        private GameObjectLinkSetter[] gameObjectLinkSetterList;

        private List<GameObjectLink> _gameObjectLinks = new List<GameObjectLink>();

        private void Awake()
        {
            for (int i = 0; i < gameObjectLinkSetterList.Length; ++i)
            {
                gameObjectLinkSetterList[i].SetLink();
                _gameObjectLinks.Add(gameObjectLinkSetterList[i].GameObjectLink);
            }
        }

        private void OnDestroy()
        {
            for (int i = 0; i < _gameObjectLinks.Count; ++i)
            {
                // Only links gathered in Awake are cleared, so the list and the array must stay in
                // step.
                _gameObjectLinks[i].gameObject = null;
            }
        }

    }
}
