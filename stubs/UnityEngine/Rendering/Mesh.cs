// Stand-in for UnityEngine.Mesh, MeshFilter, CombineInstance and the renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, SpriteMask): geometry and materials kept, never drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Vertex data and triangles. The arrays are copied in and out, as the engine does; setting
    /// the triangles recalculates the bounds.
    /// </summary>
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector2[] _uv2 = new Vector2[0];
        private int[] _triangles = new int[0];
        private Bounds _bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = Copy(value); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])_tangents.Clone(); }
            set { _tangents = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = Copy(value); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])_uv2.Clone(); }
            set { _uv2 = Copy(value); }
        }

        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            set
            {
                _triangles = Copy(value);
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Only stored here, so this stub allows any number of vertices; Unity, with the default
        /// 16-bit index format, rejects a mesh of more than 65535 vertices.
        /// </summary>
        public IndexFormat indexFormat { get; set; }

        public int vertexCount
        {
            get { return _vertices.Length; }
        }

        public Bounds bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds();
                return;
            }
            var bounds = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 vertex in _vertices)
            {
                bounds.Encapsulate(vertex);
            }
            _bounds = bounds;
        }

        /// <summary>
        /// Each vertex normal is the sum of the face normals of its triangles, weighted by area.
        /// </summary>
        public void RecalculateNormals()
        {
            var normals = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            _normals = normals;
        }

        /// <summary>
        /// Replaces the mesh by the given meshes, each moved by its matrix, joined into one list of
        /// vertices and triangles.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            bool allNormals = true, allUv = true;
            foreach (CombineInstance instance in combine)
            {
                Mesh mesh = instance.mesh;
                if (mesh == null)
                {
                    continue;
                }
                int offset = vertices.Count;
                foreach (Vector3 vertex in mesh._vertices)
                {
                    vertices.Add(instance.transform.MultiplyPoint3x4(vertex));
                }
                allNormals &= mesh._normals.Length == mesh._vertices.Length;
                foreach (Vector3 normal in mesh._normals)
                {
                    normals.Add(instance.transform.MultiplyVector(normal).normalized);
                }
                allUv &= mesh._uv.Length == mesh._vertices.Length;
                uv.AddRange(mesh._uv);
                foreach (int index in mesh._triangles)
                {
                    triangles.Add(index + offset);
                }
            }
            _vertices = vertices.ToArray();
            _normals = allNormals ? normals.ToArray() : new Vector3[0];
            _uv = allUv ? uv.ToArray() : new Vector2[0];
            // Secondary UVs and tangents are always emptied here. Unity instead carries them into
            // the combined mesh when the source meshes have them.
            _uv2 = new Vector2[0];
            _tangents = new Vector4[0];
            this.triangles = triangles.ToArray();
        }

        /// <summary>
        /// Copies the geometry into another mesh.
        /// </summary>
        internal void CopyTo(Mesh target)
        {
            target._vertices = _vertices;
            target._normals = _normals;
            target._tangents = _tangents;
            target._uv = _uv;
            target._uv2 = _uv2;
            target._triangles = _triangles;
            target._bounds = _bounds;
        }

        private static T[] Copy<T>(T[] values)
        {
            return values == null ? new T[0] : (T[])values.Clone();
        }
    }

    /// <summary>
    /// One mesh and its matrix for Mesh.CombineMeshes.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    /// <summary>
    /// Holds the mesh that the MeshRenderer beside it shows.
    /// </summary>
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;

        public Mesh mesh
        {
            set { _mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return _mesh; }
            set { _mesh = value; }
        }
    }

    /// <summary>
    /// Base of the renderers: materials, draw settings, and world bounds from the shown geometry
    /// and the transform. Reading material gives the renderer its own copy of the first shared
    /// material, as the engine does.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private Material[] _sharedMaterials = new Material[0];
        [SerializeField] private bool _enabled = true;
        [System.NonSerialized] private Material _ownMaterial;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { SetFirstMaterial(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null || ReferenceEquals(shared, _ownMaterial))
                {
                    return shared;
                }
                var copy = new Material(shared) { name = shared.name + " (Instance)" };
                SetFirstMaterial(copy);
                _ownMaterial = copy;
                return copy;
            }
            set
            {
                SetFirstMaterial(value);
                _ownMaterial = value;
            }
        }

        public Bounds bounds
        {
            get { return ComputeBounds(); }
        }

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

        public bool receiveShadows { get; set; } = true;

        /// <summary>
        /// The mesh the renderer shows, in the transform's local space.
        /// </summary>
        internal virtual Mesh ShownMesh
        {
            get { return null; }
        }

        internal virtual Bounds ComputeBounds()
        {
            Mesh mesh = ShownMesh;
            if (mesh == null)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            return TransformBounds(transform, mesh.bounds);
        }

        /// <summary>
        /// The world box around the eight corners of a local box.
        /// </summary>
        internal static Bounds TransformBounds(Transform transform, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(transform.TransformPoint(corner));
            }
            return world;
        }

        private void SetFirstMaterial(Material value)
        {
            if (_sharedMaterials.Length == 0)
            {
                _sharedMaterials = new Material[1];
            }
            _sharedMaterials[0] = value;
        }
    }

    /// <summary>
    /// Shows the mesh of the MeshFilter on the same object.
    /// </summary>
    public class MeshRenderer : Renderer
    {
        internal override Mesh ShownMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }
    }

    /// <summary>
    /// Shows its own mesh; without bones the baked mesh is the mesh itself.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh _sharedMesh;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
        }

        public bool updateWhenOffscreen { get; set; }

        internal override Mesh ShownMesh
        {
            get { return _sharedMesh; }
        }

        /// <summary>
        /// Copies the shared mesh's geometry unchanged, and does nothing when there is no shared
        /// mesh. Unity instead writes the skinned pose, with the current bone transforms and blend
        /// shapes applied.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            if (_sharedMesh != null)
            {
                _sharedMesh.CopyTo(mesh);
            }
        }
    }

    /// <summary>
    /// A line through world-space points.
    /// </summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }

        public LineTextureMode textureMode { get; set; }

        public AnimationCurve widthCurve { get; set; }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }

        /// <summary>
        /// The box fits the line's points alone; Unity's line bounds also take in the line's width.
        /// </summary>
        internal override Bounds ComputeBounds()
        {
            if (_positions.Length == 0)
            {
                return base.ComputeBounds();
            }
            var bounds = new Bounds(_positions[0], Vector3.zero);
            foreach (Vector3 position in _positions)
            {
                bounds.Encapsulate(position);
            }
            return bounds;
        }
    }

    /// <summary>
    /// Masks sprites by the shape of its sprite.
    /// </summary>
    public class SpriteMask : Renderer
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get { return _sprite; }
        }
    }
}
