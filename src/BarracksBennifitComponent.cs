/*
 * Fills a bonus panel for one troop type from one bonus source, chosen through the bennifitSource
 * field. The troop type string supplies the suffix for eight property keys. For each key, the row
 * name comes from ConfigManager's properties table, and the value comes from the local benefit
 * table column that matches the source. Rows whose property is missing are blanked, and the
 * no-bonus label shows only when every row is blank.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class BarracksBennifitComponent : MonoBehaviour
{
    public BarracksBennifitSource bennifitSource;

    public UILabel title;
    public UILabel noBenifitLabel;

    public UILabel[] nameLabels;
    public UILabel[] valueLabels;

    /// <summary>
    /// Every source a component uses needs an entry here, because UpdateUI indexes this dictionary
    /// directly to get the title key.
    /// </summary>
    public static Dictionary<BarracksBennifitSource, string> titleKeyDic = new Dictionary<BarracksBennifitSource, string>()
    {
        {BarracksBennifitSource.HERO_SKILL,"id_barracks_bonuses_heroskills"},
        {BarracksBennifitSource.RESEARCH,"id_barracks_bonuses_research"},
        {BarracksBennifitSource.BUILDING,"id_barracks_bonuses_building"},
        {BarracksBennifitSource.OTHERS,"id_barracks_bonuses_other"},
    };

    /// <summary>
    /// Entry i pairs with nameLabels[i] and valueLabels[i]. The loop runs over nameLabels.Length,
    /// so there must be no more than these eight name labels, and at least as many value labels as
    /// name labels.
    /// </summary>
    public static string[] BENNIFITKEYS = new string[] {
         "prop_{0}_health",
         "prop_{0}_attack",
         "prop_{0}_defense",
         "prop_{0}_speed",
         "prop_{0}_load",
         "prop_{0}_upkeep",
         "prop_{0}_training_time",
         "prop_{0}_healing_time",
    };
    /// <summary>
    /// 根据兵的类型读取加成数据
    /// 需要<c>type</c> UnTrainedTroop中的troopType
    /// </summary>
    public void UpdateUI(string type)
    {
        // Keeps the text after the first underscore. For example, x_y gives y, which forms
        // prop_y_health. Without an underscore, IndexOf returns -1, so the whole string is used.
        string part = type.Substring (type.IndexOf ("_") + 1);

        title.text = ScriptLocalization.Get (titleKeyDic[bennifitSource], true);
        bool hasBenifit = false;
        for (int i = 0; i < nameLabels.Length; i++)
        {
            string key = string.Format(BENNIFITKEYS[i], part);
            // Looked up once per row. The switch then picks the hero, research or building column
            // of this entry to show.
            DB.BenefitInfo bennifitInfo = DB.DBManager.inst.DB_Local_Benefit.Get(key);
            switch (bennifitSource)
            {
                case BarracksBennifitSource.HERO_SKILL:
                    if (ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)] != null)
                    {
                        nameLabels[i].text = ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)].Name;
                        valueLabels[i].text = bennifitInfo.hero.value.ToString();
                        hasBenifit = true;
                    }
                    else
                    {
                        nameLabels[i].text = string.Empty;
                        valueLabels[i].text = string.Empty;
                    }
                    break;
                case BarracksBennifitSource.RESEARCH:
                    if (ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)] != null)
                    {
                        nameLabels[i].text = ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)].Name;
                        valueLabels[i].text = bennifitInfo.research.value.ToString();
                        hasBenifit = true;
                    }
                    else
                    {
                        nameLabels[i].text = string.Empty;
                        valueLabels[i].text = string.Empty;
                    }
                    break;
                case BarracksBennifitSource.BUILDING:
                    if (ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)] != null)
                    {
                        nameLabels[i].text = ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)].Name;
                        valueLabels[i].text = bennifitInfo.building.value.ToString();
                        hasBenifit = true;
                    }
                    else
                    {
                        nameLabels[i].text = string.Empty;
                        valueLabels[i].text = string.Empty;
                    }
                    break;
                case BarracksBennifitSource.OTHERS:
                    if (ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)] != null)
                    {
                        nameLabels[i].text = ConfigManager.inst.DB_Properties[string.Format(BENNIFITKEYS[i], part)].Name;
                        // OTHERS rows show only the property name and never a value.
                        valueLabels[i].text = string.Empty;
                        hasBenifit = true;
                    }
                    else
                    {
                        nameLabels[i].text = string.Empty;
                        valueLabels[i].text = string.Empty;
                    }
                    break;
            }
        }
        // The label is enabled only when no row found its property in the table.
        noBenifitLabel.enabled = !hasBenifit;
    }
}
