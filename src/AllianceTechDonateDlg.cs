/*
 * Popup that shows one alliance research's stats, donation progress and three donation slots, and
 * sends donate and research requests. OnShow stores the research id from its parameter and then
 * fills the static text. It then toggles visibility by cooldown and completion, binds the slot
 * items and sets the staged progress bar. researchId must be set first because every step looks it
 * up. While shown, the popup redraws every second and closes when the player leaves the alliance.
 * Donate and cooldown-clear responses feed the shared manager and trigger the same UpdateUI and
 * RefreshCallBackUI pair.
 */
using DB;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceTechDonateDlg : Popup
{
	/// <summary>
	/// Carries the research id. OnShow does nothing if it receives a parameter of another type.
	/// </summary>
	public class AllianceTechDonateParam : Popup.PopupParameter
	{
		public long researchId;
	}

	public UILabel allianceTechName;

	public UILabel allianceDesc;

	public UITexture icon;

	public UILabel allainceLev;

	public UILabel currentValue;

	public UILabel nextValue;

	public UILabel exp;

	public UILabel title;

	public UIProgressBar progressbar;

	public UILabel normalTip;

	public UILabel researchTip;

	public UIButton researchButton;

	public UILabel remainTime;

	public GameObject remainTimeContent;

	public GameObject donateContainer;

	public GameObject mark;

	public AllianceTechDonateItem[] donateItems;

	private long researchId;

	public UISprite[] progressBars;

	public UILabel rewardPlus;

	private Dictionary<int, Color> progressColors = new Dictionary<int, Color>();

	/// <summary>
	/// UpdateUI does nothing unless this is set. OnShow sets it before the first redraw, and OnHide
	/// clears it.
	/// </summary>
	private bool _isShow;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		_isShow = true;
		base.OnShow(orgParam);
		AllianceTechDonateParam param = orgParam as AllianceTechDonateParam;
		if (param != null)
		{
			Init();
			researchId = param.researchId;
			// Hides every stage sprite first, so that SetPreProgressBar later shows only the
			// stages up to the current one.
			for (int i = 0; i < progressBars.Length; i++)
			{
				UISprite stageSprite = progressBars[i];
				NGUITools.SetActive(stageSprite.gameObject, false);
			}
			// RefreshNormalUI fills the fixed labels and UpdateUI sets visibility.
			// RefreshCallBackUI binds the slots and finishes with the progress bar, so the bar's
			// value is set last.
			RefreshNormalUI();
			UpdateUI();
			RefreshCallBackUI();
			AddEventHandler();
		}
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		_isShow = false;
		base.OnHide(orgParam);
		Clear();
		RemoveEventHandler();
	}

	private void Init()
	{
	}

	/// <summary>
	/// Makes the current band's stage sprite the bar's foreground, then sets the fill. The fill is
	/// 0 for unlimited techs, full once the total is reached, and otherwise the fraction within the
	/// band.
	/// </summary>
	private void ResetProgressBarColorAndValue()
	{
		float currentProgressValue = 0f;
		int donateProgressIndex = GetDonateProgressIndex(out currentProgressValue);
		UISprite stageSprite = progressBars[donateProgressIndex];
		progressbar.value = 1f;
		progressbar.foregroundWidget = stageSprite;
		AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
		if (AllianceTechUtils.IsUnlimitedTech(techInfo))
		{
			progressbar.value = 0f;
		}
		else if (CurrentDonateIsFull())
		{
			progressbar.value = 1f;
		}
		else
		{
			progressbar.value = currentProgressValue;
		}
		// Earlier stages are shown too, so completed bands stay visible behind the current one.
		SetPreProgressBar(donateProgressIndex);
	}

	private void SetPreProgressBar(int index)
	{
		for (int i = 0; i <= index; i++)
		{
			UISprite stageSprite = progressBars[i];
			stageSprite.width = 1516;
			NGUITools.SetActive(stageSprite.gameObject, true);
		}
	}

	/// <summary>
	/// Treats Exp1 to Exp5 as rising thresholds and picks the first one above the donation.
	/// Example: with Exp1=100, Exp2=300 and donation 180, the result is index 1, fill
	/// (180-100)/(300-100)=0.4 and label "80/200". At or above Exp5 no branch runs, so the index
	/// stays 0, the fill 0 and the text empty. Also writes the exp label.
	/// </summary>
	private int GetDonateProgressIndex(out float currentProgressValue)
	{
		AllianceTechData allianceTechData = DBManager.inst.DB_AllianceTech.Get(researchId);
		AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
		int progressIndex = 0;
		// Missing tech data counts as zero donation.
		long donation = (allianceTechData == null) ? 0 : allianceTechData.donation;
		currentProgressValue = 0f;
		string expText = string.Empty;
		if (techInfo.Exp1 > donation)
		{
			progressIndex = 0;
			currentProgressValue = donation / (float)techInfo.Exp1;
			expText = donation + "/" + techInfo.Exp1;
		}
		else if (techInfo.Exp2 > donation)
		{
			progressIndex = 1;
			currentProgressValue = (donation - techInfo.Exp1) / (float)(techInfo.Exp2 - techInfo.Exp1);
			expText = donation - techInfo.Exp1 + "/" + (techInfo.Exp2 - techInfo.Exp1);
		}
		else if (techInfo.Exp3 > donation)
		{
			progressIndex = 2;
			currentProgressValue = (donation - techInfo.Exp2) / (float)(techInfo.Exp3 - techInfo.Exp2);
			expText = donation - techInfo.Exp2 + "/" + (techInfo.Exp3 - techInfo.Exp2);
		}
		else if (techInfo.Exp4 > donation)
		{
			progressIndex = 3;
			currentProgressValue = (donation - techInfo.Exp3) / (float)(techInfo.Exp4 - techInfo.Exp3);
			expText = donation - techInfo.Exp3 + "/" + (techInfo.Exp4 - techInfo.Exp3);
		}
		else if (techInfo.Exp5 > donation)
		{
			progressIndex = 4;
			currentProgressValue = (donation - techInfo.Exp4) / (float)(techInfo.Exp5 - techInfo.Exp4);
			expText = donation - techInfo.Exp4 + "/" + (techInfo.Exp5 - techInfo.Exp4);
		}
		if (AllianceTechUtils.IsUnlimitedTech(techInfo))
		{
			exp.text = "???/∞";
		}
		else
		{
			exp.text = expText;
		}
		return progressIndex;
	}

	/// <summary>
	/// The per-second tick ignores its argument and only redraws the cooldown state.
	/// </summary>
	private void UpdateUIBySecond(int time)
	{
		UpdateUI();
	}

	public void OnCloseHandler()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void RefreshNormalUI()
	{
		title.text = ScriptLocalization.Get("alliance_knowledge_donations_title", true);
		// Default used when the boost config is missing. Otherwise the config value is shown as a
		// percent, so 0.5 becomes "+50%".
		rewardPlus.text = "+50%";
		GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("alliance_donate_mark_boost");
		if (data != null)
		{
			rewardPlus.text = "+" + data.Value * 100.0 + "%";
		}
		AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
		allianceTechName.text = techInfo.LocName;
		allianceDesc.text = techInfo.LocDescription;
		BuilderFactory.Instance.HandyBuild(icon, techInfo.ImagePath, null, true, false, string.Empty);
		allainceLev.text = techInfo.Level.ToString();
		string benefitsOneDesc = Utils.GetBenefitsOneDesc(techInfo.Benefits);
		currentValue.text = benefitsOneDesc;
		// For this research type, the current and next columns show the level number instead of a
		// benefit description.
		if (techInfo.ResearchType == "alliance_temple_level_1")
		{
			currentValue.text = "[99ff00]" + techInfo.Level;
		}
		AllianceTechInfo nextAllianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetNextAllianceTechInfo(researchId);
		if (nextAllianceTechInfo != null)
		{
			nextValue.text = Utils.GetBenefitsOneDesc(nextAllianceTechInfo.Benefits);
			if (techInfo.ResearchType == "alliance_temple_level_1")
			{
				nextValue.text = "[99ff00]" + nextAllianceTechInfo.Level;
			}
		}
		else
		{
			NGUITools.SetActive(nextValue.gameObject, nextAllianceTechInfo == null);
		}
		// Unlimited techs hide the level row and both value rows.
		if (AllianceTechUtils.IsUnlimitedTech(techInfo))
		{
			NGUITools.SetActive(currentValue.transform.parent.gameObject, false);
			NGUITools.SetActive(nextValue.transform.parent.gameObject, false);
			NGUITools.SetActive(allainceLev.transform.parent.gameObject, false);
		}
	}

	private void UpdateUI()
	{
		if (_isShow)
		{
			if (PlayerData.inst.allianceData != null)
			{
				normalHide();
				// Text is rewritten only while cooldown remains. normalHide hides the row once it
				// runs out.
				long cooldownLeft = PlayerData.inst.allianceTechManager.codeDownTime - NetServerTime.inst.ServerTimestamp;
				if (cooldownLeft > 0)
				{
					remainTime.text = Utils.FormatTime(cooldownLeft, false, false, true);
				}
				// The colour follows canDonate, which reads a different timestamp from the
				// cooldown end shown above.
				remainTime.color = ((!PlayerData.inst.allianceTechManager.canDonate) ? new Color(1f, 0f, 0f) : new Color(0.7176471f, 0.38431373f, 0f));
			}
		}
	}

	/// <summary>
	/// With no slot data from the server, only the first item gets a slot built from config, and
	/// the other items get null, which shows them closed. Otherwise each slot goes to the item at
	/// the same index, and slots beyond the item array are skipped. Delegates are reassigned on
	/// every call, replacing earlier ones.
	/// </summary>
	private void RefreshCallBackUI()
	{
		AllianceTechDonateData.AllianceTechDonateStruct data = null;
		AllianceTechDonateData donateData = PlayerData.inst.allianceTechManager.GetDonateData(researchId);
		if (donateData == null)
		{
			data = CreateDonateItem();
			for (int i = 0; i < donateItems.Length; i++)
			{
				donateItems[i].SetData((i != 0) ? null : data);
				donateItems[i].OnDonateDelegater = DonateHandler;
				donateItems[i].OnRefreshHandler = OnRefreshHandler;
			}
		}
		else
		{
			for (int j = 0; j < donateData.datas.Count; j++)
			{
				AllianceTechDonateData.AllianceTechDonateStruct slotData = donateData.datas[j];
				if (donateItems.Length > j)
				{
					donateItems[j].SetData(slotData);
					donateItems[j].OnDonateDelegater = DonateHandler;
					donateItems[j].OnRefreshHandler = OnRefreshHandler;
				}
			}
		}
		ResetProgressBarColorAndValue();
	}

	/// <summary>
	/// Builds a slot from the research's tier config. Rewards are copied as they are, and the
	/// amount is chosen by the initial resource type. A type not listed below leaves count at 0.
	/// </summary>
	private AllianceTechDonateData.AllianceTechDonateStruct CreateDonateItem()
	{
		AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
		AllianceTechTier allianceTechTier = ConfigManager.inst.DB_AllianceTech.GetAllianceTechTier(techInfo.TierId);
		AllianceTechDonateData.AllianceTechDonateStruct allianceTechDonateStruct = new AllianceTechDonateData.AllianceTechDonateStruct();
		allianceTechDonateStruct.rewardFund = allianceTechTier.Reward_Fund_Value;
		allianceTechDonateStruct.rewardHonor = allianceTechTier.Reward_Honor_Value;
		allianceTechDonateStruct.rewardXp = allianceTechTier.Reward_EXP_Value;
		allianceTechDonateStruct.rewardDonation = allianceTechTier.Reward_Donation_Value;
		allianceTechDonateStruct.type = techInfo.InitResources;
		switch (allianceTechDonateStruct.type)
		{
		case "food":
			allianceTechDonateStruct.count = allianceTechTier.Donate_Food_Value;
			break;
		case "wood":
			allianceTechDonateStruct.count = allianceTechTier.Donate_Wood_Value;
			break;
		case "ore":
			allianceTechDonateStruct.count = allianceTechTier.Donate_Ore_Value;
			break;
		case "silver":
			allianceTechDonateStruct.count = allianceTechTier.Donate_Silver_Value;
			break;
		case "gold":
			allianceTechDonateStruct.count = allianceTechTier.Donate_Gold_Value;
			break;
		}
		return allianceTechDonateStruct;
	}

	private void Clear()
	{
		BuilderFactory.Instance.Release(icon);
	}

	private void AddEventHandler()
	{
		// Must be matched by RemoveEventHandler in OnHide, or ticks and leave events keep reaching
		// the hidden popup.
		Oscillator.Instance.secondEvent += UpdateUIBySecond;
		AllianceManager.Instance.onLeave += OnLeavelHandler;
	}

	private void OnAllianceDataChange(long allianceId)
	{
		if (allianceId == PlayerData.inst.allianceId)
		{
			UpdateUI();
			RefreshCallBackUI();
		}
	}

	private void OnLeavelHandler()
	{
		OnCloseHandler();
	}

	private void RemoveEventHandler()
	{
		// The timer singleton is checked for availability before unsubscribing from it.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= UpdateUIBySecond;
		}
		AllianceManager.Instance.onLeave -= OnLeavelHandler;
	}

	/// <summary>
	/// index is the slot position sent to the server. gold is non-zero only when the item buys
	/// missing resources, and is then sent as text. A city below the configured minimum level gets
	/// an error instead. While canDonate is false, nothing is sent.
	/// </summary>
	private void DonateHandler(int index, long gold)
	{
		GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("alliance_donate_min_level");
		if (data != null && PlayerData.inst.playerCityData.level < data.ValueInt)
		{
			Utils.ShowException(1300090);
		}
		else if (PlayerData.inst.allianceTechManager.canDonate)
		{
			Hashtable postData = new Hashtable();
			postData.Add("uid", PlayerData.inst.uid);
			postData.Add("research_id", researchId);
			postData.Add("index", index);
			if (gold > 0)
			{
				postData.Add("gold", gold.ToString());
			}
			RequestManager.inst.SendRequest("AllianceTech:donate", postData, DonateCallBack);
		}
	}

	private void OnRefreshHandler()
	{
		UpdateUI();
		RefreshCallBackUI();
	}

	/// <summary>
	/// On success, the response updates the tech database and the manager's cooldowns and slots
	/// before the redraw, so the bar and slots show the new state.
	/// </summary>
	private void DonateCallBack(bool success, object result)
	{
		if (success)
		{
			DBManager.inst.DB_AllianceTech.UpdateDatas(result, NetServerTime.inst.ServerTimestamp);
			PlayerData.inst.allianceTechManager.Update(result);
			UpdateUI();
			RefreshCallBackUI();
		}
	}

	/// <summary>
	/// Research is requested only when no research is running and the donation total has been
	/// reached. In both other cases the popup closes and shows a toast.
	/// </summary>
	public void Research()
	{
		if (DBManager.inst.DB_AllianceTech.researchingId > 0)
		{
			OnCloseHandler();
			UIManager.inst.toast.Show(ScriptLocalization.Get("toast_alliance_tech_already_researching", true), null, 3f);
		}
		else if (!CurrentDonateIsFull())
		{
			UIManager.inst.toast.Show(ScriptLocalization.Get("toast_alliance_tech_already_researching", true), null, 3f);
			OnCloseHandler();
		}
		else
		{
			Hashtable postData = new Hashtable();
			postData.Add("uid", PlayerData.inst.uid);
			postData.Add("research_id", researchId);
			RequestManager.inst.SendRequest("AllianceTech:research", postData, OnResearchCallBack);
		}
	}

	private void OnResearchCallBack(bool success, object result)
	{
		if (success)
		{
			OnCloseHandler();
		}
	}

	/// <summary>
	/// The mark shows when this research is the alliance's marked tech. The cooldown row shows
	/// while cooldown remains, and donation slots show until the total is reached, or always for
	/// unlimited techs. When the total is reached, players with title 4 or higher see the research
	/// button if nothing is being researched, and other players see the normal tip.
	/// </summary>
	private void normalHide()
	{
		AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
		NGUITools.SetActive(mark.gameObject, PlayerData.inst.allianceData.techMark == researchId);
		long cooldownLeft = PlayerData.inst.allianceTechManager.codeDownTime - NetServerTime.inst.ServerTimestamp;
		bool isResearching = DBManager.inst.DB_AllianceTech.researchingId > 0;
		NGUITools.SetActive(remainTimeContent, cooldownLeft > 0);
		NGUITools.SetActive(donateContainer, !CurrentDonateIsFull() || AllianceTechUtils.IsUnlimitedTech(techInfo));
		NGUITools.SetActive(researchTip.gameObject, isResearching && IsR4Member());
		if (AllianceTechUtils.IsUnlimitedTech(techInfo))
		{
			progressbar.value = 0f;
			exp.text = "???/∞";
			NGUITools.SetActive(researchButton.gameObject, false);
			NGUITools.SetActive(normalTip.gameObject, false);
			NGUITools.SetActive(researchTip.gameObject, false);
		}
		else if (CurrentDonateIsFull())
		{
			NGUITools.SetActive(normalTip.gameObject, !IsR4Member());
			NGUITools.SetActive(researchButton.gameObject, IsR4Member() && !isResearching);
			NGUITools.SetActive(remainTimeContent, false);
			progressbar.value = 1f;
		}
		else
		{
			NGUITools.SetActive(researchButton.gameObject, false);
			NGUITools.SetActive(normalTip.gameObject, false);
			NGUITools.SetActive(researchTip.gameObject, false);
		}
	}

	/// <summary>
	/// Missing tech data counts as not full. Otherwise the donation is compared with the config
	/// TotalExp.
	/// </summary>
	private bool CurrentDonateIsFull()
	{
		AllianceTechData allianceTechData = DBManager.inst.DB_AllianceTech.Get(researchId);
		if (allianceTechData == null)
		{
			return false;
		}
		AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
		return allianceTechData.donation >= techInfo.TotalExp;
	}

	/// <summary>
	/// Falls back to title 1 when the player is not in the member list, so that player counts as
	/// below 4.
	/// </summary>
	private bool IsR4Member()
	{
		long memberTitle = 1L;
		AllianceMemberData allianceMemberData = PlayerData.inst.allianceData.members.Get(PlayerData.inst.userData.uid);
		if (allianceMemberData != null)
		{
			memberTitle = allianceMemberData.title;
		}
		return memberTitle >= 4;
	}
}
