/*
 * Dialog listing the leader of each alliance war personal ranking. On show it asks the rank
 * manager for the leaders. When the reply arrives, it fills a grid from a pool of item copies.
 * Clicking an item opens the detail dialog for that ranking type.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;


public class AllianceWarPersonalRankLeaderDialog : Dialog
{
    public AllianceWarPersonalRankLeaderItem itemTemplate;
    public UIGrid gridItem;

    private GameObjectPool poolItem;
    private List<AllianceWarPersonalRankLeaderItem> itemList = new List<AllianceWarPersonalRankLeaderItem>();

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // The pool is created on the first show and reused, so later openings only clear and
        // refill it.
        if (poolItem == null)
        {
            poolItem = new GameObjectPool();
            poolItem.Initialize(itemTemplate.gameObject, gridItem.gameObject);
        }

        itemTemplate.gameObject.SetActive(false);

        // UpdateUI runs only if the request succeeds; a failure leaves the grid as it was.
        AllianceWarPersonalRankManager.Instance.RequestRankBoard(UpdateUI);
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        poolItem.Clear();
    }

    private void UpdateUI()
    {
        // Items from an earlier fill go back to the pool before new ones are taken, so repeated
        // replies don't stack rows.
        for (int i = 0; i < itemList.Count; ++i)
        {
            poolItem.Release(itemList[i].gameObject);
        }
        itemList.Clear();

        // Rows always appear in this order: score, single kill, revived, kill. A type the server
        // did not send is skipped.
        AddItem(AllianceWarPersonalRankManager.TYPE_SCORE);
        AddItem(AllianceWarPersonalRankManager.TYPE_SINGLE_KILL);
        AddItem(AllianceWarPersonalRankManager.TYPE_REVIVED);
        AddItem(AllianceWarPersonalRankManager.TYPE_KILL);

        gridItem.Reposition();

        // The template is kept inactive after the fill so it never shows as a row.
        itemTemplate.gameObject.SetActive(false);
    }

    private void AddItem(string type)
    {
        Dictionary<string, AllianceWarPersonalRankData> dic = AllianceWarPersonalRankManager.Instance.LeaderDataDic;
        if (dic.ContainsKey(type))
        {
            AllianceWarPersonalRankData data = dic[type];

            AllianceWarPersonalRankLeaderItem item = poolItem.AddChild(gridItem.gameObject).GetComponent<AllianceWarPersonalRankLeaderItem>();
            item.SetData(data);
            item.gameObject.SetActive(true);
            itemList.Add(item);

            UIEventListener.Get(item.gameObject).onClick = OnItemClick;
        }
    }

    private void OnItemClick(GameObject go)
    {
        string type = go.GetComponent<AllianceWarPersonalRankLeaderItem>().Data.type;

        UIManager.inst.OpenDlg("PeakednessBattle/AllianceWarPersonalRankDetailDialog", new AllianceWarPersonalRankDetailDialog.Parameter() { type = type }, true, true, true);
    }
}
