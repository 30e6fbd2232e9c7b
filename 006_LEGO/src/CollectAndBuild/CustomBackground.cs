/*
 * Shows this object with the given sprite in its Image, or hides the whole object when passed
 * null, so null clears the background.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class CustomBackground : MonoBehaviour
    {
        public Image image;

        public void SetSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            image.sprite = sprite;
        }
    }
}
