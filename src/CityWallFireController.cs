/*
 * Each frame, while the engine is ready, shows or hides the wall fire effect and crack based on
 * the wall-on-fire job. The fire effect and the burning button follow whether the job's end time
 * is still ahead of server time. The crack follows an estimate of the wall's defence, cut by the
 * burn rate over the time since the job began, compared with the wall defence limit.
 */
using UnityEngine;
using UI;

public class CityWallFireController : MonoBehaviour {
    public GameObject m_FireEffect;
    public GameObject m_WallCrack;

    private GameObject m_FireEffectInstance;

    private void Update()
    {
        if (!CanDoAction())
        {
            return;
        }
        JobHandle job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_WALL_ONFIRE);
        DB.CityData cityData = PlayerData.inst.playerCityData;
        // With no job the end time is 0, so time is negative and the wall counts as not burning.
        long endTime = (job == null ? 0 : job.EndTime());
        long time = endTime - NetServerTime.inst.ServerTimestamp;
        bool isOnFire = time > 0;
        if (isOnFire)
        {
            if (null == m_FireEffectInstance)
            {
                // Created once and kept while burning, parented under CitadelSystem.
                m_FireEffectInstance = GameObject.Instantiate(m_FireEffect);
                m_FireEffectInstance.transform.parent = CitadelSystem.inst.transform;
            }
        }
        else
        {
            Destroy(m_FireEffectInstance);
            m_FireEffectInstance = null;
        }
        Utils.SetActive(UIManager.inst.publicHUD.mCityButtons.mBurningButton, isOnFire);
        long deltaTime = job != null && !job.IsFinished() ? NetServerTime.inst.ServerTimestamp - job.StartTime() : 0;
        double burnSpeed = AllianceBuildUtils.BurningSpeedInSecond;
        double burnLine = Utils.GetWallDefenceLimit();
        // Example: defence 1000, burn rate 2 and 300 elapsed give 400; with a limit of 500 the
        // crack shows. With no job or a finished job, elapsed is 0 and the stored defence is
        // compared directly.
        double deltaValue = cityData.defenseValue - burnSpeed * deltaTime;
        bool isBurnedOut = deltaValue < burnLine;
        Utils.SetActive(m_WallCrack, isBurnedOut);
        // update wall state
        BuildingControllerWall wall = CitadelSystem.inst.GetBuildingByType("walls") as BuildingControllerWall;
        if (null != wall)
        {
            Transform crack = wall.crack;
            if (null != crack)
            {
                crack.gameObject.SetActive(isBurnedOut);
            }
        }
    }

    public void OnWallCrackClick()
    {
        if (!CanDoAction())
        {
            return;
        }
        CitadelSystem.inst.OnWallDefensePressed();
    }

    /// <summary>
    /// Determines whether this instance can do action.
    /// </summary>
    /// <returns><c>true</c> if this instance can do action; otherwise, <c>false</c>.</returns>
    private bool CanDoAction()
    {
        return GameEngine.IsAvailable && !GameEngine.IsShuttingDown && GameEngine.IsReady();
    }
}
