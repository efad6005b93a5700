/*
 * The main page for the player's own alliance: name, level and experience, power, members, leader,
 * announcement and badge counts for gifts, help, war, tech and Valhalla. ShowPage blanks every
 * field, requests the alliance's details and, in the response, runs the caller's callback, fills
 * the page and subscribes to the data events that refresh it; HidePage removes those
 * subscriptions. InternalUpdatePage reads everything from local tables and managers, while
 * UpdatePage wraps it and swallows any exception. The newsfeed panel and the right panel are shown
 * in turn, never together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using System;
using UI;

public class AllianceOverviewPage : MonoBehaviour
{
	public AllianceSymbol m_AllianceSymbol;
	public UILabel m_AllianceName;
	public UILabel m_AllianceLanguage;
	public UILabel m_AllianceLevel;
	public UILabel m_AllianceExpLabel;
	public UISlider m_AllianceExpSlider;
	public UILabel m_MemberCount;
	public UILabel m_Power;
	public UILabel m_HighlordName;
	public UILabel m_GiftLevel;
	public GameObject m_GiftBadge;
	public UILabel m_GiftLabel;
	public GameObject m_HelpBadge;
	public UILabel m_HelpLabel;
	public GameObject m_WarBadge;
	public UILabel m_WarLabel;
	public GameObject m_TechBadge;
	public UILabel m_TechLabel;
	public GameObject m_ValhallaBadge;
	public UILabel m_ValhallaLabel;
	public UILabel m_ValhallaTitleLabel;
	public UILabel m_valhallaTitleLabel;
	public UILabel m_GoodsTradeLabel;
	public AllianceNewsfeed m_Newsfeed;
	public GameObject m_RightPanel;

	public UILabel m_AllianceNoticeLabel;

	public UIScrollView m_scrollView;

	public UIButton m_ChangeAnnouncementBtn;

	public RedDotTipItem _allianceChestTip;
	public GameObject _rootAllianceChestEffect;
	public GameObject _rootAllianceChestButton;

	/// <summary>
	/// The early return on an already active page keeps the response handlers from being subscribed
	/// twice. Inside the response, callback runs before UpdatePage; if either throws, the empty
	/// catch skips every subscription after that point.
	/// </summary>
	public void ShowPage(System.Action callback)
	{
		if(gameObject.activeSelf)
			return;
		
		gameObject.SetActive(true);
		UpdatePageWithDefault();
        
		m_Newsfeed.Hide();
		m_RightPanel.SetActive(true);
		
		Hashtable postData = new Hashtable();
		postData["alliance_id"] = PlayerData.inst.allianceId;
		MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(postData, (ret, data) => {
            try
            {
				callback();
				UpdatePage();
				
				AllianceManager.Instance.onHelpChanged += OnHelpChanged;
				DBManager.inst.DB_AllianceTech.onDataChanged += OnTechDataChanged;
			    DBManager.inst.DB_AllianceTech.onDataRemoved += OnTechDataChanged;
			    DBManager.inst.DB_AllianceSacrifice.OnDataChanged += OnSacrificeUpdated;

				AllianceTreasuryCountManager.Instance.OnTreasuryCountChanged += OnTreasuryCountChanged;
				DBManager.inst.DB_UserTreasureChest.onDataChanged += OnUserTreasureChestDataChanged;

				AllianceUtilities.OnAllianceDevoteRewardTipsUpdate += OnDevoteRewardTipsUpdate;
            }
            catch
            {
            }
		}, true);

		// The chest badge is set at once from local counts instead of waiting for the server
		// response.
		UpdateAllianceChestTipCount ();
	}

	/// <summary>
	/// When the effect is turned off, the scale is reset to one because a disabled Animator leaves
	/// the button at whatever scale its animation last set.
	/// </summary>
	protected void SetAllianceChestEffectEnabled(bool effectEnabled)
	{
		_rootAllianceChestEffect.SetActive(effectEnabled);
		
		var animator = _rootAllianceChestButton.GetComponent<Animator>();
		if (animator)
			animator.enabled = effectEnabled;
		
		if(!effectEnabled)
			_rootAllianceChestButton.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// For example, 2 unopened alliance chests plus 1 sendable user chest give a badge of 3 and
	/// turn the effect on; a total of 0 turns it off.
	/// </summary>
	protected void UpdateAllianceChestTipCount()
	{
        try
        {
            // 联盟宝箱
            int chestCount = AllianceTreasuryCountManager.Instance.UnOpenedChestCount
                             + DBManager.inst.DB_UserTreasureChest.GetAllCanSendUserChest(PlayerData.inst.uid);
            _allianceChestTip.SetTipCount(chestCount);

            SetAllianceChestEffectEnabled(chestCount > 0);
        }
        catch
        {
        }
	}

	void OnSacrificeUpdated(AllianceSacrificeData data)
	{
		UpdateSacrificeTip();
	}

	/// <summary>
	/// Only the sacrifice count is used here, while InternalUpdatePage adds the celebration count;
	/// after a sacrifice event the badge therefore shows sacrifice entries alone until the next
	/// full update.
	/// </summary>
	void UpdateSacrificeTip()
	{
		if (DBManager.inst.DB_AllianceSacrifice.SacrificeCount > 0)
		{
			m_ValhallaBadge.SetActive(true);
			m_ValhallaLabel.text = DBManager.inst.DB_AllianceSacrifice.SacrificeCount.ToString();
		}
		else
		{
			m_ValhallaBadge.SetActive(false);
        }
	}

	protected void OnTreasuryCountChanged(int unopenedChestCount)
	{
		UpdateAllianceChestTipCount();
	}
	
	protected void OnUserTreasureChestDataChanged(UserTreasureChestData data)
	{
		UpdateAllianceChestTipCount();
	}

	/// <summary>
	/// Mirrors the subscriptions made in ShowPage; in C#, removing a handler that was never added
	/// has no effect, so this works even if the response never arrived.
	/// </summary>
	public void HidePage ()
	{
        AllianceManager.Instance.onHelpChanged -= OnHelpChanged;
		DBManager.inst.DB_AllianceTech.onDataChanged -= OnTechDataChanged;
		DBManager.inst.DB_AllianceTech.onDataRemoved -= OnTechDataChanged;
		DBManager.inst.DB_AllianceSacrifice.OnDataChanged -= OnSacrificeUpdated;

		AllianceTreasuryCountManager.Instance.OnTreasuryCountChanged -= OnTreasuryCountChanged;
		DBManager.inst.DB_UserTreasureChest.onDataChanged -= OnUserTreasureChestDataChanged;

		AllianceUtilities.OnAllianceDevoteRewardTipsUpdate -= OnDevoteRewardTipsUpdate;
		
		gameObject.SetActive(false);
		m_Newsfeed.Hide();
		m_RightPanel.SetActive(true);
	}
	
	void OnHelpChanged()
	{
		UpdatePage();
	}
	
	void OnTechDataChanged(long techId)
	{
		UpdatePage();
	}

	void OnDevoteRewardTipsUpdate()
	{
		UpdatePage();
	}
	
	/// <summary>
	/// Clears everything InternalUpdatePage sets, so values from an earlier show are not visible
	/// while the request is pending.
	/// </summary>
	private void UpdatePageWithDefault()
	{
		m_AllianceSymbol.gameObject.SetActive(false);
		m_AllianceName.text = string.Empty;
		m_AllianceLanguage.text = string.Empty;

		m_AllianceLevel.text = string.Empty;
		m_Power.text = string.Empty;
		m_MemberCount.text = string.Empty;
		m_GiftLevel.text = string.Empty;
		m_AllianceExpLabel.text = string.Empty;
		m_AllianceExpSlider.value = 0;

		m_GiftBadge.SetActive(false);
		m_HighlordName.text = string.Empty;

		m_HelpBadge.SetActive(false);
		m_WarBadge.SetActive(false);
		m_WarLabel.text = string.Empty;
		m_TechBadge.SetActive(false);
		m_TechLabel.text = string.Empty;

		m_AllianceNoticeLabel.text = string.Empty;

		m_ChangeAnnouncementBtn.enabled = true;

		m_ValhallaBadge.SetActive(false);
		m_ValhallaLabel.text = string.Empty;
	}

	void InternalUpdatePage()
	{
		// If the alliance is not in the local table, only a warning is logged and the defaults
		// stay on screen.
		DB.AllianceData allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        if (allianceData != null)
        {
			m_AllianceSymbol.gameObject.SetActive(true);
            m_AllianceSymbol.SetSymbols(allianceData.allianceSymbolCode);
            m_AllianceName.text = $"[{allianceData.allianceAcronym}] {allianceData.allianceName}";
            m_AllianceLanguage.text = Language.Instance.GetLanguageName(allianceData.language);

			m_AllianceLevel.text = allianceData.allianceLevel.ToString();
            m_Power.text = Utils.FormatThousands(allianceData.power.ToString());
            m_MemberCount.text = $"{allianceData.memberCount}/{allianceData.memberMax}";
            int giftLevel = ConfigManager.inst.DB_Gift_Level.GetLevelByPoints((int)allianceData.giftPoints);
            m_GiftLevel.text = giftLevel.ToString();

			// Progress is measured within the current level, for example level 3 needing 1000,
			// level 4 needing 2500 and xp 1600 give a label of 600 over 1500, formatted with
			// Utils.FormatThousands, and a slider value of 0.4.
			int currentLevelExp = ConfigManager.inst.DB_Alliance_Level.GetDataByLevel(allianceData.allianceLevel).Experience;
			if (ConfigManager.inst.DB_Alliance_Level.MaxLevel > allianceData.allianceLevel)
			{
				int suffixLevelExp = ConfigManager.inst.DB_Alliance_Level.GetDataByLevel(allianceData.allianceLevel + 1).Experience;
				int expDelta = suffixLevelExp - currentLevelExp;
				long userExpDelta = allianceData.xp - currentLevelExp;

				m_AllianceExpLabel.text = string.Format("{0} / {1}", Utils.FormatThousands(userExpDelta.ToString()), Utils.FormatThousands(expDelta.ToString()));
				m_AllianceExpSlider.value = userExpDelta / ((float)expDelta);
			}
			else
			{
				// At the maximum level there is no next threshold, so a localized text is shown
				// and the bar is full.
				m_AllianceExpLabel.text = I2.Loc.ScriptLocalization.Get("dragon_max_level");
				m_AllianceExpSlider.value = 1;
			}

			// Gift quote
			List<AllianceGiftData> quoreList = DBManager.inst.DB_AllianceGift.Values;
			// The gift badge counts every entry in the local gift table.
			var giftCount =  quoreList.Count;
			m_GiftBadge.SetActive(giftCount > 0);
			m_GiftLabel.text = giftCount.ToString();

			// leader
			long leaderUid = allianceData.creatorId;
			// The leader shown is the alliance creator; if that user is not cached, a warning is
			// logged and the previous name stays.
			UserData ud = DBManager.inst.DB_User.Get(leaderUid);
			if(null !=ud)
			{
				m_HighlordName.text = ud.userName;
			}
			else
			{
				D.warn("Bad user data.");
			}

			// help
			int helpCount = allianceData.helps.GetValidHelpCount();
			
			m_HelpBadge.SetActive(helpCount > 0);
			m_HelpLabel.text = helpCount.ToString();

			int sacrificeCount = DBManager.inst.DB_AllianceSacrifice.SacrificeCount;
			int celebrationCount = ValhallaPayload.Instance.GetAllianceCelebrationCollectableCount();
			// The Valhalla badge adds collectable celebrations to sacrifice entries, for example 2
			// and 1 show 3.
			int valhallaCount = sacrificeCount + celebrationCount;
			m_ValhallaBadge.SetActive(valhallaCount > 0);
			m_ValhallaLabel.text = valhallaCount.ToString();
			m_ValhallaTitleLabel.text = I2.Loc.ScriptLocalization.Get("alliance_hero_hall_title");
			m_valhallaTitleLabel.text = I2.Loc.ScriptLocalization.Get("alliance_hero_hall_store_title");

			m_GoodsTradeLabel.text = Utils.XLAT("marketplace_item_trade_uppercase_title");

			// war
			int war = GameEngine.Instance.marchSystem.allianceWarCount;
			m_WarBadge.SetActive(war > 0);
			m_WarLabel.text = war.ToString();

			m_AllianceNoticeLabel.text = allianceData.announcement;

			m_scrollView.ResetPosition();

			// Only members whose title ranks at Duke or above can edit the announcement; the
			// lookup uses the player's own uid in the member list.
			m_ChangeAnnouncementBtn.enabled = (allianceData.members.Get(PlayerData.inst.uid).title >= AllianceTitle.Duke);

			// Can reach at most 2: one for an R4 member when a research is ready and none is
			// running, and one when a devote reward is available.
			int techReady = 0;
			
			if (PlayerData.inst.isAllianceR4Member)
			{
				// Get the first available if it is not researching
				if(DBManager.inst.DB_AllianceTech.readyResearchId != 0 &&DBManager.inst.DB_AllianceTech.researchingId == 0)
					++techReady;
            }

			// Add the tip for available devote reward
			if(AllianceUtilities.IsDevoteRewardAvailable)
				++techReady;

			if (techReady > 0) 
			{
				m_TechBadge.SetActive (true);
				m_TechLabel.text = techReady.ToString ();
			} 
			else 
			{
				m_TechBadge.SetActive (false);
				m_TechLabel.text = string.Empty;
			}
        }
        else
        {
            D.warn("Bad alliance data.");
        }
	}

	/// <summary>
	/// Any exception is swallowed, so a failure partway leaves the fields set before it updated and
	/// the later ones unchanged.
	/// </summary>
	public void UpdatePage()
	{
        try
        {
			InternalUpdatePage();
        }
        catch
        {
        }
	}

	/// <summary>
	/// Shows the newsfeed in place of the right panel.
	/// </summary>
	public void OnExpandNewsfeed()
	{
		m_Newsfeed.Show();
		m_RightPanel.SetActive(false);
}

	/// <summary>
	/// Restores the right panel and refreshes it by calling InternalUpdatePage directly, without
	/// the exception guard that UpdatePage adds.
	/// </summary>
	public void OnCollapseNewsfeed()
	{
		m_Newsfeed.Hide();
		m_RightPanel.SetActive(true);
		InternalUpdatePage();
	}

	public void OnChangeAnnoucementBtnClicked()
	{
		// Passing UpdatePage as the callback lets the page reload the announcement after the popup
		// changes it.
		UIManager.inst.OpenPopup("Alliance/AllianceChangePublicMessagePopup", new AllianceChangePublicMessagePopup.Parameter(){publicMessageChangeCallBack = UpdatePage});
	}
}
