/*
 * Describes a reward tier mapped from the columns id, num, Rewards, name and quality. Desc builds
 * localized display text from Number, Name and Quality each time it is read.
 */
using I2.Loc;

public class GloryCallbackNumerRewardInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "num")]
    public long Number;
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
    [ConfigAttribute(Name = "name")]
    public string Name;
    [ConfigAttribute(Name = "quality")]
    public int Quality;
    /// <summary>
    /// Wraps the translated Name in bracket tags using the color for Quality, then fills the
    /// description entry with Number as argument 0 and that name as argument 1. Quality must be a
    /// key in QULITY_HEX_COLOR_MAP.
    /// </summary>
    public string Desc
    {
        get
        {
            string loc;
            loc = "event_return_summon_success_description";
            string colorstr = EquipmentConst.QULITY_HEX_COLOR_MAP[Quality];
            string wimp_item_name = "[" + colorstr + "]" + Utils.XLAT(Name) + "[/u]";
            string info = Utils.XLAT(loc, 0, Number, 1, wimp_item_name);
            return info;
        }
    }
}
