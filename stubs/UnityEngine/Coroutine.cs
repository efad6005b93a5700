// Stand-in for the engine's coroutines and yield instructions, resumed by the frame loop of EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal bool m_Done, m_Running;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil;
        /// <summary>
        /// The end time is fixed here from the constructor's argument, so setting waitTime
        /// afterwards changes nothing, and once the wait has expired a reused instance no longer
        /// waits. Unity reads waitTime when the wait begins and resets the end time once the wait
        /// is over.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; m_WaitUntil = Time.realtimeSinceStartup + time; }
        public float waitTime { get; set; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_WaitUntil;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    internal static class Coroutines
    {
        internal enum Phase { Fixed, Update, EndOfFrame }
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            s_All.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (c.m_Done || c.m_Running) return;
            c.m_Running = true;
            bool moved;
            try { moved = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, c.m_Owner); moved = false; }
            c.m_Running = false;
            if (c.m_Done) return;
            if (!moved) { Finish(c); return; }
            object y = c.m_Routine.Current;
            c.m_ResumeFrame = Time.frameCount + 1;
            switch (y)
            {
                case WaitForSeconds w: c.m_ResumeTime = Time.time + w.m_Seconds; break;
                case Coroutine co: co.m_Waiters.Add(c); break;
                case IEnumerator e when !(y is CustomYieldInstruction):
                    var child = new Coroutine { m_Owner = c.m_Owner, m_Routine = e };
                    s_All.Add(child);
                    child.m_Waiters.Add(c);
                    y = child;
                    c.m_Wait = y;
                    Advance(child);
                    return;
            }
            c.m_Wait = y;
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_All.Remove(c);
            foreach (var w in c.m_Waiters.ToArray())
                if (!w.m_Done && ReferenceEquals(w.m_Wait, c) && w.m_ResumeFrame <= Time.frameCount && !w.m_Owner.m_Destroyed && w.m_Owner.m_GameObject.IsLive) Advance(w);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            object y = c.m_Wait;
            if (y is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (y is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (phase != Phase.Update || Time.frameCount < c.m_ResumeFrame) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.time >= c.m_ResumeTime;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.m_Done;
                default: return true;
            }
        }

        internal static void Run(Phase phase)
        {
            foreach (var c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.IsLive) { Kill(c); continue; }
                bool ready;
                try { ready = Ready(c, phase); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); Kill(c); continue; }
                if (ready) Advance(c);
            }
        }

        static void Kill(Coroutine c) { c.m_Done = true; s_All.Remove(c); }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_All.ToArray())
                if (c.m_Owner == (object)owner && match(c)) Kill(c);
        }
        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);
        internal static void Clear() { foreach (var c in s_All) c.m_Done = true; s_All.Clear(); }
    }
}
