using UnityEngine;

/// <summary>
/// The knight falls: the room shakes and its skill buttons close.
/// </summary>
public class GuardStateDeathMoral : GuardState
{
    public GuardStateDeathMoral(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return DEATH; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        if (DragonKnightSystem.Instance.IsReady)
        {
            DragonKnightSystem.Instance.Controller.RoomHud.ShakeRoom();
            DragonKnightSystem.Instance.Controller.BattleHud.DisableSkillBar();
        }
    }
}
