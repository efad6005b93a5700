using System;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Base of the building information dialogs: the building (the one passed in, else the selected
/// one), its config row at its level, its name, level, picture and description; subclasses show the
/// benefits of their kind in UpdateUI.
/// </summary>
public class BuildingInfoBaseDlg : Dialog
{
    public class Parameter : DialogParameter
    {
        public CityManager.BuildingItem buildingItem;
    }

    public UILabel m_Title;
    public UILabel m_Level;
    public UILabel m_Description;
    public UITexture m_Icon;

    protected CityManager.BuildingItem buildingItem;

    protected BuildingInfo buildingInfo;

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        buildingItem = param != null && param.buildingItem != null ? param.buildingItem : BuildingController.mSelectedBuildingItem;
    }

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        if (buildingItem == null)
        {
            buildingItem = BuildingController.mSelectedBuildingItem;
        }
        buildingInfo = buildingItem != null
            ? ConfigManager.inst.DB_Building.GetData(buildingItem.mType, Math.Max(1, buildingItem.mLevel))
            : null;
        if (buildingInfo == null)
        {
            return;
        }
        UpdateUI();
    }

    /// <summary>
    /// Name, level, picture and description of the building.
    /// </summary>
    protected virtual void UpdateUI()
    {
        if (m_Title != null)
        {
            m_Title.text = ScriptLocalization.Get(buildingInfo.Building_LOC_ID, true);
        }
        if (m_Level != null)
        {
            m_Level.text = ScriptLocalization.Get("barracks_02_uppercase_level", true) + " " + buildingInfo.Building_Lvl;
        }
        if (m_Description != null)
        {
            m_Description.text = ScriptLocalization.Get(buildingInfo.Building_Description_LOC_ID, true);
        }
        if (m_Icon != null && !string.IsNullOrEmpty(buildingInfo.Building_ImagePath))
        {
            BuilderFactory.Instance.HandyBuild(m_Icon, buildingInfo.Building_ImagePath, null, true, false, string.Empty);
        }
    }

    /// <summary>
    /// One benefit row: the property's name and picture, then the player's base value of the base
    /// property followed by the signed bonus the calc adds to it.
    /// </summary>
    protected void DrawBenefit(double benefitValue, UILabel nameLabel, UILabel valueLabel, long benefitInternalID, string basePropertyId, string calcId, UITexture texture = null)
    {
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
        if (def == null)
        {
            return;
        }
        if (nameLabel != null)
        {
            nameLabel.text = def.Name;
        }
        if (texture != null)
        {
            BuilderFactory.Instance.HandyBuild(texture, def.ImagePath, null, true, false, string.Empty);
        }
        BenefitInfo benefit = DBManager.inst.DB_Local_Benefit.Get(basePropertyId);
        float baseValue = benefit != null ? benefit.total : (float)benefitValue;
        float finalValue = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, calcId);
        string prefix = finalValue >= baseValue ? "+" : "-";
        if (valueLabel != null)
        {
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs(finalValue - baseValue), true, true);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        if (m_Icon != null)
        {
            BuilderFactory.Instance.Release(m_Icon);
        }
        buildingItem = null;
        buildingInfo = null;
        base.OnClose(orgParam);
    }
}
