/*
 * Fills one joined rally member's panel with fixed sample data and lets the panel expand. SetData
 * picks a portrait, a localized name key and a troop count for the index. UpdateUI writes them and
 * builds four unit icons, then the table is repositioned. OnClickHandler toggles the extra content
 * and, after a short delay, resizes the background before notifying the owner through
 * OnOpenCallBackDelegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpeningRallyJoinedSlotItem : MonoBehaviour
{
	const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";

	public class Para
	{
		public int iconname;
		public string name;
		public int troopcount;
	}

	public UITexture playerIcon;
	public UILabel playerName;
	public UILabel troopsCount;
	public UILabel tip;
	public GameObject OpenContent;
	public UISprite openBg;
	public UISprite normalBg;
	public UITable childContainer;

	bool isOpen = false;
	bool fistTime = true;
	public IconGroup skillGroup;

	public System.Action OnOpenCallBackDelegate;

	public void SetData (int index)
	{
		Para pr = new Para ();
		// Index 2 has no case here, since OpeningRallySlotItem shows the empty slot for it; an
		// index with no case leaves Para at its defaults.
		switch (index) {
		case 0:
			pr.iconname = 8;
			pr.name = "intro_rally_member_1";
			pr.troopcount = 300000;
			break;
		case 1:
			pr.iconname = 3;
			pr.name = "intro_rally_member_2";
			pr.troopcount = 300000;
			break;
		case 3:
			pr.iconname = 0;
			pr.name = "intro_rally_member_3";
			pr.troopcount = 300000;
			break;
		case 4:
			pr.iconname = 7;
			pr.name = "intro_rally_member_4";
			pr.troopcount = 300000;
			break;
		case 5:
			pr.iconname = 6;
			pr.name = "intro_rally_member_5";
			pr.troopcount = 300000;
			break;
		}
		UpdateUI(pr);

		childContainer.repositionNow = true;
		childContainer.Reposition ();
	}
	
	void UpdateUI (Para pr)
	{
		troopsCount.text = pr.troopcount.ToString ();
		playerName.text = I2.Loc.ScriptLocalization.Get(pr.name, true);
		string portraitIconPath = DB.UserData.GetPortraitIconPath (pr.iconname);
		BuilderFactory.Instance.HandyBuild (playerIcon, portraitIconPath, null);
		skillGroup.CreateIcon (GetSkillIconData ());
	}
	
	/// <summary>
	/// One icon each for the tier-10 infantry, cavalry, ranged and siege units. Each takes its
	/// portrait path from Image, its name from the localized ID + "_name" key, a fixed attack text,
	/// and the tier as a Roman numeral.
	/// </summary>
	List<IconData> GetSkillIconData ()
	{
		List<IconData> result = new List<IconData> ();
		List<Unit_StatisticsInfo> statisticsInfoList = new List<Unit_StatisticsInfo> ();
		Unit_StatisticsInfo tmpInfo;
		tmpInfo = ConfigManager.inst.DB_Unit_Statistics.GetData("infantry_t10");
		statisticsInfoList.Add (tmpInfo);
		tmpInfo = ConfigManager.inst.DB_Unit_Statistics.GetData("cavalry_t10");
		statisticsInfoList.Add (tmpInfo);
		tmpInfo = ConfigManager.inst.DB_Unit_Statistics.GetData("ranged_t10");
		statisticsInfoList.Add (tmpInfo);
		tmpInfo = ConfigManager.inst.DB_Unit_Statistics.GetData("siege_t10");
		statisticsInfoList.Add (tmpInfo);
		for (int i = 0; i < statisticsInfoList.Count; ++i) {
			tmpInfo = statisticsInfoList [i];
			string path = TEXTURE_PATH_PRE + tmpInfo.Image;
			string name = I2.Loc.ScriptLocalization.Get (tmpInfo.ID + "_name", true);
			string attack = "100,000";
			IconData ic = new IconData (path, name, attack, Utils.GetRomaNumeralsBelowTen (tmpInfo.Troop_Tier));
			result.Add (ic);
		}
		return result;
	}

    public void OnClickHandler()
    {
        if (!gameObject.activeSelf)
            return;
        isOpen = !isOpen;
        NGUITools.SetActive(OpenContent, isOpen);
        NGUITools.SetActive(normalBg.gameObject, false);
        // Measured after a short delay so the bounds include the content just shown or hidden.
        // Closed gives height 255. The first open uses the measured height, for example 300; later
        // opens add 80, giving 380.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            if (!isOpen) {
                normalBg.height = 255;
            } else {
                Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
                if (fistTime) {
                    fistTime = false;
                    normalBg.height = (int)b.size.y;
                } else
                    normalBg.height = (int)b.size.y + 80;
            }
            NGUITools.SetActive(normalBg.gameObject, true);
            // Re-adds the collider on the parent for the new size, then repositions the child
            // table before notifying the owner.
            NGUITools.AddWidgetCollider(transform.parent.gameObject);
            childContainer.Reposition();
	    
			if(OnOpenCallBackDelegate != null)
				OnOpenCallBackDelegate();

        });
    }

	/// <summary>
	/// Releases only the portrait texture built in UpdateUI.
	/// </summary>
	public void Clear()
	{
		BuilderFactory.Instance.Release(playerIcon);
	}

}
