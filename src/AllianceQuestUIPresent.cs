/*
 * Shows a timed quest's progress from the job linked to its local timer quest record, drawn with a
 * texture icon. The bar is the elapsed share of the job's duration and the label is the time left.
 */
using UnityEngine;
using DB;

public class AllianceQuestUIPresent : BasePresent
{
    TimerQuestData data;

    public override int IconType
    {
        get
        {
            return ICON_UITEXTURE;
        }
    }

    /// <summary>
    /// Hides the base Data here. It loads the timer quest by DataID on first use and then keeps
    /// that record.
    /// </summary>
    protected TimerQuestData Data {
        get
        {
            if (data == null)
            {
                data = DBManager.inst.DB_Local_TimerQuest.Get(this.DataID);
            }
            return data;
        }
    }

    public bool NeedUpgardeBar
    {
        get
        {
            return this.Data.jobId > 0;
        }
    }

    protected JobHandle Job{
        get{
			return JobManager.Instance.GetJob(Data.jobId);
        }
    }

    /// <summary>
    /// Progress stays 0 with an empty label when the quest has no running job.
    /// </summary>
    public override void Refresh()
    {
        ProgressValue = 0;
        ProgressContent = string.Empty;
        if (this.Job == null)
        {
            return;
        }
        // With a duration of 600 and 150 left, the bar is 1 - 150/600 = 0.75.
        ProgressValue = 1f - Job.LeftTime() / (float)Job.Duration();
        ProgressContent = Utils.FormatTime(this.Job.LeftTime());
    }
}
