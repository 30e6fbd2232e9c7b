using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// An information HUD parented to the BrickBag component
    /// </summary>
    public class BrickBagSelector : MonoBehaviour
    {
        public BrickBag BrickBag { get; private set; }

        [Header("Prefabs")] [SerializeField] private GameObject brickBagPrefab;

        private void Awake()
        {
            // The bag is created as a child of this object in Awake, so BrickBag is null before
            // Awake runs.
            BrickBag = Instantiate(brickBagPrefab, transform).GetComponent<BrickBag>();
        }
    }
}
