/*
 * Edits the alliance's join requirements. UpdateUI fills the power and city-level inputs from the
 * alliance data, OnLevelLimitChanged keeps the level between 1 and 30, and OnSave parses both
 * inputs and sends them to AllianceManager. A toast is shown only when the change succeeds.
 */
using System;
using UI;

public class AllianceChangeRequirementHeader : AllianceCustomizeHeader
{		
	public UIInput m_CityLevelInput;
	public UIInput m_PowerInput;

	protected override void UpdateUI ()
	{
		base.UpdateUI ();		
		m_PowerInput.value = allianceData.powerLimit.ToString();
		m_CityLevelInput.value = allianceData.levelLimit.ToString ();		
	}

	public void OnSave ()
	{
		long powerLimit = GetPowerLimit ();
		long levelLimit = GetLevelLimit ();	

		AllianceManager.Instance.ChangeJoinLimits (levelLimit, powerLimit, SetupAllianceCallback);
	}

	public void OnLevelLimitChanged()
	{
		if (!string.IsNullOrEmpty(m_CityLevelInput.value))
		{
			long value = GetLevelLimit();
			// Clamps the level to 1..30: "45" becomes 30, and "0" or unparsable text becomes 1.
			value = Math.Min(Math.Max (1L, value), 30L);
			m_CityLevelInput.value = value.ToString();			
		}
	}

	private long GetPowerLimit ()
	{
		long power = 0;
		// long.TryParse leaves 0 when the text is not a number, so such input is saved as 0.
		long.TryParse (m_PowerInput.value, out power);
		return power;
	}

	private long GetLevelLimit ()
	{
		long level = 0;
		long.TryParse (m_CityLevelInput.value, out level);
		return level;
	}	

	private void SetupAllianceCallback (bool ret, object data)
	{
		if (ret) {
			UIManager.inst.toast.Show (Utils.XLAT ("toast_alliance_recruitment_requirements_changed"), null, 3f, false);
		}
	}
}
