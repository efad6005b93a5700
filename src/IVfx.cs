using UnityEngine;

/// <summary>A visual effect made by VfxManager, known by its Guid.</summary>
public interface IVfx
{
    long Guid { get; }
    /// <summary>False once the effect's object is gone.</summary>
    bool IsAlive { get; }
    bool IsPlaying { get; }
    GameObject gameObject { get; }
    /// <summary>Shows the effect under the parent and plays it.</summary>
    void Play(Transform parent);
    void Stop();
}
