/*
 * Runs the roulette wheel dialog. On show it paints each wheel slot's icon and the spin cost, and
 * it keeps the copper_coin label in step with user data changes while shown. A spin checks for a
 * free spin or enough coins and sends casino:play, then a coroutine waits for the reply's group_id
 * before a tween turns the turntable to that slot's stop angle. When the tween ends, or the dialog
 * closes mid-spin, the hit slot's reward goes to RewardsCollectionAnimator; a chest instead opens
 * the card-picking dialog a second later. rewardHitIndex links these steps and holds -1 while no
 * result is known.
 */
using System;
using UnityEngine;
using UI;
using System.Collections;
using System.Collections.Generic;

public class CasinoDlg : Dialog {

    public GameObject turntable;
    public UIButton spinButton;
    public UILabel throwTalusLabel;
    public UILabel spinCostLabel;
    public UITexture[] itemTextures;
    public float spinDuration = 5.5f;

    /// <summary>
    /// The tween added for the spin in progress, kept so OnSpinFinished can destroy it; each spin
    /// adds a new component.
    /// </summary>
    private TweenRotation currentTweenRotation;
    /// <summary>
    /// Added to the tween target so the wheel's rest position lines up with the slot's stopAngle;
    /// see SpinRoulette.
    /// </summary>
    private float spinAngleOffset = 180;
    /// <summary>
    /// Zero-based slot index, equal to the server's group_id minus one; -1 means no result.
    /// </summary>
    private long rewardHitIndex = 0;
    /// <summary>
    /// True while a casino:play request is pending; its callback clears it whether the reply
    /// succeeded or not.
    /// </summary>
    private bool isWaitingSpinResult = false;
    private long throwTalusCount = 0;
    /// <summary>
    /// True from the start of the tween until OnSpinFinished, so OnClose can still grant a reward
    /// the player did not see land.
    /// </summary>
    private bool isSpinning = false;

    #region OVERRIDE METHOD

    public override void OnCreate(UIControler.UIParameter orgParam) {
        base.OnCreate(orgParam);
        // Loads the wheel's reward list, which ShowCasinoDetails and the spin code read.
        RouletteRewardInfo.Instance.Initialize();
    }

    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        // Snapshot of the balance at show time; only the popup check in ShowCasinoDetails uses it,
        // while the labels read the live value.
        throwTalusCount = PlayerData.inst.userData.copper_coin;
        isSpinning = false;
        // Paired with RemoveEventHandler in OnHide so the handler is only attached while the
        // dialog is shown.
        AddEventHandler();
        ShowCasinoDetails();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        // Stops the looping spin sound if the dialog is hidden before the tween finishes.
        AudioManager.Instance.StopSound("sfx_city_casino_spin");
        RemoveEventHandler();
    }

    public override void OnClose(UIControler.UIParameter orgParam) {
        base.OnClose(orgParam);
        if (isSpinning) {
            // Grants the result of an unfinished spin; rewardHitIndex is already set, because the
            // tween only starts once the server has answered.
            ShowCollectionEffects();
        }
    }

    #endregion

    #region BUTTON EVENTS

    public void ShowCasinoDetails() {
        // Opens the get-more popup on entry when the player can neither pay nor use the free spin;
        // the dialog still fills in behind it.
        if (throwTalusCount < RouletteRewardInfo.Instance.NeedTalusToSpinOnce && !CasinoFunHelper.Instance.isFreeSpinRoulette()) {
            UIManager.inst.OpenPopup("Casino/GetMorePopup", new CasinoGetMorePopup.Parameter() { type = "casino1" });
        }
        throwTalusLabel.text = PlayerData.inst.userData.copper_coin.ToString();
        ShowMainContent();
        FillItemDataOnRoulette();
        UpdateTextInfo();
        UpdataNPC();
    }

    public void OnCurrencyBtnPressed() {
        UIManager.inst.OpenDlg("Casino/CasinoStoreDlg", new CasinoStoreDlg.Parameter { displayType = CasinoStoreDlg.DisplayType.BAG_WHEEL }, true, true, true);
    }

    /// <summary>
    /// スピン開始
    /// </summary>
    public void SpinButtonPressed() {
        // CheckPropsCount either marks the free spin as used or opens the get-more popup and stops
        // the spin here.
        if (!CheckPropsCount()) {
            return;
        }
        // Stays disabled until a reward branch, the card panel or a failed reply enables it again,
        // so no second request starts while one is pending.
        spinButton.enabled = false;
        // Resets rewardHitIndex to -1 and sends the request; its return value is ignored, because
        // the coroutine waits for the reply.
        UpdateRewardHitIndex();
        // Started by name, so this string must match the coroutine's method name.
        StartCoroutine("StartSpinRoulette");
        throwTalusLabel.text = PlayerData.inst.userData.copper_coin.ToString();
    }

    public void OnBackBtnPressed() {
        UIManager.inst.CloseDlg(null);
    }

    #endregion
    #region PRIVATE METHOD

    private void ShowMainContent() {
        Transform tform = transform.Find("CasinoEntrance/SpinRoulette/FrontPanel/PremiumCurrencyBtn/icon");
        if (tform != null) {
            UITexture t = tform.GetComponent<UITexture>();
            if (t) {
                MarksmanPayload.Instance.FeedMarksmanTexture(t, "Texture/ItemIcons/item_casino_knucklebone_tiny");
            }
        }
    }

    private void GiveupLastChestInfo() {
        MessageHub.inst.GetPortByAction("casino:closeChest").SendRequest(null, null, true);
    }

    private void AddEventHandler() {
        DB.DBManager.inst.DB_User.onDataChanged += OnUerDataChange;
    }

    private void RemoveEventHandler() {
        DB.DBManager.inst.DB_User.onDataChanged -= OnUerDataChange;
    }

    private void OnUerDataChange(long user_id) {
        if (user_id == PlayerData.inst.uid) {
            throwTalusLabel.text = PlayerData.inst.userData.copper_coin.ToString();
        }
    }

    /// <summary>
    /// Polls once a frame until the casino:play reply arrives. A failed or empty reply keeps it at
    /// -1, so the wheel does not turn and the spin button is enabled again.
    /// </summary>
    private IEnumerator StartSpinRoulette() {
        // The loop ends when a group_id sets the index or when the callback clears the waiting
        // flag.
        while (rewardHitIndex == -1 && isWaitingSpinResult) {
            throwTalusLabel.text = PlayerData.inst.userData.copper_coin.ToString();
            yield return null;
        }
        if (rewardHitIndex == -1) {
            spinButton.enabled = true;
            yield break;
        }
        SpinRoulette();
    }

    private void SpinRoulette() {
        // GetRouletteItemAngle returns 0 when no group matches, so the wheel then rests at the
        // offset alone.
        float stopAngle = GetRouletteItemAngle(rewardHitIndex);
        // A new TweenRotation is added for each spin; the one already on the turntable only
        // supplies the animation curve set below.
        TweenRotation tweenRotation = turntable.AddComponent<TweenRotation>();
        // Starts from the current angle, so each spin carries on from where the last one stopped.
        tweenRotation.from = new Vector3(0, 0, turntable.transform.localEulerAngles.z);
        // With spinDuration 5.5 the target is 5.5*360 + 180 + stopAngle = 2160 + stopAngle,
        // exactly six whole turns, so the wheel rests at stopAngle; a different duration shifts
        // the rest position unless the offset changes with it.
        tweenRotation.to = new Vector3(0, 0, spinDuration * 360 + spinAngleOffset + stopAngle);
        tweenRotation.duration = spinDuration;
        tweenRotation.callWhenFinished = "OnSpinFinished";
        tweenRotation.onFinished.Add(new EventDelegate(OnSpinFinished));
        tweenRotation.animationCurve = turntable.GetComponent<TweenRotation>().animationCurve;
        tweenRotation.Play(true);
        AudioManager.Instance.PlaySound("sfx_city_casino_spin", true);
        currentTweenRotation = tweenRotation;
        isSpinning = true;
        throwTalusLabel.text = PlayerData.inst.userData.copper_coin.ToString();

    }

    private bool UpdateRewardHitIndex() {
        rewardHitIndex = -1;
        isWaitingSpinResult = true;
        MessageHub.inst.GetPortByAction("casino:play").SendRequest(null, (bool ret, object data) => {
            if (ret) {
                Hashtable hashtable = data as Hashtable;
                long group_id = -1;
                if (hashtable != null && hashtable["group_id"] != null) {
                    DB.DatabaseTools.UpdateData(hashtable, "group_id", ref group_id);
                    if (group_id != -1) {
                        // group_id is one-based: group 3 becomes index 2, and the lookup helpers
                        // turn it back into group 3.
                        rewardHitIndex = group_id - 1;
                    }
                }
            }
            // Cleared on every reply, including failures, so the polling coroutine always
            // finishes.
            isWaitingSpinResult = false;
        }, true);
        return rewardHitIndex != -1;
    }

    private void UpdateTextInfo() {
        if (CasinoFunHelper.Instance.isFreeSpinRoulette()) {
            spinCostLabel.color = Color.white;
            spinCostLabel.text = Utils.XLAT("id_uppercase_free");
        } else {
            // The cost turns red when the balance is below the price of one spin.
            if (PlayerData.inst.userData.copper_coin < RouletteRewardInfo.Instance.NeedTalusToSpinOnce) {
                spinCostLabel.color = Color.red;
            } else {
                spinCostLabel.color = Color.white;
            }
            spinCostLabel.text = RouletteRewardInfo.Instance.NeedTalusToSpinOnce.ToString();
        }
    }

    private void UpdataNPC() {
        Transform npcTrans = transform.Find("CasinoEntrance/SpinRoulette/npc");
        if (npcTrans != null) {
            UITexture t = npcTrans.GetComponent<UITexture>();
            if (t != null) {
                Utils.SetPortrait(t, "Texture/STATIC_TEXTURE/tutorial_npc_03");
            }
        }
    }

    private RouletteRewardItem GetRouletteRewardItem(long index) {
        List<RouletteRewardItem> rewardItemList = RouletteRewardInfo.Instance.GetRouletteRewardItemList();
        // An index at or beyond the list length returns null without searching; within range, the
        // item is found by groupId equal to index + 1, not by list position.
        if (rewardItemList != null && index < rewardItemList.Count) {
            for (int i = 0; i < rewardItemList.Count; i++) {
                if (rewardItemList[i].groupId == (index + 1)) {
                    return rewardItemList[i];
                }
            }
        }
        return null;
    }

    private float GetRouletteItemAngle(long index) {
        List<RouletteRewardItem> rewardItemList = RouletteRewardInfo.Instance.GetRouletteRewardItemList();
        if (rewardItemList != null && index < rewardItemList.Count) {
            for (int i = 0; i < rewardItemList.Count; i++) {
                RouletteRewardItem rouletteRewardItem = rewardItemList[i];
                if (rouletteRewardItem.groupId == (index + 1)) {
                    return rouletteRewardItem.stopAngle;
                }
            }
        }
        return 0;
    }

    private void OnSpinFinished() {
        isSpinning = false;
        // Removes this spin's tween, so only the turntable's original TweenRotation remains
        // between spins.
        Destroy(currentTweenRotation);
        AudioManager.Instance.StopSound("sfx_city_casino_spin");
        ShowCollectionEffects();
        UpdateTextInfo();
    }

    private void ShowCollectionEffects(bool showCardWin = true) {
        // No reward is shown when there is no spin result, such as after closing without spinning
        // or after a failed reply.
        if (rewardHitIndex == -1) {
            return;
        }

        RouletteRewardItem rouletteRewardItem = GetRouletteRewardItem(rewardHitIndex);
        if (rouletteRewardItem != null) {
            // Clears any queued rewards before this one is added.
            RewardsCollectionAnimator.Instance.Clear();
            ItemRewardInfo.Data itemReward = new ItemRewardInfo.Data();
            ResRewardsInfo.Data resReward = new ResRewardsInfo.Data();
            // Resource rewards are scaled by the current casino ratios in this factor.
            DailyRewardFactor rewardFactor = ConfigManager.inst.DB_DailyActivies.GetCurrentRewardFactor();
            switch (rouletteRewardItem.rewardItemType) {
                case "chest":
                    // A chest shows the card icon and opens the card-picking dialog after one
                    // second; that dialog's opener enables the spin button again.
                    if (showCardWin) {
                        itemReward.icon = "Texture/ItemIcons/icon_casino_card";
                        itemReward.count = 1;
                        Invoke("DelayShowCardPanel", 1f);
                    }
                    break;
                case "item":
                    long itemId = 0;
                    DB.DatabaseTools.UpdateData(rouletteRewardItem.rewardItemName, ref itemId);
                    // An empty reward name looks up item -1 instead of the parsed id.
                    long contentId = string.IsNullOrEmpty(rouletteRewardItem.rewardItemName) ? -1 : itemId;
                    int count = rouletteRewardItem.rewardItemCount;
                    ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(contentId);
                    if (staticInfo != null) {
                        itemReward.icon = staticInfo.ImagePath;
                    }
                    itemReward.count = count;
                    // Each non-chest branch enables the spin button at once; a type outside these
                    // cases leaves it disabled.
                    spinButton.enabled = true;
                    RewardsCollectionAnimator.Instance.items.Add(itemReward);
                    RewardsCollectionAnimator.Instance.CollectItems();
                    break;
                case "wood":
                    AddResourceRewardCollection(rouletteRewardItem, resReward, rewardFactor.CasinoWoodRatio);
                    spinButton.enabled = true;
                    RewardsCollectionAnimator.Instance.CollectResource();
                    break;
                case "food":
                    AddResourceRewardCollection(rouletteRewardItem, resReward, rewardFactor.CasinoFoodRatio);
                    spinButton.enabled = true;
                    RewardsCollectionAnimator.Instance.CollectResource();
                    break;
                case "ore":
                    AddResourceRewardCollection(rouletteRewardItem, resReward, rewardFactor.CasinoOreRatio);
                    spinButton.enabled = true;
                    RewardsCollectionAnimator.Instance.CollectResource();
                    break;
                case "silver":
                    AddResourceRewardCollection(rouletteRewardItem, resReward, rewardFactor.CasinoSilverRatio);
                    spinButton.enabled = true;
                    RewardsCollectionAnimator.Instance.CollectResource();
                    break;
            }
            PlayCollectionSound(rouletteRewardItem.rewardItemType);
        }
    }

    private void PlayCollectionSound(string rewardItemType) {
        if (rewardItemType.Contains("chest")) {
            return;
        }
        AudioManager.Instance.StopAndPlaySound("sfx_item_buy");
    }

    private void AddResourceRewardCollection(RouletteRewardItem rouletteRewardItem, ResRewardsInfo.Data resReward, float ratio) {
        // The type is compared in lower case here, unlike the caller's switch.
        switch (rouletteRewardItem.rewardItemType.ToLower()) {
            case "wood":
                resReward.rt = ResRewardsInfo.ResType.Wood;
                break;
            case "food":
                resReward.rt = ResRewardsInfo.ResType.Food;
                break;
            case "ore":
                resReward.rt = ResRewardsInfo.ResType.Ore;
                break;
            case "silver":
                resReward.rt = ResRewardsInfo.ResType.Silver;
                break;
        }
        // The ratio is truncated to an int before the multiplication: a count of 1000 with ratio
        // 1.5 gives 1000, and with ratio 2.7 gives 2000.
        resReward.count = rouletteRewardItem.rewardItemCount * (int)ratio;
        RewardsCollectionAnimator.Instance.Ress.Add(resReward);
    }

    private void DelayShowCardPanel() {
        AudioManager.Instance.StopAndPlaySound("sfx_harvest_timed_chest");
        // hitChestId -1 differs from ShowFirstCasinoScene, which passes the pending chest id and
        // its opened cells.
        UIManager.inst.OpenDlg("Casino/CasinoPickCardDlg", new CasinoPickCardDlg.Parameter { hitChestId = -1, canShuffle = true }, true, true, true);
        spinButton.enabled = true;
    }

    #endregion

    private bool CheckPropsCount() {
        if (CasinoFunHelper.Instance.isFreeSpinRoulette()) {
            // Marks the free spin as taken; after this, isFreeSpinRoulette no longer treats a last
            // play from before today as free.
            CasinoFunHelper.Instance.isFreeOnceTime = true;
            return true;
        }
        if (PlayerData.inst.userData.copper_coin < RouletteRewardInfo.Instance.NeedTalusToSpinOnce) {
            UIManager.inst.OpenPopup("Casino/GetMorePopup", new CasinoGetMorePopup.Parameter { type = "casino1" });
            return false;
        }

        return true;
    }

    private void FillItemDataOnRoulette() {
        List<RouletteRewardItem> rewardItemList = RouletteRewardInfo.Instance.GetRouletteRewardItemList();
        // Slot i paints itemTextures[i], so the texture array needs at least as many entries as
        // the reward list.
        for (int i = 0; i < rewardItemList.Count; i++) {
            RouletteRewardItem data = rewardItemList[i];
            string iconPath = string.Empty;
            switch (data.rewardItemType) {
                case "chest":
                    iconPath = "Texture/ItemIcons/icon_casino_card";
                    break;
                case "item":
                    long itemId = 0;
                    DB.DatabaseTools.UpdateData(data.rewardItemName, ref itemId);
                    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(string.IsNullOrEmpty(data.rewardItemName) ? -1 : itemId);
                    if (itemInfo != null) {
                        iconPath = itemInfo.ImagePath;
                    }
                    break;
                default:
                    // Any type other than chest or item is treated as a resource and uses that
                    // resource's building sprite.
                    iconPath = "Texture/BuildingConstruction/" + Utils.GetResoureSpriteName(data.rewardItemType);
                    break;

            }
            // An item without static info keeps an empty path, and its slot texture is left as it
            // was.
            if (!string.IsNullOrEmpty(iconPath)) {
                BuilderFactory.Instance.HandyBuild(itemTextures[i], iconPath, null, true, false, string.Empty);
            }
        }
    }
}
