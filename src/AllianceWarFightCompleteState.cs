/*
 * Panel for the finished phase of the alliance war. It shows the time left until the event closes,
 * a ranked table of groups from the history data, and a reward button whose caption depends on
 * whether the player created the alliance. The table is built on Show and, when Show fetched fresh
 * data, torn down and rebuilt after the reply; Hide tears it down. The countdown and captions are
 * redrawn every second through the base class.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceWarFightCompleteState : AllianceWarBaseState
{
    const string WAR_RANK = "alliance_warfare_match_over_subtitle";
    const string PERSONAL_AWARD_MAIL = "alliance_warfare_match_over_description";
    const string FINAL_SCORE = "alliance_warfare_match_ranking_status";
    const string DISTRIBUTE_AWARD = "alliance_warfare_assign_rewards_button";
    const string ALLIANCE_REWARD = "id_alliance_rewards";

    public GameObject itemPrefab;
    public UITable table;
    public UILabel groupingResult;
    public UILabel tipsStart;
    public UILabel distributeLabel;
    public UIButton distributeButton;
    public UIViewport viewport;

    private List<GroupItemRender> renderList = new List<GroupItemRender>();


    public void Start()
    {
        viewport.sourceCamera = UIManager.inst.ui2DCamera;
    }

    public override void Show(bool requestData)
    {
        base.Show(requestData);
        // Builds from the data already set. When requestData is true, the base class later calls
        // RefreshDataAfterReqeustCallback, which clears these rows and rebuilds them from the
        // reply.
        RefreshGroupingDatas();
    }

    public override void UpdateUI()
    {
        instruction.text = Utils.XLAT(INSTRUCTION);

        // Remaining time is the close time minus the current server time, e.g. 1000 - 400 = 600,
        // which is formatted into the status text. After the close time the difference goes
        // negative.
        long time = allianceWarData.CloseTime - NetServerTime.inst.ServerTimestamp;
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("0", Utils.FormatTime(time, true, true, true));
        state.text = I2.Loc.ScriptLocalization.GetWithPara("event_alliance_war_closing_status", param, true);

        groupingResult.text = Utils.XLAT(WAR_RANK);
        tipsStart.text = Utils.XLAT(PERSONAL_AWARD_MAIL);

        if (this.IsAllianceLeader())
        {
            distributeLabel.text = Utils.XLAT(DISTRIBUTE_AWARD);
        }
        else
        {
            distributeLabel.text = Utils.XLAT(ALLIANCE_REWARD);
        }

    }

    private bool IsAllianceLeader()
    {
        // The alliance creator counts as leader here. Only the caption changes; the button opens
        // the same popup for everyone.
        return PlayerData.inst.allianceData.creatorId == PlayerData.inst.uid;
    }


    private void RefreshGroupingDatas()
    {
        if (null != allianceWarData.HistoryGroupDataList)
        {
            for (int i = 0; i < allianceWarData.HistoryGroupDataList.Count; i++)
            {
                GameObject go = GameObject.Instantiate(itemPrefab);
                go.SetActive(true);
                go.transform.parent = table.transform;
                go.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
                go.transform.localPosition = Vector3.zero;
                GroupItemRender item = go.GetComponent<GroupItemRender>();
                // Ranks are 1-based, so the first entry in the history list is shown as rank 1.
                item.FeedData(allianceWarData.HistoryGroupDataList[i], i + 1, true);
                renderList.Add(item);
            }
        }
    }

    public override void RefreshDataAfterReqeustCallback()
    {
        ClearData();
        RefreshGroupingDatas();
    }

    private void ClearData()
    {
        for (int i = 0; i < renderList.Count; i++)
        {
            // Detaching and deactivating removes the row from the table at once, since Destroy
            // only takes effect later in the frame.
            renderList[i].gameObject.transform.parent = null;
            renderList[i].gameObject.SetActive(false);
            GameObject.Destroy(renderList[i].gameObject);
        }
        renderList.Clear();
    }

    public override void Hide()
    {
        base.Hide();
        ClearData();
    }


    public void OnDistributeBtnPressed()
    {
        var param = new AllianceRewardDistributionPopup.Parameter();
        // The popup gets the current peakedness battle round and is told the war is not running.
        param.roundData = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
        param.isWarRuning = false;
        UIManager.inst.OpenPopup("AllianceWar/AllianceRewardDistributionPopup", param);
    }
}
