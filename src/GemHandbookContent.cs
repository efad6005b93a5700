/*
 * Builds a handbook table of gem categories for one slot type. Show stores the slot type and
 * rebuilds. Gems whose config has a handbook id are kept, and for each handbook sort entry a group
 * render is cloned and filled with the gems whose handbook record points to that entry, ordered by
 * handbook priority. Group renders report clicks through OnItemSelected, and the handler clears
 * the other highlights across all groups. Hide and each rebuild unsubscribe and destroy the
 * groups.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GemHandbookContent : MonoBehaviour
{
    public UIScrollView scrollView;
    public UITable table;
    public GameObject groupTemplete;
    GemConstant.SlotType slotType;
    List<ConfigEquipmentGemInfo> dataList;
    List<EquipmentGemHandbookSortInfo> gemHandbookSortInfoList;
    List<ConfigEquipmentGemInfo> gemHandbookDataList = new List<ConfigEquipmentGemInfo>();
    List<GemCategoryGroupRender> groupRenderList = new List<GemCategoryGroupRender>();

    void UpdateUI()
    {
        // Old groups and data are torn down before rebuilding. gemHandbookDataList is a field kept
        // across calls, so without this, repeated Show calls would stack groups and add gems
        // twice.
        ClearTable();
        ClearData();
        dataList = ConfigManager.inst.DB_EquipmentGem.GetDatasBySlotType(slotType);
        for (int i=0;i<dataList.Count;i++)
        {
            // A handbook id of 0 marks a gem with no handbook entry, so that gem is left out.
            if(dataList[i].handbookId != 0L)
            {
                gemHandbookDataList.Add(dataList[i]);
            }
        }
        gemHandbookSortInfoList = ConfigManager.inst.DB_GemHandbookSort.GetDatas(slotType);
        for (int i=0;i<gemHandbookSortInfoList.Count;i++)
        {
            var go = NGUITools.AddChild(table.gameObject, groupTemplete.gameObject);
            var groupRender = go.GetComponent<GemCategoryGroupRender>();
            NGUITools.SetActive(go, true);
            groupRender.OnItemSelected += HandleOnItemSelected;
            groupRenderList.Add(groupRender);
            List<ConfigEquipmentGemInfo> singleGroupList = new List<ConfigEquipmentGemInfo>();
            // Each group scans the whole filtered list, so building costs (groups × gems) handbook
            // lookups.
            for(int j=0;j<gemHandbookDataList.Count;j++)
            {
                var handBookInfo = ConfigManager.inst.DB_GemHandbook.Get(gemHandbookDataList[j].handbookId);
                if (null != handBookInfo)
                {
                    long sortId = 0;
                    // The handbook record's sortId goes through DatabaseTools.UpdateData into a
                    // long before it is compared with the sort entry's internalId. A gem whose
                    // handbook record is missing joins no group.
                    DB.DatabaseTools.UpdateData(handBookInfo.sortId, ref sortId);
                    if (sortId == gemHandbookSortInfoList[i].internalId)
                    {
                        singleGroupList.Add(gemHandbookDataList[j]);
                    }
                }
            }
            singleGroupList.Sort(Compare);
            var parameter = new GemCategoryGroupRender.Parameter();
            parameter.groupName = gemHandbookSortInfoList[i].LocName;
            parameter.dataList = singleGroupList;
            groupRender.FeedData(parameter);
        }
        // Once all groups exist, the first group picks its first item as the default selection.
        groupRenderList[0].SetFirstAsDefault();
        table.Reposition();
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Deselection compares config IDs, not references, so the clicked component, and any other
    /// with the same ID, keeps its state.
    /// </summary>
    private void HandleOnItemSelected(GemHandbookComponent obj)
    {
        for (int i = 0; i < groupRenderList.Count; i++)
        {
            var compList = groupRenderList[i].GetCompnents();
            for (int j = 0; j < compList.Count; j++)
            {
                if (obj.gemConfigInfo.ID != compList[j].gemConfigInfo.ID)
                {
                    compList[j].Select = false;
                }
            }
        }
    }

    public void Show(GemConstant.SlotType slotType)
    {
        gameObject.SetActive(true);
        this.slotType = slotType;
        UpdateUI();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        ClearData();
    }

    void ClearTable()
    {
        UIUtils.ClearTable(table);
    }

    /// <summary>
    /// Each list is null-checked, so this can run before the first Show. Groups are unsubscribed,
    /// hidden and detached from the table before Destroy, so they leave the table at once even
    /// though Unity finishes destroying them at the end of the frame.
    /// </summary>
    void ClearData()
    {
        if (null != dataList)
        {
            dataList.Clear();
            dataList = null;
        }
        if (null != gemHandbookDataList)
        {
            gemHandbookDataList.Clear();
        }
        if (null != gemHandbookSortInfoList)
        {
            gemHandbookSortInfoList.Clear();
            gemHandbookSortInfoList = null;
        }
        if (groupRenderList.Count > 0)
        {
            for (int i = 0; i < groupRenderList.Count; i++)
            {
                groupRenderList[i].ClearData();
                groupRenderList[i].OnItemSelected -= HandleOnItemSelected;
                groupRenderList[i].gameObject.SetActive(false);
                groupRenderList[i].gameObject.transform.parent = null;
                UnityEngine.GameObject.Destroy(groupRenderList[i].gameObject);
            }
            groupRenderList.Clear();
        }
    }

    /// <summary>
    /// Orders gems by handbook priority ascending, using the sign of the difference. For example,
    /// priorities 5 and 2 give 1, so the priority 2 gem comes first. A missing record passes a
    /// message with its id to D.error.
    /// </summary>
    private int Compare(ConfigEquipmentGemInfo a, ConfigEquipmentGemInfo b)
    {
        var configA = ConfigManager.inst.DB_GemHandbook.Get(a.handbookId);
        if(null == configA)
        {
            D.error(string.Format("Can't get EquipmentGemHandbookInfo with id: {0}", a.handbookId));
        }
        var configB = ConfigManager.inst.DB_GemHandbook.Get(b.handbookId);
        if(null == configB)
        {
            D.error(string.Format("Can't get EquipmentGemHandbookInfo with id: {0}", b.handbookId));
        }
        return Math.Sign(configA.priority - configB.priority);
    }
}
