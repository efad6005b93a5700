/*
 * Dialog for alliance hero hall ceremonies: it shows the player's valor coin balance, the current
 * sacrifice entries and buttons for the store, the log and organizing a ceremony. OnOpen fills the
 * static labels and currency, asks ValhallaPayload for data, and builds the wrap list when the
 * reply succeeds. While the dialog is open, database events rebuild the whole list whenever an
 * entry is created or removed, and user changes refresh the currency. OnClose removes every
 * subscription that OnOpen added.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class ValhallaCeremonyDlg : Dialog
{
    [Header("Button")]
    public UIButton ReturnBtn;
    public UIButton CloseBtn;
    public UIButton RecordBtn;
    public UILabel RecordLabel;
    public UIButton ReadyBtn;
    public UILabel ReadyLabel;
    public HelpBtnComponent Help;
    [Space(5), Header("Currency")]
    public UIButton CurrencyBtn;
    public UITexture CurrencyIcon;
    public UILabel CurrencyLabel;
    public UILabel CurrencyValue;
    [Header("Ceremony Tips")]
    public UILabel TipsLabel;
    public UILabel DlgTitleLabel;
    [Header("Item GameObject")]
    public GameObject ItemTemplate;
    public Transform ItemRoot;
    public UILabel NoneData;
    Dictionary<string, ValhallaCeremonyItem> itemMap;

    /// <summary>
    /// At most four item objects are created; the wrap list reuses them for longer lists.
    /// </summary>
    private readonly int maxCacheItemCount = 4;
    List<AllianceSacrificeData> LogContentList;

    struct StringKey
    {
        public const string Tile = "alliance_hero_hall_offering_title";
        public const string Exchange = "alliance_hero_hall_store_title";
        public const string Record = "alliance_hero_hall_ceremony_log_title";
        public const string Ready = "alliance_hero_hall_organize_ceremony_title";
        public const string Tips = "alliance_hero_hall_ceremony_rewards_description";
        public const string None = "alliance_hero_hall_store_no_ceremony_description";
        public const string Help = "help_alliance_hero_hall_ceremony";
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        UpdateCurrency(PlayerData.inst.uid);
        UpdateStaticInfo();
        // The reply may arrive after the dialog is gone; Unity's null comparison on this catches a
        // destroyed object, so the list is not built on it.
        ValhallaPayload.Instance.RequestValhallaData((ret, data) =>
        {
            if (ret && null != this)
            {
                UpdateWarpContent();
            }
        });
        AddOrRemoveFunctionEvent(true);
        // Opening the dialog resets the sacrifice count to zero and raises the change event so
        // listeners can update.
        DBManager.inst.DB_AllianceSacrifice.SacrificeCount = 0;
        ValhallaPayload.Instance.FireSacrificeCountChangedEvent();
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        AddOrRemoveFunctionEvent(false);
        if (itemMap == null) return;
        // Copies the values to a list before destroying them, then drops the map.
        List<ValhallaCeremonyItem> itemList = System.Linq.Enumerable.ToList(itemMap.Values); ;
        for (int i = itemList.Count - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(itemList[i]);
        }
        itemMap.Clear();
        itemMap = null;
    }

    private void UpdateStaticInfo()
    {
        Help.ID = StringKey.Help;
        DlgTitleLabel.text = ScriptLocalization.Get(StringKey.Tile, true);
        CurrencyLabel.text = ScriptLocalization.Get(StringKey.Exchange, true);
        RecordLabel.text = ScriptLocalization.Get(StringKey.Record, true);
        ReadyLabel.text = ScriptLocalization.Get(StringKey.Ready, true);
        TipsLabel.text = ScriptLocalization.Get(StringKey.Tips, true);
    }

    /// <summary>
    /// Also serves as the DB_User change handler, which passes a user id; changes to other users
    /// are ignored.
    /// </summary>
    private void UpdateCurrency(long userId)
    {
        if (PlayerData.inst.uid != userId)
        {
            return;
        }
        BuilderFactory.Instance.HandyBuild(CurrencyIcon, ValhallaPayload.Instance.ValorCoinImagePath, null, true, true, string.Empty);
        CurrencyValue.text = Utils.FormatThousands(PlayerData.inst.userData.ValorCoin.ToString());
    }

    private void UpdateWarpContent()
    {
        // Rebuilds from scratch each time: it re-reads all entries, then removes the existing item
        // objects before creating new ones.
        LogContentList = DBManager.inst.DB_AllianceSacrifice.GetAll();
        ClearChild();

        if (NoneData != null)
        {
            // A null or empty list shows the "none" text and returns before any wrap setup; this
            // check runs only when NoneData is assigned.
            if (LogContentList == null || LogContentList.Count < 1)
            {
                NoneData.gameObject.SetActive(true);
                NoneData.text = ScriptLocalization.Get(StringKey.None, true);
                return;
            }
            else
            {
                NoneData.gameObject.SetActive(false);
            }
        }
        // Creates min(4, Count) items; for example, 7 entries create 4 items and 2 entries create
        // 2.
        int totalItem = (maxCacheItemCount > LogContentList.Count ? LogContentList.Count : maxCacheItemCount);
        UIWrapContentEx warpContent = ItemRoot.transform.GetComponent<UIWrapContentEx>();
        if (warpContent == null)
        {
            warpContent = ItemRoot.gameObject.AddComponent<UIWrapContentEx>();
        }
        warpContent.cullContent = false;
        warpContent.minIndex = -LogContentList.Count + 1;
        warpContent.maxIndex = 0;
        warpContent.itemHeight = 392;
        warpContent.itemWidth = 2360;
        warpContent.enabled = false;
        // Since this method runs again on every create or remove event, clearing the delegate
        // first keeps OnInitializeItem from being subscribed more than once.
        warpContent.onInitializeItem = null;
        warpContent.onInitializeItem += OnInitializeItem;
        for (int i = 0; i < totalItem; ++i)
        {
            CreateItem(i);
        }
        warpContent.enabled = true;
        warpContent.RePositionsWithUnActive();
    }

    private void ClearChild()
    {
        // Destroy takes effect at the end of the frame, so DetachChildren also takes the old items
        // out of ItemRoot right away; the new items and the wrap component then see only fresh
        // children.
        for (int i = ItemRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(ItemRoot.GetChild(i).gameObject);
        }
        ItemRoot.DetachChildren();
    }

    void CreateItem(int index)
    {
        GameObject sqad_task_item = Instantiate<GameObject>(ItemTemplate);
        sqad_task_item.gameObject.SetActive(true);
        sqad_task_item.transform.SetParent(ItemRoot);
        sqad_task_item.transform.localPosition = Vector3.zero;
        sqad_task_item.transform.localScale = Vector3.one;
    }

    void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // Negative real indices are skipped, so LogContentList is only indexed from zero upward.
        if (realIndex < 0) return;

        go.gameObject.name = "item_w:" + wrapIndex + "_r:" + realIndex;
        AllianceSacrificeData data = LogContentList[realIndex];
        ValhallaCeremonyItem item = go.GetComponent<ValhallaCeremonyItem>();
        item.SetData(data);
        item.gameObject.SetActive(true);

    }

    /// <summary>
    /// Both database handlers ignore the entry passed in and rebuild the whole list.
    /// </summary>
    private void OnItemCreate(DB.AllianceSacrificeData data)
    {
        UpdateWarpContent();
    }

    private void RemoveSingeItem(AllianceSacrificeData data)
    {
        UpdateWarpContent();
    }

    private void OnCurrencyBtnPreesed()
    {
        ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaStoreDlg");
    }

    /// <summary>
    /// Requests the sacrifice log for the current uid; only a successful reply is decoded into the
    /// popup parameter and opens CeremonyHistoryPopup.
    /// </summary>
    private void OnRecordBtnPreesed()
    {
        var msg = new System.Collections.Hashtable();
        msg["uid"] = PlayerData.inst.uid;
        MessageHub.inst.GetPortByAction("AllianceHallvalor:getSacrificeLog").SendRequest(msg, (ret, sourceData) => {
            if (ret)
            {
                CeremonyHistoryPopup.Parameter parameter = new CeremonyHistoryPopup.Parameter();
                parameter.Decode(sourceData as System.Collections.ArrayList);
                UIManager.inst.OpenPopup("Valhalla/CeremonyHistoryPopup", parameter);
            }
        });
    }

    private void OnReadyBtnPreesed()
    {
        UIManager.inst.OpenDlg("Valhalla/PreparationCeremonyDlg", null, true, true);
    }

    private void OnCloseBtnPreesed()
    {
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Every add has a matching remove, so each open and close pair leaves no handler behind on the
    /// database events or the buttons.
    /// </summary>
    void AddOrRemoveFunctionEvent(bool add)
    {
        if (add)
        {
            DBManager.inst.DB_User.onDataChanged += UpdateCurrency;
            DBManager.inst.DB_AllianceSacrifice.OnDataCreate += OnItemCreate;
            DBManager.inst.DB_AllianceSacrifice.OnDataRemove += RemoveSingeItem;
            EventDelegate.Add(ReturnBtn.onClick, OnBackButtonPress);
            EventDelegate.Add(CloseBtn.onClick, OnCloseBtnPreesed);
            EventDelegate.Add(CurrencyBtn.onClick, OnCurrencyBtnPreesed);
            EventDelegate.Add(RecordBtn.onClick, OnRecordBtnPreesed);
            EventDelegate.Add(ReadyBtn.onClick, OnReadyBtnPreesed);
        }
        else
        {
            DBManager.inst.DB_AllianceSacrifice.OnDataCreate -= OnItemCreate;
            DBManager.inst.DB_AllianceSacrifice.OnDataRemove -= RemoveSingeItem;
            EventDelegate.Remove(ReturnBtn.onClick, OnBackButtonPress);
            EventDelegate.Remove(CloseBtn.onClick, OnCloseBtnPreesed);
            EventDelegate.Remove(CurrencyBtn.onClick, OnCurrencyBtnPreesed);
            EventDelegate.Remove(RecordBtn.onClick, OnRecordBtnPreesed);
            EventDelegate.Remove(ReadyBtn.onClick, OnReadyBtnPreesed);
            DBManager.inst.DB_User.onDataChanged -= UpdateCurrency;
        }
    }
}
