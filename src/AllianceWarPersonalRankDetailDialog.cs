/*
 * Dialog that lists personal ranking rows for one ranking type. OnShow keeps the type from its
 * parameter, builds the item pool on the first show only and hides the template. It then asks
 * AllianceWarPersonalRankManager for the ranking, with UpdateUI as the reply. UpdateUI reads the
 * manager's RankDataList and MyRank rather than anything passed to it. It releases the previous
 * rows to the pool before drawing new ones.
 */
using UI;
using System.Collections.Generic;

public class AllianceWarPersonalRankDetailDialog : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public string type;
    }

	public UILabel labelMyRank;
	public AllianceWarPersonalRankDetailItem itemTemplate;
	public UIGrid gridItem;
    public UILabel labelEmpty;
    public UnityEngine.GameObject goContent;
    
    /// <summary>
    /// Kept from the last parameter. A show without a parameter of this type requests the
    /// previously used type.
    /// </summary>
    private string type;
	private GameObjectPool poolItem;
	private List<AllianceWarPersonalRankDetailItem> itemList = new List<AllianceWarPersonalRankDetailItem>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        AllianceWarPersonalRankDetailDialog.Parameter tmpParam = orgParam as AllianceWarPersonalRankDetailDialog.Parameter;
        if (tmpParam != null)
        {
            this.type = tmpParam.type;
        }

        if (poolItem == null)
        {
            poolItem = new GameObjectPool();
            poolItem.Initialize(itemTemplate.gameObject, gridItem.gameObject);
        }
        itemTemplate.gameObject.SetActive(false);

        AllianceWarPersonalRankManager.Instance.RequestRank(PlayerData.inst.uid, this.type, UpdateUI);
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        poolItem.Clear();
    }

    private void UpdateUI()
    {
        List<AllianceWarPersonalRankData> data = AllianceWarPersonalRankManager.Instance.RankDataList;

        // A null or empty list hides the content and shows the empty label instead. The old rows
        // stay as they are, because the release loop only runs when there is data.
        bool hasData = data != null && data.Count > 0;
        goContent.SetActive(hasData);
        labelEmpty.gameObject.SetActive(!hasData);

        if (hasData)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                poolItem.Release(itemList[i].gameObject);
            }
            itemList.Clear();

            for (int i = 0; i < data.Count; i++)
            {
                AllianceWarPersonalRankData itemData = data[i];
                AllianceWarPersonalRankDetailItem tmpItem = poolItem.AddChild(gridItem.gameObject).GetComponent<AllianceWarPersonalRankDetailItem>();
                tmpItem.SetData(itemData);
                // New items are added to itemList, so the release loop above can release them
                // on the next refresh.
                itemList.Add(tmpItem);
                tmpItem.gameObject.SetActive(true);
            }
            gridItem.Reposition();
            itemTemplate.gameObject.SetActive(false);

            // MyRank is shown plus one, so a zero-based 0 displays as 1.
            labelMyRank.text = Utils.XLAT("leader_board_rank") + (AllianceWarPersonalRankManager.Instance.MyRank + 1).ToString();
        }
        else
        {
            labelMyRank.text = Utils.XLAT("event_no_rankings_yet");
        }
    }
}
