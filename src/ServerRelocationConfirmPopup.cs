/*
 * Confirms a kingdom relocation, or a return when Parameter.IsRepent is set, and shows what the
 * player can take along. It fetches quick-use item IDs from ServerRelocationManager and then fills
 * a pooled grid of owned items. It also builds two resource grids from the storehouse protection
 * value. A manager event refreshes both grids after items are used. Confirming closes the popup
 * first, then sends either a relocation item use or a go-back request, and marks a lite restart
 * once that succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerRelocationConfirmPopup : UI.Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        /// <summary>
        /// When true, the popup confirms a return instead of a new relocation. Only the alert text
        /// and the confirm action change.
        /// </summary>
        public bool IsRepent;
    }

    public UILabel LabelTitle;
    public UILabel LabelAlert;
    public UILabel LabelTip;
    public UILabel LabelButtonConfirm;

    public ItemIconRenderer ItemTemplate;
    public UIGrid GridItem;

    public GameObject ItemPortableResTemplate;
    public UIGrid GridItemPortableRes;

    public GameObject ItemCityResTemplate;
    public UIGrid GridItemCityRes;

    public UIButton ButtonUse;
    public UIButton ButtonGoto;
    public UIButton ButtonConfirm;
    public UIButton ButtonCancel;
    
    /// <summary>
    /// Item icons are taken from and returned to this pool rather than created anew. ItemList
    /// tracks the icons currently taken out.
    /// </summary>
    GameObjectPool poolItem = new GameObjectPool();
    List<ItemIconRenderer> ItemList = new List<ItemIconRenderer>();

    bool isRepent = false;

    /// <summary>
    /// The four lookup tables share the same resource keys. Each resource name passed to the Create
    /// methods below must be present in every table, or the lookup throws.
    /// </summary>
    static private Dictionary<string, string> RES_UNLOCK_DIC = new Dictionary<string, string>()
    {
        {"wood", "stronghold_level_unlock_wood"},
        {"food", "stronghold_level_unlock_food"},
        {"ore", "stronghold_level_unlock_ore"},
        {"silver", "stronghold_level_unlock_silver"},
    };

    static private Dictionary<string, string> RES_LOAD_DIC = new Dictionary<string, string>()
    {
        {"wood", "wood_load"},
        {"food", "food_load"},
        {"ore", "ore_load"},
        {"silver", "silver_load"},
    };

    static private Dictionary<string, string> RES_ICON_DIC = new Dictionary<string, string>()
    {
        {"wood", "wood_icon"},
        {"food", "food_icon"},
        {"ore", "ore_icon"},
        {"silver", "silver_icon"},
    };

    static private Dictionary<string, DB.CityResourceInfo.ResourceType> RES_TYPE_DIC = new Dictionary<string, DB.CityResourceInfo.ResourceType>()
    {
        {"wood", DB.CityResourceInfo.ResourceType.WOOD},
        {"food", DB.CityResourceInfo.ResourceType.FOOD},
        {"ore", DB.CityResourceInfo.ResourceType.ORE},
        {"silver", DB.CityResourceInfo.ResourceType.SILVER},
    };

    public override void OnShow(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        this.isRepent = param.IsRepent;


        // Both branches set the same title, tip and button text. Only the alert message differs.
        if (!isRepent)
        {
            LabelTitle.text = Utils.XLAT("id_uppercase_warning");
            LabelAlert.text = Utils.XLAT("event_relocate_confirm_teleport_description");
            LabelTip.text = Utils.XLAT("event_relocate_returnable_items_description");
            LabelButtonConfirm.text = Utils.XLAT("id_uppercase_confirm");
        }
        else
        {
            LabelTitle.text = Utils.XLAT("id_uppercase_warning");
            LabelAlert.text = Utils.XLAT("event_relocate_return_confirm_description");
            LabelTip.text = Utils.XLAT("event_relocate_returnable_items_description");
            LabelButtonConfirm.text = Utils.XLAT("id_uppercase_confirm");
        }

        // The use button stays disabled until UpdateItems knows whether any items are left.
        ButtonUse.isEnabled = false;

        this.ItemTemplate.gameObject.SetActive(false);
        this.ItemPortableResTemplate.gameObject.SetActive(false);
        this.ItemCityResTemplate.gameObject.SetActive(false);

        // The icon template becomes the pool source, and GridItem is its parent.
        this.poolItem.Initialize(ItemTemplate.gameObject, GridItem.gameObject);

        // Items used elsewhere trigger this event, so the item list and resource grids can refresh
        // while the popup is open.
        ServerRelocationManager.Instance.OnRequestQuickUseItem += OnRequestQuickUseItem;

        UIEventListener.Get(ButtonUse.gameObject).onClick = OnUseClick;
        UIEventListener.Get(ButtonGoto.gameObject).onClick = OnGotoClick;
        UIEventListener.Get(ButtonConfirm.gameObject).onClick = OnConfirmClick;
        UIEventListener.Get(ButtonCancel.gameObject).onClick = OnCancellick;

        // The grids are filled only after the quick-use ID lists have been requested, inside the
        // callback.
        ServerRelocationManager.Instance.RequestQuickItemIDs(() =>
        {
            SetData();
        });
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        ServerRelocationManager.Instance.OnRequestQuickUseItem -= OnRequestQuickUseItem;

        UIEventListener.Get(ButtonUse.gameObject).onClick = null;
        UIEventListener.Get(ButtonGoto.gameObject).onClick = null;
        UIEventListener.Get(ButtonConfirm.gameObject).onClick = null;
        UIEventListener.Get(ButtonCancel.gameObject).onClick = null;
    }

    /// <summary>
    /// Quick-use IDs come first, then unused ones. An ID present in both lists produces two icons.
    /// </summary>
    private void SetData()
    {
        List<long> idlist = new List<long>();
        idlist.AddRange(ServerRelocationManager.Instance.QuickUseItemList);
        idlist.AddRange(ServerRelocationManager.Instance.UnusedItemList);

        UpdateItems(idlist);
        UpdateRes();
    }

    /// <summary>
    /// Previous icons go back to the pool, then only items with a positive bag count get an icon.
    /// The count is narrowed to int for display.
    /// </summary>
    private void UpdateItems(List<long> itemIDList)
    {
        // 释放旧的item
        for (int i = 0; i < ItemList.Count; i++)
        {
            var comp = ItemList[i];
            poolItem.Release(comp.gameObject);
        }
        ItemList.Clear();

        // 重新填数据
        for (int i = 0; i < itemIDList.Count; i++)
        {
            long itemid = itemIDList[i];
            long count = ItemBag.Instance.GetItemCount(itemid);
            if (count > 0)
            {
                GameObject itemNew = this.poolItem.AddChild(GridItem.gameObject);
                ItemIconRenderer comp = itemNew.GetComponent<ItemIconRenderer>();
                comp.SetData(itemid, string.Empty, false, (int)count);
                itemNew.SetActive(true);
                this.ItemList.Add(comp);
            }
        }
        ItemTemplate.gameObject.SetActive(false);
        GridItem.Reposition();

        // 按钮状态复位
        ButtonUse.isEnabled = (ServerRelocationManager.Instance.HasQuickUseItemsLeft() || ServerRelocationManager.Instance.HasUnuseItemsLeft());
    }

    private void UpdateRes()
    {
        // The storehouse protection value is derived step by step. The highest storehouse level
        // selects a building row, and that row's first benefit ID selects the property definition
        // used to format numbers. A local base benefit is then run through the storage-protect
        // calculation to give storageValue.
        long storageLevel = CityManager.inst.GetHighestBuildingLevelFor("storehouse");
        BuildingInfo buildingInfo = ConfigManager.inst.DB_Building.GetData("storehouse", storageLevel);
        long prpID = 0;
        DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref prpID);
        PropertyDefinition property = ConfigManager.inst.DB_Properties[prpID];
        float baseValue = DB.DBManager.inst.DB_Local_Benefit.Get("prop_storage_protect_base_value").total;// 基础保险量;
        float storageValue = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, "calc_storage_protect");

        // 可用资源
        UIUtils.CleanGrid(GridItemPortableRes);
        // Filled by CreateCityResItem, which shows how much of each resource can be carried.
        CreateCityResItem(property, storageValue, "wood");
        CreateCityResItem(property, storageValue, "food");
        CreateCityResItem(property, storageValue, "ore");
        CreateCityResItem(property, storageValue, "silver");
        ItemPortableResTemplate.gameObject.SetActive(false);
        GridItemPortableRes.Reposition();

        // 城中资源
        UIUtils.CleanGrid(GridItemCityRes);
        // Filled by CreateRelocateResItem, which shows current holdings compared with that carry
        // limit.
        CreateRelocateResItem(property, storageValue, "wood");
        CreateRelocateResItem(property, storageValue, "food");
        CreateRelocateResItem(property, storageValue, "ore");
        CreateRelocateResItem(property, storageValue, "silver");
        ItemCityResTemplate.gameObject.SetActive(false);
        GridItemCityRes.Reposition();
    }

    /// <summary>
    /// A resource is skipped when its unlock config is missing or the stronghold level is below the
    /// gate. Otherwise the carry amount is storageValue divided by that resource's load size. For
    /// example, 100000 with a load of 4 displays 25000.
    /// </summary>
    private void CreateCityResItem(PropertyDefinition property, double storageValue, string resName)
    {
        long starLevel = PlayerData.inst.CityData.mStronghold.mLevel;

        GameConfigInfo resGateInfo = ConfigManager.inst.DB_GameConfig.GetData(RES_UNLOCK_DIC[resName]);
        if (resGateInfo != null)
        {
            int resGate = resGateInfo.ValueInt;
            if (starLevel >= resGate)
            {
                int cityResLoadSize = ConfigManager.inst.DB_GameConfig.GetData(RES_LOAD_DIC[resName]).ValueInt;
                string capacityStr = property.ConvertToDisplayString(storageValue / cityResLoadSize, false, true);


                // Each entry is a fresh instance of the template, removed again by CleanGrid on
                // the next UpdateRes call.
                GameObject resItem = GameObject.Instantiate(ItemPortableResTemplate);
                resItem.transform.SetParent(GridItemPortableRes.transform);
                resItem.transform.localPosition = Vector3.zero;
                resItem.transform.localScale = Vector3.one;
                resItem.SetActive(true);
                resItem.transform.FindChild("LabelRes").GetComponent<UILabel>().text = capacityStr;
                resItem.transform.FindChild("SpriteRes").GetComponent<UISprite>().spriteName = RES_ICON_DIC[resName];
            }
        }
    }

    /// <summary>
    /// Uses the same gate as CreateCityResItem. It shows the current amount in red when it exceeds
    /// the carry amount, and green otherwise. For example, 30000 against 100000 / 4 = 25000 is red.
    /// </summary>
    private void CreateRelocateResItem(PropertyDefinition property, double storageValue, string resName)
    {
        long starLevel = PlayerData.inst.CityData.mStronghold.mLevel;

        GameConfigInfo resGateInfo = ConfigManager.inst.DB_GameConfig.GetData(RES_UNLOCK_DIC[resName]);
        if (resGateInfo != null)
        {
            int resGate = resGateInfo.ValueInt;
            if (starLevel >= resGate)
            {
                double curRes = PlayerData.inst.playerCityData.resources.GetCurrentResource(RES_TYPE_DIC[resName]);
                string capacityInStr = property.ConvertToDisplayString(curRes, false, true);

                int cityResLoadSize = ConfigManager.inst.DB_GameConfig.GetData(RES_LOAD_DIC[resName]).ValueInt;
                bool isOverflow = curRes > storageValue / cityResLoadSize;

                GameObject resItem = GameObject.Instantiate(ItemCityResTemplate);
                resItem.transform.SetParent(GridItemCityRes.transform);
                resItem.transform.localPosition = Vector3.zero;
                resItem.transform.localScale = Vector3.one;
                resItem.SetActive(true);
                resItem.transform.FindChild("LabelRes").GetComponent<UILabel>().text = capacityInStr;
                resItem.transform.FindChild("LabelRes").GetComponent<UILabel>().color = (isOverflow ? Color.red : Color.green);
                resItem.transform.FindChild("SpriteRes").GetComponent<UISprite>().spriteName = RES_ICON_DIC[resName];
            }
        }
    }

    public void OnCloseBtnClicked()
    {
        UI.UIManager.inst.ClosePopup(this.ID, null);
    }

    /// <summary>
    /// Handles the manager event and repeats the same rebuild as SetData.
    /// </summary>
    private void OnRequestQuickUseItem()
    {
        List<long> idlist = new List<long>();
        idlist.AddRange(ServerRelocationManager.Instance.QuickUseItemList);
        idlist.AddRange(ServerRelocationManager.Instance.UnusedItemList);

        UpdateItems(idlist);
        UpdateRes();
    }

    private void OnUseClick(GameObject go)
    {
        // After the request completes, the toast depends on what remains. Quick-use items left
        // gives one message, unused items left gives another, and nothing left reports success.
        ServerRelocationManager.Instance.RequestQuickUseItem(() =>
        {
            if (ServerRelocationManager.Instance.HasQuickUseItemsLeft())
            {
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_event_relocate_item_much"));
            }
            else if (ServerRelocationManager.Instance.HasUnuseItemsLeft())
            {
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_already_no_noble_keys"));
            }
            else
            {
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_use_success"));
            }
        });

    }

    private void OnGotoClick(GameObject go)
    {
        UI.UIManager.inst.ClosePopup(ID, null);
        // Outside city mode, IsRelocating is cleared and the switch to city mode happens under the
        // cloud cover transition.
        if(GameEngine.Instance.CurrentGameMode!=GameEngine.GameMode.CityMode)
        {
            ServerRelocationManager.Instance.IsRelocating = false;
            UI.UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
            });
        }
    }
    
    private void OnConfirmClick(GameObject go)
    {
        // The popup closes before the request is sent, so a failed request leaves no confirmation
        // open.
        UI.UIManager.inst.ClosePopup(ID, null);
        if (!isRepent)
        {
            // The currently selected map tile supplies the target kingdom and coordinates.
            Coordinate from = PVPSystem.Instance.Map.SelectedTile.Location;

            Hashtable postData = new Hashtable();
            postData["kingdom_id"] = from.K;
            postData["map_x"] = from.X;
            postData["map_y"] = from.Y;

            // One relocation item is used. The client restarts in lite mode only when the call
            // reports success.
            ItemBag.Instance.UseItem("item_kingdom_relocate", postData, (ret, data) =>
            {
                if (ret)
                {
                    GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
                }
            }, 1);
        }
        else
        {
            // The return path restarts in lite mode from the completion callback of the go-back
            // request.
            ServerRelocationManager.Instance.RequestGoBack(() =>
            {
                GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
            });
        }
    }

    private void OnCancellick(GameObject go)
    {
        UI.UIManager.inst.ClosePopup(ID, null);
    }
}
