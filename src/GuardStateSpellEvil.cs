using UnityEngine;

/// <summary>
/// An opponent casts its skill: the skill shows on the opponent kill stack and its script plays.
/// </summary>
public class GuardStateSpellEvil : GuardStateAction
{
    public GuardStateSpellEvil(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return SPELL; }
    }

    protected override DragonKnightPacket.PacketType HitPacket
    {
        get { return DragonKnightPacket.PacketType.SpellHit; }
    }

    protected override float HitTime
    {
        get { return 0.6f; }
    }

    protected override float Duration
    {
        get { return 1.2f; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        PlayAnimation("Spell");
        DragonKnightUtils.UpdateAndPlay(Owner.Model + "_spell", Owner);
        if (DragonKnightSystem.Instance.IsReady && Owner.SkillId > 0)
            DragonKnightSystem.Instance.Controller.BattleHud.AddOppKillStackItem(Owner.SkillId, null);
    }
}
