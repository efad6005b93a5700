/*
 * Runs the jackpot slot-machine dialog. It shows the current jackpot meter, a ranking of past
 * winners and a row of slot icons, and lets the player bet with a jackpot coin item or with gold.
 * A bet goes to CasinoFunHelper, whose callback returns the win type and reward id.
 * Play2WinJackpot then spins the slots toward that known result, while PrepareStopJackpot stops
 * them one by one through the shared stopSlotIndex and stopSlotFlag; win effects and reward
 * collection follow. Jackpot updates pushed by JackpotPayload arrive in OnJackpotDataUpdated,
 * which waits until no spin is running before it rebuilds the ranking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UI;
using DB;
using JetBrains.Annotations;

public class JackpotDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public bool activeOpened = false;
    }
    public UILabel jackpot;
    public UILabel noWinHistory;
    public UILabel costGoldCount;

    public UIButton propsBetButton;
    public UIButton coinsBetButton;
    public UITexture[] itemSlot;
    public GameObject[] itemStopEffect;
    public GameObject[] itemSingleMultiEffect;
    public GameObject[] itemFiveMultiEffect;
    public GameObject crystalBallEffect;
    public GameObject bigWinCoinEffect;
    public GameObject bigWinFireworkEffect;

    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    /// <summary>
    /// Ranking row renderers keyed by their position in the shown list. ClearData must run before
    /// ShowRankingContent fills it again, because Dictionary.Add throws on a key that is already
    /// present.
    /// </summary>
    Dictionary<int, JackpotRankSlotRenderer> itemDict = new Dictionary<int, JackpotRankSlotRenderer>();
    GameObjectPool itemPool = new GameObjectPool();

    /// <summary>
    /// The result of the last gamble is kept so that OnClose can still play the reward collection
    /// if the dialog closes before the spin finishes.
    /// </summary>
    private long curWinType;
    private long curWinRewardId;
    /// <summary>
    /// Holds the label's original colour so that CheckBetButtonStatus can restore it after turning
    /// the text red for a gold shortage.
    /// </summary>
    private Color costGoldTextColor;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        itemPool.Initialize(itemPrefab, itemRoot);
        // The colour is read before UpdateUI runs, because CheckBetButtonStatus may already set it
        // to red.
        costGoldTextColor = costGoldCount.color;
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
        ClearStatus();
        ClearData();
        ClearSlotData();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // rewardCollected is false from the start of a spin until ShowWinCollectEffect runs.
        // Closing mid-spin therefore still grants the visual collection of the stored result.
        if (!rewardCollected)
        {
            ShowWinCollectEffect(curWinType, curWinRewardId);
        }
        // When the cached data came from a jackpot win, this decodes it again as a normal update,
        // so the payload's meter and ranking leave the won amount behind.
        JackpotPayload.Instance.UpdateDataByCache();
    }

    public void OnPropsBetBtnPressed()
    {
        GambleJackpot("other");
    }

    public void OnCoinsBetBtnPressed()
    {
        // The gold check only chooses between the earn-gold popup and the bet.
        // CheckBetButtonStatus leaves the coins button enabled when gold is short and only reddens
        // the cost text.
        if (PlayerData.inst.userData.currency.gold < ConfigManager.inst.DB_CasinoJackpot.CostCoins2Play)
        {
            UI.UIManager.inst.OpenPopup("Vault/VaultConfirmationPopup", new VaultConfirmationPopup.Parameter
            {
                confirmType = VaultConfirmationPopup.ConfirmType.TO_EARN,
            });
        }
        else
        {
            GambleJackpot("gold");
        }
    }

    private void GambleJackpot(string betType)
    {
        // The server decides the outcome before any animation runs. The callback stores it and
        // starts the spin that lands on it.
        CasinoFunHelper.Instance.GambleJackpot(betType, (winType, winRewardId) =>
        {
            curWinType = winType;
            curWinRewardId = winRewardId;
            PlayJackpot(curWinType, curWinRewardId);
        });
    }

    /// <summary>
    /// Each renderer is cleared, hidden and returned to the pool, and then the pool itself is
    /// cleared, so the next fill starts from a fresh pool.
    /// </summary>
    void ClearData()
    {
        foreach (var data in itemDict)
        {
            data.Value.ClearData();
            GameObject go = data.Value.gameObject;
            go.SetActive(false);
            itemPool.Release(go);
        }

        itemDict.Clear();
        itemPool.Clear();
    }

    void ClearSlotData()
    {
        for (int i = 0; i < itemSlot.Length; ++i)
        {
            BuilderFactory.Instance.Release(itemSlot[i]);
        }
    }

    /// <summary>
    /// Deactivating and reactivating the scroll view's object makes its disable and enable logic
    /// run again after the grid has been laid out.
    /// </summary>
    void Reposition()
    {
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    JackpotRankSlotRenderer CreateItemRenderer(JackpotRankInfo jri, bool showDividingLine)
    {
        // Rows are taken from the pool as children of the grid so that Reposition lays them out.
        var go = itemPool.AddChild(grid.gameObject);
        go.SetActive(true);
        JackpotRankSlotRenderer jrs = go.GetComponent<JackpotRankSlotRenderer>();
        jrs.SetData(jri, showDividingLine);
        return jrs;
    }

    void UpdateUI()
    {
        ClearData();
        // ClearData comes first so the ranking dictionary is empty before ShowRankingContent adds
        // keys 0..n-1 again.
        UpdataNPC();
        CheckBetButtonStatus();
        ShowCurrentJackpot();
        ShowRankingContent();
        ShowJackpotDefaultContent();
    }

    void UpdataNPC()
    {
        var npc = this.transform.Find("Content/TableZone/npc");
        if (npc != null)
        {
            var t = npc.GetComponent<UITexture>();
            if (t != null)
            {
                Utils.SetPortrait(t, "Texture/STATIC_TEXTURE/tutorial_npc_03");
            }
        }
    }

    void ShowRankingContent()
    {
        List<JackpotRankInfo> jackpotList = JackpotPayload.Instance.JackpotRankInfoList;
        // An empty current list falls back to the previous winners. Decode leaves the current list
        // empty after a jackpot win, because it skips the top list in that case.
        if (jackpotList != null && jackpotList.Count == 0)
        {
            jackpotList = JackpotPayload.Instance.LastJackpotRankInfoList;
        }
        if (jackpotList != null)
        {
            for (int i = 0; i < jackpotList.Count; ++i)
            {
                // Every row except the last draws a dividing line, so 3 winners give lines under
                // rows 0 and 1 only.
                JackpotRankSlotRenderer jrs = CreateItemRenderer(jackpotList[i], i != jackpotList.Count - 1);
                itemDict.Add(i, jrs);
            }
        }
        // The "no history" label shows when the list is null or has no entries.
        NGUITools.SetActive(noWinHistory.gameObject, jackpotList == null || (jackpotList != null && jackpotList.Count <= 0));
        Reposition();
    }

    void ShowCurrentJackpot(bool slam = true, float rollupTime = 0f)
    {
        JackpotPayload.Instance.ShowCurrentJackpot(jackpot, slam, rollupTime);
    }

    void OnJackpotDataUpdated(Hashtable data)
    {
        if (data == null)
        {
            return;
        }
        // -1 stays as the value when the data has no "type" entry. Pushed updates without a win
        // then count up over 4.5 seconds, while results that carry a type jump to the value at
        // once.
        long winType = -1;
        DatabaseTools.UpdateData(data, "type", ref winType);

        ShowCurrentJackpot(false, winType > -1 ? 0f : 4.5f);
        // Top-list changes during a jackpot win are ignored here, since Decode skips the list for
        // that type. The refresh also runs only when NeedRefreshRankContent finds a winner that is
        // not in the previous list.
        if (data["top1_list"] != null && winType != CasinoFunHelper.WinType.JACKPOT_WIN && JackpotPayload.Instance.NeedRefreshRankContent)
        {
            StartCoroutine(UpdateJackpotContent());
        }
    }

    IEnumerator UpdateJackpotContent()
    {
        // The loop waits until Play2WinJackpot resets stopSlotIndex to -1, so the ranking is not
        // rebuilt while the slots are still stopping.
        yield return null;
        while (stopSlotIndex != -1)
        {
            yield return null;
        }
        ClearData();
        ShowRankingContent();
    }

    void PlayJackpot(long winType = 0, long winRewardId = 0)
    {
        StartCoroutine(Play2WinJackpot(winType, winRewardId));
    }

    IEnumerator Play2WinJackpot(long winType, long winRewardId)
    {
        // Both bet buttons are disabled for the whole spin and are enabled again only in the
        // roll-down callback at the end.
        CheckBetButtonStatus(false);
        ClearStatus();
        ShowCrystalEffect();
        rewardCollected = false;

        yield return null;

        AudioManager.Instance.StopAndPlaySound("sfx_city_jackpot_start");

        yield return null;

        int itemEachSlotCount = ConfigManager.inst.DB_CasinoJackpot.ItemEachSlotCount;
        int jackpotSlotCount = ConfigManager.inst.DB_CasinoJackpot.JackpotSlotCount;

        // Each pair maps a slot index to the sequence of item ids that the slot shows. The final
        // id is where the slot stops, and -1 stands for the gold icon.
        List<KeyValuePair<int, List<long>>> jackpotData = ConfigManager.inst.DB_CasinoJackpot.GetJackpotData(winType, winRewardId);

        if (jackpotData != null)
        {
            int itemIndex = 0;
            float delayChangeTime = 0.25f;
            float delayChangeOffset = 0.015f;
            bool stopJackpot = false;
            while (!stopJackpot)
            {
                yield return null;

                for (int i = 0; i < jackpotSlotCount; ++i)
                {
                    // Find returns a default pair with a null list when a slot index is missing,
                    // so the data is expected to hold an entry for every slot.
                    var pair = jackpotData.Find((x) => x.Key == i);

                    // The flag is set during the pass, but the for loop still finishes, so the
                    // last slot draws its final item before the while loop ends.
                    if (stopSlotIndex == jackpotSlotCount - 1)
                    {
                        stopJackpot = true;
                    }

                    // Slots up to stopSlotIndex show their final item, while the others keep
                    // cycling through itemIndex. ShowItemInfo skips the rebuild once a stopped
                    // slot already shows its final icon.
                    if (i <= stopSlotIndex)
                    {
                        ShowItemInfo(pair, i, pair.Value.Count - 1);
                    }
                    else
                    {
                        ShowItemInfo(pair, i, itemIndex);
                    }
                }

                itemIndex++;

                // The first time itemIndex passes ItemEachSlotCount, the stopping sequence starts
                // and itemIndex restarts at 0. After that, stopSlotIndex is no longer -1, so this
                // branch does not fire again during the same spin.
                if (itemIndex > itemEachSlotCount && stopSlotIndex == -1)
                {
                    itemIndex = 0;
                    StartCoroutine(PrepareStopJackpot());
                }

                // The reels speed up over the first two thirds of a cycle and then slow down. For
                // example, with ItemEachSlotCount 9, indexes 1 to 5 (below 6) shorten the wait by
                // 0.015 each, from 0.25 to 0.175 s. From index 6 on, each step lengthens it by
                // 0.0375 s.
                if ((float)itemIndex / itemEachSlotCount < 2.0f / 3)
                {
                    delayChangeTime -= delayChangeOffset;
                }
                else
                {
                    delayChangeTime += delayChangeOffset * 2.5f;
                }
                yield return new WaitForSeconds(delayChangeTime);
            }
        }

        yield return null;

        ShowCrystalEffect(false);

        if (jackpotData != null)
        {
            ShowItemWinEffect(winType, winRewardId, jackpotData);
        }

        // Every result other than a jackpot win first opens the reward popup, and the collection
        // effect waits until that popup closes. A jackpot win collects at once.
        if (winType != CasinoFunHelper.WinType.JACKPOT_WIN)
        {
            UIManager.inst.OpenPopup("Jackpot/JackpotRewardPopup", new JackpotRewardPopup.Parameter()
            {
                winType = winType,
                extraItemId = winRewardId,
                onPopupClosed = () => ShowWinCollectEffect(winType, winRewardId)
            });
        }
        else
        {
            ShowWinCollectEffect(winType, winRewardId);
        }

        yield return null;

        // Resetting stopSlotIndex releases any UpdateJackpotContent coroutine that is waiting on
        // it.
        stopSlotIndex = -1;
        curWinType = 0;
        yield return null;
        // The meter counts down from the reward amount. Only after it finishes are the cached data
        // reapplied and the buttons enabled again.
        JackpotPayload.Instance.ShowJackpotRollDown(jackpot, () => {
            CheckJackpotRankStatus();
            CheckBetButtonStatus(true);
        });
    }

    void ShowItemInfo(KeyValuePair<int, List<long>> pair, int slot, int itemIndex)
    {
        // Past the end of a slot's list there is nothing to draw. This happens once itemIndex
        // grows beyond a short list.
        if (itemIndex >= pair.Value.Count)
        {
            return;
        }

        var itemInfo = ConfigManager.inst.DB_Items.GetItem(pair.Value[itemIndex]);
        string goldPath = "icon_jackpot_gold";
        string iconName = (itemSlot[slot].mainTexture != null ? itemSlot[slot].mainTexture.name : string.Empty);
        bool isEnd = (itemIndex == pair.Value.Count - 1);

        // A stopped slot that already shows its target icon, or the gold icon, is left alone, so
        // its texture is not rebuilt on every reel tick.
        if (stopSlotFlag[slot] == 1 && 
            ((itemInfo != null && itemInfo.Image == iconName) || goldPath == iconName))
        {
            return;
        }

        string path = string.Empty;
        if (itemInfo != null)
        {
            path = itemInfo.ImagePath;
        }
        else if (pair.Value[itemIndex] == -1)
        {
            // An id of -1 has no item entry and maps to the gold icon texture.
            path = "Texture/ItemIcons/" + goldPath;
        }
        if (!string.IsNullOrEmpty(path))
        {
            // Whether the raw art file exists under that project path decides the fourth
            // HandyBuild argument, which receives the negation of the result.
            bool dynamicBuild = File.Exists("Assets/__RawArtData/Resources/" + path + ".png");
            BuilderFactory.Instance.HandyBuild(itemSlot[slot], path, null, !dynamicBuild, false, string.Empty);
        }

        // Drawing the last entry of a slot marks it stopped, shows its stop effect and swaps the
        // spin sound for a stop sound. The gold icon (-1) gets its own special sound.
        if (isEnd)
        {
            stopSlotFlag[slot] = 1;
            ShowItemStopEffect(slot, true);

            AudioManager.Instance.StopSound("sfx_city_jackpot_start");
            if (pair.Value[itemIndex] != -1)
            {
                AudioManager.Instance.StopAndPlaySound("sfx_city_jackpot_item");
            }
            else
            {
                AudioManager.Instance.StopAndPlaySound("sfx_city_jackpot_item_special");
            }
        }
    }

    /// <summary>
    /// Starts true so that closing the dialog without spinning skips the collection in OnClose.
    /// </summary>
    bool rewardCollected = true;
    void ShowWinCollectEffect(long winType, long winRewardId)
    {
        rewardCollected = true;

        // The base reward configured in the game config is added to the animation first, for every
        // result.
        RewardsCollectionAnimator.Instance.Clear();
        // base gold
        ItemRewardInfo.Data baseRewardInfoData = new ItemRewardInfo.Data();
        ItemStaticInfo baseRewardInfo = JackpotPayload.Instance.BaseRewardInfo;
        if (baseRewardInfo != null)
        {
            baseRewardInfoData.icon = baseRewardInfo.ImagePath;
            baseRewardInfoData.count = JackpotPayload.Instance.BaseRewardCount;
            RewardsCollectionAnimator.Instance.items.Add(baseRewardInfoData);
        }

        switch (winType)
        {
            case -1:
                break;
            // A result with no win collects only the base reward. -1 breaks out of the first
            // switch, and the second switch then sends it to its default return.
            case CasinoFunHelper.WinType.NO_WIN:
                RewardsCollectionAnimator.Instance.CollectItems(false);
                return;
        }

        // otherwise, calc the item Count
        int itemCount = 0;
        // Only X1_WIN and X5_WIN go on. They queue one or five copies of the won item's icon, each
        // with a count of 1; any other type stops here.
        switch (winType)
        {
            case CasinoFunHelper.WinType.X1_WIN:
                itemCount = 1;
                break;
            case CasinoFunHelper.WinType.X5_WIN:
                itemCount = 5;
                break;
            default:
                return;
        }

        ItemRewardInfo.Data itemRewardInfoData = new ItemRewardInfo.Data();
        ResRewardsInfo.Data resRewardInfoData = new ResRewardsInfo.Data();
        itemRewardInfoData.count = resRewardInfoData.count = 1;
        var item = ConfigManager.inst.DB_Items.GetItem(winRewardId);
        if (item != null)
        {
            ItemBag.ItemType itemType = item.Type;
            itemRewardInfoData.icon = item.ImagePath;
            for (int i = 0; i < itemCount; ++i)
            {
                RewardsCollectionAnimator.Instance.items.Add(itemRewardInfoData);
            }
            RewardsCollectionAnimator.Instance.CollectItems(false);
            return;
        }
    }

    void ClearStatus()
    {
        // Clears every stop flag and hides all slot and big-win effects, so a new spin starts from
        // a plain state.
        for (int i = 0; i < stopSlotFlag.Length; ++i)
        {
            stopSlotFlag[i] = 0;
        }

        for (int i = 0; i < itemStopEffect.Length; ++i)
        {
            NGUITools.SetActive(itemStopEffect[i], false);
            NGUITools.SetActive(itemSingleMultiEffect[i], false);
            NGUITools.SetActive(itemFiveMultiEffect[i], false);
        }
        NGUITools.SetActive(crystalBallEffect, false);
        NGUITools.SetActive(bigWinCoinEffect, false);
        NGUITools.SetActive(bigWinFireworkEffect, false);
    }

    void ShowItemStopEffect(int slot, bool show = true)
    {
        NGUITools.SetActive(itemStopEffect[slot], show);
    }

    void ShowItemWinEffect(long winType, long winRewardId, List<KeyValuePair<int, List<long>>> jackpotData)
    {
        // For each slot whose final item equals the reward id, the effect matching the win type is
        // switched on. For a jackpot win, the big-win effects appear and the ranking is rebuilt.
        int jackpotSlotCount = ConfigManager.inst.DB_CasinoJackpot.JackpotSlotCount;
        for (int i = 0; i < jackpotSlotCount; ++i)
        {
            var pair = jackpotData.Find((x) => x.Key == i);

            if (pair.Value[pair.Value.Count - 1] == winRewardId)
            {
                switch (winType)
                {
                    case CasinoFunHelper.WinType.X1_WIN:
                        NGUITools.SetActive(itemSingleMultiEffect[pair.Key], true);
                        break;
                    case CasinoFunHelper.WinType.X5_WIN:
                        NGUITools.SetActive(itemFiveMultiEffect[pair.Key], true);
                        break;
                    case CasinoFunHelper.WinType.JACKPOT_WIN:
                        NGUITools.SetActive(bigWinCoinEffect, true);
                        NGUITools.SetActive(bigWinFireworkEffect, true);
                        ClearData();
                        ShowRankingContent();
                        break;
                    default:
                        break;
                }
            }
        }

        switch (winType)
        {
            case CasinoFunHelper.WinType.X1_WIN:
            case CasinoFunHelper.WinType.X5_WIN:
                AudioManager.Instance.StopAndPlaySound("sfx_city_jackpot_win");
                break;
            case CasinoFunHelper.WinType.JACKPOT_WIN:
                AudioManager.Instance.StopAndPlaySound("sfx_city_jackpot_win_special");
                break;
            default:
                break;
        }
    }

    void ShowCrystalEffect(bool show = true)
    {
        NGUITools.SetActive(crystalBallEffect, show);
    }

    /// <summary>
    /// -1 means no slot has stopped yet. Play2WinJackpot, UpdateJackpotContent and
    /// PrepareStopJackpot all read or set this value. stopSlotFlag holds five entries, so slot
    /// indexes must stay below 5.
    /// </summary>
    int stopSlotIndex = -1;
    float stopTimeDuration = 1.05f;
    int[] stopSlotFlag = new int[5];
    IEnumerator PrepareStopJackpot()
    {
        yield return null;

        int jackpotSlotCount = ConfigManager.inst.DB_CasinoJackpot.JackpotSlotCount;
        // Slot 0 stops right after the first frame, and each later slot stops 1.05 s after the one
        // before. With 5 slots, the last one stops about 4.2 s after slot 0.
        stopSlotIndex = -1;
        for (int i = 0; i < jackpotSlotCount; ++i)
        {
            stopSlotIndex++;
            yield return new WaitForSeconds(stopTimeDuration);
        }
    }

    void ShowJackpotDefaultContent()
    {
        // When the dialog opens, each slot shows the last item of the saved data instead of a live
        // spin.
        var jackpotData = CasinoFunHelper.Instance.JackpotFakeSavedData;

        int jackpotSlotCount = ConfigManager.inst.DB_CasinoJackpot.JackpotSlotCount;
        int itemEachSlotCount = ConfigManager.inst.DB_CasinoJackpot.ItemEachSlotCount;

        for (int i = 0; i < jackpotSlotCount; ++i)
        {
            var pair = jackpotData.Find((x) => x.Key == i);
            int itemIndex = pair.Value.Count - 1;
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(pair.Value[itemIndex]);
            if (itemInfo != null)
            {
                BuilderFactory.Instance.HandyBuild(itemSlot[i], itemInfo.ImagePath, null, true, false, string.Empty);
            }
            else if (pair.Value[itemIndex] == -1)
            {
                BuilderFactory.Instance.HandyBuild(itemSlot[i], "Texture/ItemIcons/icon_jackpot_gold", null, true, false, string.Empty);
            }
        }
    }

    void CheckBetButtonStatus(bool enable = true)
    {
        if (propsBetButton == null || coinsBetButton == null)
        {
            return;
        }

        // The props button needs the jackpot coin item in the item config, a quantity of at least
        // CostProps2Play and enable set to true. If the config entry is missing, the button's
        // state is left unchanged.
        var itemInfo = ConfigManager.inst.DB_Items.GetItem("item_jackpot_coin");
        if (itemInfo != null)
        {
            ConsumableItemData cid = DBManager.inst.DB_Item.Get(itemInfo.internalId);
            if (cid != null && cid.quantity >= ConfigManager.inst.DB_CasinoJackpot.CostProps2Play && enable)
            {
                propsBetButton.isEnabled = true;
            }
            else
            {
                propsBetButton.isEnabled = false;
            }
        }

        coinsBetButton.isEnabled = enable;
        costGoldCount.text = Utils.FormatThousands(ConfigManager.inst.DB_CasinoJackpot.CostCoins2Play.ToString());
        if (PlayerData.inst.userData.currency.gold < ConfigManager.inst.DB_CasinoJackpot.CostCoins2Play)
        {
            costGoldCount.color = Color.red;
        }
        else
        {
            costGoldCount.color = costGoldTextColor;
        }
    }

    void CheckJackpotRankStatus()
    {
        JackpotPayload.Instance.UpdateDataByCache();
    }

    void AddEventHandler()
    {
        // Removing the handler before adding it keeps a single subscription when the dialog is
        // shown again without having been hidden.
        JackpotPayload.Instance.onJackpotDataUpdated -= OnJackpotDataUpdated;
        JackpotPayload.Instance.onJackpotDataUpdated += OnJackpotDataUpdated;
    }

    void RemoveEventHandler()
    {
        JackpotPayload.Instance.onJackpotDataUpdated -= OnJackpotDataUpdated;
    }
}
