/*
 * One row of the march detail popup for a single troop type. It sets the type's icon and localized
 * title, orders the units by tier and priority, and passes one icon entry per unit to an
 * IconGroup. Each entry holds a portrait path, the localized unit name, the count and the tier as
 * a Roman numeral. Clear disposes the group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class MerlinMarchTroopContainer : MonoBehaviour
{
	const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";

	public UISprite typeIcon;
	public UILabel title;
	public Action<DB.MarchData.MarchType> onMarchRecalled;

	long marchId;
	bool showMarchOwnerInfo;
	TroopType troopType = TroopType.invalid;
	public bool useTileData = true;

	public IconGroup group;

	public void SetData(TroopType type, List<Unit> unitList)
	{
		troopType = type;
		typeIcon.spriteName = GetTroopTypeIconName ();
		title.text = GetTroopTypeName();

		// CompareHandler sorts by ascending tier and, within a tier, by descending priority;
		// Reverse flips this so the highest tier comes first. For example, (tier, priority) pairs
		// (1,5), (3,2), (3,7) sort to (1,5), (3,7), (3,2), then reverse to (3,2), (3,7), (1,5).
		unitList.Sort (CompareHandler);
		unitList.Reverse ();
		List<IconData> dataList = new List<IconData> ();

		for( int i = 0; i<unitList.Count; i++)
		{
			Unit unit = unitList[i];
			IconData data = new IconData();
			// The portrait path is the fixed prefix with the definition's Image appended.
			data.image = string.Format ("{0}{1}", TEXTURE_PATH_PRE, unit.Definition.Image);
			data.contents = new string[3];
			// The localization key is the unit ID followed by "_name".
			data.contents[0] = ScriptLocalization.Get(string.Format ("{0}{1}",unit.Definition.ID, "_name"), true);
			data.contents[1] = unit.Count.ToString();
			data.contents[2] = Utils.GetRomaNumeralsBelowTen (unit.Definition.Troop_Tier);
			dataList.Add (data);
		}

		group.CreateIcon (dataList);
	}

	public void Clear()
	{
		group.Dispose ();
	}

	public void SetData(TroopType type, long marchId, bool showMarchOwnerInfo = false, bool showAllTroopType = false)
	{

	}

	/// <summary>
	/// Returns a negative value when a should come first: a goes first when a has the lower tier,
	/// or the same tier and a higher priority.
	/// </summary>
	int CompareHandler(Unit a, Unit b)
	{
		if (a.Definition.Troop_Tier == b.Definition.Troop_Tier) 
		{
			return b.Definition.Priority.CompareTo (a.Definition.Priority);
		}
		
		return b.Definition.Troop_Tier < a.Definition.Troop_Tier ? 1 : -1;
	}


	string GetTroopTypeIconName()
	{
		string icon = string.Empty;
		// Types outside these four cases leave the icon name empty.
		switch (troopType) {
		case TroopType.class_infantry:
			icon = "icon_parade_ground_infantry_01";
			break;
		case TroopType.class_ranged:
			icon = "icon_parade_ground_ranged_01";
			break;
		case TroopType.class_cavalry:
			icon = "icon_parade_ground_cavalry_01";
			break;
		case TroopType.class_artyfar:
			icon = "icon_parade_ground_seige_01";
			break;
		}
		
		return icon;
	}

	string GetTroopTypeName()
	{
		string info = string.Empty;
		switch (troopType) {
		case TroopType.class_infantry:
			info = "march_info_infantry_title";
			break;
		case TroopType.class_ranged:
			info = "march_info_ranged_title";
			break;
		case TroopType.class_cavalry:
			info = "march_info_cavalry_title";
			break;
		case TroopType.class_artyfar:
			info = "march_info_siege_title";
			break;
		}
		return ScriptLocalization.Get (info, true);
	}
}
