using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A model shown in the scene or the UI (the dragon): a root object that is mounted somewhere,
/// the model loaded under it from the view data, its animation, renderer layer and effects.
/// State goes Initialized, Loaded, Disposed, each change told by OnStateChange; the model's
/// animation events (its AnimationEventHandler) are passed on through OnAnimationEvent.
/// </summary>
public class SpriteView : IVfxTarget
{
    public enum State
    {
        Initialized,
        Loaded,
        Disposed,
    }

    /// <summary>Old state, new state.</summary>
    public event Action<State, State> OnStateChange;
    public event Action<AnimationEvent> OnAnimationEvent;

    private readonly GameObject _root;
    private readonly List<long> _vfxIds = new List<long>();
    private State _state = State.Initialized;

    public SpriteViewData ViewData { get; private set; }
    /// <summary>The loaded model (null before loading).</summary>
    public GameObject GameObject { get; private set; }
    public Renderer MainRenderer { get; private set; }

    public SpriteView()
    {
        _root = new GameObject(GetType().Name);
    }

    public Transform transform
    {
        get { return _root.transform; }
    }

    public State CurrentState
    {
        get { return _state; }
    }

    public void Mount(Transform parent)
    {
        _root.transform.parent = parent;
        _root.layer = parent != null ? parent.gameObject.layer : _root.layer;
    }

    public void Mount(Transform parent, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        Mount(parent);
        SetPosition(position);
        SetRotation(rotation);
        SetScale(scale);
    }

    public void SetPosition(Vector3 localPosition) { _root.transform.localPosition = localPosition; }
    public void SetRotation(Quaternion localRotation) { _root.transform.localRotation = localRotation; }
    public void SetScale(Vector3 localScale) { _root.transform.localScale = localScale; }

    /// <summary>Loads the model of the view data under the root (hidden unless visible is set).</summary>
    public void Load(SpriteViewData data, bool visible)
    {
        LoadAsync(data, visible, null);
    }

    /// <summary>Loads the model; callback gets whether it loaded and the prefab.</summary>
    public void LoadAsync(SpriteViewData data, bool visible, Action<bool, Object> callback)
    {
        ViewData = data;
        GameObject prefab = data != null && !string.IsNullOrEmpty(data.mainAsset) ? Resources.Load(data.mainAsset) as GameObject : null;
        if (prefab == null || _state == State.Disposed)
        {
            if (callback != null)
                callback(false, prefab);
            return;
        }
        if (GameObject != null)
            Object.Destroy(GameObject);
        GameObject = Object.Instantiate(prefab);
        GameObject.transform.parent = _root.transform;
        GameObject.transform.localPosition = Vector3.zero;
        GameObject.transform.localRotation = Quaternion.identity;
        GameObject.transform.localScale = Vector3.one;
        Utils.SetLayer(GameObject, _root.layer);
        MainRenderer = GameObject.GetComponentInChildren<Renderer>();
        AnimationEventHandler relay = GameObject.GetComponentInChildren<AnimationEventHandler>();
        if (relay == null)
            relay = GameObject.AddComponent<AnimationEventHandler>();
        relay.OnAnimationEvent += RelayAnimationEvent;
        GameObject.SetActive(visible);
        SetState(State.Loaded);
        OnLoad();
        if (callback != null)
            callback(true, prefab);
    }

    void RelayAnimationEvent(AnimationEvent e)
    {
        if (OnAnimationEvent != null)
            OnAnimationEvent(e);
    }

    /// <summary>The model is in: subclasses start what needs it (effects, colour).</summary>
    protected virtual void OnLoad()
    {
    }

    public virtual void FaceTo(Transform target)
    {
        if (GameObject != null && target != null)
            GameObject.transform.LookAt(target.position);
    }

    public void Show()
    {
        if (GameObject != null)
            GameObject.SetActive(true);
    }

    public void Hide()
    {
        if (GameObject != null)
            GameObject.SetActive(false);
    }

    public void SetRendererLayer(string layerName)
    {
        SetRendererLayer(LayerMask.NameToLayer(layerName));
    }

    public void SetRendererLayer(int layer)
    {
        Utils.SetLayer(_root, layer);
    }

    /// <summary>Plays an animation state of the model, cross-fading over the given seconds.</summary>
    public void PlayAnimation(string name, float crossFade = 0f)
    {
        if (GameObject == null || string.IsNullOrEmpty(name))
            return;
        Animator animator = GameObject.GetComponentInChildren<Animator>();
        if (animator != null)
            animator.CrossFade(name, crossFade);
    }

    public void SetAnimationStateTrigger(string trigger)
    {
        Animator animator = GameObject != null ? GameObject.GetComponentInChildren<Animator>() : null;
        if (animator != null)
            animator.SetTrigger(trigger);
    }

    /// <summary>Plays an effect on the view; it goes when the view is disposed.</summary>
    protected void PlayVfx(string asset)
    {
        long id = VfxManager.Instance.CreateAndPlay(asset, transform);
        if (id != 0)
            _vfxIds.Add(id);
    }

    public void Dispose()
    {
        foreach (long id in _vfxIds)
            VfxManager.Instance.Delete(id);
        _vfxIds.Clear();
        if (_root != null)
            Object.Destroy(_root);
        GameObject = null;
        MainRenderer = null;
        SetState(State.Disposed);
    }

    void SetState(State next)
    {
        State previous = _state;
        _state = next;
        if (previous != next && OnStateChange != null)
            OnStateChange(previous, next);
    }
}
