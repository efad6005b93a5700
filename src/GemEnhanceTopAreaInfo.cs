/*
 * Draws the top area of the gem enhance popup: the gem's image and name, a level row, up to three
 * benefit rows and a level-up slider. Init stores the gem and its configs only when both config
 * lookups succeed, then shows the gem unchanged. UpdateUI takes the extra experience about to be
 * fed. With zero it redraws the unchanged state. Otherwise GemManager works out the config reached
 * and the leftover experience, and the rows and slider show current against projected values.
 */
using System.Collections.Generic;
using UnityEngine;


public class GemEnhanceTopAreaInfo : MonoBehaviour
{
    [SerializeField] private UITexture _Texture;
    [SerializeField] private UILabel _GemName;

    [SerializeField] private GemEnhancePopupRowInfo _Level;
    [SerializeField] private GemEnhancePopupRowInfo _Benefit1;
    [SerializeField] private GemEnhancePopupRowInfo _Benefit2;
    [SerializeField] private GemEnhancePopupRowInfo _Benefit3;

    [SerializeField] private LevelUpSliderComponent _Slider;
    [SerializeField] public UITexture background;

    private DB.GemData gemData = null;
    private ConfigEquipmentGemInfo gemConfig = null;
    private ItemStaticInfo gemItemConfig = null;
    /// <summary>
    /// Benefit rows in display order, filled in Awake; the display methods index it, so Awake must
    /// run before Init.
    /// </summary>
    private List<GemEnhancePopupRowInfo> benefitRows;

    void Awake()
    {
        benefitRows = new List<GemEnhancePopupRowInfo>();
        benefitRows.Add(_Benefit1);
        benefitRows.Add(_Benefit2);
        benefitRows.Add(_Benefit3);
    }

    public void Init(DB.GemData gemData)
    {
        // Each early return keeps the previously stored gem and configs, so a failed lookup leaves
        // the old gem on screen.
        if (gemData == null)
            return;

        var newGemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
        if (newGemConfig == null)
            return;

        var newItemConfig = ConfigManager.inst.DB_Items.GetItem(newGemConfig.itemID);
        if (newItemConfig == null)
            return;

        this.gemData = gemData;
        this.gemConfig = newGemConfig;
        this.gemItemConfig = newItemConfig;

        // The image and its background are only set when the texture is assigned.
        if (_Texture != null)
        {
            BuilderFactory.Instance.HandyBuild(_Texture, newItemConfig.ImagePath);
            Utils.SetItemBackground(background, newItemConfig.internalId);
        }

        displayGemOriginInfo();
    }

    public void Dispose()
    {
        BuilderFactory.Instance.Release(_Texture);
    }

    void displayGemOriginInfo()
    {
        long level = gemData.Level;
        _Level.Setup(I2.Loc.ScriptLocalization.Get("id_level"), gemConfig.level.ToString(), gemConfig.level.ToString(), false, false);
        _GemName.text = gemItemConfig.LocName;

        Benefits benefit = gemConfig.benefits;
        List<Benefits.BenefitValuePair> list = benefit.GetBenefitsPairs(false);
        // Rows beyond the config's benefit count are hidden; both values are equal and
        // showNextLevel is false, so no arrow or next value appears.
        for (int i = 0, count = benefitRows.Count; i < count; i++)
        {
            NGUITools.SetActive(benefitRows[i].gameObject, list.Count > i);
            if (list.Count > i)
            {
                Benefits.BenefitValuePair pair = list[i];
                benefitRows[i].Setup(pair.propertyDefinition.Name,
                                     pair.propertyDefinition.ConvertToDisplayString(pair.value),
                                     pair.propertyDefinition.ConvertToDisplayString(pair.value),
                                     false, false);
            }
        }

        // The slider gets identical current and new values, so it shows no growth.
        _Slider.FeedData(new LevelUpSliderComponentData()
        {
            CurLevel = level,
            NewLevel = level,
            CurExp = gemData.Exp,
            NewExp = gemData.Exp,
            CurLevelExpMax = gemConfig.expReqToNext,
            NewLevelExpMax = gemConfig.expReqToNext,
            IsMaxLevel = GemManager.Instance.IsGemMaxLevel(gemConfig.internalId),
        });
    }

    void displayGemGrowUpInfo(ConfigEquipmentGemInfo newGemConfig, long newExp)
    {
        if (newGemConfig == null)
        {
            D.error("GemEnhanceTopAreaInfo displayGemGrowUpInfo error. Probably gem config error");
            return;
        }

        // Growth counts as a level-up only when the projected config differs from the current one,
        // and this picks the next-value colour for every row.
        bool isLevelUp = gemConfig.internalId != newGemConfig.internalId;
        _Level.Setup(I2.Loc.ScriptLocalization.Get("id_level"), gemConfig.level.ToString(), newGemConfig.level.ToString(), isLevelUp, true);

        Benefits benefit = gemConfig.benefits;
        List<Benefits.BenefitValuePair> oldList = benefit.GetBenefitsPairs(false);
        Benefits newBenefit = newGemConfig.benefits;
        List<Benefits.BenefitValuePair> newList = newBenefit.GetBenefitsPairs(false);
        // Old pairs are matched to new ones by position, so an old list longer than the new one is
        // reported as a config error.
        if (oldList.Count > newList.Count)
        {
            D.error("GemEnhanceTopAreaInfo displayGemGrowUpInfo error. Probably gem benefits config error");
            return;
        }

        // Indexes benefitRows by the new benefit count, so the new config must list no more
        // benefits than there are rows (three).
        for (int i = 0, count = newList.Count; i < count; i++)
        {
            NGUITools.SetActive(benefitRows[i].gameObject, newList.Count > i);
            if (newList.Count > i)
            {
                // A benefit absent at the current level shows 0 as its current value; e.g. old
                // list of 1 pair and new of 2 makes row 2 show 0 then the new value.
                Benefits.BenefitValuePair oldPair = null;
                if (i < oldList.Count)
                {
                    oldPair = oldList[i];
                }
                Benefits.BenefitValuePair newPair = newList[i];
                benefitRows[i].Setup(newPair.propertyDefinition.Name,
                                     newPair.propertyDefinition.ConvertToDisplayString(oldPair == null ? 0 : oldPair.value),
                                     newPair.propertyDefinition.ConvertToDisplayString(newPair.value),
                                     isLevelUp,
                                     true);
            }
        }

        // The slider gets both ends: current exp against the current level's requirement, and
        // leftover exp against the reached level's requirement.
        _Slider.FeedData(new LevelUpSliderComponentData()
        {
            CurLevel = gemConfig.level,
            NewLevel = newGemConfig.level,
            CurExp = gemData.Exp,
            NewExp = newExp,
            CurLevelExpMax = gemConfig.expReqToNext,
            NewLevelExpMax = newGemConfig.expReqToNext,
            IsMaxLevel = GemManager.Instance.IsGemMaxLevel(newGemConfig.internalId),
        });
    }

	public void UpdateUI(long addExp)
	{
		if (gemData == null || gemConfig == null || gemItemConfig == null)
		{
		    D.error("GemEnhanceTopAreaInfo UpdateUI error. Probably gem config error");
			return;
		}

	    // Zero added exp restores the unchanged display.
	    if (addExp == 0)
	    {
	        displayGemOriginInfo();
	        return;
	    }

		ConfigEquipmentGemInfo newGemConfig = null;
		long newExp = 0;
		bool newIsMaxLevel = false;
	    // Fills newGemConfig and newExp by reference with the level reached and the exp left over
	    // within it.
	    bool result = GemManager.Instance.GetLeveledUpGemInfo(gemData, addExp, ref newGemConfig, ref newExp, ref newIsMaxLevel);
		if (!result)
		{
		    D.error("GemEnhanceTopAreaInfo UpdateUI error. Probably gem config error");
		    return;
		}
        
	    displayGemGrowUpInfo(newGemConfig, newExp);
	}
}
