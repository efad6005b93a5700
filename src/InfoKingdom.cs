/*
 * A popup that shows one banner image and one localized description for each tab of a button bar.
 * OnOpen subscribes SelectedChanged to the bar and then sets the bar's starting index from the
 * caller's Parameter, so the first panel is filled by the same handler as later clicks. OnClose
 * unsubscribes the handler so that a reopened popup does not get each selection twice.
 */
using UnityEngine;
using UI;

public class InfoKingdom : Popup {
	public class Parameter:PopupParameter{
		public int initIndex;
	}

	private const string iconfolder = "Texture/GUI_Textures/";

	public UIButtonBar bar;

	public Icon info;

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);

		bar.OnSelectedHandler += SelectedChanged;

		// Needs orgParam to be a Parameter, because any other type makes the cast null and reading
		// initIndex then throws.
		bar.SelectedIndex = (orgParam as Parameter).initIndex;
	}
	
	void SelectedChanged(int index)
	{
		string Img = null;
		string Txt = null;
		// Only indices 0 to 5 are mapped, and any other index passes null image and text keys on
		// to SetData.
		switch (index) {
			case 0:
				Img = iconfolder + "baner_1";
				Txt = "kingdom_info_gather_description";
				break;
			case 1:
				Img = iconfolder + "baner_2";
				Txt = "kingdom_info_monster_description";
				break;
			case 2:
				Img = iconfolder + "tutorial_enemy_attack";
				Txt = "kingdom_info_pvp_description";
				break;
			case 3:
				Img = iconfolder + "tutorial_alliance";
				Txt = "kingdom_info_alliance_description";
				break;
			case 4:
				Img = iconfolder + "tutorial_rally";
				Txt = "kingdom_info_rally_description";
				break;
			case 5:
				Img = iconfolder + "tutorial_rally_monster";
				Txt = "kingdom_info_gve_description";
				break;
		}
		info.SetData(Img, new string[] { I2.Loc.ScriptLocalization.Get(Txt, true) });
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

		bar.OnSelectedHandler -= SelectedChanged;
	}
	
	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup (ID, null);
	}
}
