using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One action of the dragon knight battle. Playing it makes the trigger attack (or cast its skill);
/// at the hit of that animation every result reaches its target (hit, or heal/strengthen for
/// friendly skills) and a rebound goes back to the trigger; when the animation ends the round is
/// finished and the battle moves on. A round that does not finish in time finishes by itself.
/// </summary>
public class SmallRound : IRound
{
    const float MAX_ROUND_TIME = 8f;

    private Hashtable _data = new Hashtable();
    private bool _isFinish;
    private bool _hitDone;
    private bool _playing;
    private float _elapsed;

    public int GUID { get; set; }
    public int RoundID { get; set; }
    public long SkillId { get; set; }
    public RoundPlayer Trigger { get; set; }
    public List<RoundPlayer> Targets { get; set; }
    public List<RoundResult> Results { get; set; }
    public bool IsNeedToValidate { get; set; }
    public long MainTargetId { get; set; }

    /// <summary>
    /// Rebound damage the trigger takes, one result per rebounding target.
    /// </summary>
    public List<RoundResult> ReboundResults = new List<RoundResult>();

    public bool IsFinish
    {
        get { return _isFinish; }
    }

    public void SetData(string key, object value)
    {
        _data[key] = value;
    }

    public object GetData(string key)
    {
        return _data[key];
    }

    private bool IsHeal
    {
        get { return _data["isHeal"] is bool && (bool)_data["isHeal"]; }
    }

    private bool TargetIsEnemy
    {
        get { return !(_data["targetIsEnemy"] is bool) || (bool)_data["targetIsEnemy"]; }
    }

    /// <summary>
    /// What the server checks of the player's own actions: skill, chosen target and results.
    /// </summary>
    public Hashtable GetValidateData()
    {
        if (!IsNeedToValidate || Trigger == null)
            return null;
        Hashtable data = new Hashtable();
        data["player"] = Trigger.PlayerId;
        data["skill"] = SkillId;
        data["target"] = MainTargetId;
        Hashtable values = new Hashtable();
        if (Results != null)
        {
            for (int i = 0; i < Results.Count; i++)
            {
                if (Results[i].Target != null)
                    values[Results[i].Target.PlayerId] = Results[i].Value;
            }
        }
        data["results"] = values;
        return data;
    }

    public void Play()
    {
        _playing = true;
        _elapsed = 0f;
        _hitDone = false;
        DragonKnightPacket.PacketType type = SkillId > 0 ? DragonKnightPacket.PacketType.Spell : DragonKnightPacket.PacketType.Attack;
        Trigger.Receive(new DragonKnightPacket(type, Trigger.PlayerId));
        BattleManager.Instance.SetPlayerLog(string.Empty, Trigger.PlayerId);
    }

    public void Process()
    {
        if (!_playing || _isFinish)
            return;
        _elapsed += Time.deltaTime;
        if (_elapsed >= MAX_ROUND_TIME)
        {
            UnderAttack();
            MarkFinish();
        }
    }

    /// <summary>
    /// The hit of the trigger's animation: every target gets its result, then the rebounds.
    /// </summary>
    public void UnderAttack()
    {
        if (_hitDone)
            return;
        _hitDone = true;
        if (Results != null)
        {
            for (int i = 0; i < Results.Count; i++)
            {
                RoundResult result = Results[i];
                if (result.Target == null)
                    continue;
                DragonKnightPacket packet;
                if (result.Type == RoundResult.ResultType.Heal || (!TargetIsEnemy && result.Value >= 0) || IsHeal)
                    packet = new DragonKnightPacketEnhance(result.Target.PlayerId, result);
                else
                    packet = new DragonKnightPacketUnderAttack(result.Target.PlayerId, result);
                result.Target.Receive(packet);
            }
        }
        for (int i = 0; i < ReboundResults.Count; i++)
            Trigger.Receive(new DragonKnightPacketRebound(Trigger.PlayerId, ReboundResults[i]));
    }

    public void MarkFinish()
    {
        if (_isFinish)
            return;
        UnderAttack();
        _isFinish = true;
        _playing = false;
        int guid = GUID;
        // The next action starts a moment later, so the last animation is seen.
        Utils.ExecuteInSecs(0.3f, () => BattleManager.Instance.NextRound(guid));
    }
}
