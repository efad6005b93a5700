/// <summary>
/// One kingdom buff row: its duration, an open type with two parameters, and a kingdom benefit id
/// with its value. ImagePath prefixes icon with the KingdomBuffIcons folder.
/// </summary>
public class KingdomBuffInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "icon")]
    public string icon;
    [Config(Name = "effect_time")]
    public int effectTime;
    [Config(Name = "open_type")]
    public string openType;
    [Config(Name = "open_param_1")]
    public string openParam1;
    [Config(Name = "open_param_2")]
    public string openParam2;
    [Config(Name = "kingdom_benefit")]
    public long benefitId;
    [Config(Name = "kingdom_benefit_value")]
    public float benefitValue;

    public string ImagePath
    {
        get { return "Texture/KingdomBuffIcons/" + icon; }
    }

}
