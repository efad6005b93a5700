/*
 * Popup that lists an alliance's ceremony log history. A caller builds a Parameter, fills it with
 * Decode from a server ArrayList of hashtables, and opens the popup. OnOpen then shows either a
 * "no history" label or builds a wrap list over the entries. The wrap list reuses a small pool of
 * item objects and fills each one through OnInitializeItem with the matching LogData.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class CeremonyHistoryPopup : Popup
{
    public UILabel Title;
    public UILabel NoContent;
    public UIButton CloseBtn;
    public Transform root;
    public CeremonyHistoryItem ItemTemplate;
    private List<LogData> LogContentList;
    /// <summary>
    /// Upper bound on item objects created for the wrap list; entries beyond this count reuse
    /// pooled items.
    /// </summary>
    private readonly int maxCacheItemCount = 10;

    public struct LogData
    {
        public string action;
        public object[] parameters;
        public long time;

        /// <summary>
        /// Reads parameters[0], so it expects at least one parameter.
        /// </summary>
        public override string ToString()
        {
            return action + "|" + parameters[0] + "|" + time;
        }
    }

    public class Parameter : Popup.PopupParameter
    {
        public List<LogData> LogContentList;
        public Parameter()
        { }

        /// <summary>
        /// Each array element is read as a Hashtable with "action", "parameters" and "time" keys,
        /// and its parameters ArrayList is copied into an object array. A null array leaves
        /// LogContentList null, which OnOpen treats as empty.
        /// </summary>
        public void Decode(System.Collections.ArrayList logArray)
        {
            if (logArray != null)
            {
                LogContentList = new List<LogData>(logArray.Count);
                for (int i = 0; i < logArray.Count; i++)
                {
                    LogData data = new LogData();
                    object paramArray = null;
                    DatabaseTools.UpdateData(logArray[i] as System.Collections.Hashtable, "action", out data.action);
                    DatabaseTools.UpdateData(logArray[i] as System.Collections.Hashtable, "parameters", out paramArray);
                    DatabaseTools.UpdateData(logArray[i] as System.Collections.Hashtable, "time", out data.time);
                    data.parameters = (paramArray as System.Collections.ArrayList).ToArray();
                    LogContentList.Add(data);
                }
            }
        }
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        var parameter = orgParam as Parameter;

        // A null parameter, a null list or an empty list all lead to the "no history" message
        // instead of a list.
        if (parameter != null && parameter.LogContentList != null && parameter.LogContentList.Count > 0)
        {
            NoContent.gameObject.SetActive(false);
            LogContentList = parameter.LogContentList;
            UpdateWarpContent();
        }
        else
        {
            NoContent.text = ScriptLocalization.Get("log_no_history_yet_description", true);
            NoContent.gameObject.SetActive(true);
        }

        Title.text = ScriptLocalization.Get("alliance_hero_hall_ceremony_log_title", true);
        // Added here and removed in OnClose, so each open and close pair keeps exactly one click
        // handler.
        EventDelegate.Add(CloseBtn.onClick, OnCloseBtnPreesed);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        EventDelegate.Remove(CloseBtn.onClick, OnCloseBtnPreesed);
    }


    private void UpdateWarpContent()
    {
        // Creates min(10, Count) items; for example, 25 entries create 10 items and 3 entries
        // create 3.
        int totalItem = (maxCacheItemCount > LogContentList.Count ? LogContentList.Count : maxCacheItemCount);
        UIWrapContentEx warpContent = root.transform.GetComponent<UIWrapContentEx>();
        if (warpContent == null)
        {
            warpContent = root.gameObject.AddComponent<UIWrapContentEx>();
        }
        // The index range covers exactly Count positions ending at 0; for example, 5 entries give
        // -4 to 0.
        warpContent.minIndex = -LogContentList.Count + 1;
        warpContent.maxIndex = 0;
        warpContent.itemHeight = 150;
        warpContent.itemWidth = 1780;
        // The component stays disabled while the item objects are created under root, and is
        // enabled again once they all exist.
        warpContent.enabled = false;
        warpContent.onInitializeItem += OnInitializeItem;
        for (int i = 0; i < totalItem; ++i)
        {
            CreateItem(i);
        }
        warpContent.enabled = true;
    }

    void CreateItem(int index)
    {
        // The copy is activated because the template object itself is kept in the scene; parenting
        // with zero local position and unit scale lets the wrap component place it.
        CeremonyHistoryItem sqad_task_item = Instantiate<CeremonyHistoryItem>(ItemTemplate);
        sqad_task_item.gameObject.SetActive(true);
        sqad_task_item.transform.SetParent(root);
        sqad_task_item.transform.localPosition = Vector3.zero;
        sqad_task_item.transform.localScale = Vector3.one;
    }

    void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // Negative real indices are skipped, so LogContentList is only indexed from zero upward.
        if (realIndex < 0) return;

        // Renaming encodes both the pooled slot and the data index, which helps in locating the
        // object in the hierarchy.
        go.gameObject.name = "item_w:" + wrapIndex + "_r:" + realIndex;
        LogData data = LogContentList[realIndex];
        CeremonyHistoryItem item = go.GetComponent<CeremonyHistoryItem>();
        item.SetData(data);
    }

    void OnCloseBtnPreesed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
