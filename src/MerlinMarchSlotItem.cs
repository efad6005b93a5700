/*
 * Shows the player's current mine-gathering job as a progress bar, the ore gathered so far, the
 * time left and whether a dragon marches with it. UpdateUI finds the job through the user data's
 * mineJobId and hides the whole item when no such job exists. SecondTick reruns UpdateUI, so a
 * caller's per-second tick keeps the display current. The Goto button passes this item to the
 * callback set by SetClickCallback.
 */
using System;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class MerlinMarchSlotItem : MonoBehaviour
{
    [SerializeField] private UISlider _sliderProgress;
    [SerializeField] private UILabel _labelLeftTime;
    [SerializeField] private UILabel _labelDescription;
    [SerializeField] private GameObject _rootDragon;
    protected Action<MerlinMarchSlotItem> _clickCallback;

    public void SetClickCallback(Action<MerlinMarchSlotItem> callback)
    {
        _clickCallback = callback;
    }

    public void UpdateUI()
    {
        UserMerlinTowerData userData = MerlinTowerPayload.Instance.UserData;
        _rootDragon.SetActive(MerlinTowerPayload.Instance.IsGatherWithDragon);
        MagicTowerMainInfo towerInfo = userData.CurrentTowerMainInfo;
        if (towerInfo != null)
        {
            var job = JobManager.Instance.GetJob(userData.mineJobId);
            if (job != null)
            {
                gameObject.SetActive(true);
                int gatherTime = towerInfo.GratherTime;
                long serverTime = NetServerTime.inst.ServerTimestamp;
                // Elapsed time is capped at the floor's gather time: with 3600 total and 900
                // elapsed, the bar shows 0.25 and the ore is 900 times Speed, and after 5000
                // elapsed the bar stays at 1.
                long gatherTimePass = serverTime - job.StartTime();
                if (gatherTimePass > gatherTime)
                {
                    gatherTimePass = gatherTime;
                }
                string gotOre = Utils.FormatShortThousands(gatherTimePass * towerInfo.Speed);
                float progress = (gatherTimePass / (float)gatherTime);
                _sliderProgress.value = progress;
                _labelDescription.text = ScriptLocalization.Get("kingdom_gather_gathered_name") + gotOre;
                _labelLeftTime.text = Utils.FormatTime(job.LeftTime());
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            Logger.Error("CurrentTowerMainInfo Can Not Be Null");
        }
    }

    public void SecondTick()
    {
        UpdateUI();
    }

    public void OnButtonGotoClicked()
    {
        Logger.Log("OnButtonGotoClicked");
        if (_clickCallback != null)
        {
            _clickCallback(this);
        }
    }
}
