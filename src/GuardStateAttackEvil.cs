using UnityEngine;

/// <summary>
/// An opponent attacks: its attack script (or attack animation) plays, the hit lands halfway.
/// </summary>
public class GuardStateAttackEvil : GuardStateAction
{
    public GuardStateAttackEvil(RoundPlayer owner) : base(owner)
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
        DragonKnightUtils.UpdateAndPlay(Owner.Model + "_attack", Owner);
    }
}
