/*
 * Popup for sending an application message to one alliance: OnShow stores the alliance id from its
 * Parameter and clears the input, Update enables Send only while the text is non-empty, and Send
 * closes the popup and then submits the id and text through AllianceManager.
 */
using I2.Loc;

using UI;


public class AllianceApplication : UI.Popup
{	
	public class Parameter : UI.Popup.PopupParameter
	{
		public long allianceId;
	}

	public UIInput m_MessageInput;
	public UIButton m_SendButton;

	private long m_AllianceID;

	public override void OnShow(UIControler.UIParameter orgParam)
	{		
		base.OnShow (orgParam);
		Parameter param = orgParam as Parameter;
		m_AllianceID = param.allianceId;
		m_SendButton.isEnabled = false;

		m_MessageInput.defaultText = ScriptLocalization.Get("alliance_application_message_placeholder", true);
		m_MessageInput.value = string.Empty;
	}

	public void OnCloseClicked(){
		UIManager.inst.ClosePopup (ID);
	}

	public void OnSendClicked(){
		OnCloseClicked ();
		AllianceManager.Instance.ApplyComment (m_AllianceID, m_MessageInput.value);
	}

	void Update()
	{
		// This runs every frame, so the button follows each edit without needing an input change
		// event.
		m_SendButton.isEnabled = ( m_MessageInput.value.Length > 0 );
	}
}
