/*
 * Fills one detail row of the parade-ground dialog from a unit's config row: localized name, icon,
 * roman-numeral tier and a count label. A trap row shows one count, and a troop row shows in-city
 * over total.
 */
using UnityEngine;
using I2.Loc;

public class ParadeGroundDlgDetailSlot : MonoBehaviour 
{
	[System.Serializable]
	protected class Panel
	{
		public UITexture icon;
		public UILabel troopName;
		public UILabel troopCount;
		public UILabel troopLevel;
	}

	[SerializeField]private Panel panel;

	/// <summary>
	/// The id must have a Unit_Statistics row, because its fields are read directly.
	/// </summary>
	public void SetupTrap(string trapID,long troopCount)
	{
		var data = ConfigManager.inst.DB_Unit_Statistics.GetData(trapID);
		panel.troopName.text = ScriptLocalization.Get(data.Troop_Name_LOC_ID);
		BuilderFactory.Instance.HandyBuild(panel.icon, data.Troop_ICON, null);
		panel.troopCount.text = Utils.FormatShortThousands(troopCount);
		panel.troopLevel.text = Utils.GetRomaNumeralsBelowTen(data.Troop_Tier);
	}

	public void SetupTroop(string troopID, long cityTroopCount, long allTroopCount)
	{
		var data = ConfigManager.inst.DB_Unit_Statistics.GetData(troopID);
		panel.troopName.text = ScriptLocalization.Get(data.Troop_Name_LOC_ID);
		BuilderFactory.Instance.HandyBuild(panel.icon, data.Troop_ICON, null);
		panel.troopCount.text = string.Format("{0}/{1}", Utils.FormatShortThousands(cityTroopCount), Utils.FormatShortThousands(allTroopCount));
		panel.troopLevel.text = Utils.GetRomaNumeralsBelowTen(data.Troop_Tier);
	}
}
