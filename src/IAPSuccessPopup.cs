/*
 * Shows the success mail for a purchase, listing the items bought and any gold as reward renders.
 * OnShow turns the mail's data table into IAPSuccessData through JSON, and UpdateUI rebuilds the
 * renders and refreshes the message. The attached reposition handlers chain the layout from the
 * rewards table out to the content table. Renders stay after the popup is hidden and are destroyed
 * at the start of the next show.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UI;

public class IAPSuccessPopup : BaseReportPopup
{
    public UITable rewardsTable;
    public UITable rewardsContentTable;
    public UITable contentTable;
    public UITable messageTable;
    public GameObject rewardRender;

    public UILabel messageLabel;

    private IAPSuccessData iapd;
    private List<RewardRender> rewardsrenders = new List<RewardRender>();

    /// <summary>
    /// Filled from the data table by JsonReader, so its field names must match the data keys.
    /// </summary>
    public class IAPSuccessData
    {
        public Dictionary<string, int> items = new Dictionary<string, int>();
        public int gold_number;
    }

    #region UI
    void UpdateUI()
    {
        UpdateReward();
        UpdateMessage();
    }

    void UpdateMessage()
    {
        messageLabel.text = maildata.GetBodyString();
    }

    /// <summary>
    /// Calls Clean first, so renders left from the previous show are destroyed before new ones are
    /// built.
    /// </summary>
    void UpdateReward()
    {
        Clean();
        rewardsContentTable.gameObject.SetActive(true);

        UpdateItems();
        UpdateGold();

        rewardsTable.repositionNow = true;
        contentTable.repositionNow = true;
    }

    void UpdateItems()
    {
        foreach (KeyValuePair<string, int> item in iapd.items)
        {
            GameObject itemObj = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
            itemObj.SetActive(true);

            RewardRender render = itemObj.GetComponent<RewardRender>();

            SystemMessage.ItemReward itemInfo = new SystemMessage.ItemReward();

            DB.DatabaseTools.UpdateData(item.Key, ref itemInfo.internalID);

            itemInfo.amount = item.Value;

            render.Feed(itemInfo);


            rewardsrenders.Add(render);
        }
    }

    /// <summary>
    /// A gold_number of 0 adds no render; any other value, including a negative one, gets one.
    /// </summary>
    void UpdateGold()
    {
        if (iapd.gold_number != 0)
        {
            GameObject goldRenderObj = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
            goldRenderObj.SetActive(true);

            RewardRender goldRender = goldRenderObj.GetComponent<RewardRender>();

            SystemMessage.GoldReward goldInfo = new SystemMessage.GoldReward();

            goldInfo.amount =  iapd.gold_number;

            goldRender.Feed(goldInfo);

            rewardsrenders.Add(goldRender);
        }
    }
    #endregion

    private void Clean() {
        foreach (RewardRender render in rewardsrenders) {
            GameObject.Destroy(render.gameObject);
        }
        rewardsrenders.Clear();
    }


    #region Eventhandlers
    virtual protected void AddEventHandlers()
    {
        rewardsTable.onReposition += HandleRewardsTableReposition;
        rewardsContentTable.onReposition += HandleRewardsContentTableReposition;

    }

    /// <summary>
    /// Only the rewards table's handlers are cleared here. The rewards content table handler
    /// removes itself once it fires.
    /// </summary>
    private void RemoveEventHandlers()
    {
        rewardsTable.onReposition = null;
    }
    #endregion

    #region Action
    protected void HandleBackBtnClick() {
        UIManager.inst.BackToPreDlg(null, null);
    }

    protected void HandleCloseBtnClick() {
        UIManager.inst.CloseDlg(null);
    }

    #endregion

    #region UI Event(s)

    /// <summary>
    /// Runs once per show, then lays out the content and message tables around the new rewards.
    /// </summary>
    protected void HandleRewardsTableReposition()
    {
        rewardsTable.onReposition -= HandleRewardsTableReposition;
        rewardsContentTable.repositionNow = true;
        messageTable.repositionNow = true;
    }

    protected void HandleRewardsContentTableReposition()
    {
        rewardsContentTable.onReposition -= HandleRewardsContentTableReposition;
        Utils.ExecuteAtTheEndOfFrame(RepositionContentTable);
    }

    void RepositionContentTable()
    {
        contentTable.repositionNow = true;
    }
    #endregion

    #region Overrides
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The data table goes through JSON so JsonReader can map it onto IAPSuccessData.
        var jsonString = Utils.Object2Json(param.hashtable["data"]);   

        iapd = JsonReader.Deserialize<IAPSuccessData>(jsonString);
        UpdateUI();
        // Handlers are attached after UpdateUI has set repositionNow, so they catch the layout
        // pass that follows.
        AddEventHandlers();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        RemoveEventHandlers();

        CancelInvoke();
    }
    #endregion
}
