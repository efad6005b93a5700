/*
 * Renders a two-column comparison of benefit values, one row per element, with value1 in the left
 * "SelfItem" column and value2 in the right "OtherItem" column. Init takes the element values out
 * of BenefitComparisonComponentData, sorts them by the Priority of each element's property config
 * and then calls UpdateUI. UpdateUI picks one of three layouts from the BenefitComparisonHelper
 * checks: self empty, other empty, or both sides filled. Each layout clones the element template
 * under container, fills the visible columns from the property's name and display string, hides
 * the divider line on the last row and calls ResetPosition on the container.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BenefitComparisonComponent : ComponentRenderBase
{
    public UILabel title;
    public GameObject parent;
    public GameObject element;
    public GameObject container;
    public GameObject noneTips;
    /// <summary>
    /// Holds the rows in ascending Priority order; it stays null when Init returns early, and
    /// UpdateUI is only reached after it is filled.
    /// </summary>
    protected List<BenefitComparisonElement> elementList;
    /// <summary>
    /// Localization key, turned into text by Utils.XLAT in UpdateUI.
    /// </summary>
    protected string titleId;

    public override void Init()
    {
        base.Init();
        // If data is of another type, or the dictionary is null or empty, Init returns before
        // UpdateUI, so the title and rows are left as they are.
        var _tmpData = data as BenefitComparisonComponentData;
        if (null == _tmpData)
        {
            return;
        }

        var _tmpDic = _tmpData.comparisonDataDic;
        if (null == _tmpDic || _tmpDic.Count == 0)
        {
            return;
        }

        this.titleId = _tmpData.title;
        this.elementList = new List<BenefitComparisonElement>();
        // Only the dictionary values are kept, so the order of the rows comes entirely from the
        // sort below.
        foreach (var value in _tmpDic.Values)
        {
            this.elementList.Add(value);
        }

        // Sorts ascending by Priority, looking up each element's ID in DB_Properties. For example,
        // priorities 3 and 1 put the priority-1 row first. List.Sort is not stable, so elements
        // with equal priority may come out in any order.
        this.elementList.Sort((BenefitComparisonElement x, BenefitComparisonElement y) =>
        {
            var property1 = ConfigManager.inst.DB_Properties[x.ID];
            var property2 = ConfigManager.inst.DB_Properties[y.ID];
            return (property1.Priority).CompareTo(property2.Priority);

        });
        UpdateUI();
    }

    private void UpdateUI()
    {
        title.text = Utils.XLAT(titleId);
        // The self-empty check runs first, so if the helper reports both sides empty, the
        // self-empty layout wins.
        if (BenefitComparisonHelper.IsSelfBenefitEmpty(elementList))
        {
            UpdateUI_SelfEmpty();
            return;
        }
        else if (BenefitComparisonHelper.IsOtherBenefitEmpty(elementList))
        {
            UpdateUI_OtherEmpty();
            return;
        }

        // Both sides have data here, so the "none" tip is hidden.
        NGUITools.SetActive(noneTips, false);
        for (int i = 0, length = elementList.Count; i < length; i++)
        {
            var comparison = elementList[i];

            GameObject tmpElement = NGUITools.AddChild(container, element);
            NGUITools.SetActive(tmpElement, true);
            //获取常量数据
            var property = ConfigManager.inst.DB_Properties[comparison.ID];

            //拿到左边的item
            GameObject leftItem = tmpElement.transform.Find("SelfItem").gameObject;
            NGUITools.SetActive(leftItem, true);
            leftItem.transform.Find("Benefit").GetComponent<UILabel>().text = property.Name;
            // The flag is true only when the value differs from zero by more than float.Epsilon.
            // For example, 0 gives false and 0.5 gives true.
            leftItem.transform.Find("Value").GetComponent<UILabel>().text = property.ConvertToDisplayString(comparison.value1, (Mathf.Abs(comparison.value1) > float.Epsilon));
            
            //拿到右边的item
            GameObject rightItem = tmpElement.transform.Find("OtherItem").gameObject;
            NGUITools.SetActive(rightItem, true);
            rightItem.transform.Find("Benefit").GetComponent<UILabel>().text = property.Name;
            rightItem.transform.Find("Value").GetComponent<UILabel>().text = property.ConvertToDisplayString(comparison.value2, (Mathf.Abs(comparison.value2) > float.Epsilon));

            // Only the final row loses its divider "Line", so no trailing separator appears under
            // the list.
            if (i == length - 1)
            {
                NGUITools.SetActive(leftItem.transform.Find("Line").gameObject, false);
                NGUITools.SetActive(rightItem.transform.Find("Line").gameObject, false);
            }
        }

        // Runs after every row has been added, so the layout covers all of them.
        container.GetComponent<TableContainer>().ResetPosition();
    }

    /// <summary>
    /// Layout for an empty self side: it shows the "self" tip, hides each row's left column and
    /// fills only the right column from value2.
    /// </summary>
    private void UpdateUI_SelfEmpty()
    {
        NGUITools.SetActive(noneTips, true);
        NGUITools.SetActive(noneTips.transform.Find("self").gameObject, true);
        NGUITools.SetActive(noneTips.transform.Find("other").gameObject, false);


        for (int i = 0, length = elementList.Count; i < length; i++)
        {
            var comparison = elementList[i];

            GameObject tmpElement = NGUITools.AddChild(container, element);
            NGUITools.SetActive(tmpElement, true);
            //获取常量数据
            var property = ConfigManager.inst.DB_Properties[comparison.ID];

            //隐藏左边
            GameObject leftItem = tmpElement.transform.Find("SelfItem").gameObject;
            NGUITools.SetActive(leftItem, false);

            //拿到右边的item
            GameObject rightItem = tmpElement.transform.Find("OtherItem").gameObject;
            NGUITools.SetActive(rightItem, true);
            rightItem.transform.Find("Benefit").GetComponent<UILabel>().text = property.Name;
            rightItem.transform.Find("Value").GetComponent<UILabel>().text = property.ConvertToDisplayString(comparison.value2, (Mathf.Abs(comparison.value2) > float.Epsilon));

            if (i == length - 1)
            {
                NGUITools.SetActive(rightItem.transform.Find("Line").gameObject, false);
            }
        }

        container.GetComponent<TableContainer>().ResetPosition();
    }

    /// <summary>
    /// Mirror of the self-empty layout: it shows the "other" tip, hides each row's right column and
    /// fills only the left column from value1.
    /// </summary>
    private void UpdateUI_OtherEmpty()
    {
        NGUITools.SetActive(noneTips, true);
        NGUITools.SetActive(noneTips.transform.Find("self").gameObject, false);
        NGUITools.SetActive(noneTips.transform.Find("other").gameObject, true);


        for (int i = 0, length = elementList.Count; i < length; i++)
        {
            var comparison = elementList[i];

            GameObject tmpElement = NGUITools.AddChild(container, element);
            NGUITools.SetActive(tmpElement, true);
            //获取常量数据
            var property = ConfigManager.inst.DB_Properties[comparison.ID];

            //拿到左边的item
            GameObject leftItem = tmpElement.transform.Find("SelfItem").gameObject;
            NGUITools.SetActive(leftItem, true);
            leftItem.transform.Find("Benefit").GetComponent<UILabel>().text = property.Name;
            leftItem.transform.Find("Value").GetComponent<UILabel>().text = property.ConvertToDisplayString(comparison.value1, (Mathf.Abs(comparison.value1) > float.Epsilon));

            //隐藏右边
            GameObject rightItem = tmpElement.transform.Find("OtherItem").gameObject;
            NGUITools.SetActive(rightItem, false);

            if (i == length - 1)
            {
                NGUITools.SetActive(leftItem.transform.Find("Line").gameObject, false);
            }
        }

        container.GetComponent<TableContainer>().ResetPosition();
    }

}

//item 数据
public class BenefitComparisonComponentData : IComponentData
{
    /// <summary>
    /// The values become rows; the keys are never read by the component.
    /// </summary>
    public Dictionary<string, BenefitComparisonElement> comparisonDataDic;
    public string title;
    /// <summary>
    /// Stores the given dictionary reference and title key directly, without copying them.
    /// </summary>
    public BenefitComparisonComponentData(Dictionary<string, BenefitComparisonElement> dict, string title)
    {
        this.comparisonDataDic = dict;
        this.title = title;
    }
}
