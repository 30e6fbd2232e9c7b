/*
 * Shared asset holding the scene objects and helpers that BrickBag uses to show, number, open and
 * explode the bag.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    [CreateAssetMenu(menuName = "Brick Bag Data")]
    public class BrickBagData : ScriptableObject
    {
        public GameObject bagOpenInstance;
        public GameObject plasticBagObject;
        public BricksSwapper bricksSwapper;
        public GameObject bagOpenFx;
        public SkinnedMeshRenderer bagRenderer;
        public BagNumberGeneratorLink bagNumberGeneratorLink;
    }
}
