using DB;

/// <summary>
/// A dragon knight battle player's health recovery per round: its out-of-battle value raised by its buffs.
/// </summary>
public class PlayerHealthRecoverAttribute : RoundPlayerAttribute
{
    public PlayerHealthRecoverAttribute(RoundPlayer owner) : base(owner)
    {
    }

    protected override DragonKnightAttibute.Type Type
    {
        get { return DragonKnightAttibute.Type.HPEff; }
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
