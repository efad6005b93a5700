using UnityEngine;

/// <summary>
/// An opponent is healed or strengthened (buff animation), then waits again.
/// </summary>
public class GuardStateEnhanceEvil : GuardState
{
    public GuardStateEnhanceEvil(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return ENHANCE; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        PlayAnimation("Buff");
    }

    public override void Process()
    {
        base.Process();
        if (Elapsed >= 0.6f)
            ToIdleOrDeath();
    }
}
