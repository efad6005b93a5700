/*
 * Static data for one kingdom boss: level, power and HP, troop and reward groups that use custom
 * parse types, and five talk lines stored as localization keys. LocalName and GetTalk turn those
 * keys into localized text each time they are read.
 */
using System;
using System.Collections.Generic;

public class KingdomBossStaticInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup Units;
    [Config(Name = "boss_level")]
    public int BossLevel;
    [Config(Name = "player_power")]
    public long PlayerPower;
    [Config(Name = "hp")]
    public long HP;
    [Config(Name = "name")]
    public string Name;
    [Config(Name = "type")]
    public string Type;
    [Config(Name = "boss_talk_1")]
    public string BossTalk1;
    [Config(Name = "boss_talk_2")]
    public string BossTalk2;
    [Config(Name = "boss_talk_3")]
    public string BossTalk3;
    [Config(Name = "boss_talk_4")]
    public string BossTalk4;
    [Config(Name = "boss_talk_5")]
    public string BossTalk5;
    [Config(Name = "BaseRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward BaseRewards;
    [Config(Name = "KillRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward KillRewards;
    [Config(Name = "AdvanceRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward AdvanceRewards;
    /// <summary>
    /// 对自身的秒伤
    /// </summary>
    [Config(Name = "unit_damege")]
    public long unitDamege;
    /// <summary>
    /// 攻击士兵*比例
    /// </summary>
    [Config(Name = "effective_unit")]
    public int effectiveUnit;

    /// <summary>
    /// Name is a localization key whose parameter "0" receives BossLevel; for example, level 12
    /// passes "12".
    /// </summary>
    public string LocalName
    {
        get
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", BossLevel.ToString());
            return I2.Loc.ScriptLocalization.GetWithPara(Name, para, true);
        }
    }

    public string GetTalk()
    {
        // Random.Range with ints excludes the upper bound, so indx is 1 to 5. Each talk line is
        // equally likely, and the default case is never reached.
        int indx = UnityEngine.Random.Range(1, 6);
        string talk = string.Empty;
        switch (indx)
        {
            case 1:
                talk = BossTalk1;
                break;
            case 2:
                talk = BossTalk2;
                break;
            case 3:
                talk = BossTalk3;
                break;
            case 4:
                talk = BossTalk4;
                break;
            case 5:
                talk = BossTalk5;
                break;
            default:
                break;
        }
        return I2.Loc.ScriptLocalization.Get(talk, true);
    }
}
