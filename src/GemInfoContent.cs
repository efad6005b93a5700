/*
 * Shows the detail panel for the gem selected in the gem list: icon, level, an experience bar with
 * its label, and either a benefits table or, for experience gems, a description. showInfo walks
 * from the component to the gem data, then the gem config, then the item config. It returns at the
 * first missing link and leaves the panel as it was. The benefits table lists the current level's
 * benefits, then the next level's benefits, or a maxed hint when there is no next level.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class GemInfoContent : MonoBehaviour
{
    //Support
    public Icon icon;
    public UISlider progressBar;
    public UIButton btnPlus;
    public UILabel curLvTemplate;
    public UISprite line;
    public UILabel nextLvlTemplate;
    public UILabel lblExp;
    public UILabel lblGemLevel;
    public GameObject benefitsGo;
    public UILabel lblExpGemDesc;


    // Action
    public UITable table;

    EquipmentGemComponent gemComponent;
    public DB.GemData gemData;
    public ConfigEquipmentGemInfo gemConfig;
    public ItemStaticInfo gemItemConfig;

    int _itemId;

    public void showInfo(EquipmentGemComponent gemComponent)
    {
        this.gemComponent = gemComponent;
        if (gemComponent == null)
        {
            return;
        }

        gemData = gemComponent.gemDataWrapper.GemData;
        if (gemData == null)
        {
            return;
        }
        var gemConfigId = gemData.ConfigId;
        gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemConfigId);
        if (gemConfig == null)
        {
            return;
        }

        var itemId = gemConfig.itemID;
        gemItemConfig = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (gemItemConfig == null)
        {
            return;
        }

        // The icon gets the item name and description as its text lines, and the item internal id
        // as its data.
        IconData iconData = new IconData(gemItemConfig.ImagePath, new string[] { gemItemConfig.LocName, gemItemConfig.LocDescription });
        iconData.Data = gemItemConfig.internalId;

        icon.FeedData(iconData);
        lblGemLevel.text = gemData.Level.ToString();

        // Experience gems are checked before max level, so an experience gem shows its contained
        // exp and a full bar even at max level.
        var isMaxLevel = GemManager.Instance.IsGemMaxLevel(gemData.ConfigId);
        var isExpGem = GemManager.Instance.IsExpGem(gemData);
        float progress = 0.0f;

        if(isExpGem == true)
        {
            progress = 1.0f;
            lblExp.text = gemConfig.expContain.ToString();
            btnPlus.gameObject.SetActive(false);
        }
        else if (isMaxLevel == true)
        {
            progress = 1.0f;
            lblExp.text = ScriptLocalization.Get("id_uppercase_maxed", true);
            btnPlus.gameObject.SetActive(false);
        }
        else
        {
            // A zero requirement would divide by zero, so progress stays at 0 in that case while
            // the label still reads, for example, 0/0.
            if (gemConfig.expReqToNext != 0)
            {
                // Example: 30 exp toward a 120 requirement gives 0.25. The clamp below caps the
                // value at 1 if exp exceeds the requirement.
                progress = (float)gemData.Exp / gemConfig.expReqToNext;
            }
            lblExp.text = string.Format("{0}/{1}", gemData.Exp, gemConfig.expReqToNext);
            // The plus button shows only in this branch, meaning for a gem that can still gain
            // experience.
            btnPlus.gameObject.SetActive(true);
        }
        progress = Mathf.Clamp01(progress);
        progressBar.value = progress;

        // Benefits and the experience-gem description are mutually exclusive, so only one of them
        // is visible.
        NGUITools.SetActive(benefitsGo, !isExpGem);
        NGUITools.SetActive(lblExpGemDesc.gameObject, isExpGem);
        if (isExpGem)
        {
            lblExpGemDesc.text = gemItemConfig.LocDescription;
        }
        else
        {
            SetupBenefits();
        }

    }

    private void SetupBenefits()
    {
        UIUtils.ClearTable(table);
        // A null next-level config is taken as the maxed state, which adds the hint row instead of
        // next-level benefits.
        ConfigEquipmentGemInfo nextLevelGemConfig = GemManager.Instance.GetNextLevelGemConfig(gemData.ConfigId);


        if (nextLevelGemConfig != null)
        {
            AddBenefitLabels(gemConfig.benefits.GetBenefitsPairs(false), curLvTemplate, "id_current_level");
            AddLine();
            AddBenefitLabels(nextLevelGemConfig.benefits.GetBenefitsPairs(false), nextLvlTemplate, "id_next_level");
        }
        else
        {
            AddBenefitLabels(gemConfig.benefits.GetBenefitsPairs(false), curLvTemplate, "id_current_level");
            AddLine();
            // Reach max
            AddReachMaxHint();
        }

        table.Reposition();
    }

    private void AddBenefitLabels(List<Benefits.BenefitValuePair> benefits, UILabel template, string descId)
    {
        int benefitNum = benefits.Count;
        // Pass 0 writes the localized heading, and each later pass writes benefit i-1 as
        // name:value. For example, three benefits produce four labels. No separator follows each
        // row here.
        for (int i = 0, imax = benefitNum + 1; i < imax; i++)
        {
            GameObject newLabelGO = NGUITools.AddChild(table.gameObject, template.gameObject);
            var lable = newLabelGO.GetComponent<UILabel>();
            NGUITools.SetActive(lable.gameObject, true);
            if (i == 0)
            {
                lable.text = ScriptLocalization.Get(descId, true);
            }
            else
            {
                var benefit = benefits[i - 1];
                lable.text = string.Format("{0}:{1}", benefit.propertyDefinition.Name, 
                    benefit.propertyDefinition.ConvertToDisplayString(benefit.value, true, true));
            }
        }

    }

    private void AddLine()
    {
        GameObject newLineGO = NGUITools.AddChild(table.gameObject, line.gameObject);
        NGUITools.SetActive(newLineGO, true);
    }

    private void AddReachMaxHint()
    {
        // The hint reuses the next-level template, so it is styled like the rows it replaces.
        GameObject newLabelGO = NGUITools.AddChild(table.gameObject, nextLvlTemplate.gameObject);
        NGUITools.SetActive(newLabelGO, true);
        var lable = newLabelGO.GetComponent<UILabel>();
        lable.text = ScriptLocalization.Get("id_uppercase_maxed", true);
    }

}
