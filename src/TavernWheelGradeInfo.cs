/// <summary>
/// A grade of tavern wheel rewards (see ItemStaticInfo.Grade) with its frame colour, and the
/// lucky-meter effects of its wheel: effect_n shows once the lucky value reaches lucky_n.
/// </summary>
public class TavernWheelGradeInfo
{
    public const int EFFECT_COUNT = 3;

    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "group_id")]
    public long groupId;

    [Config(Name = "grade")]
    public int grade;

    [Config(Name = "color")]
    public int color;

    [Config(Name = "lucky_1")]
    public int lucky1;

    [Config(Name = "effect_1")]
    public string effect1;

    [Config(Name = "lucky_2")]
    public int lucky2;

    [Config(Name = "effect_2")]
    public string effect2;

    [Config(Name = "lucky_3")]
    public int lucky3;

    [Config(Name = "effect_3")]
    public string effect3;

    /// <summary>
    /// The effect of the highest step whose threshold lucky reaches; empty below the first step.
    /// For example with lucky_1 = 0, lucky_2 = 100 and a lucky value of 150, effect_2.
    /// </summary>
    public string GetEffectName(int lucky)
    {
        int[] thresholds = { lucky1, lucky2, lucky3 };
        string[] effects = { effect1, effect2, effect3 };
        string effect = string.Empty;
        int best = int.MinValue;
        for (int i = 0; i < EFFECT_COUNT; i++)
        {
            if (!string.IsNullOrEmpty(effects[i]) && lucky >= thresholds[i] && thresholds[i] >= best)
            {
                best = thresholds[i];
                effect = effects[i];
            }
        }
        return effect;
    }
}
