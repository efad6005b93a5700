#define ENABLE_DRAGON_TENDENCY_SKIL_BAR

using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class DragonTendencySkilBar : MonoBehaviour
{
    public GameObject	m_ItemPrefab;
    public UIGrid       m_Grid;

    private bool m_Start = false;
    private List<DragonTendencySkillItemRenderer> m_ItemList = new List<DragonTendencySkillItemRenderer>();

#if ENABLE_DRAGON_TENDENCY_SKIL_BAR
        void Start()
        {
            m_Start = true;
            UpdateUI();
        }

        void OnEnable()
        {
            if (m_Start)
            {
                UpdateUI();
            }
        }
#endif

    void ClearData()
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            DragonTendencySkillItemRenderer renderer = m_ItemList[i];
            renderer.gameObject.SetActive(false);
            GameObject.Destroy(renderer.gameObject);
        }
        m_ItemList.Clear();
    }

    public void UpdateUI()
    {
        ClearData();

        int dragonTendencySkillCount = DragonUtils.GetDragonTendencySkillCount();
        for (int i = 0; i < dragonTendencySkillCount; ++i)
        {
            ConfigDragonTendencyBoostInfo info = ConfigManager.inst.DB_ConfigDragonTendencyBoost.Get(DragonUtils.DRAGON_TENDENCY_SKILL_IDS[i]);
            GameObject item = GameObject.Instantiate(m_ItemPrefab);
            item.transform.parent = m_Grid.transform;
            item.transform.localScale = Vector3.one;
            item.SetActive(true);

            DragonTendencySkillItemRenderer renderer = item.GetComponent<DragonTendencySkillItemRenderer>();
            renderer.Index = i;
            renderer.SetData(info, PlayerData.inst.dragonData);

            m_ItemList.Add(renderer);
        }

        m_Grid.Reposition();
    }
}
