/*
 * Hosts a shop panel and an item store panel and shows one at a time, based on a button bar,
 * together with the gold amount and an NPC portrait. While the dialog is open, user data events
 * keep the gold label current. On close it disposes both panels, clears new-item markers and
 * queues a pending dragon knight level-up popup.
 */
using UI;
using DB;

public class ItemStoreAndShopDlg : Dialog
{
    public UIButtonBar buttonBar;
    public ShopDlg shop;
    public ItemStoreDlg itemStore;

    public UILabel gold;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // This first value is replaced by the formatted gold amount on the next user data update
        // for the local player.
        gold.text = PlayerData.inst.hostPlayer.Currency.ToString();
        buttonBar.OnSelectedHandler = OnSelectedHandler;
        // Called directly so a panel appears at open; the handler reads buttonBar.SelectedIndex
        // rather than its argument.
        OnSelectedHandler(1);

        AddEventHandler();

        ShowNpc();
    }

    /// <summary>
    /// Index 1 shows the shop and logs a click trace; any other index shows the item store, and the
    /// shown panel is refreshed.
    /// </summary>
    private void OnSelectedHandler(int index)
    {
        if (buttonBar.SelectedIndex == 1)
        {
            NGUITools.SetActive(shop.gameObject, true);
            NGUITools.SetActive(itemStore.gameObject, false);
            shop.Refresh();

            OperationTrace.TraceClick(ClickArea.PackageShop);
        }
        else
        {
            NGUITools.SetActive(shop.gameObject, false);
            NGUITools.SetActive(itemStore.gameObject, true);
            itemStore.Refresh();
        }
    }

    void OnUserDataUpdate(long uid)
    {
        if (uid == PlayerData.inst.uid)
        {
            UserData data = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
            gold.text = Utils.FormatThousands(data.currency.gold.ToString());
        }
    }

    public void OnAddGoldHandler()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore();
    }

    void AddEventHandler()
    {
        DB.DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
    }

    void RemoveEventHandler()
    {
        DB.DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        RemoveEventHandler();

        shop.Dispose();
        itemStore.Dispose();

        ItemBag.Instance.ClearNewItems();
        DragonKnightData data = PlayerData.inst.dragonKnightData;
        // The flag is cleared before the popup is queued, so each level-up produces one popup.
        if (data != null && data.IsLevelUp)
        {
            data.IsLevelUp = false;
            DragonKnightLevelUpPopup.Parameter paramter = new DragonKnightLevelUpPopup.Parameter();
            paramter.dragonKnightData = data;
            UIManager.inst.priorityPopupQueue.OpenPopup("DragonKnight/DragonKnightLevelUpPopup", paramter);
        }
    }

    /// <summary>
    /// Missing child objects or textures are skipped without error.
    /// </summary>
    void ShowNpc() {
        UnityEngine.Transform t = this.transform.Find("Content/npc");
        if(t) {
            UITexture texture = t.GetComponent<UITexture>();
            if(texture) {                         
                Utils.SetPortrait(texture, "Texture/STATIC_TEXTURE/tutorial_npc");
            }
        }
    }
}
