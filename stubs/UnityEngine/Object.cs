// Stand-in for the engine's Object base class: names, the engine's null semantics, Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId;
        int m_InstanceID = Interlocked.Increment(ref s_NextId);
        string m_Name = "";
        internal bool m_Destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        public int GetInstanceID() => m_InstanceID;
        internal void NewIdentity() { m_InstanceID = Interlocked.Increment(ref s_NextId); m_Name = m_Name ?? ""; }

        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && IsNull(this);
        }

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        // Destroying: objects go at the end of the frame (or after t seconds), DestroyImmediate at once.
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub and any live object is destroyed, unlike
        /// Unity, which refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            EngineHost.DestroyNow(obj);
        }
        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

        internal virtual void OnDestroyNow() { m_Destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // Instantiating: a deep copy of the hierarchy (see Cloner).
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        // Finding: only live scene objects on active GameObjects.
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in EngineHost.FindObjects(type, false)) return o;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type type) => EngineHost.FindObjects(type, false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.FindObjects(typeof(T), false).ConvertAll(o => (T)o).ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => EngineHost.FindObjects(type, true).ToArray();
    }
}
