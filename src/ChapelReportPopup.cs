/*
 * Mail report popup for troops revived at the sanctum; each show loads the header and blessing
 * icon, sets the title and fills the body from the base class's mail data.
 */
using UI;
using UnityEngine;

public class ChapelReportPopup : BaseReportPopup
{
    #region Public Property
    public UILabel tileNameLabel;
    public UILabel contentLabel;
    public UITexture image;
    #endregion

    #region init
    void Init()
    {
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/gather_report_header", null, true);
        BuilderFactory.Instance.HandyBuild(image, "Texture/ItemIcons/item_sanctuary_blessing", null, true);
        tileNameLabel.text = Utils.XLAT("mail_title_sanctum_revive_troops");
        contentLabel.text = maildata.GetBodyString();
    }
    #endregion

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }
}
