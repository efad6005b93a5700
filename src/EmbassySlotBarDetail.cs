/*
 * Fills one troop row of the embassy breakdown from the unit statistics config: icon, localized
 * name, tier and count.
 */
using System;
using UI;
using UnityEngine;
using I2.Loc;

public class EmbassySlotBarDetail : MonoBehaviour
{
	[Serializable]
	protected class Panel
	{
		public UITexture troopIcon;

		public UILabel troopName;

		public UILabel troopCount;

		public UILabel troopLevel;
	}

	[SerializeField]
	private Panel panel;

	public void Setup(string troopClass, int count)
	{
		Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(troopClass);
		// With no config entry only the count is updated, so the icon, name and tier keep what an
		// earlier Setup wrote.
		if (data != null)
		{
			BuilderFactory.Instance.HandyBuild(panel.troopIcon, data.Troop_ICON, null, true, false, string.Empty);
			panel.troopName.text = ScriptLocalization.Get(data.Troop_Name_LOC_ID, true);
			panel.troopLevel.text = Utils.GetRomaNumeralsBelowTen(data.Troop_Tier);
		}
		panel.troopCount.text = count.ToString();
	}

	/// <summary>
	/// Maps five troop classes to sprite names; any other class gives an empty string.
	/// </summary>
	private string _GetTroopSpriteName(string troopClass)
	{
		switch (troopClass)
		{
		case "infantry":
			return "pic_infantry";
		case "ranged":
			return "pic_ranged";
		case "cavalry":
			return "pic_cavalry";
		case "artillery_close":
			return "pic_artillery_close";
		case "artillery_distance":
			return "pic_artillery_distant";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Returns the class string unchanged.
	/// </summary>
	private string _GetTroopName(string troopClass)
	{
		return troopClass;
	}
}
