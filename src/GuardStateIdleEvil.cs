using UnityEngine;

/// <summary>
/// An opponent waits for its turn (idle animation, looping).
/// </summary>
public class GuardStateIdleEvil : GuardState
{
    public GuardStateIdleEvil(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return IDLE; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        PlayAnimation("Idle");
    }
}
