/*
 * Lets the player choose a new three-byte alliance tag and pay for it. Each input change clears
 * the status, cancels any pending check and validates locally. A valid tag starts a coroutine that
 * waits half a second and then asks the server whether the tag is free. The reply sets m_TagOkay,
 * the status icon and the tip. UpdateButtons, run every frame from Update, enables the buttons
 * from that flag and prices the gold rename from the count of earlier changes.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections;
using UI;
using DB;

public class AllianceChangeTagHeader : AllianceCustomizeHeader
{
	[SerializeField]
	private UIInput m_TagInput;
	[SerializeField]
	private UISprite m_TagStatus;
	[SerializeField]
	private SpriteAnimation m_TagBusyIcon;
	[SerializeField]
	private UILabel m_TagTip;	
	[SerializeField]
	private UIButton m_TagChangeFree;
	[SerializeField]
	private UIButton m_TagChangeGold;
	[SerializeField]
	private UILabel m_TagChangeGoldPrice;


	private IEnumerator m_TagCoroutine = null;
	/// <summary>
	/// True only after the server has confirmed the current input. Every edit and each successful
	/// rename clear it, which disables both buttons.
	/// </summary>
	private bool m_TagOkay = false;

	protected override void UpdateUI ()
	{
		base.UpdateUI ();		
		m_TagInput.onValidate = new UIInput.OnValidate (TagInputValidator);
		m_TagInput.value = allianceData.allianceAcronym;
		ResetTagTip ();									
		m_TagOkay = false;
		m_TagStatus.spriteName = string.Empty;

		UpdateButtons ();
	}

	private char TagInputValidator (string text, int charIndex, char addedChar)
	{
		// Returning '\0' drops typed spaces from the tag.
		if(addedChar == ' ')
			return '\0';
		return addedChar;
	}

	public void OnChangeName ()
	{
		if (IllegalWordsUtils.WarningIllegalWords(m_TagInput.value))
			return;

		AllianceManager.Instance.ChangeAllianceTag (m_TagInput.value, SetupAllianceCallback);
	}

	private void SetupAllianceCallback (bool ret, object data)
	{
		if (ret) {			
			m_TagOkay = false;
			UIManager.inst.toast.Show (Utils.XLAT ("toast_alliance_tag_changed"), null, 3f, false);
		}
	}


	// +++++ TAG check related.
	
	public void OnTagInputChanged ()
	{			
		m_TagBusyIcon.gameObject.SetActive (false);
		m_TagStatus.spriteName = string.Empty;
		m_TagOkay = false;

		if (m_TagCoroutine != null) {
			StopCoroutine (m_TagCoroutine);
			m_TagCoroutine = null;
		}
		
		var alliance = DBManager.inst.DB_Alliance.Get (PlayerData.inst.allianceId);

		byte[] namebuf = Encoding.UTF8.GetBytes (m_TagInput.value);
		// Counts UTF-8 bytes, so "ABC" passes, "AB" or "ABCD" fail, and a single three-byte
		// character also passes.
		if (namebuf.Length != 3) {
			m_TagStatus.spriteName = "red_cross";
			SetTagError (Utils.XLAT ("alliance_settings_change_tag_3_characters_condition"));
		} else if (m_TagInput.value == alliance.allianceAcronym) {
			m_TagStatus.spriteName = "red_cross";
			SetTagError (Utils.XLAT ("alliance_settings_change_tag_must_be_different_condition"));			
		} else {
			// The enumerator is kept so that a later edit within the half-second delay can stop it
			// before the request is sent.
			StartCoroutine (m_TagCoroutine = WaitAndCheckTag (m_TagInput.value));
		}
	}

	private IEnumerator WaitAndCheckTag (string newName)
	{
		m_TagBusyIcon.gameObject.SetActive (true);
		m_TagBusyIcon.RebuildSpriteList ();

		yield return new WaitForSeconds (0.5f);
		
		Hashtable htRequest = new Hashtable ();
		htRequest.Add ("name", newName);
		MessageHub.inst.GetPortByAction ("Alliance:checkAllianceAcronymAvailable").SendLoader (htRequest, CheckTAGCallback, true, false);			
		// Cleared after sending, so a later edit does not try to stop a finished coroutine.
		m_TagCoroutine = null;
	}

	private void CheckTAGCallback (bool ret, object data)
	{
		// Any exception here is swallowed, such as data not being a Hashtable on failure, and the
		// icon and tip stay as they were set up to that point.
		try {			
			m_TagBusyIcon.gameObject.SetActive (false);
			if (ret) {
				m_TagOkay = true;
				m_TagStatus.spriteName = "green_tick";
				ResetTagTip ();		
			} else {							
				m_TagOkay = false;
				m_TagStatus.spriteName = "red_cross";
				Hashtable hash = data as Hashtable;
				SetTagError (hash ["errmsg"] as string);
			}
		} catch {
		}
	}

	private void ResetTagTip ()
	{
		m_TagTip.text = Utils.XLAT ("alliance_settings_change_nickname_conditions");
		m_TagTip.color = new Color (1.0f * 177 / 255, 1.0f * 177 / 255, 1.0f * 177 / 255);
	}

	private void SetTagError (string errmsg)
	{
		m_TagTip.text = errmsg;
		m_TagTip.color = Color.red;
	}

	private void UpdateButtons ()
	{
		DB.AllianceInfoStatsData changeNamedData = DBManager.inst.DB_AllianceStats.Get (PlayerData.inst.allianceId, "edit_alliance_acronym");
		// The stats entry counts earlier tag changes. With none recorded the count is zero, which
		// shows the free button instead of the gold one.
		int changedCount = changeNamedData == null ? 0 : (int)changeNamedData.value;

		bool zero = changedCount == 0;
		m_TagChangeFree.gameObject.SetActive (zero);
		m_TagChangeGold.gameObject.SetActive (!zero);

		m_TagChangeFree.isEnabled = m_TagOkay;
		m_TagChangeGold.isEnabled = m_TagOkay;

		GameConfigInfo baseInfo = ConfigManager.inst.DB_GameConfig.GetData ("alliance_tag_rename_price_base");		
		GameConfigInfo additionInfo = ConfigManager.inst.DB_GameConfig.GetData ("alliance_tag_rename_price_addition");
		GameConfigInfo maxInfo = ConfigManager.inst.DB_GameConfig.GetData ("alliance_tag_rename_price_max");

		int price_base = baseInfo.ValueInt;
		int price_addition = additionInfo.ValueInt;
		int price_max = maxInfo.ValueInt;

		// Each earlier change beyond the first adds price_addition, capped at price_max. For
		// example, base 100, addition 50, max 500 and 3 changes give 100 + 2 × 50 = 200.
		int goldNeeded = price_base + (changedCount - 1) * price_addition;
		goldNeeded = Math.Min (goldNeeded, price_max);
		m_TagChangeGoldPrice.text = Utils.FormatThousands (goldNeeded.ToString ());
	}

	void Update ()
	{
		UpdateButtons ();		
	}	
}
