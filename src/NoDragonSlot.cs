/*
 * While the object is enabled, shows every server second how far the dragon lair's training job
 * has run, as a slider fraction and a remaining time, and hides the timer when there is no lair or
 * no job; OnEnable draws it once right away.
 */
using UnityEngine;

public class NoDragonSlot : MonoBehaviour
{
	public void OnEnable()
	{
		Oscillator.Instance.secondEvent += OnSecond;
		OnSecond(NetServerTime.inst.ServerTimestamp);
	}

	public void OnDisable()
	{
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

	public UISlider timer;
	public UILabel timerText;

	public void OnSecond(int serverTime)
	{
		var tmpData = PlayerData.inst.CityData.GetBuildingFromType("dragon_lair");
		if (tmpData != null)
		{
			var tmpJob = JobManager.Instance.GetJob(tmpData.mTrainingJobID);
			if (tmpJob != null)
			{
				if (!timer.gameObject.activeSelf)
				{
					timer.gameObject.SetActive(true);
				}
				// Example: start 100, duration 60 and server time 130 give 0.5.
				timer.value = (serverTime - tmpJob.StartTime()) / (float)tmpJob.Duration();
				timerText.text = Utils.FormatTime(tmpJob.EndTime() - serverTime, false, false, true);
			}
			else
			{
				timer.gameObject.SetActive(false);
			}
		}
		else
		{
			timer.gameObject.SetActive(false);
		}
	}
}
