/*
 * Lets the player edit one saved march preset, chosen by Parameter.armyIndex, by setting a count
 * per troop type on sliders and choosing whether the dragon goes along. OnOpen reads the slot
 * index and the stored dragon flag and sets the title. OnShow subscribes to the dragon slider,
 * runs FreshPanel to build and fill the slider list, and then runs SetData to load the stored
 * counts. Every slider change passes through OnTroopCountChanged, which keeps the total within the
 * march capacity and redraws the remaining room, load, power and save button. Save sends every
 * stored preset to the server with this slot replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using Elements;
using DB;
using I2.Loc;


public class MarchResetDlg : Dialog
{
	public class Parameter : Dialog.DialogParameter
	{
		/// <summary>
		/// Preset slot number, counted from 1; Save uses the same number as this slot's key.
		/// </summary>
		public int armyIndex = 1;
	}

	public UILabel label;
	public UILabel troopsCount;
	public UILabel troopLoads;
	public UILabel troopPower;
	public UIButton button;
	public TroopSlider troopItem;
	public UIScrollView view;
	public DragonSlider dragonSlider;
	public UILabel noTroosText;
	public UIGrid listParent;

	public class TroopData
	{
		public string troopId;
		public long troopCount;
	}

	/// <summary>
	/// Counts per troop ID, kept while the sliders are rebuilt: InitTroopList saves slider counts
	/// here before destroying the sliders, and FreshTroopList reads them back. OnHide empties it.
	/// </summary>
	public Dictionary<string, TroopData> troops = new Dictionary<string, TroopData>();
	/// <summary>
	/// Sliders in the same order as the sorted troop types that FreshTroopList walks, so index i in
	/// both refers to the same troop type.
	/// </summary>
	public List<TroopSlider> list = new List<TroopSlider>();
	/// <summary>
	/// Largest total troop count allowed for the march, set by CalcTroopLimitCount.
	/// </summary>
	private int maxTroopCount;
	int resourceSize = 1;

	private bool isInited;
	private bool isDragonIn;
	private int _armyIndex = 1;

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		Parameter param = orgParam as Parameter;
		_armyIndex = param.armyIndex;
		string paraKey = "march_save_army_num_title";
		Dictionary<string, string> para = new Dictionary<string, string>();
		// The title's placeholder "0" takes the slot number.
		para.Add("0", _armyIndex.ToString());
		var mdata = PlayerData.inst.CityData.MyCityData.GetMarchSetData(_armyIndex);
		if (mdata != null)
		{
			this.isDragonIn = mdata.isDragonIn;
		}
		this.label.text = ScriptLocalization.GetWithPara(paraKey, para, true);
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// Subscribed here and removed in OnHide, so each showing adds the handler once.
		dragonSlider.onDragonSelectedChanged += OnDragonSelectedChanged;
		FreshPanel();
		// Runs after FreshPanel so that the stored preset counts overwrite the counts FreshPanel
		// restored from the troops dictionary.
		SetData(_armyIndex);
	}

	public void FreshPanel()
	{
		if (!isInited) InitTroopList();
		FreshDragonData();
		CalcTroopLimitCount();
		FreshLeftTroopCount();
		FreshTroopList();
		FreshTroopData();
		FreshButtons();
		FreshTroopData();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		dragonSlider.onDragonSelectedChanged -= OnDragonSelectedChanged;
		troops.Clear();
	}

	public void InitTroopList()
	{
		// The old sliders' counts are copied into troops before the sliders are destroyed, so the
		// rebuilt list can restore them.
		if (list.Count > 0)
		{
			for (int i = 0; i < list.Count; i++)
			{
				string id = list[i].troopInfo.ID;
				if (troops.ContainsKey(id))
				{
					this.troops[id].troopCount = list[i].troopCount;
				}
				list[i].onValueChange -= OnTroopCountChanged;
				UnityEngine.Object.Destroy(list[i].gameObject);
			}
			list.Clear();

		}

		CityTroopsInfo _totalTroops = PlayerData.inst.playerCityData.totalTroops;
		if (_totalTroops.troops == null)
		{
			return;
		}

		List<Unit_StatisticsInfo> sortedTroops = new List<Unit_StatisticsInfo>();

		foreach (var key in _totalTroops.troops.Keys)
		{
			Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
			if (data != null)
			{
				// Units whose Type is "trap" get no slider.
				if (data.Type != "trap")
				{
					sortedTroops.Add(data);
				}
			}
		}
		// sort by tire & priority
		sortedTroops.Sort((a, b) =>
		{
			// Higher tier comes first, and within a tier the lower Priority comes first. Example:
			// tier 3 sorts before tier 1, and two tier-2 units with priorities 2 and 5 stay in
			// that order.
			return a.Troop_Tier == b.Troop_Tier ? a.Priority.CompareTo(b.Priority) : b.Troop_Tier.CompareTo(a.Troop_Tier);
		});
		//create list item
		for (int i = 0; i < sortedTroops.Count; i++)
		{
			// Each slider is cloned from the troopItem template under listParent, placed 250 units
			// below the previous one, and starts hidden; FreshTroopList shows only the types the
			// city holds more than zero of.
			GameObject item = NGUITools.AddChild(listParent.gameObject, troopItem.gameObject);
			item.name = "troop_" + (i + 100);
			item.transform.localPosition = new Vector3(0, -250 * (i + 1), 0);
			// A new type starts at count 0; existing entries keep the counts saved above.
			if (!troops.ContainsKey(sortedTroops[i].ID))
			{
				troops.Add(sortedTroops[i].ID, new TroopData { troopId = sortedTroops[i].ID });
			}
			TroopSlider slider = item.GetComponent<TroopSlider>();
			slider.onValueChange += OnTroopCountChanged;
			list.Add(slider);
			item.SetActive(false);
		}
		noTroosText.gameObject.SetActive(list.Count == 0);
		CalcTroopLimitCount();
		FreshTroopList();
	}

	/// <summary>
	///  设置当前队列相关状态
	/// </summary>
	/// <param name="index">index:队列ID（从1开始）</param>
	private void SetData(int index)
	{
		// Without a stored preset, the slider counts and isDragonIn stay as they are, but the
		// dragon slider is still synced at the end.
		DB.CityData.MarchSetData setData = PlayerData.inst.CityData.MyCityData.GetMarchSetData(index);
		if (setData != null)
		{
			// 龙
			isDragonIn = setData.isDragonIn;
			// 士兵
			Dictionary<string, int> troops = setData.troops;
			// Only types named in the preset are overwritten; the other sliders keep their current
			// counts.
			for (var i = 0; i < list.Count; i++)
			{
				if (troops.ContainsKey(list[i].troopInfo.ID))
				{
					list[i].troopCount = troops[list[i].troopInfo.ID];
				}
			}
		}

		dragonSlider.isSelected = isDragonIn;
	}

	public void OnTroopCountChanged(string troopId, long count)
	{
		long useCount = 0;
		for (int i = 0; i < list.Count; i++)
			useCount += list[i].troopCount;
		
		if (useCount > maxTroopCount)
		{
			// Example: with maxTroopCount 1000, the other sliders at 700 and this one moved to
			// 500, the total is 1200 and the excess is 200, so this slider is pulled back to 300.
			long exceedTroopNum = useCount - maxTroopCount;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				// Only the slider whose ID matches the changed troop is trimmed; the others keep
				// their values.
				if (list[i].troopInfo.ID == troopId)
				{
					list[i].troopCount -= exceedTroopNum;
					break;
				}
			}
		}

		FreshLeftTroopCount();
		FreshTroopData();
		FreshButtons();
	}

	public void OnDragonSelectedChanged(bool isSelected)
	{
		this.isDragonIn = isSelected;
		// The dragon changes march capacity, so the limit is recomputed before the totals and
		// remaining room are redrawn.
		CalcTroopLimitCount();

		FreshDragonData();
		FreshTroopData();
		FreshLeftTroopCount();
	}

	public void OnCityDataChanged(long cityId)
	{
		// Ignores changes to other cities and any change while the tutorial runs; otherwise the
		// sliders are rebuilt with their counts kept.
		if (cityId != PlayerData.inst.cityId || TutorialManager.Instance.IsRunning)
			return;
		InitTroopList();
		this.FreshTroopData();
		FreshButtons();
	}
	public void OnDragonDataChanged(long dragonId)
	{
		// Reacts only to the player's own dragon, whose ID is the player uid, and reruns the
		// dragon handler with the current choice to recompute capacity and totals.
		if (dragonId != PlayerData.inst.uid)
			return;
		OnDragonSelectedChanged(this.isDragonIn);
		this.FreshDragonData();
	}
	private void CalcTroopLimitCount()
	{
		// Starts from the base march capacity benefit and then applies the march capacity
		// calculation, with all dragon benefits when the dragon is in.
		maxTroopCount = (int)(DBManager.inst.DB_Local_Benefit.Get("prop_march_capacity_base_value").total);
		if (this.isDragonIn)
		{
			maxTroopCount = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(maxTroopCount, "calc_march_capacity", ConfigBenefitCalc.CalcOption.dragonAll);
		}
		else
		{
			maxTroopCount = ConfigManager.inst.DB_BenefitCalc.GetFinalData(maxTroopCount, "calc_march_capacity");
		}
	}

	public void FreshTroopData()
	{
		long arm_load_id = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;
		BenefitInfo localArmyLoadPercentInfo = DBManager.inst.DB_Local_Benefit.Get(arm_load_id);
		// The load multiplier starts at 1 and adds the local army load benefit, plus the dragon's
		// own benefit for the same property when the dragon is in.
		float armyLoadPercent = 1f;
		if (localArmyLoadPercentInfo != null)
			armyLoadPercent += localArmyLoadPercentInfo.total;

		if (this.isDragonIn)
		{
			DragonData dragon = DBManager.inst.DB_Dragon.Get(PlayerData.inst.uid);
			if (dragon != null)
				armyLoadPercent += dragon.benefits.GetBenefit(arm_load_id);
		}
		long powerCount = 0;
		int troopLoad = 0;
		long troopPowerSum = 0;

		for (int i = 0; i < list.Count; i++)
		{
			var data = ConfigManager.inst.DB_BenefitCalc.GetUnitFinalData(list[i].troopInfo.ID, ConfigBenefitCalc.UnitCalcType.powerForText | ConfigBenefitCalc.UnitCalcType.gatherCapacity, ConfigBenefitCalc.CalcOption.none);
			// powerCount sums troop counts, and the first label shows this sum against
			// maxTroopCount.
			powerCount += list[i].troopCount;
			// Example: GatherCapacity 10, 100 troops and a multiplier of 1.25 give a load of 1250.
			troopLoad += Mathf.RoundToInt(list[i].troopInfo.GatherCapacity * (float)list[i].troopCount * armyLoadPercent);
			troopPowerSum += list[i].troopInfo.Power * list[i].troopCount;
		}

		troopsCount.text = string.Format("{0} / {1}", Utils.FormatThousands(powerCount.ToString()), Utils.FormatThousands(maxTroopCount.ToString()));
		troopLoads.text = Utils.FormatThousands((troopLoad / resourceSize).ToString());
		troopPower.text = Utils.FormatThousands((troopPowerSum).ToString());


		FreshButtons();
	}

	public void FreshDragonData()
	{
		this.dragonSlider.JustShow(null);
	}

	public void FreshTroopList()
	{
		CityTroopsInfo _totalTroops = PlayerData.inst.playerCityData.totalTroops;
		if (_totalTroops.troops == null)
		{
			return;
		}

		List<Unit_StatisticsInfo> sortedTroops = new List<Unit_StatisticsInfo>();

		foreach (var key in _totalTroops.troops.Keys)
		{
			Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
			if (data != null)
			{
				if (data.Type != "trap")
				{
					sortedTroops.Add(data);
				}
			}
		}
		// sort by tire & priority
		sortedTroops.Sort((a, b) =>
		{
			return a.Troop_Tier == b.Troop_Tier ? a.Priority.CompareTo(b.Priority) : b.Troop_Tier.CompareTo(a.Troop_Tier);
		});
		for (int i = 0; i < sortedTroops.Count; i++)
		{
			// Relies on InitTroopList having built list from the same troop source, so both have
			// the same count and order; troops must hold every listed ID.
			if (_totalTroops.troops[sortedTroops[i].ID] > 0)
				list[i].gameObject.SetActive(true);
			list[i].troopInfo = sortedTroops[i];
			list[i].troopMaxCount = _totalTroops.troops[sortedTroops[i].ID];
			list[i].troopCount = troops[sortedTroops[i].ID].troopCount;
		}
	}

	private void FreshLeftTroopCount()
	{
		long useCount = 0;
		for (int i = 0; i < list.Count; i++)
			useCount += list[i].troopCount;
		// Remaining room: each slider may rise to its own count plus this. Example: a maximum of
		// 1000 with 600 used lets a slider at 200 reach 600.
		long tmpLeftCount = maxTroopCount - useCount;
		for (int i = 0; i < list.Count; i++)
		{
			list[i].targetCount = list[i].troopCount + tmpLeftCount;
		}
	}

	public void FreshButtons()
	{
		// The save button is enabled as soon as any slider holds more than zero troops.
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].troopCount > 0)
			{
				button.isEnabled = true;
				return;
			}
		}
		button.isEnabled = false;
	}

	public void Save()
	{
		Hashtable troopTable = new Hashtable();
		// Only types with a positive count are sent for this slot.
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].troopCount > 0)
				troopTable.Add(list[i].troopInfo.ID, list[i].troopCount);
		}
		Hashtable marchTable = new Hashtable();
		marchTable.Add("is_dragon_in", this.isDragonIn);
		marchTable.Add("troops", troopTable);
		Hashtable marshallingTable = new Hashtable();
		marshallingTable.Add(_armyIndex, marchTable);
		// The request carries every slot from 1 to GetSetMarchSlot: this slot with the new values
		// and the others with their stored data; slots without data are left out.
		int size = PlayerData.inst.playerCityData.GetSetMarchSlot();
		for (int i = 0; i < size; i++)
		{
			var idx = i + 1;
			if (idx == _armyIndex)
			{
				continue;
			}
			DB.CityData.MarchSetData setData = PlayerData.inst.playerCityData.GetMarchSetData(idx);
			if (setData != null)
			{
				marshallingTable.Add(idx, setData.GetOrginData());
			}
		}
		Hashtable requestTable = new Hashtable();
		requestTable.Add("uid", PlayerData.inst.uid);
		requestTable.Add("troop_marshalling", marshallingTable);
		RequestManager.inst.SendRequest("city:setTroopMarshalling", requestTable, new System.Action<bool, object>(OnSaveCallBack), true);
	}

	private void OnSaveCallBack(bool success, object result)
	{
		// On failure nothing happens and the dialog stays open.
		if (success)
		{
			string text = ScriptLocalization.Get("toast_march_save_army_success", true);
			UIManager.inst.toast.Show(text, null, 3f, false);
			UIManager.inst.BackToPreDlg(null, null);
		}
	}
}
