/*
 * Draws a styled, curved line between two points with a Unity LineRenderer. Show reads the
 * LineInfo from Data and picks and tints a material by line style. It then places the four helper
 * transforms at the data's start, end and tangent points, samples a cubic Hermite curve through
 * them into the renderer, and activates the object. Show and SetupCurveGradient both return early
 * when Data is not a LineInfo, so the object is not activated in that case.
 */
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    public class LineConfigureRenderer : BaseConfigureRenderer
    {
        /// <summary>
        /// Cached shader property ID, set per line to the straight start-to-end distance divided by
        /// the line width.
        /// </summary>
        public static readonly int SHADER_ASPECT_RATIO = Shader.PropertyToID("_AspectRatio");

        [Header("References")]
        [SerializeField] private LineRenderer curveRenderer = null;
        [SerializeField] private Transform start = null;
        [SerializeField] private Transform end = null;
        [SerializeField] private Transform startTangent = null;
        [SerializeField] private Transform endTangent = null;

        [Header("Materials")]
        [SerializeField] private Material solidMaterial = null;
        [SerializeField] private Material dashMaterial = null;
        [SerializeField] private Material dotMaterial = null;
        [SerializeField] private Material dashDotMaterial = null;
        [SerializeField] private Material dashDotDotMaterial = null;

        public override void Show()
        {
            var data = Data as LineInfo;
            if (data == null) return;

            // SetMaterial reads start and end straight from the data, so it does not depend on the
            // transforms being placed yet.
            SetMaterial(data.style, data.color, data.DepthAware);

            startTangent.position = data.startTangent;
            endTangent.position = data.endTangent;
            start.position = data.start;
            end.position = data.end;

            // Must run after the four transforms are positioned, because the curve is sampled from
            // their positions rather than from the data.
            SetupCurveGradient();
            gameObject.SetActive(true);
        }

        private void SetMaterial(LineStyle style, Color color, bool depthAware)
        {
            var data = Data as LineInfo;
            if (data == null) return;

            switch (style)
            {
                case LineStyle.Solid:
                    curveRenderer.material = solidMaterial;
                    break;
                case LineStyle.Dash:
                    curveRenderer.material = dashMaterial;
                    break;
                case LineStyle.Dot:
                    curveRenderer.material = dotMaterial;
                    break;
                case LineStyle.DashDot:
                    curveRenderer.material = dashDotMaterial;
                    break;
                case LineStyle.DashDotDot:
                    curveRenderer.material = dashDotDotMaterial;
                    break;
            }

            // A style that matches no case leaves the renderer's previous material in place, and
            // that material is then tinted.
            curveRenderer.material.color = color;

            // For example, start and end 4 units apart with size 0.5 give a ratio of 8. A size of
            // zero gives an infinite ratio.
            curveRenderer.material.SetFloat(SHADER_ASPECT_RATIO, Mathf.Abs(Vector3.Distance(data.start, data.end)) / data.size);
            // The z-test property receives 1 when the line is depth aware and 0 otherwise.
            curveRenderer.material.SetFloat(Constants.SHADER_Z_TEST, depthAware ? 1.0f : 0.0f);

        }

        public void Toggle(bool on)
        {
            gameObject.SetActive(on);
        }

        private void SetupCurveGradient()
        {
            var data = Data as LineInfo;
            if (data == null) return;

            Vector3 p0 = start.position;
            Vector3 p1 = end.position;
            // The tangent vectors point from each tangent handle to its endpoint, so moving a
            // handle away from the endpoint lengthens the tangent and bends the curve more.
            Vector3 v0 = p0 - startTangent.position;
            Vector3 v1 = p1 - endTangent.position;

            float curveLength = 0.0f;

            System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();

            // Twenty samples with t stepping by 1/19 put the first point exactly on p0 and the
            // last exactly on p1.
            for (int i = 0; i < 20; i++)
            {
                float t = (float)i / 19;
                // Cubic Hermite basis. At t = 0.5 the weights are 0.5, 0.125, 0.5 and -0.125, so
                // the midpoint is the average of p0 and p1 plus 0.125 × (v0 - v1).
                Vector3 pos = (2 * t * t * t - 3 * t * t + 1) * p0 + (t * t * t - 2 * t * t + t) * v0 + (-2 * t * t * t + 3 * t * t) * p1 + (t * t * t - t * t) * v1;

                points.Add(pos);

                // Calculate length of all segments
                if (i > 0)
                {
                    curveLength += Vector3.Distance(points[i - 1], pos);
                }
            }

            var pos2 = new System.Collections.Generic.List<Vector3>();
            var key2 = new System.Collections.Generic.List<Keyframe>();

            // Both keys hold data.size, so the width stays constant along the whole line.
            key2.Add(new Keyframe(0f, data.size));

            pos2.AddRange(points);

            key2.Add(new Keyframe(1f, data.size));

            curveRenderer.positionCount = pos2.Count;
            for (int i = 0; i < pos2.Count; ++i)
                curveRenderer.SetPosition(i, pos2[i]);

            curveRenderer.widthCurve = new AnimationCurve(key2.ToArray());
            // Stretch maps the texture once across the full length, which is why the material
            // receives the length-to-width ratio.
            curveRenderer.textureMode = LineTextureMode.Stretch;
        }
    }
}
