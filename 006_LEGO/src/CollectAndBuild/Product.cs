using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Product holds the id, name and images of one set.
    /// </summary>
    [CreateAssetMenu(fileName = "Product", menuName = "ScriptableObjects/Product", order = 1)]
    public class Product : ScriptableObject
    {
        public string id;
        /// <summary>
        /// new hides UnityEngine.Object.name, so this is the display name, not the asset name.
        /// </summary>
        public new string name;
        public Sprite productImage;
        public Sprite homeImage;
    }
}
