/*
 * Peels a sticker mesh off its surface along a path running between two opposite corners of its UV
 * layout. Initialize tessellates the mesh and copies its rest-pose arrays. It then picks the start
 * and end tips, samples control points on the surface between them, fits one curve through those
 * points and one through copies pushed out along their normals, and gives every vertex a flat
 * coordinate along the tip-to-tip line. UpdateMesh bends the vertices around a cylinder at the
 * point on the curve chosen by progress. The CoAnimate coroutine drives progress from one down to
 * zero, then restores the tessellated shared mesh and raises the finished event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Expects a MeshFilter and a MeshRenderer on the same object. Initialize must run before
    /// UpdateMesh, because UpdateMesh reads the curves and per-vertex data that Initialize builds.
    /// </summary>
    public class StickerAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Radius of the bend cylinder in mesh units. Together with peelAngle it gives the arc
        /// length of the bend, peelLength = angle in radians × radius, so 90° and 0.5 give about
        /// 0.785.
        /// </summary>
        public float radius = 0.5f;
        /// <summary>
        /// Number of UV samples between the tips, both tips included. Interior samples that land
        /// outside every triangle are dropped, so the curves can get fewer points. ComputeCurve
        /// needs at least three.
        /// </summary>
        public int controlPointsCount = 15;
        /// <summary>
        /// Angle in degrees that the lifted part turns through. Vertices past the arc continue in a
        /// straight line at this angle.
        /// </summary>
        public float peelAngle = 90f;
        /// <summary>
        /// Seconds for progress to fall from one to zero in each cycle. The default is read from
        /// the application's configuration when the component is created.
        /// </summary>
        public float duration = DbixApplication.Instance.DbixAppConfig.StickerAnimationDuration;
        /// <summary>
        /// Seconds that progress holds at zero between cycles. It only shows when loop is set.
        /// </summary>
        public float pause = 1f;
        /// <summary>
        /// Length of the straight piece appended past the end tip. It lets the peel line at
        /// progress one reach beyond the last control point.
        /// </summary>
        public float extraLen = 1.2f;
        [Range(0f, 1f)]
        public float progress = 0f;
        /// <summary>
        /// The largest extent of the mesh bounds is divided by this to give the maximum edge length
        /// for tessellation. For example, 2 units / 20 = 0.1.
        /// </summary>
        public int divisions = 20;
        /// <summary>
        /// While set, Update restarts the animation whenever none is running, and CoAnimate keeps
        /// cycling instead of ending at zero.
        /// </summary>
        public bool loop = false;
        /// <summary>
        /// Hides the renderer during the start delay in CoAnimate.
        /// </summary>
        public bool startHidden = false;
        /// <summary>
        /// Raised at the end of CoAnimate. StopAnimation does not raise it.
        /// </summary>
        public event Action OnStickerAnimationFinished;
        /// <summary>
        /// Of the two chosen tips, the one nearer to this point becomes the start tip.
        /// </summary>
        private Vector3 _cameraPosition = Vector3.zero;

        #region Private fields
        /// <summary>
        /// Inside ComputeTips these first hold indices into its candidate list. They are
        /// overwritten with mesh vertex indices at the end.
        /// </summary>
        private int _startVtx;
        private int _endVtx;

        private Vector2 _startUV;
        private Vector2 _endUV;

        private Vector3 _startPos;
        private Vector3 _endPos;

        private Vector3 _startNorm;
        private Vector3 _endNorm;

        /// <summary>
        /// Rest-pose arrays of the tessellated mesh. UpdateMesh reads _vertices but writes its
        /// results to a new array.
        /// </summary>
        private Vector3[] _vertices = null;
        private Vector3[] _normals = null;
        private Vector2[] _uv = null;
        private int[] _indices = null;
        /// <summary>
        /// Per vertex: x is the distance along the start-to-end axis in scaled UV space, and y is
        /// the signed sideways offset from that axis.
        /// </summary>
        private Vector4[] _meshData = null;

        /// <summary>
        /// _mesh is the working mesh whose vertices are rewritten every update. _bkMesh is the
        /// tessellated shared mesh that ResetMesh puts back.
        /// </summary>
        private Mesh _mesh = null;
        private Mesh _bkMesh = null;
        private MeshFilter _meshFilter = null;
        /// <summary>
        /// Non-null while an animation runs. StartAnimation and Update check it so they do not
        /// start a second coroutine.
        /// </summary>
        private Coroutine _coroutine = null;

        /// <summary>
        /// Samples per segment used to build its arc-length table.
        /// </summary>
        private const int _nPoints = 100;
        /// <summary>
        /// Both curves are built from the same number of control points, so they have the same
        /// segment layout. A (segment, parameter) pair found on the position curve can therefore be
        /// evaluated on the normal-offset curve.
        /// </summary>
        private CurveData _positionsCurve = null;
        private CurveData _normalsOffsetCurve = null;
        private List<ControlPoint> _controlPoints;

        /// <summary>
        /// OnValidate compares against this so the mesh is rebuilt only when progress actually
        /// changed.
        /// </summary>
        private float lastProgress;

        public class ControlPoint
        {
            public Vector3 pos;
            public Vector3 norm;
        };

        /// <summary>
        /// One polynomial piece p(t) = a·t³ + b·t² + c·t + d for t in [0, 1], plus a table of
        /// cumulative chord lengths that maps a distance along the piece back to t.
        /// </summary>
        public class SegmentData
        {
            /// <summary>
            /// points holds 100 interior samples at t = 1/101 … 100/101. lengths holds 102 entries:
            /// 0 at t = 0, the running total at each sample, and the full length at t = 1.
            /// </summary>
            private Vector3[] points = new Vector3[_nPoints];
            private float[] lengths = new float[_nPoints + 2];

            // cubic
            public Vector3 a;
            public Vector3 b;
            public Vector3 c;
            public Vector3 d;

            public float length { get; private set; }
            public Vector3 Evaluate(float t)
            {
                // Horner evaluation of the cubic.
                return ((a * t + b) * t + c) * t + d;
            }
            public Vector3 EvalTangent(float t)
            {
                // Derivative 3a·t² + 2b·t + c, in Horner form.
                return (3f * a * t + 2f * b) * t + c;
            }

            // p0 = 0, p1 = 1, t0 = 2, t1 = 3
            public void SetCubic(
              Vector3 p0, Vector3 p1,
              Vector3 t0, Vector3 t1)
            {
                // Hermite form: p(0) = p0, p'(0) = t0, p(1) = a+b+c+d = p1 and p'(1) = 3a+2b+c =
                // t1, which can be checked by substituting the four lines.
                a = t1 + t0 + p0 * 2f - p1 * 2f;
                b = p1 * 3f - p0 * 3f - t1 - t0 * 2f;
                c = t0;
                d = p0;
            }
            public void SetQuad0(
              Vector3 p0, Vector3 p1, Vector3 t1)
            {
                a = Vector3.zero;
                // Quadratic with p(0) = p0, p(1) = b+c+d = p1 and end derivative 2b+c = t1. The
                // start direction is left free.
                b = t1 - p1 + p0;
                c = p1 * 2f - p0 * 2f - t1;
                d = p0;
            }
            public void SetQuad1(
              Vector3 p0, Vector3 p1, Vector3 t0)
            {
                a = Vector3.zero;
                // Quadratic with p(0) = p0, start derivative t0 and p(1) = p1. The end direction
                // is left free.
                b = p1 - p0 - t0;
                c = t0;
                d = p0;
            }
            public void SetLinear(Vector3 p0, Vector3 p1)
            {
                // Straight line from p0 to p1 with constant derivative p1 − p0.
                a = Vector3.zero;
                b = Vector3.zero;
                c = p1 - p0;
                d = p0;
            }

            /// <summary>
            /// Approximates arc length by the polyline through d, the 100 samples and a+b+c+d. It
            /// must run before any length-based evaluation, because the lengths table starts at
            /// zero.
            /// </summary>
            public void ComputeLength()
            {
                for(int i = 0; i < _nPoints; ++i) {
                    float t = (float)(i + 1) / (float)(_nPoints + 1);
                    points[i] = Evaluate(t);
                }
                Vector3 p0 = d;
                Vector3 p3 = a + b + c + d;

                // first
                lengths[0] = 0f;
                // second is the distance to the first point of the curve
                lengths[1] = Vector3.Distance(points[0], p0);
                for (int i = 1; i < _nPoints; ++i) {
                    lengths[i+1] = Vector3.Distance(points[i], points[i-1]) + lengths[i];
                }
                // before last is the distance to the last point of the curve
                lengths[_nPoints + 1] = Vector3.Distance(p3, points[_nPoints-1]) + lengths[_nPoints];

                length = lengths[_nPoints + 1];
            }
            /// <summary>
            /// Finds the first table entry greater than l and interpolates t between that entry and
            /// the one before. Because lengths[i−1] ≤ l &lt; lengths[i], the divisor is positive.
            /// Example: with lengths[1] = 0.02 and l = 0.01, alpha = 0.5 and t = 0.5/101 ≈ 0.005.
            /// Negative l gives 0, and l at or past the full length gives 1.
            /// </summary>
            public float LenghtToRatio(float l)
            {
                if (l < 0f)
                    return 0f;
                for (int i = 1; i < _nPoints + 2; ++i) {
                    if(lengths[i] > l) {
                        float alpha = (l - lengths[i - 1]) / (lengths[i] - lengths[i - 1]);
                        float high = (float)i / (float)(_nPoints + 1);
                        float low = (float)(i - 1) / (float)(_nPoints + 1);
                        return low + (high - low) * alpha;
                    }
                }
                return 1f;
            }
            /// <summary>
            /// Gives the point at distance l along this piece, so equal steps in l move roughly
            /// equal distances, which equal steps in t would not.
            /// </summary>
            public Vector3 EvaluateByLength(float l)
            {
                // find the segment corresponding to lenght
                // compute remaining length for that segment (value from 0 to 1)
                // evaluate segment data with that value
                float ratio = LenghtToRatio(l);
                return Evaluate(ratio);
            }
            public Vector3 EvaluateTangentByLength(float l)
            {
                // find the segment corresponding to lenght
                // compute remaining length for that segment (value from 0 to 1)
                // evaluate segment data with that value
                float ratio = LenghtToRatio(l);
                return EvalTangent(ratio);
            }
        };

        /// <summary>
        /// Segments joined end to end. length is their sum and is valid only after ComputeLength.
        /// </summary>
        public class CurveData
        {
            public List<SegmentData> segments;
            public float length { get; private set; }
            public void ComputeLength()
            {
                length = 0f;
                for (int i = 0; i < segments.Count; ++i) {
                    segments[i].ComputeLength();
                    length += segments[i].length;
                }
            }
            /// <summary>
            /// Clamps l to [0, length], then subtracts segment lengths until the remainder fits a
            /// segment. Example: with segment lengths 2 and 3, l = 4 lands 2 units into the second
            /// segment. If rounding leaves a remainder after the last segment, that segment's end
            /// point is returned.
            /// </summary>
            public Vector3 Evaluate(float l)
            {
                l = Mathf.Clamp(l, 0f, length);
                for(int i = 0; i < segments.Count; ++i) {
                    if(l <= segments[i].length) {
                        return segments[i].EvaluateByLength(l);
                    }
                    l -= segments[i].length;
                }
                int k = segments.Count - 1;
                return segments[k].EvaluateByLength(segments[k].length);
            }
            /// <summary>
            /// Same walk as Evaluate, but returns the derivative of the chosen segment, which is
            /// not normalized.
            /// </summary>
            public Vector3 EvaluateTangent(float l)
            {
                l = Mathf.Clamp(l, 0f, length);
                for (int i = 0; i < segments.Count; ++i) {
                    if (l <= segments[i].length) {
                        return segments[i].EvaluateTangentByLength(l);
                    }
                    l -= segments[i].length;
                }
                int k = segments.Count - 1;
                return segments[k].EvaluateTangentByLength(segments[k].length);
            }
            /// <summary>
            /// k is a fraction of the total length, so 0.5 evaluates the midpoint by distance.
            /// </summary>
            public Vector3 EvaluateRel(float k)
            {
                return Evaluate(k * length);
            }
            /// <summary>
            /// Same walk as Evaluate, returning the segment index and its t instead of a point. If
            /// no segment matches, it falls back to (0, 0).
            /// </summary>
            public void GetCoords(float l, out int seg, out float ratio)
            {
                l = Mathf.Clamp(l, 0f, length);
                for (int i = 0; i < segments.Count; ++i) {
                    if (l <= segments[i].length) {
                        seg = i;
                        ratio = segments[i].LenghtToRatio(l);
                        return;
                    }
                    l -= segments[i].length;
                }
                seg = 0;
                ratio = 0f;
            }
            /// <summary>
            /// Evaluates directly by segment and parameter, with no length mapping.
            /// </summary>
            public Vector3 Evaluate(int iSeg, float ratio)
            {
                return segments[iSeg].Evaluate(ratio);
            }
        };
        #endregion

        /// <summary>
        /// Picks two opposite corners of the UV layout as start and end tips and stores their UV,
        /// position, normal and vertex index. The tip nearer the camera becomes the start.
        /// </summary>
        protected void ComputeTips()
        {
            // compute mesh scale
            Vector2 meshSize = ComputeMeshSize();

            // extremes of the uv map
            int n = _uv.Length;
            int closestTopLeft = 0;
            int closestTopRight = 0;
            int closestBottomLeft = 0;
            int closestBottomRight = 0;

            // Bounding box of all UVs.
            Vector2 minUV = _uv[0];
            Vector2 maxUV = _uv[0];

            for (int i = 1; i < n; ++i) {
                minUV = Vector2.Min(minUV, _uv[i]);
                maxUV = Vector2.Max(maxUV, _uv[i]);
            }

            // The per-corner tolerance is the full UV extent on one axis and a tenth of it on the
            // axis chosen by the larger world size. Example: mesh size (4, 1) and UV extent (1, 1)
            // give delta (0.1, 1), so candidates lie near the min-u or max-u edge.
            Vector2 delta = maxUV - minUV;
            if (meshSize.x > meshSize.y) {
                delta.x /= 10f;
            } else {
                delta.y /= 10f;
            }

            List<Vector2> minimums = new List<Vector2>();
            List<int> srcIndices = new List<int>();
            // Collects vertices close to the min corner or to the max corner, while srcIndices
            // maps each candidate back to its vertex. The continue keeps a vertex from being added
            // twice.
            for (int i = 0; i < n; ++i) {
                Vector2 diff = _uv[i] - minUV;
                if (diff.x < delta.x && diff.y < delta.y) {
                    minimums.Add(_uv[i]);
                    srcIndices.Add(i);
                    continue;
                }
                diff = maxUV - _uv[i];
                if (diff.x < delta.x && diff.y < delta.y) {
                    minimums.Add(_uv[i]);
                    srcIndices.Add(i);
                    continue;
                }
            }
            // Smaller UV y is labelled top.
            Vector2 topLeft = minUV;
            Vector2 topRight = new Vector2(maxUV.x, minUV.y);
            Vector2 bottomLeft = new Vector2(minUV.x, maxUV.y);
            Vector2 bottomRight = maxUV;

            // Seeds each corner's best distance with candidate 0, which matches the closest
            // indices starting at 0. The vertex holding minUV passes the first test whenever both
            // delta components are positive, so the list is then non-empty.
            float minDistanceTopLeft = Vector2.Distance(minimums[0],topLeft);
            float minDistanceTopRight = Vector2.Distance(minimums[0], topRight);
            float minDistanceBottomLeft = Vector2.Distance(minimums[0], bottomLeft);
            float minDistanceBottomRight = Vector2.Distance(minimums[0], bottomRight);

            n = minimums.Count;
            for (int i = 1; i < n; ++i) {
                float tmp = Vector2.Distance(minimums[i], topLeft);
                if (tmp < minDistanceTopLeft) {
                    minDistanceTopLeft = tmp;
                    closestTopLeft = i;
                }
                tmp = Vector2.Distance(minimums[i], topRight);
                if (tmp < minDistanceTopRight) {
                    minDistanceTopRight = tmp;
                    closestTopRight = i;
                }
                tmp = Vector2.Distance(minimums[i], bottomLeft);
                if (tmp < minDistanceBottomLeft) {
                    minDistanceBottomLeft = tmp;
                    closestBottomLeft = i;
                }
                tmp = Vector2.Distance(minimums[i], bottomRight);
                if (tmp < minDistanceBottomRight) {
                    minDistanceBottomRight = tmp;
                    closestBottomRight = i;
                }
            }

            // Sums the squared gaps between each diagonal's corners and their nearest candidates.
            // The diagonal whose corners are matched more closely is kept, so TL–BR is used unless
            // its fit is worse than BL–TR.
            float a2 = minDistanceTopLeft * minDistanceTopLeft + minDistanceBottomRight * minDistanceBottomRight;
            float b2 = minDistanceTopRight * minDistanceTopRight + minDistanceBottomLeft * minDistanceBottomLeft;
            if (a2 > b2) {
                _startVtx = closestBottomLeft;
                _endVtx = closestTopRight;
            } else {
                _startVtx = closestTopLeft;
                _endVtx = closestBottomRight;
            }
            // Converts candidate indices to mesh vertex indices, then swaps them so the start is
            // the one nearer the camera.
            int s = srcIndices[_startVtx];
            int e = srcIndices[_endVtx];
            if(Vector3.Distance(_vertices[s], _cameraPosition) > Vector3.Distance(_vertices[e], _cameraPosition)) {
                int tmp = s;
                s = e;
                e = tmp;
            }

            _startUV = _uv[s];
            _endUV = _uv[e];

            _startPos = _vertices[s];
            _endPos = _vertices[e];

            _startNorm = _normals[s];
            _endNorm = _normals[e];

            // From here on the tip indices refer to mesh vertices.
            _startVtx = s;
            _endVtx = e;
        }
        /// <summary>
        /// Determinant of the 3×3 matrix whose columns are a, b and c, expanded by the rule of
        /// Sarrus.
        /// </summary>
        protected float Determinant(Vector3 a, Vector3 b, Vector3 c)
        {
            return a.x * b.y * c.z + b.x * c.y * a.z + c.x * a.y * b.z - a.x * c.y * b.z - b.x * a.y * c.z - c.x * b.y * a.z;
        }
        /// <summary>
        /// Cramer's rule on UVs lifted to (u, v, 1): each weight is the determinant with the target
        /// replacing one corner, divided by the full one. Example: triangle (0,0), (1,0), (0,1)
        /// with target (0.25, 0.25) gives (0.5, 0.25, 0.25). Returns true only when all three
        /// weights lie in [0, 1], edges included.
        /// </summary>
        protected bool GetBarycentricCoords(Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 tgtUv, out Vector3 baryCoords)
        {
            Vector3 v0 = new Vector3(uv0.x, uv0.y, 1f);
            Vector3 v1 = new Vector3(uv1.x, uv1.y, 1f);
            Vector3 v2 = new Vector3(uv2.x, uv2.y, 1f);
            Vector3 v3 = new Vector3(tgtUv.x, tgtUv.y, 1f);

            float A = Determinant(v0, v1, v2);
            float A1 = Determinant(v3, v1, v2);
            float A2 = Determinant(v0, v3, v2);
            float A3 = Determinant(v0, v1, v3);

            // A near-zero determinant means a degenerate UV triangle. It is rejected with weights
            // of −1.
            if (Mathf.Abs(A) < 1e-5) {
                baryCoords = - Vector3.one;
                return false;
            } 

            baryCoords = new Vector3(A1 / A, A2 / A, A3 / A);

            return  baryCoords.x >= 0f && baryCoords.x <= 1f &&
                    baryCoords.y >= 0f && baryCoords.y <= 1f &&
                    baryCoords.z >= 0f && baryCoords.z <= 1f;
        }
        /// <summary>
        /// Maps a UV point to a rest-pose position and a normalized normal by blending the vertices
        /// of the first triangle whose UVs contain it. On a shared edge the earlier triangle wins.
        /// When no triangle contains the point, it returns false with the zero vector and forward.
        /// Cost grows linearly with the triangle count.
        /// </summary>
        protected bool EvaluateMeshLocal(Vector2 tgtUv, out Vector3 pos, out Vector3 norm)
        {
            // naive search: go through all triangles and map the given point
            int nTriangles = _indices.Length / 3;
            for (int i = 0; i < nTriangles; ++i) {
                Vector2 uv0 = _uv[_indices[3 * i + 0]];
                Vector2 uv1 = _uv[_indices[3 * i + 1]];
                Vector2 uv2 = _uv[_indices[3 * i + 2]];
                // check that point is withing AABB - early-reject non-competition triangles
                Vector2 aabbMin = Vector2.Min(uv0, Vector2.Min(uv1, uv2));
                Vector2 aabbMax = Vector2.Max(uv0, Vector2.Max(uv1, uv2));
                // Cheap bounding-box test before the determinants.
                if (tgtUv.x < aabbMin.x || tgtUv.x > aabbMax.x ||
                    tgtUv.y < aabbMin.y || tgtUv.y > aabbMax.y) {
                    continue;
                }
                // compute barycentric coords
                Vector3 baryCoords;
                if (GetBarycentricCoords(uv0, uv1, uv2, tgtUv, out baryCoords)) {
                    // compute point & normal using the barycentric coords
                    pos = _vertices[_indices[3 * i + 0]] * baryCoords.x + _vertices[_indices[3 * i + 1]] * baryCoords.y + _vertices[_indices[3 * i + 2]] * baryCoords.z;
                    norm = (_normals[_indices[3 * i + 0]] * baryCoords.x + _normals[_indices[3 * i + 1]] * baryCoords.y + _normals[_indices[3 * i + 2]] * baryCoords.z).normalized;

                    return true;
                }
            }
            pos = Vector3.zero;
            norm = Vector3.forward;
            return false;
        }
        /// <summary>
        /// Starts and ends with the exact tip vertices and fills between them with surface samples
        /// along the straight UV line. With 15 points, alpha runs 1/14 … 13/14, giving 13 interior
        /// samples, and any sample that misses the mesh is skipped.
        /// </summary>
        protected void CreateControlPoints()
        {
            // extract UV and position from extremes
            ComputeTips();

            // calculate delta in U
            // create vertices in U & V
            _controlPoints = new List<ControlPoint>();
            ControlPoint cp = new ControlPoint
            {
                pos = _startPos,
                norm = _startNorm
            };
            _controlPoints.Add(cp);
            for(int i = 1; i < controlPointsCount - 1; ++i) {
                ControlPoint cpt = new ControlPoint();
                float alpha = (float)i / (float)(controlPointsCount - 1);
                Vector2 uv = _startUV + (_endUV - _startUV) * alpha;
                if (EvaluateMeshLocal(uv, out cpt.pos, out cpt.norm)) {
                    _controlPoints.Add(cpt);
                }
            }
            cp = new ControlPoint
            {
                pos = _endPos,
                norm = _endNorm
            };
            _controlPoints.Add(cp);
        }
        /// <summary>
        /// Logs each control point position and the tip data for debugging.
        /// </summary>
        public void DumpControlPoints()
        {
            string info = "Control Points [" + _controlPoints.Count.ToString() + "]: \n";
            for (int i = 0; i < _controlPoints.Count; ++i) {
                info += String.Format("  * {0:000}. {1:0.0000}, {2:0.0000}, {3:0.0000}\n", i, _controlPoints[i].pos.x, _controlPoints[i].pos.y, _controlPoints[i].pos.z);
            }
            info += String.Format(" ** tips:\n    uv [({0:0.0000}, {1:0.0000}) - ({2:0.0000}, {3:0.0000})]\n    pos [({4:0.0000}, {5:0.0000}, {6:0.0000}) - ({7:0.0000}, {8:0.0000}, {9:0.0000})]\n    idx: {10} - {11}", _startUV.x, _startUV.y, _endUV.x, _endUV.y, _startPos.x, _startPos.y, _startPos.z, _endPos.x, _endPos.y, _endPos.z, _startVtx, _endVtx);

            Debug.Log(info);
        }

        /// <summary>
        /// The second curve runs through points 0.5 units along each normal. Both curves get the
        /// same extraLen, which keeps their segment layouts matched.
        /// </summary>
        protected void CreateCurves(float extraLen)
        {
            Vector3[] positions = _controlPoints.Select(x => x.pos).ToArray();
            Vector3[] normalsOffset = _controlPoints.Select(x => x.pos + x.norm * 0.5f).ToArray();
            _positionsCurve = ComputeCurve(positions, extraLen);
            _normalsOffsetCurve = ComputeCurve(normalsOffset, extraLen);
        }

        /// <summary>
        /// Estimates mesh units per UV unit on each axis. It samples an 11×11 grid over UV [0,1]²,
        /// with w = 1 marking hits, and picks the grid line with the most hits. It then fits a
        /// curve through that line's hits and divides the curve's length by the UV span the hits
        /// cover. Example: hits from 0.2 to 0.8 with a curve length of 3 give 3 / 0.6 = 5. The
        /// returned x is per unit of UV x and y is per unit of UV y.
        /// </summary>
        protected Vector2 ComputeMeshScale()
        {
            int size = 11;
            Vector4[,] gridValues = new Vector4[size, size];
            // populate matrix
            for(int v = 0; v < size; ++v) {
                float alphaV = (float)v / (float)(size - 1);
                for(int u = 0; u < size; ++u) {
                    float alphaU = (float)u / (float)(size - 1);
                    Vector3 pos, norm;
                    if(EvaluateMeshLocal(new Vector2(alphaV, alphaU), out pos, out norm)) {
                        gridValues[v, u].Set(pos.x, pos.y, pos.z, 1f);
                    }
                }
            }
            // compute mesh scale in V direction
            int max = 1;
            int iVmax = -1;
            for(int v = 0; v < size; ++v) {
                int count = 0;
                for(int u = 0; u < size; ++u) {
                    if(gridValues[u, v].w > 0.5f) {
                        ++count;
                    }
                }
                if (count > max) {
                    max = count;
                    iVmax = v;
                }
            }
            List<Vector3> points = new List<Vector3>();
            float vLower = -1f;
            float vUpper = 0f;
            for(int u = 0; u < size; ++u) {
                if (gridValues[u, iVmax].w > 0.5f) {
                    float fU = (float)u / (float)(size - 1);
                    vUpper = fU;
                    vLower = vLower < 0f ? fU : vLower;
                    points.Add(new Vector3(gridValues[u,iVmax].x, gridValues[u, iVmax].y, gridValues[u, iVmax].z));
                }
            }
            // extraLen 0 appends a zero-length straight piece, so it adds nothing to the length.
            CurveData vCurve = ComputeCurve(points.ToArray(), 0f);
            vCurve.ComputeLength();
            float vScale = vCurve.length / (vUpper - vLower);

            // compute mesh scale in U direction
            max = 1;
            iVmax = -1;
            for (int u = 0; u < size; ++u) {
                int count = 0;
                for (int v = 0; v < size; ++v) {
                    if (gridValues[u, v].w > 0.5f) {
                        ++count;
                    }
                }
                if (count > max) {
                    max = count;
                    iVmax = u;
                }
            }
            points = new List<Vector3>();
            float uLower = -1f;
            float uUpper = 0f;
            for (int v = 0; v < size; ++v) {
                if (gridValues[iVmax, v].w > 0.5f) {
                    float fV = (float)v / (float)(size - 1);
                    uUpper = fV;
                    uLower = uLower < 0f ? fV : uLower;
                    points.Add(new Vector3(gridValues[iVmax, v].x, gridValues[iVmax, v].y, gridValues[iVmax, v].z));
                }
            }
            CurveData uCurve = ComputeCurve(points.ToArray(), 0f);
            uCurve.ComputeLength();
            float uScale = uCurve.length / (uUpper - uLower);

            return new Vector2(vScale, uScale);
        }

        /// <summary>
        /// Approximate size of the mesh in mesh units: the UV bounding-box extent times the
        /// per-axis scale. ComputeTips uses it to find the long side.
        /// </summary>
        protected Vector2 ComputeMeshSize()
        {
            int nVert = _vertices.Length;

            Vector2 meshScale = ComputeMeshScale();
            Vector2 min = _uv[0];
            Vector2 max = _uv[0];
            for (int i = 1; i < nVert; ++i) {
                max = Vector2.Max(max, _uv[i]);
                min = Vector2.Min(min, _uv[i]);
            }
            return Vector2.Scale(max - min, meshScale);
        }

        /// <summary>
        /// Places every vertex in scaled UV space, with z = 0, and measures it against the axis
        /// from the start tip to the end tip. forward × zAxis lies in that plane at right angles to
        /// the axis. Example: tips at (0,0) and (2,0) give zAxis (1,0,0) and xAxis (0,1,0), so a
        /// vertex at (1, 0.5) stores (1, 0.5). Needs _startUV and _endUV from ComputeTips.
        /// </summary>
        protected void ComputeMeshData()
        {
            int nVert = _vertices.Length;
            Vector2 meshScale = ComputeMeshScale();
            Vector2 min = _uv[0];
            Vector2 max = _uv[0];
            for (int i = 1; i < nVert; ++i) {
                max = Vector2.Max(max, _uv[i]);
                min = Vector2.Min(min, _uv[i]);
            }

            Vector3 origin = Vector2.Scale(_startUV - min, meshScale);
            Vector3 zAxis = ((Vector3)Vector2.Scale(_endUV - min, meshScale) - origin).normalized;
            Vector3[] uvs = new Vector3[nVert];
            Vector3 localMin = Vector3.zero;
            Vector3 localMax = Vector3.zero;
            for (int i = 0; i < nVert; ++i) {
                uvs[i] = Vector2.Scale(_uv[i] - min, meshScale);
                localMin = i == 0 ? uvs[i] : Vector3.Min(localMin, uvs[i]);
                localMax = i == 0 ? uvs[i] : Vector3.Max(localMax, uvs[i]);
            }
            _meshData = new Vector4[nVert];
            Vector3 xAxis = Vector3.Cross(Vector3.forward, zAxis).normalized;
            for (int i = 0; i < nVert; ++i) {
                Vector3 projector = uvs[i] - origin;
                float zLen = Vector3.Dot(zAxis, projector);
                Vector3 onZ = origin + zAxis * zLen;
                Vector3 dist = uvs[i] - onZ;
                float xLen = Vector3.Dot(xAxis, dist);

                _meshData[i].Set(zLen, xLen, 0f, 0f);
            }
        }

        /// <summary>
        /// The order matters. Tessellation replaces the shared mesh, so the arrays are read
        /// afterwards. The working mesh is assigned before tips, curves and per-vertex data are
        /// built, and ComputeMeshData depends on the tips. StartAnimation runs all of this again on
        /// every start.
        /// </summary>
        public void Initialize(Vector3 cameraPosition)
        {
            _meshFilter = GetComponent<MeshFilter>();

            _cameraPosition = cameraPosition;

            Mesh backupMesh = _meshFilter.sharedMesh;
            // Example: bounds of 2 × 0.5 × 0.1 and 20 divisions give a maximum edge length of 0.1.
            float maxLen = Mathf.Max(backupMesh.bounds.size.x, Mathf.Max(backupMesh.bounds.size.y, backupMesh.bounds.size.z));
            float maxDiv = maxLen / divisions;

            TesselationController tess = gameObject.GetComponent<TesselationController>();
            if (tess == null) {
                tess = gameObject.AddComponent<TesselationController>();
            }
            tess.maxLength = maxDiv;
            tess.Tesselate();

            // Read after Tesselate so the working mesh and all curves use the tessellated
            // topology.
            _bkMesh = _meshFilter.sharedMesh;
            _vertices = _bkMesh.vertices;
            _normals = _bkMesh.normals;
            _uv = _bkMesh.uv;
            _indices = _bkMesh.triangles;

            _mesh = new Mesh
            {
                vertices = _vertices,
                normals = _normals,
                uv = _uv,
                triangles = _indices
            };
            // Assigns the working mesh so later vertex writes show on screen.
            _meshFilter.mesh = _mesh;

            CreateControlPoints();
            CreateCurves(extraLen);
            ComputeMeshData();
        }

        /// <summary>
        /// Shows the tessellated rest-pose mesh again.
        /// </summary>
        public void ResetMesh()
        {
            _meshFilter.sharedMesh = _bkMesh;
        }

        /// <summary>
        /// Builds a frame at distance progress × length along the position curve. The frame uses
        /// the curve tangent, a normal taken from the offset curve at the same segment and
        /// parameter, and their cross product as the sideways axis. Vertices ahead of the peel line
        /// stay at rest. Those within peelLength behind it wrap around the cylinder, and the rest
        /// continue in a straight line at peelAngle. Normals are then recalculated.
        /// </summary>
        public void UpdateMesh()
        {
            int nVert = _vertices.Length;
            var newVertices = new Vector3[nVert];

            float curveLength = _positionsCurve.length;
            float peelAngRad = peelAngle * Mathf.Deg2Rad;
            float peelLength = peelAngRad * radius;
            float currLenProg = curveLength * progress;

            Vector3 pos = _positionsCurve.EvaluateRel(progress);
            Vector3 tangent = _positionsCurve.EvaluateTangent(currLenProg).normalized;
            int seg;
            float ratio;
            _positionsCurve.GetCoords(currLenProg, out seg, out ratio);
            // Subtracting pos from the normal-offset curve at the same segment and parameter gives
            // an approximate surface normal at the peel line.
            Vector3 normalWithOffset = _normalsOffsetCurve.Evaluate(seg, ratio);
            Vector3 halfNormal = (normalWithOffset - pos).normalized;
            Vector3 side = Vector3.Cross(halfNormal, tangent).normalized;

            // End of the arc at the full peel angle. Example: radius 0.5 at 90° gives cylx = 0.5
            // and cyly = 0.5.
            float cylx = radius - radius * Mathf.Cos(peelAngRad);
            float cyly = radius * Mathf.Sin(peelAngRad);
            for (int i = 0; i < nVert; ++i) {
                if(_meshData[i].x > currLenProg) {
                    // is behind the peel line -> remains at z=0
                    newVertices[i] = _vertices[i];
                } else if ((currLenProg - _meshData[i].x < peelLength)) {
                    // portion of cylinder by angle
                    float angle = peelAngRad * (currLenProg - _meshData[i].x) / peelLength;
                    // small cylinder center 
                    float ccx = radius - radius * Mathf.Cos(angle);
                    float ccy = radius * Mathf.Sin(angle);
                    newVertices[i] = pos + halfNormal * ccx - tangent * ccy - side * _meshData[i].y;
                } else {
                    // apply static transformation
                    newVertices[i] = pos + halfNormal * cylx - tangent * cyly + halfNormal * (currLenProg - _meshData[i].x - peelLength) * Mathf.Sin(peelAngRad) - tangent * (currLenProg - _meshData[i].x - peelLength) * Mathf.Cos(peelAngRad) - side * _meshData[i].y;
                }
            }
            // Bounds and normals are recomputed because every vertex may have moved.
            _mesh.vertices = newVertices;
            _mesh.RecalculateBounds();
            _mesh.RecalculateNormals();
        }

        /// <summary>
        /// Restarts the animation whenever loop is set and none is running.
        /// </summary>
        void Update()
        {
            if (loop) {
                if (_coroutine == null) {
                    StartAnimation();
                }
            }
        }

        /// <summary>
        /// Lets progress be scrubbed in the inspector once a working mesh exists.
        /// </summary>
        void OnValidate()
        {
            if (lastProgress != progress && _mesh != null) {
                lastProgress = progress;
                _meshFilter.sharedMesh = _mesh;
                UpdateMesh();
            }
        }

        /// <summary>
        /// Does nothing while an animation runs. Otherwise it reinitializes from the stored camera
        /// position and starts CoAnimate.
        /// </summary>
        public void StartAnimation()
        {
            if (_coroutine == null) {
                Initialize(_cameraPosition);
                _coroutine = StartCoroutine(CoAnimate());
            }
        }

        /// <summary>
        /// Stops the coroutine, shows the rest mesh, sets progress to zero and passes true to the
        /// on-demand rendering controller. The finished event is not raised.
        /// </summary>
        public void StopAnimation()
        {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
                ResetMesh();
                progress = 0f;
                _coroutine = null;
                OnDemandRenderingController.Instance.StartOnDemandRendering(true);
            }
        }

        /// <summary>
        /// Builds a spline through the points with chord-length-weighted tangents. It uses one
        /// quadratic start piece, a cubic per interior span and one quadratic end piece, then
        /// appends a straight piece of length extraLen. n points give n segments, and at least
        /// three points are required.
        /// </summary>
        private CurveData ComputeCurve(Vector3[] points, float extraLen)
        {
            CurveData resultData = new CurveData();
            resultData.segments = new List<SegmentData>();
            int nPoints = points.Length;

            // handle boundaries
            Vector3 tgt = points[2] - points[0];
            float a = Vector3.Distance(points[1], points[0]);
            float b = Vector3.Distance(points[2], points[1]);
            SegmentData seg = new SegmentData();
            seg.SetQuad0(points[0], points[1], tgt * (a / (a + b)));
            resultData.segments.Add(seg);

            for (int i = 1; i < nPoints - 2; ++i) {
                Vector3 prevPt = points[i - 1];
                Vector3 currPt = points[i];
                Vector3 nextPt = points[i + 1];
                Vector3 afterPt = points[i + 2];
                float l_1_0 = Vector3.Distance(currPt, prevPt);
                float l0_1 = Vector3.Distance(nextPt, currPt);
                float l1_2 = Vector3.Distance(afterPt, nextPt);


                // Each tangent is the difference of its neighbours, scaled by this span's share of
                // the two spans around that point, so uneven spacing does not overshoot.
                Vector3 tgt0 = nextPt - prevPt;
                Vector3 tgt1 = afterPt - currPt;
                seg = new SegmentData();
                seg.SetCubic(currPt, nextPt, tgt0 * (l0_1 / (l_1_0 + l0_1)), tgt1 * (l0_1 / (l0_1 + l1_2)));
                resultData.segments.Add(seg);
            }

            // handle boundaries
            tgt = points[nPoints - 1] - points[nPoints - 3];
            a = Vector3.Distance(points[nPoints - 2], points[nPoints - 3]);
            b = Vector3.Distance(points[nPoints - 1], points[nPoints - 2]);
            seg = new SegmentData();
            seg.SetQuad1(points[nPoints - 2], points[nPoints - 1], tgt * (b / (a + b)));
            resultData.segments.Add(seg);

            // add an extra linear segment
            Vector3 finalDir = seg.EvalTangent(1f);
            Vector3 lastPoint = points[nPoints - 1] + finalDir.normalized * extraLen;
            seg = new SegmentData();
            seg.SetLinear(points[nPoints - 1], lastPoint);
            resultData.segments.Add(seg);

            resultData.ComputeLength();

            return resultData;
        }

        public IEnumerator CoAnimate()
        {
            // Passes false to the on-demand rendering controller and swaps in the working mesh
            // before the first update.
            OnDemandRenderingController.Instance.StartOnDemandRendering(false);
            _meshFilter.sharedMesh = _mesh;
            progress = 0.99f; // avoid sending the sheet into the ether in frame 1
            MeshRenderer renderer = transform.GetComponent<MeshRenderer>();
            renderer.enabled = !startHidden;
            UpdateMesh();
            // The delay between that first frame and the start of the fall is read from
            // application configuration.
            yield return new WaitForSeconds(DbixApplication.Instance.DbixAppConfig.StickerAnimationDelay);
            renderer.enabled = true;
            float time = 0f;
            // Starting at 0.99 guarantees at least one pass. Example: with duration 2 and pause 1,
            // time 3.5 gives cycle 1, cycleTime 0.5 and progress 0.75.
            while (loop || progress.CompareTo(0f) > 0) {
                yield return null;
                time += Time.deltaTime;
                float cycle = Mathf.Floor(time / (duration + pause));
                float cycleTime = time - cycle * (duration + pause);

                // Progress falls from one to zero over duration and holds at zero during the
                // pause. Without loop, the animation stops once it reaches zero.
                progress = 1f - Mathf.Clamp01(cycleTime / duration);
                UpdateMesh();
            }
            // The handle is cleared before the event is raised, so a handler can start this
            // controller again.
            _coroutine = null;
            ResetMesh();
            OnStickerAnimationFinished?.Invoke();
        }

        /// <summary>
        /// True while the coroutine handle is set.
        /// </summary>
        public bool IsAnimated()
        {
            return _coroutine != null;
        }
    }
} // namespace LEGO.DBIX
