/*
 * Fills one troop row. Setting troopID looks up the unit's statistics, then loads its portrait
 * from the unit texture folder and its localized name. Setting troopCount formats the number into
 * the count label.
 */
using UnityEngine;

public class MarchDetailSlot : MonoBehaviour {
	private const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";

	public UITexture TT_troopIcon;
	public UILabel LB_troopName;
	public UILabel LB_troopCount;
	
	public string troopID { set {
			Unit_StatisticsInfo UnitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData (value);	
			BuilderFactory.Instance.HandyBuild(TT_troopIcon,  string.Format ("{0}{1}", TEXTURE_PATH_PRE, UnitInfo.Image), null, true, false, string.Empty);
			LB_troopName.text = I2.Loc.ScriptLocalization.Get (string.Format ("{0}{1}", UnitInfo.ID, "_name"), true);
		}}

	public int troopCount {
		set {
			LB_troopCount.text = Utils.ConvertNumberToNormalString(value);
		}
	}
}
