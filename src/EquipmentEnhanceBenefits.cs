/*
 * Builds one benefit row per current-level benefit pair by cloning a template into a grid. Each
 * row is paired with the next level's pair at the same index. Dispose releases every row's icon.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipmentEnhanceBenefits : MonoBehaviour
{
    public UIGrid grid;
    public EquipmentEnhanceBenefitComponent template;

    private List<EquipmentEnhanceBenefitComponent> benefitsComponentList;

    public void Init(Benefits currentLevel, Benefits nextLevel)
    {
        // Old rows are removed first, so calling Init again replaces rather than appends.
        ClearGrid();

        List<Benefits.BenefitValuePair> BenefitsList = currentLevel.GetBenefitsPairs();

        benefitsComponentList = new List<EquipmentEnhanceBenefitComponent>();

        for (int i = 0; i < BenefitsList.Count; i++)
        {
            GameObject child = NGUITools.AddChild(grid.gameObject, template.gameObject);
            child.SetActive(true);

            EquipmentEnhanceBenefitComponent benefitComponent = child.GetComponent<EquipmentEnhanceBenefitComponent>();
            // The pair at index i of the next level must line up with index i of the current
            // level; a null nextLevel gives rows that show only the current value.
            benefitComponent.FeedData(new EquipmentEnhanceBenefitComponentData(BenefitsList[i], nextLevel != null ? nextLevel.GetBenefitsPairs()[i] : null));
            benefitsComponentList.Add(benefitComponent);
        }
        // The grid repositions the new children later.
        grid.repositionNow = true;
    }

    public void Dispose()
    {
        if (benefitsComponentList != null)
        {
            benefitsComponentList.ForEach(obj =>
            {
                obj.Dispose();
            });
        }
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
}
