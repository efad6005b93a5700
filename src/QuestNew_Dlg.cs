/*
 * Quest dialog that shows one recommended quest and a fixed set of common quest rows, plus a
 * detail panel for the selected one. Opening subscribes to quest removal and claim events and
 * builds the lists, and each event rebuilds them. Closing unsubscribes and releases the rows and
 * the detail panel. Clicking a row loads it into the detail panel and marks only that row
 * selected, and after each rebuild the recommended quest, or else the first common row, becomes
 * the selection.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UI;


public class QuestNew_Dlg : Dialog
{
    public QuestItemRenderer[] commonQuests;

    public QuestItemRenderer recommendQuest;

    public GameObject recommendContent;
    public GameObject commonContent;

    public GameObject recommendFinish;
    public GameObject commonFinish;

    public QuestDetail questDetail;

     public UILabel title;

    public GameObject allFinishGameObject;

    private void ResetButton()
    {       
    }

    /// <summary>
    /// Fills the alliance quest config and the local timer quest table with five active entries
    /// that share generated ids, creating the config table first if it is missing.
    /// </summary>
    void CreateFakeDatas()
    {
        if (ConfigManager.inst.DB_AllianceQuest == null)
        {
            ConfigManager.inst.DB_AllianceQuest = new ConfigAllianceQuest();
        }
        for (int i = 0; i <5; ++i)
        {
            var id = ClientIdCreater.CreateLongId(ClientIdCreater.IdType.ITEM);
            ConfigManager.inst.DB_AllianceQuest.CreateFakeData(id);
            DB.DBManager.inst.DB_Local_TimerQuest.CreateFakeData(id, DB.TimerQuestData.QuestStatus.STATUS_ACTIVE);
        }
    }

    void SetItemVisiable(MonoBehaviour item, bool visable = false)
    {

        NGUITools.SetActive(item.gameObject, visable);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        AddEventHandler();
        UpdateUI();
    }

    /// <summary>
    /// Handlers are removed before clearing, so no removal or claim event rebuilds rows during
    /// teardown.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        RemoveEventHandler();
        Clear();
        base.OnClose(orgParam);
    }

    void DestroyEffect()
    {
    }

    private void AddEventHandler()
    {
        DB.DBManager.inst.DB_Quest.onDataRemoved += Refresh;
        PlayerData.inst.QuestManager.OnQuestClaimed += ClaimHandler;
    }

    /// <summary>
    /// The removed id is ignored; any removal rebuilds the whole view.
    /// </summary>
    private void Refresh(long id)
    {
        UpdateUI();
    }

    private void RemoveEventHandler()
    {
        DB.DBManager.inst.DB_Quest.onDataRemoved -= Refresh;
        PlayerData.inst.QuestManager.OnQuestClaimed -= ClaimHandler;
    }

    void Clear()
    {
        for (int i = 0; i < commonQuests.Length; i++)
        {
            commonQuests[i].Clear();
        }
        questDetail.Clear();
        recommendQuest.Clear();
    }

    void UpdateUI()
    {
        RefreshEmpireQuest();
    }

    void RefreshAllainceQuest()
    {
        title.text = I2.Loc.ScriptLocalization.Get("id_uppercase_alliance_quests");
    }

    void RefreshEmpireQuest()
    {
        // Stays true only when there is neither a recommended quest nor any common quest, which
        // shows the all-finished panel.
        bool allFinish = true;
        QuestItemRenderer firstQuest = null;

        if (DB.DBManager.inst.DB_Quest.RecommendQuest == null)
        {
            NGUITools.SetActive(recommendFinish, true);
            NGUITools.SetActive(recommendContent, false);
        }
        else
        {
            allFinish = false;
            NGUITools.SetActive(recommendFinish, false);
            NGUITools.SetActive(recommendContent, true);
            recommendQuest.SetData(DB.DBManager.inst.DB_Quest.RecommendQuest.QuestID);
            recommendQuest.OnQuestItemClickDelegate = OnQuestItemClick;
            firstQuest = recommendQuest;
        }

        title.text = I2.Loc.ScriptLocalization.Get("id_uppercase_quests");
         List<QuestData2> quests = DB.DBManager.inst.DB_Quest.CommonQuests;
        if (quests == null || quests.Count == 0)
        {
            NGUITools.SetActive(commonFinish, true);
            NGUITools.SetActive(commonContent, false);

        }
        else
        {
            allFinish = false;
            NGUITools.SetActive(commonFinish, false);
            NGUITools.SetActive(commonContent, true);
        
            // Rows beyond the quest list are hidden, and quests beyond the row count are not
            // shown. With 3 quests and 5 rows, rows 0-2 are filled and rows 3-4 hidden.
            for (int i = 0; i < commonQuests.Length; i++)
            {
                QuestItemRenderer item = commonQuests[i];
                if (i < quests.Count)
                {
                    NGUITools.SetActive(item.gameObject, true);
                    item.SetData(quests[i].QuestID);
                    item.OnQuestItemClickDelegate = OnQuestItemClick;

                    if (firstQuest == null)
                    {
                        firstQuest = item;
                    }
                }
                else
                {
                    NGUITools.SetActive(item.gameObject, false);
                }
            }
        }

        if (allFinish)
        {
            NGUITools.SetActive(questDetail.gameObject, false);
            NGUITools.SetActive(allFinishGameObject, true);
        }

        // If the chosen row is already selected, OnQuestItemClick is called directly so the detail
        // panel still shows it after the rebuild; otherwise only its Selected flag is set.
        if (firstQuest != null)
        {
            if (!firstQuest.Selected)
            {
                firstQuest.Selected = true;
            }
            else
            {
                OnQuestItemClick(firstQuest.QuestID);
            }
        }
    }

    /// <summary>
    /// Each row's QuestID is compared with the clicked id, so only matching rows stay selected. The
    /// detail panel is skipped when it is not assigned.
    /// </summary>
    void OnQuestItemClick(long questId)
    {
        if (questDetail != null)
        {
            questDetail.SetData(questId);
        }
        recommendQuest.Selected = (recommendQuest.QuestID == questId);
        for (int i = 0; i < commonQuests.Length; i++)
        {
            QuestItemRenderer item = commonQuests[i];
            item.Selected = (item.QuestID == questId);
        }
    }

    void ClaimHandler(QuestRewardAgent agent)
    {
        UpdateUI();
    }
}
