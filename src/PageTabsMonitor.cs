/*
 * Keeps a row of tabs in step so that only one shows its selected object; each tab has normal,
 * selected and disabled objects. Clicks arrive through OnTabSelected and code selections through
 * SetCurrentTab. Both store the chosen mID in selection and can report it through onTabSelected.
 * ShowButton limits how many tabs are visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PageTabsMonitor : MonoBehaviour 
{
    [Serializable]
    public class TabButton
    {
        public int mID;
        public GameObject mNormal;
        public GameObject mSelected;
        public GameObject mDisabled;
    }

    public List<TabButton> mTabs = new List<TabButton>();

    public Action<int> onTabSelected;
    public int selection = -1;

    /// <summary>
    /// Works as an NGUI click handler: UIButton.current is the clicked button, matched against each
    /// tab's normal object. If nothing matches, every tab is left unselected, but selection keeps
    /// its old value and is still reported.
    /// </summary>
    public void OnTabSelected()
    {
        foreach (TabButton item in mTabs)
        {
            if (item.mSelected.activeSelf)
            {
                item.mSelected.SetActive(false);
                item.mNormal.SetActive(true);
            }
            if (UIButton.current.gameObject == item.mNormal)
            {
                item.mSelected.SetActive(true);
                item.mNormal.SetActive(false);
                selection = item.mID;
            }
        }

        if (onTabSelected != null)
        {
            onTabSelected(selection);
        }
    }

    /// <summary>
    /// Same as a click but chosen by ID; pass false to change the look without firing
    /// onTabSelected.
    /// </summary>
    public void SetCurrentTab(int tabID, bool bCallAction = true)
    {
        foreach (TabButton item in mTabs)
        {
            if (item.mSelected.activeSelf)
            {
                item.mSelected.SetActive(false);
                item.mNormal.SetActive(true);
            }
            if (tabID == item.mID)
            {
                item.mSelected.SetActive(true);
                item.mNormal.SetActive(false);
                selection = item.mID;
            }
        }

        if (bCallAction && onTabSelected != null)
        {
            onTabSelected(selection);
        }
    }

    public void ShowButton(int count)
    {
        HideAllButtons();

        for (int i = 0; i<count && i<mTabs.Count; i++)
        {
            mTabs[i].mNormal.SetActive(true);
            mTabs[i].mSelected.SetActive(false);
        }

        // Uses selection as an index into mTabs, which matches the stored mID only when each tab's
        // mID equals its position; otherwise selection is reset to -1.
        if(selection >= 0 && selection < count)
        {
            mTabs[selection].mNormal.SetActive(false);
            mTabs[selection].mSelected.SetActive(true);
        }
        else
        {
            selection = -1;
        }
    }

    public void HideAllButtons()
    {
        foreach (TabButton item in mTabs)
        {
            item.mSelected.SetActive(false);
            item.mNormal.SetActive(false);
        }
    }
}
