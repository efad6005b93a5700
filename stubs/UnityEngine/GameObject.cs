// Stand-in for the engine's GameObject: components, active state, tags, layers, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;           // a loaded prefab: not in the scene, gets no messages
        internal bool m_DontDestroyOnLoad;
        internal bool m_BeingDestroyed;
        internal int m_SceneHandle;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (asset) return;
            m_SceneHandle = SceneManagement.SceneManager.ActiveHandle;
            EngineHost.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene => SceneManagement.SceneManager.SceneOf(this);

        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
                m_Layer = value;
            }
        }
        /// <summary>
        /// Any string is accepted as a tag in this stub, and null becomes "Untagged", unlike Unity,
        /// which throws a UnityException for a tag that is not defined in the project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        /// <summary>
        /// A plain string comparison in this stub: an undefined tag just gives false, while Unity
        /// also logs an error that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        // Active state.
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return !m_Destroyed;
            }
        }
        internal bool IsLive => !m_IsAsset && activeInHierarchy;

        [Obsolete("use activeSelf / SetActive")]
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Lifecycle.RefreshHierarchy(this);
        }
        [Obsolete("use SetActive")]
        public void SetActiveRecursively(bool state)
        {
            m_ActiveSelf = state;
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.SetActiveRecursively(state);
            Lifecycle.RefreshHierarchy(this);
        }

        // Components.
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a non-abstract Component type.");
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) Lifecycle.Attach(mb);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }
        public T[] GetComponents<T>() { var list = new List<T>(); GetComponents(list); return list.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) results.Add(t);
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                var c = GetComponent(type);
                if (c != null) return c;
            }
            foreach (var child in m_Transform.m_Children)
            {
                var c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list);
            foreach (var c in list) results.Add((T)(object)c);
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (includeInactive || activeInHierarchy)
                foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            foreach (var child in m_Transform.m_Children) child.m_GameObject.CollectInChildren(type, includeInactive, list);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                var c = t.m_GameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    foreach (var c in t.m_GameObject.m_Components) if (!c.m_Destroyed && c is T x) list.Add(x);
            return list.ToArray();
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    foreach (var c in t.m_GameObject.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        // Messages by reflection.
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Lifecycle.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.activeInHierarchy) any |= Lifecycle.SendToObject(t.m_GameObject, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy) return false;
            bool any = Lifecycle.SendToObject(this, methodName, parameter);
            foreach (var child in m_Transform.m_Children.ToArray()) any |= child.m_GameObject.Broadcast(methodName, parameter);
            return any;
        }

        // Finding scene objects.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in EngineHost.SceneObjects())
            {
                if (go.name != first || !go.activeInHierarchy) continue;
                if (rooted && go.transform.parent != null) continue;
                if (slash < 0) return go;
                var t = go.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag gives null in this stub, unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineHost.SceneObjects()) if (go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }
        /// <summary>
        /// An undefined tag gives an empty array in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in EngineHost.SceneObjects()) if (go.activeInHierarchy && go.tag == tag) list.Add(go);
            return list.ToArray();
        }

        internal override void OnDestroyNow()
        {
            base.OnDestroyNow();
            EngineHost.Unregister(this);
        }
    }
}
