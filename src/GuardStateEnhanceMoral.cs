/*
 * When the owner is a RoundPlayerMoral and the system is ready, shows the enhance screen effect on
 * entry. After 0.6 s it goes back to idle or death, and on exit it stops the effect.
 */
using UnityEngine;

/// <summary>
/// The knight is healed or strengthened: the screen glows, then it waits again.
/// </summary>
public class GuardStateEnhanceMoral : GuardState
{
    public GuardStateEnhanceMoral(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return ENHANCE; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        RoundPlayerMoral moral = Owner as RoundPlayerMoral;
        // The effect is skipped for other owners and while DragonKnightSystem is not ready. The
        // state still runs its 0.6 s either way.
        if (moral != null && DragonKnightSystem.Instance.IsReady)
            moral.PlayerVFX(RoundPlayerMoral.SCREEN_EFFECT_ENHANCE);
    }

    public override void Process()
    {
        base.Process();
        if (Elapsed >= 0.6f)
            ToIdleOrDeath();
    }

    public override void Exit()
    {
        // StopVFX is called even when Enter showed nothing, so leaving always clears any effect on
        // a RoundPlayerMoral owner.
        RoundPlayerMoral moral = Owner as RoundPlayerMoral;
        if (moral != null)
            moral.StopVFX();
    }
}
