using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Works out what one action of the dragon knight battle does, and applies it at once so the
/// battle's outcome does not depend on its playback:
/// - a normal attack deals the trigger's attack and gives it back its mana recovery;
/// - a skill costs its mana; a damaging one deals (attack or magic) x (1 + value 1) + value 2 (magic
///   skills add the trigger's damage of their element), a heal heals magic x value 1 + value 2;
/// - damage is reduced by the target's defence: damage x 100 / (100 + defence), at least 1;
/// - a target with rebound sends that percentage of the damage back to the trigger;
/// - a skill with a buff puts it on each of its targets.
/// </summary>
public class SmallRoundResultCreater
{
    public SmallRound currentRound;

    public List<RoundResult> CreateSmallRoundResults(RoundPlayer trigger, List<RoundPlayer> targets)
    {
        List<RoundResult> results = new List<RoundResult>();
        if (trigger == null || targets == null)
            return results;

        DragonKnightTalentInfo skill = trigger.SkillId > 0 ? ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(trigger.SkillId) : null;
        if (skill != null)
            trigger.Mana = Mathf.Max(0, trigger.Mana - skill.manaCost);
        else
            trigger.Mana = trigger.Mana + trigger.MPRecover;

        bool friendly = skill != null && (skill.IsHeal() || skill.IsMyself());
        for (int i = 0; i < targets.Count; i++)
        {
            RoundPlayer target = targets[i];
            if (target == null)
                continue;
            RoundResult result = new RoundResult();
            result.Target = target;
            result.IsMyself = target == trigger;
            result.DataId = skill != null ? skill.internalId : 0;

            if (friendly)
            {
                if (skill.IsHeal())
                {
                    int heal = Mathf.Max(0, Mathf.RoundToInt(trigger.MagicDamge * skill.activeValue1 + skill.activeValue2));
                    result.Type = RoundResult.ResultType.Heal;
                    result.Value = heal;
                    target.SetHurt(heal);
                }
                else
                {
                    result.Type = RoundResult.ResultType.None;
                    result.Value = 0;
                }
            }
            else
            {
                int damage = CalcDamage(trigger, target, skill);
                result.Type = skill != null ? RoundResult.ResultType.SkillDamage : RoundResult.ResultType.NormalDamage;
                result.Value = -damage;
                target.SetHurt(-damage);

                int reboundRate = target.Rebund;
                if (reboundRate > 0 && damage > 0 && target != trigger)
                {
                    int rebound = Mathf.Max(1, damage * reboundRate / 100);
                    RoundResult back = new RoundResult();
                    back.Type = RoundResult.ResultType.Rebound;
                    back.Target = trigger;
                    back.Value = -rebound;
                    trigger.SetHurt(-rebound);
                    if (currentRound != null)
                        currentRound.ReboundResults.Add(back);
                }
            }

            if (skill != null && skill.buffId > 0)
                result.AddBuff(new BattleBuff(skill.buffId, skill.activeBuffRound));
            results.Add(result);
        }

        if (currentRound != null)
        {
            Hashtable log = new Hashtable();
            for (int i = 0; i < results.Count; i++)
                log[results[i].Target.PlayerId] = results[i].Value;
            if (skill != null)
                log["skillId"] = skill.internalId;
            BattleManager.Instance.AddRoundLogData(currentRound, log);
        }
        return results;
    }

    private static int CalcDamage(RoundPlayer trigger, RoundPlayer target, DragonKnightTalentInfo skill)
    {
        float attack = trigger.Damge;
        if (skill != null)
        {
            switch (skill.magicType)
            {
                case DragonKnightTalentInfo.MagicType.FIRE:
                    attack = trigger.MagicDamge + trigger.FireDamge;
                    break;
                case DragonKnightTalentInfo.MagicType.WATER:
                    attack = trigger.MagicDamge + trigger.WaterDamge;
                    break;
                case DragonKnightTalentInfo.MagicType.NATURE:
                    attack = trigger.MagicDamge + trigger.NatureDamge;
                    break;
            }
            attack = attack * (1f + skill.activeValue1) + skill.activeValue2;
        }
        float defense = Mathf.Max(0, target.Defense);
        return Mathf.Max(1, Mathf.RoundToInt(attack * 100f / (100f + defense)));
    }
}
