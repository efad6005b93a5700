// Stand-in for the engine's AsyncOperation (scene loads, resource and bundle requests): done flag and progress.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress { get; internal set; }
        public int priority { get; set; }
        /// <summary>
        /// Ignored here; Unity stops a scene load at progress 0.9 while this is false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            var handlers = m_Completed;
            m_Completed = null;
            handlers?.Invoke(this);
        }

        internal static T Done<T>(T op) where T : AsyncOperation { op.Complete(); return op; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }
}
