/*
 * Shows one legend hero: its icon, level and name, plus a row of skill icons cloned from a
 * template. SeedData only adds clones to the pool, so Reset must run between uses to release their
 * textures and destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroInformation : MonoBehaviour
{
    public GameObject heroicon;
    public UITexture icon;
    public GameObject skillTemplate;
    public UILabel heroname;

    private List<GameObject> pool = new List<GameObject>();
    public float skillGap = 200f;

    public void SeedData(Data d)
    {
        // A Legend of 0 means no hero. The icon is hidden and no skills are built.
        if (d.Legend == 0)
        {
            heroicon.SetActive(false);
            return;
        }

        heroicon.SetActive(true);

        LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo((int)d.Legend);
        // With no config entry, the icon and labels keep their previous contents, but skills are
        // still built.
        if (info != null)
        {
            BuilderFactory.Instance.HandyBuild(icon, info.Icon, null);
            heroicon.GetComponentInChildren<UILabel>().text = I2.Loc.ScriptLocalization.Get("id_lv", true) + d.level;
            heroname.text = info.Loc_Name;
        }

        for (int i = 0; i < d.Skills.Count; ++i)
        {
            LegendSkillInfo skillInfo = ConfigManager.inst.DB_LegendSkill.GetSkillInfo(d.Skills[i]);
            if (skillInfo != null)
            {
                GameObject go = Utils.DuplicateGOB(skillTemplate);
                Vector3 pos = go.transform.localPosition;
                // Offsets use the loop index, so a skill with no config still leaves its gap. The
                // third skill sits at template x + 2 * 200.
                pos.x += i * skillGap;
                go.transform.localPosition = pos;
                go.SetActive(true);
                pool.Add(go);
                BuilderFactory.Instance.HandyBuild(go.GetComponentInChildren<UITexture>(), skillInfo.Image, null);
                go.GetComponentInChildren<UILabel>().text = I2.Loc.ScriptLocalization.Get("id_lv", true) + skillInfo.Level;
            }
        }
    }

    public void Reset()
    {
        BuilderFactory.Instance.Release(icon);
        foreach (GameObject go in pool)
        {
            BuilderFactory.Instance.Release(go.GetComponentInChildren<UITexture>());
            go.transform.parent = null;
            Destroy(go);
        }
        pool.Clear();
    }

    public class Data
    {
        public long Legend;
        public int level;
        public List<long> Skills;
    }
}
