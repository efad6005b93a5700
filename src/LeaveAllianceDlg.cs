/*
 * Drives a two-step leave-alliance confirmation. Show resets to step one and stores the alliance
 * and the finish callback. Pressing leave switches to step two, showing a warning if the player
 * still has resources stored in the alliance warehouse. Confirming asks AllianceManager to leave;
 * the reply hides the panel, shows a toast naming the alliance on success, and reports the outcome
 * through the callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;


public class LeaveAllianceDlg : MonoBehaviour
{
	public GameObject m_Step1;
	public GameObject m_Step2;
	public UILabel m_confirmLabel;

	public UILabel m_item4;
	
	/// <summary>
	/// Set by Show and invoked on every exit path, so Show must run before any button is pressed.
	/// </summary>
	private Action<bool>  m_onFinish;
	private AllianceData  m_alliance;

	public void Show(AllianceData alliance, Action<bool> onClose)
	{
		m_Step1.SetActive(true);
		m_Step2.SetActive(false);
		m_item4.text = Utils.XLAT("alliance_hero_hall_leave_alliance_description");
		
		m_alliance = alliance;
		
		m_onFinish = onClose;
	}
	public void OnLeaveAlliancePressed()
	{
		
		AllianceWareHouseData wareHouse = DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseData();
		
		// The warning text is chosen when the player's stored weight is above zero.
		if(wareHouse != null && wareHouse.getResourceDataByUserId(PlayerData.inst.uid).TotalWeight > 0)
		{
			m_confirmLabel.text = I2.Loc.ScriptLocalization.Get("alliance_leave_storehouse_warning");
		}
		else
		{
			m_confirmLabel.text = I2.Loc.ScriptLocalization.Get("alliance_leave_confirm_description");
		}
		
		
		m_Step1.SetActive(false);
		m_Step2.SetActive(true);
	}
	public void ArYouSureCancel()
	{
		m_Step1.SetActive(true);
		m_Step2.SetActive(false);
	}
	
	public void AreYouSureYes()
	{
		AllianceManager.Instance.LeaveAlliance(PlayerData.inst.allianceId, AllianceGetInfoCallback);
	}
	
	private void AllianceGetInfoCallback(bool ret, object data)
	{
		// The panel is hidden on both outcomes before the callback runs.
		this.gameObject.SetActive(false);
		if(ret)
		{
			Dictionary<string, string> param2 = new Dictionary<string, string>();  
			param2["Alliance_Name"] = m_alliance.allianceName;
			
			ToastData toastData2 = ConfigManager.inst.DB_Toast.GetData("toast_alliance_leave");
			ToastArgs args2= new ToastArgs(toastData2, param2);
			ToastManager.Instance.AddToast("BASIC_TOAST", args2);
			m_onFinish(true);
		}
		else
			m_onFinish(false);
	}
	public void OnClosePressed()
	{
		this.gameObject.SetActive(false);
		m_onFinish(false);
	}
	
}
