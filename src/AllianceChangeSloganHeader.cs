/*
 * Edits the alliance motto. UpdateUI shows the current message and installs a validator, and
 * OnSave rejects text flagged by IllegalWordsUtils before sending the new message with the
 * alliance's existing language and privacy flag.
 */
using System.Text;
using UnityEngine;
using UI;

public class AllianceChangeSloganHeader : AllianceCustomizeHeader
{	
	[SerializeField]
	private UIInput m_MessageInput;	

	protected override void UpdateUI ()
	{
		base.UpdateUI ();
		m_MessageInput.defaultText = I2.Loc.ScriptLocalization.Get ("alliance_no_motto_description", true);
		m_MessageInput.value = allianceData.publicMessage;		
		m_MessageInput.onValidate = new UIInput.OnValidate (InputValidator);
	}

	public void OnSave ()
	{	
		if (IllegalWordsUtils.WarningIllegalWords(m_MessageInput.value))
			return;

		AllianceManager.Instance.SetupAllianceInfo (allianceData.language, 
			string.IsNullOrEmpty (m_MessageInput.value) ? string.Empty : m_MessageInput.value, 
			allianceData.isPirvate, 
			SetupAllianceCallback);
	}

	private void SetupAllianceCallback (bool ret, object data)
	{
		if (ret) {			
			m_MessageInput.value = allianceData.publicMessage;
			UIManager.inst.toast.Show (Utils.XLAT ("toast_alliance_motto_changed"), null, 3f, false);
		}
	}

	private char InputValidator (string text, int charIndex, char addedChar)
	{
		// Measures the text before the new character in UTF-8 bytes. Once that exceeds 300 bytes,
		// or for any newline, '\0' is returned and the character is not added.
		byte[] temp = System.Text.Encoding.UTF8.GetBytes (text);
		if(temp.Length > 300)
			return '\0';
		else if(addedChar != '\n')
			return addedChar;
		return '\0';
	}

}
