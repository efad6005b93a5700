using UI;

/// <summary>
/// Mail telling the player that an alliance refused the application or removed them
/// ("AllianceMail/AllianceIOPopup"), opened with a BaseReportPopup.Parameter: the mail's text.
/// </summary>
public class AllianceIOPopup : BaseReportPopup
{
    public UILabel content;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_loser", null, true, false, string.Empty);
        content.text = maildata != null ? maildata.GetBodyString() : string.Empty;
    }
}
