/*
 * Drives one troop row in a heal list. SetData stores the unit, its maximum count and the hospital
 * type, looks up the unit's statistics and fills the icon, the count label and the progress bar.
 * Progress bar changes are passed on through OnValueChanged, and CurrenCount reads and writes the
 * bar's count. The dismiss button opens a popup for this unit's full count.
 */
using UnityEngine;
using DB;
using I2.Loc;
using UI;

public class AllianceHealItem : MonoBehaviour 
{
	#region Member variables and properties (UI)
	[SerializeField]
	protected Icon					m_icon;
	[SerializeField]
	protected StandardProgressBar 	m_progressBar;
	[SerializeField]
	protected UILabel 				m_totalCountLabel;
	[SerializeField]
	protected UIButton 				m_dismissButton;
	#endregion

	#region Member variables and properties
	protected string 								m_unitId;
	protected long									m_maxCount;
	protected DissmissHealTroopPopup.HospitalType 	m_hospitalType;

	/// <summary>
	/// Called with this item whenever the progress bar value changes; SetData must be preceded by
	/// assigning it.
	/// </summary>
	public System.Action<AllianceHealItem> OnValueChanged;
	
	#endregion

	#region Member functions

	public void SetData(string unitId, int currentCount, int maxCount, bool underHealing, DissmissHealTroopPopup.HospitalType hospitalType = DissmissHealTroopPopup.HospitalType.AllianceHospital)
	{
		m_unitId = unitId;
		m_maxCount = maxCount;
		m_hospitalType = hospitalType;
		// The lookup runs before the null check, so m_unitInfo is set even when the method then
		// returns early.
		m_unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(m_unitId);
		
		if(m_unitId == null)
		{
			return;
		}
		
		m_progressBar.Init(currentCount, maxCount);
		m_icon.FeedData(new IconData(m_unitInfo.Troop_ICON, new string[]{
			Utils.XLAT(m_unitInfo.Troop_Name_LOC_ID),
			Utils.GetRomaNumeralsBelowTen(m_unitInfo.Troop_Tier)}));
		
		// Only the maximum is written here, e.g. "/250"; the current count comes from the progress
		// bar.
		m_totalCountLabel.text = "/" + maxCount.ToString();
		
		// Troops already under healing are shown read-only: the bar is disabled and the dismiss
		// button hidden.
		m_progressBar.Enabled(!underHealing);
		m_dismissButton.gameObject.SetActive(!underHealing);
		
		m_progressBar.onValueChanged += OnProgressBarValueChange;
	}
	
	public void Dispose()
	{
		m_icon.Dispose();
	}
	
	public void OnDismissButtonClick()
	{
		DissmissHealTroopPopup popup = UIManager.inst.OpenPopup("DissmissHealTroopPopup", null) as DissmissHealTroopPopup;
		// The popup is given the full maximum count and 0 as the third value.
		HealTroopInfo data = new HealTroopInfo(m_unitId, m_maxCount, 0);
		popup.Init(data, this.m_hospitalType);		
	}

	/// <summary>
	/// Reads and writes go straight to the progress bar, so a value set here is what the bar holds.
	/// </summary>
	public long CurrenCount
	{
		get{return m_progressBar.CurrentCount;}
		set{m_progressBar.CurrentCount = value;}
	}

	public long MaxCount
	{
		get{return m_maxCount;}
	}

	protected void OnProgressBarValueChange(long count)
	{
		OnValueChanged(this);
	}

	protected Unit_StatisticsInfo m_unitInfo;
	public Unit_StatisticsInfo UnitInfo
	{
		get{return m_unitInfo;}
	}
	
	public string GetUnitId()
	{
		return m_unitId;
	}
	#endregion
}
