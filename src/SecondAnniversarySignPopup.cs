/// <summary>
/// Second-anniversary sign-in popup built on FirstAnniversaryPopup's hooks. Init sets the super
/// login group type to the second-anniversary one, UpdateNPC loads the tutorial NPC texture when
/// the widget exists, and UpdateStaticUI adds the localized title and description after the base
/// text.
/// </summary>
public class SecondAnniversarySignPopup : FirstAnniversaryPopup
{
	const string NPC_PATH = "Texture/STATIC_TEXTURE/tutorial_npc_01";
	const string TITLE = "event_2_year_celebration_title";
	const string DESCRIPTION = "event_2_year_celebration_opening_description";
	public UITexture npc;
	public UILabel title;
	public UILabel description;

	public override void Init ()
	{
		SuperLoginPayload.Instance.AnniversaryGroupType = "super_log_in_anniversary_2";
	}

	public override void UpdateNPC ()
	{
		if(null != npc)
		{
			BuilderFactory.Instance.HandyBuild(npc, NPC_PATH);
		}
	}

	public override void UpdateStaticUI()
	{
		base.UpdateStaticUI ();
		title.text = Utils.XLAT (TITLE);
		description.text = Utils.XLAT (DESCRIPTION);
	}
}
