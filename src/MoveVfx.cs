using System;
using UnityEngine;

/// <summary>
/// An effect that flies from one place to another (collected resources flying to the HUD): on
/// Play it starts at from and moves to to in duration seconds, then tells OnMoveCompleteHandler
/// and stops.
/// </summary>
public class MoveVfx : SimpleVfx
{
    public Transform from;
    public Transform to;
    public float duration = 1f;
    public Action<MoveVfx> OnMoveCompleteHandler;

    private Vector3 _start;
    private float _elapsed;
    private bool _moving;

    public override void Play(Transform parent)
    {
        base.Play(parent);
        _start = from != null ? from.position : transform.position;
        transform.position = _start;
        _elapsed = 0f;
        _moving = to != null;
    }

    public override void Stop()
    {
        _moving = false;
        base.Stop();
    }

    private void Update()
    {
        if (!_moving)
            return;
        if (to == null)
        {
            Stop();
            return;
        }
        _elapsed += Time.deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(_elapsed / duration) : 1f;
        transform.position = Vector3.Lerp(_start, to.position, t);
        if (t < 1f)
            return;
        _moving = false;
        if (OnMoveCompleteHandler != null)
            OnMoveCompleteHandler(this);
        Stop();
    }
}
