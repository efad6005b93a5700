using UnityEngine;
using System.Collections.Generic;

using System.Collections;
using I2.Loc;
using Table;
using UI;
/// <summary>
/// tech slot
/// in TechTreeDlg :
///      _slots[tech.ID].FeedData(this, tech, techUnlockStatus[tech.ID]);     
/// </summary>
public class TechSlot : MonoBehaviour
{
    //tech ID, not tech level id
    [HideInInspector]
    public string techID;

    /// <summary>
    /// the current tech instance
    /// maintain by techManager 
    /// </summary>
    public Tech tech;

    public UILabel title;

    public UILabel rankLabel;

    public UITexture techIcon;

    /// <summary>
    /// The progress .
    /// </summary>
    public GameObject progress;

    //The animation sprite.
    public UISprite[] AnimSprites;

    /// <summary>
    /// The left time.
    /// </summary>
    public UILabel leftTime;

    /// <summary>
    /// list of TechLevel instance
    /// </summary>
    List<TechLevel> _techLevels = new List<TechLevel>();

    /// <summary>
    /// current tech level instace
    /// </summary>
    TechLevel _techLevel;

    private void OnEnable()
    {
    }

    /// <summary>
    /// Removes the per-second handler so a hidden slot stops updating. This runs only while
    /// Oscillator reports it is available.
    /// </summary>
    private void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        }
    }

    /// <summary>
    /// A completed level opens the full-level popup. The level being researched, matched by
    /// InternalID, opens the progress popup. Anything else opens the detail dialog. Both popups
    /// take ResearchingStatePopup.Parameter.
    /// </summary>
    public void OnButtonPressed()
    {
        if (_techLevel != null)
        {
            if (_techLevel.IsCompleted)
            {
                ResearchingStatePopup.Parameter data = new ResearchingStatePopup.Parameter();
                data.techLevel = this._techLevel;
                UIManager.inst.OpenPopup("ResearchFullLevelPopup", data);
            }
            else if (ResearchManager.inst.CurrentResearch != null && ResearchManager.inst.CurrentResearch.InternalID == _techLevel.InternalID)
            {
                ResearchingStatePopup.Parameter data = new ResearchingStatePopup.Parameter();
                data.techLevel = this._techLevel;
                UIManager.inst.OpenPopup("ResearchingStatePopup", data);
            }
            else
            {
                ResearchDetailDlg.Parameter parameter = new ResearchDetailDlg.Parameter();
                parameter.techLevelInternalID = _techLevel.InternalID;

                UIManager.inst.OpenDlg("Research/ResearchDetailDlg", parameter, true, true, true);
            }
        }
    }

    /// <summary>
    /// Gets the row.
    /// row for multi-session
    /// </summary>
    /// <value>The row.</value>
    public int Row
    {
        get
        {
            return tech.Row;
        }
    }

    /// <summary>
    /// Gets the col.
    /// equal to the tire of tech
    /// </summary>
    /// <value>The col.</value>
    public int Col { get { return tech.Tier; } }

    /// <summary>
    /// Gets the current tech level.
    /// </summary>
    /// <value>The current tech level.</value>
    public TechLevel CurrentTechLevel
    {
        get
        {
            return _techLevel;
        }
    }

    /// <summary>
    /// Updates the UI of the slot
    /// </summary>
    public void UpdateUI()
    {
        // An inactive slot is not refreshed, and its icon is not loaded.
        if (!gameObject.activeSelf)
        {
            return;
        }

        BuilderFactory.Instance.HandyBuild(techIcon, tech.IconPath, null);

        // Levels are fetched once and cached. They are fetched again only while the cache is
        // empty.
        if (_techLevels.Count == 0)
            _techLevels = ResearchManager.inst.TechLevelList(tech.InternalID);

        // A tech with no levels hides its slot.
        if (_techLevels.Count == 0)
        {
            D.warn("No such tech: {0}", techID);
            gameObject.SetActive(false);
            return;
        }

        // The displayed level is the one in progress, else the first available in list order, else
        // the last in the list.
        TechLevel techlevel = null;
        for (int i = 0; i < _techLevels.Count; ++i)
        {
            if (_techLevels[i].IsInProgress)
            {
                techlevel = _techLevels[i];
                break;
            }
        }
        if (techlevel != null)//check if there is any TechLevel is inprogress
        {
            rankLabel.text = "Researching...";
            _techLevel = techlevel;//set current TechLevel
        }
        else//show the first available level
        {
            _techLevel = null;
            for (int i = 0; i < _techLevels.Count; ++i)
            {
                if (_techLevels[i].IsAvailable)
                {
                    _techLevel = _techLevels[i];
                    break;
                }
            }
            if (_techLevel == null)
            {
                _techLevel = _techLevels[_techLevels.Count - 1];//set the lastest level as current level 
            }
        }
        // Rank is shown against the number of levels, for example rank 3 of 10 levels gives
        // "3/10".
        var rank = ResearchManager.inst.Rank(_techLevel.Tech);
        rankLabel.text = string.Format("{0}/{1}", rank, _techLevels.Count);

        title.text = _techLevel.Name;

        // Greying depends only on tech prerequisites, not on costs or buildings.
        if (!_techLevel.PlayerHasReqTechLevels)
        {
            GreyUtility.Grey(this.gameObject);
        }
        else
        {
            GreyUtility.Normal(this.gameObject);
        }

        UpdateProgress();
    }

    /// <summary>
    /// Updates the progress.
    /// </summary>
    void UpdateProgress()
    {
        if (_techLevel.IsInProgress)
        {
            progress.SetActive(true);

            long jobId = ResearchManager.inst.GetJobId(_techLevel);

            currentJobHandle = JobManager.Instance.GetJob(jobId);

            progressSlider = progress.GetComponent<UISlider>();

            Oscillator.Instance.secondEvent -= OnSecondHandler;
            Oscillator.Instance.secondEvent += OnSecondHandler;
            // Runs once at once so the slider and time are filled before the first tick.
            OnSecondHandler(0);

            StartCoroutine(PlayAnimSprite());
        }
        else
        {
            progress.SetActive(false);
            if (Oscillator.IsAvailable)
            {
                Oscillator.Instance.secondEvent -= OnSecondHandler;
            }
        }
    }

    /// <summary>
    /// Play animation sprites.
    /// </summary>
    protected IEnumerator PlayAnimSprite()
    {
        // Runs until the coroutine is stopped or the object is deactivated. It needs at least two
        // AnimSprites: the first turns backward at ROTATE_SPEED, the second forward at twice that.
        while (true)
        {
            AnimSprites[0].transform.Rotate(-Vector3.forward * Time.deltaTime * ROTATE_SPEED);
            AnimSprites[1].transform.Rotate(Vector3.forward * Time.deltaTime * ROTATE_SPEED * 2);
            yield return 1;
        }
    }

    /// <summary>
    /// Updates every secod.
    /// </summary>
    /// <param name="timeStamp">Time stamp(time unix timestamp).</param>
    void OnSecondHandler(int timeStamp)
    {
        // Fraction done. With a duration of 600 and 150 left, 1 - 150/600 = 0.75. The float cast
        // keeps the division from being integer.
        progressSlider.value = 1f - currentJobHandle.LeftTime() / (float)currentJobHandle.Duration();

        leftTime.text = Utils.FormatTime(currentJobHandle.LeftTime(), true, false, true);
    }

    /// <summary>
    /// Degrees per second, scaled by frame time.
    /// </summary>
    const float ROTATE_SPEED = 20f;

    private JobHandle currentJobHandle;
    private UISlider progressSlider;
}
