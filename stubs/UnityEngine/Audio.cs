// Stand-in for the engine's audio: sources keep their state and play nothing; a clip plays for its length.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float time { get => m_Playing ? Time.time - m_StartTime : 0f; set => m_StartTime = Time.time - value; }

        public bool isPlaying => m_Playing && (loop || Time.time - m_StartTime < (clip != null ? clip.length : 0f));

        public void Play() { m_Playing = true; m_StartTime = Time.time; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { m_Playing = true; m_StartTime = Time.time + delay; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() => m_Playing = false;
        public void Pause() => m_Playing = false;
        /// <summary>
        /// The start time stays, so after UnPause time counts the paused span too, while Unity
        /// resumes where it paused.
        /// </summary>
        public void UnPause() => m_Playing = true;
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
