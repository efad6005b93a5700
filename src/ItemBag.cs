/*
 * Keeps one lazily created instance that answers shop and item questions for the player: which
 * shop entries are on sale now, what they cost after discounts, how much gold or which shop
 * entries would cover missing time, resources or items, and whether an item can be bought or used.
 * StartSyncTime builds three shelf lists from the shop config and the server clock, and Process,
 * hooked to the Oscillator second event, moves entries whose start has come into the current list
 * and takes ended limited-sale entries off it; StopSyncTime unhooks it and nulls the lists. The
 * buy and use calls that take an extra Hashtable merge its entries into the post data without
 * overwriting keys already set, send the request through MessageHub, and several show a toast,
 * sound or popup on success. Initialize hooks DB_Item events so created or increased in-store
 * items are marked new, and Dispose unhooks them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using DB;
using UI;

/// <summary>
/// Instance state here is the shelf lists and the new-item list; the static cost helpers reach both
/// through Instance.
/// </summary>
public class ItemBag
{

    /// <summary>
    /// Item kinds by number. The resource sections below cast Hashtable keys straight to this enum,
    /// so callers pass these numbers as keys, and CalculateLackResources builds icon paths from
    /// member names, so renaming a member changes the texture path it produces.
    /// </summary>
    public enum ItemType : int
    {
        /// <summary>
        /// Serves as the no-type marker: GetSpeedUpItemsByType returns null for it, and
        /// GetItemsNoInShop treats it as no type filter.
        /// </summary>
        Invalid = 0,
        refresh = 1,
        speedup = 2,
        heroxp = 3,
        boost = 4,
        marchspeed = 5,
        marchsize = 6,
        attack = 7,
        defense = 8,
        beginnerteleport = 9,
        randomteleport = 10,
        targetteleport = 11,
        food = 12,
        wood = 13,
        ore = 14,
        silver = 15,
        chest = 16,
        casino = 17,
        vip = 18,
        material = 19,
        gem = 20,
        buildingreq = 21,
        warrally = 22,
        starterpack = 23,
        attackbundle = 24,
        defensebundle = 25,
        resourcebundle = 26,
        strongholdbundle = 27,
        socketkey = 28,
        skillreset = 29,
        monsterattack = 30,
        resourceboost = 31,
        foodboost = 32,
        oreboost = 33,
        silverboost = 34,
        woodboost = 35,
        gemsaver = 36,
        pvetrophy = 37,
        rename = 38,
        upkeepreduction = 39,
        runes = 40,
        buildingdeconstruct = 41,
        equipmentgamble = 42,
        buildingrelocate = 43,
        herorevive = 44,
        questchest = 45,
        dailyrefresh = 46,
        alliancerefresh = 47,
        heroprofile = 48,
        alliancechest = 49,
        marchrecall = 50,
        peaceshield = 51,
        antiscout = 52,     
        alert = 53,
        refreshcasino = 54,
        gatherspeed = 55,
        playerportrait = 56,
        energy = 57,
        vippoint = 58,
        player_rename = 59,
        alliance_rename = 60,
        dragonrename = 61,
        lordexp = 62,
        dragonexp = 63,
        dragondark = 64,
        dragonlight = 65,
        dragonskillresetall = 66,
        dragonskillresetsingle = 67,
        wish_well_gem = 68,
        gold = 69,
        allianceteleport = 70,
        buildqueue = 71,
        equipment = 72,
        equipment_scroll_chip = 73,
        equipment_material = 74,
        equipment_scroll = 75,
        steel = 76,
        megaphone = 77,
        casino1 = 78,
        casino2 = 79,
        alliance_boss_energy = 80,
        boss_summoner = 81,
        castle_display = 82,
        dragon_knight_xp = 83,
        dragon_knight_talent_reset = 84,
        dk_equipment = 85,
        dk_equipment_scroll_chip = 86,
        dk_equipment_scroll = 87,
        dk_equipment_material = 88,
        training_speedup = 89,
        healing_speedup = 90,
        building_speedup = 91,
        research_speedup = 92,
        forge_speedup = 93,
        trap_speedup = 94,
        dungeon_cd_speedup = 95,
        treasure_map = 96,
        buytroop = 97,
        dragon_knight_rename = 98,
        item_postman = 99,
        fortress_teleport = 100,
        equipment_gem = 101,
        parliament_hero_exp = 102,
        parliament_hero_card = 103,
        parliament_hero_card_chip = 104,
        altar_summon = 105,
        lord_title = 106,
        dragon_shadow = 107,
        dragon_emblem = 108,
        kingdom_relocate = 109,
    }

    /// <summary>
    /// No access modifier makes the constructor private, so outside code must go through Instance.
    /// </summary>
    ItemBag()
    {
    }
    /// <summary>
    /// Created on first read of Instance; nothing in this class resets it.
    /// </summary>
    private static ItemBag m_Instance = null;

    /// <summary>
    /// Shop entries whose sale has started and not ended. InitShowShelves builds it, Process
    /// updates it each second, and StopSyncTime sets it to null.
    /// </summary>
    private List<ShopStaticInfo> _CurrentSaleShopItem;
    /// <summary>
    /// Entries whose Sale_Start_Time is still ahead; Process moves each one into the current list
    /// once server time reaches it.
    /// </summary>
    private List<ShopStaticInfo> _WillStaleShopItems;
    /// <summary>
    /// Entries with a limited-sale end still ahead; Process takes them off the current list once
    /// that end passes.
    /// </summary>
    private List<ShopStaticInfo> _WillTakeOffShelves;
    /// <summary>
    /// Item internal ids marked new by the DB_Item handlers. The Contains checks before adding keep
    /// each id in it once.
    /// </summary>
    private List<long> newItems = new List<long>();

    public event System.Action OnCurrentSaleShopItemUpdate;
    /// <summary>
    /// Raised by MarkNewItem and ClearNewItems every time they run, and by OnRemoveHandler only
    /// when it actually drops an id; RemoveNew does not raise it.
    /// </summary>
    public event System.Action OnNewItemChange;

    /// <summary>
    /// Creates the instance on first access and returns the same one afterwards.
    /// </summary>
    public static ItemBag Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new ItemBag();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Counts only owned items of the plain speedup type, not the per-kind ones such as
    /// training_speedup or building_speedup.
    /// </summary>
    public bool HasSpeedupItem()
    {
        return GetSpeedUpItems().Count > 0;
    }

    /// <summary>
    /// Sends only the job id; the outcome reaches the caller solely through callback.
    /// </summary>
    public void UseFreeSpeedup(long job_id, Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData["job_id"] = job_id;
        MessageHub.inst.GetPortByAction("City:freeSpeedup").SendRequest(postData, callback);
    }
    /// <summary>
    /// Pays with the essence currency. No client-side checks, reward animation or toast happen on
    /// this path, unlike BuyShopItem.
    /// </summary>
    public void SendGamble(long itemId, Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData["item_id"] = itemId;
        postData["currency"] = "essence";
        MessageHub.inst.GetPortByAction("Item:buyConsumableItem").SendRequest(postData, callback);
    }
    /// <summary>
    /// order is - "useItemIDList(long[]) ,Cost(int)"
    /// </summary>   
    public static Hashtable CalculateInstantCost(Hashtable ht)
    {
        // Accumulates into one cost and one list across three optional sections of ht: "time"
        // covered by speedup packs, "resources" keyed by ItemType number with required amounts,
        // and "items" keyed by shop internal id with required counts. Any section may be absent;
        // with none present the result is an empty list and cost 0.
        int cost = 0;
        Hashtable ret = new Hashtable();
        List<ShopStaticInfo> shopItems = new List<ShopStaticInfo>();
        ArrayList addToList = new ArrayList();
        long left = 0;
        if (ht.ContainsKey("time"))
        {
            // Speedup packs for sale are chosen by AddToList, which charges them but puts no entry
            // in the list.
            left = Utils.TryParseLong(ht, "time");
            shopItems = Instance.GetCurrentSaleShopItems("shop", ItemBag.ItemType.speedup);
            AddToList(shopItems, ref addToList, left, ref cost);
            // The list is a fresh copy from GetCurrentSaleShopItems, so clearing it leaves the
            // shelf lists untouched.
            shopItems.Clear();
        }
        if (ht.ContainsKey("resources"))
        {
            Hashtable resources = ht["resources"] as Hashtable;
            ItemBag.ItemType itemType = ItemType.Invalid;
            int onceItemValue = 0;
            IDictionaryEnumerator it = resources.GetEnumerator();
            // City data of the current player, read once and used for every resource key.
            DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);

            while (it.MoveNext())
            {
                // FOOD is the starting value, so a key outside the four cases below is compared
                // against the food stock while its own item type picks the packs.
                DB.CityResourceInfo.ResourceType type = DB.CityResourceInfo.ResourceType.FOOD;
                // The (int) cast unboxes the key, so each key must be a boxed int; any other key
                // type throws InvalidCastException.
                itemType = (ItemBag.ItemType) (int)it.Key;
                switch (itemType)
                {
                    case ItemBag.ItemType.food:
                        type = DB.CityResourceInfo.ResourceType.FOOD;
                        break;
                    case ItemBag.ItemType.wood:
                        type = DB.CityResourceInfo.ResourceType.WOOD;
                        break;
                    case ItemBag.ItemType.silver:
                        type = DB.CityResourceInfo.ResourceType.SILVER;
                        break;
                    case ItemBag.ItemType.ore:
                        type = DB.CityResourceInfo.ResourceType.ORE;
                        break;
                }
                // Packs for sale whose item config has the same type as the key, for example food
                // packs for key 12.
                shopItems = Instance.GetCurrentSaleShopItems("shop", itemType);
                //datatool method
                DatabaseTools.UpdateData(it.Value.ToString(), ref onceItemValue);
                // The stock is truncated to int before comparing. Example: a requirement of 5000
                // with 3200 stored passes 1800 to AddToList; with 6000 stored the key is skipped
                // and adds neither cost nor entries.
                int current = (int)cityData.resources.GetCurrentResource(type);
                if (current >= onceItemValue)
                {
                    itemType = ItemBag.ItemType.Invalid;
                    continue;
                }
                // Only the shortfall is passed, so item packs are chosen to cover the missing
                // amount.
                AddToList(shopItems, ref addToList, onceItemValue - current, ref cost);
                itemType = ItemType.Invalid;
            }
        }
        // Only the part of each count that the player does not already own is bought. Example:
        // need 5 of an entry, own 2, so the entry is added 3 times and its discounted price
        // counted 3 times.
        if (ht.ContainsKey("items"))
        {
            Hashtable items = ht["items"] as Hashtable;
            IEnumerator it = items.Keys.GetEnumerator();
            while (it.MoveNext())
            {
                string shopId = it.Current.ToString();
                long count = Utils.TryParseLong(items, shopId);
                long shopInternalID = -1;
                // long.TryParse sets 0 when parsing fails, so non-numeric keys and ids of 0 or
                // less are skipped.
                long.TryParse(shopId, out shopInternalID);
				if (shopInternalID >0)
				{
					ShopStaticInfo _itemInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopInternalID);
					if (_itemInfo != null && count > 0)
					{
						// Owning at least the required count makes count zero or negative, so the
						// loop below adds nothing.
						count -= Instance.GetItemCount(_itemInfo.Item_InternalId);
						for (int i = 0; i < count; i++)
						{
							addToList.Add(_itemInfo);
							cost = cost + Instance.GetShopItemPrice(_itemInfo.ID);
						}
					}
				}
            }
        }

        // itemList can mix shop internal ids added by AddToList with ShopStaticInfo objects added
        // by the items section, so readers of it have to handle both element types.
        ret.Add("itemList", addToList);
        ret.Add("cost", cost);
        return ret;
    }

    /// <summary>
    /// Turns a time into gold by ceiling division. A price of 0 means read time_per_gold from
    /// config, with 1 if that row is missing. Example: time 125 at price 60 gives 125 / 60 = 2 plus
    /// 1 for the remainder 5, so 3.
    /// </summary>
    public static long CalculateCost(long time, int price = 0)
    {
        // Zero or negative time costs nothing and returns before any config lookup.
        if (time <= 0)
        {
            return 0;
        }

        long c = 0;

        if (price == 0)
        {
            price = 1;
            GameConfigInfo speedConfig = ConfigManager.inst.DB_GameConfig.GetData("time_per_gold");
            if (speedConfig != null)
            {
                price = speedConfig.ValueInt;
            }
        }

        c += time / price;

        if (time % price > 0)
        {
            c += 1;
        }

        return c;
    }


    /// <summary>
    /// Totals the gold for every shortfall in ht: resources by ItemType key at per-resource rates,
    /// "time" and "kingdom_hospital_heal_time" at their own rates, and "items" priced per missing
    /// copy. The total is kept as a double and truncated to int on return.
    /// </summary>
    public static int CalculateCost(Hashtable ht)
    {
        double cost = 0;
        if (ht.ContainsKey("resources"))
        {
            Hashtable resources = ht["resources"] as Hashtable;            
            ItemBag.ItemType itemType = ItemType.Invalid;
            long onceItemValue = 0;
            DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
            IDictionaryEnumerator it = resources.GetEnumerator();
            
            while (it.MoveNext())
            {
                // FOOD also stays the stock type for keys outside the switch, and those keys keep
                // a rate of 1 gold per unit because goldConfig stays null.
                DB.CityResourceInfo.ResourceType type = DB.CityResourceInfo.ResourceType.FOOD;
                itemType = (ItemBag.ItemType) (int)it.Key;
                int goldUnitPerResource = 1;
                GameConfigInfo goldConfig = null;
                switch (itemType)
                {
                    case ItemBag.ItemType.food:
                        type = DB.CityResourceInfo.ResourceType.FOOD;
                        goldConfig = ConfigManager.inst.DB_GameConfig.GetData("food_per_gold");
                        break;
                    case ItemBag.ItemType.wood:
                        type = DB.CityResourceInfo.ResourceType.WOOD;
                        goldConfig = ConfigManager.inst.DB_GameConfig.GetData("wood_per_gold");
                        break;
                    case ItemBag.ItemType.silver:
                        type = DB.CityResourceInfo.ResourceType.SILVER;
                        goldConfig = ConfigManager.inst.DB_GameConfig.GetData("silver_per_gold");
                        break;
                    case ItemBag.ItemType.ore:
                        type = DB.CityResourceInfo.ResourceType.ORE;
                        goldConfig = ConfigManager.inst.DB_GameConfig.GetData("ore_per_gold");
                        break;
                    // ORE only fills type here; the steel stock is replaced with the player's
                    // steel currency further down.
                    case ItemBag.ItemType.steel:
                        type = DB.CityResourceInfo.ResourceType.ORE;
                        goldConfig = ConfigManager.inst.DB_GameConfig.GetData("steel_per_gold");
                        break;
                }
                // A missing config row leaves the rate at 1, so each missing unit then costs one
                // gold.
                if (goldConfig != null)
                {
                    goldUnitPerResource = goldConfig.ValueInt;
                }

                DatabaseTools.UpdateData (it.Value.ToString(), ref onceItemValue);
                double current = cityData.resources.GetCurrentResource(type);
                // Steel is read from user currency rather than city resources and is cast to int
                // first.
                if (itemType == ItemType.steel)
                {
                    current = (int)PlayerData.inst.userData.currency.steel;
                }

                if (current >= onceItemValue)
                {
                    itemType = ItemType.Invalid;
                    continue;
                }

                // The quotient is floored and an extra 1 is added for any remainder.
                // Example: 1500 missing at 1000 per gem adds 1 + 1.
                double lackcurrent = onceItemValue - current;

                cost += Math.Floor(lackcurrent / goldUnitPerResource);

                // lackcurrent is a double, so this is a floating remainder; a fractional shortfall
                // such as 0.5 also adds 1.
                if (lackcurrent % goldUnitPerResource > 0)
                {
                    cost += 1;
                }
            }
        }
       
        long left = 0;
        if (ht.ContainsKey("time"))
        {
            left = Utils.TryParseLong(ht, "time");
            GameConfigInfo speedConfig = ConfigManager.inst.DB_GameConfig.GetData("time_per_gold");

            int goldUnitPerTime = 1;
            if (speedConfig != null)
            {
                goldUnitPerTime = speedConfig.ValueInt;
            }
            // left / goldUnitPerTime is long integer division before it is added to the double, so
            // the remainder test below supplies the round-up. Example: left 3601 at 60 per gold
            // adds 60, then 1 for the remainder.
            cost += left / goldUnitPerTime;

            if (left % goldUnitPerTime > 0)
            {
                cost += 1;
            }
        }

        // Hospital healing has its own rate key and reuses left; when both keys are present, their
        // costs add up.
        if (ht.ContainsKey("kingdom_hospital_heal_time"))
        {
            left = Utils.TryParseLong(ht, "kingdom_hospital_heal_time");
            GameConfigInfo speedConfig = ConfigManager.inst.DB_GameConfig.GetData("time_per_gold_kingdom_hospital");

            int kingdomHosPitalGoldUnitPerTime = 1;
            if (speedConfig != null)
            {
                kingdomHosPitalGoldUnitPerTime = speedConfig.ValueInt;
            }

            cost += left / kingdomHosPitalGoldUnitPerTime;
            if (left % kingdomHosPitalGoldUnitPerTime > 0)
            {
                cost += 1;
            }
        }

        // Same shortfall rule as in CalculateInstantCost, but only the prices are added and no
        // list is built.
        if (ht.ContainsKey("items"))
        {
            Hashtable items = ht["items"] as Hashtable;
            IEnumerator it = items.Keys.GetEnumerator();
            while (it.MoveNext())
            {
                string shopId = it.Current.ToString();
                long count = Utils.TryParseLong(items, shopId);
                long shopInternalID = -1;
                long.TryParse(shopId, out shopInternalID);
				if (shopInternalID >0)
				{
					ShopStaticInfo _itemInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopInternalID);
					if (_itemInfo != null && count > 0)
					{
						count -= Instance.GetItemCount(_itemInfo.Item_InternalId);
						for (int i = 0; i < count; i++)
						{
							cost += Instance.GetShopItemPrice(_itemInfo.ID);
						}
					}
				}
            }
        }
        // Truncation toward zero; each section has already rounded its own part up.
        return (int) cost;
    }
	/// <summary>
	/// Returns the missing amount for each resource key whose requirement exceeds the stock, keyed
	/// by an icon path built from the ItemType name. Example: key 12 (food) needing 5000 with 3200
	/// stored gives "Texture/BuildingConstruction/food_icon" mapped to 1800. Keys with enough stock
	/// are left out, so the result may be empty.
	/// </summary>
	public static Dictionary<string, long> CalculateLackResources(Hashtable ht)
	{
		Dictionary<string, long> dicValue = new Dictionary<string, long>(4);
		int cost = 0;
		Hashtable ret = new Hashtable();
		List<ShopStaticInfo> shopItems = new List<ShopStaticInfo>();
		ArrayList addToList = new ArrayList();
		if (ht.ContainsKey("resources"))
		{
			Hashtable resources = ht["resources"] as Hashtable;
			ItemBag.ItemType itemType = ItemType.Invalid;
			long onceItemValue = 0;
			IDictionaryEnumerator it = resources.GetEnumerator();
			DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);

			while (it.MoveNext())
			{
				DB.CityResourceInfo.ResourceType type = DB.CityResourceInfo.ResourceType.FOOD;
				itemType = (ItemBag.ItemType) (int)it.Key;
				switch (itemType)
				{
					case ItemBag.ItemType.food:
						type = DB.CityResourceInfo.ResourceType.FOOD;
						break;
					case ItemBag.ItemType.wood:
						type = DB.CityResourceInfo.ResourceType.WOOD;
						break;
					case ItemBag.ItemType.silver:
						type = DB.CityResourceInfo.ResourceType.SILVER;
						break;
					case ItemBag.ItemType.ore:
						type = DB.CityResourceInfo.ResourceType.ORE;
						break;
				}
				shopItems = Instance.GetCurrentSaleShopItems("shop", itemType);
				//datatool method
				DatabaseTools.UpdateData(it.Value.ToString(), ref onceItemValue);
				// The stock is read as long here instead of int, and steel again comes from user
				// currency.
				long current = (long)cityData.resources.GetCurrentResource(type);
				if (itemType == ItemType.steel)
				{
					current = PlayerData.inst.userData.currency.steel;
				}
				if (current >= onceItemValue)
				{
					itemType = ItemType.Invalid;
					continue;
				}
				string strPath = string.Format("Texture/BuildingConstruction/{0}_icon", itemType.ToString());
				// Dictionary.Add throws on a repeated key. The Hashtable keys are distinct ints,
				// so each gives a different enum name and path.
				dicValue.Add(strPath, onceItemValue - current);
			}
		}
		return dicValue;
	}
	/// <summary>
	/// Returns the missing count per item image path for entries in ht["items"] whose shop entry
	/// and item config both exist; owned counts that meet the need add nothing.
	/// </summary>
	public static Dictionary<string, long> CalculateLackItems(Hashtable ht)
	{
		Dictionary<string, long> dicValue = new Dictionary<string, long>(4);
		if (ht.ContainsKey("items"))
		{
			Hashtable items = ht["items"] as Hashtable;
			IDictionaryEnumerator it = items.GetEnumerator();
			while (it.MoveNext())
			{
				string shopId = it.Key.ToString();
				int count = 0;
				// Here the count goes through DatabaseTools into an int, while the cost methods
				// parse it with Utils.TryParseLong.
				DatabaseTools.UpdateData(it.Value.ToString(), ref count);
				long shopInternalID = -1;
				long.TryParse(shopId, out shopInternalID);
				if (shopInternalID > 0)
				{
					ShopStaticInfo _itemInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopInternalID);
					if (_itemInfo != null 	&& ConfigManager.inst.DB_Items.GetItem(_itemInfo.Item_InternalId)!= null)
					{
						long curCount = Instance.GetItemCount(_itemInfo.Item_InternalId);
						ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_itemInfo.Item_InternalId);
						int needCount = count;
						string strPath = itemInfo.ImagePath;
						if (curCount < needCount)
						{
							// Two shop entries that share an image path keep only the shortfall of
							// the one enumerated first.
							if (!dicValue.ContainsKey(strPath))
							{
								dicValue.Add(strPath, (needCount - curCount));
							}


						}
					}
				}

			}
		}
		return dicValue;
	}
    /// <summary>
    /// Greedy pack chooser. Each pass takes the first entry in list whose item value covers left,
    /// or the last entry if none does, then subtracts its value and adds its price, until left is
    /// no longer positive. Example with values 300, 600, 3600 in that order and left 4000: nothing
    /// covers, so 3600 is taken and left becomes 400; next pass 300 is too small, 600 covers, left
    /// becomes -200. The cost is the price of 3600 plus the price of 600. An empty list stops at
    /// once.
    /// </summary>
    private static void AddToList(List<ShopStaticInfo> list, ref ArrayList addToList, long left, ref int cost)
    {
        int value = 0;
        while (left > 0 && list.Count > 0)
        {
            //to get proper item
            for (int i = 0; i < list.Count; i++)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(list[i].Item_InternalId);
                // The item value is cast to int, so it is compared and subtracted in int range.
                value = (int)itemInfo.Value;
                //get current if value bigger than need
                if (value >= left)
                {
                    // Speedup packs are charged but not listed; other pack types add their shop
                    // internal id to the list.
                    if (itemInfo.Type != ItemBag.ItemType.speedup)
                    {
                        addToList.Add(list[i].internalId);
                    }
                    left -= value;
                    cost = cost + Instance.GetShopItemPrice(list[i].ID);
                    break;
                }
                //get biggest in list one by one  if value smaller than need
                else
                {
                    // A pack is taken here only at the last index when nothing covered, so list
                    // order decides which pack counts as the largest.
                    if (i == list.Count - 1)
                    {
                        if (itemInfo.Type != ItemBag.ItemType.speedup)
                        {
                            addToList.Add(list[i].internalId);
                        }    
                        left -= value;
                        cost = cost + Instance.GetShopItemPrice(list[i].ID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds all three shelf lists from the full shop config at the current server time. Entries
    /// whose limited sale has ended are dropped; the rest go to the current list if started, else
    /// to the pending list, and those with a future end also join the take-off list. Example: a
    /// start in the past and an end ahead lands in both current and take-off.
    /// </summary>
    private void InitShowShelves()
    {
        _CurrentSaleShopItem = new List<ShopStaticInfo>();
        _WillStaleShopItems = new List<ShopStaticInfo>();
        _WillTakeOffShelves = new List<ShopStaticInfo>();

        Dictionary<string, ShopStaticInfo> items = ConfigManager.inst.DB_Shop.GetTotalShopStaticDatas();
        Dictionary<string, ShopStaticInfo>.Enumerator itemtor = items.GetEnumerator();
        while(itemtor.MoveNext())
        {
            // An end time of 0 or less means no limited sale, so such entries are never dropped
            // here and never join the take-off list below.
            if (itemtor.Current.Value.Limited_Sales_End_Time > 0 && NetServerTime.inst.ServerTimestamp >= itemtor.Current.Value.Limited_Sales_End_Time)
            {
                continue;
            }

            if (NetServerTime.inst.ServerTimestamp >= itemtor.Current.Value.Sale_Start_Time)
            {
                _CurrentSaleShopItem.Add(itemtor.Current.Value);
            }
            else
            {
                _WillStaleShopItems.Add(itemtor.Current.Value);
            }

            if (itemtor.Current.Value.Limited_Sales_End_Time > NetServerTime.inst.ServerTimestamp)
            {
                _WillTakeOffShelves.Add(itemtor.Current.Value);
            }
        }
    }

    /// <summary>
    /// Starts the sync time.
    /// </summary>
    public void StartSyncTime()
    {
        // Pair each call with StopSyncTime; every += adds one more Process subscription, so two
        // calls would run Process twice per second.
        InitShowShelves();
        Oscillator.Instance.secondEvent += Process;
    }

    /// <summary>
    /// Runs each second: promotes pending entries whose start has passed, takes ended limited-sale
    /// entries off the current list, then prunes the two source lists. Removals from the source
    /// lists wait for eleList because a List may not change while its enumerator is in use.
    /// </summary>
    void Process(int time)
    {
        // The lists are null before the shelves are built and after StopSyncTime; only the pending
        // list is checked because the shown code sets and clears all three together.
        if (_WillStaleShopItems == null)
        {
            return;
        }

        List<ShopStaticInfo> eleList = new List<ShopStaticInfo>();

        if (_WillStaleShopItems.Count > 0)
        {
            List<ShopStaticInfo>.Enumerator staleItems = _WillStaleShopItems.GetEnumerator();
            while (staleItems.MoveNext())
            {
                if (NetServerTime.inst.ServerTimestamp >= staleItems.Current.Sale_Start_Time)
                {
                    eleList.Add(staleItems.Current);
                    // Contains keeps the current list free of duplicate entries.
                    if (!_CurrentSaleShopItem.Contains(staleItems.Current))
                    {
                        _CurrentSaleShopItem.Add(staleItems.Current);
                    }
                }
            }
        }

        if (_WillTakeOffShelves.Count > 0)
        {
            List<ShopStaticInfo>.Enumerator takeOffItems = _WillTakeOffShelves.GetEnumerator();
            while (takeOffItems.MoveNext())
            {
               
                if (NetServerTime.inst.ServerTimestamp >= takeOffItems.Current.Limited_Sales_End_Time)
                {
                    // An entry can enter eleList twice, once from each source list; the removals
                    // below use Contains checks, so a second pass finds nothing to remove.
                    eleList.Add(takeOffItems.Current);
                    if (_CurrentSaleShopItem.Contains(takeOffItems.Current))
                    {
                        _CurrentSaleShopItem.Remove(takeOffItems.Current);
                    }
                }
            }
        }

        if (eleList.Count > 0)
        {
            List<ShopStaticInfo>.Enumerator eleItems = eleList.GetEnumerator();
            while (eleItems.MoveNext())
            {
                // The time check is repeated because eleList also holds newly promoted entries
                // whose limited sale has not ended; those must stay on the take-off list.
                if (_WillTakeOffShelves.Contains(eleItems.Current) && NetServerTime.inst.ServerTimestamp >= eleItems.Current.Limited_Sales_End_Time)
                {
                    _WillTakeOffShelves.Remove(eleItems.Current);
                }

                if (_WillStaleShopItems.Contains(eleItems.Current))
                {
                    _WillStaleShopItems.Remove(eleItems.Current);
                }
            }
        }
    }

    /// <summary>
    /// Stops the sync time.
    /// </summary>
    public void StopSyncTime()
    {
        // When Oscillator is not available Process stays subscribed, but it returns early because
        // the lists become null below.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }

        // Nulling the lists makes the next GetCurrentSaleShopItems call rebuild them through
        // InitShowShelves.
        if (_CurrentSaleShopItem != null)
        {
            _CurrentSaleShopItem.Clear();
            _CurrentSaleShopItem = null;
        }

        if (_WillStaleShopItems != null)
        {
            _WillStaleShopItems.Clear();
            _WillStaleShopItems = null;
        }

        if (_WillTakeOffShelves != null)
        {
            _WillTakeOffShelves.Clear();
            _WillTakeOffShelves = null;
        }
    }

    /// <summary>
    /// Gets the current sale shop items by item_internal identifier.
    /// </summary>
    /// <returns>The current sale shop items by item_internal identifier.</returns>
    /// <param name="item_internalId">Item internal identifier.</param>
    public List<ShopStaticInfo> GetCurrentSaleShopItemsByItem_InternalId(long item_internalId)
    {
        // Looks only at visible entries in the "shop" location, in any category; several entries
        // can sell the same item, so the result may hold more than one.
        List<ShopStaticInfo> ret = new List<ShopStaticInfo>();
        List<ShopStaticInfo> items = GetCurrentSaleShopItems("shop", string.Empty);
        List<ShopStaticInfo>.Enumerator mtor = items.GetEnumerator();
        while (mtor.MoveNext())
        {
            if (mtor.Current.Item_InternalId == item_internalId)
            {
                ret.Add(mtor.Current);
            }
        }
        return ret;
    }

    /// <summary>
    /// Gets the current sale shop items.
    /// </summary>
    /// <returns>The current sale shop items.</returns>
    /// <param name="Type">Type.</param>
    public List<ShopStaticInfo> GetCurrentSaleShopItems(string location, ItemType Type)
    {
        // Type is matched against each item's config type, not the shop category; entries whose
        // item config is missing are skipped.
        List<ShopStaticInfo> ret = new List<ShopStaticInfo>();
        List<ShopStaticInfo> items = GetCurrentSaleShopItems(location, string.Empty);
        List<ShopStaticInfo>.Enumerator mtor = items.GetEnumerator();
        while (mtor.MoveNext())
        {
			ItemStaticInfo item_info = ConfigManager.inst.DB_Items.GetItem(mtor.Current.Item_InternalId);
			if (item_info != null)
			{
				if (item_info.Type == Type)
					ret.Add(mtor.Current);
			}
        }
        return ret;
    }

    /// <summary>
    /// Gets the current sale shop items.
    /// </summary>
    /// <returns>The current sale shop items.</returns>
    /// <param name="location">Location.</param>
    public List<ShopStaticInfo> GetCurrentSaleShopItems(string location = "shop", string category = "")
    {
        // Builds the shelves on demand, so this works before StartSyncTime, but without Process
        // running the result stays as of that build.
        List<ShopStaticInfo> shopItems = new List<ShopStaticInfo>();

        if (_CurrentSaleShopItem == null)
        {
            InitShowShelves();
        }

        for (int i = 0; i < _CurrentSaleShopItem.Count; i++)
        {
            ShopStaticInfo info = _CurrentSaleShopItem[i];
            // Entries in other locations and hidden ones (Visible 0) are left out; an empty
            // category means any category.
            if (info.Location != location || info.Visible == 0)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(category) && info.Category != category)
            {
                continue;
            }
            shopItems.Add(info);
        }

        return shopItems;
    }

    public void BuySevenDayItem(long itemId, long amount = 1, Hashtable extra = null, Action<bool, object> callback = null)
    {
        // info is used for ImagePath without a null check, so itemId must exist in DB_Items.
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);

        // The reward animation starts before the request is sent, so it plays whether or not the
        // server accepts the purchase.
        RewardsCollectionAnimator.Instance.Clear();
        ItemRewardInfo.Data reward_data = new ItemRewardInfo.Data();
        
        reward_data.count = amount;
        reward_data.icon = info.ImagePath;
        RewardsCollectionAnimator.Instance.items.Add(reward_data);
        RewardsCollectionAnimator.Instance.CollectItems();

        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("item_id", itemId);
        postData.Add("amount", amount);

        // Extra entries only fill gaps; uid, item_id and amount keep the values set above.
        if (extra != null)
        {
            IDictionaryEnumerator it = extra.GetEnumerator();
            while (it.MoveNext())
            {
                if (!postData.ContainsKey(it.Key))
                {
                    postData[it.Key] = it.Value;
                }
            }
        }

        MessageHub.inst.GetPortByAction("sevenDays:buyItems").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
				// The icon is set on the toast_item_buy_item config entry before the toast with
				// that key is added.
				ToastData td = ConfigManager.inst.DB_Toast.GetData("toast_item_buy_item");
				td.icon = info.ImagePath;
                AudioManager.Instance.PlaySound("sfx_item_buy", false);
                ToastManager.Instance.AddBasicToast("toast_item_buy_item", 
					"item_name",
                    info.LocName, "num", amount.ToString()
                ).SetPriority(-1);
            }
            // callback runs on success and on failure, after any toast.
            if (callback != null)
            {
                callback(ret, data);
            }
        });
    }

    /// <summary>
    /// Buies the shop item.
    /// </summary>
    public void BuyShopItem(long shopItemID, long amount = 1, Hashtable extra = null, Action<bool, object> callback = null)
    {
        // shopItemID is the shop internal id here; the check below needs the string ID form.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopItemID);
        ItemStaticInfo item_info = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
        // When the check fails, nothing is sent and callback is never called; no tip appears
        // because displayTip defaults to false.
        if (CheckCanBuyShopItem(info.ID))
        {
            RewardsCollectionAnimator.Instance.Clear();
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
            ItemRewardInfo.Data reward_data = new ItemRewardInfo.Data();
            reward_data.count = amount;
            reward_data.icon = itemInfo.ImagePath;
            RewardsCollectionAnimator.Instance.items.Add(reward_data);
            RewardsCollectionAnimator.Instance.CollectItems();

            Hashtable postData = new Hashtable();
            postData.Add("uid", PlayerData.inst.uid);
            postData.Add("goods_id", info.internalId);
            postData.Add("amount", amount);
            // current_world_id is sent only when it is positive.
            if (PlayerData.inst.userData.current_world_id > 0)
            {
                postData.Add("current_world_id", PlayerData.inst.userData.current_world_id);
            }

            if (extra != null)
            {
                IDictionaryEnumerator it = extra.GetEnumerator();
                while (it.MoveNext())
                {
                    if (!postData.ContainsKey(it.Key))
                    {
                        postData[it.Key] = it.Value;
                    }
                }
            }

            MessageHub.inst.GetPortByAction("Item:buyConsumableGoods").SendRequest(postData, (ret, data) =>
            {
                if (ret)
                {
					ToastData td = ConfigManager.inst.DB_Toast.GetData("toast_item_buy_item");
					td.icon = item_info.ImagePath;

                    AudioManager.Instance.PlaySound("sfx_item_buy", false);
                    ToastManager.Instance.AddBasicToast("toast_item_buy_item", 
					"item_name", item_info.LocName, "num", amount.ToString()).SetPriority(-1);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            });
        }
    }
    /// <summary>
    /// Checks the can buy shop item.
    /// </summary>
    /// <returns><c>true</c>, if can buy shop item was checked, <c>false</c> otherwise.</returns>
    /// <param name="shopItemID">Shop item I.</param>
    public bool CheckCanBuyShopItem(string shopItemID, bool displayTip = false)
    {
        // Checks run in this fixed order and the first failure decides the tip: sale ended, VIP
        // level, alliance membership, building requirement, alliance level, then currency.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(shopItemID);

        // An end of 0 means no limited sale. An entry whose end equals the server time still
        // passes here, while InitShowShelves already drops it.
        if (info.Limited_Sales_End_Time > 0 && info.Limited_Sales_End_Time < NetServerTime.inst.ServerTimestamp)
        {
            if (displayTip)
            {
                DisplayTip("buy_shopitem_takeoffshlaves");
            }
            return false;
        }

        if (info.Req_Vip_Level > PlayerData.inst.hostPlayer.VIPLevel)
        {
            if (displayTip)
            {
                DisplayTip("buy_shopitem_failvip");
            }
            return false;
        }

        if (info.Location == "alliance" && PlayerData.inst.allianceId <= 0)
        {
            if (displayTip)
            {
                DisplayTip("buy_shopitem_nojoinalliance");
            }
            return false;
        }

        // Req_Id_1 names a building config; the player's building of that type must exist and be
        // at least Building_Lvl.
        if (!string.IsNullOrEmpty(info.Req_Id_1))
        {
            BuildingInfo bu = ConfigManager.inst.DB_Building.GetData(info.Req_Id_1);
            BuildingController building_cont = CitadelSystem.inst.GetBuildingByType(bu.Type);
            if (building_cont == null || building_cont.mBuildingItem.mLevel < bu.Building_Lvl)
            {
                if (displayTip)
                {
                    DisplayTip("buy_shopitem_nobuilding");
                }
                return false;
            }
        }

        // Req_Id_2 acts as a minimum alliance level.
        if (info.Req_Id_2 > 0)
        {
            if (info.Req_Id_2 > PlayerData.inst.allianceData.allianceLevel)
            {
                if (displayTip)
                {
                    DisplayTip("buy_shopitem_alliancelevel");
                }
                return false;
            }
        }
        // The price includes any active discount, so the currency checks below use the discounted
        // amount.
        int price = GetShopItemPrice(shopItemID);

        if (info.Currency_Buy_type == "gold")
        {
            if (price > PlayerData.inst.hostPlayer.Currency)
            {
                if (displayTip)
                {
                    DisplayTip("buy_shopitem_noenoughgold");
                }
                return false;
            }
        }
        else if (info.Currency_Buy_type == "loyalty")
        {
            // For loyalty the honor check applies only while allianceData is set, and currency
            // types other than gold and loyalty are not checked at all.
            DB.UserData vehicleData = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
            if (PlayerData.inst.allianceData != null && price > vehicleData.currency.honor)
            {
                if (displayTip)
                {
                    DisplayTip("buy_shopitem_noenoughhonur");
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Gets the shop item price.
    /// </summary>
    /// <returns>The shop item price.</returns>
    /// <param name="shopItemID">Shop item I.</param>
    public int GetShopItemPrice(long shopId)
    {
        // Resolves the internal id to the string ID so both overloads share one discount path.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        return GetShopItemPrice(info.ID);
    }

    /// <summary>
    /// A discount of 0 means none; otherwise the price is scaled and rounded up. Example: price 150
    /// with discount 0.75 gives ceil(112.5) = 113.
    /// </summary>
    public int GetShopItemPrice(string shopItemID)
    {
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(shopItemID);
        int price = info.Price;
        float discount = GetShopItemDiscount(shopItemID);
        if (discount == 0)
        {
            discount = 1f;
        }
        price = (int)Math.Ceiling(discount * price);
        return price;
    }

    /// <summary>
    /// Gets the shop item discount.
    /// </summary>
    /// <returns>The shop item discount.</returns>
    /// <param name="shopItemID">Shop item I.</param>
    public float GetShopItemDiscount(string shopItemID)
    {
        // The limited-time discount applies only strictly inside its window and only when it is
        // positive; otherwise the base DisCount is returned, which may be 0.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(shopItemID);
        float discount = info.DisCount;
        if (info.Limit_Discount_Start_Time < NetServerTime.inst.ServerTimestamp &&
            info.Limit_Discount_End_Time > NetServerTime.inst.ServerTimestamp &&
            info.Discount_In_Limit_Time > 0)
        {
            discount = info.Discount_In_Limit_Time;
        }

        return discount;
    }

    /// <summary>
    /// Displays the tip.
    /// </summary>
    /// <param name="tip">Tip.</param>
    public void DisplayTip(string tip, string title = "shop_buy_failtitle", string label = "shop_buy_okbtlabel")
    {
        // All three arguments are localization keys and are translated before the one-button box
        // opens; its OK button has no callback.
        tip = I2.Loc.ScriptLocalization.Get(tip);
        title = I2.Loc.ScriptLocalization.Get(title);
        label = I2.Loc.ScriptLocalization.Get(label);
        MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
        param.Title = title;
        param.Content = tip;
        param.Okay = label;
        param.OkayCallback = null;

        UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
    }

    public long GetShopStaticQuanlity(string shopItemID)
    {
        // Returns how many of the sold item the player owns, looked up through the shop entry's
        // item.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(shopItemID);
        ItemStaticInfo item_info = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
        return DB.DBManager.inst.DB_Item.GetQuantity(item_info.internalId);
    }

    //buy goods as a gift for the alliance
    public void BuyAllianceGift(string shopItemID, int amount = 1, Hashtable extra = null, System.Action<bool, object> callback = null)
    {
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(shopItemID);
        // Without an alliance the request is skipped silently and callback is never called.
        if (PlayerData.inst.allianceId <= 0)
            return;
        if (CheckCanBuyShopItem(info.ID))
        {
            Hashtable postData = new Hashtable();
            postData.Add("uid", PlayerData.inst.uid);
            // his_uid is filled with the alliance id.
            postData.Add("his_uid", PlayerData.inst.allianceId);
            postData.Add("amount", amount);
            // goods_id is the string shop ID here, while BuyShopItem sends the shop internal id.
            postData.Add("goods_id", shopItemID);
            if (PlayerData.inst.userData.current_world_id > 0)
            {
                postData.Add("current_world_id", PlayerData.inst.userData.current_world_id);
            }

            if (extra != null)
            {
                IDictionaryEnumerator it = extra.GetEnumerator();
                while (it.MoveNext())
                {
                    if (!postData.ContainsKey(it.Key))
                    {
                        postData[it.Key] = it.Value;
                    }
                }
            }

            MessageHub.inst.GetPortByAction("Item:buyConsumableGoodsAsGift").SendRequest(postData, callback);
        }
    }

    public static bool CanShopItemBeUsedInStore(ShopStaticInfo shopInfo)
    {
        // True only for usable items whose type is none of the seven listed below.
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
        return itemInfo.CanUse && itemInfo.Type != ItemType.marchrecall && itemInfo.Type != ItemType.speedup && itemInfo.Type != ItemType.marchspeed
            && itemInfo.Type != ItemType.targetteleport && itemInfo.Type != ItemType.buildingdeconstruct && itemInfo.Type != ItemType.buildingrelocate
            && itemInfo.Type != ItemType.rename;
    }

    public static bool CanUseInItemBag(long item_id)
    {
        // boss_summoner and treasure_map also require the player to be neither IsForeigner nor
        // IsPit; every other type uses CanUse alone.
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item_id);
        bool canUse = itemInfo.CanUse;
        switch (itemInfo.Type)
        {
            case ItemType.boss_summoner:
            case ItemType.treasure_map:
                UserData user = PlayerData.inst.userData;
                return !user.IsForeigner && canUse && !user.IsPit;
            default:
                return canUse;
        }
    }

    public static long GetItemLeftCdTime(long itemId)
    {
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        // A missing item config yields 0 through the null-conditional and null-coalescing
        // operators.
        return itemInfo?.RemainTime ?? 0;
    }

    public static bool IsDragonItemUse(long item_id)
    {
        // The four dragon types need dragonData; every other type, including the dragon skill
        // resets, returns true.
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item_id);
        bool ret = true;
        switch (itemInfo.Type)
        {
            case ItemType.dragonrename:
            case ItemType.dragonexp:
            case ItemType.dragondark:
            case ItemType.dragonlight:
                ret = (PlayerData.inst.dragonData != null);
                break;
            default:
                break;
        }
        return ret;
    }

    public static bool IsDragonKnightItemUse(long item_id)
    {
        // dragon_knight_xp and dragon_knight_rename need dragonKnightData;
        // dragon_knight_talent_reset and all other types return true.
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item_id);
        bool ret = true;
        switch (itemInfo.Type)
        {
            case ItemType.dragon_knight_xp:
            case ItemType.dragon_knight_rename:
                ret = (PlayerData.inst.dragonKnightData != null);
                break;
            default:
                break;
        }
        return ret;
    }
    /// <summary>
    /// used to get item count in player bag
    /// </summary>
    /// <param name="itemId">item internal_id</param>
    public long GetItemCount(long itemInternalId)
    {
        // Takes the item internal id, which callers get from a shop entry's Item_InternalId.
        return DBManager.inst.DB_Item.GetQuantity(itemInternalId);
    }

    /// <summary>
    /// Gets the count of the item by shopID
    /// </summary>
    /// <returns>The item count by shop I.</returns>
    /// <param name="shopID">Shop I.</param>
    public long GetItemCountByShopID(string shopID)
    {
        // An unknown shop ID counts as 0 instead of throwing.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(shopID);
        if (info == null)
        {
            return 0;
        }
        return GetItemCount(info.Item_InternalId);
    }
    public long GetItemCountByShopID(long shopInternalId)
    {
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopInternalId);
        if (info == null)
        {
            return 0;
        }
        return GetItemCount(info.Item_InternalId);
    }

    /// <summary>
    /// Gets the item count.
    /// </summary>
    /// <returns>The item count.</returns>
    /// <param name="itemId">Item identifier.</param>
    public long GetItemCount(string itemId)
    {
        long count = 0;
        // String item IDs resolve through the item config first; an unknown ID gives 0.
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (item != null)
        {
            count = DBManager.inst.DB_Item.GetQuantity(item.internalId);
        }
        return count;
    }

    public void UseItemByShopItemID(string shopId, Hashtable extra = null, Action<bool, object> callback = null, int useCount = 1)
    {
        // Uses an item the player already owns, chosen through its shop entry; nothing is bought.
        ShopStaticInfo shopItem = ConfigManager.inst.DB_Shop.GetShopData(shopId);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(shopItem.Item_InternalId);
        UseItem(item.internalId, useCount, extra, callback);
    }

    public void UseItem(string itemID, Hashtable extra = null, Action<bool, object> callback = null, int useCount = 1)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemID);
        UseItem(item.internalId, useCount, extra, callback);
    }

    public bool CheckCanUse(long item_id)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(item_id);
        // Compares the stronghold level with RequireLev; an equal level passes.
        if (CityManager.inst.mStronghold.mLevel >= item.RequireLev)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// used to user item in player package
    /// </summary>
    /// <param name="itemId">Item identifier.</param>
    /// <param name="callback">Callback.</param>
    public void UseItem(long itemInternalId, long useCount = 1, Hashtable extra = null, System.Action<bool, object> callback = null)
    {
        //If the item no exist, can't use.
        DB.ConsumableItemData item = DBManager.inst.DB_Item.Get(itemInternalId);
        // The level check runs before the ownership check, so an item the player lacks still shows
        // the requirement toast when the level is too low.
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemInternalId);
        if (!CheckCanUse(itemInternalId))
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", info.RequireLev.ToString());
            string str = I2.Loc.ScriptLocalization.GetWithPara("toast_item_requirement_tip", para);
            UIManager.inst.toast.Show(str, null, 3f, false);
            return;
        }

        // The kingdom relocate item is blocked by its ID until the relocation event has started.
        if (info.ID == "item_kingdom_relocate" && !ActivityManager.Intance.OutRelocationData.IsStart())
        {
            UIManager.inst.toast.Show("event_relocate_door_unopened_description");
            return;
        }

        // When the player does not own the item, nothing is sent and callback is never called.
        if (item != null)
        {
            Hashtable postData = new Hashtable();
            postData.Add("uid", PlayerData.inst.uid);
            postData.Add("item_id", itemInternalId);
            postData.Add("city_id", PlayerData.inst.cityId);
            postData.Add("amount", useCount);
            if (PlayerData.inst.userData.current_world_id > 0)
            {
                postData.Add("current_world_id", PlayerData.inst.userData.current_world_id);
            }

            if (extra != null)
            {
                IDictionaryEnumerator it = extra.GetEnumerator();
                while (it.MoveNext())
                {
                    if (!postData.ContainsKey(it.Key))
                    {
                        postData[it.Key] = it.Value;
                    }
                }
            }

            // Asking to use more than the owned quantity also sends nothing and leaves callback
            // uncalled.
            if (item.quantity >= useCount)
            {
                MessageHub.inst.GetPortByAction("Item:useConsumableItem").SendRequest(postData, (ret, data) =>
                {
                    if (ret)
                    {
                        // Chest, gem and emblem types each open their own detail popup; the use
                        // toast and sound follow for every type.
                        if (info.Type == ItemType.chest)
                        {
                            ChestItemDetailPopup.Parameter param = new ChestItemDetailPopup.Parameter();
                            param.result = data;
                            param.itemId = itemInternalId;
                            UIManager.inst.OpenPopup("ChestItemDetailPopup", param);
                        }
                        else if (info.Type == ItemType.equipment_gem)
                        {
                            var gemParam = new GemUsedDetailPopup.Parameter();
                            gemParam.itemId = item.internalId;
                            gemParam.itemCount  = useCount;
                            UIManager.inst.OpenPopup("Gem/GemUsedDetailPopup", gemParam);
                        }
                        else if (info.Type == ItemType.dragon_emblem)
                        {
                            var emblem = new DragonEmblemUseDetailPopup.Parameter();
                            emblem.itemId = item.internalId;
                            emblem.itemCount = useCount;
                            UIManager.inst.OpenPopup("DragonEmblem/DragonEmblemUseDetailPopup", emblem);
                        }

						ToastData td = ConfigManager.inst.DB_Toast.GetData("toast_item_use_item");
						td.icon = info.ImagePath;

                        ToastManager.Instance.AddBasicToast("toast_item_use_item", 
                            
                            "item_name", info.LocName, "num", useCount.ToString()
					).SetPriority(-1);
                        AudioManager.Instance.PlaySound("sfx_item_use", false);
                    }
                    if (callback != null)
                    {
                        callback(ret, data);
                    }
                });
            }
        }
    }

    public void BuyAndUseShopItem(long shopInternalId, Action<bool, object> callback = null, Hashtable extra = null, long amount = 1)
    {
        // Only reorders arguments; a long second argument picks the main overload instead of this
        // one.
        BuyAndUseShopItem(shopInternalId, amount, extra, callback);
    }

    /// <summary>
    /// Buies the and use shop item.
    /// </summary>
    /// <param name="shopID">Shop I.</param>
    /// <param name="callback">Callback.</param>
    public void BuyAndUseShopItem(string shopID, Hashtable extra = null, Action<bool, object> callback = null, long amount = 1)
    {
        // shopID must exist in DB_Shop, because shopInfo is dereferenced directly.
        ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopData(shopID);
        BuyAndUseShopItem(shopInfo.internalId, amount, extra, callback);
    }

    public List<DB.ConsumableItemData> GetSpeedUpItemsByType(ItemType speedupType)
    {
        // Invalid returns null rather than an empty list, so callers have to check for null.
        if (speedupType == ItemType.Invalid)
            return null;
        // Scans every owned item; entries without a config are logged and skipped.
        List<DB.ConsumableItemData> ret = new List<DB.ConsumableItemData>();
        Dictionary<long,DB.ConsumableItemData>.Enumerator item = DBManager.inst.DB_Item.Datas.GetEnumerator();
        while (item.MoveNext())
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item.Current.Key);
            if (itemInfo == null)
            {
                D.error("can not found item ! internal id is " + item.Current.Key);
                continue;
            }
            if (itemInfo.Type == speedupType)
            {
                ret.Add(item.Current.Value);
            }
        }
        return ret;
    }

    /// <summary>
    /// Gets the speed up items.
    /// </summary>
    /// <returns>The speed up items.</returns>
    public List<DB.ConsumableItemData> GetSpeedUpItems()
    {
        return GetSpeedUpItemsByType(ItemType.speedup);
    }

    public List<DB.ConsumableItemData> GetSpeedUpItems(ItemType itemType)
    {
        return GetSpeedUpItemsByType(itemType);
    }

    public List<DB.ConsumableItemData> GetConsumableScrollItems(BagType bagType)
    {
        // BagType picks hero or dragon knight scrolls; any other BagType yields an empty list.
        List<DB.ConsumableItemData> ret = new List<DB.ConsumableItemData>();
        Dictionary<long, DB.ConsumableItemData>.Enumerator item = DBManager.inst.DB_Item.Datas.GetEnumerator();
        while (item.MoveNext())
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item.Current.Key);
            if (itemInfo != null)
            {
                if (bagType == BagType.Hero && itemInfo.Type == ItemType.equipment_scroll)
                {
                    ret.Add(item.Current.Value);
                }
                else if (bagType == BagType.DragonKnight && itemInfo.Type == ItemType.dk_equipment_scroll)
                {
                    ret.Add(item.Current.Value);
                }
            }
        }
        return ret;
    }

    public List<DB.ConsumableItemData> GetConsumableScrollChipItems(BagType bagType)
    {
        // Same selection as the scroll method but for scroll chips, and items without config are
        // logged before being skipped.
        List<DB.ConsumableItemData> ret = new List<DB.ConsumableItemData>();
        Dictionary<long, DB.ConsumableItemData>.Enumerator item = DBManager.inst.DB_Item.Datas.GetEnumerator();
        while (item.MoveNext())
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item.Current.Key);
            if (itemInfo == null)
            {
                D.warn("itemInfo not foud ! id =" + item.Current.Key);
                continue;
            }
            if (bagType == BagType.Hero && itemInfo.Type == ItemType.equipment_scroll_chip)
            {
                ret.Add(item.Current.Value);
            }
            else if (bagType == BagType.DragonKnight && itemInfo.Type == ItemType.dk_equipment_scroll_chip)
            {
                ret.Add(item.Current.Value);
            }
        }
        return ret;
    }

    public List<DB.ConsumableItemData> GetConsumableEquipmentMaterialItems(BagType bagType)
    {
        // Same pattern again for equipment materials of the hero or dragon knight.
        List<DB.ConsumableItemData> ret = new List<DB.ConsumableItemData>();
        Dictionary<long, DB.ConsumableItemData>.Enumerator item = DBManager.inst.DB_Item.Datas.GetEnumerator();
        while (item.MoveNext())
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item.Current.Key);
            if (itemInfo == null)
            {
                D.warn("itemInfo not foud ! id =" + item.Current.Key);
                continue;
            }
            if (bagType == BagType.Hero && itemInfo.Type == ItemType.equipment_material)
            {
                ret.Add(item.Current.Value);
            }
            else if (bagType == BagType.DragonKnight && itemInfo.Type == ItemType.dk_equipment_material)
            {
                ret.Add(item.Current.Value);
            }
        }
        return ret;
    }

    public List<DB.ConsumableItemData> GetDragonEmblemItems()
    {
        // Owned emblem items only; these feed the DragonEmblem use path in UseItem.
        List<DB.ConsumableItemData> ret = new List<DB.ConsumableItemData>();
        Dictionary<long, DB.ConsumableItemData>.Enumerator item = DBManager.inst.DB_Item.Datas.GetEnumerator();
        while (item.MoveNext())
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item.Current.Key);
            if (itemInfo == null)
            {
                D.warn("itemInfo not foud ! id =" + item.Current.Key);
                continue;
            }
            if (itemInfo.Type == ItemType.dragon_emblem)
            {
                ret.Add(item.Current.Value);
            }
        }
        return ret;
    }

    public List<ItemStaticInfo> GetVIPItems()
    {
        // This and the three methods after it return config entries of a type, not items the
        // player owns.
        return ConfigManager.inst.DB_Items.GetItemListByType(ItemType.vip);
    }

    public List<ItemStaticInfo> GetSteelItems()
    {
        return ConfigManager.inst.DB_Items.GetItemListByType(ItemType.steel);
    }

    public List<ItemStaticInfo> GetVIPPointItems()
    {
        return ConfigManager.inst.DB_Items.GetItemListByType(ItemType.vippoint);
    }

    public List<ItemStaticInfo> GetBoostItems()
    {
        return ConfigManager.inst.DB_Items.GetItemListByType(ItemType.boost);
    }

    public List<DB.ConsumableItemData> GetItemsNoInShop(ItemType speedupType = ItemType.Invalid)
    {
        // Keeps owned items that have no shop entry or whose shop entry Value is not 1, filtered
        // by type unless speedupType is Invalid.
        List<DB.ConsumableItemData> ret = new List<DB.ConsumableItemData>();
        Dictionary<long, DB.ConsumableItemData>.Enumerator item = DBManager.inst.DB_Item.Datas.GetEnumerator();
        while (item.MoveNext())
        {
            ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(item.Current.Value.internalId);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item.Current.Key);
            if (shopInfo == null || shopInfo.Value != 1)
            {
                if (speedupType == ItemType.Invalid || itemInfo.Type == speedupType)
                {
                    ret.Add(item.Current.Value);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Buies the and use shop item.
    /// </summary>
    /// <param name="shopInternalId">Shop internal identifier.</param>
    /// <param name="callback">Callback.</param>
    public void BuyAndUseShopItem(long shopInternalId, long amount = 1, Hashtable extra = null, Action<bool, object> callback = null)
    {
        // Runs the use-level check first, then the purchase checks, and sends one request that
        // buys and uses together.
        ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopInternalId);
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
        if (!CheckCanUse(info.internalId))
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", info.RequireLev.ToString());
            string str = I2.Loc.ScriptLocalization.GetWithPara("toast_item_requirement_tip", para);
            UIManager.inst.toast.Show(str, null, 3f, false);
            return;
        }

        if (CheckCanBuyShopItem(shopInfo.ID))
        {
            Hashtable postData = new Hashtable();
            postData.Add("uid", PlayerData.inst.uid);
            postData.Add("goods_id", shopInternalId);
            postData.Add("city_id", PlayerData.inst.cityId);
            postData.Add("amount", amount);
			// is_mod is 1 only when the player is a moderator with mod mode turned on.
			bool is_mod = PlayerData.inst.moderatorInfo.IsModerator && PlayerData.inst.moderatorInfo.OpenModMode;
            postData.Add("is_mod", is_mod?1:0);

            if (PlayerData.inst.userData.current_world_id > 0)
            {
                postData.Add("current_world_id", PlayerData.inst.userData.current_world_id);
            }

            if (extra != null)
            {
                IDictionaryEnumerator it = extra.GetEnumerator();
                while (it.MoveNext())
                {
                    if (!postData.ContainsKey(it.Key))
                    {
                        postData[it.Key] = it.Value;
                    }
                }
            }

            MessageHub.inst.GetPortByAction("Item:buyAndUseConsumableGoods").SendRequest(postData, (ret, data) =>
            {
                if (ret)
                {
                    // Only chests open a popup on this path; the gem and emblem popups and the use
                    // sound from UseItem are not part of it.
                    if (info.Type == ItemType.chest)
                    {
                        ChestItemDetailPopup.Parameter param = new ChestItemDetailPopup.Parameter();
                        param.result = data;
                        param.itemId = shopInfo.Item_InternalId;
                        UIManager.inst.OpenPopup("ChestItemDetailPopup", param);
                    }

                        ToastData td = ConfigManager.inst.DB_Toast.GetData("toast_item_use_item");
                        td.icon = info.ImagePath;
                        ToastManager.Instance.AddBasicToast("toast_item_use_item",
                        
                            "item_name", info.LocName, "num", amount.ToString()
			        ).SetPriority(-1);
                }
                // callback runs on both success and failure.
                if (callback != null)
                {
                    callback(ret, data);
                }
            });
        }
    }

    public bool IsNewItem(long itemId)
    {
        return newItems.IndexOf(itemId) > -1;
    }

    public bool HadNewItems()
    {
        return newItems.Count > 0;
    }

    public void ClearNewItems()
    {
        // Raises OnNewItemChange even when the list was already empty.
        newItems.Clear();
        if (OnNewItemChange != null)
        {
            OnNewItemChange();
        }
    }

    public void RemoveNew(long itemId)
    {
        // Does not raise OnNewItemChange, unlike OnRemoveHandler.
        if (newItems.Contains(itemId))
        {
            newItems.Remove(itemId);
        }
    }

    public void MarkNewItem(long itemId)
    {
        // The event fires even when the id was already marked.
        if (!newItems.Contains(itemId))
        {
            newItems.Add(itemId);
        }
        if (OnNewItemChange != null)
        {
            OnNewItemChange();
        }
    }

    public void Initialize()
    {
        // Pair with Dispose; each call adds one more set of handlers.
        AddEventHandler();
    }

    public void Dispose()
    {
        RemoveEventHandler();
    }

    private void AddEventHandler()
    {
        // Creation and increase mark items new, and removal unmarks them.
        DBManager.inst.DB_Item.onDataCreated += OnCreateHandler;
        DBManager.inst.DB_Item.onDataUpdated += OnUpdateHandler;
        DBManager.inst.DB_Item.onDataRemoved += OnRemoveHandler;
    }

    private void OnRemoveHandler(long itemId)
    {
        // The change event is raised only if the id was actually marked.
        if (newItems.Contains(itemId))
        {
            newItems.Remove(itemId);
            if (OnNewItemChange != null)
            {
                OnNewItemChange();
            }
        }
    }

    private void OnUpdateHandler(long itemId)
    {
        DB.ConsumableItemData item = DBManager.inst.DB_Item.Get(itemId);
        // Only updates with IsIncrease set mark the item; other updates leave the mark as it is.
        if (item != null && item.IsIncrease)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
            // An item whose config is missing is still marked; only a found config with InStore
            // false stops it.
            if (info != null && !info.InStore) return;

            MarkNewItem(itemId);
        }
    }

    public void ExecuteExtraJob(long itemId)
    {
        IItemUseExtraJob job = null;

        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);

        if (item != null)
        {
            // Only item_king_arthur_will_lineage has an extra job; other IDs and unknown items do
            // nothing.
            switch (item.ID)
            {
                case "item_king_arthur_will_lineage":
                    job = new ItemWonderChipUseJob();
                    break;
            }
        }

        if (job != null)
        {
            job.Execute();
        }
    }

    private void OnCreateHandler(long itemId)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        // Same rule as the update handler: a missing config still marks, a config with InStore
        // false does not.
        if (info != null && !info.InStore) return;

        MarkNewItem(itemId);
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataCreated -= OnCreateHandler;
        DBManager.inst.DB_Item.onDataUpdated -= OnUpdateHandler;
        DBManager.inst.DB_Item.onDataRemoved -= OnRemoveHandler;
    }

    public void SellItem(long itemID, long count, Action<bool, object> callback = null)
    {
        System.Collections.Hashtable _postData = new System.Collections.Hashtable();
        _postData.Add("item_id", itemID);
        _postData.Add("amount", count);

        // callback is invoked only on success, so a failed sale never reaches the caller.
        MessageHub.inst.GetPortByAction("Blacksmith:sellItem").SendRequest(_postData, (bool ret, object data) =>
        {
            if (ret)
            {
                if (callback != null)
                {
                    callback(ret, data);
                }
            }
        });
    }
}
