using UnityEngine;

/// <summary>
/// An opponent is hit (hit animation), then waits again or dies.
/// </summary>
public class GuardStateUnderAttackEvil : GuardState
{
    public GuardStateUnderAttackEvil(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return UNDER_ATTACK; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        PlayAnimation("Hit");
    }

    public override void Process()
    {
        base.Process();
        if (Elapsed >= 0.5f)
            ToIdleOrDeath();
    }
}
