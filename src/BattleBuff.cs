using DB;

/// <summary>
/// A buff on a dragon knight battle player, from a talent skill's buff (dragon knight talent buff
/// table): which attribute it changes, by a flat value and/or a percentage, and for how many of the
/// holder's actions (0 for the whole battle).
/// </summary>
public class BattleBuff
{
    private static long _sequence;

    private long _buffId;
    private long _ctime;
    private DragonKnightAttibute.Type _type;
    private int _value;
    private float _percent;
    private int _rounds;
    private bool _permanent;

    public BattleBuff(long buffId, int rounds)
    {
        _buffId = buffId;
        _ctime = ++_sequence;
        _rounds = rounds;
        _permanent = rounds <= 0;

        DragonKnightTalentBuffInfo info = ConfigManager.inst.DBDragonKnightTalentBuff.GetData(buffId);
        if (info != null && info.Benefit != null)
        {
            foreach (Benefits.BenefitValuePair pair in info.Benefit.GetBenefitsPairs(false))
            {
                PropertyDefinition def = ConfigManager.inst.DB_Properties[pair.internalID];
                if (def == null)
                    continue;
                _type = AttributeCalcHelper.GetAttributeType(def.ID);
                if (def.Format == PropertyDefinition.FormatType.Percent)
                    _percent += pair.value;
                else
                    _value += (int)pair.value;
            }
        }
    }

    public long BuffId
    {
        get { return _buffId; }
    }

    /// <summary>
    /// Order in which the buffs were made (the buff bar lists older ones first).
    /// </summary>
    public long CTime
    {
        get { return _ctime; }
    }

    public DragonKnightAttibute.Type Type
    {
        get { return _type; }
    }

    /// <summary>
    /// Flat change of the attribute.
    /// </summary>
    public int Value
    {
        get { return _value; }
    }

    /// <summary>
    /// Share change of the attribute (0.1 for +10%).
    /// </summary>
    public float Percent
    {
        get { return _percent; }
    }

    public int RemainRounds
    {
        get { return _rounds; }
    }

    /// <summary>
    /// One action of the holder has passed.
    /// </summary>
    public void Attenuation()
    {
        if (!_permanent && _rounds > 0)
            _rounds--;
    }

    public bool IsFinish()
    {
        return !_permanent && _rounds <= 0;
    }

    /// <summary>
    /// The same buff again: its duration starts over.
    /// </summary>
    public void Reset(BattleBuff buff)
    {
        if (buff == null)
            return;
        _rounds = buff._rounds;
        _permanent = buff._permanent;
        _ctime = buff._ctime;
    }
}
