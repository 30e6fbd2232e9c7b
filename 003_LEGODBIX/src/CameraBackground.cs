/*
 * Gives the camera backdrop a franchise texture when the component wakes. It asks the franchise
 * asset for a background texture name and loads that texture from the asset cache under the
 * FranchiseBackgrounds folder. It then puts the texture on a new copy of the background material,
 * so the serialized material itself is not changed.
 */
using UnityEngine;
using LEGO.ModelSDK.Assets;

namespace LEGO.DBIX
{
    namespace UI
    {
        public class CameraBackground : MonoBehaviour
        {
            [SerializeField] private Material backgroundMaterial;
            [SerializeField] public MeshRenderer backgroundRenderer;
            [SerializeField] private Texture2D texture;

            public Texture2D BackgroundTexture => texture;
            [SerializeField] private FranchiseData franchiseData;

            private void Awake()
            {
                // With no franchise asset assigned, the name is null and the lookup path becomes
                // only the folder prefix.
                SetTexture(franchiseData ? franchiseData.GetBackgroundTextureName() : null);
            }

            private void SetTexture(string textureName)
            {
                texture = AssetCache.GetAddResource<Texture2D>("FranchiseBackgrounds/" + textureName);
                var newMat = new Material(backgroundMaterial.shader);
                newMat.CopyPropertiesFromMaterial(backgroundMaterial);
                newMat.mainTexture = texture;
                backgroundRenderer.material = newMat;
            }
        }
    }
}
