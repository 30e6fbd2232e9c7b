using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// AssetManager holds all Product objects (instances of Product ScriptableObject) and is used to get their info.
    /// </summary>
    [CreateAssetMenu(fileName = "AssetManager", menuName = "ScriptableObjects/AssetManager", order = 1)]
    public class AssetManager : ScriptableObject
    {
        ///<summary>List of Product objects.</summary>
        public List<Product> products;

        ///<summary>Returns the associated image for a given product id (40181).</summary>
        public Sprite GetProductImageForID(string id)
        {
            // Throws NullReferenceException when no product has this id, since Find then returns
            // null.
            Product product = FindProduct(id);
            return product.productImage;
        }

        ///<summary>Returns the associated name for a given product id (40181).</summary>
        public string GetNameForID(string id)
        {
            Product product = FindProduct(id);
            return product.name;
        }

        public Sprite GetHomeImageForID(string id) {
            Product product = FindProduct(id);
            return product.homeImage;
        }

        private Product FindProduct(string id) {
            // Plain string equality; the first match is used when ids repeat.
            return products.Find(x => x.id == id);
        }


    }
}
