/*
 * Fills the detail panel for one equipment scroll: the resulting equipment, the scroll, its base
 * benefits, the forging requirements, and gem and suit items that are created at runtime. Init is
 * the entry point. A scroll id of 0 hides the panel, and any other id loads the scroll config that
 * every Draw and Update method then reads through the scrollInfo field. The gem and suit items are
 * instantiated from prefabs and tracked in lists, so each Init can destroy the previous ones. The
 * bottom bar gets the same id in both cases.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class EquipmentForgeInfo : MonoBehaviour
{
    public const string SUIT_ITEM_PATH = "Prefab/UI/Common/EquipmentSuitItem";
    public const string SUIT_GEM_PATH = "Prefab/UI/Common/EquipmentGemItem";

    public EquipmentComponent equipComponent;
    public EquipmentScrollComponent scrollEquipment;
    public EquipmentBenefits benefitContent;
    public UICompnent.RequireComponent require;
    public EquipmentForgeBottom bottom;
    public UITable table;
    public UIScrollView scrollView;
    public Transform equipmentSuitItemContainer;

    public Transform equipmentGemItemContainer;

    /// <summary>
    /// When false, the requirement list never shows ownership details, even if the scroll is held.
    /// </summary>
    public bool showOwn = true;

    private ConfigEquipmentScrollInfo scrollInfo;
    private bool showOwnMessage;
    private BagType bagType;
    /// <summary>
    /// Suit items created by UpdateEquipmentSuitBenefit. Each Init clears and refills this list.
    /// </summary>
    List<EquipmentSuitItem> allEquipmentSuitItem = new List<EquipmentSuitItem>();

    private List<EquipmentGemItem> _allEquipmentGemItem = new List<EquipmentGemItem>();
    public void Init(BagType bagType, long scrollID = 0)
    {
        this.bagType = bagType; 
        if (scrollID != 0)
        {
            gameObject.SetActive(true);
            scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetData(scrollID);
            // Ownership display needs both at least one of the scroll's items in the bag and
            // showOwn set to true.
            showOwnMessage = ItemBag.Instance.GetItemCount(scrollInfo.itemID) > 0 && showOwn;
            // These rebuild the created children before the table is repositioned below.
            UpdateEquipmentGem(bagType, scrollInfo);
            UpdateEquipmentSuitBenefit(bagType, scrollInfo.equipmenID);

            DrawEquipment();
            DrawScroll();
            DrawBenefit();
            DrawRequire(showOwnMessage);

            // Repositioning is deferred by 0.01 seconds through Utils.ExecuteInSecs, and the table
            // is checked for null again when the delay ends.
            Utils.ExecuteInSecs(0.01f, () =>
            {
                if (table != null)
                    table.Reposition();
            });
            // The scroll view is looked up among the parents on every Init, replacing any value
            // set in the inspector, and is then reset to its start position.
            scrollView = gameObject.GetComponentInParent<UIScrollView>();
            if (scrollView != null)
                scrollView.ResetPosition();
        }
        else
        {
            gameObject.SetActive(false);
        }

        if (bottom != null)
            bottom.Init(this.bagType, scrollID);
    }

	public void Dispose()
	{
		equipComponent.Dispose();
		scrollEquipment.Dispose();
		benefitContent.Dispose();

        if (bottom != null)
            bottom.Dispose();
    }

    private void DrawEquipment()
    {
        // If the player owns no such equipment, the component gets enhance level 0 and item id 0.
        InventoryItemData inventoryData = DBManager.inst.GetInventory(bagType).GetMyItemByInternalID(scrollInfo.equipmenID);
        equipComponent.FeedData(new EquipmentComponentData(scrollInfo.equipmenID, inventoryData == null ? 0 : inventoryData.enhanced, bagType, inventoryData == null ? 0 : inventoryData.itemId)); ;
    }

    private void DrawScroll()
    {
        scrollEquipment.FeedData(new EquipmentScrollComponetData(scrollInfo, bagType));
    }

    private void DrawBenefit()
    {
        // Always shows the benefits at enhance level 0.
        Benefits benefits = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(scrollInfo.equipmenID, 0).benefits;
        benefitContent.Init(benefits);
    }

    /// <summary>
    /// Builds the requirements in a fixed order. A queue entry comes first, only when the player
    /// owns no forge queue. A steel entry follows only when the configured cost is above 0. Last
    /// comes one item entry for each material.
    /// </summary>
    private void DrawRequire(bool showOwnMessage)
    {
        List<RequireComponentData.RequireElement> list = new List<RequireComponentData.RequireElement>();
        int ownQueue = EquipmentManager.Instance.GetOwnForgeQueue(bagType);
        if (ownQueue == 0)
        {
            RequireComponentData.RequireElement e = new RequireComponentData.RequireElement(RequireComponentData.Requirement.QUEUE, 1, 0, showOwnMessage);
            list.Add(e);
        }
        //获取合成需要的钢铁
        ConfigEquipmentPropertyInfo info = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(scrollInfo.equipmenID, 0);
        if (info.steelValue > 0)
        {
            // The configured steel cost is adjusted by the benefit calculator under the crafting
            // steel key and cast to long, which truncates any fraction.
            long steelValue = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(info.steelValue, "calc_crafting_steel_cost");
            RequireComponentData.RequireElement e = new RequireComponentData.RequireElement(RequireComponentData.Requirement.STEEL, steelValue, 0, showOwnMessage);
            list.Add(e);
        }

        List<Materials.MaterialElement> eles = scrollInfo.Materials.GetMaterials();
        for (int i = 0; i < eles.Count; i++)
        {
            RequireComponentData.RequireElement e = new RequireComponentData.RequireElement(RequireComponentData.Requirement.ITEM,
                eles[i].amount, eles[i].internalID, showOwnMessage);
            list.Add(e);
        }
        require.FeedData(new RequireComponentData(bagType, list));
    }

    /// <summary>
    /// Items are unparented before Destroy because Unity destroys objects at the end of the frame,
    /// and until then they would still sit in the container.
    /// </summary>
    private void ClearEquipmentSuitItem()
    {
        foreach (EquipmentSuitItem item in allEquipmentSuitItem)
        {
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        allEquipmentSuitItem.Clear();
    }

    /// <summary>
    /// Creates at most one suit item, and only when the equipment has a main config with a non-zero
    /// suit group.
    /// </summary>
    private void UpdateEquipmentSuitBenefit(BagType bagType, long equipmentId)
    {
        ClearEquipmentSuitItem();
        ConfigEquipmentMainInfo equipmentInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentId);
        if (equipmentInfo != null && equipmentInfo.suitGroup != 0)
        {
            // The loaded prefab is released right after it is instantiated.
            GameObject suitItem = GameObject.Instantiate(AssetManager.Instance.Load(SUIT_ITEM_PATH)) as GameObject;
            AssetManager.Instance.UnLoadAsset(SUIT_ITEM_PATH);
            // The item is parented with its world position kept, then its scale and position are
            // reset so it sits at the container's origin at unit scale.
            suitItem.transform.SetParent(equipmentSuitItemContainer, true);
            suitItem.transform.localScale = Vector3.one;
            suitItem.transform.localPosition = Vector3.zero;
            suitItem.SetActive(true);

            EquipmentSuitItem item = suitItem.GetComponent<EquipmentSuitItem>();
            item.SetData(PlayerData.inst.uid, bagType, equipmentInfo.suitGroup);

            allEquipmentSuitItem.Add(item);
        }
    }

    #region equipment gem
    /// <summary>
    /// clear gem item
    /// </summary>
    private void ClearEquipmentGemItem()
    {
        foreach (EquipmentGemItem item in _allEquipmentGemItem)
        {
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        _allEquipmentGemItem.Clear();
    }

    /// <summary>
    /// update equipment gem
    /// </summary>
    /// <param name="bagType"></param>
    /// <param name="scrollInfo"></param>
    private void UpdateEquipmentGem(BagType bagType, ConfigEquipmentScrollInfo scrollInfo)
    {
        // Unlike the suit item, a gem item is always created for the scroll, after the previous
        // one is destroyed.
        ClearEquipmentGemItem();

        GameObject gemItemGameObj = GameObject.Instantiate(AssetManager.Instance.Load(SUIT_GEM_PATH)) as GameObject;
        AssetManager.Instance.UnLoadAsset(SUIT_GEM_PATH);
        gemItemGameObj.transform.SetParent(equipmentGemItemContainer, true);
        gemItemGameObj.transform.localScale = Vector3.one;
        gemItemGameObj.transform.localPosition = Vector3.zero;
        gemItemGameObj.SetActive(true);

        EquipmentGemItem gemItem = gemItemGameObj.GetComponent<EquipmentGemItem>();
        // The gem item receives the scrollView reference held at this moment.
        gemItem.SetData(bagType, scrollInfo, scrollView);

        _allEquipmentGemItem.Add(gemItem);
    }
    #endregion
}
