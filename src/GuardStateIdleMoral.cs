using UnityEngine;

/// <summary>
/// The knight waits for its turn; its skill buttons are usable.
/// </summary>
public class GuardStateIdleMoral : GuardState
{
    public GuardStateIdleMoral(RoundPlayer owner) : base(owner)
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
        if (DragonKnightSystem.Instance.IsReady)
            DragonKnightSystem.Instance.Controller.BattleHud.EnableSkillBar();
    }
}
