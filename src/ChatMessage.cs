using System;
using System.Collections;
using I2.Loc;

/// <summary>
/// One chat message: sender details, the raw text (or a localization key and its parameters for
/// system notices), the channel it went to, its link data and its translation state.
/// </summary>
public class ChatMessage
{
    public long senderUid;
    public string senderName = string.Empty;
    /// <summary>Sender's alliance tag, shown before the name.</summary>
    public string senderAcronym = string.Empty;
    public int senderIcon;
    public string senderCustomIconUrl = string.Empty;
    public int senderLordTitle;
    public int senderVipLevel;
    public long senderArtifactID;
    public long senderChannelId;
    public long receiveChannelId;
    public bool isMod;
    public long sendTime;

    /// <summary>The text as written.</summary>
    public string chatText = string.Empty;
    public string localizationKey = string.Empty;
    public Hashtable localizationParam;
    public ChatTraceData traceData = new ChatTraceData();

    /// <summary>Language the text was written in, and its translation once asked for.</summary>
    public string language = string.Empty;
    public string translateText = string.Empty;
    public string translateType = string.Empty;
    public bool showTranslated;
    public Action onTranslateEnd;

    /// <summary>"(tag)name", or the name alone without an alliance.</summary>
    public string fullName
    {
        get { return string.IsNullOrEmpty(senderAcronym) ? senderName : "(" + senderAcronym + ")" + senderName; }
    }

    /// <summary>What the message shows: the localized notice, the translation when shown, else the text.</summary>
    public string text
    {
        get
        {
            if (!string.IsNullOrEmpty(localizationKey))
            {
                System.Collections.Generic.Dictionary<string, string> para = new System.Collections.Generic.Dictionary<string, string>();
                if (localizationParam != null)
                    foreach (DictionaryEntry entry in localizationParam)
                        para[entry.Key.ToString()] = entry.Value == null ? string.Empty : entry.Value.ToString();
                return ScriptLocalization.GetWithPara(localizationKey, para, true);
            }
            return showTranslated && !string.IsNullOrEmpty(translateText) ? translateText : chatText;
        }
    }

    /// <summary>Fills the sender details from the local player.</summary>
    public void SetDefaultInfo()
    {
        PlayerData player = PlayerData.inst;
        DB.UserData user = player.userData;
        senderUid = player.uid;
        sendTime = NetServerTime.inst.ServerTimestamp;
        isMod = player.moderatorInfo != null && player.moderatorInfo.IsModerator;
        language = QuadaNo.Localization.Instance.CurrentLanguage;
        if (user == null)
            return;
        senderName = user.userName;
        senderIcon = (int)user.portrait;
        senderCustomIconUrl = user.Icon;
        senderLordTitle = (int)user.LordTitle;
        senderChannelId = user.channelId;
        senderVipLevel = player.hostPlayer != null && player.hostPlayer.VIPActive ? player.hostPlayer.VIPLevel : 0;
        DB.AllianceData alliance = player.allianceData;
        senderAcronym = alliance != null ? alliance.allianceAcronym : string.Empty;
    }

    /// <summary>The message as the chat service carries it (the form Decode reads).</summary>
    public Hashtable Encode()
    {
        return Utils.Hash("uid", senderUid, "name", senderName, "acronym", senderAcronym, "icon", senderIcon,
            "custom_icon", senderCustomIconUrl, "lord_title", senderLordTitle, "vip", senderVipLevel, "artifact", senderArtifactID,
            "from_channel", senderChannelId, "to_channel", receiveChannelId, "mod", isMod ? 1 : 0, "time", sendTime,
            "text", chatText, "lang", language, "loc_key", localizationKey, "loc_param", localizationParam, "trace", traceData.Encode());
    }

    /// <summary>A message as the server delivers it (the "chat_message" push).</summary>
    public static ChatMessage Decode(Hashtable table)
    {
        ChatMessage m = new ChatMessage();
        m.senderUid = Utils.TryParseLong(table, "uid");
        m.senderName = Convert.ToString(table["name"]) ?? string.Empty;
        m.senderAcronym = Convert.ToString(table["acronym"]) ?? string.Empty;
        m.senderIcon = (int)Utils.TryParseLong(table, "icon");
        m.senderCustomIconUrl = Convert.ToString(table["custom_icon"]) ?? string.Empty;
        m.senderLordTitle = (int)Utils.TryParseLong(table, "lord_title");
        m.senderVipLevel = (int)Utils.TryParseLong(table, "vip");
        m.senderArtifactID = Utils.TryParseLong(table, "artifact");
        m.senderChannelId = Utils.TryParseLong(table, "from_channel");
        m.receiveChannelId = Utils.TryParseLong(table, "to_channel");
        m.isMod = Utils.TryParseLong(table, "mod") != 0;
        m.sendTime = Utils.TryParseLong(table, "time");
        m.chatText = Convert.ToString(table["text"]) ?? string.Empty;
        m.language = Convert.ToString(table["lang"]) ?? string.Empty;
        m.localizationKey = Convert.ToString(table["loc_key"]) ?? string.Empty;
        m.localizationParam = table["loc_param"] as Hashtable;
        m.traceData.Decode(table["trace"] as Hashtable);
        return m;
    }
}
