/*
 * A lazily created singleton that tracks the active SkillEffectPlayers by Guid and calls Update on
 * them on each Oscillator secondEvent once Startup has run. Removal is queued and applied after
 * the update pass. Terminate unhooks the event and drops every player.
 */
using System;
using System.Collections.Generic;

public class SkillEffectManager
{
    #region 单例
    private static SkillEffectManager _instance;

    public static SkillEffectManager Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new SkillEffectManager();
            }
            return _instance;
        }
    }
    #endregion


    #region 变量
    private Dictionary<long, SkillEffectPlayer> _playerDict = new Dictionary<long, SkillEffectPlayer>();
    /// <summary>
    /// Removal is deferred because a player's Update can call Stop, which calls Remove. Removing
    /// from the dictionary directly would change it while it is being enumerated.
    /// </summary>
    private Queue<long> _deleteQueue = new Queue<long>();
    #endregion

    #region 生命周期
    public void Startup()
    {
        Oscillator.Instance.secondEvent += OnUpdate;
    }

    public void Terminate()
    {
        if(Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnUpdate;
        }
        RemoveAll();
    }

    private void OnUpdate(int delta)
    {
        var enumerator = _playerDict.Values.GetEnumerator();
        while(enumerator.MoveNext())
        {
            enumerator.Current.Update();
        }

        while(_deleteQueue.Count > 0)
        {
            var guid = _deleteQueue.Dequeue();
            // The queued removals are applied only after every player has been updated.
            _playerDict.Remove(guid);
        }
    }
    #endregion


    #region 接口
    public SkillEffectPlayer Get(long playerId)
    {
        SkillEffectPlayer player = null;
        if(_playerDict.TryGetValue(playerId, out player))
        {
            return player;
        }
        return null;
    }

    public void Add(SkillEffectPlayer player)
    {
        if(player == null)
        {
            return;
        }
        // Dictionary.Add throws if a player with the same Guid is already registered.
        _playerDict.Add(player.Guid, player);
    }

    public void Remove(SkillEffectPlayer player)
    {
        if(player == null)
        {
            return;
        }
        _deleteQueue.Enqueue(player.Guid);
    }

    public void StopAll(bool clearAllVfx = false)
    {
        var enumerator = _playerDict.Values.GetEnumerator();
        while(enumerator.MoveNext())
        {
            enumerator.Current.Stop(clearAllVfx);
        }
        // Stop only queues removals, so RemoveAll then clears the dictionary and the queue
        // together.
        RemoveAll();
    }

    public void RemoveAll()
    {
        _deleteQueue.Clear();
        _playerDict.Clear();
    }
    #endregion
}
