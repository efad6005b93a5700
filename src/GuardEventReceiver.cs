using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a battle player's model: plays the timed events of the animation script given through
/// SetEventData (effects, sounds, room shakes), timed from when the first event of a script was
/// set. Player is the battle player the model shows (taps on the model target it).
/// </summary>
public class GuardEventReceiver : MonoBehaviour
{
    public RoundPlayer Player;

    private class Pending
    {
        public GuardEventData Data;
        public float FireTime;
    }

    private List<Pending> _pending = new List<Pending>();
    private List<IVfx> _effects = new List<IVfx>();
    private float _scriptStart = -1f;

    public void SetEventData(GuardEventData data)
    {
        if (data == null)
            return;
        if (_pending.Count == 0)
            _scriptStart = Time.time;
        _pending.Add(new Pending { Data = data, FireTime = _scriptStart + data.Time });
    }

    private void Update()
    {
        for (int i = _pending.Count - 1; i >= 0; i--)
        {
            if (Time.time < _pending[i].FireTime)
                continue;
            GuardEventData data = _pending[i].Data;
            _pending.RemoveAt(i);
            Fire(data);
        }
        for (int i = _effects.Count - 1; i >= 0; i--)
        {
            if (!_effects[i].IsAlive || !_effects[i].IsPlaying)
            {
                VfxManager.Instance.Delete(_effects[i]);
                _effects.RemoveAt(i);
            }
        }
    }

    private void Fire(GuardEventData data)
    {
        switch (data.Type)
        {
            case GuardEventData.TYPE_VFX:
                IVfx vfx = VfxManager.Instance.Create(DragonKnightUtils.SKILL_PATH + data.Param);
                if (vfx != null)
                {
                    Transform node = string.IsNullOrEmpty(data.Node) ? transform : transform.Find(data.Node);
                    vfx.Play(node != null ? node : transform);
                    _effects.Add(vfx);
                }
                break;
            case GuardEventData.TYPE_SFX:
                AudioManager.Instance.PlaySound(data.Param);
                break;
            case GuardEventData.TYPE_SHAKE:
                if (DragonKnightSystem.Instance.IsReady)
                    DragonKnightSystem.Instance.Controller.RoomHud.SamllShakeRoom();
                break;
        }
    }

    private void OnDisable()
    {
        _pending.Clear();
        for (int i = 0; i < _effects.Count; i++)
            VfxManager.Instance.Delete(_effects[i]);
        _effects.Clear();
    }
}
