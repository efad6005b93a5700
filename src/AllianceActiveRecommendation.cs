/*
 * Suggests an alliance to a player who is in none. A single coroutine waits a delay, asks the
 * server for one recommendation, and then either shows the tip or schedules another try. Joining
 * an alliance hides the tip and stops the job. Leaving, or an update to the player's own city
 * while no job is pending, restarts it with the one-minute delay. Hiding the tip schedules the
 * next run with the longer delay. A non-null m_RecommendCoroutine means a wait is pending.
 */
using UnityEngine;
using System.Collections;
using DB;

public class AllianceActiveRecommendation : MonoBehaviour
{
	public const float ONE_MINUTE = 1 * 60.0f;
	/// <summary>
	/// Evaluates to 5 * 60 = 300 seconds.
	/// </summary>
	public const float FIVETEEN_MINUTES = 5 * ONE_MINUTE;

	public AllianceRecommendTip m_Tip;

    Coroutine m_RecommendCoroutine;

	// Use this for initialization
	void Start ()
    {
		AllianceManager.Instance.onJoin += OnJoin;
		AllianceManager.Instance.onLeave += OnLeave;
		DBManager.inst.DB_City.onDataUpdate += OnCityDataChanged;
		m_Tip.gameObject.SetActive(false);
        StartRecommendJob(ONE_MINUTE);
	}

	void OnDestroy()
	{
		AllianceManager.Instance.onJoin -= OnJoin;
		AllianceManager.Instance.onLeave -= OnLeave;
		// DB_City is only touched for unsubscription while the engine is available and not
		// shutting down.
		if (GameEngine.IsAvailable && !GameEngine.IsShuttingDown)
		{
			DBManager.inst.DB_City.onDataUpdate -= OnCityDataChanged;
		}
		StopRecommendJob();
	}

	void OnJoin()
	{
		m_Tip.Hide();
		StopRecommendJob();
	}

	void OnLeave()
    {
		StartRecommendJob(ONE_MINUTE);
    }

	void OnCityDataChanged(long cityId)
    {
		// The null check keeps repeated city updates from resetting a wait that is already
		// running.
		if (cityId == PlayerData.inst.playerCityData.cityId && m_RecommendCoroutine == null)
		{
			StartRecommendJob(ONE_MINUTE);
		}
	}

	void OnTipHide()
	{
		StartRecommendJob(FIVETEEN_MINUTES);
	}

    void StartRecommendJob(float delay)
    {
        // Stopping first means at most one recommendation coroutine runs from this component.
        StopRecommendJob();
		// A job is scheduled only for a player with allianceId 0 whose city level is at least 3.
		// Otherwise the handle stays null, and a later city update can try again.
		if (PlayerData.inst.allianceId == 0 && PlayerData.inst.playerCityData.level >= 3)
		{
			m_RecommendCoroutine = StartCoroutine(RecommendJob(delay));
		}
    }

    void StopRecommendJob()
    {
        if (m_RecommendCoroutine != null)
        {
            StopCoroutine(m_RecommendCoroutine);
            m_RecommendCoroutine = null;
        }
    }

	IEnumerator RecommendJob(float delay)
    {
		yield return new WaitForSeconds(delay);
	    // The handle is cleared once the wait ends. From here StopRecommendJob no longer cancels
	    // this run, and a city update may schedule a new wait while the request is in flight.
	    m_RecommendCoroutine = null;

		// For any other recommendation type the job ends here and nothing is rescheduled.
		if(AllianceManager.Instance.ActiveRecommendationType == AllianceManager.ActiveRecommendationTypes.Server)
		{
	        Hashtable htRequset = new Hashtable();
	        htRequset["lang"] = Language.Instance.GetAllianceLanguage();
			MessageHub.inst.GetPortByAction("Alliance:recommendOneAlliance").SendRequest(htRequset, (bool ret, object orgData) => 
			{
				var obj = orgData as Hashtable;
				if(obj != null)
				{
					var data = new AllianceSearchItemData();
					data.Decode(obj);

					// An allianceID of 0 means no alliance was recommended, so another try comes
					// after 300 seconds. Show receives OnTipHide, so closing the tip also
					// reschedules.
					if(data.allianceID != 0)
					{
						m_Tip.Show(data, OnTipHide);
					}
					else
					{
						StartRecommendJob(FIVETEEN_MINUTES);
					}
				}
				else
				{
					StartRecommendJob(FIVETEEN_MINUTES);
				}
			}, false);
		}
	}
}
