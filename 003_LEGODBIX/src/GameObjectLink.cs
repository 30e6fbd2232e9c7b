using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Dependency Injections in lack of a better name.
    /// Wrapper class that holds reference to a game object.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/Game Object Link")]
    public class GameObjectLink : ScriptableObject
    {
        /// <summary>
        /// A shared asset slot that scene objects fill and read, so objects can be found without
        /// direct scene references.
        /// </summary>
        public GameObject gameObject;
    }
}
