/*
 * Static alliance rules and helpers: permission checks that compare two members' AllianceRank
 * titles, rank-to-icon lookups, per-rank member and online counts, and the devote reward cycle.
 * The reward cycle ties a configured settlement time to two PlayerPrefsEx flags. Reading
 * IsDevoteRewardAvailable before settlement clears both flags, a successful collect request sets
 * the collected flag, and UpdateDevoteRewardTips notifies whoever subscribed to the tips event.
 */
using DB;

public static class AllianceUtilities
{
    public const string CROWN_PATH = "Texture/LeaderboardIcons/";

    public const float ONLINE_UPDATE_DURATION = 5f;

    // Alliance activity constants
    public const string DEVOTE_REWARD_STATUS = "alliance_devote_reward_status";
    public const string DEVOTE_REWARD_TIPS_VIEWED = "alliance_devote_reward_tips_viewed";

    /// <summary>
    /// Acting on yourself is refused. Otherwise only an R1DISTRACT or a DUKE may act, and only on a
    /// target titled NONE.
    /// </summary>
    public static bool CanBlock(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE && (yourTitle == (int)AllianceRank.R1DISTRACT || yourTitle == (int)AllianceRank.DUKE))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This uses the same rule as CanBlock: an R1DISTRACT or a DUKE, a target titled NONE, and
    /// never yourself.
    /// </summary>
    public static bool CanInvite(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE && (yourTitle == (int)AllianceRank.R1DISTRACT || yourTitle == (int)AllianceRank.DUKE))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// An R1DISTRACT may promote any titled target below DUKE. Anyone else needs a title gap, as an
    /// integer subtraction of the two ranks, of at least the numeric value of KNIGHT.
    /// </summary>
    public static bool CanPromote(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE)
        {
            return false;
        }

        if (yourTitle == (int)AllianceRank.R1DISTRACT)
        {
            return targetTitle < (int)AllianceRank.DUKE;
        }

        return (yourTitle - targetTitle) >= (int)AllianceRank.KNIGHT;
    }

    /// <summary>
    /// VASSAL and NONE targets cannot be demoted, and an R1DISTRACT can demote any remaining
    /// target. Everyone else needs a gap of at least VASSAL's value and a title of at least BARON's
    /// value.
    /// </summary>
    public static bool CanDemote(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE)
        {
            return false;
        }
        else if (targetTitle == (int)AllianceRank.VASSAL)
        {
            return false;
        }
        else if (yourTitle == (int)AllianceRank.R1DISTRACT)
        {
            return true;
        }
        else
        {
            return ((yourTitle - targetTitle) >= (int)AllianceRank.VASSAL && yourTitle >= (int)AllianceRank.BARON);
        }
    }

    public static bool CanKick(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        // Equal titles never kick each other, so a DUKE cannot remove another DUKE even though the
        // DUKE rule below would allow it.
        if (yourTitle == targetTitle)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE)
        {
            return false;
        }

        if (yourTitle == (int)AllianceRank.R1DISTRACT)
        {
            return true;
        }

        // A DUKE may kick any titled member except an R1DISTRACT; every other title gets false.
        if (yourTitle == (int)AllianceRank.DUKE && targetTitle != (int)AllianceRank.R1DISTRACT)
        {
            return true;
        }

        return false;
    }

    public static bool CanTransfer(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE)
        {
            return false;
        }

        // Only an R1DISTRACT may transfer, and only to a titled member.
        return yourTitle == (int)AllianceRank.R1DISTRACT;
    }

    public static bool CanInviteTeleport(long yourUid, long yourTitle, long targetUid, long targetTitle)
    {
        if (yourUid == targetUid)
        {
            return false;
        }

        if (targetTitle == (int)AllianceRank.NONE)
        {
            return false;
        }

        // An R1DISTRACT, BARON or DUKE may invite a titled member to teleport; all other titles
        // may not.
        return yourTitle == (int)AllianceRank.R1DISTRACT || yourTitle == (int)AllianceRank.BARON || yourTitle == (int)AllianceRank.DUKE;
    }

    /// <summary>
    /// This takes no uids, so there is no self check. Only an R1DISTRACT or a DUKE may handle an
    /// application, and only for an applicant titled NONE.
    /// </summary>
    public static bool CanHandleApplication(long yourTitle, long targetTitle)
    {
        if (targetTitle == (int)AllianceRank.NONE && (yourTitle == (int)AllianceRank.R1DISTRACT || yourTitle == (int)AllianceRank.DUKE))
        {
            return true;
        }

        return false;
    }

    public static string GetTitleIconPath(int title)
    {
        switch (title)
        {
            case (int)AllianceRank.DUKE:
                return "icon_rank_duke";
            case (int)AllianceRank.BARON:
                return "icon_rank_baron";
            case (int)AllianceRank.KNIGHT:
                return "icon_rank_knight";
            case (int)AllianceRank.VASSAL:
                return "icon_rank_vassal";
            // R1DISTRACT and R2DISTRACT share one icon, and unmatched titles return an empty
            // string.
            case (int)AllianceRank.R1DISTRACT:
            case (int)AllianceRank.R2DISTRACT:
                return "icon_rank_high_lord";
        }
        return string.Empty;
    }

    /// <summary>
    /// Crown textures only cover R1DISTRACT down to VASSAL; R2DISTRACT and any other value give an
    /// empty string.
    /// </summary>
    public static string GetCrownIconPath(long title)
    {
        switch (title)
        {
            case (int)AllianceRank.R1DISTRACT:
                return "Texture/LeaderboardIcons/member_crown_r5";
            case (int)AllianceRank.DUKE:
                return "Texture/LeaderboardIcons/member_crown_r4";
            case (int)AllianceRank.BARON:
                return "Texture/LeaderboardIcons/member_crown_r3";
            case (int)AllianceRank.KNIGHT:
                return "Texture/LeaderboardIcons/member_crown_r2";
            case (int)AllianceRank.VASSAL:
                return "Texture/LeaderboardIcons/member_crown_r1";
        }
        return string.Empty;
    }

    // Alliance Activity Section

    /// <summary>
    /// Calculates the members by rank.
    /// </summary>
    /// <param name='alliance'>
    /// Alliance.
    /// </param>
    /// <param name='totalDukes'>
    /// Total dukes.
    /// </param>
    /// <param name='totalBarons'>
    /// Total alliance_barons.
    /// </param>
    /// <param name='totalKnights'>
    /// Total alliance_knights.
    /// </param>
    /// <param name='totalMembers'>
    /// Total alliance_members.
    /// </param>
    /// <param name='onlineDukes'>
    /// Online dukes.
    /// </param>
    /// <param name='onlineBarons'>
    /// Online alliance_barons.
    /// </param>
    /// <param name='onlineKnights'>
    /// Online alliance_knights.
    /// </param>
    /// <param name='onlineMembers'>
    /// Online alliance_members.
    /// </param>
    /// <param name='onlineVassals'>
    /// Online alliance_vassals.
    /// </param>
    public static void CalculateMembers(AllianceData alliance, out int totalDukes, out int totalBarons, out int totalKnights, out int totalVassals, out int totalMembers, out int onlineDukes, out int onlineBarons, out int onlineKnights, out int onlineVassals, out int onlineMembers)
    {
        totalDukes = 0;
        totalBarons = 0;
        totalKnights = 0;
        totalVassals = 0;
        totalMembers = 0;

        onlineDukes = 0;
        onlineBarons = 0;
        onlineKnights = 0;
        onlineVassals = 0;
        onlineMembers = 0;

        // The alliance and its members table are dereferenced without checks, so both must be
        // non-null.
        foreach (AllianceMemberData member in alliance.members.datas.Values)
        {
            // Only members whose status is 0 are counted at all.
            if (member.status == 0)
            {
                // The user is read from the local user table; a member missing there makes user
                // null and is counted as offline.
                UserData user = DBManager.inst.DB_User.Get(member.uid);
                switch (member.title)
                {
                    case (int)AllianceRank.DUKE:
                        {
                            totalDukes++;
                            if (user != null && user.online)
                            {
                                onlineDukes++;
                            }
                        }
                        break;
                    case (int)AllianceRank.BARON:
                        {
                            totalBarons++;
                            if (user != null && user.online)
                            {
                                onlineBarons++;
                            }
                        }
                        break;
                    case (int)AllianceRank.KNIGHT:
                        {
                            totalKnights++;
                            if (user != null && user.online)
                            {
                                onlineKnights++;
                            }
                        }
                        break;
                    case (int)AllianceRank.VASSAL:
                        {
                            totalVassals++;
                            if (user != null && user.online)
                            {
                                onlineVassals++;
                            }
                        }
                        break;
                }

                // This count sits outside the switch, so titles without a case, such as
                // R1DISTRACT, add to totalMembers but to no rank total. One R1DISTRACT and two
                // DUKEs give totalDukes 2 and totalMembers 3.
                totalMembers++;

                if (user != null && user.online)
                {
                    onlineMembers++;
                }
            }
        }
    }

    #region 联盟助力奖励结算(new)

    // 结算时间
    public static long DevoteRewardSettleTime
    {
        get
        {
            string settleDate = string.Empty;
            string settleTime = string.Empty;

            // A missing config entry leaves an empty string for Utils.GetSpecificTime. The
            // settlement time is recomputed from config on every read.
            GameConfigInfo sd = ConfigManager.inst.DB_GameConfig.GetData("alliance_devote_reward_settlement_day");
            if (sd != null)
            {
                settleDate = sd.ValueString;
            }
            GameConfigInfo st = ConfigManager.inst.DB_GameConfig.GetData("alliance_devote_reward_settlement_time");
            if (st != null)
            {
                settleTime = st.ValueString;
            }

            return Utils.GetSpecificTime(settleDate, settleTime);
        }
    }

    // 联盟助力奖励是否可领取
    public static bool IsDevoteRewardAvailable
    {
        get
        {
            // Reading this property has a side effect: before settlement both flags are cleared,
            // which re-arms the reward for the next settlement.
            if (NetServerTime.inst.ServerTimestamp < AllianceUtilities.DevoteRewardSettleTime)
            {
                AllianceUtilities.SetDevoteRewardCollected(false);
                AllianceUtilities.SetDevoteRewardTipsViewed(false);
            }

            // The flags are stored as 1 for set and 0 otherwise and are read with a default of 0,
            // so a player with no stored value counts as neither collected nor viewed.
            bool collectStatus = PlayerPrefsEx.GetIntByUid(DEVOTE_REWARD_STATUS, 0) == 1 ? true : false;
            bool tipsViewed = PlayerPrefsEx.GetIntByUid(DEVOTE_REWARD_TIPS_VIEWED, 0) == 1 ? true : false;
            bool isInAlliance = PlayerData.inst.allianceId > 0;

            // At or after settlement, in an alliance and with neither flag set, this gives true.
            // Setting either flag, or an allianceId of 0, gives false.
            return (NetServerTime.inst.ServerTimestamp >= DevoteRewardSettleTime && !collectStatus && !tipsViewed && isInAlliance);
        }
    }

    // 设置领取状态
    public static void SetDevoteRewardCollected(bool collected)
    {
        PlayerPrefsEx.SetIntByUid(AllianceUtilities.DEVOTE_REWARD_STATUS, collected ? 1 : 0);
    }

    // 设置已经查看过
    public static void SetDevoteRewardTipsViewed(bool viewed)
    {
        PlayerPrefsEx.SetIntByUid(AllianceUtilities.DEVOTE_REWARD_TIPS_VIEWED, viewed ? 1 : 0);
    }

    // 领取助力奖励
    public static void DevoteRewardCollect(System.Action<bool, object> callback = null)
    {
        // No request body is sent. The collected flag is set only on success, while the callback,
        // when given, runs for success and failure alike.
        MessageHub.inst.GetPortByAction("AllianceTech:devoteRewardCollect").SendRequest(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    // 更新领取状态

                    AllianceUtilities.SetDevoteRewardCollected(true);
                }
                if (null != callback)
                {
                    callback(ret, data);
                }
            }, true);
    }

    // Devote Rewards TIPS status update delegate
    public static System.Action OnAllianceDevoteRewardTipsUpdate;

    public static void UpdateDevoteRewardTips()
    {
        if (null != OnAllianceDevoteRewardTipsUpdate)
        {
            // Nothing happens when no handler is subscribed.
            OnAllianceDevoteRewardTipsUpdate();
        }  
    }

    #endregion
}
