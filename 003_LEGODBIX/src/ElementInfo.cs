/*
 * Writes a count and a second string into two TextMeshPro labels, moves both onto the onboarding
 * UI layer, and reports one box that covers both.
 */
namespace LEGO.DBIX
{
    using TMPro;
    using UnityEngine;
    using LEGO.ModelSDK;

    [RequireComponent(typeof(TextMeshPro))]
    public class ElementInfo : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro count;

        [SerializeField]
        private TextMeshPro sap;

        public void Set(string brickCount, string brickSap)
        {
            count.text = brickCount;

            // adjust layer to ui.
            count.gameObject.layer = (int)RenderingManager.ONBOARDING_UI_LAYER;

            sap.text = brickSap;

            // adjust layer to ui.
            sap.gameObject.layer = (int)RenderingManager.ONBOARDING_UI_LAYER;
        }


        /// <summary>
        /// The result starts as the count label's bounds and is grown to enclose the second label
        /// too.
        /// </summary>
        public Bounds GetBounds()
        {
            Bounds textBounds = count.bounds;
            textBounds.Encapsulate(sap.bounds);
            return textBounds;
        }
    }

}
