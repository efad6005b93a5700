using UI;

/// <summary>
/// Mail telling the members that the alliance has a new high lord ("AllianceMail/AllianceLordChangePopup"),
/// opened with a BaseReportPopup.Parameter: the mail's text.
/// </summary>
public class AllianceLordChangePopup : BaseReportPopup
{
    public UILabel content;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false, string.Empty);
        content.text = maildata != null ? maildata.GetBodyString() : string.Empty;
    }
}
