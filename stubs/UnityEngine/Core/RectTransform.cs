// Stand-in for UnityEngine.RectTransform: rectangle layout against the parent's rect and anchors, written for this project's callers.

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 m_AnchoredPosition;
        float m_PositionZ;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 a = AnchorReference;
            return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, m_PositionZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 a = AnchorReference;
            m_AnchoredPosition = new Vector2(value.x - a.x, value.y - a.y);
            m_PositionZ = value.z;
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_PositionZ);
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y);
                m_PositionZ = value.z;
            }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => Change(ref m_SizeDelta, value);
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => Change(ref m_AnchorMin, value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => Change(ref m_AnchorMax, value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        public Vector2 offsetMin
        {
            get => new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            set
            {
                Vector2 current = offsetMin;
                var offset = new Vector2(value.x - current.x, value.y - current.y);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + offset.x * (1f - m_Pivot.x), m_AnchoredPosition.y + offset.y * (1f - m_Pivot.y));
                sizeDelta = new Vector2(m_SizeDelta.x - offset.x, m_SizeDelta.y - offset.y);
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            set
            {
                Vector2 current = offsetMax;
                var offset = new Vector2(value.x - current.x, value.y - current.y);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + offset.x * m_Pivot.x, m_AnchoredPosition.y + offset.y * m_Pivot.y);
                sizeDelta = new Vector2(m_SizeDelta.x + offset.x, m_SizeDelta.y + offset.y);
            }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect;
            Vector2 s = m_SizeDelta;
            if (axis == Axis.Horizontal)
            {
                s.x = size - p.width * (m_AnchorMax.x - m_AnchorMin.x);
            }
            else
            {
                s.y = size - p.height * (m_AnchorMax.y - m_AnchorMin.y);
            }
            sizeDelta = s;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                return;
            }
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
            }
        }

        void Change(ref Vector2 field, Vector2 value)
        {
            if (field.x == value.x && field.y == value.y)
            {
                return;
            }
            field = value;
            if (m_GameObject != null && m_GameObject.activeInHierarchy && !m_GameObject.m_IsAsset)
            {
                foreach (Transform t in PlayerLoop.Subtree(this))
                {
                    if (t is RectTransform && t.m_GameObject.activeInHierarchy)
                    {
                        PlayerLoop.SendMessageToAll(t.m_GameObject, "OnRectTransformDimensionsChange");
                    }
                }
            }
        }
    }
}
