using UnityEngine;

/// <summary>
/// A dead opponent is gone from the scene.
/// </summary>
public class GuardStateDeathEndEvil : GuardState
{
    public GuardStateDeathEndEvil(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return DEATH_END; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        if (Owner.Receiver != null)
            Owner.Receiver.gameObject.SetActive(false);
    }
}
