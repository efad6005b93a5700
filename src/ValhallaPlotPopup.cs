/*
 * Shows the Valhalla story popup: opening fills the title and description from fixed localization
 * keys and loads the banner texture, and the close button closes this popup by its ID.
 */
using UI;

public class ValhallaPlotPopup : Popup
{
    private const string BG_PATH = "Texture/GUI_Textures/valhalla_plot_banner";
    private const string PLOT_TITLE = "alliance_hero_hall_story_intro_title";
    private const string PLOT_DES = "alliance_hero_hall_story_intro_description";

    public UILabel title;
    public UILabel plotDes;
    public UITexture background;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        title.text = I2.Loc.ScriptLocalization.Get(PLOT_TITLE, true);
        plotDes.text = I2.Loc.ScriptLocalization.Get(PLOT_DES, true);
        BuilderFactory.Instance.HandyBuild(background, BG_PATH, null, true, false, string.Empty);

    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {

    }

}
