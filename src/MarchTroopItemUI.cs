/*
 * Fills one troop row from unit statistics: the portrait comes from the unit texture folder by the
 * unit's Image, the localized name from the key ID plus "_name", and the count is shown as given.
 * Clear releases the texture and hides the content object.
 */
using UnityEngine;

public class MarchTroopItemUI : MonoBehaviour {
		private const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";

		public UITexture troopIcon;
		public UILabel troopName;
		public UILabel troopCount;
		public GameObject content;

		public void SetTroopInfo(Unit_StatisticsInfo unit, int count)
		{	
			BuilderFactory.Instance.HandyBuild(troopIcon,  string.Format ("{0}{1}", TEXTURE_PATH_PRE, unit.Image), null, true, false, string.Empty);
			troopName.text = I2.Loc.ScriptLocalization.Get (string.Format ("{0}{1}", unit.ID, "_name"), true);
			troopCount.text = count.ToString ();

		}

		public void Clear()
		{
			BuilderFactory.Instance.Release(troopIcon);
			NGUITools.SetActive(content, false);
		}
}
