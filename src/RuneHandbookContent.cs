/*
 * Shows, for one slot type, the gems at max level that have a type and a handbook entry, as a grid
 * of icons ordered by handbook priority, with a detail render for the selected gem. Show runs
 * InitData to rebuild the filtered list, then UpdateUI to clone one icon per gem and select the
 * first. Each click goes to OnSelectedHandler, which moves the highlight and refreshes the detail
 * render. Hide and each InitData destroy the icons and empty the lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class RuneHandbookContent : MonoBehaviour
{
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject gemTemplete;
    public GemDetailedInfoRender gemDetailedInfoRender;
    GemConstant.SlotType slotType;
    List<ConfigEquipmentGemInfo> fullLevelDataList = new List<ConfigEquipmentGemInfo>();
    List<ConfigEquipmentGemInfo> initDataList;
    List<GemHandbookComponent> componentList = new List<GemHandbookComponent>();
    GemHandbookComponent current;

    public void Show(GemConstant.SlotType slotType)
    {
        gameObject.SetActive(true);
        this.slotType = slotType;
        InitData();
        UpdateUI();
    }

    void InitData()
    {
        // Clearing first matters because fullLevelDataList and componentList are fields kept
        // across Show calls and would otherwise grow.
        ClearData();
        initDataList = ConfigManager.inst.DB_EquipmentGem.GetDatasBySlotType(slotType);
        for (int i = 0; i < initDataList.Count; i++)
        {
            var gemId = initDataList[i].internalId;
            // A gem is listed only when all three conditions hold: it is at max level, its gemType
            // is not none, and its handbook id is nonzero.
            if(GemManager.Instance.IsGemMaxLevel(gemId) &&
                initDataList[i].gemType != (int)GemConstant.GemType.none &&
                initDataList[i].handbookId != 0L)
            {
                fullLevelDataList.Add(initDataList[i]);
            }
        }
        fullLevelDataList.Sort(Compare);
    }

    void UpdateUI()
    {
        for (int i = 0; i < fullLevelDataList.Count; i++)
        {
            var go = NGUITools.AddChild(grid.gameObject, gemTemplete.gameObject);
            NGUITools.SetActive(go, true);
            var component = go.GetComponent<GemHandbookComponent>();
            // Handlers are added with += here and removed with -= in ClearData before the object
            // is destroyed.
            component.OnSelectedHandler += OnSelectedHandler;
            component.FeedData(fullLevelDataList[i]);
            componentList.Add(component);
        }
        // When no gem qualifies there is nothing to select. Setting current before
        // the call makes the handler take the same-item branch and just mark it selected.
        if (componentList.Count == 0)
        {
            current = null;
            gemDetailedInfoRender.gameObject.SetActive(false);
            return;
        }
        current = componentList[0];
        OnSelectedHandler(current);
    }

    void OnSelectedHandler(GemHandbookComponent selected)
    {

        // Relies on current already being set, which UpdateUI does before the first call. A click
        // on a different gem moves the highlight, while a click on the same gem just marks it
        // again. In both cases the detail render is shown and refilled.
        if (current.gemConfigInfo.ID != selected.gemConfigInfo.ID)
        {
            current.Select = false;
            current = selected;
            current.Select = true;
        }
        else
        {
            current.Select = true;
        }
        gemDetailedInfoRender.gameObject.SetActive(true);
        gemDetailedInfoRender.Show(current);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        ClearData();
    }
    /// <summary>
    /// Orders gems by handbook priority ascending, using the sign of the difference. For example,
    /// priorities 1 and 4 give -1, so the priority 1 gem comes first. A missing handbook record
    /// passes a message with its id to D.error.
    /// </summary>
    private int Compare(ConfigEquipmentGemInfo a, ConfigEquipmentGemInfo b)
    {
        var configA = ConfigManager.inst.DB_GemHandbook.Get(a.handbookId);
        if (null == configA)
        {
            D.error(string.Format("Can't get EquipmentGemHandbookInfo with id: {0}", a.handbookId));
        }
        var configB = ConfigManager.inst.DB_GemHandbook.Get(b.handbookId);
        if (null == configB)
        {
            D.error(string.Format("Can't get EquipmentGemHandbookInfo with id: {0}", b.handbookId));
        }
        return Math.Sign(configA.priority - configB.priority);
    }

    void ClearData()
    {
        for (int i = 0; i < componentList.Count; i++)
        {
            componentList[i].OnSelectedHandler -= OnSelectedHandler;
            componentList[i].gameObject.SetActive(false);
            // Each icon is unsubscribed, hidden and detached before Destroy, so the grid stops
            // counting it at once, even though Destroy completes at the end of the frame.
            componentList[i].gameObject.transform.parent = null;
            UnityEngine.GameObject.Destroy(componentList[i].gameObject);
        }
        componentList.Clear();
        for (int i = 0; i < fullLevelDataList.Count; i++)
        {
            fullLevelDataList.Clear();
        }
        if(null != initDataList)
        {
            initDataList.Clear();
            initDataList = null;
        }
    }
}
