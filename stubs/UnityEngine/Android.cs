// Stand-in for the engine's Android Java bridge. The player is a desktop one, so no Java is behind it:
// calls do nothing and return default values (callers check Application.platform first), except static
// calls of a Java class whose stand-in the host registered (AndroidJavaHost).
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
        protected AndroidJavaObject() { }

        internal string ClassName { get; set; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) => AndroidJavaHost.CallStatic(ClassName, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => AndroidJavaHost.CallStatic(ClassName, methodName, args) is T result ? result : default;
        public T Get<T>(string fieldName) => default;
        public void Set<T>(string fieldName, T val) { }
        public T GetStatic<T>(string fieldName) => default;
        public void SetStatic<T>(string fieldName, T val) { }
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { ClassName = className; }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
        public virtual AndroidJavaObject Invoke(string methodName, object[] args) => null;
    }
}
