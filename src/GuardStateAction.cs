/*
 * Runs the timed part of an attack or spell state. Enter clears two flags. Each Process compares
 * Elapsed with HitTime and then with Duration, and sends each packet at most once per entry. The
 * finish packet is followed by the switch to idle or death. Subclasses choose the hit packet and
 * may change both times.
 */
using UnityEngine;

/// <summary>
/// Shared timing of the attack and spell states: the hit after HitTime, the end after Duration.
/// </summary>
public abstract class GuardStateAction : GuardState
{
    private bool _hitSent;
    private bool _finishSent;

    protected GuardStateAction(RoundPlayer owner) : base(owner)
    {
    }

    protected virtual float HitTime
    {
        get { return 0.5f; }
    }

    protected virtual float Duration
    {
        get { return 1.0f; }
    }

    protected abstract DragonKnightPacket.PacketType HitPacket { get; }

    public override void Enter(object param)
    {
        base.Enter(param);
        _hitSent = false;
        _finishSent = false;
    }

    /// <summary>
    /// If one frame's Elapsed already passes both times (say 1.2 s with the defaults 0.5 and 1.0),
    /// the hit packet still goes out before Finish in that same call.
    /// </summary>
    public override void Process()
    {
        base.Process();
        if (!_hitSent && Elapsed >= HitTime)
        {
            _hitSent = true;
            SendPacket(HitPacket);
        }
        if (!_finishSent && Elapsed >= Duration)
        {
            _finishSent = true;
            SendPacket(DragonKnightPacket.PacketType.Finish);
            ToIdleOrDeath();
        }
    }
}
