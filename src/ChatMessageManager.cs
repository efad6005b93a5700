/*
 * Builds system chat messages for in-game events such as rallies, trades, battle reports, forging
 * and alliance changes, and turns clicks on those messages back into game actions. Each public
 * sender picks a localization key, fills a Hashtable of localization arguments and a string array
 * of trace parameters, then funnels everything into SendSystemMessage. That method stamps the
 * trace type and parameters onto a ChatMessage and sends it to the alliance, kingdom or
 * caller-given channel. On the click side, OnChatMessageClick switches on the stored trace type
 * and hands the trace data to an opener that reads the parameters back by index. The index each
 * sender writes must match the index its opener reads.
 */
using System;
using System.Collections;
using Chat;
using UI;
using DB;
using Hospital;

/// <summary>
/// Defines the chat message.
/// For example if need send 3 kind message in Alliance channel ,it need invoke 3 function for send message
/// 1   SendTradeMessage()
/// 2   SendStartRallyMessage()
/// 3   SendWarReportMessage()
/// Add parameter in TraceData
/// we need add parameter for the clicking message processing
/// -------------------------------------------------------
/// ChatTraceData traceData = new ChatTraceData();
/// traceData.InsertData(rallyType);
/// traceData.InsertData(x);
/// traceData.InsertData(y);
/// traceData.InsertData(isCity);
/// -------------------------------------------------------
/// And read parameter on click event
/// -------------------------------------------------------
/// rallyType = data.GetInt(0);
/// x = data.GetInt(1);
/// y = data.GetInt(2);
/// isCity = data.GetBool(3);
/// -------------------------------------------------------
/// </summary>
public class ChatMessageManager
{
    /// <summary>
    /// Cache for the engine's chat manager. It starts null and is filled only through the
    /// _chatManager property.
    /// </summary>
    private static Chat.ChatManager _chatMng = null;
    /// <summary>
    /// Lazy accessor: while the cache is null and GameEngine.Instance exists, it copies the
    /// engine's ChatManager into the cache. If the engine is not up yet, it returns null and tries
    /// again on the next access instead of caching the null.
    /// </summary>
    private static Chat.ChatManager _chatManager
    {
        get
        {
            if (_chatMng == null && GameEngine.Instance != null)
            {
                _chatMng = GameEngine.Instance.ChatManager;
            }

            return _chatMng;
        }
    }
    #region Important Message
    /// <summary>
    /// The values are declared in order 0 to 6, which matches the numbering in
    /// SendAllianceMessage's summary. The switch there maps each value to its own localization key
    /// and trace type.
    /// </summary>
    public enum AllianceMessageType
    {
        promote,
        demote,
        kick,
        transferLeadership,
        startsacrifice,
        complatesacrifice,
        uncomplatesacrifice,
    }
    /// <summary>
    /// Trace-parameter index where rally messages store the rally id. OnRallyDlgOpen reads it back
    /// with GetLong(0).
    /// </summary>
    public const int START_RALLY_ID = 0;
    /// <summary>
    /// Index 0 is also where every war, scout and magic report sender stores the report id. The
    /// report openers read the id from slot 0 and the user id from slot 1.
    /// </summary>
    public const int WAR_REPORT_ID = 0;
    /// <summary>
    /// userid is not only war report owernerid it also is war report received sender id
    /// </summary>
    public const int WAR_REPORT_UID = 1;
    /// <summary>
    /// Bookmark slots 0, 1 and 2 hold kingdom, x and y. SendBookmark writes them in that order and
    /// OnBookmarkClick reads them back with GetInt in the same order.
    /// </summary>
    public const int BOOKMARK_K = 0;
    public const int BOOKMARK_X = 1;
    public const int BOOKMARK_Y = 2;
    /// <summary>
    /// Forge and enhance messages put the level in slot 0 and the equipment id in slot 1.
    /// OnForgeDlgOpen reads slot 0 as the enhance level and slot 1 as the equipment id.
    /// </summary>
    public const int EQUIPMENT_LEVEL = 0;
    public const int EQUIPMENT_ID = 1;

    #region SendFunctions
    /// <summary>
    /// Common sink for all senders except SendChatMemberWelcomMessage1. It fills a fresh
    /// ChatMessage with the trace type, the default info, the literal text, the localization key
    /// and arguments, the speaker flag, and the trace parameters taken from param in array order.
    /// It sends only when the engine and its chat manager exist and channelId is non-zero.
    /// </summary>
    private static bool SendSystemMessage(ChatTraceData.TraceType type, long channelId, string msg, string locKey, Hashtable locParam, string[] param, bool isSpeaker = false)
    {
        ChatMessage message = new ChatMessage();
        // The trace type is assigned before SetDefaultInfo is called, and the remaining fields are
        // set after it.
        message.traceData.type = type;
        message.SetDefaultInfo();
        message.chatText = msg;
        message.localizationKey = locKey;
        message.localizationParam = locParam;
        message.traceData.isSpeaker = isSpeaker;
        message.traceData.InsertData(param);
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            channelId != 0)
        {
            // With RTMFilter on, the message goes out through MsgService, and SendSelfMessage also
            // places it in the local chat manager for the same channel. With RTMFilter off, the
            // chat manager alone sends it.
            if (MsgService.Instance.RTMFilter)
            {
                MsgService.Instance.SendGroupMessage(channelId, message);
                GameEngine.Instance.ChatManager.SendSelfMessage(channelId, message);
            }
            else
            {
                GameEngine.Instance.ChatManager.SendGroupMessage(channelId, message);
            }
        }
        // Returns true even when the channel is 0 or the engine is missing, so a true result does
        // not mean anything was sent.
        return true;
    }

    /// <summary>
    /// Announces a rally in the alliance channel. It returns false only when there is no engine,
    /// chat manager or alliance channel.
    /// </summary>
    public static bool SendStartRallyMessage(long rallyId, Coordinate target)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            bool isSuperRally = false;
            // If the rally is not in the local rally table, isSuperRally stays false and the
            // ordinary rally key is used.
            RallyData rd = DBManager.inst.DB_Rally.Get(rallyId);
            if (rd != null)
            {
                isSuperRally = rd.IsSuperRally();
            }

            string locKey = String.Empty;
            if (isSuperRally)
            {
                locKey = "chat_alliance_mega_rally_started_description";
            }
            else
            {
                locKey = "chat_alliance_rally_started_description";
            }

            Hashtable locParam = new Hashtable();
            // The target is shown as one "x,y" argument. For example, target X=120, Y=345 gives
            // "120,345". The kingdom is not included.
            locParam["x,y"] = string.Format("{0},{1}", target.X, target.Y);
            string[] param = new string[1]; 
            param[0] = rallyId.ToString(); 
            // The chat text is the rally id as a string. ToLower leaves the digits unchanged, so
            // rally 5012 is sent as "5012".
            return SendSystemMessage(ChatTraceData.TraceType.Rally, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower(), locKey, locParam, param);
        }
        return false;
    }

    /// <summary>
    /// Announces a player-versus-environment rally. The key switches to the world-boss variant when
    /// the rally exists locally and its bossId resolves in the world boss table.
    /// </summary>
    public static bool SendStartGveRallyMessage(long rallyId, string replace, Coordinate target)
    {
        RallyData rd = DBManager.inst.DB_Rally.Get(rallyId);
        // Both lookups run before the channel check, so they happen even when the method then
        // returns false.
        WorldBossData boss = rd != null ? DBManager.inst.DB_WorldBossDB.Get(rd.bossId) : null;
        string locKey = "chat_alliance_gve_rally_started_description";
        if (boss != null)
        {
            locKey = "chat_alliance_gve_rally_world_boss_started_description";
        }


        if (GameEngine.Instance != null &&
	        GameEngine.Instance.ChatManager != null &&
	        GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            // The caller's replacement text fills argument "0" of the key. The rally id travels
            // only as the chat text and in trace slot 0.
            locParam["0"] = replace;
            string[] param = new string[1];
            param[0] = rallyId.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.Rally, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower(), locKey, locParam, param);
        }
        return false;
    }

    /// <summary>
    /// Posts a resource request. The res string is used both as the raw chat text and as the "res"
    /// localization argument. No trace parameters are passed.
    /// </summary>
    public static bool SendTradeMessage(string res)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["res"] = res;
            return SendSystemMessage(ChatTraceData.TraceType.Trade, GameEngine.Instance.ChatManager.allianceChannelId, res, "chat_alliance_resource_request_description", locParam, null);
        }
        return false;
    }

    /// <summary>
    /// Announces the knight event start in the alliance channel. startTime is passed unchanged as
    /// localization argument "0".
    /// </summary>
    public static bool SendKnightStart(int startTime)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam.Add("0", startTime);
            string[] param = new string[2];
            return SendSystemMessage(ChatTraceData.TraceType.Knight_Start, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_fallen_knight_event_started_description", locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Shares a tavern reward. When isKingdomChannel is true, the alliance-channel check is
    /// skipped, so a player without an alliance can still share to the kingdom channel.
    /// </summary>
    public static bool SendCasinoCardView(int shareTime, long uid, long shareId,bool isKingdomChannel = false)
    {
        if ((GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null) || isKingdomChannel)
        {
            Hashtable locParam = new Hashtable();
            locParam.Add("0", shareTime);
            string[] param = new string[2];
            // Slot 0 holds the sharer uid and slot 1 holds the share id.
            // OnCasinoCardHistoryPopupOpen reads them back in that order.
            param[0] = uid.ToString();
            param[1] = shareId.ToString();
            long channeldID;
            if (isKingdomChannel)
            {
                channeldID = GameEngine.Instance.ChatManager.kingdomChannelId;
            }
            else
            {
                channeldID = GameEngine.Instance.ChatManager.allianceChannelId;
            }
            // The success toast is shown before the send is attempted.
            ToastManager.Instance.AddBasicToast("toast_tavern_rewards_share_success");
            return SendSystemMessage(ChatTraceData.TraceType.CasinoCard, channeldID, param[0].ToLower(), "chat_tavern_wheel_reward_description", locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Shares an attack battle report. A win or loss is passed as the argument value "result_won"
    /// or "result_lost".
    /// </summary>
    public static bool SendWarReport_Attack(long warReportId, long warReportOwnerUid, string targetName, bool isWin)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["target_name"] = targetName;
            locParam["result"] = isWin ? "result_won" : "result_lost";
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            // The chat text is "reportId:ownerUid". For example, report 9001 owned by uid 42 gives
            // "9001:42". The same two values also go into slots 0 and 1.
            return SendSystemMessage(ChatTraceData.TraceType.WarReport_Attack, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() +":"+ param[1].ToString(), "chat_alliance_battle_report_attack_description", locParam, param);
        }
        return false;
    }

    /// <summary>
    /// Same layout as SendWarReport_Attack, but uses the defense trace type and the defense report
    /// key.
    /// </summary>
    public static bool SendWarReport_BeAttack(long warReportId, long warReportOwnerUid, string targetName, bool isWin)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["target_name"] = targetName;
            locParam["result"] = isWin ? "result_won" : "result_lost";
            string[] param = new string[2];
            param[0] = warReportId.ToString();
			param[1] = warReportOwnerUid.ToString();
			return SendSystemMessage(ChatTraceData.TraceType.WarReport_BeAttack, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), "chat_alliance_battle_report_defense_description", locParam, param);
        }
        return false;
    }

    /// <summary>
    /// Rally battle report. Unlike the attack and defense variants, the localization key comes from
    /// the caller.
    /// </summary>
    public static bool SendWarReport_Rally(long warReportId, long warReportOwnerUid, string targetName, string key, bool isWin)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["target_name"] = targetName;
            locParam["result"] = isWin ? "result_won" : "result_lost";
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.WarReport_Rally, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), key, locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Mirror of SendWarReport_Rally for the side that was rallied against. The key is also
    /// supplied by the caller.
    /// </summary>
    public static bool SendWarReport_BeRally(long warReportId, long warReportOwnerUid, string targetName, string key, bool isWin)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["target_name"] = targetName;
            locParam["result"] = isWin ? "result_won" : "result_lost";
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.WarReport_BeRally, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), key, locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Shares a magic attack report. The spell's localization key is passed as the "magic_name"
    /// argument, and the id/uid layout matches the war reports.
    /// </summary>
    public static bool SendMagicReport_Attack(long warReportId, long warReportOwnerUid, string magicNameLocalKey)
    {
        if (GameEngine.Instance != null &&
 GameEngine.Instance.ChatManager != null &&
 GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["magic_name"] = magicNameLocalKey;
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.MagicReport_Attack, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), "chat_share_magic_report_attack_description", locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Defense side of the magic report. It differs from SendMagicReport_Attack only in its trace
    /// type and key.
    /// </summary>
    public static bool SendMagicReport_BeAttack(long warReportId, long warReportOwnerUid, string magicNameLocalKey)
    {
        if (GameEngine.Instance != null &&
  GameEngine.Instance.ChatManager != null &&
  GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["magic_name"] = magicNameLocalKey;
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.MagicReport_BeAttack, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), "chat_share_magic_report_defense_description", locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Scout report share. Its trace type routes clicks to OnScoutReportOpen, which requests shared
    /// mail with mode 1.
    /// </summary>
    public static bool SendWarReport_Scout(long warReportId, long warReportOwnerUid, string targetName)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["target_name"] = targetName;
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.WarReport_Scout, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), "chat_alliance_battle_report_scout_description", locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Dragon altar attacks reuse the magic attack trace type and key, with targetName in the
    /// "magic_name" argument. A click on one therefore opens through OnMagicReportOpen.
    /// </summary>
    public static bool SendDragonAltarAttackReport(long warReportId, long warReportOwnerUid, string targetName)
    {
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["magic_name"] = targetName;
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.MagicReport_Attack, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), "chat_share_magic_report_attack_description", locParam, param);
        }
        return false;
    }
    /// <summary>
    /// Dragon altar defense reuses the magic defense trace type and key in the same way.
    /// </summary>
    public static bool SendDragonAltarBeAttackReport(long warReportId, long warReportOwnerUid, string targetName)
    {
        if (GameEngine.Instance != null &&
      GameEngine.Instance.ChatManager != null &&
      GameEngine.Instance.ChatManager.allianceChannel != null)
        {
            Hashtable locParam = new Hashtable();
            locParam["magic_name"] = targetName;
            string[] param = new string[2];
            param[0] = warReportId.ToString();
            param[1] = warReportOwnerUid.ToString();
            return SendSystemMessage(ChatTraceData.TraceType.MagicReport_BeAttack, GameEngine.Instance.ChatManager.allianceChannelId, param[0].ToLower() + ":" + param[1].ToString(), "chat_share_magic_report_defense_description", locParam, param);
        }
        return false;
    }

    /// <summary>
    /// Sends the alliance message.
    /// 0: promote,1: demote,2: kick,3: transferLeadership 4:startsacrifice 5:complatesacrifice 6:uncomplatesacrifice
    /// </summary>
    /// ///<param name="messageType">0-6</param>
    /// ///<param name="name">name</param>
    /// ///<param name="from">from</param>
    /// ///<param name="to">to</param>
    /// <returns>return true if job is sucessed</returns>
    public static bool SendAllianceMessage(AllianceMessageType messageType, string name,string from = null,string to = null)
    {
        string[] param = null;
        Hashtable locParam = new Hashtable();
        switch (messageType)
        {
            // Promote and demote pass name, from and to. The other cases pass only name. Clear
            // runs on a table that was just created, so each message carries only the keys set in
            // its own case.
            case AllianceMessageType.promote:
                locParam.Clear();
                locParam["name"] = name;
                locParam["from"] = from;
                locParam["to"] = to;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceAdimMessage, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_member_promoted_description", locParam, param);
            case AllianceMessageType.demote:
                locParam.Clear();
                locParam["name"] = name;
                locParam["from"] = from;
                locParam["to"] = to;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceAdimMessage, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_member_demoted_description", locParam, param);
            case AllianceMessageType.kick:
                locParam.Clear();
                locParam["name"] = name;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceAdimMessage, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_member_kicked_description", locParam, param);
            case AllianceMessageType.transferLeadership:
                locParam.Clear();
                locParam["name"] = name;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceAdimMessage, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_leadership_transfer_description", locParam, param);
            // Only the ceremony-start message uses the AllianceSacrifice_Start trace type, so it
            // is the only alliance message here that OnChatMessageClick opens, through
            // OnSacrificeOpen. The others use AllianceAdimMessage, which hits the default case
            // there and returns false.
            case AllianceMessageType.startsacrifice:
                locParam.Clear();
                locParam["name"] = name;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceSacrifice_Start, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_hero_hall_ceremony_started", locParam, param);
            case AllianceMessageType.complatesacrifice:
                locParam.Clear();
                locParam["name"] = name;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceAdimMessage, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_hero_hall_ceremony_success", locParam, param);
            case AllianceMessageType.uncomplatesacrifice:
                locParam.Clear();
                locParam["name"] = name;
                return SendSystemMessage(ChatTraceData.TraceType.AllianceAdimMessage, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_hero_hall_ceremony_fail", locParam, param);
            // Values outside the enum fall through here and return false without sending anything.
            default:
                break;
        }
        return false;
    }
    /// <summary>
    /// Announces a leadership usurp. It is tagged with the JoinAlliance trace type and carries no
    /// arguments or parameters.
    /// </summary>
    public static bool SendUsurpAllianceMessage()
    {

        return SendSystemMessage(ChatTraceData.TraceType.JoinAlliance, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_leadership_usurp_description", null, null);
    }
    /// <summary>
    /// Player speaker broadcast: raw text to the kingdom channel with an empty localization key and
    /// isSpeaker set to true.
    /// </summary>
    public static bool SendSpeakerMessage(string text)
    {
        return SendSystemMessage(ChatTraceData.TraceType.Empty, GameEngine.Instance.ChatManager.kingdomChannelId, text, string.Empty, null, null, true);
    }
    /// <summary>
    /// New-member greeting in the alliance channel. The key is sent with no localization arguments.
    /// </summary>
    public static bool SendJoinAllianceMessage()
    {
        Hashtable locParam = new Hashtable();
        return SendSystemMessage(ChatTraceData.TraceType.JoinAlliance, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_new_member_greeting", null, null);
    }
    /// <summary>
    /// Welcomes a member who accepted an invite. Their name fills argument "0".
    /// </summary>
    public static bool SendAcceptAllianceInviteMessage(string newMemberName)
    {
        Hashtable locParam = new Hashtable();
        locParam["0"] = newMemberName;
        return SendSystemMessage(ChatTraceData.TraceType.AcceptJoinAlliance, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_alliance_new_member_welcome", locParam, null);
    }

    /// <summary>
    /// Shares a map position. The visible text shows only x and y, while the trace slots also keep
    /// the kingdom, so a click can travel across kingdoms.
    /// </summary>
    public static bool SendBookmark(Coordinate coordinate)
    {
        Hashtable locParam = new Hashtable();
        locParam["x,y"] = string.Format("{0},{1}", coordinate.X, coordinate.Y);

        string[] param = new string[3];
        
        param[0] = coordinate.K.ToString();
		param[1] = coordinate.X.ToString();
		param[2] = coordinate.Y.ToString();

		return SendSystemMessage(ChatTraceData.TraceType.Bookmark, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, "chat_share_coordinates_description", locParam, param);
	}

	/// <summary>
	/// The key suffix is the quality number. For example, quality 3 gives
	/// "chat_alliance_forge_equipment_description_3". Slot 0 holds level, which defaults to 0, and
	/// slot 1 holds the item id.
	/// </summary>
	public static bool SendForgeSuccessMessage(string itemId, int quality, long id, int level = 0)
	{
		string k = "chat_alliance_forge_equipment_description_" + quality;
		Hashtable locParam = new Hashtable();
		locParam["0"] = itemId;
		string[] param = new string[2];
		param[0] = level.ToString();
		param[1] = id.ToString();
		return SendSystemMessage(ChatTraceData.TraceType.Forge, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, k, locParam, param);
	}
	/// <summary>
	/// Same key and parameters as SendForgeSuccessMessage, but with the ForgeDK trace type. Both
	/// trace types open through OnForgeDlgOpen.
	/// </summary>
	public static bool SendForgeDKSuccessMessage(string itemId, int quality, long id, int level = 0)
	{
		string k = "chat_alliance_forge_equipment_description_" + quality;
		Hashtable locParam = new Hashtable();
		locParam["0"] = itemId;
		string[] param = new string[2];
		param[0] = level.ToString();
		param[1] = id.ToString();
		return SendSystemMessage(ChatTraceData.TraceType.ForgeDK, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, k, locParam, param);
	}
    /// <summary>
    /// Enhance announcement with the key suffixed by quality. Argument "0" is the item and "1" is
    /// the target level text. The trace slots use the level and id layout that OnForgeDlgOpen
    /// reads.
    /// </summary>
    public static bool SendEquiomentEnhance(string item, int quality, string toLevel,long id,long level)
    {
        string k = "chat_share_enhance_description_" + quality;
        Hashtable locParam = new Hashtable();
        locParam["0"] = item;
        locParam["1"] = toLevel;
        string[] param = new string[2];
        param[0] = level.ToString();
        param[1] = id.ToString();
        return SendSystemMessage(ChatTraceData.TraceType.EquimentEnhance, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, k, locParam, param);
    }
    /// <summary>
    /// Identical to SendEquiomentEnhance except for the EquimentEnhanceDK trace type.
    /// </summary>
    public static bool SendEquiomentEnhanceDK(string item, int quality, string toLevel, long id, long level)
    {
        string k = "chat_share_enhance_description_" + quality;
        Hashtable locParam = new Hashtable();
        locParam["0"] = item;
        locParam["1"] = toLevel;
        string[] param = new string[2];
        param[0] = level.ToString();
        param[1] = id.ToString();
        return SendSystemMessage(ChatTraceData.TraceType.EquimentEnhanceDK, GameEngine.Instance.ChatManager.allianceChannelId, string.Empty, k, locParam, param);
    }
    /// <summary>
    /// Member notice for a caller-chosen channel. A channelID of 0 sends nothing, yet the method
    /// still returns true.
    /// </summary>
    public static bool SendChatMemberMessage(string userName,string locKey,long channelID)
    {
        Hashtable locParam = new Hashtable();
        locParam["0"] = userName;
        return SendSystemMessage(ChatTraceData.TraceType.Chat_Member, channelID , string.Empty, locKey, locParam, null);
    }
    /// <summary>
    /// Like SendChatMemberMessage, but adds the room name as argument "1".
    /// </summary>
    public static bool SendChatMemberWelcomMessage(string userName, string roomName, string locKey, long channelID)
    {
        Hashtable locParam = new Hashtable();
        locParam["0"] = userName;
        locParam["1"] = roomName;
        return SendSystemMessage(ChatTraceData.TraceType.Chat_Member, channelID, string.Empty, locKey, locParam, null);
    }
    /// <summary>
    /// Builds the message by hand instead of calling SendSystemMessage. It skips SetDefaultInfo,
    /// takes the sender name, icon and uid from the caller, and stamps the server time. It always
    /// sends through ChatManager.SendGroupMessage and ignores RTMFilter.
    /// </summary>
    public static bool SendChatMemberWelcomMessage1(string userName, string roomName, string locKey, long channelID, string optionUserName, int optionIcon,long senderUid)
    {
        ChatMessage message = new ChatMessage();
        message.senderName = optionUserName;
        message.senderIcon = optionIcon;
        message.senderUid = senderUid;
        Hashtable locParam = new Hashtable();
        locParam["0"] = userName;
        locParam["1"] = roomName;
        message.localizationKey = locKey;
        message.localizationParam = locParam;
        message.traceData.type = ChatTraceData.TraceType.Chat_Member;
        message.traceData.isSpeaker = false;
        message.sendTime = NetServerTime.inst.ServerTimestamp;
        if (GameEngine.Instance != null &&
            GameEngine.Instance.ChatManager != null &&
            channelID != 0)
            GameEngine.Instance.ChatManager.SendGroupMessage(channelID, message);
        // Returns true whether or not the guard let the send happen.
        return true;
    }
    #endregion

    #region MessageClick
    /// <summary>
    /// Routes a clicked system message to its opener by trace type. Types with no case here, such
    /// as Trade, Knight_Start, JoinAlliance and Chat_Member, return false with no action.
    /// </summary>
    public static bool OnChatMessageClick(ChatTraceData data)
    {
        switch (data.type)
        {
            case ChatTraceData.TraceType.WarReport_Attack:
            case ChatTraceData.TraceType.WarReport_BeAttack:
            case ChatTraceData.TraceType.WarReport_Rally:
            case ChatTraceData.TraceType.WarReport_BeRally:
                return OnWarReportOpen(data);
            case ChatTraceData.TraceType.WarReport_Scout:
                return OnScoutReportOpen(data);
            case ChatTraceData.TraceType.Rally:
                return OnRallyDlgOpen(data);
			case ChatTraceData.TraceType.CasinoCard:
				return OnCasinoCardHistoryPopupOpen(data);
			case ChatTraceData.TraceType.Forge:
            case ChatTraceData.TraceType.EquimentEnhance:
            case ChatTraceData.TraceType.ForgeDK:
            case ChatTraceData.TraceType.EquimentEnhanceDK:
                return OnForgeDlgOpen(data);
            case ChatTraceData.TraceType.Bookmark:
                return OnBookmarkClick(data);
            case ChatTraceData.TraceType.MagicReport_Attack:
            case ChatTraceData.TraceType.MagicReport_BeAttack:
                return OnMagicReportOpen(data);
            case ChatTraceData.TraceType.AllianceSacrifice_Start:
                return OnSacrificeOpen(data);
            default:
                return false;
        }
    }
    /// <summary>
    /// Reads the report owner uid from slot 1 and the report id from slot 0. It passes each through
    /// its string form into DatabaseTools.UpdateData, then requests the shared mail with mode 0. It
    /// returns true once the request is made.
    /// </summary>
    public static bool OnWarReportOpen(ChatTraceData data)
    {
        long userId = 0;
        long emailId = 0;
		
		DatabaseTools.UpdateData(data.GetLong(1).ToString(), ref userId);
		DatabaseTools.UpdateData(data.GetLong(0).ToString(), ref emailId);
		PlayerData.inst.mail.GetSharedMail(userId, emailId, 0);
        return true;
    }

    /// <summary>
    /// Same id handling as OnWarReportOpen, but requests the shared mail with mode 1 for scout
    /// reports.
    /// </summary>
    public static bool OnScoutReportOpen(ChatTraceData data)
    {
        long userId = 0;
        long emailId = 0;
		
		DatabaseTools.UpdateData(data.GetLong(1).ToString(), ref userId);
		DatabaseTools.UpdateData(data.GetLong(0).ToString(), ref emailId);
		PlayerData.inst.mail.GetSharedMail(userId, emailId, 1);
        return true;
    }
    /// <summary>
    /// Same id handling, with mode 2. Magic and dragon altar reports both arrive here.
    /// </summary>
    public static bool OnMagicReportOpen(ChatTraceData data)
    {
        long userId = 0;
        long emailId = 0;
		
		DatabaseTools.UpdateData(data.GetLong(1).ToString(), ref userId);
		DatabaseTools.UpdateData(data.GetLong(0).ToString(), ref emailId);
		PlayerData.inst.mail.GetSharedMail(userId, emailId, 2);
        return true;
    }

	/// <summary>
	/// Opens the hero hall ceremony dialog when ValhallaPayload allows it. It first requests member
	/// info for the player's current alliance and opens the dialog in the reply callback, which
	/// does not check ret. Otherwise it shows a three-second toast. It always returns true.
	/// </summary>
	public static bool OnSacrificeOpen(ChatTraceData data)
	{

		if (ValhallaPayload.Instance.CanOpenValhalla())
		{
			Hashtable postData = new Hashtable();
			postData["alliance_id"] = PlayerData.inst.allianceId;
			MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(postData, (bool ret, object result) =>
			{
				ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaCeremonyDlg", null);
			}, true);
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_not_there"), null, 3.0f, false);
		}
		return true;
	}
	/// <summary>
	/// Looks up the rally from slot 0 and opens its detail dialog. It returns false with a toast
	/// when the rally is not in the local table or lies in a kingdom other than the player's
	/// current world.
	/// </summary>
	public static bool OnRallyDlgOpen(ChatTraceData data)
    {
        long data_id = -1;
		long d = data.GetLong(0);
        // TryParse on the long's own string always succeeds, so data_id ends up equal to d.
        long.TryParse(d.ToString(), out data_id);
		
		if (DBManager.inst.DB_Rally.Get(data_id) != null)
		{
			RallyData r = DBManager.inst.DB_Rally.Get(data_id);
			Coordinate xy = r.location;
			if (xy.K != PlayerData.inst.userData.current_world_id)
			{
				UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_rally_in_other_kingdom"), null, 3.0f, false);
				return false;
			}
			else
			{
				UIManager.inst.OpenDlg("Alliance/AllianceRallyDetialDlg", new AllianceRallyDetailPopUp.Parameter() { data_id = data_id, }, true, true, true);
			}
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_rally_unavailable"), null, 3.0f, false);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Reads the sharer uid from slot 0 and the share id from slot 1, then asks the server for the
	/// chest behind the share. It returns true as soon as the request is sent, before any reply,
	/// and returns false only when the uid is -1.
	/// </summary>
	public static bool OnCasinoCardHistoryPopupOpen(ChatTraceData traceData)
	{
		long userId = 0, shareId = 0;
		long.TryParse(traceData.GetLong(0).ToString(), out userId);
		long.TryParse(traceData.GetLong(1).ToString(), out shareId);
		if (userId != -1)
		{
			Hashtable postData = new Hashtable();
			postData.Add("shareid", shareId);
			MessageHub.inst.GetPortByAction("casino:getChest").SendRequest(postData, (bool ret, object data) =>
			{
				if (ret)
				{
					Hashtable hash = data as Hashtable;
					long chestId = -1;
					ArrayList list = new ArrayList();
					// A failed reply, or one without chest_id, does nothing. A chest_id of -1
					// means the share has expired and shows a toast instead of the popup.
					if (hash != null && hash["chest_id"] != null)
					{
						DatabaseTools.UpdateData(hash, "chest_id", ref chestId);
						DatabaseTools.CheckAndParseOrgData(hash["opened"], out list);
                        if (chestId == -1)
                        {
                            UIManager.inst.toast.Show(Utils.XLAT("toast_chat_share_expired"), null, 3.0f, false);
                            return;
                        }
						// The popup receives the list of cells already opened, parsed from the
						// reply's "opened" field, and is marked as coming from a share.
						UIManager.inst.OpenPopup("Casino/CardHistoryPopup", new CasinoCardHistoryPopup.Parameter()
						{
							uid = userId,
							chestId = chestId,
							openedCellList = list,
							isFromShare = true,
						});
					}
				}
			}, true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads the enhance level from slot 0 and the equipment id from slot 1. An id of 0 opens
	/// nothing and returns false.
	/// </summary>
	public static bool OnForgeDlgOpen(ChatTraceData data)
    {
        EquipmentInfoPopup.Parameter para=new EquipmentInfoPopup.Parameter();
        para.enhanceLevel = data.GetInt(0);
        para.equipmenID = data.GetInt(1);
        if (para.equipmenID!=0)
        {
            UIManager.inst.OpenPopup("Equipment/EquipmentInfoPopup", para);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a tile from slots 0, 1 and 2 (kingdom, x, y), navigates to it, then closes the
    /// current dialog so the map is visible. It always returns true.
    /// </summary>
    public static bool OnBookmarkClick(ChatTraceData data)
    {
        LPTile target = new LPTile();
        target.k = data.GetInt(0);
        target.x = data.GetInt(1);
        target.y = data.GetInt(2);
        LinkerHub.Instance.LHGotoTile(target);
		UIManager.inst.CloseDlg(null);
        return true;
    }


    #endregion

    #endregion

    private static System.Action<bool, object> bls = null;
}
