using DB;

/// <summary>
/// A dragon knight battle player's health. Its maximum is the out-of-battle health (constitution
/// and the other primary attributes add their property-rate share) raised by the buffs; it starts
/// full unless the battle sets the current value (the knight's health in the dungeon), and every
/// hit or heal is kept so the battle can tell total heal and total hurt.
/// </summary>
public class PlayerHealthAttribute : RoundPlayerAttribute
{
    private bool _started;

    public PlayerHealthAttribute(RoundPlayer owner) : base(owner)
    {
    }

    protected override DragonKnightAttibute.Type Type
    {
        get { return DragonKnightAttibute.Type.Health; }
    }

    protected override bool AutoFix
    {
        get { return true; }
    }

    public override int OutBattleBaseValue
    {
        get
        {
            if (Owner.Uid <= 0)
                return BaseValue;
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
        MaxValue = BuffFactor(InBattleBaseValue);
        if (!_started)
        {
            _started = true;
            CurrentValue = MaxValue;
        }
    }
}
