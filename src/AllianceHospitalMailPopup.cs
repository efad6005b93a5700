using UI;

/// <summary>
/// Mail telling the members that the alliance hospital was demolished or has disappeared
/// ("AllianceHospitalMailPopup"), opened with a ScoutReportPopup.Parameter whose hashtable is the
/// mail's raw data: the mail's text.
/// </summary>
public class AllianceHospitalMailPopup : BaseReportPopup
{
    public UILabel content;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_loser", null, true, false, string.Empty);
        content.text = maildata != null ? maildata.GetBodyString() : string.Empty;
    }
}
