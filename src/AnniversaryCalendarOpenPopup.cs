/*
 * Announcement popup for the anniversary calendar. OnShow fills the localized title, description
 * and button text and loads the banner texture, and the view button replaces the popup with the
 * calendar dialog.
 */
using UI;

public class AnniversaryCalendarOpenPopup : UI.Popup
{
	const string TITLE = "event_2_year_celebration_title";
	const string DESCRIPTION = "event_2_year_celebration_story_description";
	const string BTN_LABEL = "event_see_calendar_button";
	const string HERO_PATH = "Texture/GUI_Textures/anniversary_calendar_banner";

	public UILabel title;
	public UILabel description;
	public UILabel btnLabel;
	public UITexture hero;

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		UpdateUI ();
	}

	void UpdateUI()
	{
		title.text = Utils.XLAT (TITLE);
		description.text = Utils.XLAT (DESCRIPTION);
		btnLabel.text = Utils.XLAT (BTN_LABEL);
		BuilderFactory.Instance.HandyBuild (hero, HERO_PATH);
	}

	public void OnViewActivityBtnClicked ()
	{
		// The popup is closed before the dialog opens, so it does not remain behind after the
		// switch.
		UIManager.inst.ClosePopup (ID);
		UIManager.inst.OpenDlg ("Anniversary/ActivityCalendarDlg");
	}

	public void OnCloseBtnClicked()
	{
		UIManager.inst.ClosePopup (ID);
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);
	}
}
