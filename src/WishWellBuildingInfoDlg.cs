/*
 * Extends the building info dialog with five localized rows for food, wood, ore, silver and free
 * wishes. Their values come from the wish well data for the building's current level, and the
 * scroll view is reset once the rows are filled.
 */
using UnityEngine;
using UI;

public class WishWellBuildingInfoDlg : BuildingInfoBaseDlg
{
    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;
    public UITexture texture2;
    public UILabel nameLabel2;
    public UILabel valueLabel2;
    public UITexture texture3;
    public UILabel nameLabel3;
    public UILabel valueLabel3;
    public UITexture texture4;
    public UILabel nameLabel4;
    public UILabel valueLabel4;
    public UITexture texture5;
    public UILabel nameLabel5;
    public UILabel valueLabel5;

    public UIScrollView scrollView;

    protected override void UpdateUI()
    {
        base.UpdateUI();

        nameLabel1.text = I2.Loc.ScriptLocalization.Get("wish_well_food");
        nameLabel2.text = I2.Loc.ScriptLocalization.Get("wish_well_wood");
        nameLabel3.text = I2.Loc.ScriptLocalization.Get("wish_well_ore");
        nameLabel4.text = I2.Loc.ScriptLocalization.Get("wish_well_silver");
        nameLabel5.text = I2.Loc.ScriptLocalization.Get("wish_well_free_wishes");

        // The data is looked up by level, and every value label below reads from this one record.
        WishWellData wishWellData = ConfigManager.inst.DB_WishWell.GetWishWellDataByLevel(buildingInfo.Building_Lvl);
        valueLabel1.text = wishWellData.Food.ToString();
        valueLabel2.text = wishWellData.Wood.ToString();
        valueLabel3.text = wishWellData.Ore.ToString();
        valueLabel4.text = wishWellData.Silver.ToString();
        valueLabel5.text = wishWellData.FreeGem.ToString();

        // Resetting after the labels change makes the scroll view start from its initial position
        // with the new content.
        scrollView.ResetPosition();
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {      
        BuilderFactory.Instance.Release(texture1);
        base.OnClose(orgParam);
    }
}
