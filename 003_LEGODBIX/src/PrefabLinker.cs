using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Dependency Injections in lack of a better name. I'll call it Prefab Linker.
    /// This class instantiate a referenced prefab as a child to the game object it's attached to.
    /// </summary>
    public class PrefabLinker : MonoBehaviour
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private bool inactiveAfterAwake;

        private void Awake()
        {
            // The instance is created before any deactivation, so it exists as a child even when
            // the parent is then turned off.
            Instantiate(prefab, transform);
            if (inactiveAfterAwake)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
