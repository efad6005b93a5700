/*
 * Extends the building info dialog with a production row and a storage row for a resource
 * building. Each row shows the name and icon of the property behind its benefit ID. It then prints
 * the building info's base figure next to the live figure from the building's controller.
 */
using System;
using UnityEngine;
using UI;

public class ResourceBuildingInfoDlg : BuildingInfoBaseDlg
{
    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;

    public UITexture texture2;
    public UILabel nameLabel2;
    public UILabel valueLabel2;


    protected override void UpdateUI()
    {
        base.UpdateUI();

        BuildingInfo info = buildingInfo;

        long benefitInternalID = 0;
        DB.DatabaseTools.UpdateData(info.Benefit_ID_1, ref benefitInternalID);
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel1.text = def.Name;
        BuilderFactory.Instance.HandyBuild(texture1, def.ImagePath, null, true, false, string.Empty);

        double baseValue = info.GenerateInHour;
        // Fetches the live controller for this building item. If it is not a
        // BuildingControllerResource, ctlr is null and the next line throws.
        BuildingControllerResource ctlr = CitadelSystem.inst.GetBuildControllerFromBuildingItem(buildingItem) as BuildingControllerResource;
        // GenerateSpeed times 3600 is compared with the hourly base. A speed of 0.2 against a base
        // of 500 gives 720, and the label reads 500 then +220.
        float finalValue = (float)ctlr.GenerateSpeed * 3600;
        string prefix = finalValue >= baseValue ? "+" : "-";
        valueLabel1.text = "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)baseValue) + "[-]"
             + "[54AE07]" + prefix + Utils.ConvertNumberToNormalString((long)Math.Abs(finalValue - baseValue)) + "[-]";

        benefitInternalID = 0;
        DB.DatabaseTools.UpdateData(info.Benefit_ID_2, ref benefitInternalID);
        def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel2.text = def.Name;
        BuilderFactory.Instance.HandyBuild(texture2, def.ImagePath, null, true, false, string.Empty);

        // The storage row reuses def, prefix and the same controller; its difference is the
        // controller's max storage minus the info's storage.
        baseValue = info.Storage;
        finalValue = (float)ctlr.StorageMaxValue;
        prefix = finalValue >= baseValue ? "+" : "-";
        valueLabel2.text = "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)baseValue) + "[-]"
             + "[54AE07]" + prefix + Utils.ConvertNumberToNormalString((long)Math.Abs((finalValue - baseValue))) + "[-]";
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        BuilderFactory.Instance.Release(texture1);
        BuilderFactory.Instance.Release(texture2);

        base.OnClose(orgParam);
    }
}
