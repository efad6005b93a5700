/*
 * Shows one legend in a march list. SetLengendInfo fills level, power and icon from the player's
 * legend record plus its config entry. Clear releases the icon texture and hides the content
 * object.
 */
using UnityEngine;

public class MarchLegendItemUI : MonoBehaviour {
		public UITexture legendIconTexture;
		public UILabel legendLevel;
		public UILabel legendPower;
		public GameObject content;

		public void SetLengendInfo(DB.LegendData src)
		{	
			LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo(src.LegendID);
			legendLevel.text = "Lv." + src.Level.ToString();
			legendPower.text = src.Power.ToString();
			BuilderFactory.Instance.HandyBuild(legendIconTexture, info.Icon, null, true, false, string.Empty);
		}

		public void Clear()
		{
			BuilderFactory.Instance.Release(legendIconTexture);
			NGUITools.SetActive(content, false);
		}
}
