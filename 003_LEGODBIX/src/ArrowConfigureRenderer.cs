/*
 * Draws a curved arrow with a LineRenderer from an ArrowInfo held in Data. Show copies the info's
 * points into four transforms, then SetupCurveGradient reads them back, samples a cubic Hermite
 * spline between the tip points, and builds matching position and width-curve lists so the line
 * narrows to zero at each enabled tip. SetupCurveCones follows the same path with a constant
 * width. These transforms are the state the methods share, so they must be placed before either
 * setup runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Subclasses read Data inside Show; with Data unset or of another type,
    /// ArrowConfigureRenderer.Show does nothing.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public abstract class BaseConfigureRenderer : MonoBehaviour
    {
        public Info Data { get; set; }

        /// <summary>
        /// Spline samples per curve: 20 samples give 19 segments, with t stepping by 1/19.
        /// </summary>
        protected const int NUMBER_OF_POINTS = 20;

        public abstract void Show();
    }

    public class ArrowConfigureRenderer : BaseConfigureRenderer
    {
        /// <summary>
        /// World-space length cut from each enabled end of the spline and drawn as the tapered tip;
        /// it is also added to the measured length.
        /// </summary>
        private const float ARROW_TIP_SIZE = 0.45f;
        /// <summary>
        /// Fraction of tipPoint used as a tiny gap between the tip's last keyframe and the body
        /// width, so the width change is nearly a step.
        /// </summary>
        private const float ROUNDNESS_PERCENT = 0.005f;
        private const float ARROW_BASE_WIDTH = 0.35f;   // Constant width of actual line, dictated by art style.
        private const float ARROW_TIP_WIDTH = 0f;

        [Header("References")] [SerializeField] private LineRenderer curveRenderer;
        [SerializeField] private Transform headTip;
        [SerializeField] private Transform tailTip;
        [SerializeField] private Transform headTangent;
        [SerializeField] private Transform tailTangent;

        [Header("Materials")]
        [SerializeField] private Material curveMaterialGradient;
        [SerializeField] private Material curveMaterialCones;

        /// <summary>
        /// Returns the arc length of the Hermite curve by integrating |P'(t)| over [0, 1]. The
        /// coefficients come from differentiating the four basis functions used in the setup
        /// methods, giving P'(t) = c1 + c2 t + c3 t².
        /// </summary>
        private float ComputeSplineLength(Vector3 start, Vector3 startTangent, Vector3 end, Vector3 endTangent)
        {
            // Via https://gamedev.stackexchange.com/a/28612/140332
            // This is a Hermite spline described by a start point <start> with
            // tangent <startTangent> and end point <end> with tangent <endTangent>.

            // https://math.stackexchange.com/a/797342/417214
            // Solve the tangent length function as P'(t) = 3(c3-c2 + c1)t^2 + 2(c2-2*c1)*t + c1
            // for c1=1
            var c1 = startTangent;
            var c2 = 6 * (end - start) - 4 * startTangent - 2 * endTangent;
            var c3 = 6 * (start - end) + 3 * (startTangent + endTangent);

            // Gauss-Legendre quadrature to estimate curve length 
            var quadraturePoints = new Dictionary<float, float>
        {
            // Abscissae and weights for n=5.
            { 0f, 0.5688889f },
            { -0.5384693f, 0.47862867f },
            { 0.5384693f, 0.47862867f },
            { -0.90617985f, 0.23692688f },
            { 0.90617985f, 0.23692688f },
        };

            // Compute magnitude of the tangent with 5th degree quadrature
            var tangentMagnitude = 0f;
            // Entry order does not matter because the terms are summed; the weights add up to 2,
            // the length of [-1, 1].
            foreach (var keyValue in quadraturePoints)
            {
                // Scale quadrature point from [-1, 1] to [0, 1] with x_scaled = 0.5(x + 1).
                var point = 0.5f * (1 + keyValue.Key);

                // P'(t)
                var tangent = c1 + point * (c2 + point * c3);
                // Weighted speed at each sample; for example, abscissa 0 maps to t = 0.5 and has
                // weight 0.5688889.
                tangentMagnitude += tangent.magnitude * keyValue.Value;
            }

            // Scale by the interval length.
            return 0.5f * tangentMagnitude;
        }

        public override void Show()
        {
            if (Data is ArrowInfo info)
            {

                Material material = null;


                if (material == null)
                {
                    // A new material on the Unlit/Color shader, tinted with the arrow color, is
                    // created on every call.
                    curveRenderer.material = new Material(Shader.Find("Unlit/Color")) { color = info.color };
                }
                else
                {
                    curveRenderer.material = material;
                    curveRenderer.material.color = info.color;
                }

                // Transform state
                headTangent.position = info.startTangent;
                tailTangent.position = info.endTangent;
                headTip.position = info.start;
                tailTip.position = info.end;

                // Must follow the transform writes, because SetupCurveGradient derives the spline
                // only from these transforms. A tangent vector is the tip position minus its
                // handle position, so the handle sits behind the tip, and its distance sets how
                // strongly the curve bends there.
                SetupCurveGradient();

                // Activated only after the geometry is built.
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shows or hides the arrow without rebuilding the line.
        /// </summary>
        public void Toggle(bool on)
        {
            gameObject.SetActive(on);
        }

        /// <summary>
        /// Same geometry as SetupCurveGradient, but every width keyframe is ARROW_BASE_WIDTH and
        /// the texture is tiled along the line rather than stretched.
        /// </summary>
        private void SetupCurveCones()
        {
            if (Data is ArrowInfo info)
            {
                var start = headTip.position;
                var end = tailTip.position;

                var startTangent = start - headTangent.position;
                var endTangent = end - tailTangent.position;

                var length = 0f;

                if (info.startTip)
                {
                    var normalized = Vector3.Normalize(startTangent);
                    start += normalized * ARROW_TIP_SIZE;
                    length += ARROW_TIP_SIZE;
                }

                if (info.endTip)
                {
                    var normalized = Vector3.Normalize(endTangent);
                    end -= normalized * ARROW_TIP_SIZE;
                    length += ARROW_TIP_SIZE;
                }

                var points = new List<Vector3>();
                for (var i = 0; i < NUMBER_OF_POINTS; i++)
                {
                    var t = i / (NUMBER_OF_POINTS - 1f);
                    //           f hermite                             tg1                  f hermite                              tg2
                    var nextPoint = (2 * t * t * t - 3 * t * t + 1) * start + (t * t * t - 2 * t * t + t) * startTangent + (-2 * t * t * t + 3 * t * t) * end + (t * t * t - t * t) * endTangent;
                    points.Add(nextPoint);

                    if (i > 0)
                    {
                        length += Vector3.Distance(points[i - 1], nextPoint);
                    }
                }

                var tipPoint = ARROW_TIP_SIZE / length; // A point on the spline slightly up the length where the arrow tip should be.
                var baseRoundness = tipPoint * ROUNDNESS_PERCENT;

                var positions = new List<Vector3>();
                var keyframes = new List<Keyframe>();

                if (info.startTip)
                {
                    positions.Add(headTip.position);
                    keyframes.Add(new Keyframe(0f, ARROW_BASE_WIDTH));
                    keyframes.Add(new Keyframe(tipPoint, ARROW_BASE_WIDTH));
                    keyframes.Add(new Keyframe(tipPoint + baseRoundness, ARROW_BASE_WIDTH));
                }
                else
                {
                    keyframes.Add(new Keyframe(0f, ARROW_BASE_WIDTH));
                }

                positions.AddRange(points);

                if (info.endTip)
                {
                    positions.Add(tailTip.position);
                    keyframes.Add(new Keyframe(1f - tipPoint - baseRoundness, ARROW_BASE_WIDTH));
                    keyframes.Add(new Keyframe(1f - tipPoint, ARROW_BASE_WIDTH));
                    keyframes.Add(new Keyframe(1f, ARROW_BASE_WIDTH));
                }
                else
                {
                    keyframes.Add(new Keyframe(1f, ARROW_BASE_WIDTH));
                }

                curveRenderer.positionCount = positions.Count;
                for (var i = 0; i < positions.Count; i++)
                {
                    curveRenderer.SetPosition(i, positions[i]);
                }
                curveRenderer.widthCurve = new AnimationCurve(keyframes.ToArray());
                curveRenderer.textureMode = LineTextureMode.Tile;
            }
        }

        /// <summary>
        /// The spline runs between points pulled in from each enabled tip, and each tip transform
        /// is added as an extra first or last position so the tapered end covers that gap.
        /// </summary>
        private void SetupCurveGradient()
        {
            if (Data is ArrowInfo info)
            {
                var start = headTip.position;
                var end = tailTip.position;

                var startTangent = start - headTangent.position;
                var endTangent = end - tailTangent.position;

                var length = 0f;

                // Moving start forward along its tangent by ARROW_TIP_SIZE leaves room for the
                // tip. Length starts with that cut so that tipPoint is measured against the whole
                // drawn line.
                if (info.startTip)
                {
                    var normalized = Vector3.Normalize(startTangent);
                    start += normalized * ARROW_TIP_SIZE;
                    length += ARROW_TIP_SIZE;
                }

                if (info.endTip)
                {
                    var normalized = Vector3.Normalize(endTangent);
                    end -= normalized * ARROW_TIP_SIZE;
                    length += ARROW_TIP_SIZE;
                }

                var points = new List<Vector3>();
                for (var i = 0; i < NUMBER_OF_POINTS; i++)
                {
                    // t runs from 0 to 1 inclusive, so the first and last samples equal start and
                    // end exactly.
                    var t = i / (NUMBER_OF_POINTS - 1f);
                    //           f hermite                             tg1                  f hermite                              tg2
                    var nextPoint = (2 * t * t * t - 3 * t * t + 1) * start + (t * t * t - 2 * t * t + t) * startTangent + (-2 * t * t * t + 3 * t * t) * end + (t * t * t - t * t) * endTangent;
                    points.Add(nextPoint);

                    if (i > 0)
                    {
                        // Polyline length over 19 segments, a close estimate of the arc length.
                        length += Vector3.Distance(points[i - 1], nextPoint);
                    }
                }

                // Width-curve keys are fractions of the line's length, so the tip size is
                // converted to one. Example: a length of 9 gives tipPoint 0.05 and baseRoundness
                // 0.00025.
                var tipPoint = ARROW_TIP_SIZE / length; // A point on the spline slightly up the length where the arrow tip should be.
                var baseRoundness = tipPoint * ROUNDNESS_PERCENT;


                var positions = new List<Vector3>();
                var keyframes = new List<Keyframe>();

                // With a start tip, the width rises from 0 at the head to ARROW_BASE_WIDTH at
                // tipPoint, then to info.size just after. Without one, the body width starts at 0.
                if (info.startTip)
                {
                    positions.Add(headTip.position);
                    keyframes.Add(new Keyframe(0f, 0f));
                    keyframes.Add(new Keyframe(tipPoint, ARROW_BASE_WIDTH));
                    keyframes.Add(new Keyframe(tipPoint + baseRoundness, info.size));
                }
                else
                {
                    keyframes.Add(new Keyframe(0f, info.size));
                }

                positions.AddRange(points);

                if (info.endTip)
                {
                    positions.Add(tailTip.position);
                    // Mirror of the start tip, with the widths in reverse order.
                    keyframes.Add(new Keyframe(1f - tipPoint - baseRoundness, info.size));
                    keyframes.Add(new Keyframe(1f - tipPoint, ARROW_BASE_WIDTH));
                    keyframes.Add(new Keyframe(1f, 0f));
                }
                else
                {
                    keyframes.Add(new Keyframe(1f, info.size));
                }

                // positionCount is set before the writes. It is 20 plus one for each enabled tip,
                // so 20 to 22.
                curveRenderer.positionCount = positions.Count;
                for (var i = 0; i < positions.Count; i++)
                {
                    curveRenderer.SetPosition(i, positions[i]);
                }
                curveRenderer.widthCurve = new AnimationCurve(keyframes.ToArray());
                // Stretch maps the texture once over the whole line.
                curveRenderer.textureMode = LineTextureMode.Stretch;
            }
        }
    }
}
