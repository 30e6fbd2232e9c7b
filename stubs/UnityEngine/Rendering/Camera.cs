// Stand-in for UnityEngine.Camera: a camera that keeps its settings and does the real projection math, and draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// A camera. Render draws nothing; the view and projection follow the engine's conventions
    /// (camera space looks down -z, clip space is -1..1), so the point conversions are the real
    /// ones for the transform, the settings and the pixel size of the target texture or screen.
    /// </summary>
    public class Camera : Behaviour
    {
        [SerializeField] private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private int _cullingMask = -1;
        [SerializeField] private float _depth;
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private float _farClipPlane = 1000f;
        [SerializeField] private bool _orthographic;
        [SerializeField] private float _orthographicSize = 5f;
        [SerializeField] private Rect _rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private RenderTexture _targetTexture;
        private float _aspect;
        private bool _customProjection;
        private Matrix4x4 _projectionMatrix;

        public CameraClearFlags clearFlags
        {
            get { return _clearFlags; }
            set { _clearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        public int cullingMask
        {
            get { return _cullingMask; }
            set { _cullingMask = value; }
        }

        public float depth
        {
            get { return _depth; }
            set { _depth = value; }
        }

        public float fieldOfView
        {
            get { return _fieldOfView; }
            set { _fieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return _nearClipPlane; }
            set { _nearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return _farClipPlane; }
            set { _farClipPlane = value; }
        }

        public bool orthographic
        {
            get { return _orthographic; }
            set { _orthographic = value; }
        }

        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        /// <summary>
        /// The viewport of the camera as fractions of its target.
        /// </summary>
        public Rect rect
        {
            get { return _rect; }
            set { _rect = value; }
        }

        public RenderTexture targetTexture
        {
            get { return _targetTexture; }
            set { _targetTexture = value; }
        }

        /// <summary>
        /// The viewport in pixels of the target texture, or of the screen without one.
        /// </summary>
        public Rect pixelRect
        {
            get
            {
                float width = _targetTexture != null ? _targetTexture.width : Screen.width;
                float height = _targetTexture != null ? _targetTexture.height : Screen.height;
                return new Rect(_rect.x * width, _rect.y * height, _rect.width * width, _rect.height * height);
            }
        }

        /// <summary>
        /// Width over height: the value set, else that of the pixel viewport.
        /// </summary>
        public float aspect
        {
            get
            {
                if (_aspect > 0f)
                {
                    return _aspect;
                }
                Rect pixels = pixelRect;
                return pixels.height > 0f ? pixels.width / pixels.height : 1f;
            }
            set { _aspect = value; }
        }

        public bool allowDynamicResolution { get; set; }

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        public bool useOcclusionCulling { get; set; } = true;

        public Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);

        public TransparencySortMode transparencySortMode { get; set; }

        /// <summary>
        /// The matrix set, else the perspective or orthographic projection of the settings.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get { return _customProjection ? _projectionMatrix : ComputeProjection(); }
            set
            {
                _projectionMatrix = value;
                _customProjection = true;
            }
        }

        /// <summary>
        /// World to camera space: the inverse of the unscaled transform, with z turned to look down -z.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                Vector3 right = t.right, up = t.up, back = -t.forward, position = t.position;
                var m = Matrix4x4.identity;
                m.m00 = right.x; m.m01 = right.y; m.m02 = right.z; m.m03 = -Vector3.Dot(right, position);
                m.m10 = up.x; m.m11 = up.y; m.m12 = up.z; m.m13 = -Vector3.Dot(up, position);
                m.m20 = back.x; m.m21 = back.y; m.m22 = back.z; m.m23 = -Vector3.Dot(back, position);
                return m;
            }
        }

        public void ResetProjectionMatrix()
        {
            _customProjection = false;
        }

        public void Render()
        {
        }

        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }

        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 clip = Project(projectionMatrix, view.x, view.y, view.z);
            return new Vector3(clip.x * 0.5f + 0.5f, clip.y * 0.5f + 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + viewport.x * pixels.width, pixels.y + viewport.y * pixels.height, viewport.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        /// <summary>
        /// The world point at the viewport position, position.z world units in front of the camera.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 near, far;
            Unproject(position, out near, out far);
            float t = far.z != near.z ? (-position.z - near.z) / (far.z - near.z) : 0f;
            return CameraToWorld(near + (far - near) * t);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        /// <summary>
        /// The ray from the near plane through the screen point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near, far;
            Unproject(ScreenToViewportPoint(position), out near, out far);
            Vector3 origin = CameraToWorld(near);
            return new Ray(origin, CameraToWorld(far) - origin);
        }

        private Matrix4x4 ComputeProjection()
        {
            float near = _nearClipPlane, far = _farClipPlane;
            var m = new Matrix4x4();
            if (_orthographic)
            {
                m.m00 = 1f / (_orthographicSize * aspect);
                m.m11 = 1f / _orthographicSize;
                m.m22 = -2f / (far - near);
                m.m23 = -(far + near) / (far - near);
                m.m33 = 1f;
            }
            else
            {
                float f = 1f / (float)System.Math.Tan(_fieldOfView * System.Math.PI / 360.0);
                m.m00 = f / aspect;
                m.m11 = f;
                m.m22 = (far + near) / (near - far);
                m.m23 = 2f * far * near / (near - far);
                m.m32 = -1f;
            }
            return m;
        }

        /// <summary>
        /// The camera-space points on the near and far planes under a viewport position.
        /// </summary>
        private void Unproject(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            Matrix4x4 inverse = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            near = Project(inverse, x, y, -1f);
            far = Project(inverse, x, y, 1f);
        }

        private static Vector3 Project(Matrix4x4 m, float x, float y, float z)
        {
            float w = m.m30 * x + m.m31 * y + m.m32 * z + m.m33;
            if (w == 0f)
            {
                w = 1e-6f;
            }
            return new Vector3(m.m00 * x + m.m01 * y + m.m02 * z + m.m03,
                m.m10 * x + m.m11 * y + m.m12 * z + m.m13,
                m.m20 * x + m.m21 * y + m.m22 * z + m.m23) / w;
        }

        private Vector3 CameraToWorld(Vector3 point)
        {
            Transform t = transform;
            return t.position + t.right * point.x + t.up * point.y - t.forward * point.z;
        }
    }
}
