/*
 * Shows the local player's profile: name, alliance, kingdom, motto, power, kills, hero experience
 * and stamina bars, portrait, alliance symbol, achievement badge, lord title count, artifacts,
 * equipment switch slots, and a kingdom title or nominate button. On the first show it requests
 * the player's achievements and lets the reply run the first full refresh. Later shows refresh at
 * once. While shown, a per-second tick re-runs UpdateSlider to keep the stamina countdown current,
 * and a hero-data listener refreshes the equipment switch slots. OnHide clears the time-limited
 * artifact slot and removes both subscriptions, balancing what OnShow added. Most button handlers
 * open another dialog or popup, some only after a request succeeds.
 */
using UnityEngine;
using System.Collections;
using UI;
using DB;
using I2.Loc;

/// <summary>
///   玩家个人信息
/// </summary>
public class PlayerProfileDlg : UI.Dialog
{
    /// <summary>
    /// The player's portrait id is appended to this path in UpdateImage.
    /// </summary>
    public const string IMAGE_PREFIX = "Texture/Hero/player_portrait_";

    public UILabel title;
    public PlayerProfileInfo info;
    public PlayerProfileSlider expSlider;
    public PlayerProfileSlider vitSlider;
    public AllianceSymbol mAllianceSymbol;
    public UITexture image;

    public UISprite newHeroProfileTipNode;

    public UISprite titleSprite;
    public UITexture titleTexture;
    public UILabel titleText;
    public UILabel lordTitleUnlockedCount;
    public UIButton nominateButton;

    public UILabel btnLabel1;
    public UILabel btnLabel2;
    /// <summary>
    /// 成就提示
    /// </summary>
    public GameObject achievementTip;
    /// <summary>
    /// 成就数量
    /// </summary>
    public UILabel achievementCount;
    
    public GameObject kingdomHistoryBt;

    public UILabel recoverTimeLabel;

    /// <summary>
    /// Set on the first OnShow and never reset, so one dialog instance sends the achievement
    /// request only once.
    /// </summary>
    private bool isInitAchievenment = false;
    /// <summary>
    /// Set in OnDestroy and checked in OnGetAchievementCallBack, so a reply that arrives after
    /// destruction changes nothing.
    /// </summary>
    private bool _isDestroy = false;
    //是否开启ios充值兑换换系统
    private bool _iOSExchangeSwitch = false;
    
    #region 动态添加的时候  用脚本查找然后动态赋值
    /// <summary>
    /// UpdateArtifactStatus refreshes every element and the time-limited slot without a null check,
    /// so both must be assigned.
    /// </summary>
    public ArtifactSlot[] allArtifactSlot;
    public ArtifactTimeLimitedSlot artifactTimeLimitedSlot;

    /// <summary>
    /// The slot at array index i stands for equipment switch number i + 1.
    /// </summary>
    public EquipmentSwitchSlot[] equipmentSwitchSlots;
    
    /// <summary>
    /// Repositioned at the end of each UpdateUI because refreshes can show or hide buttons such as
    /// the kingdom history one.
    /// </summary>
    public UIGrid buttonContainer;
    #endregion

    void OnDestroy()
    {
        _isDestroy = true;
    }
    
    public override void OnCreate(UIControler.UIParameter param)
    {
        // Only the boost label is set here, since its text does not depend on player data.
        InitUI();
    }

    public override void OnOpen(UIControler.UIParameter param)
    {

    }

    public override void OnShow(UIControler.UIParameter param)
    {
        base.OnShow(param);
        if (!isInitAchievenment)
        {
            isInitAchievenment = true;
            // The achievement request is sent only on the first show; its callback, while the
            // dialog is shown, runs the first UpdateUI and subscribes OnSecond, so the per-second
            // refresh starts only after the reply arrives.
            RequestManager.inst.SendRequest("Player:loadUserAchievement", Utils.Hash(
                "uid", PlayerData.inst.uid
            ), OnGetAchievementCallBack, true);
        }
        else
        {
            this.UpdateUI();
            // Subscribed on every later show; OnHide's RemoveEventHandler unsubscribes, so one
            // subscription exists per visible period.
            Oscillator.Instance.secondEvent += OnSecond;
        }

        LordTitlePayload.Instance.GetLordTitles((bool ret, object data) =>
        {
            // The this != null test uses Unity's overloaded equality, which reports a destroyed
            // dialog as null, so a late reply does not touch destroyed widgets.
            if (ret && this != null)
            {
                this.UpdateLordTitleStatus();
            }
        }, false);
        // Added on every show and removed in OnHide through ClearData, keeping the hero-data
        // subscription balanced.
        AddEventHandler();
    }

    public override void OnHide(UIControler.UIParameter param)
    {
        base.OnHide(param);
        ClearData();
    }

    public void OnBackBtnClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.CloseDlg();
    }

    public void OnMoreInfoClick()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter(){uid=PlayerData.inst.uid});
    }

    public void OnSkillBtnClick()
    {
        UIManager.inst.OpenDlg("Talent/TalentTreeDlg");
    }

    public void OnBoostBtnClick()
    {
        Utils.PopUpCommingSoon();
    }

    public void OnViewKingdomHistory()
    {
        UIManager.inst.OpenDlg("KingdomHistoryDlg");
    }
    
    public void OnChangeMottoBtnClick()
    {
        // The popup calls UpdateHeroInfo when it closes, so the new motto appears without a full
        // UpdateUI.
        UIManager.inst.OpenPopup("PlayerProfileChangeMottoPopup", new PlayerProfileChangeMottoPopup.Parameter() { closeCallBack = UpdateHeroInfo });
    }
    
    public void OnChangePortraitClick()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileChangePortraitDlg");
    }

    public void OnRenameBtnClick()
    {
        var parameter = new PlayerProfileRenamePopup.Parameter();
        parameter.closeCallBack = OnRenamePopupClose;
        UIManager.inst.OpenPopup("PlayerProfileRenamePopup", parameter);
    }

    public void OnNominateBtnClick()
    {
        var userData = PlayerData.inst.userData;
        if (userData != null)
        {
            var wonderData = DB.DBManager.inst.DB_Wonder.Get(userData.world_id);
            // Acts only when the player's kingdom wonder is in the "protected" state, the same
            // state UpdateNominateBtnStatus requires to show this button.
            if (wonderData != null && wonderData.State == "protected")
            {
                var msg = new Hashtable();
                msg.Add("target_world_id", userData.world_id);
                MessageHub.inst.GetPortByAction("wonder:loadTitleInfo").SendRequest(msg, (ret, data) =>
                {
                    if (ret)
                    {
                        if (data != null)
                        {
                            // The server's title info is merged into the config table before the
                            // lookup below, so the lookup sees the fresh data.
                            ConfigManager.inst.DB_WonderTitle.UpdateWonderTitleData(data as Hashtable);
                        }

                        var wonderTitleInfo =
                            ConfigManager.inst.DB_WonderTitle.Get(userData != null ? userData.Title.ToString() : string.Empty);
                        
                        // If no title entry matches the player's Title, the request completes but
                        // no popup opens.
                        if (wonderTitleInfo != null)
                        {
                            UIManager.inst.OpenPopup("Wonder/KingdomTitleInfoPopup", new KingdomTitleInfoPopup.Parameter()
                            {
                                kingdomId = userData.world_id,
                                wonderTitleInfo = wonderTitleInfo,
                                showKingBenefit = userData.IsKing,
                                needViewInfo = false,
                            });
                        }
                    }
                }, true);
            }
        }
    }
    
    public void OnLordTitleClick()
    {
        LordTitlePayload.Instance.GetLordTitles((bool ret, object data) =>
        {
            // The title dialog opens only when the lord title request reports success.
            if (ret)
            {
                UIManager.inst.OpenDlg("LordTitle/LordTitleDlg");
            }
        }, true);
    }

    private void OnRenamePopupClose()
    {
        UpdateHeroInfo();
    }

    void UpdateUI()
    {
        // The badge is hidden first; RefreshAchievement then shows it again only when completed
        // achievements exist.
        NGUITools.SetActive(achievementTip.gameObject, false);
        RefreshAchievement();
        UpdateHeroInfo();
        UpdateSymbol();
        UpdateTitle();
        UpdateSlider();
        UpdateImage();
        UpdateArtifactStatus();
        UpdateEquipmentSwitchStatus();
        UpdateNominateBtnStatus();
        UpdateHeroProfileNewStatus();
        UpdateLordTitleStatus();

        // Flagging repositionNow and also calling Reposition lays out the grid at once for the
        // visibility set above.
        buttonContainer.repositionNow = true;
        buttonContainer.Reposition();
    }

    void InitUI()
    {
        btnLabel2.text = Utils.XLAT("player_profile_boost");
    }

    void UpdateImage()
    {
        Utils.SetPortrait(image, IMAGE_PREFIX + PlayerData.inst.userData.portrait);
    }

    /// <summary>
    /// The experience bar shows progress within the current level. Example: level 5 needs 1000,
    /// level 6 needs 1500, xp 1200: value (1200 − 1000) / (1500 − 1000) = 0.4, text "200/500".
    /// </summary>
    void UpdateSlider()
    {
        var heroData = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        if (heroData != null)
        {
            // Level 0, an empty table (MaxLevel 0) or max level show a full bar, which also avoids
            // reading entry level + 1 beyond the top level.
            if (heroData.level == 0 || ConfigManager.inst.DB_Hero_Point.MaxLevel == 0 || heroData.level == ConfigManager.inst.DB_Hero_Point.MaxLevel)
            {
                expSlider.slider.value = 1.0f;
                expSlider.contextLable.text = Utils.XLAT("dragon_max_level");
            }
            else
            {
                var currentLevelXp = ConfigManager.inst.DB_Hero_Point[heroData.level].ExperienceRequired;
                var NextLevelXp = ConfigManager.inst.DB_Hero_Point[heroData.level + 1].ExperienceRequired;
                expSlider.slider.value = ((float) heroData.xp - currentLevelXp) / (NextLevelXp - currentLevelXp);
                expSlider.contextLable.text = (heroData.xp - currentLevelXp).ToString() + "/" + (NextLevelXp - currentLevelXp);
            }
        }

        // The stamina cap falls back to 100 when the "spirit_max" config entry is missing.
        int maxVitility = 100;
        var gcidata = ConfigManager.inst.DB_GameConfig.GetData("spirit_max");
        if (gcidata != null)
        {
            maxVitility = gcidata.ValueInt;
        }

        // The base recovery value passes through the benefit calculation and is rounded up, e.g.
        // 270.4 becomes 271; it stays 0 when the config entry is missing.
        int recoverSpeed = 0;
        var gcidata2 = ConfigManager.inst.DB_GameConfig.GetData("prop_spirit_recover_speed_base_value");
        if (gcidata2 != null)
        {
            recoverSpeed = gcidata2.ValueInt;
            var finalRecoverSpeed = ConfigManager.inst.DB_BenefitCalc.GetFinalData(recoverSpeed, "calc_spirit_recover_speed");
            recoverSpeed = Mathf.CeilToInt(finalRecoverSpeed);
        }

        // Without a hero record there is no stamina to show.
        if (heroData == null)
        {
            return;
        }
        vitSlider.contextLable.text = heroData.spirit + "/" + maxVitility;
        vitSlider.slider.value = (float)heroData.spirit / maxVitility;
        // Below the cap, the label shows the time until full and "1/speed"; at or above the cap it
        // shows "(1/speed" followed by the localized seconds unit and ")".
        if (heroData.spirit < maxVitility)
        {
            // spirit_recover_time is a server timestamp, so the remaining time is measured against
            // the server clock, not the device clock.
            var recoverTime = Utils.FormatTime(heroData.spirit_recover_time - NetServerTime.inst.ServerTimestamp, true, false, true);
            var amount = "1/" + recoverSpeed;
            recoverTimeLabel.text = ScriptLocalization.GetWithMultyContents("player_profile_stamina_full_in", true, recoverTime, amount);
        }
        else
        {
            recoverTimeLabel.text = "(1/" + recoverSpeed + Utils.XLAT("id_sec") + ")";
        }
    }

    private void OnSecond(int timestamp)
    {
        // Each tick recomputes the whole slider, the experience bar included, not only the stamina
        // countdown.
        UpdateSlider();
    }
    public void OnSettingBtPress()
    {
        UIManager.inst.OpenDlg("SystemSettingDlg", new SettingDlg.Parameter() {iOSExchangeSwitch = _iOSExchangeSwitch});
    }

    public void OnAchievementBtPress()
    {
        UIManager.inst.OpenDlg("Achievement/AchievementDlg");
    }

    private void OnGetAchievementCallBack(bool success, object result)
    {
        if (_isDestroy)
        {
            return;
        }
        //开启/关闭ios充值兑换换系统
        Hashtable hashtable = result as Hashtable;
        if (hashtable != null)
        {
            // The switch read from the reply is later passed to the settings dialog in
            // OnSettingBtPress.
            DB.DatabaseTools.UpdateData(hashtable, "ios_exchange_switch", ref _iOSExchangeSwitch);
        }

        // Hidden before the reply came, the dialog refreshes and subscribes at its next show; shown
        // again before it came, it is already subscribed.
        if (IsShown)
        {
            UpdateUI();
            // Removing before adding keeps exactly one subscription even if OnShow's else branch
            // already subscribed.
            Oscillator.Instance.secondEvent -= OnSecond;
            Oscillator.Instance.secondEvent += OnSecond;
        }
    }

    private void RefreshAchievement()
    {
        var count = DB.DBManager.inst.DB_Achievements.GetCompleteCount();
        NGUITools.SetActive(achievementTip.gameObject, count > 0);
        // Counts of 100 or more show "99+"; 99 still shows "99".
        if (count >= 100)
        {
            achievementCount.text = "99+";
        }
        else
        {
            achievementCount.text = count.ToString();
        }
    }

    /// <summary>
    /// 点击世界排行榜按钮响应事件
    /// </summary>
    public void OnLeaderBoradBtPress()
    {
        var p = new RankBoardDlg.Parameter();
        p.LeaderBoardType = RankBoardDlg.LeaderBoardType.Kingdom;
        // The board opens through ValhallaPayload with the kingdom leaderboard type, not through
        // UIManager directly.
        ValhallaPayload.Instance.OpenValhallaFunction("LeaderBoard/LeaderRankBoardDlg", p);
    }

    private void UpdateTitle()
    {
        title.text = ScriptLocalization.Get("player_profile_name", true);
    }

    private void UpdateSymbol()
    {
        // The alliance symbol is hidden when the player has no alliance.
        if (PlayerData.inst.allianceData != null)
        {
            mAllianceSymbol.gameObject.SetActive(true);
            mAllianceSymbol.SetSymbols(PlayerData.inst.allianceData.allianceSymbolCode);
        }
        else
        {
            mAllianceSymbol.gameObject.SetActive(false);
        }
    }

    void UpdateHeroInfo()
    {
        info.name.text = ScriptLocalization.Get("player_profile_playername", true) + ":";
        info.nameValue.text = PlayerData.inst.userData.userName;

        info.alliance.text = ScriptLocalization.Get("player_profile_alliance", true) + ":";
        if (PlayerData.inst.allianceData != null)
        {
            info.allianceValue.text = PlayerData.inst.allianceData.allianceFullName ;
        }
        else
        {
            // "--" marks that the player has no alliance.
            info.allianceValue.text = "--";
        }
        
        info.kiongdom.text = ScriptLocalization.Get("player_profile_kingdom", true) + ":";
        info.kingdomValue.text = PlayerData.inst.userData.world_id.ToString();

        info.group.text = ScriptLocalization.Get("id_kingdom_group", true) + ":";
        info.groupValue.text = PlayerData.inst.userData.groupName;

        info.motto.text = ScriptLocalization.Get("player_profile_motto", true) + ":";
        info.mottoValue.text = PlayerData.inst.userData.signature;

        info.power.text = ScriptLocalization.Get("player_profile_power", true) + ":";
        info.powerValue.text = PlayerData.inst.userData.power.ToString();

        info.kill.text = ScriptLocalization.Get("player_profile_kills", true) + ":";
        info.killValue.text = PlayerData.inst.userData.troopsKilled.ToString();

        var heroData = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        // Without a hero record the skill-point label keeps whatever text it had before.
        if (heroData != null)
        {
            btnLabel1.text = string.Format("{0} : {1}", Utils.XLAT("player_profile_skill_points"), heroData.skill_points);
        }
    }

    void UpdateHeroProfileNewStatus()
    {
        // The tip node is optional; Unity's bool conversion skips it when unassigned or destroyed.
        if (newHeroProfileTipNode)
        {
            NGUITools.SetActive(newHeroProfileTipNode.gameObject, HeroProfileUtils.HasNewHeroProfile());
        }
    }
    
    private void UpdateLordTitleStatus()
    {
        var lordTitleStatusDataCount = LordTitlePayload.Instance.GetUnlockedStatusCount();
        lordTitleUnlockedCount.text = lordTitleStatusDataCount.ToString();
        // The unlocked count label is hidden when the count is zero.
        NGUITools.SetActive(lordTitleUnlockedCount.gameObject, lordTitleStatusDataCount > 0);
    }
    
    private void UpdateNominateBtnStatus()
    {
        var wonderData = DBManager.inst.DB_Wonder.Get(PlayerData.inst.userData.world_id);
        // The nominate button appears only when the wonder is protected and the player holds a
        // title (Title > 0); the title texture then replaces the title sprite.
        var showNominateBtn = wonderData != null && wonderData.State == "protected" && PlayerData.inst.userData.Title > 0;
        var wonderTitleInfo = ConfigManager.inst.DB_WonderTitle.Get(PlayerData.inst.userData.Title.ToString());

        NGUITools.SetActive(nominateButton.gameObject, showNominateBtn);
        NGUITools.SetActive(titleSprite.gameObject, !showNominateBtn);
        NGUITools.SetActive(titleTexture.gameObject, showNominateBtn);

        if (kingdomHistoryBt != null)
        {
            // The kingdom history button is optional and shown only when the history payload holds
            // at least one entry.
            Utils.SetActive(kingdomHistoryBt, KingdomHistoryPayload.Instance.Data != null && KingdomHistoryPayload.Instance.Data.Count > 0);
        }
        
        if (showNominateBtn)
        {
            // Without a matching title entry the texture is shown, but neither its image nor the
            // title text is updated.
            if (wonderTitleInfo != null)
            {
                titleText.text = wonderTitleInfo.Name;
                BuilderFactory.Instance.HandyBuild(titleTexture, "Texture/Kingdom/" + wonderTitleInfo.icon, null);
            }
        }
    }
    
    private void UpdateArtifactStatus()
    {
        for (int i = 0; i < allArtifactSlot.Length; i++)
        {
            ArtifactSlot slot = allArtifactSlot[i];
            slot.RefreshForPlayer(PlayerData.inst.uid);
        }
        
        artifactTimeLimitedSlot.RefreshForPlayer(PlayerData.inst.uid);
    }
    
    private void UpdateEquipmentSwitchStatus()
    {
        // Nothing is refreshed without hero data or assigned slots.
        if (PlayerData.inst.heroData == null || equipmentSwitchSlots == null)
        {
            return;
        }

        for (var index = 0; index < equipmentSwitchSlots.Length; index++)
        {
            // Each slot receives its switch number and the hero's current switch index.
            equipmentSwitchSlots[index].SetData(EquipmentType.PLAYER, index + 1, (int) PlayerData.inst.heroData.EquipSwitchIndex);
        }
    }
    
    public void OnButtonViewEquipmentEffectClicked()
    {
        HeroData heroData = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        CityData cityData = PlayerData.inst.playerCityData;
        if (heroData != null && cityData != null)
        {
            // Each equipped id is looked up in the hero bag, and the result is added as returned,
            // giving one entry per equipped id.
            System.Collections.Generic.List<long> myEquip = heroData.equipments.GetAllEquipments();
            System.Collections.Generic.List<InventoryItemData> item = new System.Collections.Generic.List<InventoryItemData>();
            foreach (var it in myEquip)
            {
                var itemData = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(it);
                item.Add(itemData);
            }

            var artifacts = new System.Collections.Generic.List<ArtifactData>();
            foreach (var kvp in heroData.Artifacts)
            {
                // Artifacts are looked up by the player's world id and the stored value; ones not
                // found are left out of the popup.
                var artifactData = DBManager.inst.DB_Artifact.Get(PlayerData.inst.userData.world_id, kvp.Value);
                if (artifactData != null)
                {
                    artifacts.Add(artifactData);
                }
            }
            
            EquipmentEffectPopup.Parameter parameter = new EquipmentEffectPopup.Parameter();
            parameter.BagType = BagType.Hero;
            parameter.AllInventoryItemData = item;
            parameter.AllArtifactData = artifacts;
            UIManager.inst.OpenPopup("Equipment/EquipmentEffectPopup", parameter);
        }
    }

    private void OnHeroDataUpdated(long uid)
    {
        // The listener fires for any hero record, so only updates for the local player refresh the
        // switch slots.
        if (uid == PlayerData.inst.uid)
        {
            UpdateEquipmentSwitchStatus();
        }
    }

    #region listeners
    void AddEventHandler()
    {
        DBManager.inst.DB_hero.onDataUpdated += OnHeroDataUpdated;
    }
    
    void RemoveEventHandler()
    {
        // The second tick is unsubscribed only while the Oscillator is available, so hiding does
        // not touch it when it is gone.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        DBManager.inst.DB_hero.onDataUpdated -= OnHeroDataUpdated;
    }
    #endregion

    void ClearData()
    {
        // The time-limited slot is cleared and listeners removed on every hide; OnShow re-adds the
        // listeners and refreshes the slot.
        artifactTimeLimitedSlot.ClearData();
        RemoveEventHandler();
    }

    public void onCopyNameClick()
    {
        // The player's name is copied to the clipboard and a localized toast confirms it.
        Utils.SetClipboardText(PlayerData.inst.userData.userName);
        var toastContent = ScriptLocalization.Get("toast_player_profile_copy_name_success", true);
        UIManager.inst.toast.Show(toastContent);
    }
}
