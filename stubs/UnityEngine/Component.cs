// Stand-in for the engine's Component and Behaviour base classes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        /// <summary>
        /// A component whose m_GameObject is null answers every lookup here with null or default,
        /// ignores tag writes and messages, and takes its name from Object; in Unity a component
        /// always belongs to a game object, so these paths never arise there.
        /// </summary>
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public string tag { get => m_GameObject?.tag; set { if (m_GameObject != null) m_GameObject.tag = value; } }
        public bool CompareTag(string tag) => m_GameObject != null && m_GameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_GameObject?.GetComponent(type);
        public T GetComponent<T>() => m_GameObject != null ? m_GameObject.GetComponent<T>() : default;
        public Component GetComponent(string type) => m_GameObject?.GetComponent(type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public Component[] GetComponents(Type type) => m_GameObject?.GetComponents(type);
        public T[] GetComponents<T>() => m_GameObject?.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject?.GetComponents(results);
        public Component GetComponentInChildren(Type t) => m_GameObject?.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject?.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>() : default;
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default;
        public Component[] GetComponentsInChildren(Type t) => m_GameObject?.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_GameObject?.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject?.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject?.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject?.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject?.GetComponentsInChildren(includeInactive, results);
        public Component GetComponentInParent(Type t) => m_GameObject?.GetComponentInParent(t);
        public T GetComponentInParent<T>() => m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default;
        public T[] GetComponentsInParent<T>() => m_GameObject?.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject?.GetComponentsInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) => m_GameObject?.GetComponentsInParent(t, includeInactive);

        public void SendMessage(string methodName) => m_GameObject?.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject?.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject?.SendMessageUpwards(methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject?.SendMessageUpwards(methodName, options);
        public void BroadcastMessage(string methodName) => m_GameObject?.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => m_GameObject?.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject?.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_GameObject?.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) Lifecycle.Refresh(mb);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed;
    }
}
