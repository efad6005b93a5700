/*
 * Singleton holding gem rules and gem server requests. The Common region answers questions from
 * config and bag data: bag capacity, whether a gem is maxed, what a gem is worth in exp and what
 * feeding it exp would produce. It does this by walking the nextLevelId chain of gem configs. The
 * View region formats benefits and merges stacks for lists. The Network region builds Hashtable
 * requests for inlay, destroy, reclaim and upgrade and passes them, with the caller's callback, to
 * MessageHub or ItemBag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DB;
using UnityEngine;

public class GemManager
{
    public GemManager()
    {
    }

    private static GemManager instance = new GemManager();

    public static GemManager Instance
    {
        get { return instance; }
    }

    public void Init()
    {
        // Init subscribes and Dispose unsubscribes; calling Init twice would add the handler
        // twice.
        GameEngine.Instance.OnGameModeReady += OnGameModeReady;
    }

    public void Dispose()
    {
        GameEngine.Instance.OnGameModeReady -= OnGameModeReady;
    }

    private void OnGameModeReady()
    {
    }

    #region Common

    public int GetGemBagCapacity()
    {
        // Capacity comes from the max_gem_number game config entry, or 0 when the entry is
        // missing.
        var gameConfig = ConfigManager.inst.DB_GameConfig.GetData("max_gem_number");
        if(gameConfig != null)
        {
            return gameConfig.ValueInt;
        }
        return 0;
    }

    // 宝石背包还剩多少容量（算上了当前背包中经验宝石转移给剩余经验宝石后剩余的经验宝石数量）
    public int GetGemBagLeftCapacity(GemConstant.SlotType slotType)
    {
        List<GemData> allEdibleGems = DBManager.inst.DB_Gems.GetEdibleGems(slotType, -1);
        List<GemData> allExpGem = DBManager.inst.DB_Gems.GetAllExpGems(slotType);

        // Left capacity is the capacity minus edible gems that are not exp gems; e.g. capacity 100
        // with 30 edible gems, 10 of them exp gems, gives 100 - 20 = 80.
        int allExpGemRealCount = allEdibleGems.Count - allExpGem.Count;
        int bagCapacity = GetGemBagCapacity();

        return bagCapacity - allExpGemRealCount;
    }

    // 宝石背包已满
    public bool IsGemBagFull(GemConstant.SlotType slotType)
    {
        // Zero or negative left capacity counts as full.
        return GetGemBagLeftCapacity(slotType) <= 0;
    }

    // 判断宝石是否已经升满级
    public bool IsGemMaxLevel(long gemConfigId)
    {
        // A gem is maxed when its nextLevelId does not resolve to a config; an unknown gem id also
        // reads as maxed, since GetNextLevelGemConfig returns null for it.
        var nextLevelConfig = GetNextLevelGemConfig(gemConfigId);
        return (nextLevelConfig == null);
    }

    // 获取下一等级宝石配置，返回null则表示当前宝石已满级
    public ConfigEquipmentGemInfo GetNextLevelGemConfig(long gemConfigId)
    {
        long curConfigId = gemConfigId;
        var curConfig = ConfigManager.inst.DB_EquipmentGem.GetData(curConfigId);
        if (curConfig == null) return null;
        long nextConfigId = curConfig.nextLevelId;
        var nextConfig = ConfigManager.inst.DB_EquipmentGem.GetData(nextConfigId);

        return nextConfig;
    }

    // 判断某个宝石是否为经验宝石
    public bool IsExpGem(GemData gemData)
    {
        if (gemData == null) return false;
        return gemData.GemType == GemConstant.GemType.EXP;
    }

    // 获得某个宝石的总价值，为如果提取要获得的经验
    public long GetGemTotalExp(GemData gemData)
    {
        long total = 0;
        if (gemData == null) return total;

        ConfigEquipmentGemInfo gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
        if (gemConfig == null) return 0;
        // Worth is the gem's stored exp plus its config's expContain; e.g. Exp 40 and expContain
        // 100 give 140. An unknown config gives 0.
        total = gemData.Exp + gemConfig.expContain;

        return total;
    }

    // 批量来获得宝石总价值
    public Int64 GetGemListTotalExp(List<GemData> list)
    {
        if (list == null) return 0;
        long total = 0;
        foreach (var gemData in list)
        {
            // Null entries add 0, because GetGemTotalExp returns 0 for null.
            total += GetGemTotalExp(gemData);
        }

        return total;
    }

    // 获得给宝石附加经验后的相关信息
    public bool GetLeveledUpGemInfo(GemData gemData, long addExp,
            ref ConfigEquipmentGemInfo gemConfig, ref long curExp, ref bool isMaxLevel)
    {
        if (gemData == null) return false;
        gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
        if (gemConfig == null) return false;
        curExp = gemData.Exp + addExp;
        long expReqToNext = gemConfig.expReqToNext;
        // Climbs levels while the exp reaches the current requirement and carries the remainder;
        // e.g. Exp 30 plus 100 with requirements 50 then 200 gives 130 ≥ 50, then the next level
        // with 80, and 80 < 200 stops.
        while (curExp >= expReqToNext)
        {
            // At the last level (nextLevelId not positive) the walk stops with isMaxLevel true,
            // and curExp stays at or above that level's requirement.
            if (gemConfig.nextLevelId > 0)
            {
                // isMaxLevel is only written inside the loop, so when no level is gained it keeps
                // the value the caller passed in.
                isMaxLevel = false;
                gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemConfig.nextLevelId);
                if (gemConfig == null)
                {
                    D.error("GetLeveledUpGemInfo error, gem config is null");
                    return false;
                }
                curExp = curExp - expReqToNext;
                expReqToNext = gemConfig.expReqToNext;
            }
            else
            {
                isMaxLevel = true;
                return true;
            }
        }

        return true;
    }

	// 判断宝石即将升满级
	public bool WillGemReachMaxLevel(GemData gemData, long addExp)
	{
		if (gemData == null) 
		{
            D.error("IsGemFullExp error, gemData is null");
			return false;
		}

		// A gem already at max counts as reaching it, whatever addExp is.
		if (IsGemMaxLevel(gemData.ConfigId))
		{
			return true;
		}

		ConfigEquipmentGemInfo gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
		if (gemConfig == null)
		{
            D.error("IsGemFullExp error, gem config is null");
			return false;
		}

		long curExp = gemData.Exp + addExp;
		long expReqToNext = gemConfig.expReqToNext;
		// Same climb as GetLeveledUpGemInfo, but returns true as soon as a level reached has no
		// next config.
		while (curExp >= expReqToNext)
		{
			gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemConfig.nextLevelId);
			if (IsGemMaxLevel(gemConfig.internalId))
			{
				return true;
			}
			curExp = curExp - expReqToNext;
			expReqToNext = gemConfig.expReqToNext;
		}

		return false;
	}

    // 计算某一个宝石升满级需要多少经验
    public long GetExpNeedToMaxLevel(GemData gemData)
    {
        // A max-level gem needs 0.
        if (IsGemMaxLevel(gemData.ConfigId))
        {
            return 0;
        }

        ConfigEquipmentGemInfo gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
        // Starts from minus the exp already held, then adds each level's requirement up to the
        // last; e.g. Exp 30 with requirements 50 and 200 before max gives -30 + 50 + 200 = 220.
        long exp = 0 - gemData.Exp;
        while (!IsGemMaxLevel(gemConfig.internalId))
        {
            exp += gemConfig.expReqToNext;
            gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemConfig.nextLevelId);
        }

        return exp;
    }

    #endregion

    #region View

    public string GetGemBenefitsDescription(Benefits benefits)
    {
        if (benefits != null)
        {
            // One line per benefit pair from its ToString, each ending in a newline; null benefits
            // give an empty string.
            var list = benefits.GetBenefitsPairs(false);
            var sb = new StringBuilder();
            foreach (var pair in list)
            {
                sb.Append(string.Format("{0}\n", pair.ToString()));
            }
            return sb.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// 根据需求对宝石列表重新排序，主要是合并
    /// </summary>
    public List<GemDataWrapper> GetGemDataWrapper(List<DB.GemData> gemDatas)
    {
        // Exp gems are merged into one wrapper per ConfigId: the first entry seen is kept and the
        // dictionary sums the quantities of all entries with that ConfigId. Other gems each keep
        // their own wrapper.
        var dic = new Dictionary<long, long>();
        var res = new List<GemDataWrapper>();

        foreach (var data in gemDatas)
        {
            if (data.GemType == GemConstant.GemType.EXP)
            {
                if (dic.ContainsKey(data.ConfigId))
                {
                    dic[data.ConfigId] += data.Quantity;
                }
                else
                {
                    dic.Add(data.ConfigId, data.Quantity);
                    res.Add(new GemDataWrapper(data, data.Quantity));//显示用, 可修改
                }
            }
            else
            {
                res.Add(new GemDataWrapper(data, data.Quantity));//显示用, 可修改
            }
            
        }

        // The second pass writes each summed total into its exp wrapper; e.g. two exp entries of
        // one config with quantities 3 and 4 become one wrapper with GemCount 7.
        foreach (var data in res)
        {
            if (data.GemData.GemType == GemConstant.GemType.EXP)
            {
                data.GemCount = dic[data.GemData.ConfigId];    
            }
        }

        
        return res;
    }
    
    #region Network

    public void Embed(GemData gemData, DB.InventoryItemData inventoryData, int slotIndex, Action<bool, object> callback)
    {
        Hashtable reqHash = new Hashtable();
        reqHash["gem_id"] = gemData.ID;                                                                  // 宝石背包中的宝石ID
        // Hero bag equipment is sent as inventory type 1 and every other bag type as 2; Destroy,
        // Reclaim and BuyAndReclaim use the same mapping.
        reqHash["inventory_type"] = inventoryData.bagType == BagType.Hero ? 1 : 2;                       // 装备类型
        reqHash["inventory_id"] = inventoryData.identifier.itemId;                                                                  // 装备ID(宝石镶嵌到的装备ID)
        reqHash["slot_id"] = slotIndex;                                                                      // 插槽ID
        MessageHub.inst.GetPortByAction("UserGem:inlayGem").SendRequest(reqHash, callback);        
    }

    public void Destroy(DB.InventoryItemData inventoryData, int slotIndex, Action<bool, object> callback)
    {
        Hashtable reqHash = new Hashtable();
        reqHash["inventory_type"] = inventoryData.bagType == BagType.Hero ? 1 : 2;           // 装备类型
        reqHash["inventory_id"] = inventoryData.identifier.itemId;                                      // 装备ID
        reqHash["slot_id"] = slotIndex;                                                      // 插槽ID
        MessageHub.inst.GetPortByAction("UserGem:destroyGem").SendRequest(reqHash, callback);
    }

    public void Reclaim(DB.InventoryItemData inventoryData, int slotIndex, Action<bool, object> callback)
    {
        Hashtable reqHash = new Hashtable();
        reqHash["inventory_type"] = inventoryData.bagType == BagType.Hero ? 1 : 2;           // 装备类型
        reqHash["inventory_id"] = inventoryData.identifier.itemId;                                  // 装备ID
        reqHash["slot_id"] = slotIndex;                                                      // 插槽ID
        // Reclaim is done as a use of the shopitem_gemstone_reclaim shop item, with the slot
        // fields as its request data; BuyAndReclaim buys that item and uses it in one call.
        ItemBag.Instance.UseItemByShopItemID("shopitem_gemstone_reclaim", reqHash, callback);
    }

    public void BuyAndReclaim(DB.InventoryItemData inventoryData, int slotIndex, Action<bool, object> callback)
    {
        Hashtable reqHash = new Hashtable();
        reqHash["inventory_type"] = inventoryData.bagType == BagType.Hero ? 1 : 2;           // 装备类型
        reqHash["inventory_id"] = inventoryData.identifier.itemId;                                  // 装备ID
        reqHash["slot_id"] = slotIndex;                                                      // 插槽ID
        ItemBag.Instance.BuyAndUseShopItem("shopitem_gemstone_reclaim", reqHash, callback);
    }

	public void Upgrade(long mainGemId, Dictionary<long,long> ateGemIds, Action<bool, object> callback)
    {
		// The fed-gem dictionary is sent as given under ate_ids, along with the player's uid and
		// the main gem id.
		Hashtable reqHash = new Hashtable {
			{"uid", PlayerData.inst.uid},
			{"id", mainGemId},
			{"ate_ids", ateGemIds}
		};
		MessageHub.inst.GetPortByAction ("UserGem:upgradeMainGem").SendRequest (reqHash, callback);
    }

    #endregion
    #endregion
}
