/*
 * Both buttons return to the previous dialog; nothing else happens here.
 */
using UnityEngine;
using UI;

public class AllianceNoMarketplaceDlg : Dialog
{
	#region callbacks
	public void OnBackButtonPressed()
	{
		UIManager.inst.BackToPreDlg();
	}
	
	public void OnCloseButtonPressed()
	{
		UIManager.inst.BackToPreDlg();
	}
	#endregion
}
