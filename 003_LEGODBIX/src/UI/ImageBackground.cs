/*
 * On Awake, loads a franchise background texture from AssetCache and shows it as the sprite of the
 * required Image.
 */
using UnityEngine;
using LEGO.ModelSDK.Assets;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// This components loads a image as background for a canvas
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ImageBackground : MonoBehaviour
    {
        [SerializeField] private FranchiseData franchiseData;
        Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
            Texture2D texture = AssetCache.GetAddResource<Texture2D>("FranchiseBackgrounds/" + franchiseData.GetBackgroundTextureName());
            // The sprite covers the whole texture with a centred pivot; for example, a 1024×512
            // texture gives Rect(0, 0, 1024, 512).
            _image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
