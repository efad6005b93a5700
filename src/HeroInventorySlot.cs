/*
 * Fills one slot of a hero list in one of two modes. With a LegendCardData the hero is owned and
 * the slot shows level, title and stars. Without one it shows fragment progress toward a summon.
 * Both SetData overloads store their input and then call UpdateUI, which picks the mode from
 * IsHeroCard and derives the red point, summon button and highlight from the fragment counts in
 * the hero config. A successful summon reloads the player's new card into the slot and opens the
 * draw dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class HeroInventorySlot : MonoBehaviour
{
    [SerializeField]
    private ParliamentHeroItem _parliamentHeroItem;

    [SerializeField]
    private GameObject _redPointNode;

    [SerializeField]
    private UIButton _summonButton;

    [SerializeField]
    private UILabel _heroNameText;

    [SerializeField]
    private UIProgressBar _progressBar;

    [SerializeField]
    private UILabel _progressText;

    [SerializeField]
    private UILabel _heroLevelText;

    [SerializeField]
    private UILabel _heroTitleText;

    [SerializeField]
    private GameObject _heroTitleNode;

    [SerializeField]
    private UISprite _heroFrameSprite;

    [SerializeField]
    private UISprite _heroCanSummonSprite;

    [SerializeField]
    private ParliamentHeroStar _parliamentHeroStar;

	/// <summary>
	/// When null, the slot is in fragment mode. SetData(ParliamentHeroInfo) leaves this field as it
	/// was.
	/// </summary>
	private LegendCardData _legendCardData;

	/// <summary>
	/// Hero config row. It supplies the name, quality color, fragment count and quality-based
	/// requirements in both modes.
	/// </summary>
	private ParliamentHeroInfo _parliamentHeroInfo;

    protected bool IsHeroCard
	{
		get{ return _legendCardData != null; }
	}

    /// <summary>
    /// For an owned hero, the red point shows only when all the star-upgrade checks pass: enough
    /// fragments, stars not full, a star config row exists, and the level meets nextNeedLevel. For
    /// an unowned hero it shows when fragments reach the summon requirement, for example 120
    /// fragments against 100 needed.
    /// </summary>
    protected bool RedPointShow
	{
		get
		{
			long currentFragments = GetCurrentFragments ();
			int fragmentsCount = GetSummonFragmentsCount ();
			if (IsHeroCard) 
			{
                var heroStar = ConfigManager.inst.DB_ParliamentHeroStar.Get(HeroCardUtils.GetCurrentStars(_legendCardData.LegendId).ToString());
                return currentFragments >= GetNextStarFragments() && !HeroCardUtils.IsHeroStarFull(_legendCardData.LegendId) && heroStar != null && heroStar.nextNeedLevel <= _legendCardData.Level;
			}
			else
			{
				return currentFragments >= fragmentsCount;
			}
		}
	}

    /// <summary>
    /// Uses the same condition that shows the summon button and highlight in UpdateUI.
    /// </summary>
    public bool HeroSummonable
    {
        get
        {
            long currentFragments = GetCurrentFragments();
            int fragmentsCount = GetSummonFragmentsCount();
            return IsHeroCard == false && currentFragments >= fragmentsCount;
        }
    }

	public void SetData(LegendCardData legendCardData)
	{
		_legendCardData = legendCardData;
		// A null card leaves _parliamentHeroInfo unchanged, so the slot keeps showing the previous
		// hero's config.
		if (_legendCardData != null) 
		{
			_parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get (_legendCardData.LegendId);
		}
		UpdateUI ();
    }

    public void SetData(ParliamentHeroInfo parliamentHeroInfo)
    {
        _parliamentHeroInfo = parliamentHeroInfo;
        UpdateUI();
    }

    /// <summary>
    /// Applies only when the slot already shows a card with the same LegendId. Slots in fragment
    /// mode ignore it.
    /// </summary>
    public void RefreshUI(LegendCardData legendCardData)
    {
        if (_legendCardData != null && _legendCardData.LegendId == legendCardData.LegendId)
        {
            SetData(legendCardData);
        }
    }

    public void OnSummonButtonClicked()
    {
        if (_parliamentHeroInfo == null)
        {
            return;
        }

        Hashtable postData = new Hashtable();
        postData.Add("legend_id", _parliamentHeroInfo.internalId);
        MessageHub.inst.GetPortByAction("Legend:chipSummon").SendRequest(postData, delegate (bool ret, object data)
        {
            if (ret)
            {
                // Fetches the player's card for this hero, which switches the slot into card mode
                // before the dialog opens.
                SetData(DBManager.inst.DB_LegendCard.Get(PlayerData.inst.uid, _parliamentHeroInfo.internalId));
                ShowHeroSummonEffect();
            }
        }, true);
    }

	public void OnHeroCardClicked()
	{
		if (IsHeroCard) 
		{
			UIManager.inst.OpenPopup ("HeroCard/HeroInventoryInfoPopup", new HeroInventoryInfoPopup.Parameter {
				legendCardData = _legendCardData 
			});
		} 
		else if (_parliamentHeroInfo != null)
		{
			UIManager.inst.OpenPopup ("ParliamentHero/HeroFragmentDetailPopup", new HeroFragmentDetailPopup.Parameter {
				UserId = PlayerData.inst.uid,
				HeroTemplateId = _parliamentHeroInfo.internalId 
			});
		}
	}

    #region Update UI

	private void UpdateUI()
	{
		if (IsHeroCard)
		{
			ShowHeroDetail ();
		}
		else
		{
			ShowFragmentDetail ();
		}
        _heroNameText.text = GetName();
		if (_parliamentHeroInfo != null) 
		{
			_heroNameText.color = _parliamentHeroInfo.QualityColor;
		}

		// Summon button and highlight share one rule: the hero is unowned and fragments meet the
		// summon requirement.
		long currentFragments = GetCurrentFragments ();
		int fragmentsCount = GetSummonFragmentsCount ();
		NGUITools.SetActive(_redPointNode,RedPointShow);
        NGUITools.SetActive(_summonButton.gameObject, !IsHeroCard && currentFragments >= fragmentsCount);

        CheckStarsStatus();
		CheckSummonStatus(!IsHeroCard && currentFragments >= fragmentsCount);
	}

	private void CheckSummonStatus(bool showHighlight)
	{
		NGUITools.SetActive (_heroCanSummonSprite.gameObject, showHighlight);
	}

	private void ShowHeroDetail()
	{
		_parliamentHeroItem.SetData (_legendCardData, true);
        if (_parliamentHeroInfo != null)
        {
            _parliamentHeroItem.SetGrey(_parliamentHeroInfo.quality, false);
		}
		_heroLevelText.text = GetHeroLevelDescription ();
		_heroTitleText.text = GetHeroTitle ();

		NGUITools.SetActive (_progressBar.gameObject, false);
		NGUITools.SetActive (_heroTitleNode, true);
	}

	private void ShowFragmentDetail()
	{
		_parliamentHeroItem.SetData (_parliamentHeroInfo, false, false);
		long currentFragments = GetCurrentFragments ();
		int fragmentsCount = GetSummonFragmentsCount ();
        // The cast to float avoids integer division. For example, 30 of 50 gives 0.6.
        _progressBar.value = currentFragments / (float)fragmentsCount;
       _progressText.text = string.Format("{0}/{1}", currentFragments, fragmentsCount);

		NGUITools.SetActive (_progressBar.gameObject, true);
		NGUITools.SetActive (_heroTitleNode, false);
	}

	private void CheckStarsStatus()
	{
		if(_parliamentHeroInfo != null)
		{
			_parliamentHeroStar.SetData (_parliamentHeroInfo, _legendCardData, false);
			_heroFrameSprite.color = _parliamentHeroInfo.QualityColor;
		}
	}

    private void ShowHeroSummonEffect()
	{
		if (_parliamentHeroInfo != null) 
		{
			HeroRecruitLuckyDrawDialog.Parameter param = new HeroRecruitLuckyDrawDialog.Parameter ();
			HeroRecruitPayloadData payloadData = new HeroRecruitPayloadData ();
			// The payload describes a single hero of this id, so the dialog shows that hero as the
			// drawn result.
			payloadData.Decode (Utils.Hash (new object[]{
				"type", "hero", 
				"hero_id", _parliamentHeroInfo.internalId, 
				"num", 1
			}));
			param.heroPayload = payloadData;
            param.showButton = false;
			param.heroRecruitData = new HeroRecruitDataGold ();
			param.needToast = false;
			UIManager.inst.OpenDlg ("HeroCard/HeroRecruitLuckyDrawDialog", param, true, true, true);
        }
    }

    #endregion

    #region Util

    private int GetMaxStars()
	{
		return HeroCardUtils.GetHeroMaxStars ( IsHeroCard ? _legendCardData.LegendId : _parliamentHeroInfo.internalId);
	}

	/// <summary>
	/// An unowned hero reports the initial star count for its quality. If no quality row is found,
	/// it falls back to 1.
	/// </summary>
	private long GetCurrentStars()
	{
		if (IsHeroCard) 
		{
			return HeroCardUtils.GetCurrentStars (_legendCardData.LegendId);
		}
		else if (_parliamentHeroInfo != null) 
		{			
			ParliamentHeroQualityInfo info = ConfigManager.inst.DB_ParliamentHeroQuality.Get(_parliamentHeroInfo.quality.ToString());
			if(info != null)
			{
				return info.initialStar;
			}
		}

		return 1;
	}

	private long GetCurrentFragments()
	{
		if (_parliamentHeroInfo != null) 
		{
			return _parliamentHeroInfo.ChipCount;
		}

		return 0;
	}

	private int GetSummonFragmentsCount()
	{
		if (_parliamentHeroInfo != null) 
		{
			ParliamentHeroQualityInfo info = ConfigManager.inst.DB_ParliamentHeroQuality.Get(_parliamentHeroInfo.quality.ToString());
			if(info != null)
			{
				return info.summonChipsReq;
			}
		}
		return 0;
	}

	private int GetNextStarFragments()
	{
        // Star config rows are keyed by the current star count as a string, just as in the info
        // popup.
        var info = ConfigManager.inst.DB_ParliamentHeroStar.Get(GetCurrentStars().ToString());
		if(info != null)
		{
			return  info.nextStarChipReq;
		}
		return 0;
	}

	private string GetName()
	{
		if (_parliamentHeroInfo != null) 
		{
			return _parliamentHeroInfo.Name;
		}
		return string.Empty;
	}

	private long GetHeroLevel()
	{
		if (IsHeroCard) 
		{
			return _legendCardData.Level;
		}
		// Unowned heroes are displayed as level 1.
		return 1;
	}

	private string GetHeroLevelDescription()
	{
		return ScriptLocalization.GetWithPara("id_lv_num", new Dictionary<string, string>{
			{ "0", GetHeroLevel().ToString() }
		}, true); 
	}

	private string GetHeroTitle()
	{
		if (IsHeroCard) 
		{
			return HeroCardUtils.GetHeroTitle (_legendCardData.LegendId);
		} 
		return string.Empty;
	}
	#endregion
}
