/*
 * Holds one row of the dragon knight talent table, filled from the configured columns, plus
 * maxLevel, which ConfigDragonKnightTalent.BuildDB sets to the number of levels in the row's tree
 * node. Helper members turn raw values into display forms: an icon path, whole minutes and hours,
 * a localized name, and a description with its numeric placeholders filled in. The string
 * constants list the known activeType and magicType values. The predicate methods classify a skill
 * by its activeType or by fixed IDs, for targeting and damage display.
 */
using UnityEngine;

public class DragonKnightTalentInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;                                                    // ID		魔龙骑士 - 天赋技能	-	所有天赋共用，使用规则：技能序号_阶_父节点序号。如：knight_talent_knight_active_skill_1_1
    [Config(Name = "tree_id")]
    public long talentTreeInternalId;                           // tree_id		魔龙骑士 - 天赋技能树索引	-	魔龙骑士 - 天赋技能树 dragon_knight_talent_tree.xlsx 的ID
    [Config(Name = "level")]
    public int level;                                           // level		等级	1	当前等级
    [Config(Name = "active_buff_round")]
    public int activeBuffRound;                                 // active_buff_round		释放episode	1	buff持续episode(0表示整场战斗持续）
    /// <summary>
    /// Not a config column; it stays 0 until ConfigDragonKnightTalent.BuildDB has grouped this row.
    /// </summary>
    public int maxLevel;                                        // 最大等级
    [Config(Name = "power")]
    public int power;                                           // power		综合战力
    [Config(Name = "image")]
    public string image;                                        // image		图片名称	-	路径: texture/DragonKnight/TalentIcons
    [Config(Name = "skill_priority")]
    public int _priority;
    [Config(Name = "tier")]
    public int tier;
    /// <summary>
    /// ConfigDragonKnightTalent reads the requirement keys from this field for unlock checks and
    /// takes values from the first benefit pair below.
    /// </summary>
    [Config(Name = "Requirements", CustomParse = true, CustomType = typeof(Requirements))]
    public Requirements require;
    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefit;
    [Config(Name = "active_time")]
    public int activeTime;                                      // active_time	主动技能可持续时间(s)	0	主动技能可持续时间(s)
    [Config(Name = "mana_cost")]
    public int manaCost;                                        // mana_cost		消耗魔法值	0	消耗魔法值
    [Config(Name = "active_value_1")]
    public float activeValue1;                                  // active_value_1		技能增加能力百分比	0	技能增加能力百分比
    [Config(Name = "active_value_2")]
    public float activeValue2;                                  // active_value_2		技能增加固定值	0	技能增加固定值
    [Config(Name = "active_value_3")]
    public float activeValue3;                                  // active_value_3		技能反弹伤害百分比	0	技能反弹伤害百分比
    [Config(Name = "active_type")]
    public string activeType;                                   // active_type		主动技能类别	-	主动技能类别
    [Config(Name = "magic_type")]
    public string magicType;                                    // magic_type		魔系	-	魔系（单体伤害技法用）
    [Config(Name = "cd_time")]
    public int cdTime;                                          // cd_time		技能冷却时间(s)	0	技能冷却时间(秒)
    [Config(Name = "name")]
    public string name;                                         // name		名称	-	天赋树名称
    [Config(Name = "description")]
    public string description;                                  // description		天赋介绍	-	天赋介绍
    [Config(Name = "type")]
    public int type = 0;                                        // type		类型	-	类型，0代表非技能，1代表主动技能
    [Config(Name = "active_buff_id_1")]
    public long buffId;

    public int Priority
    {
        get
        {
            return _priority;
        }
    }

    public string imagePath
    {
        get
        {
            return string.Format("Texture/DragonKnight/TalentIcons/{0}", image);
        }
    }

    public int ActiveTimeInMinutes
    {
        get
        {
            // Truncates toward zero: 150 seconds gives 2.5 and then 2, and anything under 60
            // seconds gives 0.
            return (int)(activeTime / 60.0f);
        }
    }

    public int CdTimeInHour
    {
        get
        {
            // Also truncates: 5400 seconds gives 1, and anything under 3600 seconds gives 0.
            return (int)(cdTime / 3600.0f);
        }
    }

    #region parse the active skill type

    public struct ActiveType
    {
        /// <summary>
        /// The predicate methods below compare activeType with five of these values.
        /// </summary>
        public const string DRAGON_KNIGHT_TALENT_WARRIOR_1 = "dragon_knight_talent_warrior_1";  // - 强化战士：增加战士血量和攻击数值
        public const string DRAGON_KNIGHT_TALENT_WARRIOR_2 = "dragon_knight_talent_warrior_2";  // - 猛击：瞬间增强战士攻击
        public const string DRAGON_KNIGHT_TALENT_WARRIOR_3 = "dragon_knight_talent_warrior_3";  // - 战士分身：减少战士死亡惩罚
        public const string DRAGON_KNIGHT_TALENT_KNIGHT_1 = "dragon_knight_talent_knight_1";    // - 强化骑士：增强骑士的攻击伤害和法术强度
        public const string DRAGON_KNIGHT_TALENT_KNIGHT_2 = "dragon_knight_talent_knight_2";    // - 坚毅光环：增强骑士的血量、防御，当一下被打死时回复相应的血量
        public const string DRAGON_KNIGHT_TALENT_KNIGHT_3 = "dragon_knight_talent_knight_3";    // - 群体治疗：非瞬回血，增强骑士的治疗能力
        public const string DRAGON_KNIGHT_TALENT_MAGE_1 = "dragon_knight_talent_mage_1";        // - 强化法师：增强法师攻击，减少回合数
        public const string DRAGON_KNIGHT_TALENT_MAGE_2 = "dragon_knight_talent_mage_2";        // - 魔意之光：非瞬间的单体伤害
        public const string DRAGON_KNIGHT_TALENT_MAGE_3 = "dragon_knight_talent_mage_3";        // - 陨星：非瞬间的群体伤害
        public const string WARRIOR_ATTACK = "warrior_attack";                                  // - 猛击，战士的攻击方式
        public const string WARRIOR_SPLASH = "warrior_splash";                                  // - 分身，战士的攻击方式
        public const string KNIGHT_HEAL = "knight_heal";                                        // - 骑士的治疗方式
        public const string KNIGHT_DEFEND = "knight_defend";                                    // - 骑士的防御方式
        public const string MAGE_ATTACK = "mage_attack";                                        // - 魔意之光，法师的攻击方式
        public const string MAGE_AREA = "mage_area";                                            // - 陨星，法师的攻击方式
    }
    #endregion

    #region parse the magic type

    public struct MagicType
    {
        /// <summary>
        /// These are the known magicType values; nothing in this class compares against them.
        /// </summary>
        public const string PHYSICS = "physics";        // 物理
        public const string NATURE = "nature";          // 自然
        public const string FIRE = "fire";              // 火系
        public const string WATER = "water";            // 水系
    }
    #endregion

    public bool IsHeal()
    {
        return activeType == ActiveType.KNIGHT_HEAL;
    }

    #region Take effect immediately after the summon
    public bool AutoTriggerCheck()
    {
        // Returns true only for these five exact IDs, using ordinal, case-sensitive matching.
        switch (ID)
        {
            case "knight_talent_knight_active_skill_1_1":   //知识就是力量
            case "knight_talent_knight_active_skill_2_1":   //生命链接
            case "knight_talent_knight_active_skill_3_1":   //知己知彼
            case "knight_talent_warrior_active_skill_1_1":  //坚韧之心
            case "knight_talent_warrior_active_skill_3_1":  //自信自强
                return true;
        }
        return false;
    }
    #endregion

    #region parse the talent view UI state
	/// <summary>
	/// 特殊处理(解决天赋错误目标)
	/// true:自己,false:友军
	/// </summary>
	public bool IsMyself(){
		bool isSelf = false;
		// These three activeType values mark the skill as self-targeted; every other value, null
		// included, gives false.
		switch (activeType) {
			case ActiveType.DRAGON_KNIGHT_TALENT_KNIGHT_2:          //光环
			case ActiveType.KNIGHT_HEAL:                            //治疗
			case ActiveType.KNIGHT_DEFEND:                          //防御
				isSelf=true;
				break;
		}
		return isSelf;
	}

	/// <summary>
	/// 天赋界面，治疗技能和防护技能反向处理
	/// true：友军,false:自己
	/// </summary>
	/// <returns><c>true</c>, if damge was hased, <c>false</c> otherwise.</returns>
	public bool HasDamge(){
        // The plain negation of IsMyself, so every skill falls into exactly one of the two groups.
        return !IsMyself();
	}

    public bool IsSplash()
    {
        return activeType == ActiveType.WARRIOR_SPLASH;
    }

    public bool HasRebound()
    {
        // Any positive reflect percentage counts as a rebound; 0 or a negative value means none.
        return activeValue3 > 0.0f;
    }
    #endregion

    public bool IsSingleAttack()
    {
        bool isSingle = true;
        // Starts as true, so only the area and splash types count as multi-target; null or unknown
        // types count as single.
        switch (activeType)
        {
            case ActiveType.MAGE_AREA:                          //陨星 群体伤害
            case ActiveType.WARRIOR_SPLASH:                     //分身 3次伤害
                isSingle = false;
                break;
        }
        return isSingle;
    }

    public string LocName
    {
        get
        {
            if (name == null)
            {
                return string.Empty;
            }
            // A null name returns an empty string instead of reaching Utils.XLAT.
            return Utils.XLAT(name);
        }
    }

    public string Description
    {
        get
        {
            if (description == null)
            {
                return string.Empty;
            }
            return description;
        }
    }

    public string LocDescription
    {
        get
        {
            // Fills placeholders "1" to "4": with activeValue1 at 0.15, "1" becomes "15", and "3"
            // is scaled the same way from activeValue3, while "2" and the round count are written
            // as stored.
            var valueMap = new System.Collections.Generic.Dictionary<string, string>();
            {
                valueMap.Add("1", (activeValue1 * 100.0f).ToString()); // 主动技能增加的能力百分比
                valueMap.Add("2", (activeValue2).ToString()); // 主动技能增加值
                valueMap.Add("3", (activeValue3 * 100.0f).ToString()); // 主动技能反弹伤害百分比
                valueMap.Add("4", activeBuffRound.ToString()); // 技能回合
            }
            // Description never returns null, so GetWithPara always receives a string key.
            return I2.Loc.ScriptLocalization.GetWithPara(this.Description, valueMap, true);
        }
    }

    public string TitleName
    {
        get
        {
            // Returns the same text as LocName.
            return this.LocName;
        }
    }
}
