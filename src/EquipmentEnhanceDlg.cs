/*
 * Drives the equipment enhancement dialog. OnShow stores the bag type and preselected item, then
 * Init rebuilds a sorted list of unsold items, selects one, and feeds it to the info panel and the
 * action area. Init also subscribes to inventory and item changes and reruns on each one, keeping
 * the selection while that item still exists; OnHide removes these subscriptions through Dispose.
 * ConfigActionArea turns the next level's steel, scroll and material costs into requireHT plus
 * gold and shortage tables. OnEnhanceBtnClick uses these to choose between a resource popup and
 * SendEnhanceRequest, and a successful enhance reruns Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using I2.Loc;

public class EquipmentEnhanceDlg : Dialog
{
    /// <summary>
    /// Opening arguments; when no listed item has selectedEquipmentItemID, Init selects the first
    /// item instead.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public BagType bagType;
        public long selectedEquipmentItemID = -1;
    }

    public GameObject template;
    public UIGrid grid;
    public UIScrollView scrollView;
    public EquipmentEnhanceInfo info;
    public GameObject empty;
    public UIButton enhanceBtn;
    public GameObject actionArea;
    public UILabel scrollNotEnoughLabel;
    public UILabel maxEnhanceLabel;
    public EquipmentSuitEnhanceItem equipmentSuitEnhanceItem;

    /// <summary>
    /// Id of the selected equipment. It survives Init calls that pass -1, so the selection persists
    /// across refreshes.
    /// </summary>
    private long currentSelectInfoItemID;
    private EquipmentRender current;
    private List<EquipmentRender> contentList;
    private List<long> infos;
    private int normalGold = 0;
    /// <summary>
    /// The missing items and resources for the next enhancement. ConfigActionArea fills them and
    /// OnEnhanceBtnClick reads them to decide whether the resource popup is needed.
    /// </summary>
    private Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);
    private Dictionary<string, long> m_lackRes = new Dictionary<string, long>(4);
    /// <summary>
    /// Holds a "resources" table and an "items" table. It is cleared and rebuilt for each selected
    /// item and passed to the resource popup.
    /// </summary>
    private Hashtable requireHT = new Hashtable();
    private BagType bagType;

    /// <summary>
    /// Rebuilds the whole list. The default -1 keeps the stored selection id, and any other value
    /// replaces it.
    /// </summary>
    private void Init(long currentSelectInfoItemID = -1)
    {
        current = null;

        ClearGrid();

        if(currentSelectInfoItemID != -1)
        {
            this.currentSelectInfoItemID = currentSelectInfoItemID;
        }
        infos = new List<long>();
        List<DB.InventoryItemData> myItems = DB.DBManager.inst.GetInventory(bagType).GetMyItemList();
        for (int i = 0; i < myItems.Count; i++)
        {
            // Items that are in sale are left out of the list.
            if (!myItems[i].InSale)
            {
                infos.Add(myItems[i].itemId);
            }
        }
        Sort(infos);
        contentList = new List<EquipmentRender>();
        for (int i = 0; i < infos.Count; i++)
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, template);
            obj.SetActive(true);
            EquipmentRender render = obj.GetComponent<EquipmentRender>();
            render.OnSelectedHandler = OnSelectedHandler;
            this.contentList.Add(render);
            DB.InventoryItemData inventoryItemData = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(infos[i]);
            render.FeedData(new EquipmentComponentData(inventoryItemData.internalId, inventoryItemData.enhanced, bagType, inventoryItemData.itemId));

            // Selects the render whose id matches the stored one. If none matches, current stays
            // null and the first item is picked below.
            if (render.componentData.itemId == this.currentSelectInfoItemID)
            {
                current = render;
                current.Select = true;
            }
        }
        if (contentList.Count > 0)
        {
            // Fallback selection also updates the stored id, so later refreshes keep this item
            // selected.
            if(current == null)
            {
                current = this.contentList[0];
                current.Select = true;
                this.currentSelectInfoItemID = current.componentData.itemId;
            }
            info.Init(bagType, current.componentData.itemId);
            info.gameObject.SetActive(true);
            actionArea.SetActive(true);
            ConfigActionArea();
        }
        else
        {
            // With no items the button is disabled and the info panel and action area are hidden;
            // the empty marker is turned on further down.
            enhanceBtn.enabled = false;
            info.gameObject.SetActive(false);
            actionArea.SetActive(false);
        }
        grid.repositionNow = true;
        if (current != null)
        {
            // Centering is deferred by 0.05 seconds, until after the reposition requested above.
            // current is checked again because it may be cleared by the time the callback runs.
            Utils.ExecuteInSecs(0.05f, () =>
            {
                if (current != null)
                {
                    CenterOn(current.transform);
                }
            });
        }

        empty.SetActive(contentList.Count == 0);

        UpdateEquipmentSuitEnhanceItem();
        // Removing each handler before adding it keeps a single subscription, even though Init
        // runs again on every inventory or item change.
        DB.DBManager.inst.GetInventory(bagType).onDataRemoved -= OnInventoryChanged;
        DB.DBManager.inst.GetInventory(bagType).onDataRemoved += OnInventoryChanged;
        DB.DBManager.inst.GetInventory(bagType).onDataChanged -= OnInventoryChanged;
        DB.DBManager.inst.GetInventory(bagType).onDataChanged += OnInventoryChanged;
        DB.DBManager.inst.DB_Item.onDataChanged -= OnItemChanged;
        DB.DBManager.inst.DB_Item.onDataChanged += OnItemChanged;
    }

    /// <summary>
    /// Gathers the inventory records of the currently equipped pieces for the suit enhancement
    /// display. Ids not found in the inventory are skipped.
    /// </summary>
    protected void UpdateEquipmentSuitEnhanceItem()
    {
        if (equipmentSuitEnhanceItem)
        {
            List<DB.InventoryItemData> allSuitEquipmentInfos = new List<DB.InventoryItemData>();
            if (bagType == BagType.Hero)
            {
                // Hero equipment comes from the hero record keyed by the player's city id.
                DB.HeroData heroData = DB.DBManager.inst.DB_hero.Get(PlayerData.inst.cityId);
                if (heroData != null)
                {
                    DB.HeroEquipments heroEquipments = heroData.equipments;
                    List<long> equipmentIds = heroEquipments.GetAllEquipments();
                    foreach (var itemId in equipmentIds)
                    {
                        DB.InventoryItemData inventoryItemData = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(itemId);
                        if (inventoryItemData != null)
                        {
                            allSuitEquipmentInfos.Add(inventoryItemData);
                        }
                    }
                }
            }
            else
            {
                // Every other bag type reads the dragon knight record at index 0.
                DB.DragonKnightData knightData = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
                if (knightData != null)
                {
                    DB.HeroEquipments knightEquipments = knightData.equipments;
                    List<long> equipmentIds = knightEquipments.GetAllEquipments();
                    foreach (var itemId in equipmentIds)
                    {
                        DB.InventoryItemData inventoryItemData = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(itemId);
                        if (inventoryItemData != null)
                        {
                            allSuitEquipmentInfos.Add(inventoryItemData);
                        }
                    }
                }
            }
            equipmentSuitEnhanceItem.UpdateUI(allSuitEquipmentInfos, bagType);
        }
    }

    /// <summary>
    /// Uses the midpoint of the panel's second and third world corners as the reference point that
    /// the target is aligned to.
    /// </summary>
    public void CenterOn(Transform target)
    {
        if (scrollView != null && scrollView.panel != null)
        {
            Vector3[] corners = scrollView.panel.worldCorners;
            Vector3 panelBottom = (corners[1] + corners[2]) * 0.5f;
            CenterOn(target, panelBottom);
        }
    }

    /// <summary>
    /// Scrolls the panel so that target lands on the reference point. The panel is moved by the
    /// local offset, and the clip offset is moved the opposite way so the visible window stays put
    /// while the content shifts.
    /// </summary>
    private void CenterOn(Transform target, Vector3 panelBottom)
    {
        if (target != null && scrollView != null && scrollView.panel != null)
        {
            Transform panelTrans = scrollView.panel.cachedTransform;

            // Find the local coordinates of the panel's bottom
            Vector3 localTarget = panelTrans.InverseTransformPoint(target.position);
            Vector3 localCorner = panelTrans.InverseTransformPoint(panelBottom);

            // Offset the position by the local corner distances
            Vector3 localOffset = localTarget - localCorner;

            // Constrain the calculation to be within the scroll view's bounds
            if (!scrollView.canMoveHorizontally) localOffset.x = 0f;
            if (!scrollView.canMoveVertically) localOffset.y = 0f;
            localOffset.z = 0f;

            // Adds half a grid cell height to the vertical offset, which shifts the scroll by a
            // further half row.
            localOffset.y += grid.cellHeight / 2f;

            panelTrans.localPosition = panelTrans.localPosition - localOffset;

            Vector4 co = scrollView.panel.clipOffset;
            co.x += localOffset.x;
            co.y += localOffset.y;
            scrollView.panel.clipOffset = co;

            // Passing true snaps the content back at once if the move went past the scroll bounds.
            scrollView.RestrictWithinBounds(true);
        }
    }

    /// <summary>
    /// If the selected item no longer exists, -1 is passed. Init then keeps the old id, finds no
    /// matching render, and selects the first item.
    /// </summary>
    void OnInventoryChanged(long uid, long itemId)
    {
        DB.InventoryItemData data = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(currentSelectInfoItemID);
        Init(data != null ? currentSelectInfoItemID : -1);
    }

    private void OnItemChanged(long itemId)
    {
        DB.InventoryItemData data = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(currentSelectInfoItemID);
        Init(data != null ? currentSelectInfoItemID : -1);
    }

    public void Dispose()
    {
        DB.DBManager.inst.GetInventory(bagType).onDataRemoved -= OnInventoryChanged;
        DB.DBManager.inst.GetInventory(bagType).onDataChanged -= OnInventoryChanged;
        DB.DBManager.inst.DB_Item.onDataChanged -= OnItemChanged;
        info.Dispose();
    }

    /// <summary>
    /// Ignores reselection of the current item, and ignores any selection while nothing is current.
    /// </summary>
    private void OnSelectedHandler(EquipmentRender selected)
    {
        if (current != null && current.componentData.itemId != selected.componentData.itemId)
        {
            currentSelectInfoItemID = selected.componentData.itemId;
            current.Select = false;
            current = selected;
            current.Select = true;
            info.Init(bagType, current.componentData.itemId);
            ConfigActionArea();
        }
    }

    private void ConfigActionArea()
    {
        // Cleared first so that entries from the previously selected item don't carry over.
        requireHT.Clear();
        DB.InventoryItemData data = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(current.componentData.itemId);
        // At max level, the maximum label is shown instead of the button and the cost is not
        // computed.
        bool enhancedToMax = EquipmentManager.Instance.IsEnhancedToMax(current.componentData.bagType, data.itemId);
        if (!enhancedToMax)
        {
            // Costs come from the property row for the next level, enhanced + 1.
            ConfigEquipmentPropertyInfo propertyInfo = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(current.componentData.equipmentInfo.internalId, data.enhanced + 1);
            Hashtable requireResHT = new Hashtable();
            // The benefit-adjusted steel is rounded up; e.g. 120.3 becomes 121.
            int craftingSteel = Mathf.CeilToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(propertyInfo.steelValue, "calc_crafting_steel_cost"));
            requireResHT[ItemBag.ItemType.steel] = craftingSteel;

            Hashtable requireItemHT = new Hashtable();
            // Items are keyed by their shop internal id as a string. A scroll or material without
            // shop info is left out of the cost and shortage calculations.
            ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(propertyInfo.scrollID);
            if(shopInfo != null)
            {
               requireItemHT[shopInfo.internalId.ToString()] = propertyInfo.scrollValue;
            }
            if(propertyInfo.Materials != null)
            {
                List<Materials.MaterialElement> meterials = propertyInfo.Materials.GetMaterials();
                for (int i = 0; i < meterials.Count; i++)
                {
                    shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(meterials[i].internalID);
                    if (shopInfo == null)
                        continue;
                    requireItemHT[shopInfo.internalId.ToString()] = meterials[i].amount;
                }
            }
            requireHT["resources"] = requireResHT;
            requireHT["items"] = requireItemHT;
            requireHT.Remove("time");
            // The gold cost and the shortage tables are all derived from the same requireHT.
            normalGold = ItemBag.CalculateCost(requireHT);
            m_lackRes = ItemBag.CalculateLackResources(requireHT);
            m_lackitem = ItemBag.CalculateLackItems(requireHT);

            ConfigEquipmentScrollInfo scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetData(propertyInfo.scrollID);
            // Enhancing is allowed when the level has no scroll config or the bag holds at least
            // scrollValue scrolls. For example, 3 needed with 2 owned hides the button and shows
            // the not-enough label. Shortages of steel or materials don't block enhancing; they
            // are handled by the popup on click.
            var canEnhance = scrollInfo == null || propertyInfo.scrollValue <= ItemBag.Instance.GetItemCount(scrollInfo.itemID);

            enhanceBtn.gameObject.SetActive(canEnhance);
            enhanceBtn.enabled = canEnhance;
            // Clearing before adding keeps a single click handler, since this runs on every
            // selection.
            enhanceBtn.onClick.Clear();
            enhanceBtn.onClick.Add(new EventDelegate(OnEnhanceBtnClick));

            scrollNotEnoughLabel.gameObject.SetActive(!canEnhance);
            maxEnhanceLabel.gameObject.SetActive(false);
        }
        else
        {
            maxEnhanceLabel.gameObject.SetActive(true);
            enhanceBtn.gameObject.SetActive(false);
            scrollNotEnoughLabel.gameObject.SetActive(false);
        }
    }

    private void OnEnhanceBtnClick()
    {
        // Any shortage opens the resource popup, whose purchase callback is SendEnhanceRequest.
        // With no shortage, the request is sent directly with 0 gold.
        if(m_lackRes.Count > 0 || m_lackitem.Count > 0)
        {
            UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter()
            {
                lackItem = m_lackitem,
                lackRes = m_lackRes,
                requireRes = requireHT,
                action = Utils.XLAT("id_uppercase_enhance"),
                gold = normalGold,
                buyResourCallBack = SendEnhanceRequest,
                title = ScriptLocalization.Get("id_uppercase_not_enough_resources", true),
                content = ScriptLocalization.Get("forge_enhance_not_enough_resources_description", true),
            });
        }else
        {
            SendEnhanceRequest();
        }
    }

    /// <summary>
    /// result is the gold amount passed from the popup. It must not exceed the player's currency,
    /// and it is passed on to Enhance.
    /// </summary>
    public void SendEnhanceRequest(long result = 0)
    {
        if (result > GameEngine.Instance.PlayerData.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            Utils.ShowNotEnoughGoldTip();
            return;
        }

        DB.InventoryItemData inventory = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(current.componentData.itemId);
        EquipmentManager.Instance.Enhance(bagType, inventory.itemId, (ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenPopup("Equipment/EquipmentForgeSuccessfullyPopup", new EquipmentForgeSuccessfullyPopup.Parameter { bagType = bagType, equipmenItemID = inventory.itemId });
                // Rebuilds with the same selection so the list and the info panel show the new
                // level.
                Init(currentSelectInfoItemID);
                // Only an equipped piece can change suit benefits, so only then is the change tip
                // looked up and shown if either value is present.
                if (inventory.isEquipped)
                {
                    ConfigEquipmentSuitEnhanceInfo extraBenefit;
                    ConfigEquipmentSuitEnhanceInfo oldEquipment = null;
                    Utils.GetEquipmentBenefitChangeInfoAfterEnhancement(bagType, inventory, out extraBenefit, out oldEquipment);
                    if(extraBenefit != null || oldEquipment != null)
                    {
                        UIManager.inst.ShowEquipmentSuitBenefitChangeTip(null, null, extraBenefit, oldEquipment);
                    }
                }
            }
        }, result);
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }

    /// <summary>
    /// Orders by type ascending, then quality descending, then heroLevelMin descending, then
    /// tendency ascending. For example, two items of the same type with quality 3 and 5 place the
    /// quality 5 item first.
    /// </summary>
    private void Sort(List<long> list)
    {
        list.Sort((long x, long y) =>
        {
            DB.InventoryItemData a = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(x);
            ConfigEquipmentMainInfo aMainInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(a.internalId);
            DB.InventoryItemData b = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(y);
            ConfigEquipmentMainInfo bMainInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(b.internalId);
            if (aMainInfo.type == bMainInfo.type)
            {
                if (aMainInfo.quality == bMainInfo.quality)
                {
                    if (aMainInfo.heroLevelMin == bMainInfo.heroLevelMin)
                        return aMainInfo.tendency.CompareTo(bMainInfo.tendency);

                    return bMainInfo.heroLevelMin.CompareTo(aMainInfo.heroLevelMin);
                }
                return bMainInfo.quality.CompareTo(aMainInfo.quality);
            }
            return aMainInfo.type.CompareTo(bMainInfo.type);
        });
    }

    public void OnGotoClick()
    {
        EquipmentTreasuryDlg.Parameter para = new EquipmentTreasuryDlg.Parameter();
        para.bagType = bagType;
        // The Hero bag opens the hero treasury, and any other bag type opens the dragon knight
        // treasury.
        UIManager.inst.OpenDlg(bagType == BagType.Hero? "Equipment/EquipmentTreasuryDlg" : "Equipment/DragonKnightEquipmentTreasuryDialog",para, true, true, true);
    }

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // The values are stored before Init, which reads bagType. With no parameter, the previous
        // values are kept.
        if (null != orgParam)
        {
            currentSelectInfoItemID = (orgParam as EquipmentEnhanceDlg.Parameter).selectedEquipmentItemID;
            bagType = (orgParam as EquipmentEnhanceDlg.Parameter).bagType;
        }
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {

        // Unsubscribing here stops the hidden dialog from rebuilding on inventory changes.
        Dispose();
        base.OnHide(orgParam);
    }
}
