/*
 * Drives the city's parade-ground map: per-type troop counts accumulate in the static troopsParam
 * and are laid out over 31 ParadeGroundSlot objects. While enabled, and only if the engine is
 * ready, it listens for city troop changes and data removal. FreshCityTroops then clears the map,
 * adds every in-city unit by type, and subtracts the counts CityTroopsAnimManager holds per type.
 * Each AddMoreTroops call redraws the whole map through SetParadeGround.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class ParadeGroundManager : MonoBehaviour
{
	/// <summary>
	/// Fixed array of five type counts; only the TroopType indexer recomputes totalTroopCount, and
	/// only when a value actually changes.
	/// </summary>
	public class ParadeGroundTroopsInfo
	{
		private long _totalTroopCount;

		public long totalTroopCount
		{
			get
			{
				return _totalTroopCount;
			}

			private set
			{
				_totalTroopCount = value;
			}
		}

		private long[] _troopCount = new long[5];

		public int troopTypeCount
		{
			get
			{
				return _troopCount.Length;
			}
		}

		public long this[TroopType type]
		{
			get
			{
				// Out-of-range types read as 0, and writes to them are ignored.
				if ((int) type >= troopTypeCount)
				{
					return 0;
				}
				return _troopCount[(int) type];
			}

			set
			{
				if ((int) type >= troopTypeCount)
				{
					return;
				}
				if (_troopCount[(int) type] != value)
				{
					_troopCount[(int) type] = value;
					long totalTroopCountTemp = 0;
					for (int i = 0; i < troopTypeCount; i++)
					{
						totalTroopCountTemp += _troopCount[i];
					}
					totalTroopCount = totalTroopCountTemp;
				}
			}
		}

		/// <summary>
		/// Writes the array directly and leaves totalTroopCount as it was.
		/// </summary>
		public long this[int inIndex]
		{
			get
			{
				if (inIndex >= troopTypeCount)
				{
					return 0;
				}
				return _troopCount[inIndex];
			}

			set
			{
				if (inIndex >= troopTypeCount)
				{
					return;
				}
				_troopCount[inIndex] = value;
			}
		}

		/// <summary>
		/// Zeroes the per-type counts; totalTroopCount keeps its value until a TroopType write
		/// changes a count.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < _troopCount.Length; i++)
			{
				_troopCount[i] = 0;
			}
		}
	}

	/// <summary>
	/// Static, so all instances share it; SetParadeGround replaces it with the object it is given.
	/// </summary>
	public static ParadeGroundTroopsInfo troopsParam = new ParadeGroundTroopsInfo();

	/// <summary>
	/// When the map overflows, the total is spread over 26 slots; otherwise each slot holds up to
	/// 112 troops. 31 slot objects are used.
	/// </summary>
	public const int PARADE_GROUND_SLOT_FULL_BASE_COUNT = 26;
	public const int PARADE_GROUND_SLOT_COUNT = 31;
	private const int MIN_SLOT_TROOP_NUM = 112;
	private const int PARADE_GROUND_SLOT_COL_COUNT = 8;
	private const int PARADE_GROUND_SLOT_HEIGHT = 100;
	private const int PARADE_GROUND_SLOT_WIDTH = 100;

	public ParadeGroundSlot[] slots;

	public void Awake()
	{
		Init();
	}

	public void OnEnable()
	{
		if (GameEngine.IsAvailable && GameEngine.IsReady() && !GameEngine.IsShuttingDown)
		{
			DBManager.inst.DB_City.onCityTroopChanged += OnCityDataUpdate;
			DBManager.inst.DB_City.onDataRemoved += FreshCityTroops;
		}
	}

	public void OnDisable()
	{
		if (GameEngine.IsAvailable && GameEngine.IsReady() && !GameEngine.IsShuttingDown)
		{
			DBManager.inst.DB_City.onCityTroopChanged -= OnCityDataUpdate;
			DBManager.inst.DB_City.onDataRemoved -= FreshCityTroops;
		}
	}

	public void Init()
	{

	}

	/// <summary>
	/// Every AddMoreTroops call redraws the map, so one refresh redraws once per unit id and once
	/// per leaving type.
	/// </summary>
	public void FreshCityTroops()
	{
		CityTroopsInfo _cityTroops = PlayerData.inst.playerCityData.cityTroops;

		Dictionary<TroopType, int> leavedTroops = CityTroopsAnimManager.inst.cityTroops;
		troopsParam.Clear();
		ClearParadeGround();

        Unit_StatisticsInfo unitInfo;
        foreach (var id in _cityTroops.troops.Keys)
        {
            unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
            if (unitInfo != null)
                AddMoreTroops(unitInfo.GetUnitType(), _cityTroops.troops[id]);
        }

		var enumerator = leavedTroops.Keys.GetEnumerator();
		while (enumerator.MoveNext())
		{
			// Negated so the counts held in CityTroopsAnimManager are taken off the displayed
			// totals.
			AddMoreTroops(enumerator.Current, - leavedTroops[enumerator.Current]);
		}
	}

	/// <summary>
	/// when update 1-5  troop type num ,use this interface
	/// </summary>
	public void AddMoreTroops(TroopType troopType, long troopCount)
	{
		troopsParam[troopType] += troopCount;
		SetParadeGround(troopsParam);
	}

	/// <summary>
	/// clear the whole parade ground map type and num
	/// </summary>
	public void ClearParadeGround()
	{
		for (int i = 0; i < PARADE_GROUND_SLOT_COUNT; i++)
		{
			slots[i].Clear();
		}
	}

	/// <summary>
	/// Sets the parade ground.Rander the whole map
	/// </summary>
	public void SetParadeGround(ParadeGroundTroopsInfo info)
	{
		troopsParam = info;
		TroopType[] slotTypes = new TroopType[PARADE_GROUND_SLOT_COUNT];
		long[] slotNums = new long[PARADE_GROUND_SLOT_COUNT];

		int currIndex = 0;
		int currSlotNum = 0;

		long currMaxSlotTroopsNum = 0;

		// Full mode is chosen when 112-troop slots would need more than 31.
		bool slotIsFull = IsSlotFull(info);

		for (int i = 0; i < 5; i++)
		{
			if (slotIsFull)
			{
				// Full mode sets slot capacity to ceil(total/26); for example, a total of 5000
				// gives 193 per slot, so a type with 1000 troops needs ceil(1000/193) = 6 slots.
				currMaxSlotTroopsNum = (info.totalTroopCount + PARADE_GROUND_SLOT_FULL_BASE_COUNT - 1) / PARADE_GROUND_SLOT_FULL_BASE_COUNT;
				currSlotNum = (int)((info[i] + currMaxSlotTroopsNum - 1) / currMaxSlotTroopsNum);
			}
			else
			{
				// Normal mode uses ceil(count/112) slots of 112; for example, 300 troops take 3
				// slots.
				currSlotNum = Mathf.CeilToInt(info[i] / (float)MIN_SLOT_TROOP_NUM);
				currMaxSlotTroopsNum = MIN_SLOT_TROOP_NUM;
			}
			if (currSlotNum < 1)
			{
				continue;
			}
			// Every slot of a type but the last is filled to capacity, and writing stops after 31
			// slots.
			for (int j = 0; currIndex < PARADE_GROUND_SLOT_COUNT && j < currSlotNum - 1; j++, currIndex++)
			{
				slotTypes[currIndex] = (TroopType)i;
				slotNums[currIndex] = MIN_SLOT_TROOP_NUM;
				slots[currIndex].SetSlot((TroopType)i, currMaxSlotTroopsNum, currMaxSlotTroopsNum);
			}
			if (currSlotNum > 0 && currIndex < PARADE_GROUND_SLOT_COUNT)
			{
				slotTypes[currIndex] = (TroopType)i;
				slotNums[currIndex] = info[i] % MIN_SLOT_TROOP_NUM;
				// The last slot holds the remainder, or a full slot when the count divides evenly;
				// for example, 300 with capacity 112 leaves 76.
				slots[currIndex].SetSlot((TroopType)i, info[i] % currMaxSlotTroopsNum == 0 ? currMaxSlotTroopsNum : info[i] % currMaxSlotTroopsNum, currMaxSlotTroopsNum);
				currIndex++;
			}
		}

		//If there be no troop in the city, 
		//parade ground should display empty. The ownership should not be calculated from previous data.
		for (int i = currIndex; i < PARADE_GROUND_SLOT_COUNT; i++)
		{
			slots[i].Clear();
		}
	}

	private void OnCityDataUpdate(long cityId)
	{
		if (cityId == PlayerData.inst.cityId)
		{
			FreshCityTroops();
		}
	}

	/// <summary>
	/// Adds up the 112-troop slots each type would need; for example, five types of 800 need 8
	/// each, and 40 &gt; 31 selects full mode.
	/// </summary>
	private bool IsSlotFull(ParadeGroundTroopsInfo info)
	{
		int slotNums = 0;
		for (int i = 0; i < info.troopTypeCount; i++)
		{
			slotNums += Mathf.CeilToInt(info[i] / (float)MIN_SLOT_TROOP_NUM);
		}
		if (slotNums > PARADE_GROUND_SLOT_COUNT)
		{
			return true;
		}
		return false;
	}
}
