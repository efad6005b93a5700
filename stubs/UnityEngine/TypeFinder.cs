// Stand-in helper: finds script classes by name in the loaded assemblies (for prefab placeholders and CreateInstance).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class TypeFinder
    {
        static readonly Dictionary<(string, Type), Type> s_Cache = new Dictionary<(string, Type), Type>();

        // A non-abstract class deriving from baseType whose full name or name is the one given;
        // an exact full name wins, then a class in the global namespace, then the first found.
        internal static Type Find(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((name, baseType), out var cached)) return cached;
                Type byFull = null, global = null, any = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic || IsSystem(asm)) continue;
                    foreach (var t in Types(asm))
                    {
                        if (t == null || t.IsAbstract || t.IsGenericTypeDefinition || !baseType.IsAssignableFrom(t)) continue;
                        string full = t.FullName?.Replace('+', '.');
                        if (full == name) byFull ??= t;
                        else if (t.Name == name)
                        {
                            if (string.IsNullOrEmpty(t.Namespace) && !t.IsNested) global ??= t;
                            else any ??= t;
                        }
                    }
                }
                var found = byFull ?? global ?? any;
                if (found != null) s_Cache[(name, baseType)] = found;
                return found;
            }
        }

        static bool IsSystem(Assembly asm)
        {
            string n = asm.GetName().Name ?? "";
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit") || n.StartsWith("Newtonsoft");
        }

        static IEnumerable<Type> Types(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types; }
        }

        internal static void Clear() { lock (s_Cache) s_Cache.Clear(); }
    }
}
