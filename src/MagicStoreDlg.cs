/*
 * Runs the magic store dialog: a list of goods bought with token items, a strip showing the token
 * items the player holds, and a paid or free manual refresh. OnOpen builds slots from the local
 * store data when the current cycle still has time left, then subscribes to the per-second tick
 * and to bag changes; OnClose undoes those subscriptions. OnSecond drives the countdown, asks
 * Reload for new goods once it runs out, and recolors slot prices. Purchase, refresh and reload
 * responses are written into DB_Local_MagicStore first, then RefreshDlg replaces one slot or all
 * of them with an animation.
 */
using DB;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System;
using UI;
using UnityEngine;

public class MagicStoreDlg : UI.Dialog
{
    /// <summary>
    /// Inspector-assigned widgets; items holds the live slots in goods order, and costItems maps
    /// each cost item id to its widget.
    /// </summary>
    [System.Serializable]
    protected class Panel
    {
        public UILabel leftDiscription = null;
        public UILabel resFood = null;
        public UILabel resWood = null;
        public UILabel resOre = null;
        public UILabel resSilver = null;
        public UILabel refreshLeftTime = null;

        public Transform refreshCostContainer = null;
        public UILabel refreshCost = null;
        public UILabel refresh_free = null;
        public UIButton BT_refresh = null;

        public UITexture TT_PlayceHolder = null;

        public MagicStoreItemSlot itemSlotOrg = null;
        public UIScrollView scrollView = null;
        public UITable itemTabel = null;
        public List<MagicStoreItemSlot> items = null;

        public UITable costItemsGrid;
        public MagicStoreCostItem costItemPrefab;

        public UILabel curGold;

        public Dictionary<long, MagicStoreCostItem> costItems = new Dictionary<long, MagicStoreCostItem>();
    }
    /// <summary>
    /// Server timestamp at which the current goods expire, set from magicStoreUpdateTime by OnOpen
    /// and UpdateData.
    /// </summary>
    private int NextRefreshTime = 0;
    [SerializeField]
    protected Panel panel = null;
    /// <summary>
    /// False until slots are built, so Reload's callback can build them if OnOpen skipped that
    /// because the cycle had already expired.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// True while a full replace runs, so OnSecond leaves slot prices alone.
    /// </summary>
    private bool mBlockFlag = false;
    /// <summary>
    /// Seconds between slot replacements in ReplaceAll.
    /// </summary>
    float gap = 0.5f;

    void Start()
    {
        UIViewport viewport = GetComponentInChildren<UIViewport>();
        if (null != viewport)
        {
            viewport.sourceCamera = UIManager.inst.ui2DCamera;
        }
    }

    public void OpenMagicSelter()
    {
        UIManager.inst.OpenDlg("MagicSelterDlg");
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Rounds the last update down to the start of its 86400-second day and adds one day: an
        // update at 100000 gives 86400 + 86400 = 172800.
        NextRefreshTime = PlayerData.inst.magicStoreUpdateTime / 86400 * 86400 + 86400;
        int time = NextRefreshTime - NetServerTime.inst.ServerTimestamp;
        // When time is already up, no slots are built here; OnSecond then calls Reload, and its
        // callback builds them once a goods list arrives.
        if (time > 0)
        {
            UpdateData();

            InitItems();
            initialized = true;
        }

        BuilderFactory.Instance.Build(panel.TT_PlayceHolder, "Texture/GUI_Textures/npc_store_character", null);
        AddEventHandler();
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
        // Both a change and a removal of a bag item refresh the matching cost widget's count.
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChange;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataChange;
    }

    private void OnItemDataChange(long itemid)
    {
        // Only ids already shown in the cost strip are refreshed; any other id is ignored.
        if (panel.costItems.ContainsKey(itemid))
        {
            panel.costItems[itemid].Refresh();
        }
    }

    private void RemoveEventHandler()
    {
        // Unsubscribes from the oscillator only while IsAvailable reports that it exists.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChange;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChange;
    }

    private void InitItems()
    {
        // A null goods list leaves the table empty.
        List<long> goods = DBManager.inst.DB_Local_MagicStore.GetGoods();
        if (goods == null)
        {
            return;
        }
        for (int i = 0; i < goods.Count; i++)
        {
            GameObject go = NGUITools.AddChild(panel.itemTabel.gameObject, panel.itemSlotOrg.gameObject);
            // Names start at item_slot_100, so slot i is named item_slot_(100 + i).
            go.name = string.Format("item_slot_{0}", 100 + i);
            go.SetActive(true);
            MagicStoreItemSlot.Data data = new MagicStoreItemSlot.Data();
            data.itemInteranlId = goods[i];
            // inIndex is the zero-based slot position that the buy callback later hands back.
            data.inIndex = i;
            data.onBuyButtonClickEvent = OnBuyButtonClick;
            MagicStoreItemSlot itemSlot = go.GetComponent<MagicStoreItemSlot>();
            itemSlot.Init(data);
            panel.items.Add(itemSlot);
        }
        panel.itemTabel.Reposition();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        BuilderFactory.Instance.Release(panel.TT_PlayceHolder);
        RemoveEventHandler();
        // Disposing each cost widget releases its textures; clearing the map means the next open
        // creates fresh widgets through GetCostItem.
        foreach (var item in panel.costItems.Values)
        {
            if (item != null)
            {
                item.Dispose();
            }
        }
        panel.costItems.Clear();
    }

    private void OnSecond(int serverTime)
    {
        // Once expired, the countdown shows zero and Reload is called on every tick; Reload itself
        // decides whether to contact the server.
        int time = NextRefreshTime - serverTime;
        if (time <= 0)
        {
            time = 0;
            Reload();
        }
        panel.refreshLeftTime.text = Utils.FormatTime(time, false, false, true);
        panel.curGold.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());
        // Skipped during a full replace, while slots are being swapped out.
        if (!mBlockFlag)
        {
            for (int i = 0; i < panel.items.Count; i++)
            {
                panel.items[i].RefreshCost();
            }
        }
    }

    private void UpdateData()
    {
        // Same day rounding as in OnOpen, recomputed here so a reload that moved
        // magicStoreUpdateTime also moves the countdown.
        NextRefreshTime = PlayerData.inst.magicStoreUpdateTime / 86400 * 86400 + 86400;
        int time = NextRefreshTime - NetServerTime.inst.ServerTimestamp;
        if (time <= 0)
        {
            time = 0;
        }
        panel.refreshLeftTime.text = Utils.FormatTime(time, false, false, true);
        panel.refreshLeftTime.text = Utils.FormatTime(time, false, false, true);
        panel.refreshLeftTime.text = Utils.FormatTime((NextRefreshTime - NetServerTime.inst.ServerTimestamp), false, false, true);
        // Cost strip and refresh price are rebuilt from the current bag and buy count.
        RefreshCostItems();
        ResfreshCost();
    }

    private void RefreshDlg(int index = -1)
    {
        UpdateData();
        
        // -1 means every slot: slots are replaced one by one while the refresh and buy buttons
        // stay disabled until ReplaceAll finishes.
        if (index == -1)
        {
            StartCoroutine(ReplaceAll());
            panel.BT_refresh.isEnabled = false;
            SetItemsButtonEnable(false);
        }
        else
        {
            ReplaceItem(index);
        }
    }
    private void SetItemsButtonEnable(bool enable)
    {
        for (int i = 0, max = panel.items.Count; i < max; i++)
        {
            panel.items[i].ButtonEnable = enable;
        }
        // mBlockFlag is kept as the inverse of the buttons' enabled state.
        mBlockFlag = !enable;
    }
    private IEnumerator ReplaceAll()
    {
        List<long> items = DBManager.inst.DB_Local_MagicStore.GetGoods();
        // With gap 0.5 and eight goods, the last slot starts replacing about 3.5 s after the
        // first, and the buttons come back 0.5 s later.
        for (int i = 0; i < items.Count; i++)
        {
            ReplaceItem(i);
            yield return new WaitForSeconds(gap);
        }
        panel.BT_refresh.isEnabled = true;
        SetItemsButtonEnable(true);
    }
    private void ReplaceItem(int index)
    {
        MagicStoreItemSlot.Data data = new MagicStoreItemSlot.Data();
        List<long> items = DBManager.inst.DB_Local_MagicStore.GetGoods();
        // index must be valid in both the goods list and panel.items; the new Data carries the
        // same buy callback that InitItems gave.
        data.itemInteranlId = items[index];
        data.inIndex = index;
        data.onBuyButtonClickEvent = OnBuyButtonClick;
        DynamicReplaceAnimator movementAnim = new DynamicReplaceAnimator();
        movementAnim.PlayReplaceAnimation(panel.items[index], data);
    }

    public void OnBuyButtonClick(int index)
    {
        BuyItem(index);
    }

    public void OnShowIAP()
    {
        OperationTrace.TraceClickGetMoreButton(base.name);
        Utils.ShowIAPStore();
    }

    private void RefreshCostItems()
    {
        // Cost widgets are reused by item id, and SetData rebuilds only a widget whose item
        // changed.
        List<long> items = ConfigManager.inst.DB_MagicStore.GetAllCostItems();
        for (int i = 0; i < items.Count; i++)
        {
            MagicStoreCostItem item = GetCostItem(items[i]);
            item.SetData(items[i]);
        }
        panel.costItemsGrid.Reposition();
    }

    private MagicStoreCostItem GetCostItem(long itemId)
    {
        if(panel.costItems.ContainsKey(itemId))
        {
            return panel.costItems[itemId];
        }

        GameObject go = NGUITools.AddChild(panel.costItemsGrid.gameObject, panel.costItemPrefab.gameObject);
        NGUITools.SetActive(go, true);
        MagicStoreCostItem item = go.GetComponent<MagicStoreCostItem>();
        panel.costItems.Add(itemId, item);
        return item;
    }

    private void ResfreshCost()
    {
        // The price depends on buyTimes in the local store data; a price of 0 or less shows the
        // free label instead.
        int price = ConfigManager.inst.DB_MagicStoreRefreshPrice.GetPrice((int)DBManager.inst.DB_Local_MagicStore.buyTimes);
        if (price > 0)
        {
            panel.refreshCostContainer.gameObject.SetActive(true);
            panel.refresh_free.gameObject.SetActive(false);
            panel.refreshCost.text = price.ToString();
            // Red when gold is short, e.g. a price of 50 with 40 gold.
            if (price > PlayerData.inst.userData.currency.gold)
            {
                panel.refreshCost.color = Color.red;
            }
            else
            {
                panel.refreshCost.color = Color.white;
            }
        }
        else
        {
            panel.refreshCostContainer.gameObject.SetActive(false);
            panel.refresh_free.gameObject.SetActive(true);
        }
    }

    public void Reload()
    {
        int oldTime = PlayerData.inst.magicStoreUpdateTime;
        int now = NetServerTime.inst.ServerTimestamp;
        // Reloads only when now falls in a later 7200-second window than the last update: 7000 and
        // 7300 give 0 and 1, so it sends; 7300 and 14000 both give 1, so it does not.
        if (oldTime / 7200 < now / 7200)
        {
            HubPort port = MessageHub.inst.GetPortByAction("magicStore:loadGoods");
            // Written before the request, so the per-second calls that follow fail the window
            // check and do not send again.
            PlayerData.inst.magicStoreUpdateTime = NetServerTime.inst.ServerTimestamp;
            port.SendRequest(null, (success, result) =>
            {
                DBManager.inst.DB_Local_MagicStore.Update(result, NetServerTime.inst.ServerTimestamp);
                // The first load after an expired open builds the slots; later loads replace them.
                if (!initialized)
                {
                    UpdateData();
                    InitItems();
                    initialized = true;
                }
                else
                {
                    RefreshDlg();
                }
            });
        }
    }
    public void BuyItem(int slotIndex)
    {
        long goodsId = panel.items[slotIndex].npcStoreItemInteranlId;
        // The goods config and reward item are looked up before the request, so the reward display
        // uses the goods that were in the slot when it was tapped.
        MagicStoreInfo info = ConfigManager.inst.DB_MagicStore.GetData(goodsId);
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.RewardItemId);
        HubPort port = MessageHub.inst.GetPortByAction("magicStore:buyGoods");
        // Server slot ids are one-based: slot index 0 is sent as slot_id 1.
        port.SendRequest(Utils.Hash("uid", PlayerData.inst.uid, "slot_id", slotIndex + 1), (success, result) =>
        {
            // The store data and this slot are refreshed whatever the outcome; the reward
            // animation and sound play only on success.
            DBManager.inst.DB_Local_MagicStore.Update(result, NetServerTime.inst.ServerTimestamp);
            RefreshDlg(slotIndex);
            if (success)
            {
                RewardsCollectionAnimator.Instance.Clear();
                ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                data.count = info.RewardValue;
                data.icon = itemInfo.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(data);
                RewardsCollectionAnimator.Instance.CollectItems();
                AudioManager.Instance.PlaySound("sfx_city_trading_post_buy", false);
            }
        });
    }

    public void OnRunesClicked()
    {
        OperationTrace.TraceClickGetMoreButton(base.name);
        Utils.ShowIAPStore();
    }

    public void Refresh()
    {
        int price = ConfigManager.inst.DB_MagicStoreRefreshPrice.GetPrice((int)DBManager.inst.DB_Local_MagicStore.buyTimes);
        // A paid refresh asks first through the gold popup showing the price, while a free one is
        // sent at once; both paths store the response, replace all slots and play the refresh
        // sound.
        if (price > 0)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", price.ToString());
            UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter()
            {
                confirmButtonClickEvent = () =>
                {
                    MessageHub.inst.GetPortByAction("magicStore:refreshGoods").SendRequest(null, (success, result) =>
                    {
                        DBManager.inst.DB_Local_MagicStore.Update(result, NetServerTime.inst.ServerTimestamp);
                        RefreshDlg();
                        AudioManager.Instance.PlaySound("sfx_city_trading_post_refresh", false);
                    });
                },
                description = ScriptLocalization.GetWithPara("confirm_gold_spend_trading_post_refresh_desc", para, true),
                goldNum = price,
            });
        }
        else
        {
            MessageHub.inst.GetPortByAction("magicStore:refreshGoods").SendRequest(null, (success, result) =>
            {
                DBManager.inst.DB_Local_MagicStore.Update(result, NetServerTime.inst.ServerTimestamp);
                RefreshDlg();
                AudioManager.Instance.PlaySound("sfx_city_trading_post_refresh", false);
            });
        }
    }
}
