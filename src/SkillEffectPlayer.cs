/*
 * Plays one skill effect on a SpriteView: it optionally faces the target, plays the animation and
 * listens to the view's animation events. A matching event id fires the source or target vfx. Play
 * registers the player with SkillEffectManager, which drives Update so that a timed effect stops
 * after its time. An untimed effect stops at the animation's end event. Stop raises OnEnd, unhooks
 * the listener and releases any dummy point. Clear also drops the data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillEffectPlayer
{
    #region 变量
    private long _guid;
    private SpriteView _source;
    private IVfxTarget _target;
    private IVfx _sourceVfx;
    private IVfx _targetVfx;
    private SkillEffectData _data;
    private bool _isPlaying;
    private DummyPoint _dummyPoint;
    private float _startTime = -1;
    private HashSet<long> _vfxIds = new HashSet<long>();

    public long Guid
    {
        get
        {
            return _guid;
        }
    }
    #endregion


    #region 接口
    public event SkillEffectEventHandler OnEvent;

    public virtual void SetData(SkillEffectData data)
    {
        _data = data;
    }

    public virtual bool Play(SpriteView source, Vector3 position)
    {
        // A position target becomes a temporary DummyPoint, which is destroyed here if Play fails
        // or later by Stop.
        _dummyPoint = DummyPoint.Create(position);
        if(!Play(source, _dummyPoint))
        {
            DummyPoint.Destory(_dummyPoint);
            _dummyPoint = null;
            return false;
        }
        return true;
    }

    public virtual bool Play(SpriteView source, IVfxTarget target = null)
    {
        if(_data == null || source == null)
        {
            return false;
        }

        // A player runs one effect at a time, so a second Play fails until Stop.
        if(_isPlaying)
        {
            return false;
        }
        _isPlaying = true;

        // Each successful Play gets a fresh Guid, which serves as the manager's key.
        _guid = ClientIdCreater.CreateLongId(ClientIdCreater.IdType.SKILL_EFFECT);

        _source = source;
        _target = target;

        // 转向Target
        if(_data.faceTarget && target != null)
        {
            _source.FaceTo(target.transform);
        }

        // 监听事件
        _source.OnAnimationEvent += OnSourceAnimationEvent;

        // 播放动作
        _source.PlayAnimation(_data.animation, 0.5f);

        // 启动计时器
        _startTime = Time.time;

        // 将自己加入系统管理
        SkillEffectManager.Instance.Add(this);

        // Event
        TriggerEvent(SkillEffectEvent.Type.OnStart);
        return true;
    }

    public virtual void Update()
    {
        if(!_isPlaying || _data == null)
        {
            return;
        }

        // 时间到
        if(_data.time != -1 && Time.time - _startTime > _data.time)
        {
            Stop();
        }
    }

    public virtual void Stop(bool clearAllVfx = false)
    {
        if(!_isPlaying)
        {
            return;
        }

        // OnEnd is raised while the source and target are still set.
        TriggerEvent(SkillEffectEvent.Type.OnEnd);
        // This only queues removal, and the manager drops the player after its current update
        // pass.
        SkillEffectManager.Instance.Remove(this);
        if(clearAllVfx)
        {
            ClearAllVfx();
        }

        _source.OnAnimationEvent -= OnSourceAnimationEvent;
        _source = null;
        _target = null;
        _startTime = -1;
        _isPlaying = false;

        if(_dummyPoint != null)
        {
            DummyPoint.Destory(_dummyPoint);
            _dummyPoint = null;
        }
    }

    public virtual void Clear(bool clearAllVfx = true)
    {
        // Clear removes vfx by default, and after it runs Play fails until SetData is called
        // again.
        Stop(clearAllVfx);
        _data = null;
    }
    #endregion

    #region 内部函数
    private void TriggerEvent(SkillEffectEvent.Type type, object param = null)
    {
        if(OnEvent != null)
        {
            OnEvent(type, null);
        }
    }
    #endregion


    #region 行为
    protected virtual void OnSourceAnimationEvent(AnimationEvent e)
    {
        if(e == null)
        {
            return;
        }

        // 发射源Vfx
        if(e.intParameter == _data.sourceEventId)
        {
            TriggerSourceVfx();
        }

        // 目标Vfx
        if(e.intParameter == _data.targetEventId)
        {
            TriggerTargetVfx();
        }

        // 动作结束
        if(e.intParameter == AnimationEventHandler.EndEventId)
        {
            OnSourceAnimationEnd();
        }
    }

    protected virtual void OnSourceAnimationEnd()
    {
        TriggerEvent(SkillEffectEvent.Type.OnSourceActionEnd);

        // 如果没有设置时间，则源动作播放完成后则停止自己
        if(_data.time == -1)
        {
            Stop();
        }
    }

    protected virtual void TriggerSourceVfx()
    {
        PlayVfx(_data.sourceVfx, _source);
    }

    protected virtual void TriggerTargetVfx()
    {
        PlayVfx(_data.targetVfx, _target);
    }

    protected void PlayVfx(string asset, IVfxTarget target)
    {
        if(string.IsNullOrEmpty(asset) || target == null)
        {
            return;
        }

        // 创建VFX
        long vfxId = VfxManager.Instance.CreateAndPlay(asset, target);
        IVfx vfx = VfxManager.Instance.GetVfxByGuid(vfxId);
        // 设定Layer
        if(vfx != null && target != null)
        {
            // The vfx is moved onto the target's layer.
            Utils.SetLayer(vfx.gameObject, target.transform.gameObject.layer);
        }

        // 记录
        _vfxIds.Add(vfxId);
    }

    protected void ClearAllVfx()
    {
        var enumerator = _vfxIds.GetEnumerator();
        while(enumerator.MoveNext())
        {
            VfxManager.Instance.Delete(enumerator.Current);
        }
        _vfxIds.Clear();
    }
    #endregion
}
