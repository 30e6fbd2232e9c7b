/*
 * Switches an Image between an on sprite and an off sprite, starting in the off state from Awake.
 * SetSprite can assign any other sprite directly, and the next SetOn call replaces it.
 */
using LEGO.Core.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class ImageStateSwitcher : MonoBehaviour
    {
        public Image image;
        public Sprite onSprite;
        public Sprite offSprite;

        public Image GetImage()
        {
            return image;
        }

        public void SetSprite(Sprite sprite)
        {
            image.sprite = sprite;
        }

        public void Awake()
        {
            SetOn(false);
        }

        public void SetOn(bool b)
        {
            if (b)
            {
                image.sprite = onSprite;
            }
            else
            {
                image.sprite = offSprite;
            }
        }
    }
}
