/*
 * Shows one message of a player mail thread: the filtered text, the sender's portrait with its
 * lord title, a toggle between the original and a machine translation, and a contact menu.
 * UpdateUI must run first, because it sets currentEntry, and every click handler acts on that
 * entry's text or sender uid. The translate toggle and the portrait popup then change the label,
 * or act on the sender through the contact manager, chat mute popup and mod mail.
 */
using System.Collections;
using UnityEngine;
using Unity.Linq;
using NLPTrans;
using DB;
using UI;

public class MailEntryView : MonoBehaviour
{
    public UILabel contentLabel;
    public UIButton portraitBtn;
    public UITexture icon;
    public GameObject frame;
    public UILabel translateTip;
    public GameObject coordinateTemple;

    public System.Action onUIChanged;

    const string POPUP_PATH = "Mail/MailContactFunctionPopUp";

    /// <summary>
    /// When true, UpdateUI shows a fixed moderator head and hides the frame instead of loading the
    /// sender's portrait. A change takes effect on the next UpdateUI.
    /// </summary>
    private bool useModPort = false;

    public bool UseModPortrait
    {
        set
        {
            useModPort = value;
        }
    }

    PlayerMessageEntry currentEntry;
    string originContent;
    /// <summary>
    /// True while the label shows the filtered original text. OnTranslateClick flips it only after
    /// a translation succeeds.
    /// </summary>
    bool displayOriginalContent = true;
    /// <summary>
    /// Keeps the last successful translation so the clipboard popup can offer it.
    /// </summary>
    string machineTargetText = string.Empty;
    public void UpdateUI(PlayerMessageEntry entry)
    {
        currentEntry = entry;
        originContent = currentEntry.content;
        if (currentEntry.sendToAll)
        {
            contentLabel.text = string.Format("{0}{1}", Utils.XLAT("mail_message_type_sent_to_all"), IllegalWordsUtils.Filter(originContent));
        }
        else
        {
            contentLabel.text = IllegalWordsUtils.Filter(originContent);
        }
        if (portraitBtn != null)
        {
            // The click handler is added only once, even when UpdateUI is called again.
            EventDelegate.Add(portraitBtn.onClick, OnPortraitClick);
        }

        // For the player's own messages, the current portrait comes from live player data rather
        // than from the entry.
        string portrait = currentEntry.fromUID == PlayerData.inst.uid ? PlayerData.inst.userData.portrait.ToString() : currentEntry.fromPortrait;

        if (useModPort)
        {
            BuilderFactory.Instance.HandyBuild(icon, "Texture/Hero/Portrait_Icon/head_Mod", null, true, false, string.Empty);
            NGUITools.SetActive(frame, false);
        }
        else
        {
            NGUITools.SetActive(frame, true);
            // Own messages take the icon and lord title from the player's live data, while other
            // messages use the values copied into the entry.
            if (currentEntry.fromUID == PlayerData.inst.uid)
            {
                CustomIconLoader.Instance.requestCustomIcon(icon, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait, PlayerData.inst.userData.Icon, false);
                LordTitlePayload.Instance.ApplyUserAvator(icon, PlayerData.inst.userData.LordTitle, 5);
            }
            else
            {
                CustomIconLoader.Instance.requestCustomIcon(icon, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + currentEntry.fromPortrait, currentEntry.fromIcon, false);
                LordTitlePayload.Instance.ApplyUserAvator(icon, currentEntry.fromLordTitleId, 5);
            }
        }
        if (translateTip != null)
        {
            translateTip.text = Utils.XLAT("language_status_original");
        }
        // Coordinates are processed and then emojis, after the text is set. Every later text
        // change repeats both steps.
        UILabelPostProcess.ProcessCoordinate(contentLabel, coordinateTemple);
		EmojiManager.Instance.ProcessEmojiLabel( contentLabel );
    }

    public void OnTranslateClick()
    {
        if (displayOriginalContent)
        {
            // Requests a translation of the raw, unfiltered content. The callback only changes the
            // view when it succeeds, so after a failure the label stays original and the next
            // click tries again.
            NLPUtils.Instance.TranslateAsyc(currentEntry.content, Language.TranslateTarget, "en", currentEntry.fromUID.ToString(), "mail", (succ, TargetText, lang) =>
            {
                if (succ)
                {
                    machineTargetText = TargetText;
                    contentLabel.text = (currentEntry.sendToAll ? Utils.XLAT("mail_message_type_sent_to_all") : string.Empty) + I2.Loc.ScriptLocalization.Get(TargetText);
                    if (translateTip != null)
                    {
                        translateTip.text = I2.Loc.ScriptLocalization.GetWithMultyContents("chat_original_lang_description", true, new string[] { Utils.XLAT("translated_lang_" + lang) });
                    }
                    displayOriginalContent = false;
                    UILabelPostProcess.ProcessCoordinate(contentLabel, coordinateTemple);
					EmojiManager.Instance.ProcessEmojiLabel( contentLabel );
                }
            });
        }
        else
        {
            displayOriginalContent = true;
            // The restored original is shown with the banned-word filter used in UpdateUI.
            contentLabel.text = (currentEntry.sendToAll ? Utils.XLAT("mail_message_type_sent_to_all") : string.Empty) + IllegalWordsUtils.Filter(currentEntry.content);
            if (translateTip != null)
            {
                translateTip.text = Utils.XLAT("language_status_original");
            }
            UILabelPostProcess.ProcessCoordinate(contentLabel, coordinateTemple);
			EmojiManager.Instance.ProcessEmojiLabel( contentLabel );
        }
        // Called on both branches without waiting for the translation result.
        if (onUIChanged != null)
        {
            onUIChanged();
        }
    }

    public void OnContentLabelClick()
    {
        // The popup gets the raw content along with any stored translation, and reporting is
        // turned off.
        UIManager.inst.OpenPopup("ClipboardPopup", new ClipboardPopup.Parameter {
			str = currentEntry.content,
			uid = currentEntry.fromUID,
			reportAble = false,
			sourceText = currentEntry.content,
			machineTargetText = machineTargetText,
			sourceLanguage = "en",
            targetLanguage = Language.TranslateTarget
		});
    }

    void OnPortraitClick()
    {
        // Every action offered by this popup targets the sender of currentEntry.
        MailContactFunctionPopUp popup = PopupManager.Instance.Open<MailContactFunctionPopUp>(POPUP_PATH);
        popup.Initailize(new EventDelegate(OnProfileClick), new EventDelegate(OnAddContactClick), new EventDelegate(OnBlockClick));
        popup.AddBanSpeakListener(new EventDelegate(OnBanClick));
        popup.AddModMailListener(new EventDelegate(OnModMailClick));
    }

    void OnProfileClick()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail",
            new PlayerProfileDlgDetail.Parameter { uid = currentEntry.fromUID },
            true,
            true,
            true);
    }

    void OnAddContactClick()
    {
        ContactManager.AddContact(currentEntry.fromUID, null);
    }

    void OnBlockClick()
    {
        ContactManager.BlockUser(currentEntry.fromUID, null);
    }

    void OnBanClick()
    {
        HubPort port = MessageHub.inst.GetPortByAction("Player:loadUserBasicInfo");
        Hashtable postData = new Hashtable();
        postData["target_uid"] = currentEntry.fromUID;
        // Sender info is loaded first, and the mute popup opens only when that request succeeds.
        // The name is left empty, and a fromPortrait that is not numeric leaves personIcon at 0.
        port.SendRequest(postData, (success, data) => 
	    {
	        if (success)
	        {
	            var param = new ChatMutePopup.Paramer();
	            param.personalName = string.Empty;
	            param.personalUid = currentEntry.fromUID;
		param.senderCustomIcon = currentEntry.fromIcon;
		param.personLordTitleId = currentEntry.fromLordTitleId;
		int.TryParse(currentEntry.fromPortrait, out param.personIcon);
		UIManager.inst.OpenPopup("Chat/ChatMutePopup", param);
	    }
	}, true);
    }

	void OnModMailClick() {
		// A user already cached locally is mailed at once. Otherwise basic info is requested and
		// the cache is read again. If the user is still missing, no mod mail is sent.
		var user = DBManager.inst.DB_User.Get(currentEntry.fromUID);
		if (user != null)
		{
			var recipients = new System.Collections.Generic.List<string>();
			recipients.Add(user.userName);
			PlayerData.inst.mail.SendModMail(currentEntry.fromUID, recipients);
		}
		else
		{
			HubPort port = MessageHub.inst.GetPortByAction("Player:loadUserBasicInfo");
			Hashtable postData = new Hashtable ();
			postData ["target_uid"] = currentEntry.fromUID;
			port.SendRequest (postData, (success, data) => 
			    {
			    if (success)
			    {
			        user = DBManager.inst.DB_User.Get(currentEntry.fromUID);
			        if (user != null)
			        {
			            var recipients = new System.Collections.Generic.List<string>();
			            recipients.Add(user.userName);
	            	            PlayerData.inst.mail.SendModMail(currentEntry.fromUID, recipients);
			        }
			    }
			}, true);
		}
	}

    /// <summary>
    /// Both the cached path and the loaded path end in OnBasicInfoLoaded, which reads its own uid
    /// from currentEntry.
    /// </summary>
    void LoadUserBasicInfo(long uid)
    {
        DB.UserData userData = DBManager.inst.DB_User.Get(uid);
        if (userData == null)
        {
            HubPort port = MessageHub.inst.GetPortByAction("Player:loadUserBasicInfo");
            Hashtable postData = new Hashtable();
            postData["target_uid"] = uid;
            port.SendLoader(postData, OnBasicInfoLoaded, true, false);
        }
        else
        {
            OnBasicInfoLoaded(true, null);
        }
    }

    void OnBasicInfoLoaded(bool result, System.Object args)
    {
        DB.UserData userData = DBManager.inst.DB_User.Get(currentEntry.fromUID);
        // The portrait and title are refreshed only when the stored portrait index is zero or
        // more.
        if (userData.portrait >= 0)
        {
            CustomIconLoader.Instance.requestCustomIcon(icon, userData.PortraitIconPath, userData.Icon, false);
            LordTitlePayload.Instance.ApplyUserAvator(icon, userData.LordTitle, 1);
        }
    }
}
