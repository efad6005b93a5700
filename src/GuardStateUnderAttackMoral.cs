using UnityEngine;

/// <summary>
/// The knight is hit: the screen flashes and the room shakes, then it waits again or dies.
/// </summary>
public class GuardStateUnderAttackMoral : GuardState
{
    public GuardStateUnderAttackMoral(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return UNDER_ATTACK; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        RoundPlayerMoral moral = Owner as RoundPlayerMoral;
        if (moral != null && DragonKnightSystem.Instance.IsReady)
        {
            moral.PlayerVFX(RoundPlayerMoral.SCREEN_EFFECT_UNDER_ATTACK);
            DragonKnightSystem.Instance.Controller.RoomHud.SamllShakeRoom();
        }
    }

    public override void Process()
    {
        base.Process();
        if (Elapsed >= 0.5f)
            ToIdleOrDeath();
    }

    public override void Exit()
    {
        RoundPlayerMoral moral = Owner as RoundPlayerMoral;
        if (moral != null)
            moral.StopVFX();
    }
}
