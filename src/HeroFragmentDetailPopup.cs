/*
 * Shows a detail popup for one parliament hero, looked up by the template id in its Parameter.
 * OnShow stores the parameter and calls UpdateUI, which reuses or creates the hero card and fills
 * the career, score and level labels. It then destroys every benefit row from the last refresh and
 * rebuilds the base, star and suit benefit tables from config data. Every row is cloned from one
 * hidden template and tracked in _AllBenefitLabel so that the next refresh can destroy it.
 * UpdateUI sets _LayoutDirty, and LateUpdate repositions all tables once more in the same frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class HeroFragmentDetailPopup : Popup
{
	/// <summary>
	/// Passed to OnShow; HeroTemplateId keys the parliament hero config lookup in UpdateUI and the
	/// id handed to the info popup in OnButtonInfoClicked.
	/// </summary>
	public class Parameter : Popup.PopupParameter
	{
		public long UserId;
		public long HeroTemplateId;
	}

	[SerializeField]
	Transform _RootHeroCard;

	[SerializeField]
	UILabel _LabelCareer;

	[SerializeField]
	UILabel _LabelScore;

	[SerializeField]
	UILabel _LabelLevel;

	[SerializeField]
	ParliamentHeroStar _ParliamentHeroStar;

	[SerializeField]
	UIScrollView _ScrollView;

	[SerializeField]
	UITable _TableDetail;

	[SerializeField]
	UITable _TableHeroBaseBenefit;

	[SerializeField]
	UITable _TableHeroStarBenefit;

	[SerializeField]
	UITable _TableHeroSuitBenefit;

	[SerializeField]
	UILabel _LabelSuitName;

	[SerializeField]
	GameObject _RootHeroSuitBenefit;

	[SerializeField]
	GameObject _RootHeroSuitBenefitBg;

    [SerializeField]
    HeroBookBenefitItem _HeroBookBenefitItemTemplate;
				
	ParliamentHeroCard _ParliamentHeroCard;

    Parameter _parameter;
				
	/// <summary>
	/// Set at the end of UpdateUI and cleared by LateUpdate, so each refresh gets exactly one extra
	/// repositioning pass.
	/// </summary>
	bool _LayoutDirty = false;

    /// <summary>
    /// Text color for star and suit rows whose requirement is met; unmet rows are grey.
    /// </summary>
    Color _benefitActiveColor = new Color(0.21f, 0.67f, 0.12f);

    /// <summary>
    /// Every row created by either CreateBenefitItem overload; DestoryAllBenefitItem destroys them
    /// and empties the list before each rebuild.
    /// </summary>
    List<HeroBookBenefitItem> _AllBenefitLabel = new List<HeroBookBenefitItem>();
				
	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		// Must be a Parameter, because UpdateUI reads _parameter.HeroTemplateId without a null
		// check.
		_parameter = orgParam as Parameter;
        // Keeps the template itself out of the tables; each clone is activated on its own in
        // CreateBenefitItem.
        _HeroBookBenefitItemTemplate.gameObject.SetActive(false);
		UpdateUI();
	}
				
	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
	}
				
    protected void DestoryAllBenefitItem()
	{
        foreach(HeroBookBenefitItem benefitLabel in _AllBenefitLabel)
		{
            // Unity's bool check skips entries whose object has already been destroyed.
            if (benefitLabel)
			{
                // Destroy is deferred to the end of the frame, so detaching first takes the row
                // out of its table before the Reposition calls that UpdateUI makes in the same
                // frame.
                benefitLabel.transform.SetParent(null);
                GameObject.DestroyObject(benefitLabel.gameObject);
			}
		}
        _AllBenefitLabel.Clear();
	}

    /// <summary>
    /// Builds one row from a property id and a value. If the property is missing, the name is a
    /// placeholder and the value uses plain ToString; otherwise the property formats the value.
    /// With no condition the text is "name value", else "condition name value", separated by
    /// spaces.
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, long benefitId, float value)
	{
        GameObject go = GameObject.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
		go.transform.SetParent(parent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(true);
        HeroBookBenefitItem  item = go.GetComponent<HeroBookBenefitItem>();
        _AllBenefitLabel.Add(item);

        PropertyDefinition prop = ConfigManager.inst.DB_Properties[benefitId];
        string propName = prop != null ? prop.Name : "unknow";
        string propValue = prop != null ? prop.ConvertToDisplayString(value, false, true) : value.ToString();

		if (string.IsNullOrEmpty(condition))
		{
			item.SetData(string.Format("{0} {1}", propName, propValue));
		}
		else
		{
			item.SetData(string.Format("{0} {1} {2}", condition, propName, propValue));
		}

        return item;
    }

    /// <summary>
    /// Suit variant: the whole benefit list becomes one description through
    /// Utils.GetParliamentSuitGroupBenefitDesc, and the condition is put in front with no
    /// separator, unlike the other overload.
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, List<Benefits.BenefitValuePair> allBenefits)
    {
        GameObject go = GameObject.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
        go.transform.SetParent(parent);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.SetActive(true);
        HeroBookBenefitItem item = go.GetComponent<HeroBookBenefitItem>();
        _AllBenefitLabel.Add(item);

        string finalBenefitDesc = Utils.GetParliamentSuitGroupBenefitDesc(allBenefits);

        if (string.IsNullOrEmpty(condition))
        {
			item.SetData(string.Format("{0}", finalBenefitDesc));
        }
        else
        {
			item.SetData(string.Format("{0}{1}", condition, finalBenefitDesc));
        }
		return item;		
	}

	/// <summary>
	/// Loads the common card prefab and places it at the origin of _RootHeroCard; UpdateUI calls
	/// this only when no card exists yet, so one card is reused across refreshes.
	/// </summary>
	protected ParliamentHeroCard CreateParliamentHeroCard()
	{
		GameObject go = GameObject.Instantiate(AssetManager.Instance.HandyLoad("Prefab/UI/Common/ParliamentHeroCard", null)) as GameObject;
		go.transform.SetParent(_RootHeroCard);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		go.SetActive(true);		
		return go.GetComponent<ParliamentHeroCard>();
	}
				
	protected void UpdateUI()
	{
		if (!_ParliamentHeroCard)
		{
			_ParliamentHeroCard = CreateParliamentHeroCard();
		}
		DB.LegendCardData legendCardData = null;
		ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_parameter.HeroTemplateId);
		// A missing hero or quality config logs an error and returns early, leaving the labels and
		// tables as they were.
		if(parliamentHeroInfo == null)
        {
			D.error(string.Format("cannot find parliament hero info: {0}", _parameter.HeroTemplateId));
			return;
        }
		ParliamentHeroQualityInfo qualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
        if (qualityInfo == null)
        {
            D.error(string.Format("cannot find parliament hero quality info: {0}", parliamentHeroInfo.quality));
            return;
        }
		ParliamentInfo parliamentInfo = ConfigManager.inst.DB_Parliament.Get(parliamentHeroInfo.parliamentPosition);
        if (qualityInfo == null)
        {
            D.error(string.Format("cannot find parliament info: {0}", parliamentHeroInfo.parliamentPosition));
            return;
        }
		if (legendCardData != null)
		{
			_ParliamentHeroCard.SetData(legendCardData);
		}
		else
		{
			_ParliamentHeroCard.SetData(parliamentHeroInfo);
		}
		// Level and stars are hidden on the card, since the popup shows them in _LabelLevel and
		// _ParliamentHeroStar.
		_ParliamentHeroCard.SetLevelVisible(false);
		_ParliamentHeroCard.SetStarVisible(false);
		//update label content
		if(parliamentInfo != null)
		{
			_LabelCareer.text = parliamentInfo.Name;
		}
		// Localized template whose parameter "0" is the hero's InitScore.
		Dictionary<string, string> scoreParams = new Dictionary<string, string>() { { "0", parliamentHeroInfo.InitScore.ToString() } };
		_LabelScore.text = ScriptLocalization.GetWithPara("hero_score_level_num", scoreParams, true);
		long legendCardLevel = legendCardData == null ? 1 : legendCardData.Level;
		// Parameter "0" is the current level and "1" is the quality's maxLevel; with no card data
		// and a maxLevel of 30 this gives {"0":"1","1":"30"}.
		Dictionary<string, string> levelParams = new Dictionary<string, string>() { { "0", legendCardLevel.ToString() }, { "1", qualityInfo.maxLevel.ToString() } };
		_LabelLevel.text = ScriptLocalization.GetWithPara("hero_xp_level_num", levelParams, true);
		_ParliamentHeroStar.SetData(parliamentHeroInfo, legendCardData, false);
		//table
		DestoryAllBenefitItem();
		UpdateHeroBaseBenefit(legendCardData, parliamentHeroInfo);
		UpdateHeroStarBenefit(legendCardData, parliamentHeroInfo);
		UpdateHeroSuitBenefit(legendCardData, parliamentHeroInfo);
		// The detail table is repositioned only after the benefit tables are filled, and then the
		// scroll view is reset to its start.
		_TableDetail.Reposition();
		_ScrollView.ResetPosition();
		_LayoutDirty = true;
	}

    /// <summary>
    /// A single row with no condition shows the level benefit's value at the card level, which is 1
    /// without card data. Its line is turned off because it is the only row.
    /// </summary>
    protected void UpdateHeroBaseBenefit(DB.LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
    {
		long legendCardLevel = legendCardData == null ? 1 : legendCardData.Level;
		HeroBookBenefitItem item = CreateBenefitItem(_TableHeroBaseBenefit.transform, string.Empty, parliamentHeroInfo.levelBenefit, parliamentHeroInfo.GetLevelBenefitByLevel(legendCardLevel));
		item.SetLineEnabled(false);
		_TableHeroBaseBenefit.Reposition();
    }

    /// <summary>
    /// Adds one row per star tier whose benefit id is nonzero; AllStarRequirement and
    /// AllStarBenefitValue are indexed in parallel with AllStarBenefit. A tier is green once
    /// current stars reach its requirement, else grey: with requirements 1, 3, 5 and 3 stars, the
    /// first two rows are green and the third is grey. The last row created has its line turned
    /// off.
    /// </summary>
    protected void UpdateHeroStarBenefit(DB.LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
    {
		HeroBookBenefitItem lastItem = null;
        long currentStars = HeroCardUtils.GetCurrentStars(parliamentHeroInfo.internalId);
		for (int i = 0; i < parliamentHeroInfo.AllStarBenefit.Length; ++i)
		{
			Dictionary<string, string> starParams = new Dictionary<string, string>() { { "0", parliamentHeroInfo.AllStarRequirement[i].ToString() } };
			if (parliamentHeroInfo.AllStarBenefit[i] != 0)
			{
                string condition = ScriptLocalization.GetWithPara("hero_star_level_num", starParams, true);
                lastItem = CreateBenefitItem(_TableHeroStarBenefit.transform, condition, parliamentHeroInfo.AllStarBenefit[i], parliamentHeroInfo.AllStarBenefitValue[i]);

				if (currentStars >= parliamentHeroInfo.AllStarRequirement[i])
                {
                    lastItem.SetTextColor(_benefitActiveColor);
                }
                else
                {
                    lastItem.SetTextColor(Color.grey);
                }
            }
		}
		_TableHeroStarBenefit.Reposition();

        if (lastItem != null)
        {
			lastItem.SetLineEnabled(false);
        }
    }

    /// <summary>
    /// Hides both suit roots when the hero has no suit group. Otherwise it adds one row per tier
    /// with a positive requirement, colors it by comparing the hero's active suit count with that
    /// requirement, and turns off the line of the last row.
    /// </summary>
    protected void UpdateHeroSuitBenefit(DB.LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
    {
		ParliamentSuitGroupInfo suitGroupInfo = ConfigManager.inst.DB_ParliamentSuitGroup.Get(parliamentHeroInfo.heroSuitGroup);
		if(suitGroupInfo!=null)
		{
			_RootHeroSuitBenefit.SetActive(true);
			_RootHeroSuitBenefitBg.SetActive(true);
			_LabelSuitName.text = suitGroupInfo.Name;
			HeroBookBenefitItem lastItem = null;
            int activeCount = HeroCardUtils.GetCurrentHeroSuitActiveCount(parliamentHeroInfo.internalId);
			for (int i = 0; i < suitGroupInfo.AllSuitBenefit.Length; ++i)
			{
				if (suitGroupInfo.AllSuitRequirement[i] > 0)
				{
					string condition = Utils.GetParliamentSuitGroupCondition(suitGroupInfo, i);
					lastItem = CreateBenefitItem(_TableHeroSuitBenefit.transform
                                                 , condition 
                                                 , suitGroupInfo.AllSuitBenefit[i].GetBenefitsPairs(false));
                    if (activeCount >= suitGroupInfo.AllSuitRequirement[i])
                    {
                        lastItem.SetTextColor(_benefitActiveColor);
                    }
                    else
                    {
                        lastItem.SetTextColor(Color.grey);
                    }
				}
			}
			_TableHeroSuitBenefit.Reposition();  

            if (lastItem != null)
            {
				lastItem.SetLineEnabled(false);
            }
		}
        else
		{
			_RootHeroSuitBenefit.SetActive(false);
			_RootHeroSuitBenefitBg.SetActive(false);
		}
    }

    /// <summary>
    /// Repositions the inner tables before _TableDetail, in the same order as UpdateUI, once per
    /// dirty flag.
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
    /// Opens the suit info popup only if the hero config still resolves; the template id is passed
    /// as the popup's card id.
    /// </summary>
    public void OnButtonInfoClicked()
	{
		ParliamentHeroInfo heroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_parameter.HeroTemplateId);
		if (heroInfo != null)
        {
            UIManager.inst.OpenPopup("HeroCard/HeroCardSuitInfoPopup",
                                     new HeroCardSuitInfoPopup.Parameter() { legendCardInternalId = _parameter.HeroTemplateId });
		}
	}
	
	public void OnButtonCloseClicked()
	{
		UIManager.inst.ClosePopup(ID, null);
	}
}
