/*
 * Builds the parade-ground dialog, which shows the player's troops, traps, march slots and injured
 * troops. While the dialog is shown it listens for troop changes in the player's city and rebuilds
 * two TroopsData snapshots. One snapshot comes from the troops inside the city and one from all of
 * the city's troops; each sorts unit ids into five troop-type buckets plus a trap bucket through
 * TroopData. RefreshData then writes the summary labels, the five percent bars (rounded so they
 * sum to one) and the trap bar. It also rebuilds one detail slot per unit id, sorted by tier,
 * inside per-type containers. Type and trap buttons spring the detail scroll view to a section
 * using the offset that OnTableReset records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

public class ParadeGroundDlg : Dialog
{
	/// <summary>
	/// Snapshot of one troop dictionary: per-type buckets keyed by TroopType 0..4, a trap bucket,
	/// and the totals and capacities that FreshData fills.
	/// </summary>
	protected class TroopsData
	{
		public long allTroopsCount { get; private set; }
		public long maxTroopsCount { get; private set; }
		public long allUpkeepCount { get; private set; }
		public int allMarchCount { get; private set; }
		public int maxMarchCount { get; private set; }
		public long allTrapsCount { get; private set; }
		public long maxTrapsCount { get; private set; }
		public long allInjuredTroopsCount { get; private set; }
		public long maxInjuredTroopsCount
		{
			get;
			private set;
		}
		public float maxTroopsPercent { get; private set; }

		public Dictionary<TroopType, TroopData> troops;
		public TroopData traps;

		/// <summary>
		/// Creates buckets for TroopType values 0 through 4 up front, so FreshData and RefreshData
		/// can index them directly.
		/// </summary>
		public TroopsData()
		{
			troops = new Dictionary<TroopType, TroopData>();
			for (var i = 0; i < 5; i++)
				troops.Add((TroopType) i, new TroopData());

			traps = new TroopData();
		}

		/// <summary>
		/// Rebuilds everything from scratch, because every bucket is cleared first; repeated calls
		/// with the same input give the same result. Units with no config row are skipped. A unit
		/// whose class id contains class_trap goes to traps. Any other unit goes to the bucket for
		/// its unit type, but only if that type is one of the five pre-created keys.
		/// </summary>
		public void FreshData(CityTroopsInfo cityTroopsInfo)
		{
			traps.Clear();
			for (var i = 0; i < 5; i++)
				troops[(TroopType) i].Clear();

			foreach (var id in cityTroopsInfo.troops.Keys)
			{
				var unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(id);

				if (unitInfo == null)
					continue;

				if (unitInfo.Troop_Class_ID.Contains("class_trap"))
					traps.ResetTroop(id, cityTroopsInfo.troops[id]);
				else
				{
					var troopType = unitInfo.GetUnitType();
					if (troops.ContainsKey(troopType))
						troops[troopType].ResetTroop(id,cityTroopsInfo.troops[id]);
				}
			}

			// Only the five type buckets are summed, so traps are left out of allTroopsCount and
			// allUpkeepCount.
			allTroopsCount = 0;
			allUpkeepCount = 0;
			for (var i = 0; i < 5; i++)
			{
				allTroopsCount += troops[(TroopType) i].troopCount;
				allUpkeepCount += troops[(TroopType) i].upkeepCount;
			}

			// Troop capacity is the march-capacity benefit total, passed through the benefit
			// calculator with an empty calc key.
			maxTroopsCount = (long) ConfigManager.inst.DB_BenefitCalc.GetFinalData(DBManager.inst.DB_Local_Benefit.Get("prop_march_capacity_value").total, string.Empty);

			maxTroopsPercent = 0;
			for (var i = 0; i < 5; i++)
			{
				// Each type's share of the total, forced to 0 when there are no troops; for
				// example, 300 of 1200 gives 0.25. maxTroopsPercent keeps the largest share.
				var percent = allTroopsCount == 0 ? 0 : troops[(TroopType)i].troopCount / (float) allTroopsCount;
				troops[(TroopType) i].troopPercent = percent;
				if (percent > maxTroopsPercent)
					maxTroopsPercent = percent;
			}

			// March counts read global march and city state rather than cityTroopsInfo, so both
			// snapshots get the same values.
			allMarchCount = DBManager.inst.DB_March.marchOwner.Count;
			maxMarchCount = PlayerData.inst.playerCityData.marchSlot;

			allTrapsCount = traps.troopCount;
			// Trap capacity takes Benefit_Value_1 from the fortress row for the highest fortress
			// level, then applies calc_trap_capacity. A negative level lookup is clamped to 0, so
			// the key becomes fortress_0.
			maxTrapsCount = (long) ConfigManager.inst.DB_BenefitCalc.GetFinalData((float) ConfigManager.inst.DB_Building
																				  .GetData(
																					  string.Format("fortress_{0}",
																									CityManager.inst.GetHighestBuildingLevelFor(
																										"fortress") < 0
																										? 0
																										: CityManager.inst.GetHighestBuildingLevelFor(
																											"fortress")))
																				  .Benefit_Value_1, "calc_trap_capacity");


			//Fresh injured troops
			CityHealingTroopsInfo hospitalTroops = PlayerData.inst.playerCityData.hospitalTroops;
			int buildingHosptialLevel = PlayerData.inst.CityData.GetHighestBuildingLevelFor("hospital");
			// Injured count comes from the city hospital, and capacity is the base healing benefit
			// run through calc_healing_capacity.
			allInjuredTroopsCount = hospitalTroops.totalTroopsCount;
			int healingCapacityBaseValue = (int)DBManager.inst.DB_Local_Benefit.Get("prop_healing_capacity_base_value").total;
			maxInjuredTroopsCount = ConfigManager.inst.DB_BenefitCalc.GetFinalData(healingCapacityBaseValue, "calc_healing_capacity");

			//alliance hospital
			AllianceHospitalData allianceHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
			var allianceHospitalProperty = ConfigManager.inst.DB_AllianceBuildings.AllianceHospitalInfo;
			// The alliance hospital adds its injured troops and its capacity only when the player
			// has one in the COMPLETE state.
			if(null != allianceHospitalData && allianceHospitalData.CurrentState == AllianceHospitalData.State.COMPLETE)
			{
				allInjuredTroopsCount += allianceHospitalData.GetMyInjuredTroopCount();
				maxInjuredTroopsCount += ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)allianceHospitalProperty.Param1, "calc_alliance_hospital_capacity");
			}

		}
	}

	/// <summary>
	/// Bucket of unit ids for one troop type or for traps; troopCount and upkeepCount are running
	/// totals kept in step with the entries.
	/// </summary>
	protected class TroopData
	{
		/// <summary>
		/// Count for one unit id; the config row is looked up once at construction, and upkeep is
		/// recomputed on every count assignment.
		/// </summary>
		public class InTroopData
		{
			public InTroopData(string inID)
			{
				id = inID;
				unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
			}

			public readonly string id;
			public readonly Unit_StatisticsInfo unitInfo;


			private long _count;

			public long count
			{
				get
				{
					return _count;
				}
				set
				{
					_count = value;
					// Upkeep is unit upkeep times count, truncated to int; for example, upkeep 2.5
					// with count 3 gives 7. unitInfo must be non-null, which FreshData ensures by
					// adding only ids whose lookup succeeded.
					upkeep = (int) (unitInfo.Upkeep * _count);
				}
			}

			public int upkeep { get; private set; }
		}

		public readonly Dictionary<string, InTroopData> troops = new Dictionary<string, InTroopData>();
		public float troopPercent;
		public long upkeepCount;
		public long troopCount;

		public TroopData()
		{

		}

		/// <summary>
		/// Sets a unit id's count and moves the bucket totals by the difference. For an existing
		/// entry, the old count and upkeep are subtracted before the new ones are added; a new
		/// entry just adds them. For example, 100 going to 150 raises troopCount by 50.
		/// </summary>
		public void ResetTroop(string troopID,long inTroopCount)
		{
			if (troops.ContainsKey(troopID))
			{
				troopCount -= troops[troopID].count;
				upkeepCount -= troops[troopID].upkeep;
				troops[troopID].count = inTroopCount;
				troopCount += troops[troopID].count;
				upkeepCount += troops[troopID].upkeep;
			}
			else
			{
				troops.Add(troopID, new InTroopData(troopID));
				troops[troopID].count = inTroopCount;
				troopCount += troops[troopID].count;
				upkeepCount += troops[troopID].upkeep;
			}
			troops[troopID].count = inTroopCount;
		}

		/// <summary>
		/// Drops all entries and zeroes the totals; FreshData depends on this before it rebuilds.
		/// </summary>
		public void Clear()
		{
			troops.Clear();
			troopPercent = 0;
			troopCount = upkeepCount = 0;
		}
	}

	/// <summary>
	/// Widgets assigned in the inspector; the five-element arrays are indexed by TroopType value.
	/// </summary>
	[Serializable]
	protected class Panel
	{
		public UILabel totalTroopsCount;
		public UILabel totakUpkeepCount;
		public UILabel marchSlot;
		public UILabel trapsCount;
		public UILabel injuredTroops;

		public GameObject[] slots;
		public ParadeGroundTroopsPercentProgress[] troopProgress = new ParadeGroundTroopsPercentProgress[5];
		public UILabel[] troopCount = new UILabel[5];
		public Transform[] troopBars = new Transform[5];
		public UIWidget[] troopContainer = new UIWidget[5];
		public ParadeGroundTroopsPercentProgress trapProgress;
		public UILabel trapCount;
		public Transform trapBar;
		public UIWidget trapContainer;

		public UIScrollView detailScrollView;
		public UITable detailTable;
		public ParadeGroundDlgDetailSlot detailSlotOrg;
		public UIPanel detailScrolPanel;
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
	}

	/// <summary>
	/// Subscribes before the first refresh so later troop changes redraw the dialog; OnHide removes
	/// the handler, so a hidden dialog stops redrawing.
	/// </summary>
	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		DBManager.inst.DB_City.onCityTroopChanged += OnDataChanged;
		RefreshData();
		CheckSlot();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		DBManager.inst.DB_City.onCityTroopChanged -= OnDataChanged;
	}

	/// <summary>
	/// Changes to cities other than the player's are ignored.
	/// </summary>
	public void OnDataChanged(long cityId)
	{
		if(cityId == PlayerData.inst.cityId)
		{
			RefreshData();
		}
	}

	public void OnEnable()
	{

	}

	[SerializeField] private Panel panel;
	/// <summary>
	/// panelTrans is reused as the spring target for SetPanelPosition; panelZeroPoint is the scroll
	/// offset that OnTableReset records.
	/// </summary>
	[HideInInspector] public Vector3 panelTrans = Vector3.zero;
	public float panelZeroPoint = 0;

	/// <summary>
	/// cityTroopsData is built from troops inside the city and allTroopsData from the city's total
	/// troops; labels show them as city/all.
	/// </summary>
	private TroopsData cityTroopsData = new TroopsData();
	private TroopsData allTroopsData = new TroopsData();
	/// <summary>
	/// Detail slot instances created by the last refresh, which the next refresh destroys.
	/// </summary>
	private List<GameObject> detailBars = new List<GameObject>();

	public void OnSlot1Click()
	{
		OnSlotClick(1);
	}

	public void OnSlot2Click()
	{
		OnSlotClick(2);
	}

	public void OnSlot3Click()
	{
		OnSlotClick(3);
	}

	/// <summary>
	/// index is 1-based, matching the button names. An index up to GetSetMarchSlot opens
	/// MarchResetDlg for that army. A higher index shows a localized unlock-conditions box with
	/// only a centred OK button. For example, with 2 slots activated, index 3 shows the box.
	/// </summary>
	public void OnSlotClick(int index)//here index include the default 1 slot count
	{
		int activedSlot = PlayerData.inst.playerCityData.GetSetMarchSlot();

		if(activedSlot < index)
		{
			string gotoField1 = I2.Loc.ScriptLocalization.Get("march_save_army_unlock_condition_1");
			string helpID = "help_march_save_army_unlock_description";
			Dictionary<string,string> para = new Dictionary<string,string>();
			// Help-text placeholders 0 to 2 each get one unlock condition on its own line.
			para.Add("0", "\n" +  gotoField1 + "\n");
			para.Add("1", I2.Loc.ScriptLocalization.Get("march_save_army_unlock_condition_2") + "\n"); 
			para.Add("2", I2.Loc.ScriptLocalization.Get("march_save_army_unlock_condition_3") + "\n"); 

			string descContent = I2.Loc.ScriptLocalization.GetWithPara(helpID, para);

			string title = I2.Loc.ScriptLocalization.Get("help_march_save_army_unlock_title");
			string okStr = I2.Loc.ScriptLocalization.Get("exception_button");
			UIManager.inst.ShowConfirmationBox(title, descContent, okStr, string.Empty, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);

		}
		else
		{
			MarchResetDlg.Parameter param = new MarchResetDlg.Parameter();
			param.armyIndex = index;
			UIManager.inst.OpenDlg("MarchResetDlg", param, true, true, true);
		}
	}

	/// <summary>
	/// Greys slot buttons whose zero-based position is at or past the activated count; for example,
	/// 1 activated greys slots[1] and slots[2]. Nothing here un-greys them.
	/// </summary>
	private void CheckSlot()
	{
		int activedSlot = PlayerData.inst.playerCityData.GetSetMarchSlot();

		for(int i=0; i<panel.slots.Length; i++)
		{
			if(i >= activedSlot)
			{
				GreyUtility.Grey(panel.slots[i]);
			}
		}
	}

	/// <summary>
	/// Recomputes both snapshots, then redraws every part of the panel; OnShow and OnDataChanged
	/// call it.
	/// </summary>
	public void RefreshData()
	{
		CityData city = PlayerData.inst.playerCityData;
		cityTroopsData.FreshData(city.cityTroops);
		allTroopsData.FreshData(city.totalTroops);

		panel.totalTroopsCount.text = string.Format("{0}/{1}", Utils.ConvertNumberToNormalString(cityTroopsData.allTroopsCount), Utils.ConvertNumberToNormalString(allTroopsData.allTroopsCount));
		// Upkeep is read directly from city.totalTroops rather than from a snapshot.
		panel.totakUpkeepCount.text = string.Format("{0}/H", Utils.FormatShortThousands(city.totalTroops.totalUpkeep));
		panel.marchSlot.text = string.Format("{0}/{1}", Utils.FormatShortThousands(cityTroopsData.allMarchCount), Utils.FormatShortThousands(cityTroopsData.maxMarchCount));
		panel.trapsCount.text = string.Format("{0}/{1}", Utils.FormatShortThousands(cityTroopsData.allTrapsCount), Utils.FormatShortThousands(cityTroopsData.maxTrapsCount));
		panel.injuredTroops.text = string.Format("{0}/{1}", Utils.FormatShortThousands(cityTroopsData.allInjuredTroopsCount), Utils.FormatShortThousands(cityTroopsData.maxInjuredTroopsCount));
		//fresh percent bars
		float[] percents = new float[5];

		// Per-type counts are recounted from cityTroops, skipping traps and types outside 0..4, to
		// drive the percent bars.
		long[] troopTypeCounts = new long[5];
		for (int i = 0; i < 5; i++)
		{
			percents[i] = 0;
			troopTypeCounts[i] = 0;
		}

		Unit_StatisticsInfo unitInfo;
		TroopType insTroopType = TroopType.invalid;
		var troopIter = city.cityTroops.troops.Keys.GetEnumerator();
		while (troopIter.MoveNext())
		{
			unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(troopIter.Current);
			if (unitInfo != null && !unitInfo.Troop_Class_ID.Contains("class_trap"))
			{
				insTroopType = unitInfo.GetUnitType();
				if ((int) insTroopType < troopTypeCounts.Length)
				{
					troopTypeCounts[(int) insTroopType] += city.cityTroops.troops[troopIter.Current];
				}
			}
		}

		long totalTroopCount = 0;
		long maxTroopTypeCount = 0;
		for (int i = 0; i < troopTypeCounts.Length; i++)
		{
			if (troopTypeCounts[i] > maxTroopTypeCount)
			{
				maxTroopTypeCount = troopTypeCounts[i];
			}
			totalTroopCount += troopTypeCounts[i];
		}

		// The first of these four types whose count equals the maximum, else the remaining type,
		// absorbs the rounding remainder; ties go in this order.
		TroopType maxTroopType = TroopType.invalid;
		if (troopTypeCounts[((int) TroopType.class_infantry)] == maxTroopTypeCount)
		{
			maxTroopType = TroopType.class_infantry;
		}
		else if (troopTypeCounts[((int) TroopType.class_cavalry)] == maxTroopTypeCount)
		{
			maxTroopType = TroopType.class_cavalry;
		}
		else if (troopTypeCounts[((int) TroopType.class_ranged)] == maxTroopTypeCount)
		{
			maxTroopType = TroopType.class_ranged;
		}
		else if (troopTypeCounts[((int) TroopType.class_artyfar)] == maxTroopTypeCount)
		{
			maxTroopType = TroopType.class_artyfar;
		}
		// Fallback: the first index whose count equals the maximum. It is reached only when the
		// maximum belongs to a type other than the four checked above.
		for (int i = 0; maxTroopType == TroopType.invalid && i < troopTypeCounts.Length; i++)
		{
			if (troopTypeCounts[i] == maxTroopTypeCount)
			{
				maxTroopType = (TroopType) i;
			}
		}

		//如果没有部队时，血条的最长为0。否则会导致与num不一致
		if (maxTroopTypeCount != 0 && maxTroopType != TroopType.invalid)
		{
			for (int i = 0; i < 5; i++)
			{
				if (i != (int) maxTroopType)
				{
					// Each non-maximum type is rounded to two decimals; for example, 333 of 1000
					// gives (int)(33.3+0.5)/100 = 0.33. The maximum type then takes 1 minus the
					// rest, so the bars sum to exactly 1. For example, counts 500, 333 and 167
					// give 0.33 and 0.17, leaving 0.50 for the largest.
					percents[i] = (int) (100.0f * troopTypeCounts[i] / totalTroopCount + 0.5f) / 100.0f;
				}
			}

			float remainPercent = 1.0f;
			for (int i = 0; i < 5; i++)
			{
				remainPercent -= percents[i];
			}
			percents[(int) maxTroopType] = remainPercent;
			// Bars are scaled against the largest share, so the biggest type fills its bar.
			float maxPercent = 0;
			for (int i = 0; i < 5; i++)
			{
				if (percents[i] > maxPercent)
				{
					maxPercent = percents[i];
				}
			}

			for (int i = 0; i < 5; i++)
			{
				panel.troopProgress[i].Setup(maxPercent, percents[i], false);
				panel.troopCount[i].text = string.Format("{0}/{1}", Utils.FormatShortThousands(cityTroopsData.troops[(TroopType) i].troopCount).ToString(), Utils.FormatShortThousands(allTroopsData.troops[(TroopType) i].troopCount).ToString());
			}
		}
		else
		{
			// With no troops every bar is empty, but the count labels are still written.
			for (int i = 0; i < 5; i++)
			{
				panel.troopProgress[i].Setup(0, 0, false);
				panel.troopCount[i].text = string.Format("{0}/{1}", Utils.FormatShortThousands(cityTroopsData.troops[(TroopType) i].troopCount).ToString(), Utils.FormatShortThousands(allTroopsData.troops[(TroopType) i].troopCount).ToString());
			}
		}

		// The trap bar is scaled against 1 and shows used over capacity, or 0 when capacity is 0.
		panel.trapProgress.Setup(1.0f, cityTroopsData.maxTrapsCount != 0? cityTroopsData.allTrapsCount / (float) cityTroopsData.maxTrapsCount:0, true);
		panel.trapCount.text = Utils.FormatShortThousands(cityTroopsData.allTrapsCount);
		// fresh num
		for (int i = 0; i < detailBars.Count; i++)
		{
			// Destroy takes effect only at the end of the frame, so old slots are detached and
			// deactivated first to keep them out of this refresh's table layout.
			detailBars[i].transform.parent = null;
			detailBars[i].SetActive(false);
			GameObject.Destroy(detailBars[i]);
		}

		detailBars.Clear();

		for (int i = 0; i < 5; i++)
		{
			// Containers follow allTroopsData, so a unit that is only outside the city still gets
			// a slot showing 0 in the city.
			if (allTroopsData.troops[(TroopType)i].troops.Count == 0)
			{
				panel.troopContainer[i].gameObject.SetActive(false);
			}
			else
			{
				panel.troopContainer[i].gameObject.SetActive(true);
				// Two slots fit in each 200-high row, so height is ceil(n/2)*200; for example, 3
				// ids give 400.
				panel.troopContainer[i].height = ((allTroopsData.troops[(TroopType) i].troops.Count - 1) / 2) * 200 + 200;
				List<TroopData.InTroopData> ordereds = new List<TroopData.InTroopData>();

				var pair = allTroopsData.troops[(TroopType) i].troops.Values.GetEnumerator();
				while (pair.MoveNext())
				{
					ordereds.Add(pair.Current);
				}
				// Highest tier first.
				ordereds.Sort((TroopData.InTroopData a, TroopData.InTroopData b) => { return b.unitInfo.Troop_Tier.CompareTo(a.unitInfo.Troop_Tier); });

				for (int j = 0; j < ordereds.Count; j++)
				{
					var ins = NGUITools.AddChild(panel.troopContainer[i].gameObject, panel.detailSlotOrg.gameObject);
					ins.name = string.Format("{0}_{1}_slot", i, j);
					ins.SetActive(true);
					// Even j goes in the left column (-350) and odd j in the right (+350); the row
					// is j/2, placed 100 below that row's top.
					ins.transform.localPosition = new Vector3(j % 2 == 0 ? -350 : 350, -100 - (j / 2) * 200, 0);
					detailBars.Add(ins);
					var slot = ins.GetComponent<ParadeGroundDlgDetailSlot>();

					long cityTroopCount = 0;
					long allTroopCount = 0;
					// In-city count for this id, left at 0 when the city snapshot does not hold
					// it.
					if (cityTroopsData != null && cityTroopsData.troops.ContainsKey((TroopType)i)
						&& cityTroopsData.troops[(TroopType)i] != null && cityTroopsData.troops[(TroopType)i].troops != null
						&& cityTroopsData.troops[(TroopType)i].troops.ContainsKey(ordereds[j].id)
					    && cityTroopsData.troops[(TroopType)i].troops[ordereds[j].id] != null)
					{
						cityTroopCount = cityTroopsData.troops[(TroopType)i].troops[ordereds[j].id].count;
					}
					if (allTroopsData != null && allTroopsData.troops.ContainsKey((TroopType)i)
						&& allTroopsData.troops[(TroopType)i] != null && allTroopsData.troops[(TroopType)i].troops != null
						&& allTroopsData.troops[(TroopType)i].troops.ContainsKey(ordereds[j].id)
					    && allTroopsData.troops[(TroopType)i].troops[ordereds[j].id] != null)
					{
						allTroopCount = allTroopsData.troops[(TroopType)i].troops[ordereds[j].id].count;
					}
					slot.SetupTroop(ordereds[j].id, cityTroopCount, allTroopCount);
				}
			}
		}

		// Traps come only from cityTroopsData, and their slots show a single count.
		if (cityTroopsData.traps.troops.Count == 0)
		{
			panel.trapContainer.gameObject.SetActive(false);
		}
		else
		{
			panel.trapContainer.gameObject.SetActive(true);
			panel.trapContainer.height = ((cityTroopsData.traps.troops.Count - 1) / 2) * 200 + 200;
		}

		List<TroopData.InTroopData> ordereds1 = new List<TroopData.InTroopData>();

		var pair1 = cityTroopsData.traps.troops.Values.GetEnumerator();
		while (pair1.MoveNext())
		{
			ordereds1.Add(pair1.Current);
		}
		ordereds1.Sort((TroopData.InTroopData a, TroopData.InTroopData b) => { return b.unitInfo.Troop_Tier.CompareTo(a.unitInfo.Troop_Tier); });

		for (int j = 0; j < ordereds1.Count; j++)
		{
			var ins = NGUITools.AddChild(panel.trapContainer.gameObject, panel.detailSlotOrg.gameObject);
			// The prefix 6 keeps trap slot names apart from the type indices 0..4.
			ins.name = string.Format("{0}_{1}_slot", 6, j);
			ins.SetActive(true);
			ins.transform.localPosition = new Vector3(j % 2 == 0 ? -350 : 350, -100 - (j / 2) * 200, 0);
			detailBars.Add(ins);
			var slot = ins.GetComponent<ParadeGroundDlgDetailSlot>();
			slot.SetupTrap(ordereds1[j].id, cityTroopsData.traps.troops[ordereds1[j].id].count);
		}

		// Reposition lays out the table; OnTableReset then records the zero point that button
		// scrolling uses.
		panel.detailTable.Reposition();
		panel.detailTable.onReposition += OnTableReset;
		panel.detailScrollView.ResetPosition();
	}

	public void OnBackButtonClick()
	{
		UIManager.inst.BackToPreDlg();
	}

	public void OnTableReset()
	{
		// Zero point is the first troop bar's y plus the scroll view's current y; SetPanelPosition
		// subtracts a bar's y from it to bring that bar to the same spot.
		panelZeroPoint = panel.troopBars[0].localPosition.y + panel.detailScrollView.gameObject.transform.localPosition.y;
	}

	public void OnInfantryButtonClick()
	{
		OnTroopsClick(0);
	}

	public void OnRangedButtonClick()
	{
		OnTroopsClick(1);
	}

	public void OnCavalryButtonClick()
	{
		OnTroopsClick(2);
	}

	public void OnArtyCloseButtonClick()
	{
		OnTroopsClick(3);
	}

	public void OnArtyFarButtonClick()
	{
		OnTroopsClick(4);
	}

	/// <summary>
	/// troopType indexes panel.troopBars in the order the buttons pass: infantry 0, ranged 1,
	/// cavalry 2, arty close 3, arty far 4.
	/// </summary>
	public void OnTroopsClick(int troopType)
	{
		SetPanelPosition(panel.troopBars[troopType].localPosition.y);
	}

	public void OnTrapClick()
	{
		SetPanelPosition(panel.trapBar.localPosition.y);
	}

	/// <summary>
	/// Target y is panelZeroPoint minus the bar's y, and x stays where it is; 13 is the strength
	/// passed to SpringPanel.Begin.
	/// </summary>
	private void SetPanelPosition(float endPosition)
	{
		panelTrans.x = panel.detailScrollView.gameObject.transform.localPosition.x;
		panelTrans.y = panelZeroPoint - endPosition;
		SpringPanel.Begin(panel.detailScrolPanel.gameObject, panelTrans, 13);
	}
}
