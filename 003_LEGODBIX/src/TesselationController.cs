/*
 * Replaces the MeshFilter's shared mesh with a denser copy whose original edges are cut into equal
 * segments no longer than maxLength, and can put the original mesh back. Tesselate reads the mesh
 * into Vertex, Triangle and Edge lists and splits every unique edge once into evenly spaced
 * points. It then breaks each original triangle into Poly3 and Poly4 pieces on a queue until every
 * piece can be emitted as a fan of triangles, and finally writes a new mesh. Because shared edges
 * are split once before any triangle is cut, neighbouring triangles reuse the same new vertices
 * along their common edge. Polygons reorient the shared Edge objects in place, so each piece
 * re-sorts its edges when it is dequeued.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class TesselationController : MonoBehaviour
{
    public class Util
    {
        public static void Swap<T>(ref T t1, ref T t2)
        {
            T temp = t1;
            t1 = t2;
            t2 = temp;
        }
    }

    /// <summary>
    /// One mesh vertex, holding every attribute that CreateMesh writes back.
    /// </summary>
    private class Vertex
    {
        public Vector3 pos; public Vector3 norm; public Vector4 tan; public Vector2 uv; public Vector2 uv2;
        /// <summary>
        /// Blends two vertices at fraction k, where 0 gives v1 and 1 gives v2. Normal and tangent
        /// direction are renormalized after the blend, and the tangent's w sign is copied from v1
        /// rather than blended, so it stays at v1's value instead of landing between the two.
        /// </summary>
        public static Vertex Lerp(Vertex v1, Vertex v2, float k)
        {
            Vertex v = new Vertex();
            v.pos = Vector3.Lerp(v1.pos, v2.pos, k);
            v.norm = Vector3.Lerp(v1.norm, v2.norm, k).normalized;
            Vector3 tan = Vector3.Lerp(v1.tan, v2.tan, k).normalized;
            v.tan = new Vector4(tan.x, tan.y, tan.z, v1.tan.w);
            v.uv = Vector2.Lerp(v1.uv, v2.uv, k);
            v.uv2 = Vector2.Lerp(v1.uv2, v2.uv2, k);
            return v;
        }
    }

    /// <summary>
    /// v1..v3 index _vertices. e1..e3 index _edges and are filled only for triangles read from the
    /// mesh, with e1 on v1-v2, e2 on v2-v3 and e3 on v3-v1; Reorder and Flip preserve that layout.
    /// </summary>
    private class Triangle
    {
        public int v1 = -1, v2 = -1, v3 = -1;
        public int e1 = -1, e2 = -1, e3 = -1;

        /// <summary>
        /// Rotates the corners, and the edge indices with them, so that tv1 becomes v1, then flips
        /// the winding if tv2 is not the next corner; it returns true when it flipped. For example,
        /// with v1..v3 = 4, 7, 9, Reorder(7, 4) rotates to 7, 9, 4 and then flips to 7, 4, 9.
        /// </summary>
        public bool Reorder(int tv1, int tv2)
        {
            if (tv1 == v2)
            {
                int tmp = v1; v1 = v2; v2 = v3; v3 = tmp;
                tmp = e1; e1 = e2; e2 = e3; e3 = tmp;
            }
            else if (tv1 == v3)
            {
                int tmp = v1; v1 = v3; v3 = v2; v2 = tmp;
                tmp = e1; e1 = e3; e3 = e2; e2 = tmp;
            }

            if (tv2 == v2) return false;
            Flip();
            return true;
        }

        /// <summary>
        /// Swapping v2 and v3 reverses the winding. e1 and e3 swap as well because the v1-v2 side
        /// becomes the v1-v3 side and vice versa, while e2 still joins the same two corners.
        /// </summary>
        public void Flip()
        {
            int tmp = v2; v2 = v3; v3 = tmp;
            tmp = e1; e1 = e3; e3 = tmp;
        }

        /// <summary>
        /// Callers only compare the sign of this normal against another, so only consistent
        /// handedness matters; a degenerate triangle gives a zero vector.
        /// </summary>
        public Vector3 GetNormal(List<Vertex> vertices)
        {
            Vector3 v1v = vertices[v1].pos;
            Vector3 v2v = vertices[v2].pos;
            Vector3 over1 = vertices[v3].pos - v1v;
            Vector3 v2minus1 = v2v - v1v;
            return Vector3.Cross(over1, v2minus1).normalized;
        }
    }

    /// <summary>
    /// t1 and t2 are the indices of the up to two original triangles that share the edge. vList
    /// holds the point indices along the edge, ordered from v1 to v2 with both ends included, and
    /// stays null until Split or Extract fills it.
    /// </summary>
    private class Edge
    {
        public int v1 = -1, v2 = -1;
        public int t1 = -1, t2 = -1;
        public List<int> vList;

        public bool Equals(Edge e)
        {
            return v1 == e.v1 && v2 == e.v2 || v1 == e.v2 && v2 == e.v1;
        }

        /// <summary>
        /// Cuts the edge into ceil(length / maxLength) equal segments, appending the interior
        /// points to the shared vertex list. A length of 0.25 with maxLength 0.1 gives 3 segments,
        /// adding points at 1/3 and 2/3, so vList becomes [v1, a, b, v2]. A zero-length edge gives
        /// no segments and keeps just [v1, v2].
        /// </summary>
        public void Split(List<Vertex> vertices, float maxLength)
        {
            Vertex start = vertices[v1];
            Vertex end = vertices[v2];

            float edgeLength = Vector3.Distance(start.pos, end.pos);
            vList = new List<int>(); vList.Add(v1);
            int stepsCount = Mathf.CeilToInt(edgeLength / maxLength);
            for (int step = 0; step < stepsCount - 1; step++)
            {
                float k = (float)(step + 1) / stepsCount;
                Vertex v = Vertex.Lerp(start, end, k);
                vList.Add(vertices.Count);
                vertices.Add(v);
            }
            vList.Add(v2);
        }

        /// <summary>
        /// Builds and splits a new edge between two existing vertices, for the cuts that polygons
        /// add inside a triangle; it carries no triangle indices.
        /// </summary>
        public static Edge Make(int v1, int v2, List<Vertex> vertices, float maxLength)
        {
            Edge e = new Edge {
                v1 = v1,
                v2 = v2
            };
            e.Split(vertices, maxLength);
            return e;
        }

        /// <summary>
        /// Returns a sub-edge over count consecutive points starting at startIdx. The indices are
        /// shared with this edge, so no vertices are created, and the ends come from the first and
        /// last of them.
        /// </summary>
        public Edge Extract(int startIdx, int count)
        {
            Edge e = new Edge();
            e.vList = new List<int>();
            e.vList.AddRange(vList.GetRange(startIdx, count));
            e.v1 = e.vList[0];
            e.v2 = e.vList[e.vList.Count - 1];
            return e;
        }

        /// <summary>
        /// Swaps the ends and reverses vList only when vList no longer starts at the new v1. This
        /// keeps vList ordered from v1 to v2 even if vList's order was changed directly beforehand.
        /// </summary>
        public void Reverse()
        {
            TesselationController.Util.Swap(ref v1, ref v2);
            if (v1 != vList[0])
                vList.Reverse();
        }

        public override string ToString()
        {
            string s = string.Format("{0}, {1}; vList({2}): [", v1, v2, vList.Count);
            if (vList == null)
                s += "(null)]";
            else
            {
                for (int i = 0; i < vList.Count - 1; i++)
                    s += string.Format(" {0},", vList[i]);
                s += string.Format(" {0} ]", vList[vList.Count - 1]);
            }
            return s;
        }
    }

    /// <summary>
    /// Base for the pieces a triangle is cut into. The id comes from a static counter that
    /// TesselateImpl resets, and debugMode is copied from the component there. Dump and Assert only
    /// log while debugMode is on, and a failed Assert logs an error without stopping execution.
    /// </summary>
    private class Polygon
    {
        public int id;
        public static int staticId = 0;

        public Polygon()
        {
            id = staticId++;
        }

        public virtual void SortEdges(List<Vertex> vList) {}
        public virtual void AddTriangles(List<Triangle> tList) {}
        public virtual void AddPolygons(Queue<Polygon> pQueue, List<Vertex> vList, float maxDist) { }
        public virtual bool CanAddTriangles() { return false; }

        public static bool debugMode = false;

        public void Dump(string label)
        {
            if (debugMode)
                Debug.LogFormat("[Dump][{0}]: {1}", label, ToString());
        }

        public void Assert(bool condition, string label)
        {
            if (debugMode && !condition)
                Debug.LogError("[Debug assertion failed]: " + label + "\n" + ToString());
        }
    }

    /// <summary>
    /// Three-sided piece whose sides may hold extra points along them.
    /// </summary>
    private class Poly3 : Polygon
    {
        public Edge e1, e2, e3;

        public override void SortEdges(List<Vertex> vList)
        {
            e1.Reverse(); e2.Reverse(); e3.Reverse();

            Edge[] edges = { e1, e2, e3 };
            // reorder so that e1 is shortest and e3 is longest
            float[] el = new float[3];
            for (int i = 0; i < 3; ++i)
                el[i] = Vector3.Distance(vList[edges[i].v1].pos, vList[edges[i].v2].pos);
            float minDist = el[0], maxDist = el[0];
            int minPos = 0, maxPos = 0;
            for (int i = 1; i < 3; ++i)
            {
                if (minDist > el[i])
                {
                    minDist = el[i]; minPos = i;
                }
                if (maxDist < el[i])
                {
                    maxDist = el[i]; maxPos = i;
                }
            }
            // maxPos equals minPos only when all three lengths are equal, and then the order is
            // kept. Otherwise mid is the remaining index because 0 + 1 + 2 = 3; for example,
            // minPos 2 and maxPos 0 give mid 1.
            if (maxPos != minPos)
            {
                int mid = 3 - minPos - maxPos;
                e1 = edges[minPos];
                e2 = edges[mid];
                e3 = edges[maxPos];
            }

            // Orients the sides into a closed chain, with e2 ending where e1 starts and e1 ending
            // where e3 starts, as the asserts below check; corner e1.v1 then lies opposite e3.
            if (e2.v2 != e1.v1 && e2.v2 != e1.v2)
                e2.Reverse();
            if (e1.v1 != e2.v2) e1.Reverse();
            if (e3.v1 != e1.v2) e3.Reverse();

            Assert(e1.v1 == e2.v2, "e1.v1 == e2.v2");
            Assert(e2.v1 == e3.v2, "e2.v1 == e3.v2");
            Assert(e3.v1 == e1.v2, "e3.v1 == e1.v2");
        }

        /// <summary>
        /// Only acts when e1 and e2 have no interior points. It then fans from e1.v1, the corner
        /// opposite e3, to each consecutive pair of points along e3, which is a single triangle of
        /// the three corners when e3 is unsplit too.
        /// </summary>
        public override void AddTriangles(List<Triangle> tList)
        {
            if (!CanAddTriangles())
                return;

            Assert(e1.vList.Count == 2, "e1.vList.Count == 2");
            Assert(e2.vList.Count == 2, "e2.vList.Count == 2");
            if (e3.vList.Count == 2)
            {
                Triangle t = new Triangle {
                    v1 = e1.v1,
                    v2 = e2.v1,
                    v3 = e3.v1
                };
                Assert((t.v1 != t.v2 && t.v1 != t.v3 && t.v2 != t.v3), "t.v1 != t.v2 && t.v1 != t.v3 && t.v2 != t.v3");
                tList.Add(t);
            }
            else
            {
                for (int i = 0, cnt = e3.vList.Count - 1; i < cnt; ++i)
                {
                    Triangle t = new Triangle {
                        v1 = e1.v1,
                        v2 = e3.vList[i],
                        v3 = e3.vList[i + 1]
                    };
                    tList.Add(t);
                }
            }
        }

        /// <summary>
        /// Slices the piece into strips from the corner where e2 and e3 meet toward e1. After
        /// e3.vList is reversed, both lists start at that corner: a Poly3 is cut there, each
        /// following pair of points is joined by a new edge into a Poly4, and the last Poly4 takes
        /// e1 and the rest of e3. For example, e2 = [C,p,q,A] and reversed e3 = [C,r,s,t,B] queue
        /// Poly3 (p-r, C-p, C-r), Poly4 (p-r, p-q, q-s, r-s) and Poly4 (q-s, q-A, e1, s-t-B).
        /// </summary>
        public override void AddPolygons(Queue<Polygon> pQueue, List<Vertex> vList, float maxDist)
        {
            if (CanAddTriangles())
                return;

            e3.vList.Reverse();

            int v12 = e2.vList[1];
            int v22 = e3.vList[1];

            Edge eM = Edge.Make(v12, v22, vList, maxDist);
            Edge eR = e2.Extract(0, 2);
            Edge eL = e3.Extract(0, 2);

            Poly3 p = new Poly3 {
                e1 = eM,
                e2 = eR,
                e3 = eL
            };
            p.Dump("create");
            pQueue.Enqueue(p);

            for (int i = 1, cnt = e2.vList.Count - 2; i < cnt; ++i)
            {
                eR = e2.Extract(i, 2);
                eL = e3.Extract(i, 2);
                Edge eNew = Edge.Make(eR.v2, eL.v2, vList, maxDist);
                Poly4 poly4 = new Poly4 {
                    e1 = eM,
                    e2 = eR,
                    e3 = eNew,
                    e4 = eL
                };
                poly4.Dump("create");
                pQueue.Enqueue(poly4);
                eM = eNew;
            }

            eR = e2.Extract(e2.vList.Count - 2, 2);
            // The last left side starts at the same index as the last right side but runs to the
            // end of e3, taking up the points e3 has beyond e2; this needs e3 to hold at least as
            // many points as e2.
            eL = e3.Extract(e2.vList.Count - 2, e3.vList.Count - e2.vList.Count + 2);

            Poly4 p4 = new Poly4 {
                e1 = eM,
                e2 = eR,
                e3 = e1,
                e4 = eL
            };
            p4.Dump("create");
            pQueue.Enqueue(p4);
        }

        public override bool CanAddTriangles() { return e2.vList.Count == 2 && e1.vList.Count == 2; }

        public override string ToString()
        {
            return string.Format("poly3 id {0}\n * e1: {1}\n * e2: {2}\n * e3: {3}", id, e1, e2, e3);
        }
    }

    private class Poly4 : Polygon
    {
        public Edge e1, e2, e3, e4;

        /// <summary>
        /// Puts the shortest edge in e1 and its shorter neighbour in e2, then chains all four so
        /// each edge in e1..e4 order ends where the one before it begins, as the asserts check.
        /// </summary>
        public override void SortEdges(List<Vertex> vList)
        {
            e1.Reverse(); e2.Reverse(); e3.Reverse(); e4.Reverse();
            Edge[] edges = { e1, e2, e3, e4 };
            // Reorder to e1 being the shortest edge
            float[] el = new float[4];
            for (int i = 0; i < 4; ++i)
                el[i] = Vector3.Distance(vList[edges[i].v1].pos, vList[edges[i].v2].pos);
            float minDist = el[0];
            int minPos = 0;
            for (int i = 1; i < 4; ++i)
            {
                if (el[i] < minDist)
                {
                    minDist = el[i]; minPos = i;
                }
            }

            // one of the rest with common vertex
            int i1 = -1;
            int i2 = -1;
            for (int i = 0; i < 4; ++i)
            {
                if (i == minPos)
                    continue;
                if (edges[i].v1 == edges[minPos].v1 || edges[i].v2 == edges[minPos].v1)
                {
                    i1 = i;
                }
                if (edges[i].v1 == edges[minPos].v2 || edges[i].v2 == edges[minPos].v2)
                {
                    i2 = i;
                }
            }

            Assert(i1 >= 0 && i2 >= 0, "i1 >= 0 && i2 >= 0");

            // Makes i1 the shorter of the two neighbours; reversing the shortest edge as well
            // keeps i1 attached at its v1.
            if (el[i1] > el[i2])
            {
                TesselationController.Util.Swap(ref i1, ref i2);
                edges[minPos].Reverse();
            }

            if (edges[i1].v2 != edges[minPos].v1)
                edges[i1].Reverse();

            if (edges[i2].v1 != edges[minPos].v2)
                edges[i2].Reverse();

            // The opposite edge is the one index left, since 0 + 1 + 2 + 3 = 6; for example,
            // minPos 1, i1 0 and i2 2 give i3 3.
            int i3 = 6 - minPos - i1 - i2;
            if (edges[i3].v2 != edges[i1].v1)
                edges[i3].Reverse();

            e1 = edges[minPos];
            e2 = edges[i1];
            e3 = edges[i3];
            e4 = edges[i2];

            Assert(e1.v1 == e2.v2, "e1.v1 == e2.v2");
            Assert(e2.v1 == e3.v2, "e2.v1 == e3.v2");
            Assert(e3.v1 == e4.v2, "e3.v1 == e4.v2");
            Assert(e4.v1 == e1.v2, "e4.v1 == e1.v2");
        }

        /// <summary>
        /// Finds the sharpest corner and cuts off a piece there whose two legs have the same number
        /// of points, so later passes can strip or fan them evenly.
        /// </summary>
        public override void AddPolygons(Queue<Polygon> pQueue, List<Vertex> vList, float maxDist)
        {
            Edge[] edges = { e1, e2, e3, e4 };

            float[] cosA = new float[4];

            // cosA[i] is the cosine of the corner at edges[i].v1, between edges[i] and the next
            // edge, which ends at that same corner. A larger cosine means a smaller angle, so the
            // loop below keeps the largest cosine in idx1.
            for (int i = 0; i < 4; ++i)
            {
                int iNext = (i + 1) % 4;
                Vector3 p1 = vList[edges[i].v1].pos;
                Vector3 p2 = vList[edges[i].v2].pos;
                Vector3 p3 = vList[edges[iNext].v1].pos;
                Vector3 v12 = (p2 - p1).normalized;
                Vector3 v13 = (p3 - p1).normalized;
                cosA[i] = Vector3.Dot(v12, v13);
            }
            int idx1 = 0;
            float min = cosA[0];
            for (int i = 1; i < 4; ++i)
            {
                if (cosA[i] > min)
                {
                    min = cosA[i];
                    idx1 = i;
                }
            }

            Edge a = edges[idx1];
            Edge b = edges[(idx1 + 1) % 4];
            Edge c = edges[(idx1 + 2) % 4];
            Edge d = edges[(idx1 + 3) % 4];
            // With equal point counts on a and b, the diagonal between their far ends splits the
            // piece into two Poly3s that share m.
            if (a.vList.Count == b.vList.Count)
            {
                Edge m = Edge.Make(a.v2, b.v1, vList, maxDist);
                Poly3 p1 = new Poly3 {
                    e1 = a,
                    e2 = b,
                    e3 = m
                };
                p1.Dump("create");
                pQueue.Enqueue(p1);
                Poly3 p2 = new Poly3 {
                    e1 = c,
                    e2 = d,
                    e3 = m
                };
                p2.Dump("create");
                pQueue.Enqueue(p2);
                return;
            }
            // Otherwise the longer of a and b is cut at min_len points from the corner, so both
            // legs of the cut-off Poly3 have equal counts. Its remainder, which shares the cut
            // point, becomes a side of a Poly4 with c and d. For example, a with 3 points and b
            // with 5 give bbig = b's last 3 points, ending at the corner, and bbig2 = b's first 3,
            // both containing b[2].
            int min_len = Mathf.Min(a.vList.Count, b.vList.Count);
            Edge abig;
            Edge bbig;
            if (a.vList.Count == min_len)
            {

                abig = a;
                bbig = b.Extract(b.vList.Count - min_len, min_len);
                Edge bbig2 = b.Extract(0, b.vList.Count - min_len + 1);
                int v11 = abig.v2;
                int v21 = bbig.v1;
                Edge m = Edge.Make(v11, v21, vList, maxDist);
                Poly3 p1 = new Poly3 {
                    e1 = abig,
                    e2 = bbig,
                    e3 = m
                };
                p1.Dump("create");
                pQueue.Enqueue(p1);
                Poly4 p2 = new Poly4 {
                    e1 = m,
                    e2 = bbig2,
                    e3 = c,
                    e4 = d
                };
                p2.Dump("create");
                pQueue.Enqueue(p2);
            }
            else
            {
                // Here a is the longer side: its first min_len points start at the corner, and the
                // points from index min_len - 1 onward become the Poly4's side.
                bbig = b;
                abig = a.Extract(0, min_len);
                Edge abig2 = a.Extract(min_len - 1, a.vList.Count - min_len + 1);
                int v11 = abig.v2;
                int v21 = bbig.v1;
                Edge m = Edge.Make(v11, v21, vList, maxDist);
                Poly3 p1 = new Poly3 {
                    e1 = abig,
                    e2 = bbig,
                    e3 = m
                };
                p1.Dump("create");
                pQueue.Enqueue(p1);
                Poly4 p2 = new Poly4 {
                    e1 = m,
                    e2 = abig2,
                    e3 = c,
                    e4 = d
                };
                p2.Dump("create");
                pQueue.Enqueue(p2);
            }
        }

        public override string ToString()
        {
            return string.Format("poly4 id {0}\n * e1: {1}\n * e2: {2}\n * e3: {3}\n * e4: {4}", id, e1, e2, e3, e4);
        }
    }

    /// <summary>
    /// Copied into Polygon.debugMode at the start of each tessellation, turning on Dump and Assert
    /// logging.
    /// </summary>
    [Header("Debug")]
    public bool debugMode = false;

    /// <summary>
    /// Longest segment length allowed when original edges are split, in the mesh's own coordinates.
    /// </summary>
    public float maxLength = 0.1f;

    /// <summary>
    /// Mesh that Tesselate replaced, kept so that Restore can put it back; HasBackup reports
    /// whether it is set.
    /// </summary>
    private Mesh _originalMesh;
    /// <summary>
    /// Working lists rebuilt on each Tesselate call; edges and triangles refer to vertices by index
    /// into _vertices.
    /// </summary>
    private List<Vertex> _vertices;
    private List<Edge> _edges;
    private List<Triangle> _triangles;

    void CreateLists(Mesh mesh)
    {
        CreateVertices(mesh);
        CreateTriangles(mesh);
        CreateEdges();
    }

    void CreateVertices(Mesh mesh)
    {
        _vertices = new List<Vertex>();
        
        Vector3[] positions = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        Vector2[] uvs = mesh.uv;
        Vector2[] uvuvs = mesh.uv2;

        for (int i = 0, cnt = positions.Length; i < cnt; ++i)
        {
            Vertex v = new Vertex();
            v.pos = positions[i];
            // Attribute arrays that are absent or differ in length from the positions are replaced
            // with defaults: a zero normal, tangent (1,0,0,1) and zero UVs.
            v.norm = (normals != null && normals.Length == cnt) ? normals[i] : Vector3.zero;
            v.tan = (tangents != null && tangents.Length == cnt) ? tangents[i] : new Vector4(1, 0, 0, 1);
            v.uv = (uvs != null && uvs.Length == cnt) ? uvs[i] : Vector2.zero;
            v.uv2 = (uvuvs != null && uvuvs.Length == cnt) ? uvuvs[i] : Vector2.zero;
            _vertices.Add(v);
        }
    }

    void CreateTriangles(Mesh mesh)
    {

        _triangles = new List<Triangle>();

        // mesh.triangles returns the triangles of every submesh together, so the rebuilt mesh
        // holds them all in a single submesh.
        int[] triangles = mesh.triangles;
        for (int i = 0, cnt = triangles.Length / 3; i < cnt; ++i)
        {
            Triangle t = new Triangle();
            t.v1 = triangles[3 * i + 0];
            t.v2 = triangles[3 * i + 1];
            t.v3 = triangles[3 * i + 2];
            _triangles.Add(t);
        }
    }

    /// <summary>
    /// Maps a directed vertex pair to its index in _edges, and is only used while CreateEdges runs.
    /// </summary>
    private Dictionary<long, int> _edgeMap = new Dictionary<long, int>();

    int AddEdge(int v1, int v2, int t)
    {
        // Packs the pair into one long, with v1 in the high 32 bits and v2 in the low ones; the
        // uint cast stops v2 from sign-extending, so 3 and 5 give 3 << 32 | 5. Both directions are
        // stored for a new edge, so the triangle on the other side, which walks the edge the
        // opposite way, finds it and becomes its t2.
        long key1 = ((long)v1) << 32 | (long)(uint)v2;
        long key2 = ((long)v2) << 32 | (long)(uint)v1;

        int eIdx;
        if (_edgeMap.TryGetValue(key1, out eIdx))
        {
            _edges[eIdx].t2 = t;
            return eIdx;
        }
        else
        {
            // No edge with a given vertices
            Edge e = new Edge{t1 = t, t2 = -1, v1 = v1, v2 = v2};
            _edges.Add(e);
            int idx = _edges.Count - 1;
            _edgeMap[key1] = _edgeMap[key2] = idx;
            return idx;
        }
    }

    void CreateEdges()
    {
        _edges = new List<Edge>();

        for (int i = 0, cnt = _triangles.Count; i < cnt; ++i)
        {
            int v1 = _triangles[i].v1;
            int v2 = _triangles[i].v2;
            int v3 = _triangles[i].v3;
            // Edge k of each triangle joins corners k and k+1, matching the layout that Reorder
            // and Flip keep.
            _triangles[i].e1 = AddEdge(v1, v2, i);
            _triangles[i].e2 = AddEdge(v2, v3, i);
            _triangles[i].e3 = AddEdge(v3, v1, i);
        }

        // The next Tesselate call starts with an empty map.
        _edgeMap.Clear();
    }

    Mesh CreateMesh()
    {
        Mesh m = new Mesh();
        // A 16-bit index buffer cannot address more than 65535 vertices, so larger results switch
        // to 32-bit indices.
        if (_vertices.Count > 65535)
            m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        m.vertices = _vertices.Select(x => x.pos).ToArray();
        m.normals = _vertices.Select(x => x.norm).ToArray();
        m.tangents = _vertices.Select(x => x.tan).ToArray();
        m.uv = _vertices.Select(x => x.uv).ToArray();
        m.uv2 = _vertices.Select(x => x.uv2).ToArray();

        int cnt = _triangles.Count;
        int[] triangles = new int[cnt * 3];
        for (int i = 0; i < cnt; i++)
        {
            triangles[3 * i + 0] = _triangles[i].v1;
            triangles[3 * i + 1] = _triangles[i].v2;
            triangles[3 * i + 2] = _triangles[i].v3;
        }
        m.triangles = triangles;
        return m;
    }

    /// <summary>
    /// Subdivides one original triangle using its already split edges. The queue starts with the
    /// whole triangle as a Poly3, and each dequeued piece is sorted, then either emitted as
    /// triangles or cut into smaller pieces that go back on the queue. The caller corrects the
    /// winding.
    /// </summary>
    List<Triangle> GetSubdivisions(Triangle t)
    {
        List<Triangle> result = new List<Triangle>();

        Edge e1 = _edges[t.e1];
        Edge e2 = _edges[t.e2];
        Edge e3 = _edges[t.e3];

        // These Edge objects are shared with the neighbouring triangle, so reversing them here
        // changes them for it too.
        e1.Reverse(); e2.Reverse(); e3.Reverse();

        Poly3 rootPoly = new Poly3 { e1 = e1, e2 = e2, e3 = e3 };
        rootPoly.Dump("create");
        Queue<Polygon> polyQueue = new Queue<Polygon>();
        polyQueue.Enqueue(rootPoly);

        while (polyQueue.Count > 0)
        {
            Polygon p = polyQueue.Dequeue();
            p.Dump("Dequeue");
            p.SortEdges(_vertices);
            p.Dump("sort");
            if (p.CanAddTriangles())
                p.AddTriangles(result);
            else
                p.AddPolygons(polyQueue, _vertices, maxLength);
        }
            
        return result;
    }

    void TesselateImpl()
    {
        Polygon.staticId = 0;
        Polygon.debugMode = debugMode;

        // Every edge is split before any triangle is subdivided, so both triangles on a shared
        // edge use the same new points. Edges from Edge.Make are split when created and never
        // enter _edges.
        int edgeCount = _edges.Count;
        for (int i = 0; i < edgeCount; ++i)
        {
            _edges[i].Split(_vertices, maxLength);
        }

        List<Triangle> newTrianglesList = new List<Triangle>();

        for (int i = 0; i < _triangles.Count; ++i)
        {
            List<Triangle> subtris = this.GetSubdivisions(_triangles[i]);

            int l = subtris.Count;

            // Sub-triangles are built without regard to winding, so any whose normal points
            // against the original triangle's normal gets v2 and v3 swapped. A zero normal gives a
            // dot of zero and is left as it is.
            Vector3 normal = _triangles[i].GetNormal(_vertices);

            for (int j = 0; j < l; ++j)
            {
                Vector3 newNormal = subtris[j].GetNormal(_vertices);
                //Ensure triangle is facing correct direction
                float dot = Vector3.Dot(normal, newNormal);
                if (dot < 0.0f) Util.Swap(ref subtris[j].v2, ref subtris[j].v3);
            }

            newTrianglesList.AddRange(subtris);
        }

        // The new triangles keep e1..e3 at -1.
        _triangles = newTrianglesList;
    }

    /// <summary>
    /// Each call reads the filter's current shared mesh. A second call therefore tessellates the
    /// already tessellated mesh and replaces the backup with it, and Restore then returns to that
    /// intermediate mesh.
    /// </summary>
    public void Tesselate()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        _originalMesh = mf.sharedMesh;
        CreateLists(_originalMesh);
        TesselateImpl();
        mf.sharedMesh = CreateMesh();
    }
    /// <summary>
    /// Puts the backed-up mesh back on the filter and clears the backup, so HasBackup then returns
    /// false.
    /// </summary>
    public void Restore()
    {
        GetComponent<MeshFilter>().sharedMesh = _originalMesh;
        _originalMesh = null;
    }

    public bool HasBackup() { return _originalMesh != null; }
}
