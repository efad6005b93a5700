/*
 * Popup listing the features of an alliance's fortress, using the alliance id passed as the open
 * parameter. On open it adds a burning-debuff row first. Then, if the alliance is found, it adds
 * three benefit rows from that alliance level's config, each paired with a property id that
 * supplies its icon. Every row is copied from one prefab into the grid and kept in m_ItemList, so
 * that ClearData can destroy them all when the popup closes.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using I2.Loc;

public class AllianceFortressViewPopup : Popup 
{
    public class Parameter : Popup.PopupParameter
    {
        public long allianceId;
    }

    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public GameObject m_BenefitItemPrefab;

    private Parameter m_Parameter;

    private List<AllianceFortressBenefitRenderer> m_ItemList = new List<AllianceFortressBenefitRenderer>();

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        m_Parameter = orgParam as Parameter;
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        ClearData();
    }

    public void OnCloseButtonPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// If the alliance record is missing, only the burning row is shown. The grid and scroll view
    /// are repositioned after all rows exist, so the layout includes every row.
    /// </summary>
    private void UpdateUI()
    {
        AddWallFireDebuf();

        DB.AllianceData alliance = DB.DBManager.inst.DB_Alliance.Get(m_Parameter.allianceId);
        if (alliance != null)
        {
            Alliance_LevelInfo levInfo = ConfigManager.inst.DB_Alliance_Level.GetDataByLevel(alliance.allianceLevel);
            AddBenefit(levInfo.benefit_name_1, levInfo.benefit_des_1, levInfo.benefit_value_des_1, "prop_resource_generation_percent");
            AddBenefit(levInfo.benefit_name_2, levInfo.benefit_des_2, levInfo.benefit_value_des_2, "prop_resource_storage_percent");
            AddBenefit(levInfo.benefit_name_3, levInfo.benefit_des_3, levInfo.benefit_value_des_3, "prop_resource_gather_percent");
        }
        
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    private void ClearData()
    {
        int count = m_ItemList.Count;
        for (int i = 0; i < count; ++i)
        {
            AllianceFortressBenefitRenderer item = m_ItemList[i];
            // Detached before Destroy because Unity destroys the object only at the end of the
            // frame. Otherwise it would still be counted as a grid child until then.
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    /// <summary>
    /// The value text fills placeholder "0" of the localized description. The icon path comes from
    /// the property definition named by benefitID.
    /// </summary>
    private void AddBenefit(string name, string desc, string value, string benefitID)
    {
        PropertyDefinition benefit = ConfigManager.inst.DB_Properties[benefitID];

        GameObject item = Utils.DuplicateGOB(m_BenefitItemPrefab, m_Grid.transform);
        item.SetActive(true);
        item.transform.localScale = Vector3.one;

        Dictionary<string, string> para = new Dictionary<string, string>();
        para["0"] = value;
        string descStr = ScriptLocalization.GetWithPara(desc, para, true);

        AllianceFortressBenefitRenderer renderer = item.GetComponent<AllianceFortressBenefitRenderer>();
        renderer.SetData(Utils.XLAT(name), descStr, benefit.ImagePath);
        m_ItemList.Add(renderer);
    }

    private void AddWallFireDebuf()
    {
        GameConfigInfo burnSpdDebuf = ConfigManager.inst.DB_GameConfig.GetData("burning_speed_percent");

        string name = ScriptLocalization.Get("alliance_fort_features_alliance_burning_name", true);
        Dictionary<string, string> para = new Dictionary<string, string>();
        // The config value is a fraction shown as a percentage with two decimals. For example,
        // 0.25 becomes "25.00%".
        para["0"] = (burnSpdDebuf.Value*100d).ToString("f2") + "%";
        string descStr = ScriptLocalization.GetWithPara("alliance_fort_features_alliance_burning_description", para, true);

        GameObject item = Utils.DuplicateGOB(m_BenefitItemPrefab, m_Grid.transform);
        item.SetActive(true);
        item.transform.localScale = Vector3.one;

        AllianceFortressBenefitRenderer renderer = item.GetComponent<AllianceFortressBenefitRenderer>();
        renderer.SetData(name, descStr, "Texture/Benefits/alliance_burn");
        m_ItemList.Add(renderer);
    }
}
