/*
 * Plays the knight's spell animation and sound on entry and, with a ready battle system and a
 * positive SkillId, updates the battle HUD; the overrides give the base action a SpellHit packet
 * and spell timings.
 */
using UnityEngine;

/// <summary>
/// The knight casts a talent skill: its slot starts cooling down and the skill shows on the kill stack.
/// </summary>
public class GuardStateSpellMoral : GuardStateAction
{
    public GuardStateSpellMoral(RoundPlayer owner) : base(owner)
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

    /// <summary>
    /// 0.6 is half of the 1.2 Duration, the same pair GuardStateSpellEvil uses.
    /// </summary>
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
        AudioManager.Instance.PlaySound("sfx_dragon_knight_spell");
        if (DragonKnightSystem.Instance.IsReady && Owner.SkillId > 0)
        {
            DragonKnightBattleHud hud = DragonKnightSystem.Instance.Controller.BattleHud;
            // GuardStateIdleMoral.Enter enables the skill bar again.
            hud.DisableSkillBar();
            hud.TriggerCoolDownTimer(Owner.SkillId);
            hud.AddKillStackItem(Owner.SkillId, null);
        }
    }
}
