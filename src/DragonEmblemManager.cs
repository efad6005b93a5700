using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DB;
using UI;

/// <summary>
/// The dragon's emblems: which emblem sits in each skill-bar emblem slot, how many of each emblem
/// are free in the bag, the smelting picks, and the embed/remove ("dragon:emblemEmbed"), enhance
/// ("dragon:emblemStrengthen") and smelt ("dragon:emblemMelting") requests. Emblems are bag items;
/// an emblem item's properties list the slot ids it is embedded in (the server sends them with the
/// item, "user_consumable"), so the slots follow the bag.
/// An emblem benefit works once the skill of its slot reaches the benefit's required level.
/// </summary>
public class DragonEmblemManager
{
    private static DragonEmblemManager _instance;

    public static DragonEmblemManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new DragonEmblemManager();
            return _instance;
        }
    }

    /// <summary>
    /// Emblem item id to the number picked for smelting.
    /// </summary>
    public Dictionary<long, long> SmelterItemDict = new Dictionary<long, long>();

    public event Action<DragonEmblemInfo> OnSmeltDataChanged;

    /// <summary>
    /// The emblem last enhanced (or about to be), so the enhance screen keeps it selected.
    /// </summary>
    public DragonEmblemComponentData ToEnhanceEmblemData;

    public void Init()
    {
        SmelterItemDict.Clear();
        ToEnhanceEmblemData = null;
    }

    public void Dispose()
    {
        SmelterItemDict.Clear();
        ToEnhanceEmblemData = null;
        OnSmeltDataChanged = null;
    }

    #region slots and bag

    private static List<ConsumableItemData> EmblemItems()
    {
        List<ConsumableItemData> list = ItemBag.Instance.GetDragonEmblemItems();
        return list ?? new List<ConsumableItemData>();
    }

    /// <summary>
    /// The emblem embedded in the slot, or null.
    /// </summary>
    public DragonEmblemInfo GetEmblemInfoBySlot(int slotIndex)
    {
        foreach (ConsumableItemData item in EmblemItems())
        {
            if (item.properties != null && item.properties.Contains(slotIndex))
                return ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(item.internalId);
        }
        return null;
    }

    /// <summary>
    /// The first slot holding the emblem item, or -1.
    /// </summary>
    public int GetSlotIndexByEmblemItemID(long itemId)
    {
        ConsumableItemData item = DBManager.inst.DB_Item.Get(itemId);
        if (item == null || item.properties == null || item.properties.Count == 0)
            return -1;
        return (int)item.properties[0];
    }

    public int GetEquipedCount(long itemId)
    {
        ConsumableItemData item = DBManager.inst.DB_Item.Get(itemId);
        if (item == null || item.properties == null)
            return 0;
        return item.properties.Count;
    }

    /// <summary>
    /// Emblems of the item in the bag that are not embedded.
    /// </summary>
    public long GetAvailableEmblemCount(long itemId)
    {
        long count = ItemBag.Instance.GetItemCount(itemId) - GetEquipedCount(itemId);
        return count > 0 ? count : 0;
    }

    /// <summary>
    /// A new emblem is in the bag that the player has not looked at yet.
    /// </summary>
    public bool HasNewFlag()
    {
        foreach (ConsumableItemData item in EmblemItems())
        {
            if (item.isNew && item.quantity > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The emblems that fit the slot's emblem type: the one embedded there first (with the slot
    /// index), then each free one in the bag. The last enhanced emblem is marked new.
    /// </summary>
    public List<DragonEmblemComponentData> GetComponentDataList(int slotIndex)
    {
        List<DragonEmblemComponentData> result = new List<DragonEmblemComponentData>();
        long emblemType = ConfigManager.inst.DB_DragonEmblemSlot.GetEmblemTypeBySlotID(slotIndex);

        DragonEmblemInfo equipped = GetEmblemInfoBySlot(slotIndex);
        if (equipped != null)
            result.Add(CreateComponentData(equipped.internalId, slotIndex));

        List<DragonEmblemInfo> free = new List<DragonEmblemInfo>();
        foreach (ConsumableItemData item in EmblemItems())
        {
            DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(item.internalId);
            if (info == null || info.emblemType != emblemType)
                continue;
            if (GetAvailableEmblemCount(item.internalId) > 0)
                free.Add(info);
            item.isNew = false;
        }
        free.Sort((a, b) => b.quality != a.quality ? b.quality.CompareTo(a.quality) : b.level.CompareTo(a.level));
        foreach (DragonEmblemInfo info in free)
            result.Add(CreateComponentData(info.internalId, -1));
        return result;
    }

    private DragonEmblemComponentData CreateComponentData(long emblemId, int slotIndex)
    {
        bool isNew = ToEnhanceEmblemData != null && ToEnhanceEmblemData.EmblemID == emblemId && ToEnhanceEmblemData.slotIndex == slotIndex;
        return new DragonEmblemComponentData(emblemId, slotIndex, isNew);
    }

    #endregion

    #region benefits

    public long GetBenefitUnlockLevel(long emblemId, int index)
    {
        DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfo(emblemId);
        if (info == null || index < 0 || index >= info.benefitReqLevelList.Length)
            return 0;
        return info.benefitReqLevelList[index];
    }

    /// <summary>
    /// The benefit works when the skill of the slot has at least the required level.
    /// </summary>
    public bool IsBenefitUnlocked(long emblemId, long skillID, int index)
    {
        if (skillID <= 0)
            return false;
        ConfigDragonSkillMainInfo skill = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillID);
        if (skill == null)
            return false;
        return skill.level >= GetBenefitUnlockLevel(emblemId, index);
    }

    public bool IsEnhancedToMax(long emblemId)
    {
        DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfo(emblemId);
        return info == null || info.nextLevelID <= 0 || ConfigManager.inst.DB_DragonEmblem.GetInfo(info.nextLevelID) == null;
    }

    public string GetTypeName(long typeId)
    {
        return "dragon_emblem_type_" + typeId + "_name";
    }

    /// <summary>
    /// Item tip of an emblem: its benefits, each with the skill level it needs.
    /// </summary>
    public string GetItemTip(long itemId)
    {
        DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(itemId);
        if (info == null)
            return string.Empty;
        StringBuilder builder = new StringBuilder();
        List<Benefits.BenefitValuePair> benefits = info.GetBenefits();
        for (int i = 0; i < benefits.Count; i++)
        {
            Benefits.BenefitValuePair benefit = benefits[i];
            if (benefit == null)
                continue;
            PropertyDefinition def = ConfigManager.inst.DB_Properties[benefit.internalID];
            if (def == null)
                continue;
            if (builder.Length > 0)
                builder.Append('\n');
            builder.Append(def.Name).Append(' ').Append(def.ConvertToDisplayString(benefit.value, true, true));
            builder.Append(' ').Append(Utils.XLAT("dragon_emblem_level_needed_subtitle", "0", GetBenefitUnlockLevel(info.internalId, i).ToString()));
        }
        return builder.ToString();
    }

    #endregion

    #region smelting

    /// <summary>
    /// Emblems of the type (-1 for all) with free pieces to smelt, lowest quality first.
    /// </summary>
    public List<DragonEmblemInfo> GetSmeltInfoList(long type)
    {
        List<DragonEmblemInfo> result = new List<DragonEmblemInfo>();
        foreach (ConsumableItemData item in EmblemItems())
        {
            DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(item.internalId);
            if (info == null || (type >= 0 && info.emblemType != type))
                continue;
            if (GetAvailableEmblemCount(item.internalId) > 0)
                result.Add(info);
        }
        result.Sort((a, b) => a.quality != b.quality ? a.quality.CompareTo(b.quality) : a.level.CompareTo(b.level));
        return result;
    }

    public long GetSmelterPickedCount(long itemId)
    {
        long count;
        SmelterItemDict.TryGetValue(itemId, out count);
        return count;
    }

    /// <summary>
    /// Sets the number picked for smelting (0 removes the pick).
    /// </summary>
    public void AddSmelterPickedCount(long itemId, long count)
    {
        if (count <= 0)
            SmelterItemDict.Remove(itemId);
        else
            SmelterItemDict[itemId] = Math.Min(count, GetAvailableEmblemCount(itemId));
    }

    public void PushSmelterDataChange(DragonEmblemInfo info)
    {
        if (OnSmeltDataChanged != null)
            OnSmeltDataChanged(info);
    }

    #endregion

    #region requests

    /// <summary>
    /// Embeds the emblem item into the slot, or empties the slot when itemId is 0.
    /// </summary>
    public void RequestEmbedOrRemove(long itemId, int slotIndex, Action callback)
    {
        Hashtable postData = new Hashtable();
        postData["uid"] = PlayerData.inst.uid;
        postData["item_id"] = itemId;
        postData["slot_id"] = slotIndex;
        MessageHub.inst.GetPortByAction("dragon:emblemEmbed").SendRequest(postData, (ret, data) =>
        {
            if (ret && callback != null)
                callback();
        }, true);
    }

    public void RequestEnhance(DragonEmblemComponentData data, Action callback)
    {
        if (data == null)
            return;
        Hashtable postData = new Hashtable();
        postData["uid"] = PlayerData.inst.uid;
        postData["item_id"] = data.ItemID;
        postData["slot_id"] = data.slotIndex;
        MessageHub.inst.GetPortByAction("dragon:emblemStrengthen").SendRequest(postData, (ret, response) =>
        {
            if (!ret)
                return;
            ToEnhanceEmblemData = data;
            if (callback != null)
                callback();
        }, true);
    }

    /// <summary>
    /// Smelts the picked emblems (args: item id to count) into essence.
    /// </summary>
    public void RequestSmelt(long uid, Hashtable args, Action callback)
    {
        Hashtable postData = new Hashtable();
        postData["uid"] = uid;
        postData["items"] = args;
        MessageHub.inst.GetPortByAction("dragon:emblemMelting").SendRequest(postData, (ret, data) =>
        {
            if (ret && callback != null)
                callback();
        }, true);
    }

    /// <summary>
    /// Flies an icon with the amount into the player's resources (smelted essence).
    /// </summary>
    public void ShowCollectEffect(string iconPath, long count)
    {
        if (count <= 0)
            return;
        RewardsCollectionAnimator.Instance.Clear();
        RewardsCollectionAnimator.Instance.items.Add(RewardsCollectionAnimator.Instance.GetIRID(iconPath, (int)count));
        RewardsCollectionAnimator.Instance.CollectItems(true);
    }

    #endregion
}
