// Stand-in for the engine's MonoBehaviour: script base class with coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_Live, m_Registered;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // Coroutines.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            object r = Lifecycle.InvokeByName(this, methodName, value, out bool found);
            if (!found) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return r is IEnumerator e ? Coroutines.Start(this, e, methodName) : null;
        }
        [Obsolete("use StartCoroutine")]
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.m_MethodName == methodName);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        // Invoke.
        public void Invoke(string methodName, float time) => Invoker.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            Invoker.Add(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => Invoker.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invoker.Cancel(this, methodName);
        public bool IsInvoking() => Invoker.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Invoker.IsInvoking(this, methodName);
    }
}
