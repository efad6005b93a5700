/*
 * One category tab among sibling tabs that share a parent. SetData stores the category, sets both
 * labels, and starts the "all" tab selected. Clicking a tab that is not selected clears every
 * sibling, selects this tab and reports its category. Clicking the selected tab does nothing.
 */
using System;
using UnityEngine;

public class MerlinTrialsExchangeCatalog : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelSelected;
    [SerializeField]
    private UILabel _labelUnselected;

    private string _category;
    private bool _selected;

    public Action<string> OnCategoryClicked;

    public void SetData(string category)
    {
        _category = category;
        ResetCategory(_category == "all");

        UpdateUI();
    }

    public void ResetCategory(bool showSelected = false)
    {
        _selected = showSelected;
        // Selection is shown by toggling the parent object of the selected label.
        NGUITools.SetActive(_labelSelected.transform.parent.gameObject, showSelected);
    }

    public void OnCategoryClick()
    {
        if (_selected)
        {
            return;
        }
        ResetAllCategory();
        ResetCategory(true);
        if (OnCategoryClicked != null)
        {
            OnCategoryClicked(_category);
        }
    }

    private void ResetAllCategory()
    {
        // Finds every tab under the same parent, this one included, and deselects each of them.
        var components = transform.parent.GetComponentsInChildren<MerlinTrialsExchangeCatalog>();
        if (components != null)
        {
            foreach (var child in components)
            {
                child.ResetCategory();
            }
        }
    }

    private void UpdateUI()
    {
        var content = MerlinTrialsPayload.Instance.GetCategoryContent(_category);
        _labelUnselected.text = content;
        _labelSelected.text = content;
    }
}
