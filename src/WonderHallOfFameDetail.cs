/*
 * Loads the king history of a wonder's world and lists it in a grid of WonderKingItem rows, with
 * the highest rank first. SetData stores the state data and sends one loadKingHistory request on
 * its first call only. The callback decodes each entry, sorts the entries, creates one row per
 * entry and marks the top row as the current king when that world's wonder has a king. The grid
 * repositions at once, and the scroll view is reset in the next Update.
 */
using Datas;
using DB;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WonderHallOfFameDetail : MonoBehaviour
{
    public WonderKingItem itemPrefab;
    public UIGrid grid;

    public UIScrollView scrollView;

    /// <summary>
    /// After the first SetData, later calls only replace this value; the history is not reloaded.
    /// </summary>
    private StateUIBaseData _data;

    private bool isInit = false;
    public GameObject empty;
    private long world_id;

    public void SetData(StateUIBaseData data)
    {
        _data = data;

        if(!isInit)
        {
            isInit = true;
            LoadData();
        }

    }

    private void LoadData()
    {
        string path = "wonder:loadKingHistory";
        Hashtable post = null;

        // Every type other than Avalon is read as WonderTowerData, and Avalon as WonderData. Both
        // send the world id and keep it for the current-king check.
        if (_data.Type != StateUIBaseData.DataType.Avalon)
        {
            WonderTowerData data = _data.Data as WonderTowerData;
            post = Utils.Hash("target_world_id", data.WORLD_ID);
            world_id = data.WORLD_ID;
        }
        else
        {
            WonderData data = _data.Data as WonderData;
            post = Utils.Hash("target_world_id", data.WORLD_ID);
            world_id = data.WORLD_ID;
        }

        RequestManager.inst.SendRequest(path, post, OnLoadDataCallBack, true);
    }

    void CreateFakeData()
    {
        List<WonderKingUIData> datas = new List<WonderKingUIData>();

        for (int i = 0; i < 10; i++)
        {
            WonderKingUIData data = new WonderKingUIData();
            data.Portrait = 1;
            data.Rank = 1 + i;
            data.UserName = "TestUserName " + (i + 1);
            data.Time = NetServerTime.inst.ServerTimestamp;
            datas.Add(data);
        }

        datas.Sort(CompareData);
        items.Clear();
        for (int i = 0; i < datas.Count; i++)
        {
            WonderKingItem item = GetItem();
            item.SetData(datas[i]);
        }
        grid.repositionNow = true;
        grid.Reposition();

        needToScroll = true;
    }

    bool isDestroy = false;
    void OnDestroy()
    {
        isDestroy = true;
    }
    /// <summary>
    /// The request can complete after this object is destroyed, and the flag set in OnDestroy makes
    /// that late callback do nothing.
    /// </summary>
    void OnLoadDataCallBack(bool success, object result)
    {
        if(isDestroy)
        {
            return;
        }
        if (success)
        {
            // The result maps timestamp keys to encoded king entries. A result that is not a
            // Hashtable shows the empty marker and stops.
            Hashtable kings = result as Hashtable;
            if(kings == null)
            {
                NGUITools.SetActive(empty.gameObject, true);
                return;
            }
            List<WonderKingUIData> list = new List<WonderKingUIData>();
            // Entries that fail to decode are skipped. A key that does not parse as a number
            // leaves the time at 0.
            foreach (var item in kings.Keys)
            {
                string key = item.ToString();
                object value = kings[item];
                WonderKingUIData data = new WonderKingUIData();
                if (data.Decode(value))
                {
                    long time = 0;
                    long.TryParse(key, out time);
                    data.Time = time;
                    list.Add(data);
                }
            }

            // CompareData orders by Rank from highest to lowest; for example, ranks 1, 3, 2 become
            // 3, 2, 1.
            list.Sort(CompareData);
            items.Clear();

            // Only the first row after sorting can be marked, and only when this world's wonder
            // has a KING_UID above 0.
            WonderData wonderData = DBManager.inst.DB_Wonder.Get(world_id);
            bool isCurrentKing = false;
            if(wonderData != null)
            {
                isCurrentKing = wonderData.KING_UID > 0;
            }

            for (int i = 0; i < list.Count; i++)
            {
                WonderKingItem item = GetItem();
                if (i == 0 && isCurrentKing)
                    list[i].IsCurrentKing = true;
                item.SetData(list[i]);
            }

            grid.repositionNow = true;
            grid.Reposition();

            needToScroll = true;
        }

    }

    /// <summary>
    /// Returning -1 when a has the higher rank puts higher ranks first, and equal ranks compare as
    /// 0.
    /// </summary>
    int CompareData(WonderKingUIData a, WonderKingUIData b)
    {

        if (a.Rank > b.Rank)
        {
            return -1;
        }
        else if (a.Rank < b.Rank)
        {
            return 1;
        }

        return 0;
    }


    List<WonderKingItem> items = new List<WonderKingItem>();
    /// <summary>
    /// Releases each row's texture and then forgets the rows. The row objects stay under the grid.
    /// </summary>
    public void Clear()
    {
        for (int i = 0;i < items.Count;i++)
        {
            items[i].Clear();
        }
        items.Clear();
    }

    WonderKingItem GetItem()
    {
        GameObject obj = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);

        obj.SetActive(true);
        WonderKingItem item = obj.GetComponent<WonderKingItem>();
        items.Add(item);

        return item;
    }

    /// <summary>
    /// Set after the grid is filled and consumed in the next Update, so ResetPosition runs once,
    /// after the layout change.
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
    }
}
