// Stand-in host API (not part of the real engine): the Java side of the Android bridge. The host program
// registers a stand-in for a Java class under the class name; static calls on an AndroidJavaClass of that
// name (CallStatic) go to it; a class may be registered under its simple name (the part after the last
// dot). Calls on classes nobody registered do nothing and return default values.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class AndroidJavaHost
    {
        /// <summary>A static method call of the Java class: the method name and its arguments; the result or null.</summary>
        public delegate object StaticCall(string methodName, object[] args);

        static readonly Dictionary<string, StaticCall> s_Classes = new Dictionary<string, StaticCall>();

        /// <summary>Makes call answer the static calls of the Java class className (kept across EngineHost.Reset).</summary>
        public static void Register(string className, StaticCall call)
        {
            lock (s_Classes) s_Classes[className] = call;
        }

        internal static object CallStatic(string className, string methodName, object[] args)
        {
            StaticCall call = null;
            if (className != null) lock (s_Classes)
                if (!s_Classes.TryGetValue(className, out call)) s_Classes.TryGetValue(className.Substring(className.LastIndexOf('.') + 1), out call);
            return call?.Invoke(methodName, args);
        }
    }
}
