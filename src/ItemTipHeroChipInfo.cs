/*
 * Fills the tooltip for a hero chip item: name, icon, quality background and description, then
 * hero details when the chip maps to a parliament hero. Unmapped chips switch to the `unKnow`
 * panel and stop. Mapped chips show career, score and level, then rebuild benefit rows in three
 * tables (base, star, suit) through CreateBenefitItem, after destroying rows from the previous
 * call. SetData marks the layout dirty so LateUpdate repositions every table on the next frame.
 * Dispose releases the two textures built by SetData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProductData;
using I2.Loc;

public class ItemTipHeroChipInfo : MonoBehaviour
{
	public UITexture icon;
	public UITexture background;
	public UILabel itemName;
	public UILabel itemDesc;
	public GameObject unKnow;
	public GameObject normal;
	public UITable tabel; 
	[SerializeField]
	private UILabel heroLevel; 
	public HeroBookBenefitItem _HeroBookBenefitItemTemplate;
	[SerializeField]
	private UILabel _LabelCareer;
	[SerializeField]
	private UITable _TableDetail;
	[SerializeField]
	private UILabel _LabelScore;
	[SerializeField]
	private UITable _TableHeroBaseBenefit;
	[SerializeField]
	private UITable _TableHeroStarBenefit;
	[SerializeField]
	private UITable _TableHeroSuitBenefit;
	[SerializeField]
	private GameObject _RootHeroSuitBenefit;
	[SerializeField]
	private GameObject _RootHeroSuitBenefitBg;
	[SerializeField]
	private UILabel _LabelSuitName;
	
	private long itemId;
	/// <summary>
	/// Set at the end of SetData and cleared by LateUpdate after one full reposition pass.
	/// </summary>
	private bool _LayoutDirty = false;
	/// <summary>
	/// Tracks every row created so DestoryAllBenefitItem can remove them before the next SetData.
	/// </summary>
	private List<HeroBookBenefitItem> _AllBenefitLabel = new List<HeroBookBenefitItem>();

	public void Dispose()
	{
		BuilderFactory.Instance.Release (icon);
		BuilderFactory.Instance.Release (background);
	}

    public void SetData(long itemId)
    {
	    this.itemId = itemId;
		ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.GetByChipId(itemId);
		ItemStaticInfo itemStaticInfo =  ConfigManager.inst.DB_Items.GetItem(itemId);

	    itemName.text = itemStaticInfo.LocName;
	    itemDesc.text = itemStaticInfo.LocDescription;
	    BuilderFactory.Instance.Build(icon, itemStaticInfo.ImagePath, null, true, false, true);
	    BuilderFactory.Instance.Build(background, Utils.GetQualityImagePath(itemStaticInfo.Quality), null, true, false, true);
		Utils.SetItemName (itemName, itemId);
	    if (parliamentHeroInfo == null)
	    {
		    NGUITools.SetActive(unKnow, true);
		    NGUITools.SetActive(normal, false);
		    return;
	    }
		NGUITools.SetActive(unKnow, false);
		NGUITools.SetActive(normal, true);

		DB.LegendCardData legendCardData = null;
		if (parliamentHeroInfo == null)
		{
			return;
		}

		ParliamentInfo parliamentInfo =  ConfigManager.inst.DB_Parliament.Get(parliamentHeroInfo.parliamentPosition);
		if (parliamentInfo != null)
		{
			_LabelCareer.text = parliamentInfo.Name;
		}

		ParliamentHeroQualityInfo heroQualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
		if (heroQualityInfo == null)
		{
			D.error(string.Format("cannot find parliament hero quality info: {0}", parliamentHeroInfo.quality));
			return;
		}

		int maxScore = 100;
		
		Dictionary<string, string> scorePara = new Dictionary<string, string>();
		scorePara.Add("0", parliamentHeroInfo.InitScore.ToString());
		// Placeholder "0" receives the hero's initial score.
		_LabelScore.text = ScriptLocalization.GetWithPara("hero_score_level_num", scorePara, true);

		// Without card data the level shown is 1, with the quality's maximum level as placeholder
		// "1".
		long legendLevel = legendCardData == null ? 1 : legendCardData.Level;

		Dictionary<string, string> levelPara = new Dictionary<string, string>();
		levelPara.Add("0", legendLevel.ToString());
		levelPara.Add("1", heroQualityInfo.maxLevel.ToString());
		heroLevel.text = ScriptLocalization.GetWithPara("hero_xp_level_num", levelPara, true);

		// Old rows are removed before new ones are built, so repeated calls do not duplicate
		// benefits.
		DestoryAllBenefitItem();
		UpdateHeroBaseBenefit(legendCardData , parliamentHeroInfo);
		UpdateHeroStarBenefit(legendCardData , parliamentHeroInfo);
		UpdateHeroSuitBenefit(legendCardData , parliamentHeroInfo);
		_TableDetail.Reposition();

		_LayoutDirty = true;
    }

	protected void UpdateHeroBaseBenefit(DB.LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
	{
		// Base benefit is the level benefit evaluated at the current level, shown without a
		// condition prefix.
		long legendLevel = legendCardData == null ? 1 : legendCardData.Level;
		HeroBookBenefitItem item = CreateBenefitItem(_TableHeroBaseBenefit.transform,
			string.Empty,
			parliamentHeroInfo.levelBenefit,
			parliamentHeroInfo.GetLevelBenefitByLevel(legendLevel));
		// The separator line is turned off on this row.
		item.SetLineEnabled(false);
		
		_TableHeroBaseBenefit.Reposition();
	}
	
	protected void UpdateHeroStarBenefit(DB.LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
	{
		HeroBookBenefitItem lastBenefitItem = null;
		// Requirement and value arrays are read at the same index as AllStarBenefit, so they must
		// be at least as long.
		for (int i = 0; i < parliamentHeroInfo.AllStarBenefit.Length; i++)
		{
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", parliamentHeroInfo.AllStarRequirement[i].ToString());
			
			bool isOpen = false;
			// 策划的需求短信： 0 9 18 一个表示没有出现
			if (parliamentHeroInfo.AllStarBenefit[i] != 0)
			{
				string condition = ScriptLocalization.GetWithPara("hero_star_level_num", para, true);
				lastBenefitItem = CreateBenefitItem(_TableHeroStarBenefit.transform,
					condition,
					parliamentHeroInfo.AllStarBenefit[i],
					parliamentHeroInfo.AllStarBenefitValue[i]);
				// Each row's colour is set from `isOpen`, white when true and gray when false.
				lastBenefitItem.SetTextColor(isOpen ? Color.white : Color.gray);
			}
		}
		_TableHeroStarBenefit.Reposition();

		if (lastBenefitItem != null)
		{
			// The last created row loses its separator so the list ends without a trailing line.
			lastBenefitItem.SetLineEnabled(false);
		}
	}

	protected void UpdateHeroSuitBenefit(DB.LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
	{
		ParliamentSuitGroupInfo suitinfo = ConfigManager.inst.DB_ParliamentSuitGroup.Get(parliamentHeroInfo.heroSuitGroup);
		if (suitinfo != null)
		{
			_RootHeroSuitBenefit.SetActive(true);
			_RootHeroSuitBenefitBg.SetActive(true);
			
			_LabelSuitName.text = suitinfo.Name;

			HeroBookBenefitItem lastBenefitItem = null;
			for (int i = 0; i < suitinfo.AllSuitBenefit.Length; i++)
			{
				// Only entries with a positive requirement produce a row.
				if (suitinfo.AllSuitRequirement[i] > 0)
				{
					string condition =  Utils.GetParliamentSuitGroupConditionWithHeroName (suitinfo , i);
					lastBenefitItem = CreateBenefitItem (
						_TableHeroSuitBenefit.transform,
						condition,
						suitinfo.AllSuitBenefit [i].GetBenefitsPairs (false));
				}
			}
			_TableHeroSuitBenefit.Reposition();

			if (lastBenefitItem != null)
			{
				lastBenefitItem.SetLineEnabled(false);
			}
		}
		else
		{
			// With no suit group, both the suit table root and its background are hidden.
			_RootHeroSuitBenefit.SetActive(false);
			_RootHeroSuitBenefitBg.SetActive(false);
		}
	}

	/// <summary>
	/// Inner tables are repositioned before `_TableDetail` and `tabel` so the outer layouts use the
	/// inner tables' updated sizes.
	/// </summary>
	void LateUpdate()
	{
		if (_LayoutDirty)
		{
			_LayoutDirty = false;
			
			_TableHeroBaseBenefit.Reposition();
			_TableHeroStarBenefit.Reposition();
			_TableHeroSuitBenefit.Reposition();
			_TableDetail.Reposition();
			tabel.Reposition();
		}
	}

	protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, long benefitId, float value)
	{		
		GameObject go = UnityEngine.Object.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
		// Position and scale are reset after reparenting so the row starts at the table origin at
		// unit size and the table's Reposition places it.
		go.transform.SetParent(parent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(true);
		
		HeroBookBenefitItem benefitItem = go.GetComponent<HeroBookBenefitItem>();
		_AllBenefitLabel.Add(benefitItem);
		
		PropertyDefinition benefitDefinition = ConfigManager.inst.DB_Properties[benefitId];
		// An unknown property id still produces a row, using a fixed name and the raw value.
		string benefitName = benefitDefinition != null ? benefitDefinition.Name : "unknow";
		
		string benefitValue = benefitDefinition != null ? benefitDefinition.ConvertToDisplayString(value, true, true) : value.ToString();

		if (string.IsNullOrEmpty(condition))
		{
			benefitItem.SetData(string.Format("{0} {1}", benefitName, benefitValue));
		}
		else
		{
			benefitItem.SetData(string.Format("{0} {1} {2}", condition, benefitName, benefitValue));
		}
		
		return benefitItem;
	}

	/// <summary>
	/// Overload for suit rows, where several benefits are joined into one description text.
	/// </summary>
	protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, List<Benefits.BenefitValuePair> allBenefits)
	{
		GameObject go = UnityEngine.Object.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
		go.transform.SetParent(parent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(true);
		
		HeroBookBenefitItem benefitItem = go.GetComponent<HeroBookBenefitItem>();
		_AllBenefitLabel.Add(benefitItem);

		string benefitAll = Utils.GetParliamentSuitGroupBenefitDesc (allBenefits);

		if (string.IsNullOrEmpty(condition))
		{
			benefitItem.SetData(string.Format("{0}",benefitAll));
		}
		else
		{
			// The condition and benefit text are concatenated with no separator.
			benefitItem.SetData(string.Format("{0}{1}", condition, benefitAll));
		}
		
		return benefitItem;
	}

	protected void DestoryAllBenefitItem()
	{
		foreach (HeroBookBenefitItem item in _AllBenefitLabel)
		{
			// Unity's bool test skips rows already destroyed elsewhere.
			if (item)
			{
				// Detaching first removes the row from its table at once, since Unity destroys
				// objects only at the end of the frame and a Reposition in the same frame would
				// still count it.
				item.transform.SetParent(null);
				UnityEngine.Object.DestroyObject(item.gameObject);
			}
		}
		
		_AllBenefitLabel.Clear();
	}
}
