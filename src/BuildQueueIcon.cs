/*
 * Shows one build queue slot on the HUD as a progress fill, a remaining-time label, a free label
 * and a small picture of the building. StartJob binds a job, switches to BUSY and subscribes to
 * the per-second tick and to job removal. Each tick recomputes the UI, and removal of that job
 * runs Finish, which unsubscribes and returns to IDLE. The state field selects the click behaviour
 * and, through ChangeState, drives an Animator integer.
 */
using UnityEngine;
using System.Collections;

public class BuildQueueIcon : MonoBehaviour
{
    public enum State
    {
        NONE,
        IDLE,
        BUSY,
        FREE
    }
    public enum BuildQueueIconType
    {
        NORMAL,
        ADDITION
    }
    public UI2DSprite progress;
    public UILabel content;
    public UILabel time;
    public BuildQueueIconType type;
    public GameObject buildingIconParent;

    protected JobHandle jobHandle;
    protected Animator anim;

    protected State state = State.IDLE;

    protected QuestTipDlg questTipDlg;

    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    /// <summary>
    /// Pushes the stored state to the animator again each time the object is enabled, so the visual
    /// matches changes made while it was inactive.
    /// </summary>
    void OnEnable()
    {
        ChangeState(state);
    }

    public virtual void Init()
    {
        time.text = content.text = string.Empty;
        progress.gameObject.SetActive(false);
        ChangeState(State.IDLE);
    }

    /// <summary>
    /// The animator receives the enum ordinal, so NONE is 0, IDLE 1, BUSY 2 and FREE 3; without an
    /// Animator only the field changes.
    /// </summary>
    protected void ChangeState(State target)
    {
        state = target;
        if (anim)
            anim.SetInteger("State", (int)state);
    }

    void LaterCall()
    {
        if (enabled)
            anim.SetInteger("State", (int)state);
    }

    public void Dispose()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public IEnumerator StartJob(JobHandle jobHandle)
    {
        // Everything below runs only at the end of the current frame, so this must be started as a
        // coroutine.
        yield return new WaitForEndOfFrame();

        ChangeState(State.BUSY);
        this.jobHandle = jobHandle;
        UpdateUI(jobHandle);

        AddBuildIcon();
        JobManager.Instance.OnJobRemove += OnJobRemove;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    void AddBuildIcon()
    {
        if (jobHandle != null &&
            jobHandle.Data != null)
        {
            Hashtable table = jobHandle.Data as Hashtable;
            if (table != null && table.ContainsKey("building_id"))
            {
                var key = table["building_id"].ToString();
                long buildingID = 0;
                DB.DatabaseTools.UpdateData(key, ref buildingID);
                CityManager.BuildingItem buildingItem = CityManager.inst.GetBuildingFromID(buildingID);
                if (buildingItem != null)
                {
                    // The level is clamped to at least 1, so a level 0 building still uses the
                    // level 1 configuration for its image.
                    BuildingInfo building = ConfigManager.inst.DB_Building.GetData(buildingItem.mType, System.Math.Max(1, buildingItem.mLevel));

                    string bubuilingPath = "Prefab/UI/BuildingPrefab/ui_" + building.Building_ImagePath + "_l1";
                    GameObject prefab = AssetManager.Instance.HandyLoad(bubuilingPath, null) as GameObject;
                    if (prefab != null)
                    {
                        // Old pictures are removed before the new one is added; Unity's Destroy
                        // takes effect after the current update, so childCount stays stable during
                        // the loop.
                        for (int i = 0; i < buildingIconParent.transform.childCount; i ++)
                            Destroy(buildingIconParent.transform.GetChild(i).gameObject);
                        var go = NGUITools.AddChild(buildingIconParent, prefab);
                        go.transform.localScale = Vector3.one * 0.5f;
                    }
                }
            }
            else
                D.error("jobHander's data should have building_id");
        }
    }

    void OnJobRemove(long jobID)
    {
        if (jobHandle != null && jobID == jobHandle.GetJobID())
        {
            Finish();
        }
    }

    void OnSecond(int timestamp)
    {
        UpdateUI(jobHandle);
    }

    public virtual void UpdateUI(JobHandle jobHandle)
    {
        progress.gameObject.SetActive(true);
        // Fill is the elapsed fraction: with a duration of 100 and 25 left it is 1 - 25/100 =
        // 0.75.
        progress.fillAmount = 1 - jobHandle.LeftTime() / (float)(jobHandle.Duration());
        // Once the remaining time drops to the city's free speed-up threshold the icon becomes
        // FREE; state is set directly, so the animator keeps its previous value while clicks take
        // the free speed-up branch.
        if (!jobHandle.IsFinished() && jobHandle.LeftTime() <= CityManager.inst.GetFreeSpeedUpTime())
        {
            state = State.FREE;
            content.text = Utils.XLAT("id_uppercase_free");
            progress.color = new Color(0.45490196f, 0.36862746f, 1f);
        }
        else
        {
            content.text = string.Empty;
            progress.color = new Color(0, 0.3529412f, 0.4627451f);
        }
        if (jobHandle.LeftTime() >= 0)
            time.text = Utils.FormatTime(jobHandle.LeftTime(), false, false, true);
    }

    /// <summary>
    /// Reverses what StartJob set up: clears the labels, hides the progress bar, drops both
    /// subscriptions and returns to IDLE.
    /// </summary>
    public virtual void Finish()
    {
        time.text = content.text = string.Empty;
        progress.gameObject.SetActive(false);
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        JobManager.Instance.OnJobRemove -= OnJobRemove;
        ChangeState(State.IDLE);
    }

    public virtual void OnClick()
    {
        if (state == State.IDLE)
        {
            // The QuestTipDlg is looked up once and cached; if none exists the click does nothing.
            if (questTipDlg == null)
                questTipDlg = FindObjectOfType<QuestTipDlg>();
            if (questTipDlg != null)
                questTipDlg.OnClickHandler();
        }
        else if (state == State.FREE)
        {
            // When the focused building has a timer bar, its FreeEndBuild result replaces the job
            // id; a result of 0 stops here without using the free speed-up.
            var jobId = jobHandle.GetJobID();
            var buildingController = FocusBuilding();
            if (null != buildingController)
            {
                var timerBar = buildingController.GetComponentInChildren<CityTimerbar>();
                if (null != timerBar)
                    jobId = timerBar.FreeEndBuild();
            }
            if (jobId == 0)
                return;
            // 完成任务
            ItemBag.Instance.UseFreeSpeedup(jobId, null);
        }
        else if (state == State.BUSY)
        {
            FocusBuilding();
        }
    }

    /// <summary>
    /// Resolves the job's building_id to a city building, centres the city camera on its controller
    /// and returns it; errors are logged when the handle, its data or the key is missing, and null
    /// comes back silently when no building or controller matches.
    /// </summary>
    protected BuildingController FocusBuilding()
    {
        if (jobHandle != null && jobHandle.Data != null)
        {
            Hashtable table = jobHandle.Data as Hashtable;
            if (table != null)
            {
                if (table.ContainsKey("building_id"))
                {
                    var key = table["building_id"].ToString();
                    long buildingID = 0;
                    DB.DatabaseTools.UpdateData(key, ref buildingID);
                    CityManager.BuildingItem buildingItem = CityManager.inst.GetBuildingFromID(buildingID);

                    if (buildingItem != null)
                    {
                        BuildingController buildingController = CitadelSystem.inst.GetBuildControllerFromBuildingItem(buildingItem);
                        if (buildingController != null)
                        {
                            UI.UIManager.inst.cityCamera.FocusTarget(buildingController.transform, CityCamera.FocusMode.Center);
                            return buildingController;
                        }
                    }
                }
                else
                {
                    D.error("jobhanle doesn't have building_id in data");
                }
            }
        }
        else
        {
            D.error("jobhandle or jobhandle's data is null");
        }

        return null;
    }
}
