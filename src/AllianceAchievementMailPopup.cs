/*
 * Displays an alliance achievement mail. OnShow reads prestige and sacrifice crystal amounts from
 * the mail's "rewards" table into allianceAwards, and UpdateUI then sets the body text and clones
 * one reward render per entry into allianceRewardsTable. Each table's onReposition handler runs
 * once and asks for one more layout; the outer table's request waits until the end of the frame.
 * OnHide destroys the clones, drops the handlers and stops the repeating receive-time update that
 * UpdateUI starts.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UI;

public class AllianceAchievementMailPopup : BaseReportPopup
{
    public UITable allianceRewardsTable;
    public UITable contentTable;
    public UITable outerTable;
    public UILabel receiveTimeLabel;
    public UIButton achievementCelebrationBtn;
    public UILabel btnLabel;
    public UILabel messageLabel;

    public GameObject allianceRewardRender;
    public UILabel allianceTitle;

    private long prestige;
    private long sacrificeCrystal;

    /// <summary>
    /// Holds every render cloned by UpdateAllianceReward so that Clean can destroy them; otherwise
    /// a second show would add new clones next to the old ones.
    /// </summary>
    private List<NoneItemRewardRender> allianceRenders = new List<NoneItemRewardRender>();
    private Dictionary<ValhallaRewardType, long> allianceAwards = new Dictionary<ValhallaRewardType, long>();


    private void UpdateUI()
    {
        UpdateMessage();
        UpdateAllianceReward();

        outerTable.repositionNow = true;
        // Calls UpdateReceiveTime by name, first after 2 seconds and then every second, until
        // CancelInvoke runs in OnHide.
        InvokeRepeating("UpdateReceiveTime", 2f, 1f);
    }

    private void UpdateMessage()
    {
        messageLabel.text = maildata.GetBodyString();
        btnLabel.text = Utils.XLAT("alliance_hero_hall_accomplishments_name");
    }

    private void UpdateAllianceReward()
    {
        allianceTitle.text = Utils.XLAT("id_alliance_rewards");

        foreach (var reward in allianceAwards)
        {
            GameObject go = GameObject.Instantiate(allianceRewardRender);
            go.transform.parent = allianceRewardsTable.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            NoneItemRewardRender render = go.GetComponent<NoneItemRewardRender>();
            render.FeedData(reward.Value, reward.Key);
            allianceRenders.Add(render);
        }

        allianceRewardsTable.Reposition();
    }

    private void Clean()
    {
        for (int i = 0; i< allianceRenders.Count; ++i)
        {
            // Each clone is detached first because Destroy only takes effect at the end of the
            // frame, and a table layout in between would still count it.
            allianceRenders[i].transform.parent = null;
            allianceRenders[i].gameObject.SetActive(false);
            GameObject.Destroy(allianceRenders[i].gameObject);
        }
        allianceRenders.Clear();
    }

    protected virtual void AddEventHandlers()
    {
        // Both handlers unsubscribe themselves on their first call, so each subscription here
        // produces exactly one follow-up layout.
        allianceRewardsTable.onReposition += HandleAllianceRewardsTableReposition;
        outerTable.onReposition += HandleRewardsContentTableReposition;
    }
    
    private void RemoveEventHandlers()
    {
        allianceRewardsTable.onReposition = null;
        outerTable.onReposition = null;
    }
    
    protected void HandleAllianceRewardsTableReposition()
    {
        // Unsubscribing before setting repositionNow keeps the requested layout from calling this
        // handler again, which would otherwise repeat after every layout.
        allianceRewardsTable.onReposition -= HandleAllianceRewardsTableReposition;
        allianceRewardsTable.repositionNow = true;
    }
    
    protected void HandleBackBtnClick()
    {
        UIManager.inst.BackToPreDlg();
    }
    
    protected void HandleCloseBtnClick()
    {
        UIManager.inst.CloseDlg();
    }

    public void OnAchievementBtnClicked()
    {
        if (ValhallaPayload.Instance.CanOpenValhalla())
        {
            UIManager.inst.CloseAllPopup();
            ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaAchievementDlg");
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_not_there"));
        }
    }

    protected void HandleRewardsContentTableReposition()
    {
        outerTable.onReposition -= HandleRewardsContentTableReposition;
        // Waits until the end of the frame so that the outer table lays out again only after the
        // nested tables have taken their new sizes.
        Utils.ExecuteAtTheEndOfFrame(RepositionContentTable);
    }

    private void RepositionContentTable()
    {
        outerTable.repositionNow = true;
    }

    protected void HandleContactBtnClick()
    {
        Utils.PopUpCommingSoon();
    }

    /// <summary>
    /// Set by key, so a second OnShow overwrites the values of the existing keys instead of adding
    /// them again, which Dictionary.Add would reject.
    /// </summary>
    void InitAllianceRewards()
    {
        allianceAwards[ValhallaRewardType.Prestige] = prestige;
        allianceAwards[ValhallaRewardType.Crystal] = sacrificeCrystal;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Reads from the base class's param, not from orgParam. A missing "data" table returns
        // before any UI is built or any handler is added.
        Hashtable data = param.hashtable["data"] as Hashtable;
        if (data == null)
        {
            return;
        }

        if (data.ContainsKey("rewards") && data["rewards"] != null)
        {
            Hashtable externalData = data["rewards"] as Hashtable;
            // Without a "rewards" table, prestige and sacrificeCrystal keep their earlier values,
            // which are 0 on a first show.
            DB.DatabaseTools.UpdateData(externalData, "prestige", ref prestige);
            DB.DatabaseTools.UpdateData(externalData, "sacrifice_crystal", ref sacrificeCrystal); 
        }
        
        // Must run before UpdateUI, because UpdateAllianceReward builds its renders from
        // allianceAwards.
        InitAllianceRewards();
        UpdateUI();  
        AddEventHandlers();
    }
    
    /// <summary>
    /// Clean destroys the renders that UpdateAllianceReward created.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clean();
        RemoveEventHandlers();
        CancelInvoke();
    }
}
