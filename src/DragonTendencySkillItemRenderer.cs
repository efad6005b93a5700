/*
 * One tendency skill icon in the bar. SetData stores the boost config and dragon data and redraws
 * it, showing the active or inactive state by whether the formation is enabled and a using marker
 * when it is the dragon's current tendency skill. Clicking it opens the tendency skills popup at
 * this item's Index.
 */
using System;
using UnityEngine;
using UI;
using DB;

public class DragonTendencySkillItemRenderer : MonoBehaviour
{
	public UITexture    m_SkillIcon;
	public GameObject 	m_Active;
	public GameObject 	m_Inactive;
	public GameObject 	m_Using;
	public int          Index;

	private ConfigDragonTendencyBoostInfo  m_DragonTendencyBoost;
	private DragonData                     m_DragonData;

	public void SetData(ConfigDragonTendencyBoostInfo dragonTendencyBoost, DragonData dragonData)
	{
		m_DragonTendencyBoost = dragonTendencyBoost;
		m_DragonData = dragonData;
		UpdateUI();
	}

	public DragonData dragonData
    {
		get
        {
            return m_DragonData;
        }
    }

	public ConfigDragonTendencyBoostInfo tendencyBoost
    {
		get
        {
            return m_DragonTendencyBoost;
        }
    }

	public void UpdateUI()
	{
		//set icon
		BuilderFactory.Instance.HandyBuild(m_SkillIcon, m_DragonTendencyBoost.IconPath, null);

		// The active and inactive objects are always set to opposite states.
		bool enabled = DragonUtils.IsFormationEnabled(m_DragonTendencyBoost.ID);
		m_Active.SetActive(enabled);
		m_Inactive.SetActive(!enabled);

		UpdateUsingState();
	}

	public void UpdateUsingState()
	{
		// m_Using is optional and is skipped when unassigned. The marker shows only for a non-null
		// boost whose ID equals the dragon's current skill ID.
		if (m_Using)
		{
			string dragonTendencySkillID = DragonUtils.GetDragonTendencySkillID(m_DragonData);
			m_Using.SetActive(m_DragonTendencyBoost != null && dragonTendencySkillID == m_DragonTendencyBoost.ID);
		}
	}

	public void OnClicked()
	{
		DragonTendencySkillsPopup.Parameter p = new DragonTendencySkillsPopup.Parameter();
		p.dragonData = PlayerData.inst.dragonData;
		// The popup is given the player's dragon data, and Index picks which skill it opens on.
		p.startIndex = Index;
		UIManager.inst.OpenPopup("Dragon/DragonTendencySkillsPopup", p);
	}
}
