/*
 * Shows a popup listing a march's troops grouped by troop type, with an optional dragon panel.
 * OnOpen turns the troops hashtable (unit id to count) into unitDic, bucketed by each unit's troop
 * type. UpdateUI then sets the title and total count, shows the player's dragon when asked, and
 * adds one container for each type that is present. Containers are added in the fixed order
 * infantry, cavalry, ranged, class_artyfar. OnClose calls Clear, which empties the buckets, clears
 * every created container and resets the dragon panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;

public class MerlinMarchDetailPopup : Popup
{
	public class Parameter : UI.Popup.PopupParameter
	{
		public bool withDragon;
		public Hashtable troops;
	}
	
	public DragonUIInfo dragon;
	public UILabel title;
	public UILabel troopsCount;
	public MerlinMarchTroopContainer troopPrefab;
	public UIScrollView scrollView;
	public UITable table;

	DB.DragonData dragonData;
	Dictionary<TroopType, List<Unit>> unitDic;

	List<MerlinMarchTroopContainer> items = new List<MerlinMarchTroopContainer>();

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
		var param = orgParam as MerlinMarchDetailPopup.Parameter;
		dragonData = null;
		if( param.withDragon)
		{
			// The dragon is looked up by the current player's uid, so the panel shows the player's
			// own dragon and nothing in the troops table affects it.
			dragonData = DBManager.inst.DB_Dragon.Datas[PlayerData.inst.uid];
		}

		unitDic = new Dictionary<TroopType, List<Unit>> ();
		var iter = param.troops.GetEnumerator ();
		while( iter.MoveNext())
		{
			string id = iter.Key as string;
			// Convert.ToInt32 accepts either a boxed number or a numeric string, so the table's
			// values may come in either form.
			int count = Convert.ToInt32 (param.troops [id]);
			Unit unit = new Unit (id, count);
			// Each bucket keeps hashtable enumeration order; MerlinMarchTroopContainer.SetData
			// sorts it later.
			TroopType type = unit.Definition.GetUnitType ();
			if( unitDic.ContainsKey( type))
			{
				unitDic[type].Add(unit);
			}
			else
			{
				var temp = new List<Unit>();
				temp.Add( unit );
				unitDic[type] = temp;
			}
		}

		UpdateUI ();

	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);
		Clear ();
	}

	void Clear()
	{
		var iter = unitDic.GetEnumerator ();
		while (iter.MoveNext()) 
		{
			iter.Current.Value.Clear();
		}
		unitDic.Clear ();
		

		for (int i = 0; i < items.Count; i++) 
		{
			items[i].Clear();
		}
		items.Clear ();
		dragon.Clear ();
	}

	void UpdateUI()
	{
		title.text = ScriptLocalization.Get ("march_info_title", true);

		int total = GetTroopTotalCount ();
		troopsCount.text = total.ToString();

		bool withDragon = dragonData != null;
		NGUITools.SetActive (dragon.gameObject, withDragon);
		if( withDragon)
		{
			string moveType = "gather";
			dragon.SetDragon(dragonData.Uid, moveType, (int)dragonData.tendency, dragonData.Level, 0);

		}

		// A type with no units gets no container, so a march of only cavalry yields a single row.
		System.Action<TroopType> addContainer = delegate(TroopType type) 
		{
			if( unitDic.ContainsKey( type))
			{
				var item = GetItem( );
				var list = unitDic[type];
				item.SetData( type, list);
			}
		};

		addContainer(TroopType.class_infantry);
		addContainer (TroopType.class_cavalry);
		addContainer (TroopType.class_ranged);
		addContainer (TroopType.class_artyfar);
		table.repositionNow = true;
		// In addition to the repositionNow flag, the scroll view is reset and the table
		// repositioned again after 0.05 s.
		Utils.ExecuteInSecs (0.05f, delegate {
			scrollView.ResetPosition ();
			table.Reposition();
		});

	}

	public MerlinMarchTroopContainer GetItem()
	{
		// Each call instantiates a fresh child of the table from troopPrefab and records it in
		// items, so Clear can release it; containers are not reused between openings.
		GameObject obj = NGUITools.AddChild (table.gameObject, troopPrefab.gameObject);
		var item = obj.GetComponent<MerlinMarchTroopContainer> ();
		NGUITools.SetActive (obj, true);
		items.Add (item);
		return item;
	}

	public void OnCloseHandler()
	{
		UIManager.inst.ClosePopup (ID);
	}

	/// <summary>
	/// Sums the counts over all buckets; for example, 100 infantry plus cavalry stacks of 50 and 20
	/// gives 170.
	/// </summary>
	int GetTroopTotalCount()
	{
		int total = 0;
		var iter = unitDic.GetEnumerator ();
		while (iter.MoveNext()) 
		{
			List<Unit> list = iter.Current.Value;
			for( int i = 0; i<list.Count; i++)
			{
				total += list[i].Count;
			}
		}
		return total;
	}
}
