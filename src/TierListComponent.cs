/*
 * Renders one troop tier as an upper-cased tier label and an icon per unit. The list Hashtable
 * maps unit IDs to counts, and the IDs are sorted by the Priority in the unit statistics config.
 * Each ID becomes an icon with the troop image, the translated troop name and the count text, and
 * all icons go to the icon list in one FeedData call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class TierListComponent : ComponentRenderBase
{
	public UILabel tierLabel;
	public IconListComponent iconList;

	public override void Init ()
	{
		base.Init ();

		TierComponentData _data = data as TierComponentData;
		tierLabel.text = _data.tier.ToUpper();
		List<IconData> icons = new List<IconData>();
		// Keys are copied out so they can be wrapped and sorted, since Hashtable enumeration order
		// carries no meaning.
		ArrayList keys = new ArrayList(_data.list.Keys);


		List<SortedUnit> sList = new List<SortedUnit>();
		for( int j = 0; j < keys.Count; j++)
		{
			sList.Add(new SortedUnit(keys[j].ToString()));
		}

		//priority
		sList.Sort(delegate(SortedUnit x, SortedUnit y) {
			Unit_StatisticsInfo p = ConfigManager.inst.DB_Unit_Statistics.GetData(x.ID);
			Unit_StatisticsInfo p2 = ConfigManager.inst.DB_Unit_Statistics.GetData(y.ID);

			return p.Priority.CompareTo(p2.Priority);
		});

		for (int i = 0; i < sList.Count; i++)
		{
			string unitID = sList[i].ID;
			Unit_StatisticsInfo unit = ConfigManager.inst.DB_Unit_Statistics.GetData (unitID);
			IconData icon = new IconData(unit.Troop_ICON, new string[]{Utils.XLAT(unit.Troop_Name_LOC_ID), _data.list[unitID].ToString()});
			icons.Add (icon);
		}

		iconList.FeedData(new IconListComponentData(icons));
	}

	public override void Dispose ()
	{
		base.Dispose ();
		// The child icon list is disposed together with this component.
		iconList.Dispose ();
	}

	private class SortedUnit
	{
		public string ID;

		public SortedUnit(string unitID)
		{
			this.ID = unitID;
		}
	}
}

public class TierComponentData : IComponentData
{
	public string tier;
	public Hashtable list;

	public TierComponentData(string tier, Hashtable list)
	{
		this.tier = tier;
		this.list = list;
	}

	public TierComponentData()
	{
	}
}
