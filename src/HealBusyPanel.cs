/*
 * Shows the running hospital heal as a countdown and lets the player cancel it or finish it with
 * gold. Init caches the hospital building and calls SetWaitState, which looks up the healing job
 * and subscribes OnSecondHandler to the once-per-second event. Each second, the handler advances
 * the timer and reprices the job's remaining time in gold. The subscription is removed by Dispose,
 * which OnDestroy calls. The speed-up popup and its confirm callback both read the job ID from the
 * cached building, so Init must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class HealBusyPanel : MonoBehaviour
{
    public Action OnHealCanceled;
    public TimerHUDUIItem timerHUDUIItem;
    public UILabel goldSpeedUpCostLabel;

    /// <summary>
    /// Cached in Init and refreshed only by OnCancelHealConfirmed. It is null when no heal timer is
    /// running.
    /// </summary>
    CityManager.BuildingItem BI;

    public void Init()
    {
        BI = CityManager.inst.GetBuildingWithActionTimer("hospital");
        SetWaitState();
    }

    public void Dispose()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        }
    }

    void OnDestroy()
    {
        Dispose();
    }

    public void SetWaitState()
    {
        // With no healing job, nothing is shown and no per-second handler is attached.
        JobHandle job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_HEALING_TROOPS);
        if (job != null)
        {
            double leftTime = job == null ? 0 : job.LeftTime();
            double totalTime = job == null ? 0 : job.Duration();
            double cooldown = 0;

            timerHUDUIItem.gameObject.SetActive(true);
            timerHUDUIItem.mJobID = job.GetJobID();
            timerHUDUIItem.mFreeTimeSecs = cooldown;
            timerHUDUIItem.SetDetails("time_bar_healing", string.Empty, TimerType.TIMER_HEAL, leftTime, totalTime);
            timerHUDUIItem.gameObject.SetActive(true);

            // Removing before adding keeps a single subscription when SetWaitState runs more than
            // once. The direct call fills the labels at once instead of waiting a second.
            Oscillator.Instance.secondEvent -= OnSecondHandler;
            Oscillator.Instance.secondEvent += OnSecondHandler;
            OnSecondHandler(0);
        }
    }

    /// <summary>
    /// The speed-up price is computed from remaining time only, so it falls as the job runs.
    /// </summary>
    void OnSecondHandler(int timeStamp)
    {
        if (timerHUDUIItem != null)
        {
            timerHUDUIItem.OnUpdate(timeStamp);
        }
        if (BI == null)
            return;
        long jobId = BI.mTrainingJobID;
        JobHandle job = JobManager.Instance.GetUnfinishedJob(jobId);
        if (job != null)
        {
            Hashtable ht = new Hashtable();
            ht.Add("time", job.LeftTime());
            int gold = ItemBag.CalculateCost(ht);
            Utils.SetPriceToLabel(goldSpeedUpCostLabel, gold);
        }
    }

    public void OnCancelHealCancel()
    {
    }

    /// <summary>
    /// The popup calls OnCancelHealConfirmed only if the player confirms.
    /// </summary>
    public void OnCanelBtnClick()
    {
        CancelHealConfirmPopup popup = UIManager.inst.OpenPopup("CancelHealConfirmPopup", null) as CancelHealConfirmPopup;
        popup.Init(OnCancelHealConfirmed);
    }

    /// <summary>
    /// Looks the building up again, because the heal may have ended since Init. No request is sent
    /// if no timer remains, and the reply is ignored.
    /// </summary>
    public void OnCancelHealConfirmed()
    {
        BI = CityManager.inst.GetBuildingWithActionTimer("hospital");
        if (BI != null)
        {
            MessageHub.inst.GetPortByAction("City:cancelHealing").SendRequest(Utils.Hash(
                "city_id", CityManager.inst.GetCityID(),
                "building_id", BI.mID.ToString(),
                "job_id", BI.mTrainingJobID
                ), (bool bSuccess, object data) =>
                {
                }, true);
        }
    }

    #region job related
    /// <summary>
    /// Free time is fixed at 0, so the whole remaining time is charged. The player confirms through
    /// ConFirmCallBack.
    /// </summary>
    public void OnTimerSpeedUpBtnPressed()
    {
        long jobId = BI.mTrainingJobID;
        GoldConsumePopup.Parameter para = new GoldConsumePopup.Parameter();

        Hashtable ht = new Hashtable();
        JobHandle job = JobManager.Instance.GetJob(jobId);
        long lefttime = job.LeftTime();
        int freetime = 0;
        long totalTime = lefttime;
        ht.Add("time", totalTime);
        int gold = ItemBag.CalculateCost(ht);
        para.confirmButtonClickEvent = ConFirmCallBack;
        para.lefttime = lefttime;
        para.goldNum = gold;
        para.freetime = freetime;
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("num", gold.ToString());
        para.description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", dic, true);
        UIManager.inst.OpenPopup("GoldConsumePopup", para);
    }

    /// <summary>
    /// Time has passed since the popup opened, so the job is read again and repriced at confirm
    /// time. A finished or missing job sends nothing, and a price above the player's currency shows
    /// a toast instead.
    /// </summary>
    void ConFirmCallBack()
    {
        long jobId = BI.mTrainingJobID;
        JobHandle job = JobManager.Instance.GetJob(jobId);
        long leftTime = job == null ? 0 : job.LeftTime();
        if (leftTime > 0)
        {
            Hashtable hashTable = new Hashtable();
            hashTable.Add("time", leftTime);
            int cost = ItemBag.CalculateCost(hashTable);
            if (cost > PlayerData.inst.hostPlayer.Currency)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_insufficient_gold_tip", true), null, 3);
                return;
            }

            Hashtable request = new Hashtable();
            request.Add("job_id", jobId);
            request.Add("gold", cost);
            RequestManager.inst.SendRequest("City:speedUpByGold", request, null);
        }
    }
    #endregion
}
