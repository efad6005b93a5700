/*
 * Shows one owned hero card in a popup: level and XP, star progress, set benefits and the lists of
 * benefit rows for each. OnShow stores the card from its parameter, subscribes to card updates and
 * calls UpdateUI. OnHide unsubscribes and returns the rows to the pool. UpdateUI clears every
 * pooled row first. Each section then adds its rows through CreateBenefitItem into its own table,
 * and the outer table and scroll view are laid out last. The star-upgrade click checks the level
 * and fragment gates locally, sends the request only when both pass, and otherwise opens a message
 * popup stating the shortfall.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DB;
using UI;
using I2.Loc;

public class HeroInventoryInfoPopup : Popup
{
#region Inner Class
	/// <summary>
	/// The card to display. If OnShow gets a parameter of another type, the field keeps the card
	/// from the previous show, because ClearData never resets it.
	/// </summary>
	public class Parameter : Popup.PopupParameter
	{
		public LegendCardData legendCardData;
	}
#endregion

#region Data

	[SerializeField]
	private ParliamentHeroCard _parliamentHeroCard;

	[SerializeField]
	private UILabel _heroTitleText;

	[SerializeField]
	private UILabel _heroScoreText;

	[SerializeField]
	private UILabel _heroLevel;

	[SerializeField]
	private UIProgressBar _levelProgressBar;

	[SerializeField]
	private UILabel _levelProgressText;

	[SerializeField]
	private UIButton _levelUpButton;

	[SerializeField]
	private ParliamentHeroStar _parliamentHeroStar;

	[SerializeField]
	private UIProgressBar _heroStarProgressBar;

	[SerializeField]
	private UILabel _heroStarProgressText;

	[SerializeField]
	private UIButton _heroStarUpgradeButton;

	[SerializeField]
	private UILabel _heroSuitName;

	[SerializeField]
	private GameObject _heroSuitNode;

	[SerializeField]
	private GameObject _heroSuitFrameNode;

	[SerializeField]
	private HeroBookBenefitItem _benefitItemPrefab;

	[SerializeField]
	private UITable _heroBaseBenefitTable;

	[SerializeField]
	private UITable _heroStarBenefitTable;

	[SerializeField]
	private UITable _heroSuitBenefitTable;

	[SerializeField]
	private UITable _heroContentTable;

	[SerializeField]
	private UIScrollView _heroContentScrollView;

	private LegendCardData _legendCardData;

	/// <summary>
	/// Holds every row made by either CreateBenefitItem overload across all three benefit tables,
	/// so ClearData can return them all in one pass.
	/// </summary>
	private List<HeroBookBenefitItem> _itemBenefitList = new List<HeroBookBenefitItem>();

	/// <summary>
	/// One pool is shared by the three tables. Each CreateBenefitItem call initializes it with the
	/// prefab and the target table's object before adding a row.
	/// </summary>
	private GameObjectPool _itemPool = new GameObjectPool ();

	/// <summary>
	/// Text color for benefits already in effect. Rows for benefits not yet reached use grey
	/// instead.
	/// </summary>
	private Color _benefitActiveColor = new Color(0.21f, 0.67f, 0.12f); 

#endregion

#region Interact
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        if (param != null)
        {
			_legendCardData =  param.legendCardData;
        }

        // The handler is subscribed before the first build, so any later card update rebuilds the
        // popup while it is open. OnHide removes it.
        AddEventHandler();
		UpdateUI();
    }
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
		RemoveEventHandler ();
		// Returns the rows to the pool so that the next OnShow starts from empty tables.
		ClearData ();
    }

	public void OnCloseClicked()
	{
		UIManager.inst.ClosePopup (ID, null);
	}

	public void OnLevelUpgradeClicked()
	{
		if(_legendCardData != null)
		{
			UIManager.inst.OpenPopup("HeroCard/HeroCardLevelUpPopup", new HeroCardLevelUpPopup.Parameter{
				legendCardData = _legendCardData
			});
		}
	}

	public void OnStarUpgradeClicked()
	{
		if(_legendCardData != null)
		{
			// Star config rows are keyed by the current star count as a string; a hero with 3
			// stars looks up "3". That row's nextNeedLevel is the hero level required to go past
			// this star.
			var parliamentHeroStarList = ConfigManager.inst.DB_ParliamentHeroStar;
			var info = parliamentHeroStarList.Get (HeroCardUtils.GetCurrentStars (_legendCardData.LegendId).ToString());
            
			// If no config row exists for the current star count, the click does nothing and no
			// message is shown.
			if (info != null)
			{
				// The level gate is checked before the fragment gate. A hero short on both
				// therefore only sees the level message.
				if (_legendCardData.Level >= info.nextNeedLevel)
				{
					long currentFragments = HeroCardUtils.GetCurrentFragments(_legendCardData.LegendId);
					int nextStarRequire = HeroCardUtils.GetNextStarFragments(_legendCardData.LegendId);
					// Example: with 40 fragments and 50 needed, the request is not sent and the
					// message reports a shortfall of 10.
					if (currentFragments >= nextStarRequire)
					{
						Hashtable postData = new Hashtable();
						postData.Add("legend_id", _legendCardData.LegendId);
						// The success callback only plays the star effect. The labels and bars are
						// not rebuilt here.
						MessageHub.inst.GetPortByAction("Legend:upgradeStar").SendRequest(postData, delegate (bool ret, object data)
						{
							if (ret)
							{
								ShowStarUpgradeEffect();
							}
						}, true);
					}
					else
					{
						string okButtonText = Utils.XLAT("id_uppercase_okay");
						string title = Utils.XLAT("hero_fragments_too_low_title"); 
						// Placeholder "0" is the missing fragment count (need minus have) and "1"
						// is the fragment name.
						string content = ScriptLocalization.GetWithPara("hero_fragments_too_low_description", new Dictionary<string, string>
						{
							{"0",  (nextStarRequire - currentFragments).ToString()},
							{"1", _legendCardData.HeroFragmentName}
						}, true);
						UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", new CommonConfirmPopup.Parameter()
						{
							title = title,
							content = content,
							confirmButtonText = okButtonText
						});
					}
				}
				else
				{
					string okButtonText = Utils.XLAT("id_uppercase_okay");
					string title = Utils.XLAT("hero_level_too_low_title");
					// Placeholder "0" is the level the current star requires before the upgrade is
					// allowed.
					string content = ScriptLocalization.GetWithPara("hero_level_too_low_description", new Dictionary<string, string>
					{
						{"0", info.nextNeedLevel.ToString()}
					}, true);
					UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", new CommonConfirmPopup.Parameter()
					{
						title = title,
						content = content,
						confirmButtonText = okButtonText
					});
				}
			}
		}
	}

	public void OnHeroSuitClicked()
	{
		if(_legendCardData != null)
		{
			UIManager.inst.OpenPopup("HeroCard/HeroCardSuitInfoPopup", new HeroCardSuitInfoPopup.Parameter(){
				legendCardInternalId = _legendCardData.LegendId
			});
		}
	}

#endregion

#region HeroInfo
	private void UpdateUI()
	{
		// Clearing first keeps repeated rebuilds, such as those triggered by card updates, from
		// stacking duplicate rows.
		ClearData ();
		_parliamentHeroCard.SetData (_legendCardData);
		UpdateHeroBaseInfo ();
		UpdateHeroStarInfo ();
		UpdateHeroSuitInfo ();

		// Runs after the three section tables have laid themselves out, so the outer table
		// measures their final sizes.
		_heroContentTable.Reposition ();
		_heroContentScrollView.ResetPosition ();

	}

	//Update HeroName,Level
	private void UpdateHeroBaseInfo()
	{
		if(_legendCardData == null){
			return;
		}
		var parliamentHeroes = ConfigManager.inst.DB_ParliamentHero;
		var hero = parliamentHeroes.Get (_legendCardData.LegendId);
		if(hero != null){
			// The title is set only when both the hero row and its parliament position row exist.
			// Otherwise the label keeps whatever text it had.
			var parliamentInfo = ConfigManager.inst.DB_Parliament.Get(hero.parliamentPosition);
			if(parliamentInfo != null)
			{
				_heroTitleText.text = parliamentInfo.Name;
			}
		}

		// Placeholder "0" is the current level and "1" is the hero's maximum level.
		_heroLevel.text = ScriptLocalization.GetWithPara("hero_xp_level_num",new Dictionary<string, string>
			{
				{"0", _legendCardData.Level.ToString()},
                {"1", HeroCardUtils.GetHeroMaxLevel(_legendCardData.LegendId).ToString()}
			}, true);
		_heroScoreText.text = ScriptLocalization.GetWithPara("hero_score_level_num",new Dictionary<string, string>
			{
				{"0", _legendCardData.Score.ToString()}
			}, true);
		//Update levelBar
		if (_legendCardData.IsMaxLevel)
		{
			_levelProgressBar.value = 1;
			_levelProgressText.text = Utils.XLAT("id_uppercase_maxed");
		}
		else
		{
			long requireUpgradeLevel = HeroCardUtils.GetRequiredExpToNextLevel(_legendCardData.LegendId, _legendCardData.Level) ;
			// Clamp01 keeps the bar within 0 to 1. For example, 150 XP out of 400 needed gives
			// 0.375.
			_levelProgressBar.value = Mathf.Clamp01((float)_legendCardData.CurrentLevelXP / requireUpgradeLevel);
			_levelProgressText.text = string.Format("{0}/{1}", _legendCardData.CurrentLevelXP, requireUpgradeLevel);
		}

		// The level-up button is hidden once the card is at max level.
		NGUITools.SetActive(_levelUpButton.gameObject, !_legendCardData.IsMaxLevel);
		UpdateHeroBaseBenefit();
	}

    //update hero base level benefit
	private void UpdateHeroBaseBenefit()
	{
		if(_legendCardData == null){
			return;
		}

		var parliamentHeroes = ConfigManager.inst.DB_ParliamentHero;
		var hero = parliamentHeroes.Get (_legendCardData.LegendId);
		HeroBookBenefitItem item = null;
		if(hero != null)
		{
			// The current-level row always uses the active color. The next-level row exists only
			// below max level and is grey.
			item = CreateBenefitItem(_heroBaseBenefitTable.transform, Utils.XLAT("hero_group_benefit_current_level"), hero.levelBenefit, hero.GetLevelBenefitByLevel(_legendCardData.Level));
			item.SetTextColor(_benefitActiveColor);

			if(!_legendCardData.IsMaxLevel)
			{
				item = CreateBenefitItem(_heroBaseBenefitTable.transform, Utils.XLAT("hero_group_benefit_next_level"), hero.levelBenefit, hero.GetLevelBenefitByLevel(_legendCardData.Level + 1));
				item.SetTextColor(Color.grey);
			}
		}

		// item ends up as the last row built: the next-level row, or the current-level row at max
		// level. Only that row has its line disabled.
		if(item != null)
		{
			item.SetLineEnabled(false);
		}
		_heroBaseBenefitTable.Reposition();
	}

	//Update stars
	private void UpdateHeroStarInfo()
	{
		if(_legendCardData == null){
			return;
		}

		var parliamentHeroes = ConfigManager.inst.DB_ParliamentHero;
		var hero = parliamentHeroes.Get (_legendCardData.LegendId);
		if (hero != null) {
		    _parliamentHeroStar.SetData(hero, _legendCardData, false);
			if (HeroCardUtils.IsHeroStarFull(_legendCardData.LegendId))
			{
				_heroStarProgressBar.value = 1;
				_heroStarProgressText.text = Utils.XLAT("id_uppercase_maxed");
			}
			else
			{
				long haveItem = HeroCardUtils.GetCurrentFragments (_legendCardData.LegendId);
				int needItem = HeroCardUtils.GetNextStarFragments (_legendCardData.LegendId);

				// Example: 30 fragments of 60 needed gives a bar value of 0.5 and the text
				// "30/60".
				_heroStarProgressBar.value = (float)haveItem / needItem;
				_heroStarProgressText.text = string.Format ("{0}/{1}", haveItem, needItem);
			}

			// The star-upgrade button is hidden once the hero's stars are full.
			NGUITools.SetActive (_heroStarUpgradeButton.gameObject, !HeroCardUtils.IsHeroStarFull (_legendCardData.LegendId));
		}

		UpdateHeroStarBenefit ();
	}

    //Update star benefit
	private void UpdateHeroStarBenefit()
	{
		if(_legendCardData == null){
			return;
		}
        HeroBookBenefitItem item = null;
        var parliamentHeroes = ConfigManager.inst.DB_ParliamentHero;
		var hero = parliamentHeroes.Get (_legendCardData.LegendId);

        Dictionary<string, string> param = new Dictionary<string, string>();
        long starLevel = HeroCardUtils.GetCurrentStars(_legendCardData.LegendId);
        // AllStarBenefit, AllStarRequirement and AllStarBenefitValue are read in parallel by the
        // same index.
        for (int i = 0; i < hero.AllStarBenefit.Length; i++)
        {
			// The one dictionary is reused for every entry. Remove before Add replaces key "0",
			// because Dictionary.Add throws on a key that already exists.
			param.Remove("0");
            param.Add("0", hero.AllStarRequirement[i].ToString());
            // Entries whose benefit id is 0 produce no row.
            if (hero.AllStarBenefit[i] != 0)
            {

                string title = ScriptLocalization.GetWithPara("hero_star_level_num", param, true);

                item = CreateBenefitItem(_heroStarBenefitTable.transform, title, hero.AllStarBenefit[i], hero.AllStarBenefitValue[i]);
                // A row is active once the current star count reaches its requirement. With 3
                // stars, a requirement of 2 is active and a requirement of 4 is grey.
                if (starLevel >= hero.AllStarRequirement[i])
                {
                    item.SetTextColor(_benefitActiveColor);
                }
                else
                {
                    item.SetTextColor(Color.grey);
                }
            }
        }

        if (item != null)
        {
            item.SetLineEnabled(false);
        }
        _heroStarBenefitTable.Reposition();
	}

    //Update suit
	private void UpdateHeroSuitInfo()
	{
		if(_legendCardData == null){
			return;
		}
		var parliamentHeroes = ConfigManager.inst.DB_ParliamentHero;
		var hero = parliamentHeroes.Get (_legendCardData.LegendId);
		if (hero != null)
		{
            var suitGroup = ConfigManager.inst.DB_ParliamentSuitGroup.Get(hero.heroSuitGroup);
            if (suitGroup != null)
            {
                NGUITools.SetActive(_heroSuitNode, true);
                NGUITools.SetActive(_heroSuitFrameNode, true);
                HeroBookBenefitItem item = null;
                // The active count is mapped through GetStartSuitCount against the requirement
                // list, then capped at the largest requirement. For example, with requirements
                // {2,4,6} the value never exceeds 6.
                int current = HeroCardUtils.GetCurrentHeroSuitActiveCount(_legendCardData.LegendId);
                current = HeroCardUtils.GetStartSuitCount(current, suitGroup.AllSuitRequirement);
                current = Mathf.Min(current, Mathf.Max(suitGroup.AllSuitRequirement));
                // At most three rows are built, labeled in order current, next and max. index
                // counts the rows made so far and picks each row's label.
                string[] stringLocalIds = new string[] { "hero_group_benefit_current_level", "hero_group_benefit_next_level", "hero_group_benefit_max_level" };
                int index = 0;
                int maxIndex = 3;
                int nextIndex = 0;
                for (int i = 0; i < suitGroup.AllSuitBenefit.Length; i++)
                {
                    // Requirements of 0 or less are skipped and produce no row.
                    if (suitGroup.AllSuitRequirement[i] > 0)
                    {
                        // Only requirements at or above the current count get a row. With current
                        // 4 and requirements {2,4,6}: 2 is skipped, 4 becomes the "current" row,
                        // and 6 becomes the "next" row.
                        if (current <= suitGroup.AllSuitRequirement[i])
                        {
                            Dictionary<string, string> param = new Dictionary<string, string>() { { "0", suitGroup.AllSuitRequirement[i].ToString() }, { "1", suitGroup.Name } };
                            nextIndex = i;
                            var strTitle = Utils.XLAT(stringLocalIds[index++]) + Utils.GetParliamentSuitGroupCondition(suitGroup, i);
                            item = CreateBenefitItem(_heroSuitBenefitTable.transform, strTitle, suitGroup.AllSuitBenefit[i].GetBenefitsPairs(false));

                            // Only the first row built can be active, and only when its
                            // requirement equals the current count exactly. In the example above,
                            // the row for 4 is colored and the row for 6 is not.
                            if (current == suitGroup.AllSuitRequirement[i] && index == 1)
                            {
                                item.SetTextColor(_benefitActiveColor);
                            }
                        }
                        // Stopping after three rows keeps index within the three label ids.
                        if(maxIndex == index)
                        {
                            break;
                        }
                    }
                }

                if(item !=null)
                {
                    item.SetLineEnabled(false);
                }

                Dictionary<string, string> nameParam = new Dictionary<string, string>();
                nameParam.Add("0", suitGroup.Name);
                _heroSuitName.text = suitGroup.Name;

                _heroSuitBenefitTable.Reposition();
            }
            else
            {
                // A hero with no set group hides both set nodes. They are turned back on above
                // for a later hero that has a group.
                NGUITools.SetActive(_heroSuitNode, false);
                NGUITools.SetActive(_heroSuitFrameNode, false);
			}
		}
	}

#region Utils
	/// <summary>
	/// Looks up the benefit's property definition by id to get its name and formatted value. If the
	/// id is not found, the name becomes "unknow" and the value is printed raw. The text is "prefix
	/// name value", or "name value" when the prefix is empty.
	/// </summary>
	private HeroBookBenefitItem CreateBenefitItem(Transform parent, string prefix, long benefitId, float value)
	{
		_itemPool.Initialize(_benefitItemPrefab.gameObject, parent.gameObject);
		GameObject obj = _itemPool.AddChild(parent.gameObject);
		obj.SetActive(true);
		HeroBookBenefitItem item = obj.GetComponent<HeroBookBenefitItem> ();
		_itemBenefitList.Add(item);
		var p = ConfigManager.inst.DB_Properties[benefitId];
		var title = p != null ? p.Name : "unknow";
		var content = p != null ? p.ConvertToDisplayString(value) : value.ToString() ;
		if (string.IsNullOrEmpty (prefix)) 
		{
			item.SetData(string.Format("{0} {1}", title, content));
		}
		else
		{
			item.SetData (string.Format ("{0} {1} {2}", prefix , title, content));
		}
		return item;
	}

    /// <summary>
    /// Set-benefit variant. The whole benefit list is described by
    /// Utils.GetParliamentSuitGroupBenefitDesc, and the prefix is joined to that description with
    /// no space between them.
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string prefix, List<Benefits.BenefitValuePair> allBenefits)
    {
        _itemPool.Initialize(_benefitItemPrefab.gameObject, parent.gameObject);
        GameObject obj = _itemPool.AddChild(parent.gameObject);
        obj.SetActive(true);
        HeroBookBenefitItem item = obj.GetComponent<HeroBookBenefitItem>();
        _itemBenefitList.Add(item);
        var content = Utils.GetParliamentSuitGroupBenefitDesc(allBenefits);
        if (string.IsNullOrEmpty(prefix))
        {
            item.SetData(string.Format("{0}", content));
        }
        else
        {
            item.SetData(string.Format("{0}{1}", prefix, content));
        }
        return item;
    }

	/// <summary>
	/// Each row is deactivated and released to the pool before the list and the pool are cleared.
	/// </summary>
	private void ClearData()
	{
		for(int i = 0;i < _itemBenefitList.Count; ++i)
		{
			GameObject obj = _itemBenefitList[i].gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_itemBenefitList.Clear ();
		_itemPool.Clear ();
	}

#endregion
#endregion


#region Upgrade_Tween
	private void ShowStarUpgradeEffect()
	{
		if (_legendCardData == null) {
			return;
		}
		// Takes the star child whose index equals the card's Star value. That child's first child
		// is activated along with a sound.
		Transform starTransform = _parliamentHeroStar.transform.GetChild (_legendCardData.Star);
		if (starTransform) {
			Transform upgradeVfxTransform = starTransform.GetChild (0);
			if (upgradeVfxTransform) {
				AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_refine");
				NGUITools.SetActive (upgradeVfxTransform.gameObject, true);
			}
		}
	}

#endregion
#region LegendData_Update
	private void OnLegendCardDataUpdated(LegendCardData legendCardData)
	{
		// Any card update for the current player rebuilds this popup, not just updates to the card
		// on display.
		if (legendCardData.Uid == PlayerData.inst.uid)
		{
			UpdateUI ();
		}
	}
#endregion

#region EventHandler
	void AddEventHandler()
	{
		DBManager.inst.DB_LegendCard.onDataUpdate += OnLegendCardDataUpdated;
	}

	void RemoveEventHandler()
	{
		DBManager.inst.DB_LegendCard.onDataUpdate -= OnLegendCardDataUpdated;
	}
#endregion
}
