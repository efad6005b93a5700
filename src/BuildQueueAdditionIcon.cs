/*
 * Drives the HUD icon for the extra build queue, whose availability is a single job of the
 * one-more-build-queue event. Init picks IDLE when that job already exists and NONE otherwise,
 * then listens to job creation and removal to switch between the two and keep a handle to the job.
 * While a handle is held, a tip with the remaining queue time is shown and then hidden again after
 * 2.5 seconds.
 */
using UnityEngine;

public class BuildQueueAdditionIcon : BuildQueueIcon
{
    public UILabel leftQueueTime;
    public GameObject tip;

    JobHandle queueJobHandle = null;

    JobEvent jobEvent = JobEvent.JOB_ONE_MORE_BUILD_QUEUE;
    public override void Init()
    {
        time.text = content.text = string.Empty;
        progress.gameObject.SetActive(false);

        queueJobHandle = JobManager.Instance.GetSingleJobByClass(jobEvent);
        if (queueJobHandle != null)
        {
            ChangeState(State.IDLE);
            ShowTip();
        }
        else
        {
            ChangeState(State.NONE);
            HideTip();
        }
        JobManager.Instance.OnJobCreated += OnJobCreate;
        JobManager.Instance.OnJobRemove += OnJobRemove;
    }
    public override void UpdateUI(JobHandle jobHandle)
    {
        base.UpdateUI(jobHandle);
        // Refreshes the tip's remaining-time label on each base update; the label is left alone
        // when no queue job exists.
        JobHandle queueHandle = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_ONE_MORE_BUILD_QUEUE);
        if (queueHandle != null)
        {
            leftQueueTime.text = Utils.FormatTime(queueHandle.LeftTime(), true, false, true);
        }
    }

    public override void OnClick()
    {
        base.OnClick();
        // Runs after the base click handling; NONE means there is no extra queue, so the player is
        // sent to buy queue time.
        if (state == State.NONE)
        {
            BuildQueueManager.Instance.GetMoreQueueTime();
        }
        else
        {
            ShowTip();
        }
    }

    private void OnJobCreate(long jobId)
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(jobId);
        if (jobHandle.GetJobEvent() == jobEvent)
        {
            ChangeState(State.IDLE);
            queueJobHandle = jobHandle;
            ShowTip();
        }
    }

    private void OnJobRemove(long jobId)
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(jobId);
        if (jobHandle.GetJobEvent() == jobEvent)
        {
            HideTip();
            ChangeState(State.NONE);
        }
    }

    private void HideTipLater()
    {
        Invoke("HideTip", 2.5f);
    }

    private void HideTip()
    {
        tip.SetActive(false);
    }

    private void ShowTip()
    {
        if (queueJobHandle == null)
            return;
        leftQueueTime.text = Utils.FormatTime(queueJobHandle.LeftTime(), true, false, true);
        tip.SetActive(true);
        HideTipLater();
    }
}
