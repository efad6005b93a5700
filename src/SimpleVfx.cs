using UnityEngine;

/// <summary>
/// An effect that plays where it is put: under the parent at the offset, its particle systems
/// playing until Stop.
/// </summary>
public class SimpleVfx : MonoBehaviour, IVfx
{
    public Vector3 offset;

    private long _guid;
    private bool _playing;

    public long Guid
    {
        get { return _guid; }
        set { _guid = value; }
    }

    public bool IsAlive
    {
        get { return this != null; }
    }

    public bool IsPlaying
    {
        get { return _playing && gameObject.activeSelf; }
    }

    public virtual void Play(Transform parent)
    {
        if (parent != null)
        {
            transform.parent = parent;
            transform.localPosition = offset;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
        _playing = true;
        Utils.PlayParticles(gameObject);
    }

    public virtual void Stop()
    {
        _playing = false;
        Utils.StopParticles(gameObject, true);
        gameObject.SetActive(false);
    }
}
