/*
 * Shows one gem as a toggleable slot in the upgrade menu: icon, level text and one label per
 * benefit, cloned from the m_GemBenefit template into grid. SetData stores the gem and a callback
 * and builds the UI. Turning the toggle on passes the slot to that callback. GemConfig re-reads
 * the config from m_GemData.ConfigId each time, so SetData must come first.
 */
using UnityEngine;

/// <summary>
/// 宝石在升级菜单里的姿态
/// </summary>
public class GemItemSlot : MonoBehaviour
{
    #region Inspector
    public UITexture m_GemIcon;
    public UILabel m_GemLevel;
    public UILabel m_GemBenefit;
    public UIToggle m_Toggle;
    #endregion 
    
    private DB.GemData m_GemData;
    
    private System.Action<GemItemSlot> m_Callback;

    public UIGrid grid;
	
    /// <summary>
    /// 设置数据
    /// 要求被调用者自己提供SetActive(true)
    /// </summary>
    public void SetData(DB.GemData gemData, System.Action<GemItemSlot> callback)
    {
        m_GemData = gemData;
        m_Callback = callback;
        UpdateUI();
    }

    public void OnToggleChanged()
    {
        // Only switching on fires the callback; switching off is ignored.
        if (m_Toggle.value)
        {
            m_Callback(this);
        }
    }

    UILabel GetBenefitItem()
    {
        // Clones the benefit label template as a new active child of grid and returns its label.
        GameObject go = NGUITools.AddChild(grid.gameObject, m_GemBenefit.gameObject);
        go.SetActive(true);
        return go.GetComponent<UILabel>();
    }

    void UpdateUI()
    {
        ConfigEquipmentGemInfo gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(m_GemData.ConfigId);

        BuilderFactory.Instance.HandyBuild(m_GemIcon, gemConfig.IconPath);

        m_GemLevel.text = Utils.XLAT("id_lv") + " " + gemConfig.level.ToString();

        // Each benefit becomes one label, with the property name and formatted value joined by a
        // space; grid.Reposition then lays the new labels out.
        var benefitParis = gemConfig.benefits.GetBenefitsPairs(false);
        for (int i = 0; i < benefitParis.Count; i++)
        {
            Benefits.BenefitValuePair bvp = benefitParis[i];
            PropertyDefinition pd = ConfigManager.inst.DB_Properties[bvp.internalID];
            string propertyName = pd.Name;
            string propertyValue = pd.ConvertToDisplayString(bvp.value,true);

            UILabel label = GetBenefitItem();
            label.text = propertyName + " " + propertyValue;
        }

        grid.Reposition();
    }

    public ConfigEquipmentGemInfo GemConfig
    {
        get { return ConfigManager.inst.DB_EquipmentGem.GetData(m_GemData.ConfigId); }
    }

    public DB.GemData GemData
    {
        get { return m_GemData; }
    }

    public bool Selected
    {
        get { return m_Toggle.value; }
    }
}
