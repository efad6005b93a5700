/*
 * Shows what dismantling one equipment item yields and sends the dismantle request. OnShow copies
 * the parameters and calls Init. Init adds up the steel and material cost of every enhancement
 * level up to the current one, the scroll's materials and one of each inlaid gem. It shows the
 * total as icons and queues the same amounts in RewardsCollectionAnimator. On success the
 * decompose handler plays those queued rewards and closes the popup.
 */
using static Benefits;
using UI;
using UnityEngine;
using System.Collections.Generic;
using DB;

public class EquipmentDecomposePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public ConfigEquipmentMainInfo equipmentMainInfo;
        public BagType bagType;
        public long itemID;
    }

    public EquipmentComponent equipmentComponent;
    public Icon template;
    public UIGrid grid;

    /// <summary>
    /// Config, inventory entry, bag and item ID are all set by OnShow before Init, which reads each
    /// of them.
    /// </summary>
    private ConfigEquipmentMainInfo info;
    private InventoryItemData inventory;
    private BagType bagType;
    private long itemID;

    void Init()
    {
        inventory = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(itemID);
        long enhance = inventory.enhanced;
        equipmentComponent.FeedData(new EquipmentComponentData(info.internalId, enhance, bagType, inventory.itemId));

        int steel = 0;
        Dictionary<long, int> otherElements = new Dictionary<long, int>();
        // The loop is inclusive, so an item enhanced to 2 adds the costs of levels 0, 1 and 2.
        for (int i = 0; i <= enhance; i++)
        {
            ConfigEquipmentPropertyInfo optionalInfo = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(info.internalId, i);
            // Each level's steel goes through the benefit calculation and is rounded up before
            // adding. For example, 10.2 adds 11.
            steel += Mathf.CeilToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(optionalInfo.steelValue, "calc_crafting_steel_cost"));
            //额外材料消耗
            if (optionalInfo.Materials != null)
            {
                var materials = optionalInfo.Materials.GetMaterials();
                for (int j = 0; j < materials.Count; j++)
                {
                    // Materials from every level are merged by item internal ID, so repeated
                    // materials show as one icon with a summed count.
                    AddMaterialElement(materials[j], otherElements);
                }
            }
        }

        //重铸、强化额外消耗
        ConfigEquipmentScrollInfo scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByEquipmentID(info.internalId);
        // Steel is always the first icon, even when its total is 0.
        GameObject steelICon = NGUITools.AddChild(grid.gameObject, template.gameObject);
        steelICon.SetActive(true);
        steelICon.GetComponent<Icon>().FeedData(new IconData("Texture/BuildingConstruction/steel_icon", new string[2]{Utils.XLAT("id_uppercase_steel"),steel.ToString()}));
        // The animator's queue is emptied before this item's steel and items are added, so only
        // this dismantle's yield is played on success.
        RewardsCollectionAnimator.Instance.Clear();
        ResRewardsInfo.Data resData = new ResRewardsInfo.Data();
        resData.count = steel;
        resData.rt = ResRewardsInfo.ResType.Steel;
        RewardsCollectionAnimator.Instance.Ress.Add(resData);

        var materialsList = scrollInfo.Materials.GetMaterials();
        for (int i = 0; i < materialsList.Count; i++)
        {
            AddMaterialElement(materialsList[i], otherElements);
        }

        //宝石
        List<GemData> gemsList = inventory.inlaidGems.GetAllGemData();
        // Each inlaid gem counts once under the gem config's item ID, so two identical gems show
        // as a count of 2.
        foreach (var gemData in gemsList)
        {
            ConfigEquipmentGemInfo gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
            AddGemElement(gemConfig.itemID, 1, otherElements);
        }

        // One icon per merged material or gem, and a matching entry is queued for the reward
        // animation.
        foreach (var element in otherElements)
        {
            long internalID = element.Key;
            int count = element.Value;
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(internalID);
            GameObject go = NGUITools.AddChild(grid.gameObject, template.gameObject);
            go.SetActive(true);
            go.GetComponent<Icon>().FeedData(new IconData(itemInfo.ImagePath, new string[2]{itemInfo.LocName, count.ToString()}));

            var temp = ConfigManager.inst.DB_Items.GetItem(internalID);
            ItemRewardInfo.Data rewardData = new ItemRewardInfo.Data();
            rewardData.icon = temp.ImagePath;
            rewardData.count = count;

            RewardsCollectionAnimator.Instance.items.Add(rewardData);
        }

        grid.Reposition();
    }

    /// <summary>
    /// Adds the element's amount to its ID's running total, creating the entry on first sight.
    /// </summary>
    static void AddMaterialElement(Materials.MaterialElement element, Dictionary<long, int> elements)
    {
        if (!elements.ContainsKey(element.internalID))
            elements.Add(element.internalID, element.amount);
        else
            elements[element.internalID] += element.amount;
    }
    static void AddGemElement(long internalID, int count, Dictionary<long, int> elements)
    {
        if (!elements.ContainsKey(internalID))
            elements.Add(internalID, count);
        else
            elements[internalID] += count;
    }

    /// <summary>
    /// The parameter is cast to Parameter, so the popup must be opened with that type, as
    /// EquipmentContent does.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        info = (orgParam as Parameter).equipmentMainInfo;
        bagType = (orgParam as Parameter).bagType;
        itemID = (orgParam as Parameter).itemID;

        Init();
    }
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnDecomposeBtnClick()
    {
        List<BenefitValuePair> allAddedBenifit, allRemovedBenefit;
        ConfigEquipmentSuitEnhanceInfo addEquipmentSuitEnhance;
        ConfigEquipmentSuitEnhanceInfo delEquipmentSuitEnhance;

        // A worn item is passed as the outgoing piece, so the tip can show lost benefits; an
        // unworn item changes nothing.
        Utils.GetEquipmentBenefitChangedInfo(bagType, null, inventory.isEquipped ? inventory : null,
            out allRemovedBenefit, out allAddedBenifit, out addEquipmentSuitEnhance, out delEquipmentSuitEnhance);

        EquipmentManager.Instance.Disassemble(bagType, inventory.itemId,(ret,data)=>
            {
                if (ret)
                {
                    // Plays the items and steel queued by Init, then closes the popup.
                    RewardsCollectionAnimator.Instance.CollectItems(false);
                    RewardsCollectionAnimator.Instance.CollectResource(false);
                    OnCloseBtnClick();
                    if (allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
                    {
                        RewardsCollectionAnimator.Instance.CollectItems(false);
                        RewardsCollectionAnimator.Instance.CollectResource(false);
                        OnCloseBtnClick();
                        if (allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
                        {
                            UIManager.inst.ShowEquipmentSuitBenefitChangeTip(allAddedBenifit, allRemovedBenefit,
                                addEquipmentSuitEnhance, delEquipmentSuitEnhance);
                        }
                    }
                }
            });
    }
}
