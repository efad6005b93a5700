/*
 * A tip that recommends one alliance from search data, showing its tagged name, language and
 * creator portrait. It closes itself after five minutes unless it is closed first. Join first
 * requests the alliance's details, then sends the join request and shows a toast on success. Every
 * Hide, manual or automatic, stops the timer and calls the onHide callback given to Show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;

public class AllianceRecommendTip : MonoBehaviour
{
    /// <summary>
    /// The auto-close delay in seconds.
    /// </summary>
    private const float	FIVE_MINUTES = 300.0f;

    public UITexture m_Portrait;
    public UILabel m_AllianceName;
    public UILabel m_Language;
    
    private AllianceSearchItemData m_ItemData;
    private Coroutine m_AutoCloseCoroutine;
    
    private System.Action m_OnHide;

    public void Show(AllianceSearchItemData itemData, System.Action onHide)
    {
        m_ItemData = itemData;
        
        m_OnHide = onHide;
        
        // The object is activated before StartCoroutine because Unity cannot start a coroutine on
        // an inactive object.
        gameObject.SetActive(true);
    
        m_AutoCloseCoroutine = StartCoroutine(AutoCloseJob());

        m_AllianceName.text = $"[{m_ItemData.tag}]{m_ItemData.name}";
        
        var dict = new Dictionary<string, string>();
	    dict.Add("0", Language.Instance.GetLanguageName(m_ItemData.language));
	    // The language name fills the "0" parameter of the localized "id_language_lang" text.
	    m_Language.text = I2.Loc.ScriptLocalization.GetWithPara ("id_language_lang", dict);
        
        // The portrait path ends with the creator's portrait id, and the lord-title avatar is then
        // applied to the same texture.
        BuilderFactory.Instance.HandyBuild(m_Portrait, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + m_ItemData.creatorPortrait, null, true);
        LordTitlePayload.Instance.ApplyUserAvator(m_Portrait, m_ItemData.creatorLordTitleId, 1);
    }

    public void OnClosePressed()
    {
        Hide();
    }

    public void OnJoinPressed()
    {
        Hashtable requestData = new Hashtable();
		requestData["alliance_id"] = m_ItemData.allianceID;
		// The result flag is not checked, so the join request is sent whether or not the detail
		// request succeeded.
		MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(requestData, (result, response) =>
		{
			SendJoinRequest();
		}, true);
    }

    private void SendJoinRequest()
    {
        // On success the toast names the alliance found by PlayerData.inst.allianceId, not by
        // m_ItemData.
        AllianceManager.Instance.JoinAlliance(m_ItemData.allianceID, (ret, data) => {
			if (true == ret)
			{
                Hide();

                var allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);

                Dictionary<string, string> para = new Dictionary<string, string>();
                para["Alliance_Name"] = allianceData.allianceName;
                ToastData toastData = ConfigManager.inst.DB_Toast.GetData("toast_alliance_join");
                ToastArgs args = new ToastArgs(toastData, para);
                ToastManager.Instance.AddToast("BASIC_TOAST", args);
			}
		});
    }

	/// <summary>
	/// The field is cleared before Hide so that Hide does not try to stop the coroutine that is
	/// calling it.
	/// </summary>
	private IEnumerator AutoCloseJob()
	{
		yield return new WaitForSeconds(FIVE_MINUTES);
		m_AutoCloseCoroutine = null;
		Hide();
	}

	/// <summary>
	/// Hide deactivates the object, stops any pending auto-close and calls onHide each time it
	/// runs.
	/// </summary>
	public void Hide()
	{
        gameObject.SetActive(false);

		if (null != m_AutoCloseCoroutine)
		{
			StopCoroutine(m_AutoCloseCoroutine);
			m_AutoCloseCoroutine = null;
		}

		if (null != m_OnHide)
		{
			m_OnHide();
		}
	}
}
