/*
 * Keeps the canvas scaler's reference resolution equal to its canvas's rendering display size,
 * refreshed every frame and whenever the viewport code calls UpdateCanvasScale.
 */
namespace LEGO.DBIX.UI.EOP
{
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;

    public class EopCanvasScaler : UnityEngine.UI.CanvasScaler
    {
        Canvas m_Canvas;
        protected override void OnEnable()
        {
            base.OnEnable();
            // UpdateCanvasScale reads this cached canvas, so it must only run after OnEnable.
            m_Canvas = GetComponent<Canvas>();
        }

        public void UpdateCanvasScale()
        {
            referenceResolution = m_Canvas.renderingDisplaySize;
        }

        void Update()
        {
            UpdateCanvasScale();
        }
    }
}
