// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: parts attached to a GameObject, written for this project's callers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each component takes its GameObject from PlayerLoop when constructed and forwards names and
    /// lookups to it; only generic lookups exist, while Unity also has Type and string forms.
    /// </summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;

        public Component()
        {
            m_GameObject = PlayerLoop.TakePendingOwner();
        }

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>(false);
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        [NonSerialized] internal bool m_Started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_Awoken && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy)
                {
                    PlayerLoop.SendMessage(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_Awoken && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
