using UnityEngine;
using System;
using System.Collections.Generic;
using NLPTrans;
using Chat;
using DB;
using UI;
using I2.Loc;

public class ChatBar : MonoBehaviour
{
    public GameObject coordinateTemple;
    public int index;

    private ChatMessage _sendMessage;

    private long _sendTime;

    [SerializeField] private Panel panel;

    private bool _isTranslated;
    private string _displayingIconSymbol;
    public Action<ChatMessage> onPortaitClick;
    public Action<ChatMessage> onBarClick;
    public Action<int> onTranslateEnd;

    private bool isTranslated
    {
        // Reads through to the message, so the state survives when this bar is reused for another
        // row showing the same message.
        get { return _sendMessage.showTranslated; }
        // The assigned value is ignored; the label always reflects the message's current
        // showTranslated flag, so that flag must be set before assigning.
        set
        {

            if (_sendMessage.showTranslated)
            {
                panel.BT_translate_text.alignment = NGUIText.Alignment.Left;
                panel.BT_translate_text.text = ScriptLocalization.GetWithMultyContents("chat_original_lang_description",
                    true, Utils.XLAT("translated_lang_" + _sendMessage.language));
            }
            else
            {
                panel.BT_translate_text.alignment = NGUIText.Alignment.Left;
                panel.BT_translate_text.text = Utils.XLAT("language_status_original");
            }
        }
    }

    /// <summary>
    /// Name before text, then the relative time, then the portrait; the portrait step
    /// post-processes the message label, so the text must already be set.
    /// </summary>
    public void SetInfo(ChatMessage message)
    {
        _sendMessage = message;
        SetName(message);
        _sendTime = message.sendTime;
        SetMessage(message);
        FormatTime();
        // Only one of the two layouts is visible; every other step fills both so either can show.
        panel.SenderContainer.gameObject.SetActive(message.senderUid == PlayerData.inst.uid);
        panel.OthersContainer.gameObject.SetActive(message.senderUid != PlayerData.inst.uid);
        DrawIcon();
        // Paired with the unsubscribe in Reset; calling SetInfo again without Reset adds a second
        // handler on this message.
        _sendMessage.onTranslateEnd += OnTranslateEnd;
    }


    public void DrawIcon()
    {
        panel.Other_Mute_Admin_Tip.gameObject.SetActive(false);
        panel.Sender_Mute_Admin_Tip.gameObject.SetActive(false);
        // A moderator's plain message gets the fixed moderator portrait with no frame background;
        // moderator messages carrying trace data fall through to the normal portrait path.
        if (_sendMessage.isMod && _sendMessage.traceData.type == ChatTraceData.TraceType.Empty)
        {
            BuilderFactory.Instance.HandyBuild(panel.Sender_userIcon, "Texture/Hero/Portrait_Icon/head_Mod");
            BuilderFactory.Instance.HandyBuild(panel.Other_userIcon, "Texture/Hero/Portrait_Icon/head_Mod");
            LordTitlePayload.Instance.ApplyUserAvator(panel.Sender_userIcon, 0, 1);
            LordTitlePayload.Instance.ApplyUserAvator(panel.Other_userIcon, 0, 1);

            NGUITools.SetActive(panel.Other_portraitBG.gameObject, false);
            NGUITools.SetActive(panel.Sender_protraitBG.gameObject, false);

            ChatMessage message = _sendMessage;
            if (message.senderUid == PlayerData.inst.uid)
            {
                // Emoji and coordinate processing only runs for plain text; report and link rows
                // keep their text as set.
                if (ShouldProcessLabel(message))
                {
                    EmojiManager.Instance.ProcessEmojiLabel(panel.Sender_msg);
                    UILabelPostProcess.ProcessCoordinate(panel.Sender_msg, coordinateTemple);
                }
            }
            else
            {
                if (ShouldProcessLabel(message))
                {
                    EmojiManager.Instance.ProcessEmojiLabel(panel.Other_msg);
                    UILabelPostProcess.ProcessCoordinate(panel.Other_msg, coordinateTemple);
                }
            }
        }
        else
        {
            NGUITools.SetActive(panel.Other_portraitBG.gameObject, true);
            NGUITools.SetActive(panel.Sender_protraitBG.gameObject, true);

            ChatMessage message = _sendMessage;
            if (message.senderUid == PlayerData.inst.uid)
            {
                CustomIconLoader.Instance.requestCustomIcon(
                    panel.Sender_userIcon,
                    DB.UserData.GetPortraitIconPath(message.senderIcon),
                    message.senderCustomIconUrl
                );
                // Own row uses the local player's current lord title rather than the one stored on
                // the message.
                LordTitlePayload.Instance.ApplyUserAvator(panel.Sender_userIcon, PlayerData.inst.userData.LordTitle, 11);

                if (ShouldProcessLabel(message))
                {
                    EmojiManager.Instance.ProcessEmojiLabel(panel.Sender_msg);
                    UILabelPostProcess.ProcessCoordinate(panel.Sender_msg, coordinateTemple);
                }
            }
            else
            {
                CustomIconLoader.Instance.requestCustomIcon(
                    panel.Other_userIcon,
                    DB.UserData.GetPortraitIconPath(message.senderIcon),
                    message.senderCustomIconUrl
                );
                LordTitlePayload.Instance.ApplyUserAvator(panel.Other_userIcon, message.senderLordTitle, 11);

                if (ShouldProcessLabel(message))
                {
                    EmojiManager.Instance.ProcessEmojiLabel(panel.Other_msg);
                    UILabelPostProcess.ProcessCoordinate(panel.Other_msg, coordinateTemple);
                }
            }
        }
    }

    /// <summary>
    /// Must run before the bar is bound to another message so the old translation callback stops
    /// firing into this row.
    /// </summary>
    public void Reset()
    {
        _displayingIconSymbol = string.Empty;

        if (_sendMessage != null)
        {
            _sendMessage.onTranslateEnd -= OnTranslateEnd;
        }

        // Removes children spawned by emoji and coordinate processing; walks backwards because
        // DestroyImmediate removes a child at once and would shift later indices.
        for (int i = panel.Sender_msg.transform.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.DestroyImmediate(panel.Sender_msg.transform.GetChild(i).gameObject);
        }

        for (int i = panel.Other_msg.transform.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.DestroyImmediate(panel.Other_msg.transform.GetChild(i).gameObject);
        }
    }

    public void FormatTime()
    {
        // Elapsed whole minutes between server time and send time, truncated toward zero; a send
        // time in the future gives a negative count, which falls into the "less than a minute"
        // text.
        long minutes = (NetServerTime.inst.ServerTimestamp - _sendTime) / 60;
        long m1, d, h, m;
        const long MonthMinutes = 30 * 24 * 60;
        const long DayMinutes = 24 * 60;
        const long HourMinutes = 60;
        bool flagDisplay = false;
        bool flagDisplayMin = flagDisplay;
        bool flagDisplayHours = flagDisplay;
        bool flagDisplayDays = flagDisplay;
        bool flagDisplayMonths = flagDisplay;

        // Peels units off largest first, using 30-day months. Example: 100,000 minutes is 2
        // months, 9,600 left; then 6 days, 960 left; then 16 hours, 0 minutes.
        m1 = minutes / MonthMinutes;
        minutes -= m1 * MonthMinutes;
        // Each nested assignment makes every smaller unit's flag true once a larger unit is
        // non-zero, so flagDisplayMin is true whenever any unit at all is non-zero.
        flagDisplayMonths = flagDisplayMonths || (flagDisplayDays = flagDisplayDays || (flagDisplayHours = flagDisplayHours || (flagDisplayMin = flagDisplayMin || m1 > 0)));

        d = minutes / DayMinutes;
        minutes -= d * DayMinutes;
        flagDisplayDays = flagDisplayDays || (flagDisplayHours = flagDisplayHours || (flagDisplayMin = flagDisplayMin || d > 0));

        h = minutes / HourMinutes;
        minutes -= h * HourMinutes;
        flagDisplayHours = flagDisplayHours || (flagDisplayMin = flagDisplayMin || h > 0);

        m = minutes;
        flagDisplayMin = flagDisplayMin || (m > 0);
        // Only when months, days, hours and minutes are all zero is the elapsed time under a
        // minute.
        if (!flagDisplayMin)
        {
            panel.Sender_time.text = panel.Other_time.text = Utils.XLAT("chat_time_less_than_min");
        }
        else
        {
            // Months are counted but never passed to the format; with the 100,000-minute example
            // the text shows 16 hours and omits the 2 months and 6 days, since the month remainder
            // still holds them.
            Dictionary<string, string> haha = new Dictionary<string, string>();

            haha.Add("d", d > 0 ? d.ToString() + Utils.XLAT("chat_time_day") : string.Empty);
            haha.Add("h", h > 0 ? h.ToString() + Utils.XLAT("chat_time_hour") : string.Empty);

            haha.Add("m", m > 0 ? m.ToString() + Utils.XLAT("chat_time_min") : string.Empty);

            // Both labels get the same text so whichever container is active shows it.
            panel.Sender_time.text = panel.Other_time.text = ScriptLocalization.GetWithPara("chat_time_display", haha, true);
        }
    }

    private void SetName(ChatMessage message)
    {
        // Same moderator rule as DrawIcon: only plain-text moderator messages show the raw sender
        // name and hide VIP and artifact.
        if (message.isMod && message.traceData.type == ChatTraceData.TraceType.Empty)
        {
            panel.Sender_userName.text = panel.Other_userName.text = message.senderName;
            panel.Sender_VIP_Level.gameObject.SetActive(false);
            panel.Other_VIP_Level.gameObject.SetActive(false);

            panel.Other_Artifact.gameObject.SetActive(false);
            panel.Sender_Artifact.gameObject.SetActive(false);
        }
        else
        {
            panel.Sender_userName.text = panel.Other_userName.text = message.fullName;

            if (message.senderVipLevel > 0)
            {
                panel.Sender_VIP_Level.gameObject.SetActive(true);
                panel.Other_VIP_Level.gameObject.SetActive(true);
                panel.Sender_VIP_Level.text = panel.Other_VIP_Level.text = string.Format("VIP{0}", message.senderVipLevel);
            }
            else
            {
                panel.Sender_VIP_Level.text = panel.Other_VIP_Level.text = string.Empty;
                panel.Sender_VIP_Level.gameObject.SetActive(false);
                panel.Other_VIP_Level.gameObject.SetActive(false);
            }

            if (message.senderArtifactID > 0)
            {
                // Assumes the artifact table has an entry for every positive id; a missing one
                // would leave artifactInfo null here.
                ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(message.senderArtifactID);
                panel.Other_Artifact.gameObject.SetActive(true);
                panel.Sender_Artifact.gameObject.SetActive(true);
                BuilderFactory.Instance.HandyBuild(panel.Other_Artifact, artifactInfo.ImagePath);
                BuilderFactory.Instance.HandyBuild(panel.Sender_Artifact, artifactInfo.ImagePath);
            }
            else
            {
                panel.Other_Artifact.gameObject.SetActive(false);
                panel.Sender_Artifact.gameObject.SetActive(false);
            }
        }

        // The title rows change width when VIP or artifact toggle, so the tables are asked to lay
        // out again.
        panel.Other_Title_Table.repositionNow = true;
        panel.Sender_Title_Table.repositionNow = true;
    }

    private void SetMessage(ChatMessage message)
    {
        string rawMsg = message.text;

        panel.Sender_msg.alignment = NGUIText.Alignment.Left;
        panel.Other_msg.alignment = NGUIText.Alignment.Left;

        // Speaker messages are checked before the trace type, so a speaker message with trace data
        // still renders as plain text with the loudspeaker icon.
        if (message.traceData.isSpeaker)
        {
            panel.Sender_msg.text = panel.Other_msg.text = rawMsg;

            panel.Other_front_icon.gameObject.SetActive(true);
            panel.Sender_front_icon.gameObject.SetActive(true);

            panel.Other_tail_icon_container.gameObject.SetActive(false);
            panel.Sender_tail_icon_container.gameObject.SetActive(false);

            panel.Other_background.color = panel.OtherBackgroundColoer;
            panel.Sender_background.color = panel.SenderBackgroundColor;
            panel.Other_front_icon.spriteName = panel.Sender_front_icon.spriteName = "icon_loud_speaker";
        }
        else if (message.traceData.type == ChatTraceData.TraceType.Empty)
        {
            panel.Sender_msg.text = panel.Other_msg.text = rawMsg;

            panel.Other_tail_icon_container.gameObject.SetActive(false);
            panel.Sender_tail_icon_container.gameObject.SetActive(false);

            panel.Other_front_icon.gameObject.SetActive(false);
            panel.Sender_front_icon.gameObject.SetActive(false);

            panel.Other_background.color = panel.OtherBackgroundColoer;
            panel.Sender_background.color = panel.SenderBackgroundColor;

            if (message.isMod)
            {
                panel.Sender_background.color = panel.SystemBackgroundColor;
                panel.Other_background.color = panel.SystemBackgroundColor;
            }
        }
        else if (message.traceData.type == ChatTraceData.TraceType.NoDefined)
        {
            // An unknown trace type shows a fixed notice instead of the raw text.
            panel.Sender_msg.text = panel.Other_msg.text = Utils.XLAT("old_version_cannot_do_this_description");

            panel.Other_tail_icon_container.gameObject.SetActive(false);
            panel.Sender_tail_icon_container.gameObject.SetActive(false);

            panel.Other_front_icon.gameObject.SetActive(false);
            panel.Sender_front_icon.gameObject.SetActive(false);

            panel.Other_background.color = panel.SystemBackgroundColor;
            panel.Sender_background.color = panel.SystemBackgroundColor;
        }
        else
        {
            panel.Other_background.color = panel.SystemBackgroundColor;
            panel.Sender_background.color = panel.SystemBackgroundColor;

            // Trailing newline leaves room below the text for the tail icon row.
            panel.Sender_msg.text = panel.Other_msg.text = string.Format("{0}\n", rawMsg);

            panel.Other_front_icon.gameObject.SetActive(true);
            panel.Sender_front_icon.gameObject.SetActive(true);

            // Speaker messages never reach this branch, so the horn icon is the one used here.
            if (message.traceData.isSpeaker == false)
            {
                panel.Sender_front_icon.spriteName = panel.Other_front_icon.spriteName = "icon_horn";
            }
            else
            {
                panel.Sender_front_icon.spriteName = panel.Other_front_icon.spriteName = "icon_loud_speaker";
            }

            panel.Other_tail_icon_container.gameObject.SetActive(true);
            panel.Sender_tail_icon_container.gameObject.SetActive(true);
            switch (message.traceData.type)
            {
                case ChatTraceData.TraceType.WarReport_Attack:
                case ChatTraceData.TraceType.WarReport_BeAttack:
                case ChatTraceData.TraceType.WarReport_Rally:
                case ChatTraceData.TraceType.WarReport_BeRally:
                case ChatTraceData.TraceType.WarReport_Scout:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_battle_report";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_view_battle_report");
                    break;
                }
                case ChatTraceData.TraceType.MagicReport_Attack:
                case ChatTraceData.TraceType.MagicReport_BeAttack:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_battle_report";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_view_details");
                    break;
                }
                case ChatTraceData.TraceType.Forge:
                case ChatTraceData.TraceType.ForgeDK:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_equipment_report";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_view_equipment_details");
                    break;
                }
                case ChatTraceData.TraceType.Rally:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_rally_report";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_alliance_join_rally");
                    break;
                }
                case ChatTraceData.TraceType.CasinoCard:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_share_casino";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_tavern_wheel_reward_link");
                    break;
                }
                case ChatTraceData.TraceType.Bookmark:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_position_report";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_view_coordinates");
                    break;
                }
                case ChatTraceData.TraceType.EquimentEnhance:
                case ChatTraceData.TraceType.EquimentEnhanceDK:
                {
                    panel.Sender_tail_icon.spriteName = panel.Other_tail_icon.spriteName = "icon_chat_equipment_report";
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("chat_view_equipment_details");
                    break;
                }
                case ChatTraceData.TraceType.AllianceSacrifice_Start:
                {
                    // Hides the tail icon; a later row reusing this bar keeps it hidden, since no
                    // other case turns it back on.
                    panel.Sender_tail_icon.gameObject.SetActive(false);
                    panel.Other_tail_icon.gameObject.SetActive(false);
                    panel.Sender_tail_icon_text.text = panel.Other_tail_icon_text.text = Utils.XLAT("alliance_hero_hall_participate_in_ceremony");
                    break;
                }
                default:
                {
                    // Unlisted trace types drop the trailing newline and hide the tail row.
                    panel.Sender_msg.text = panel.Other_msg.text = string.Format("{0}", rawMsg);
                    panel.Other_tail_icon_container.gameObject.SetActive(false);
                    panel.Sender_tail_icon_container.gameObject.SetActive(false);
                    break;
                }
            }
        }

        // Translation is offered only for plain text messages.
        panel.BT_translate.gameObject.SetActive(message.traceData.type == ChatTraceData.TraceType.Empty);
        isTranslated = _sendMessage.showTranslated;
    }

    bool ShouldProcessLabel(ChatMessage message)
    {
        return message.traceData.type == ChatTraceData.TraceType.Empty;
    }

    public void OnPortaitClick()
    {
        if (_sendMessage != null && onPortaitClick != null)
        {
            onPortaitClick(_sendMessage);
        }
    }

    public void OnBarClick()
    {
        if (_sendMessage != null)
        {
            if (_sendMessage.traceData.type == ChatTraceData.TraceType.Empty)
            {
                ClipboardPopup.Parameter parameter = new ClipboardPopup.Parameter();
                parameter.uid = _sendMessage.senderUid;
                parameter.str = _sendMessage.chatText;
                // Reporting is offered only when the sender has a custom icon URL, and never for
                // one's own message.
                parameter.reportAble = !String.IsNullOrEmpty(_sendMessage.senderCustomIconUrl);
                parameter.sourceText = _sendMessage.chatText;
                parameter.machineTargetText = _sendMessage.translateText;
                parameter.targetLanguage = Language.TranslateTarget;
                parameter.sourceLanguage = _sendMessage.language;

                if (_sendMessage.senderUid == PlayerData.inst.uid)
                {
                    parameter.reportAble = false;
                }
                UIManager.inst.OpenPopup("ClipboardPopup", parameter);
            }
            else
            {
                // Another player's link is always opened; one's own opens only for the listed
                // types, so equipment shares are not opened from one's own row.
                if (_sendMessage.senderUid != PlayerData.inst.uid)
                {
                    OnFunctionClick();
                }
                else
                {
                    if (_sendMessage.traceData.type == ChatTraceData.TraceType.WarReport_Attack
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.WarReport_BeAttack
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.WarReport_Rally
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.WarReport_BeRally
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.WarReport_Scout
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.CasinoCard
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.MagicReport_Attack
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.MagicReport_BeAttack
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.Rally
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.Bookmark
                        || _sendMessage.traceData.type == ChatTraceData.TraceType.AllianceSacrifice_Start)
                    {
                        OnFunctionClick();
                    }
                }
            }
        }

        // Fires for every click, even when no message is bound, in which case it passes null.
        if (onBarClick != null)
        {
            onBarClick(_sendMessage);
        }
    }

    public void OnTranslateClick()
    {
        // Toggling back shows the original text stored on the message.
        if (isTranslated)
        {
            if (index == 8)
            {
                Debug.Log("Transed: " + index + ":" + isTranslated + ":" + _sendMessage.chatText + ":" + _sendMessage.translateText);
            }
            panel.Other_msg.text = _sendMessage.chatText;

            EmojiManager.Instance.ProcessEmojiLabel(panel.Other_msg);
            UILabelPostProcess.ProcessCoordinate(panel.Other_msg, coordinateTemple);
            _sendMessage.showTranslated = false;
            isTranslated = !isTranslated;
        }
        else if(!string.IsNullOrEmpty(_sendMessage.translateText) && _sendMessage.translateType == Language.TranslateTarget )
        {
            panel.Other_msg.text = _sendMessage.translateText;

            EmojiManager.Instance.ProcessEmojiLabel(panel.Other_msg);
            UILabelPostProcess.ProcessCoordinate(panel.Other_msg, coordinateTemple);
            _sendMessage.showTranslated = true;
            isTranslated = !isTranslated;
            if (index == 8)
            {
                Debug.Log("Already trans" + index + ":" + isTranslated + ":" + _sendMessage.chatText +
                          ":" + _sendMessage.translateText);
            }
        }
        else
        {
            // The result is stored on the message that requested it; this bar's label is updated
            // only while the bar still shows that message.
            ChatMessage requestedMessage = _sendMessage;
            NLPUtils.Instance.TranslateAsyc(_sendMessage.chatText, Language.TranslateTarget, _sendMessage.language,
                _sendMessage.senderUid.ToString(), ChatDlg.openType.ToString(), (ret, text, lan) =>
                {
                    if (ret)
                    {
                        requestedMessage.translateText = text;
                        requestedMessage.language = lan;
                        requestedMessage.showTranslated = true;
                        if (_sendMessage == requestedMessage)
                        {
                            panel.Other_msg.text = text;

                            EmojiManager.Instance.ProcessEmojiLabel(panel.Other_msg);
                            UILabelPostProcess.ProcessCoordinate(panel.Other_msg, coordinateTemple);
                        }
                    }
                });
            if (index == 8)
            {
                Debug.Log("Transing:" + index + ":" + isTranslated + ":" + _sendMessage.chatText + ":" +
                          _sendMessage.translateText);
            }
            // Set right after the request, so a later click sees the new target even if the
            // request fails, and then retranslates while translateText is empty.
            _sendMessage.translateType = Language.TranslateTarget;
        }
    }

    void OnTranslateEnd()
    {
        if (onTranslateEnd != null)
        {
            onTranslateEnd(index);
        }
    }

    public void OnFunctionClick()
    {
        ChatMessageManager.OnChatMessageClick(_sendMessage.traceData);
    }

    /// <summary>
    /// Refreshes the relative time every second while the row is enabled.
    /// </summary>
    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public void OnDisable()
    {
        // Skips the unsubscribe when the ticker is gone, for example during shutdown.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public void Release()
    {
        _displayingIconSymbol = string.Empty;
    }

    public void OnSecond(int serverTime)
    {
        FormatTime();
        if (index == 8)
        {
            Debug.Log("Second:" + index + ":" + isTranslated + ":" + _sendMessage.chatText + ":" +
                      _sendMessage.translateText);
        }
    }

    public void OnSelfMsgClick()
    {
        OnBarClick();
    }

    public void OnOtherMsgClick()
    {
        OnBarClick();
    }

    [Serializable]
    protected class Panel
    {
        // for Other users

        public Transform OthersContainer;

        public UILabel calcText;
        public UILabel Other_userName;
        public UITexture Other_userIcon;
        public UILabel Other_time;
        public UILabel Other_VIP_Level;
        public UITexture Other_Artifact;
        public GameObject Other_Mute_Admin_Tip;
        public UISprite Other_portraitBG;
        public UILabel Other_msg;
        public UITable Other_Title_Table;
        public Transform Other_tail_icon_container;
        public UISprite Other_tail_icon;
        public UILabel Other_tail_icon_text;
        public UISprite Other_front_icon;
        public UISprite Other_background;

        public UIButton BT_translate;
        public UILabel BT_translate_text;

        // for Senders
        public Transform SenderContainer;

        public UILabel Sender_userName;
        public UITexture Sender_userIcon;
        public GameObject Sender_Mute_Admin_Tip;
        public UISprite Sender_protraitBG;
        public UILabel Sender_time;
        public UILabel Sender_VIP_Level;
        public UITexture Sender_Artifact;
        public UILabel Sender_msg;
        public UITable Sender_Title_Table;
        public Transform Sender_tail_icon_container;
        public UISprite Sender_tail_icon;
        public UILabel Sender_tail_icon_text;
        public UISprite Sender_front_icon;
        public UISprite Sender_background;
        public Color SenderBackgroundColor;

        public Color OtherBackgroundColoer;
        public Color SystemBackgroundColor;

        public Transform Sender_translateContainer;
    }
}
