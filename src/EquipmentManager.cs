/*
 * Lazy singleton that wraps the equipment server calls for both hero and dragon knight bags:
 * forge, collect, combine scroll chips, enhance, dismantle, equip, unequip and replace. Each
 * request builds a Hashtable, picks an action name by bag type, sends it through MessageHub and
 * forwards the result to an optional callback. Some success paths also show a toast or chat
 * message first. Init must run before item-creation tracking starts, because the DB handler is
 * only attached once the game mode reports ready. Helper queries read slot, forge, job and config
 * state, and noticedScrollChipItemID records chip item IDs already reported by
 * GetSynAbleScrollChip.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class EquipmentManager
{
    #region member var
    /// <summary>
    /// Chip item IDs already reported to the player; GetSynAbleScrollChip skips them for the life
    /// of the instance.
    /// </summary>
    private List<long> noticedScrollChipItemID = new List<long>();
    #endregion

    #region 构造 析构
    public EquipmentManager()
    {
    }
    #endregion

    #region 属性
    static EquipmentManager m_Instance = null;
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static EquipmentManager Instance
    {
        get
        {
            if (m_Instance == null)
                m_Instance = new EquipmentManager();
            return m_Instance;
        }
    }
    #endregion

    #region public
    /// <summary>
    /// Defers DB subscription until the game mode is ready; Dispose detaches both handlers.
    /// </summary>
    public void Init()
    {
        GameEngine.Instance.OnGameModeReady += OnGameModeReady;
    }

    void OnGameModeReady()
    {
        DBManager.inst.DB_Item.onDataCreated += OnItemCreate;
    }

    public void Dispose()
    {
        DBManager.inst.DB_Item.onDataCreated -= OnItemCreate;
        GameEngine.Instance.OnGameModeReady -= OnGameModeReady;
    }

    /// <summary>
    /// Marks each newly created consumable item as new.
    /// </summary>
    void OnItemCreate(long item_id)
    {
        ConsumableItemData itemdata = DBManager.inst.DB_Item.Datas[item_id];
        if (itemdata != null)
        {
            itemdata.isNew = true;
        }
    }

    /// <summary>
    /// 锻造装备
    /// </summary>
    /// <param name="scrollID"></param>
    /// <param name="instant">快速任务加速</param>
    /// <param name="gold"></param>
    /// <param name="callback"></param>
    public void ForgeEquipment(BagType bagType, long scrollID, bool instant, long gold, System.Action<bool, object> callback = null)
    {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("scroll_id", scrollID);
        postData.Add("instant", instant);
        postData.Add("gold", gold);
        // Only hero forging sends the forge building's ID; dragon knight forging has no building.
        if (bagType == BagType.Hero)
        {
            postData.Add("building_id", CitadelSystem.inst.GetForge().mBuildingID);
        }
        // Any bag other than DragonKnight uses the blacksmith action. The same rule applies to
        // collect, combine, enhance and dismantle, while equip, unequip and replace test for Hero
        // instead.
        string action = bagType == BagType.DragonKnight ? "dragonKnight:forge" : "Blacksmith:forge";
        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
            {
                if (callback != null)
                    callback(ret, data);
            }, true);
    }

    /// <summary>
    /// 收取装备
    /// </summary>
    /// <param name="callback"></param>
    public void CollectEquipment(BagType bagType, System.Action<bool, object> callBack = null)
    {
        // Sends the player's uid, plus the forge building ID for the hero bag.
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        if (bagType == BagType.Hero)
        {
            postData.Add("building_id", CitadelSystem.inst.GetForge().mBuildingID);
        }
        string action = bagType == BagType.DragonKnight ? "dragonKnight:collectEquip" : "Blacksmith:collect";
        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
            {
                if (callBack != null)
                {
                    callBack(ret, data);
                    if (!ret)
                        return;
                    // After a successful collect, the response's equip_id is looked up in the
                    // bag's config and a forge success chat message is sent; an unknown ID sends
                    // nothing.
                    Hashtable hashData = data as Hashtable;
                    long equipID = Utils.TryParseLong(hashData, "equip_id");
                    ConfigEquipmentMainInfo equip = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipID);
                    if (equip == null)
                        return;
                    if (bagType == BagType.Hero)
                    {
                        ChatMessageManager.SendForgeSuccessMessage(equip.LocNameId, equip.quality, equipID, 0);
                    }
                    else
                    {
                        ChatMessageManager.SendForgeDKSuccessMessage(equip.LocNameId, equip.quality, equipID, 0);
                    }
                }
            }, true);
    }

    /// <summary>
    /// 合成卷轴
    /// </summary>
    /// <param name="chipID"></param>
    /// <param name="amount"></param>
    /// <param name="callBack"></param>
    public void CombinScroll(BagType bagType, long chipID, int amount, System.Action<bool, object> callback = null)
    {
        // Asks the server to combine amount units of a scroll chip.
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("chip_id", chipID);
        postData.Add("amount", amount);
        string action = bagType == BagType.DragonKnight ? "dragonKnight:combineScroll" : "Blacksmith:combineScroll";

        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
        {
            if (callback != null)
            {
                callback(ret, data);
            }


        }, true);
    }

    /// <summary>
    /// 强化
    /// </summary>
    /// <param name="equipID"></param>
    public void Enhance(BagType bagType, long equipID, System.Action<bool, object> callback = null, long gold = 0)
    {
        // gold defaults to 0 and is sent as is.
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("item_id", equipID);
        postData.Add("gold", gold);
        string action = bagType == BagType.DragonKnight ? "dragonKnight:enhanceEquip" : "Blacksmith:enhance";

        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                // The response's equip_id gives the enhanced equipment's config, and the inventory
                // entry supplies the new enhancement level.
                Hashtable hashData = data as Hashtable;
                long newId = Utils.TryParseLong(hashData, "equip_id");
                ConfigEquipmentMainInfo newInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(newId);
                InventoryItemData inventory = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(equipID);
                string coloredName = Utils.GetColoredString(newInfo.LocName + (inventory.enhanced > 0 ? "+" + inventory.enhanced : string.Empty), EquipmentConst.QULITY_COLOR_MAP[newInfo.quality]);
                // The chat message is sent only when the enhancement level is above 0, with a hero
                // or dragon knight variant.
                if (inventory.enhanced > 0)
                {
                    if (bagType == BagType.Hero)
                    {
                        ChatMessageManager.SendEquiomentEnhance(newInfo.LocNameId, newInfo.quality, inventory.enhanced.ToString(), newId, inventory.enhanced);
                    }
                    else
                    {
                        ChatMessageManager.SendEquiomentEnhanceDK(newInfo.LocNameId, newInfo.quality, inventory.enhanced.ToString(), newId, inventory.enhanced);
                    }
                }
                
                UIManager.inst.ShowBasicToast("toast_equipment_enhance_success");
            }
            // The callback runs for both success and failure, after the success toast.
            if (callback != null)
            {
                callback(ret, data);
            }

        }, true);
    }

    /// <summary>
    /// 拆解
    /// </summary>
    /// <param name="equipID"></param>
    public void Disassemble(BagType bagType, long itemId, System.Action<bool, object> callback = null)
    {
        // Sends the item ID to the dismantle action; any toast or reward display is left to the
        // caller.
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("item_id", itemId);
        string action = bagType == BagType.DragonKnight ? "dragonKnight:disassambleEquip" : "Blacksmith:disassemble";

        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
        {
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// 穿戴
    /// </summary>
    /// <param name="bagType"></param>
    /// <param name="equipID"></param>
    public void Equip(BagType bagType, long itemID, System.Action<bool, object> callback = null)
    {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("item_id", itemID);
        // Any bag other than Hero uses the dragon knight action; a success toast is shown before
        // the callback.
        string action = bagType == BagType.Hero ? "Hero:equip" : "dragonKnight:equip";

        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.ShowBasicToast("toast_equipment_equip_success");
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// 脱戴
    /// </summary>
    /// <param name="bagType"></param>
    /// <param name="equipID"></param>
    public void UnEquip(BagType bagType, long itemID, System.Action<bool, object> callback = null)
    {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("item_id", itemID);
        // Same routing as Equip, with the removal toast on success.
        string actoin = bagType == BagType.Hero ? "Hero:unequip" : "dragonKnight:unequip";
        MessageHub.inst.GetPortByAction(actoin).SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.ShowBasicToast("toast_equipment_remove_success");
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// 替换装备
    /// </summary>
    /// <param name="bagType"></param>
    /// <param name="oldItemID"></param>
    /// <param name="newItemID"></param>
    /// <param name="callback"></param>
    public void ReplaceEquipment(BagType bagType, long oldItemID, long newItemID, System.Action<bool, object> callback = null)
    {
        // Sends both the slot's current item and the new one; EquipmentContent supplies the old ID
        // from the slot lookup.
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("old_item_id", oldItemID);
        postData.Add("new_item_id", newItemID);
        string actoin = bagType == BagType.Hero ? "Hero:replaceEquipment" : "dragonKnight:replaceEquipment";
        MessageHub.inst.GetPortByAction(actoin).SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.ShowBasicToast("toast_equipment_replace_success");
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// 获取指定装备位置的装备id
    /// </summary>
    /// <param name="bagType"></param>
    /// <param name="equipType"></param>
    /// <returns></returns>
    public long GetEquippedItemID(BagType bagType, int equipType)
    {
        // Returns 0 for a missing dragon knight, for an unknown bag type, or whatever the slot
        // returns when empty.
        if (bagType == BagType.DragonKnight)
        {
            if (PlayerData.inst.dragonKnightData != null)
                return PlayerData.inst.dragonKnightData.equipments.GetSlotEquipID(equipType);
            return 0;
        }
        else if (bagType == BagType.Hero)
        {
            return PlayerData.inst.heroData.equipments.GetSlotEquipID(equipType);
        }
        return 0;
    }

    /// <summary>
    /// Sets the label colour from the quality map, using white for unknown qualities.
    /// </summary>
    public void ConfigQualityLabelWithColor(UILabel label, int quality)
    {
        label.color = GetColorWithQuality(quality);
    }

    /// <summary>
    /// 获取拥有锻造队列
    /// </summary>
    /// <returns>1:有空闲队列 0:无</returns>
    public int GetOwnForgeQueue(BagType bagType)
    {
        // Returns 1 when no forge job of this bag's class exists; otherwise, or for other bag
        // types, it returns 0.
        if (bagType == BagType.Hero)
        {
            var queue = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_FORGE);
            if (queue == null)
                return 1;
        }
        else if (bagType == BagType.DragonKnight)
        {
            var queue = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_DK_FORGE);
            if (queue == null)
                return 1;
        }
        return 0;
    }

    public bool HasUnCollectedEquipment(BagType bagType)
    {
        // The hero answer comes from the forge building's in-building flag; the dragon knight
        // answer comes from its uncollected list; other cases return false.
        if (bagType == BagType.Hero)
        {
            var forge = CitadelSystem.inst.GetForge();
            if (forge != null)
                return forge.mBuildingItem.mInBuilding;
        }
        else if (bagType == BagType.DragonKnight)
        {
            DragonKnightData data = PlayerData.inst.dragonKnightData;
            if (data != null)
                return data.UncollectedEquipments.Count > 0;
        }
        return false;
    }

    public bool IsForgeConstructing(BagType bagType)
    {
        // Only the hero forge can be under construction, indicated by a job ID above 0.
        if (bagType == BagType.Hero)
        {
            var forge = CitadelSystem.inst.GetForge();
            if (forge != null)
                return forge.mBuildingItem.mBuildingJobID > 0;
        }
        return false;
    }

    /// <summary>
    /// True when the item's enhancement level reaches or exceeds the config's maximum for its
    /// internal ID.
    /// </summary>
    public bool IsEnhancedToMax(BagType bagType,long itemID)
    {
        InventoryItemData inventory= DBManager.inst.GetInventory(bagType).GetMyItemByItemID(itemID);
        long enhanceLevel = inventory.enhanced;
        int maxEnhanceLevel = ConfigManager.inst.GetEquipmentProperty(bagType).GetMaxEnhanceLevel(inventory.internalId);
        return enhanceLevel >= maxEnhanceLevel;
    }

    public Color GetColorWithQuality(int quality)
    {
        if (EquipmentConst.QULITY_COLOR_MAP.ContainsKey(quality))
            return EquipmentConst.QULITY_COLOR_MAP[quality];
        return Color.white;
    }

    /// <summary>
    /// Finds the best scroll chip the player can combine now and has not been told about.
    /// </summary>
    public ConfigEquipmentScrollChipInfo GetSynAbleScrollChip(BagType bagType)
    {
        List<ConsumableItemData> datas = ItemBag.Instance.GetConsumableScrollChipItems(bagType);
        List<ConfigEquipmentScrollChipInfo> chip_list = new List<ConfigEquipmentScrollChipInfo>();
        for (int i = 0; i < datas.Count; i++)
        {
            ConfigEquipmentScrollChipInfo info = ConfigManager.inst.GetEquipmentScrollChip(bagType).GetDataByItemID(datas[i].internalId);
            chip_list.Add(info);
        }

        // After sorting, the highest quality comes first, and within a quality the highest level.
        Sort(chip_list);
        for (int j = 0; j < chip_list.Count; j++)
        {
            long itemCount = ItemBag.Instance.GetItemCount(chip_list[j].itemID);
            int combineNeedCount = chip_list[j].combineReqValue;

            // Chips already noticed, or with fewer items held than combineReqValue, are skipped.
            // For example, holding 8 with a requirement of 10 skips the chip.
            if (noticedScrollChipItemID.Contains(chip_list[j].itemID))
                continue;
            if (combineNeedCount > itemCount)
                continue;

            return chip_list[j];
        }

        return null;
    }

    /// <summary>
    /// Recording the ID makes later GetSynAbleScrollChip calls skip this chip; duplicates are
    /// ignored.
    /// </summary>
    public void AddNoticedScrollChipItemID(int itemID)
    {
        if (!noticedScrollChipItemID.Contains(itemID))
            noticedScrollChipItemID.Add(itemID);
    }
    #endregion

    #region private
    /// <summary>
    /// Quality descending, then level descending; equal pairs keep no guaranteed order.
    /// </summary>
    void Sort(List<ConfigEquipmentScrollChipInfo> list)
    {
        list.Sort((x, y) =>
        {
            if (x.quality == y.quality)
            {
                return y.level.CompareTo(x.level);
            }
            return y.quality.CompareTo(x.quality);
        });
    }
    #endregion


}
