using DB;

/// <summary>
/// A dragon knight battle player's mana recovery per round: its out-of-battle value raised by its buffs.
/// </summary>
public class PlayerManaRecoverAttribute : RoundPlayerAttribute
{
    public PlayerManaRecoverAttribute(RoundPlayer owner) : base(owner)
    {
    }

    protected override DragonKnightAttibute.Type Type
    {
        get { return DragonKnightAttibute.Type.MPEff; }
    }

    public override int OutBattleBaseValue
    {
        get
        {
            if (Owner.Uid <= 0)
                return BaseValue;
            return AttributeCalcHelper.Instance.CalcAttributeOutBattle(BaseValue, Type, Owner.PlayerCamp == RoundPlayer.Camp.Evil, null, DBManager.inst.DB_DragonKnight.Get(Owner.Uid));
        }
    }

    public override void Reset()
    {
        CurrentValue = BuffFactor(InBattleBaseValue);
    }
}
