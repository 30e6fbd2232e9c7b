/*
 * At Awake, puts the start background sprite from SpriteResources onto this object's Image, if it
 * has one.
 */
using UnityEngine;
using UnityEngine.UI;
using LEGO.Core.Utilities;

namespace LEGO.CollectAndBuild
{
    [ScriptExecutionOrder(-500)]
    public class StartScreenBackgroundApplier : MonoBehaviour
    {
        void Awake()
        {
            Image image = GetComponent<Image>();
            if (image != null)
            {
                image.sprite = SpriteResources.Instance.sprAppStartBackground;
            }
        }
    }
}
