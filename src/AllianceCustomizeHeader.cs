/*
 * Base for the collapsible panels of the customize dialog. SetData stores the alliance data and
 * the change callback, shows the matching collapsed or expanded object, and then calls UpdateUI,
 * which subclasses override to fill their inputs.
 */
using UnityEngine;

public class AllianceCustomizeHeader : MonoBehaviour
{
	public GameObject m_Collapsed;
	public GameObject m_Expanded;

	private bool m_IsExpanded = false;
	private System.Action m_OnChanged = null;
	private DB.AllianceData m_AllianceData = null;

	public bool IsExpanded {
		get {
			return m_IsExpanded;
		}
	}

	public void SetData (DB.AllianceData allianceData, bool expand, System.Action onChanged)
	{
		m_AllianceData = allianceData;
		m_IsExpanded = expand;
		m_OnChanged = onChanged;

		UpdatePanel ();
		UpdateUI ();
	}

	protected void FireChangedEvent ()
	{
		if (m_OnChanged != null)
			m_OnChanged ();
	}
	
	public void OnHeaderClick ()
	{
		// Notifying the owner lets it reposition the table to fit the panel's new height.
		m_IsExpanded = !m_IsExpanded;
		UpdatePanel ();
		FireChangedEvent ();
	}

	public DB.AllianceData allianceData {
		get {
			return m_AllianceData;
		}
	}

	protected virtual void UpdatePanel ()
	{
		m_Collapsed.SetActive (!m_IsExpanded);
		m_Expanded.SetActive (m_IsExpanded);	
	}

	protected virtual void UpdateUI ()
	{
	}
}
