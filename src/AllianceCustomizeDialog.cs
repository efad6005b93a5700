/*
 * Lets the player customize their alliance. On open it shows the symbol and hands the alliance
 * data to each header panel, with OnItemChanged as the callback. It then shows only the headers
 * the player's title allows. Expanding or collapsing a header repositions the table, and the
 * symbol button opens a picker whose choice is sent to AllianceManager.
 */
using UnityEngine;
using UI;

public class AllianceCustomizeDialog : Dialog
{	
	/// <summary>
	/// These values index into m_Headers, so the array must be ordered to match them.
	/// </summary>
	const int CHANGE_NAME = 0;
    const int CHANGE_TAG = 1;
    const int CHANGE_SLOGAN = 2;
	const int RECRUITMENT = 3;
	const int REQUIREMENT = 4;	
	const int LANGUAGE = 5;
	const int RANKING = 6;
    const int FORTRESS_NAME = 7;

	public AllianceSymbol m_AllianceSymbol;
	public UITable m_Table;
	public UIScrollView m_ScrollView;
	public AllianceCustomizeHeader[] m_Headers;	
	public UIButton m_ChangeSymbol;

	public override void OnOpen (UIControler.UIParameter orgParam = null)
	{
		base.OnOpen (orgParam);
		var alliance = PlayerData.inst.allianceData;		
		
		m_AllianceSymbol.SetSymbols (alliance.allianceSymbolCode);
		for (int i = 0; i < m_Headers.Length; i++) {
			m_Headers [i].SetData (alliance, false, OnItemChanged);
		}
		
		UpdatePrivileges ();
		m_ScrollView.ResetPosition ();
	}

	private void UpdatePrivileges ()
	{
		var alliance = PlayerData.inst.allianceData;
		// A Highlord gets every header and the symbol button. A Duke gets slogan, recruitment,
		// requirement and language. Any other title sees none of these.
		var self = alliance.members.Get (PlayerData.inst.uid);
        m_ChangeSymbol.gameObject.SetActive(self.title == DB.AllianceTitle.Highlord);
        m_Headers[CHANGE_NAME].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord);
        m_Headers[CHANGE_TAG].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord);
        m_Headers[CHANGE_SLOGAN].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord || self.title == DB.AllianceTitle.Duke);
        m_Headers[RECRUITMENT].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord || self.title == DB.AllianceTitle.Duke);
        m_Headers[REQUIREMENT].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord || self.title == DB.AllianceTitle.Duke);
        m_Headers[LANGUAGE].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord || self.title == DB.AllianceTitle.Duke);
		m_Headers[RANKING].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord);
        m_Headers[FORTRESS_NAME].gameObject.SetActive(self.title == DB.AllianceTitle.Highlord);
        
        m_Table.Reposition ();
	}

	private void OnItemChanged ()
	{
		m_Table.Reposition ();
	}

	public void OnCustomizePressed ()
	{			
		var alliance = PlayerData.inst.allianceData;
		var dialog = PopupManager.Instance.Open<AllianceSymbolPopup> ("AllianceSymbolPopup");		
		dialog.Initialize (alliance.allianceSymbolCode, (long symbol) => {
			// Previews the picked symbol at once, then sends it along with the alliance's current
			// other settings. The reply, whatever its result, redraws the symbol from the alliance
			// data.
			m_AllianceSymbol.SetSymbols (symbol);
			AllianceManager.Instance.Customize (alliance.allianceName, alliance.allianceAcronym, symbol, alliance.language, alliance.publicMessage, alliance.powerLimit, alliance.isPirvate, delegate (bool ret, object data) {								
				m_AllianceSymbol.SetSymbols (alliance.allianceSymbolCode);
			});
		});
	}
}
