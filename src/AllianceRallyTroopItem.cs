/*
 * Displays one troop type. It builds the portrait from the path prefix plus the unit's image name,
 * localizes "<ID>_name" for the label and shows the count. Clear releases the built icon.
 */
using UnityEngine;
using I2.Loc;

public class AllianceRallyTroopItem : MonoBehaviour
{
	private static readonly string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";
	
	public UILabel troopsName;
	public UITexture icon;
	public UILabel troopCount;
	
	public void SetTroopInfo(Unit_StatisticsInfo unit, int count)
	{
		BuilderFactory.Instance.HandyBuild (icon, string.Format ("{0}{1}", TEXTURE_PATH_PRE, unit.Image), null, true, false, string.Empty);
		troopsName.text = I2.Loc.ScriptLocalization.Get (string.Format ("{0}{1}", unit.ID, "_name"), true);
		troopCount.text = count.ToString ();
	}

	public void Clear()
	{
		BuilderFactory.Instance.Release (icon);
	}
}
