// Stand-in for the engine's animation: Animator and legacy Animation keep their parameters and current state;
// clips are missing, so every played state counts as finished at once. Nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Animator stores parameters in a dictionary keyed by name hash, and the last played state
    /// hash for each layer. Animation keeps a list of named states and creates the one for its
    /// default clip on first lookup. AnimationCurve keeps its keys sorted by time after every
    /// change.
    /// </summary>
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Always an empty array, while Unity lists the controller's clips.
        /// </summary>
        public AnimationClip[] animationClips => new AnimationClip[0];
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get => m_Events.ToArray(); set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
        /// <summary>
        /// Does nothing; Unity poses the object at that time of the clip.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Tag;
        internal float m_NormalizedTime, m_Length;
        internal bool m_Loop;

        public int fullPathHash => m_Name;
        public int nameHash => m_Name;
        public int shortNameHash => m_Name;
        public int tagHash => m_Tag;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => 1f;
        public float speedMultiplier => 1f;
        public bool loop => m_Loop;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Name || name.EndsWith("." + Animator.NameOf(m_Name));
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public int layerCount => 1;
        public float playbackTime { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public static int StringToHash(string name)
        {
            int hash = (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? ""));
            lock (s_Names) s_Names[hash] = name;
            return hash;
        }
        internal static string NameOf(int hash) { lock (s_Names) return s_Names.TryGetValue(hash, out var n) ? n : ""; }

        T Get<T>(int id) => m_Params.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => m_Params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Params[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => m_Params[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Params[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetFloat(string name, float value) => m_Params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Params[id] = value;
        /// <summary>
        /// Damping is ignored and the value is set at once, unlike Unity, which moves it toward the
        /// target over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetTrigger(string name) => m_Params[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_Params[id] = true;
        public void ResetTrigger(string name) => m_Params.Remove(StringToHash(name));
        public void ResetTrigger(int id) => m_Params.Remove(id);
        public bool IsParameterControlledByCurve(string name) => false;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        /// <summary>
        /// Only the state hash is recorded: layer -1 is stored under layer 0, normalizedTime is
        /// ignored, and nothing is evaluated.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) => m_States[Math.Max(0, layer)] = stateNameHash;
        /// <summary>
        /// Switches at once with no blend, where Unity fades over transitionDuration.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateNameHash, layer, normalizedTime);
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1, float fixedTime = 0f) => Play(stateName, layer, 0f);
        /// <summary>
        /// True for any stateID once a controller is set, whereas Unity checks that the state
        /// exists.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => runtimeAnimatorController != null;

        /// <summary>
        /// normalizedTime is always 1, while length, tag and loop stay zero or false, and a layer
        /// never played reports hash 0. Unity reports the real progress.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { m_Name = m_States.TryGetValue(layerIndex, out int s) ? s : 0, m_NormalizedTime = 1f };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public bool IsInTransition(int layerIndex) => false;
        public string GetLayerName(int layerIndex) => layerIndex == 0 ? "Base Layer" : "";
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
        /// <summary>
        /// Layer weight is always 1 and SetLayerWeight discards its argument, while Unity stores
        /// and applies it.
        /// </summary>
        public float GetLayerWeight(int layerIndex) => 1f;
        public void SetLayerWeight(int layerIndex, float weight) { }

        public void Update(float deltaTime) { }
        public void Rebind() { m_Params.Clear(); m_States.Clear(); }
        [Obsolete("use speed = 0")]
        public void Stop() { }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public void StartRecording(int frameCount) { }
        public void StopRecording() { }
    }

    public class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman => false;
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public SendMessageOptions messageOptions { get; set; }
        public bool isFiredByLegacy => animationState != null;
        public bool isFiredByAnimator => !isFiredByLegacy;
        public AnimationState animationState { get; internal set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get; set; } = 1f;
        public float length => clip != null ? clip.length : 0f;
        public int layer { get; set; }
    }

    // The legacy Animation component.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        string m_Playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }

        // Clips are missing: a played clip is over at once.
        public bool isPlaying => false;
        public bool IsPlaying(string name) => false;

        public AnimationState this[string name] => State(name);
        AnimationState State(string name)
        {
            var s = m_States.Find(x => x.name == name);
            if (s == null && clip != null && clip.name == name) m_States.Add(s = new AnimationState { name = name, clip = clip });
            return s;
        }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null && Play(clip.name, mode);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            var s = State(animation);
            if (s == null) return false;
            m_Playing = animation;
            // The state reads as finished at once, and the play mode is ignored.
            s.normalizedTime = 1f;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        /// <summary>
        /// Plays immediately and returns the named state itself, whereas Unity queues a copy of the
        /// state to start after the others.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); return State(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) => PlayQueued(animation, queue, mode);
        /// <summary>
        /// Plays the animation outright, ignoring targetWeight and fadeLength, unlike Unity's
        /// gradual blend.
        /// </summary>
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) => Play(animation);
        public void Stop() => m_Playing = null;
        public void Stop(string name) { if (m_Playing == name) m_Playing = null; }
        public void Rewind() { foreach (var s in m_States) s.time = s.normalizedTime = 0f; }
        public void Rewind(string name) { var s = State(name); if (s != null) s.time = s.normalizedTime = 0f; }
        public void Sample() { }
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState { name = newName, clip = clip });
        }
        /// <summary>
        /// The frame range and loop frame are ignored, and the whole clip is added.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame = false) => AddClip(clip, newName);
        public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
        public void RemoveClip(AnimationClip clip) => m_States.RemoveAll(s => s.clip == clip);
        public int GetClipCount() => m_States.Count;
        public AnimationClip GetClip(string name) => State(name)?.clip;
        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
    }

    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    // Curves evaluated with cubic Hermite segments between keys, clamped outside them.
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { m_Keys = Sorted(keys ?? new Keyframe[0]); }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = Sorted(value ?? new Keyframe[0]); }
        public int length => m_Keys.Length;
        public Keyframe this[int index] => m_Keys[index];
        /// <summary>
        /// Stored only: Evaluate always clamps, whereas Unity loops or ping-pongs outside the keys
        /// when these are set so.
        /// </summary>
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        static Keyframe[] Sorted(Keyframe[] k) { var r = (Keyframe[])k.Clone(); Array.Sort(r, (a, b) => a.time.CompareTo(b.time)); return r; }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            var list = new List<Keyframe>(m_Keys) { key };
            m_Keys = Sorted(list.ToArray());
            return Array.IndexOf(m_Keys, key);
        }
        public void RemoveKey(int index) { var list = new List<Keyframe>(m_Keys); list.RemoveAt(index); m_Keys = list.ToArray(); }
        public int MoveKey(int index, Keyframe key) { RemoveKey(index); return AddKey(key); }

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }
}
