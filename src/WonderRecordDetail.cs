/*
 * Loads the battle log of a wonder or tower and lists it in a table of WonderRecordItem rows,
 * newest first. SetData sends one request on its first call, choosing the endpoint and posted
 * fields by data type. The callback decodes and sorts the logs, appends rows, and resets the
 * scroll view in the next Update. Drag callbacks track an overscroll past the bottom.
 */
using Datas;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class WonderRecordDetail : MonoBehaviour
{
    public UILabel empty;
    public UIScrollView scrollView;
    public WonderRecordItem itemPrefab;

    public UITable container;

    /// <summary>
    /// Set by OnDragFinish when the content is pulled more than 200 units past its bottom bound,
    /// and consumed once in onStoppedMoving.
    /// </summary>
    bool shouldLoadMore = false;
    private StateUIBaseData _data;

    private bool isInit = false;
    /// <summary>
    /// Only the first call triggers a load; later calls just replace _data.
    /// </summary>
    public void SetData(StateUIBaseData data)
    {
        _data = data;

        if (!isInit)
        {
            isInit = true;
            LoadData();
        }
    }

    /// <summary>
    /// Towers use the tower log endpoint with their tower id, and all other types use the wonder
    /// log endpoint. Every request carries kingdom_id.
    /// </summary>
    private void LoadData()
    {
        string path = "wonder:loadWonderLog";
        Hashtable post = null;

        if (_data.Type == StateUIBaseData.DataType.Tower)
        {
            path = "wonder:loadWonderTowerLog";
            DB.WonderTowerData data = _data.Data as DB.WonderTowerData;
            post = Utils.Hash("tower_id", data.TOWER_ID);
        }

        // The wonder path builds no fields above, so a table is created here before kingdom_id is
        // added.
        if (post == null)
            post = new Hashtable();

        post.Add("kingdom_id",_data.WorldId); 

        RequestManager.inst.SendRequest(path, post, OnLoadDataCallBack, true);
    }

    void OnDestroy()
    {
        isDestroy = true;
    }

    void CreateFakeData()
    {
        List<RecodeUIData> datas = new List<RecodeUIData>();

        for (int i = 0; i < 10; i++)
        {
            RecodeUIData data = new RecodeUIData();
            data.Attacker = "[00ff00][lhh]dasdadattackedddr[-]";
            data.Defender = "[0000ff][dddlhh]defendeasdadadsr[-]";
            data.Name = "Test";
            data.Time = NetServerTime.inst.ServerTimestamp;
            data.Type = 3;
            datas.Add(data);
        }

        datas.Sort(Compare);
        UpdateUI(datas);
        AddEventHanlder();
    }

    bool isDestroy = false;
    /// <summary>
    /// A callback that arrives after OnDestroy is ignored. A result that is not an ArrayList shows
    /// the empty label and stops.
    /// </summary>
    void OnLoadDataCallBack(bool success, object result)
    {
        if(isDestroy)
        {
            return;
        }
        if (success)
        {
            List<RecodeUIData> datas = new List<RecodeUIData>();
            ArrayList logs = result as ArrayList;
            if(logs == null)
            {
                NGUITools.SetActive(empty.gameObject, true);
                return;
            }
            if (logs != null)
            {
                for(int i = 0;i < logs.Count;i++)
                {
                    RecodeUIData data = new RecodeUIData();
                    if(data.Decode(logs[i]))
                    {
                        // Avalon logs are flagged as wonder records, which is how the rows tell
                        // wonder entries apart.
                        if (_data.Type == StateUIBaseData.DataType.Avalon)
                        {
                            data.IsWonder = true;
                        }
                        datas.Add(data);
                    }
                }

                datas.Sort(Compare);

                UpdateUI(datas);
                AddEventHanlder();
            }
        }
    }

    /// <summary>
    /// Orders by Time from newest to oldest; for example, times 100, 300, 200 become 300, 200, 100.
    /// </summary>
    int Compare(RecodeUIData a, RecodeUIData b)
    {

        if (a.Time > b.Time)
        {
            return -1;
        }
        else if (a.Time < b.Time)
        {
            return 1;
        }

        return 0;
    }

    void UpdateUI(List<RecodeUIData> datas, bool isAppend = false)
    {
        int k = items.Count;
        // Rows are created only for entries past the current row count. For example, 3 existing
        // rows and 5 entries add rows for entries 3 and 4.
        for(int i = k; i < datas.Count; i++)
        {
            WonderRecordItem item = GetItem();
            item.SetData(datas[i]);
        }

        container.repositionNow = true;
        container.Reposition();
        needToScroll = true;
    }

    List<WonderRecordItem> items = new List<WonderRecordItem>();
    WonderRecordItem GetItem()
    {
        GameObject obj = NGUITools.AddChild(container.gameObject, itemPrefab.gameObject);

        obj.SetActive(true);
        WonderRecordItem item = obj.GetComponent<WonderRecordItem>();
        items.Add(item);

        return item;
    }

    /// <summary>
    /// Forgets the row list and unhooks the scroll callbacks. The row objects stay under the table.
    /// </summary>
    public void Clear()
    {
        items.Clear();
        RemoveEventHanlder();
    }
    void AddEventHanlder()
    {
        scrollView.onDragFinished -= OnDragFinish;
        scrollView.onStoppedMoving -= onStoppedMoving;
    }

    void RemoveEventHanlder()
    {
        scrollView.onDragFinished -= OnDragFinish;
        scrollView.onStoppedMoving -= onStoppedMoving;
    }
    /// <summary>
    /// CalculateConstrainOffset gives how far the content lies outside the panel, and axes the
    /// scroll view cannot move along are zeroed. A y offset below -200 marks a pull past the end.
    /// </summary>
    public void OnDragFinish()
    {
        Bounds b = scrollView.bounds;
        Vector3 co = scrollView.panel.CalculateConstrainOffset(b.min, b.max);

        if (!scrollView.canMoveHorizontally) co.x = 0f;
        if (!scrollView.canMoveVertically) co.y = 0f;

        if (co.y < -200f)
        {
            shouldLoadMore = true;
        }
    }

    /// <summary>
    /// After the scroll view stops, a pending pull is consumed once, and the content is then
    /// restricted back within bounds.
    /// </summary>
    void onStoppedMoving()
    {
        if (shouldLoadMore)
        {
            shouldLoadMore = false;
            GetMoreRecoders();
        }
        scrollView.RestrictWithinBounds(true);
    }

    void GetMoreRecoders()
    {

    }

    void OnGetMoreCallBack(bool success, object result)
    {
        if (success)
        {

        }
    }

    /// <summary>
    /// Set by UpdateUI and consumed in the next Update, so ResetPosition runs after the table
    /// reposition.
    /// </summary>
    bool needToScroll = false;
    void Update()
    {
        if(isDestroy)
        {
            return;
        }
        if (needToScroll)
        {
            needToScroll = false;
            scrollView.ResetPosition();
        }

        if (scrollView.isDragging)
        {
            Bounds b = scrollView.bounds;
            Vector3 co = scrollView.panel.CalculateConstrainOffset(b.min, b.max);

            if (!scrollView.canMoveHorizontally) co.x = 0f;
            if (!scrollView.canMoveVertically) co.y = 0f;

            if (co.y < -200f)
            {
            }
        }

    }

}
