/*
 * Holds one hero config row mapped from columns through ConfigAttribute, and derives display and
 * game values from it. Those values are a localized name and description, a quality colour and
 * coloured name, icon paths, chip count from the player's item data, initial score from the
 * quality table, parliament position and level benefit. The five star fields are exposed as arrays
 * built on first access and cached. IsNew reads a per-hero PlayerPrefsEx key, with the configured
 * isNew value as its default.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class ParliamentHeroInfo
{
    /// <summary>
    /// Used as the suffix of the IsNew preference key and as the card key in
    /// ConfigParliamentHero.SortById.
    /// </summary>
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "name")]
    public string name;

    [ConfigAttribute(Name = "description")]
    public string description;

    [ConfigAttribute(Name = "art_resource")]
    public string artResourceName;

    [ConfigAttribute(Name = "parliament_position")]
    public int parliamentPosition;

    [ConfigAttribute(Name = "quality")]
    public int quality;

    [ConfigAttribute(Name = "priority")]
    public int priority;

    [ConfigAttribute(Name = "disband_chips")]
    public int disbandChips;

    [ConfigAttribute(Name = "level_benefit")]
    public long levelBenefit;

    [ConfigAttribute(Name = "level_benefit_value")]
    public float levelBenefitValue;

    /// <summary>
    /// The star 1 to 5 fields land at index 0 to 4 of AllStarRequirement, AllStarBenefit and
    /// AllStarBenefitValue.
    /// </summary>
    [ConfigAttribute(Name = "star_1_req")]
    public int star1Req;

    [ConfigAttribute(Name = "star_1_benefit")]
    public long star1Benefit;

    [ConfigAttribute(Name = "star_1_value")]
    public float star1Value;

    [ConfigAttribute(Name = "star_2_req")]
    public int star2Req;

    [ConfigAttribute(Name = "star_2_benefit")]
    public long star2Benefit;

    [ConfigAttribute(Name = "star_2_value")]
    public float star2Value;

    [ConfigAttribute(Name = "star_3_req")]
    public int star3Req;

    [ConfigAttribute(Name = "star_3_benefit")]
    public long star3Benefit;

    [ConfigAttribute(Name = "star_3_value")]
    public float star3Value;

    [ConfigAttribute(Name = "star_4_req")]
    public int star4Req;

    [ConfigAttribute(Name = "star_4_benefit")]
    public long star4Benefit;

    [ConfigAttribute(Name = "star_4_value")]
    public float star4Value;

    [ConfigAttribute(Name = "star_5_req")]
    public int star5Req;

    [ConfigAttribute(Name = "star_5_benefit")]
    public long star5Benefit;

    [ConfigAttribute(Name = "star_5_value")]
    public float star5Value;

    /// <summary>
    /// ConfigParliamentHero groups heroes by this value.
    /// </summary>
    [ConfigAttribute(Name = "hero_suit_group")]
    public int heroSuitGroup;

    /// <summary>
    /// The item whose quantity gives ChipCount; ConfigParliamentHero.GetByChipId also searches by
    /// it.
    /// </summary>
    [ConfigAttribute(Name = "chip_item")]
    public long chipItem;
    
    [ConfigAttribute(Name = "is_new")]
    public int isNew;

    [ConfigAttribute(Name = "grade_rate")]
    public float gradeRate;

    [ConfigAttribute(Name = "position_type")]
    public int positionType;
    /// <summary>
    /// 是否是新宵
    /// </summary>
    public bool IsNew
    {
        get
        {
            // For internalId 1001 the key is "hero_card_is_new_1001"; the result is true only when
            // the stored value, or isNew when nothing is stored, equals exactly 1.
            return PlayerPrefsEx.GetInt("hero_card_is_new_" + internalId.ToString(), isNew) == 1;
        }
    }
    /// <summary>
    /// 初始拥有的积分
    /// </summary>
    public long InitScore
    {
        get
        {
            // The quality row is looked up by the number as text, so quality 3 uses "3"; a missing
            // row gives 0.
            ParliamentHeroQualityInfo info = ConfigManager.inst.DB_ParliamentHeroQuality.Get(this.quality.ToString());
            if (info != null)
            {
                // For example, gradeRate 100 and initialStar 2 give 100 × 3 = 300; the cast
                // truncates, so 2.6 × 1 gives 2.
                return (long)(this.gradeRate * (1 + info.initialStar));
            }
            return 0;
        }
    }



    /// <summary>
    /// Built from the five fields on first read and then reused, so later field changes are not
    /// seen and all callers share one array.
    /// </summary>
    private int[] _AllStarRequirement;
    public int[] AllStarRequirement
    {
        get
        {
            if (this._AllStarRequirement == null)
            {
                this._AllStarRequirement = new int[] { star1Req, star2Req, star3Req, star4Req, star5Req };
            }
            return this._AllStarRequirement;
        }
    }

    private long[] _AllStarBenefit;
    public long[] AllStarBenefit
    {
        get
        {
            if (this._AllStarBenefit == null)
            {
                this._AllStarBenefit = new long[] { star1Benefit, star2Benefit, star3Benefit, star4Benefit, star5Benefit };
            }
            return this._AllStarBenefit;
        }
    }

    private float[] _AllStarBenefitValue;
    public float[] AllStarBenefitValue
    {
        get
        {
            if (this._AllStarBenefitValue == null)
            {
                this._AllStarBenefitValue = new float[] { star1Value, star2Value, star3Value, star4Value, star5Value };
            }
            return this._AllStarBenefitValue;
        }
    }

    /// <summary>
    /// The raw name is passed through Utils.XLAT on every read.
    /// </summary>
    public string Name
    {
        get
        {
            return Utils.XLAT(name);
        }
    }

    /// <summary>
    /// Wraps Name in NGUI colour tags using QualityColor.
    /// </summary>
    public string NameWithQualityColor
    {
        get
        {
            var color = QualityColor;
            // 编码颜色字符串
            var encodedColor = NGUITools.EncodeColor(color);

            // 构造包含颜色信息的字符串，使用富文本标签[颜色]文本[-]
            return string.Format("[{0}]{1}[-]", encodedColor, Name);
        }
    }

    /// <summary>
    /// Qualities 1 to 5 each map to a fixed colour; any other quality falls back to white in
    /// QualityColor.
    /// </summary>
    static private Dictionary<int, Color> _QualityColor = new Dictionary<int, Color>()
    {
        { 1, new Color32(97, 255, 21, 255) },
        { 2, new Color32(11, 144, 255, 255) },
        { 3, new Color32(255, 0, 206, 255) },
        { 4, new Color32(201, 97, 1, 255) },
        { 5, new Color32(255, 199, 0, 255) },
    };
    public Color QualityColor
    {
        get
        {
            Color c;
            // Qualities outside the table, such as 0 or 6, give Color.white.
            if (!_QualityColor.TryGetValue(quality, out c))
                return Color.white;
            return c;
        }
    }

    public string Description
    {
        get
        {
            return Utils.XLAT(description);
        }
    }

    public string SmallIcon
    {
        get
        {
            // For artResourceName "abc" this gives "Texture/ItemIcons/s_abc"; BigIcon uses a
            // different folder and an "l_" prefix.
            return "Texture/ItemIcons/s_" + artResourceName;
        }
    }

    public string BigIcon
    {
        get
        {
            return "Texture/HeroCard/l_" + artResourceName;
        }
    }

    public long ChipCount
    {
        get
        {
            // Reads the current player's quantity of chipItem, and gives 0 when the player has no
            // record of that item.
            ConsumableItemData itemData = DBManager.inst.DB_Item.Get(chipItem);
            if (itemData != null)
            {
                return itemData.quantity;
            }
            return 0;
        }
    }

    /// <summary>
    /// parliament id
    /// 如果配表出错，则取第一个参议院位置
    /// </summary>
    public int ParliamentPosition
    {
        get
        {
            // Stays 1 only when no parliament row exists; if a row exists but its id is not an
            // integer, int.TryParse sets number to 0.
            int number = 1;
            ParliamentInfo info = ConfigManager.inst.DB_Parliament.Get(parliamentPosition);
            if (info != null)
            {
                int.TryParse(info.id, out number);
            }
            return number;
        }
    }

    public float GetLevelBenefitByLevel(long level)
    {
        // The benefit is linear in level: 0.5 per level at level 10 gives 5.0, and level 0 gives
        // 0.
        return levelBenefitValue * level;
    }
}
