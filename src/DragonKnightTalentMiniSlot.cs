/*
 * Shows one active talent skill. Setup looks up the active-skill config and its talent's icon,
 * then FreshSlot draws the state, and OnSecond redraws it every second while the slot is enabled.
 * An unlearned talent is greyed with no timers. A learned one shows its job's remaining time while
 * the job runs, or otherwise the cooldown left until ActiveTime. A tap passes the active-skill id
 * to onSkillClick.
 */
using System;
using DB;
using UnityEngine;

/// <summary>
/// One active dragon-knight talent skill in the bottom bar (DragonKnightTalentMiniDlg): its icon,
/// greyed until the talent is learned, with the running time or the cooldown left. A tap reports
/// the active-skill id.
/// </summary>
public class DragonKnightTalentMiniSlot : MonoBehaviour
{
    [Serializable]
    protected class Panel
    {
        public UITexture icon;
        public Transform timerBackground;
        public UILabel activeTime;
        public UILabel cdTime;
        public UIEventTrigger eventTriggle;
    }

    public Action<long> onSkillClick;

    [SerializeField]
    private Panel panel = new Panel();

    private long _skillActiveId;
    private DragonKnightTalentActiveInfo _skillInfo;

    public void OnEnable()
    {
        // Subscribed only while enabled, so a disabled slot stops refreshing.
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public void OnDisable()
    {
        // Unsubscribes only when the Oscillator reports itself available, so disabling never goes
        // through Instance otherwise.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public void Setup(long skillActiveId)
    {
        _skillActiveId = skillActiveId;
        _skillInfo = ConfigManager.inst.DB_DragonKnightTalentActive.GetItem(skillActiveId);
        // An unknown id leaves the old icon and timers in place, and FreshSlot then does nothing
        // because _skillInfo is null.
        if (_skillInfo == null)
        {
            return;
        }
        DragonKnightTalentInfo talentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(_skillInfo.talentId);
        if (talentInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(panel.icon, talentInfo.imagePath, null, true, false, string.Empty);
        }
        FreshSlot();
    }

    public void FreshSlot()
    {
        if (_skillInfo == null)
        {
            return;
        }
        // Learned status comes from the talent DB, and the running state from the active-talent
        // list of knight record 0.
        DragonKnightData data = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        bool learned = DBManager.inst.DB_DragonKnightTalent.Get(_skillInfo.talentId) != null;
        DragonKnightData.ActiveTalent active = data != null ? data.activeTalents.GetTalent(_skillInfo.talentId) : null;
        bool running = false;
        bool coolingDown = false;
        if (learned)
        {
            GreyUtility.Normal(panel.icon.gameObject);
            // JobId 0 means no job, so only a non-zero id is looked up.
            if (active != null && active.JobId != 0)
            {
                JobHandle job = JobManager.Instance.GetJob(active.JobId);
                if (job != null && !job.IsFinished())
                {
                    running = true;
                    panel.activeTime.text = Utils.FormatTime(job.LeftTime(), false, false, true);
                }
            }
            // Cooldown counts only when no job is running. For example, ActiveTime 1000 at server
            // time 940 passes 60 to FormatTime.
            if (!running && active != null && active.ActiveTime > NetServerTime.inst.ServerTimestamp)
            {
                coolingDown = true;
                panel.cdTime.text = Utils.FormatTime(active.ActiveTime - NetServerTime.inst.ServerTimestamp, false, false, true);
            }
        }
        else
        {
            GreyUtility.Grey(panel.icon.gameObject);
        }
        // Each label is hidden on every refresh unless its state holds, so text left over from an
        // earlier state never shows.
        panel.activeTime.gameObject.SetActive(running);
        panel.cdTime.gameObject.SetActive(coolingDown);
        if (panel.timerBackground != null)
        {
            panel.timerBackground.gameObject.SetActive(running || coolingDown);
        }
    }

    public void OnSkillClick()
    {
        if (onSkillClick != null)
        {
            onSkillClick(_skillActiveId);
        }
    }

    public void OnSecond(int serverTime)
    {
        FreshSlot();
    }

    /// <summary>
    /// Binds the panel by child path.
    /// </summary>
    public void Reset()
    {
        // Unity calls Reset in the editor when the component is added or reset. A missing child
        // path makes Find return null, and the GetComponent call on it throws.
        panel.icon = transform.Find("TimerPanel/Icon").GetComponent<UITexture>();
        panel.timerBackground = transform.Find("TimerPanel/TimeBg");
        panel.activeTime = transform.Find("TimerPanel/ActiveTime").GetComponent<UILabel>();
        panel.cdTime = transform.Find("TimerPanel/CoolDownTime").GetComponent<UILabel>();
        panel.eventTriggle = GetComponent<UIEventTrigger>();
    }
}
