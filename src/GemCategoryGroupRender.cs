/*
 * Shows one category of gems in the handbook. FeedData replaces the group's name and builds one
 * GemHandbookComponent per config entry from a template into the grid. Selecting a cell moves the
 * highlight to it, shows its details in the shared detail panel and raises OnItemSelected.
 * SetFirstAsDefault selects the first cell the same way. The current selection and the cell list
 * persist between calls, and ClearData destroys the cells and unhooks their handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using System;
using DB;

public class GemCategoryGroupRender : MonoBehaviour
{
    public UILabel groupName;
    public UIGrid grid;
    public GameObject iconTemplete;
    public GemDetailedInfoRender detailedInfoRender;

    private List<ConfigEquipmentGemInfo> dataList;
    public event Action<GemHandbookComponent> OnItemSelected;
    private GemHandbookComponent current;
    List<GemHandbookComponent> componentList = new List<GemHandbookComponent>();

    /// <summary>
    /// Feeds the data.
    /// </summary>
    /// <param name="param">Parameter.</param>
    public void FeedData(Parameter param)
    {
        if (null != param)
        {
            ClearData();
            ClearGrid();
            // The list is kept by reference, and ClearData later empties it, so the caller's list
            // is emptied by the next FeedData or ClearData.
            dataList = param.dataList;
            groupName.text = param.groupName;
            UpdateUI();
        }
        else
        {
            D.error("Parameter can not be null !");
        }
    }

    private void UpdateUI()
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            GameObject icon = NGUITools.AddChild(grid.gameObject, iconTemplete.gameObject);
            GemHandbookComponent itemComponent = icon.GetComponent<GemHandbookComponent>();
            // Each new cell gets one subscription; ClearData removes it before destroying the
            // cell.
            itemComponent.OnSelectedHandler += OnSelectedHandler;
            componentList.Add(itemComponent);
            NGUITools.SetActive(icon, true);
            itemComponent.FeedData(dataList[i]);
        }
        // repositionNow asks the NGUI grid to lay out on its next update rather than at once.
        grid.repositionNow = true;
        // The detail panel is hidden only while nothing has been selected. After a first selection
        // it stays visible across refills, since nothing here resets current.
        if (null == current)
        {
            detailedInfoRender.gameObject.SetActive(false);
        }
    }

    public void SetFirstAsDefault()
    {
        if (componentList.Count > 0)
        {
            current = componentList[0];
            // current is set first, so the handler treats this cell as already current and only
            // turns its highlight on. It still shows the details and fires OnItemSelected. With no
            // cells nothing happens.
            OnSelectedHandler(current);
        }
    }

    public List<GemHandbookComponent> GetCompnents()
    {
        // Returns a copy, so callers can change the list without affecting componentList.
        List<GemHandbookComponent> list = new List<GemHandbookComponent>();

        for (int i = 0; i < componentList.Count; i++ )
        {
            list.Add(componentList[i]);
        }
        return list;
    }

    private void OnSelectedHandler(GemHandbookComponent selected)
    {
        if (null == current)
        {
            current = selected;
            current.Select = true;
        }
        else if (current.gemConfigInfo.ID != selected.gemConfigInfo.ID)
        {
            current.Select = false;
            current = selected;
            current.Select = true;
        }
        else
        {
            current.Select = true;
        }
        detailedInfoRender.gameObject.SetActive(true);
        detailedInfoRender.Show(current);

        if (OnItemSelected != null)
        {
            OnItemSelected(current);
        }
    }

    /// <summary>
    /// Clears the data.
    /// </summary>
    public void ClearData()
    {
        if (dataList != null)
        {
            dataList.Clear();
            dataList = null;
        }
        if (componentList.Count > 0)
        {
            for (int i = 0; i < componentList.Count;i++ )
            {
                // Deactivated and detached first because Destroy takes effect only at the end of
                // the frame, so the grid doesn't lay these cells out in the meantime.
                componentList[i].gameObject.SetActive(false);
                componentList[i].gameObject.transform.parent = null;
                componentList[i].OnSelectedHandler -= OnSelectedHandler;
                GameObject.Destroy(componentList[i].gameObject);
            }
            componentList.Clear();
        }    
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }

    /// <summary>
    /// The parameter.
    /// </summary>
    public class Parameter
    {
        public string groupName;
        public List<ConfigEquipmentGemInfo> dataList;
    }
}
