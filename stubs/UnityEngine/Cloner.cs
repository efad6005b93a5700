// Stand-in for the engine's Instantiate: deep copies a hierarchy and the serialized fields of its components,
// references into the copied hierarchy pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (src == null)
            {
                var copy = (Object)CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var clones = new List<GameObject>();
            GameObject root = CloneTree(src, map, clones);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component sc && !(sc is Transform)) CopyComponent(sc, (Component)pair.Value, map);
            root.name = src.name + "(Clone)";

            Transform rt = root.m_Transform, st = src.m_Transform;
            rt.localPosition = st.localPosition;
            rt.localRotation = st.localRotation;
            rt.localScale = st.localScale;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (position == null && worldSpace)
                {
                    rt.localScale = Vector3.Scale(st.lossyScale, Inverse(parent.lossyScale));
                    rt.rotation = st.rotation;
                    rt.position = st.position;
                }
            }
            if (position != null) rt.position = position.Value;
            if (rotation != null) rt.rotation = rotation.Value;

            foreach (var go in clones)
                foreach (var c in go.m_Components)
                    if (c is MonoBehaviour mb) EngineHost.RegisterBehaviour(mb);
            Lifecycle.RefreshHierarchy(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static Vector3 Inverse(Vector3 v) => new Vector3(v.x != 0f ? 1f / v.x : 0f, v.y != 0f ? 1f / v.y : 0f, v.z != 0f ? 1f / v.z : 0f);

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<GameObject> clones)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            go.m_ActiveSelf = src.m_ActiveSelf;
            clones.Add(go);
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)CreateInstance(c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                var cc = CloneTree(child.m_GameObject, map, clones);
                Transform t = cc.m_Transform, s = child;
                t.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(t);
                t.localPosition = s.localPosition;
                t.localRotation = s.localRotation;
                t.localScale = s.localScale;
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, map, 0);
        }

        internal static object CreateInstance(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            var o = RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object uo) uo.NewIdentity();
            return o;
        }

        // Fields below the engine's base classes; engine types copy all their state, script types what the engine serializes.
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (var f in t.GetFields(Declared))
                {
                    if (!engine && !IsSerialized(f)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, depth, engine));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            return IsElementType(t);
        }

        static bool IsElementType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == s_Engine && t.IsValueType) return true;
            if (t.IsArray || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && t != typeof(object);
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth, bool engineOwner)
        {
            // A null field value stays null in the copy, whereas Unity's serializer turns a null
            // field of a script's serializable class into a new default instance.
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Delegate || v is Type) return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map, depth + 1, engineOwner), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) r.Add(CloneValue(item, map, depth + 1, engineOwner));
                return r;
            }
            if (engineOwner && v is IDictionary d && t.IsGenericType)
            {
                var r = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) r[e.Key] = CloneValue(e.Value, map, depth + 1, true);
                return r;
            }
            if (t.IsValueType && t.Assembly == s_Engine) return v;
            if (!engineOwner && !IsElementType(t)) return null;
            if (engineOwner && !t.IsValueType && t.Assembly != s_Engine && (t.Attributes & TypeAttributes.Serializable) == 0) return v;
            // Copies keep the value's runtime type, where Unity serializes a field by its declared
            // type and drops a subclass's extra fields.
            object copy = t.IsValueType ? v : CreateInstance(t);
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                foreach (var f in bt.GetFields(Declared))
                    if (bt.Assembly == s_Engine || IsSerialized(f))
                        f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1, bt.Assembly == s_Engine));
            return copy;
        }
    }
}
