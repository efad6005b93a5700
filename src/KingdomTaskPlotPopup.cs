/*
 * Popup that loads a banner texture into its background when shown, releases it when hidden, and
 * closes itself when its close-button handler runs.
 */
using UI;

public class KingdomTaskPlotPopup : Popup
{
    public UITexture background;

    public string BG_PATH = "Texture/GUI_Textures/kingdom_plot_banner";

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        BuilderFactory.Instance.HandyBuild(background, BG_PATH);
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        BuilderFactory.Instance.Release(background);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
