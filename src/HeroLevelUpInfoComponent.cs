/*
 * Previews a hero card's level-up. Init reads the card from HeroLevelUpInfoComponentData, shows
 * its current level and level benefit, and feeds the slider with equal before and after values.
 * AddExp asks HeroCardUtils.HeroCardAddExp for the level and XP that an amount would reach. It
 * then shows the new level and benefit next to the current ones and feeds the slider both states.
 * Reaching max level is reported to the caller through ref parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class HeroLevelUpInfoComponent : ComponentRenderBase {

#region data
	[SerializeField]
	private ParliamentHeroItem _HeroItem;

	[SerializeField]
	private LevelUpSliderComponent _Slider;

	[SerializeField]
	private UILabel _HeroNameLabel;

	[SerializeField]
	private GameObject _Arrow1;

	[SerializeField]
	private GameObject _Arrow2;

	[SerializeField]
	private UILabel _LevelLabel;

	[SerializeField]
	private UILabel _CurLevelLabel;

	[SerializeField]
	private UILabel _NewLevelLabel;

	[SerializeField]
	private UILabel _BenefitNameLabel;

	[SerializeField]
	private UILabel _CurBenefitValueLabel;

	[SerializeField]
	private UILabel _NewBenefitValueLabel;

	protected DB.LegendCardData legendData;

	/// <summary>
	/// ColorNextLevel marks preview values above the current level, and ColorCurLevel marks values
	/// that did not change.
	/// </summary>
	readonly Color ColorNextLevel = new Color (0.25f, 0.82f, 0.13f, 1);
	readonly Color ColorCurLevel = new Color (0.81f, 0.81f, 0.81f, 1);
#endregion

	public override void Init ()
	{
		base.Init ();
		HeroLevelUpInfoComponentData data = base.data as HeroLevelUpInfoComponentData;
		// If the data is not HeroLevelUpInfoComponentData, the panel is left unfilled.
		if (data == null)
			return;
		this.legendData = data.legendData;
	
		_HeroItem.SetData (legendData, true, false);
		InitBenefitsUI ();
		InitSlider ();
	}

	void InitBenefitsUI()
	{
		NGUITools.SetActive(_Arrow1, false);
		NGUITools.SetActive(_Arrow2, false);
		NGUITools.SetActive(_NewLevelLabel.gameObject, false);
		NGUITools.SetActive(_NewBenefitValueLabel.gameObject, false);

		// The "num" placeholder is empty because the level number is shown separately in
		// _CurLevelLabel.
		_LevelLabel.text = ScriptLocalization.GetWithPara("id_level_num", new Dictionary<string, string>{{ "num", string.Empty }}, true);
		_CurLevelLabel.text = this.legendData.Level.ToString ();

		var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get (legendData.LegendId);
		if (parliamentHeroInfo == null)
			return;
		_HeroNameLabel.text = parliamentHeroInfo.Name;
		_HeroNameLabel.color = parliamentHeroInfo.QualityColor;

		PropertyDefinition levelBenefitProperyDefinition = ConfigManager.inst.DB_Properties[parliamentHeroInfo.levelBenefit];
		_BenefitNameLabel.text = levelBenefitProperyDefinition.Name;
		_CurBenefitValueLabel.text = levelBenefitProperyDefinition.ConvertToDisplayString (parliamentHeroInfo.GetLevelBenefitByLevel (legendData.Level));
	}

	void InitSlider()
	{
		// Current and new values are equal, so the slider starts with no pending gain.
		LevelUpSliderComponentData data = new LevelUpSliderComponentData ();
		data.CurExp = legendData.CurrentLevelXP;
		data.NewExp = legendData.CurrentLevelXP;

		data.CurLevel = legendData.Level;
		data.NewLevel = legendData.Level;

		data.CurLevelExpMax = HeroCardUtils.GetRequiredExpToNextLevel (legendData.LegendId, legendData.Level);
		data.NewLevelExpMax = HeroCardUtils.GetRequiredExpToNextLevel (legendData.LegendId, legendData.Level);

		data.IsMaxLevel = legendData.IsMaxLevel;
		_Slider.FeedData (data);
	}

	/// <summary>
	/// isMax and overExp are written only when the new level equals the hero's max level. Otherwise
	/// the caller's values are left unchanged.
	/// </summary>
	public void AddExp(long exp, ref bool isMax, ref long overExp)
	{
		long newLevel = 0;
		long newExp = 0;
		HeroCardUtils.HeroCardAddExp (legendData , exp, ref newLevel, ref newExp);
		UpdateBenefitsUI (newLevel, exp);
		UpdateSlider (newExp, newLevel);
		if (newLevel == HeroCardUtils.GetHeroMaxLevel (legendData.LegendId)) 
		{
			isMax = true;
			overExp = newExp;
		}
	}

	void UpdateBenefitsUI(long newLevel, long addExp)
	{
		// The arrows and the "new" labels appear only when a positive amount is being added.
		NGUITools.SetActive(_Arrow1, addExp > 0);
		NGUITools.SetActive(_Arrow2, addExp > 0);
		NGUITools.SetActive(_NewLevelLabel.gameObject, addExp > 0);
		NGUITools.SetActive(_NewBenefitValueLabel.gameObject, addExp > 0);

		_NewLevelLabel.text = newLevel.ToString ();

		var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get (legendData.LegendId);
		if(parliamentHeroInfo == null)
			return;

		PropertyDefinition levelBenefitProperyDefinition = ConfigManager.inst.DB_Properties[parliamentHeroInfo.levelBenefit];
		_NewBenefitValueLabel.text = levelBenefitProperyDefinition.ConvertToDisplayString (parliamentHeroInfo.GetLevelBenefitByLevel (newLevel));
		// Colors depend on whether the level actually rises. With current level 5, a new level of
		// 5 uses ColorCurLevel and 6 uses ColorNextLevel.
		_NewBenefitValueLabel.color = newLevel > this.legendData.Level ? ColorNextLevel : ColorCurLevel;
		_NewLevelLabel.color = newLevel > this.legendData.Level ? ColorNextLevel : ColorCurLevel;
	}

	void UpdateSlider(long newExp, long newLevel)
	{
		LevelUpSliderComponentData data = new LevelUpSliderComponentData ();
		data.CurExp = legendData.CurrentLevelXP;
		data.NewExp = newExp;

		data.CurLevel = legendData.Level;
		data.NewLevel = newLevel;

		data.CurLevelExpMax = HeroCardUtils.GetRequiredExpToNextLevel (legendData.LegendId, legendData.Level);
		data.NewLevelExpMax = HeroCardUtils.GetRequiredExpToNextLevel (legendData.LegendId, newLevel);

		// The new state counts as maxed at or above the hero's max level.
		data.IsMaxLevel = HeroCardUtils.GetHeroMaxLevel (legendData.LegendId) <= newLevel;
		_Slider.FeedData (data);
	}
	public override void Dispose ()
	{
		base.Dispose ();
	}
	
}
