/*
 * A popup that shows a summary of one alliance chosen by id: name with acronym, power, member
 * count, gift level and symbol. It hides its content, asks the server for the alliance's details,
 * then fills the labels from the local alliance table once the response arrives.
 */
using UnityEngine;
using System.Collections;
using DB;
using UI;

public class AllianceOverview : Popup {
	/// <summary>
	/// Carries the id of the alliance to show; OnOpen casts its parameter to this type.
	/// </summary>
	public class Parameter : PopupParameter
	{
		public long allianceId;
	}

	public UILabel m_AllianceNameLabel;
	public UILabel m_AlliancePowerLabel;
	public UILabel m_MemberCountLabel;
	public UILabel m_GiftLevelLabel;
	public UILabel m_HighlordNameLabel;
	public AllianceSymbol m_AllianceSymbol;
	public GameObject m_RootNode;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
		Parameter param = orgParam as Parameter;

		// The content stays hidden until the response callback fills the labels.
		m_RootNode.SetActive(false);

		Hashtable requestData = new Hashtable();
		requestData["alliance_id"] = param.allianceId;
		// The callback ignores the result flag, so the labels are filled from whatever the local
		// table holds even when the request fails.
		MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(requestData, (result, response) =>
		{
			m_RootNode.SetActive(true);
			UpdateUI(param.allianceId);
		}, true);
    }

	void UpdateUI(long allianceId)
	{
		AllianceData allianceData = DBManager.inst.DB_Alliance.Get(allianceId);

		// For example, acronym ABC and name Wolves give "(ABC) Wolves"; member count 12 of 50
		// gives "12/50".
		m_AllianceNameLabel.text = string.Format("({0}) {1}", allianceData.allianceAcronym, allianceData.allianceName);
		m_AlliancePowerLabel.text = allianceData.power.ToString();
		m_MemberCountLabel.text = string.Format("{0}/{1}", allianceData.memberCount, allianceData.memberMax);
		int giftLevel = ConfigManager.inst.DB_Gift_Level.GetLevelByPoints((int)allianceData.giftPoints);
		m_GiftLevelLabel.text = giftLevel.ToString();
		m_AllianceSymbol.SetSymbols(allianceData.allianceSymbolCode);
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup (this.ID);
	}
}
