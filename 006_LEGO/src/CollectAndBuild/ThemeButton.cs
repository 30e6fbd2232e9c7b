/*
 * A ButtonID holding a theme name and an icon Image whose sprite falls back to a default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class ThemeButton : ButtonID
    {
        public Image image;
        public Sprite defaultSprite;
        public string themeName;
        public Image background;
        public void SetSprite(Sprite sprite)
        {
            // A null sprite shows the default, centered at native size. A later real sprite keeps
            // those anchors and that size.
            if (sprite == null)
            {
                image.sprite = defaultSprite;
                image.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                image.SetNativeSize();
            }
            else
            {
                image.sprite = sprite;
            }
        }
        public void SetThemeName(string name)
        {
            themeName = name;
        }
    }
}
