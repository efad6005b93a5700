/*
 * Fills an item tooltip for a hero-card item. SetData looks up the item and the parliament hero
 * card tied to it; with no card it shows only the unknown panel, otherwise it fills career, score
 * and level labels, passes the hero to heroSlot and rebuilds the base, star and suit benefit
 * lists. Benefit rows are cloned from a template and kept in _AllBenefitLabel so the next SetData
 * can destroy them before adding new ones. Tables are repositioned at once and again in the
 * following LateUpdate through _LayoutDirty.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;

public class ItemTipHeroInfo : MonoBehaviour 
{
	public GameObject unKnow;
	public GameObject normal;
	/// <summary>
	/// Receives SetData from this class and is disposed and nulled in Dispose, so SetData must not
	/// run after Dispose.
	/// </summary>
	public ItemTipHeroNormalInfo heroSlot;

	public UITexture backgroud;
	public UITexture icon;
	public UILabel itemName;
	public UILabel desc;
	[SerializeField]
	private UILabel heroLevel;
	/// <summary>
	/// Every benefit row is a clone of this object; the template itself never enters
	/// _AllBenefitLabel, so DestoryAllBenefitItem leaves it alone.
	/// </summary>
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
	/// Rows made by both CreateBenefitItem overloads; they belong to this tip and live until the
	/// next SetData.
	/// </summary>
	private List<HeroBookBenefitItem> _AllBenefitLabel = new List<HeroBookBenefitItem>();

	/// <summary>
	/// Asks LateUpdate for one more pass over all four tables after the immediate reposition in
	/// SetData.
	/// </summary>
	private bool _LayoutDirty = false;

	/// <summary>
	/// Nulling heroSlot makes a second call do nothing.
	/// </summary>
	public void Dispose()
	{
		if (heroSlot != null)
		{
			heroSlot.Dispose();
			heroSlot = null;
		}
	}

	public void SetData(long itemId)
	{
		// Kept so heroSlot can build its icon and background from the same item.
		this.itemId = itemId;
		ParliamentHeroCardInfo parliamentCardInfo = ConfigManager.inst.DB_ParliamentHeroCard.GetParliamentHeroCardInfoByItemId(itemId);
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
		Utils.SetItemBackground(backgroud, itemId);
		Utils.SetItemName(itemName, itemId);
		// Name, background and description are set before the branch, so unknown items still show
		// them.
		desc.text = itemInfo.LocDescription;

		// No card config: the normal panel, with any rows from an earlier item, is just hidden.
		if (parliamentCardInfo == null)
		{
			NGUITools.SetActive(unKnow, true);
			NGUITools.SetActive(normal, false);
		}
		else
		{
			NGUITools.SetActive(unKnow, false);
			NGUITools.SetActive(normal, true);
			LegendCardData legendCardData = null;
			ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(parliamentCardInfo.heroId);
			// Returning here leaves the normal panel active with whatever labels it held before.
			if (parliamentHeroInfo == null)
				return;
			ParliamentInfo parliamentInfo = ConfigManager.inst.DB_Parliament.Get(parliamentHeroInfo.parliamentPosition);
			// A missing parliament position leaves _LabelCareer with its previous text.
			if (parliamentInfo != null)
			{
				_LabelCareer.text = parliamentInfo.Name;
			}

			// Quality rows are keyed by the quality's string form, so quality 3 looks up "3".
			ParliamentHeroQualityInfo legendCardLevelInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
			if (legendCardLevelInfo == null)
			{
				D.error(string.Format("cannot find parliament hero quality info: {0}", parliamentHeroInfo.quality));
				return;
			}
			if (legendCardLevelInfo == null)
			{
				D.error(string.Format("cannot find parliament info: {0}", parliamentHeroInfo.parliamentPosition));
				return;
			}

			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", parliamentHeroInfo.InitScore.ToString());
			_LabelScore.text = ScriptLocalization.GetWithPara("hero_score_level_num", para);

			// legendCardData stays null here, so level is 1; with maxLevel 50 the params become
			// "0"="1", "1"="50".
			long level = legendCardData == null ? 1 : legendCardData.Level;
			Dictionary<string, string> para2 = new Dictionary<string, string>();
			para2.Add("0", level.ToString());
			para2.Add("1", legendCardLevelInfo.maxLevel.ToString());
			heroLevel.text = ScriptLocalization.GetWithPara("hero_xp_level_num", para2);

			heroSlot.SetData(parliamentHeroInfo, this.itemId);

			// Old rows go first; without this, rows from earlier calls would pile up in the
			// tables.
			DestoryAllBenefitItem();
			UpdateHeroBaseBenefit(legendCardData, parliamentHeroInfo);
			UpdateHeroStarBenefit(legendCardData, parliamentHeroInfo);
			UpdateHeroSuitBenefit(legendCardData, parliamentHeroInfo);

			_TableDetail.Reposition();
			_LayoutDirty = true;
		}
	}

	/// <summary>
	/// Builds a single row with no condition prefix, whose value comes from GetLevelBenefitByLevel
	/// for the resolved level, and hides its divider.
	/// </summary>
	protected void UpdateHeroBaseBenefit(LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
	{
		long level = legendCardData == null ? 1 : legendCardData.Level;
		HeroBookBenefitItem heroBookBenefitItem = CreateBenefitItem(_TableHeroBaseBenefit.transform, string.Empty, parliamentHeroInfo.levelBenefit, parliamentHeroInfo.GetLevelBenefitByLevel(level));
		heroBookBenefitItem.SetLineEnabled(false);
		_TableHeroBaseBenefit.Reposition();
	}

	/// <summary>
	/// Adds one grey row per star tier whose benefit id is nonzero, reading AllStarRequirement and
	/// AllStarBenefitValue at the same index. Example: benefits {101, 0, 102} with requirements {1,
	/// 2, 3} give rows for stars 1 and 3 only.
	/// </summary>
	protected void UpdateHeroStarBenefit(LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
	{
		HeroBookBenefitItem heroBookBenefitItem = null;
		for (int i = 0; i < parliamentHeroInfo.AllStarBenefit.Length; i++)
		{
			Dictionary<string, string> para2 = new Dictionary<string, string>();
			para2.Add("0", parliamentHeroInfo.AllStarRequirement[i].ToString());
			if (parliamentHeroInfo.AllStarBenefit[i] != 0)
			{
				string condition = ScriptLocalization.GetWithPara("hero_star_level_num", para2);
				heroBookBenefitItem = CreateBenefitItem(_TableHeroStarBenefit.transform, condition, parliamentHeroInfo.AllStarBenefit[i], parliamentHeroInfo.AllStarBenefitValue[i]);
				heroBookBenefitItem.SetTextColor(UnityEngine.Color.gray);
			}
		}

		_TableHeroStarBenefit.Reposition();
		// Still null when every benefit id was zero; otherwise the last row created loses its
		// divider.
		if (heroBookBenefitItem != null)
		{
			heroBookBenefitItem.SetLineEnabled(false);
		}
	}

	/// <summary>
	/// Shows the suit section only when the hero's suit group exists, adding a row for each tier
	/// whose requirement is above zero.
	/// </summary>
	protected void UpdateHeroSuitBenefit(LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
	{
		ParliamentSuitGroupInfo suitGroupInfo = ConfigManager.inst.DB_ParliamentSuitGroup.Get(parliamentHeroInfo.heroSuitGroup);
		if (suitGroupInfo != null)
		{
			_RootHeroSuitBenefit.SetActive(true);
			_RootHeroSuitBenefitBg.SetActive(true);
			_LabelSuitName.text = suitGroupInfo.Name;
			HeroBookBenefitItem heroBookBenefitItem = null;
			for (int i = 0; i < suitGroupInfo.AllSuitBenefit.Length; i++)
			{
				if (suitGroupInfo.AllSuitRequirement[i] > 0)
				{
					string condition = Utils.GetParliamentSuitGroupConditionWithHeroName(suitGroupInfo, i);
					heroBookBenefitItem = CreateBenefitItem(_TableHeroSuitBenefit.transform, condition, suitGroupInfo.AllSuitBenefit[i].GetBenefitsPairs(false));
				}
			}

			_TableHeroSuitBenefit.Reposition();
			if (heroBookBenefitItem != null)
			{
				heroBookBenefitItem.SetLineEnabled(false);
			}
		}
		else
		{
			_RootHeroSuitBenefit.SetActive(false);
			_RootHeroSuitBenefitBg.SetActive(false);
		}
	}
	/// <summary>
	/// The flag is cleared first so the extra pass runs once per SetData; inner tables come before
	/// _TableDetail so the outer table sees their new sizes.
	/// </summary>
	private void LateUpdate()
	{
		if (_LayoutDirty)
		{
			_LayoutDirty = false;
			_TableHeroBaseBenefit.Reposition();
			_TableHeroStarBenefit.Reposition();
			_TableHeroSuitBenefit.Reposition();
			_TableDetail.Reposition();
		}
	}

	/// <summary>
	/// Clones the template under parent, resets scale and position after reparenting, and formats
	/// the property name and value. Without a property definition it shows "unknow" and the raw
	/// float. Example: empty condition gives "Name Value", condition "Star 2" gives "Star 2 Name
	/// Value".
	/// </summary>
	protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, long benefitId, float value)
	{
		GameObject go = GameObject.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
		go.transform.SetParent(parent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(true);
		HeroBookBenefitItem benefitLabel = go.GetComponent<HeroBookBenefitItem>();
		_AllBenefitLabel.Add(benefitLabel);
		PropertyDefinition properDefinition = ConfigManager.inst.DB_Properties[benefitId];
		string des = properDefinition != null ? properDefinition.Name : "unknow";
		string valueDisplayText = properDefinition != null ? properDefinition.ConvertToDisplayString(value, true, true) : value.ToString();
		if (string.IsNullOrEmpty(condition))
		{
			benefitLabel.SetData(string.Format("{0} {1}", des, valueDisplayText));
		}
		else
		{
			benefitLabel.SetData(string.Format("{0} {1} {2}", condition, des, valueDisplayText));
		}

		return benefitLabel;
	}

	/// <summary>
	/// Suit overload: the condition and the combined benefit text are joined with no space between
	/// them.
	/// </summary>
	protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, List<Benefits.BenefitValuePair> allBenefits)
	{
		GameObject go = GameObject.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
		go.transform.SetParent(parent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(true);
		HeroBookBenefitItem benefitLabel = go.GetComponent<HeroBookBenefitItem>();
		_AllBenefitLabel.Add(benefitLabel);
		string benefitDesc = Utils.GetParliamentSuitGroupBenefitDesc(allBenefits);
		if (string.IsNullOrEmpty(condition))
		{
			benefitLabel.SetData(string.Format("{0}", benefitDesc));
		}
		else
		{
			benefitLabel.SetData(string.Format("{0}{1}", condition, benefitDesc));
		}

		return benefitLabel;
	}

	protected void DestoryAllBenefitItem()
	{
		foreach (var label in _AllBenefitLabel)
		{
			// Unity's bool check skips rows already destroyed elsewhere.
			if (label)
			{
				// Destroy is deferred to the end of the frame, so detaching first keeps the dying
				// rows out of any Reposition made in the same frame.
				label.transform.SetParent(null);
				GameObject.DestroyObject(label.gameObject);
			}
		}
		_AllBenefitLabel.Clear();
	}
}
