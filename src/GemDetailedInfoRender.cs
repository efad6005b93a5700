/*
 * Fills a detail panel for a handbook gem with its localized item name, a benefits heading, and a
 * table holding one level line followed by one row per benefit. Show returns early, leaving the
 * previous text in place, when the component, its config or the item config is missing.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class GemDetailedInfoRender : MonoBehaviour
{
    public UILabel gemName;
    public UILabel curLvTemplete;
    public UISprite line;
    public UILabel lblGemLevel;
    public UILabel benefitTitle;
    public UITable table;
    public UIScrollView scrollView;
    GemHandbookComponent gemComponent;
    ConfigEquipmentGemInfo gemConfig;
    public void Show(GemHandbookComponent component)
    {
        gemComponent = component;
        if (null == gemComponent)
        {
            return;
        }

        gemConfig = gemComponent.gemConfigInfo;
        if (gemConfig == null)
        {
            return;
        }
        
        var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(gemConfig.itemID);
        if (itemStaticInfo == null)
        {
            return;
        }

        string name = itemStaticInfo.LocName;
        gemName.text =  name;

        benefitTitle.text = Utils.XLAT("id_uppercase_benefits");

        SetupBenefits();

    }

    private void SetupBenefits()
    {
        // The table is cleared before rows are added, so repeated Show calls replace the rows
        // rather than append to them.
        UIUtils.ClearTable(table);
        AddBenefitLabels(gemConfig.benefits.GetBenefitsPairs(false), curLvTemplete, "id_level");

        table.Reposition();
        scrollView.ResetPosition();
    }

    private void AddBenefitLabels(List<Benefits.BenefitValuePair> benefits, UILabel template, string descId)
    {
        int benefitNum = benefits.Count;
        // Runs benefits.Count + 1 times: pass 0 writes the level heading and each later pass
        // writes benefit i-1. For example, two benefits give three labels, each followed by a
        // separator line, so six children in all.
        for (int i = 0, imax = benefitNum + 1; i < imax; i++)
        {
            GameObject newLabelGO = NGUITools.AddChild(table.gameObject, template.gameObject);
            var lable = newLabelGO.GetComponent<UILabel>();
            NGUITools.SetActive(lable.gameObject, true);
            if (i == 0)
            {
                string levelDesc = "(" + Utils.XLAT("dragon_max_level") + ")";
                // The heading joins the localized descId text, the config level, and the localized
                // max-level note in parentheses.
                lable.text = ScriptLocalization.Get(descId, true) + gemConfig.level.ToString() + " " + levelDesc;
            }
            else
            {
                var benefit = benefits[i - 1];
                lable.text = benefit.ToString();
            }
            AddLine();
        }

    }

    private void AddLine()
    {
        GameObject newLineGO = NGUITools.AddChild(table.gameObject, line.gameObject);
        NGUITools.SetActive(newLineGO, true);
    }

    private void AddLevel()
    {
        GameObject newlvlGO = NGUITools.AddChild(table.gameObject, lblGemLevel.gameObject);
        var lable = newlvlGO.GetComponent<UILabel>();
        NGUITools.SetActive(newlvlGO, true);
        lable.text = gemConfig.level.ToString();
    }
}
