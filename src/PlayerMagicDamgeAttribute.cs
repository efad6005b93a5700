/*
 * Works out a battle player's magic damage. OutBattleBaseValue starts from the shared
 * out-of-battle calculation for this attribute type and adds a share from each of four primary
 * attributes. Reset builds the current value from the in-battle base passed through BuffFactor.
 */
using System.Collections.Generic;
using DB;

/// <summary>
/// A dragon knight battle player's magic damage: its out-of-battle value, raised in battle by the
/// percentage and the flat value of its buffs.
/// </summary>
public class PlayerMagicDamgeAttribute : RoundPlayerAttribute
{
    public PlayerMagicDamgeAttribute(RoundPlayer owner) : base(owner)
    {
    }

    protected override DragonKnightAttibute.Type Type
    {
        get { return DragonKnightAttibute.Type.MagiceDamge; }
    }

    public override int OutBattleBaseValue
    {
        get
        {
            // An owner without a positive uid has no dragon knight record to look up, so the raw
            // base is used.
            if (Owner.Uid <= 0)
                return BaseValue;
            // The sum stays a float until the end, so the four additions are rounded only once.
            float value = AttributeCalcHelper.Instance.CalcAttributeOutBattle(BaseValue, Type, Owner.PlayerCamp == RoundPlayer.Camp.Evil, null, DBManager.inst.DB_DragonKnight.Get(Owner.Uid));
            value += GetOutBattleAttibutePlus(Owner.Strong, DragonKnightAttibute.Type.Strong);
            value += GetOutBattleAttibutePlus(Owner.Intelligent, DragonKnightAttibute.Type.Intelligence);
            value += GetOutBattleAttibutePlus(Owner.Aromor, DragonKnightAttibute.Type.Armor);
            value += GetOutBattleAttibutePlus(Owner.Constitution, DragonKnightAttibute.Type.Constitution);
            return UnityEngine.Mathf.RoundToInt(value);
        }
    }

    public override void Reset()
    {
        CurrentValue = BuffFactor(InBattleBaseValue);
    }
}
