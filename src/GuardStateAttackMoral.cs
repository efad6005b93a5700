using UnityEngine;

/// <summary>
/// The knight attacks its target; the skill buttons wait until the action is over.
/// </summary>
public class GuardStateAttackMoral : GuardStateAction
{
    public GuardStateAttackMoral(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return ATTACK; }
    }

    protected override DragonKnightPacket.PacketType HitPacket
    {
        get { return DragonKnightPacket.PacketType.Hit; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        PlayAnimation("Attack");
        AudioManager.Instance.PlaySound("sfx_dragon_knight_attack");
        if (DragonKnightSystem.Instance.IsReady)
            DragonKnightSystem.Instance.Controller.BattleHud.DisableSkillBar();
    }
}
