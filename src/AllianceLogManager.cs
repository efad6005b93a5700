using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How the alliance log (news feed) shows its rows: the localization prefix of each log category
/// (0 members, 1 events, 2 battles; the row text is the prefix plus the row's type), the icon and
/// background of each row type, and the names of the portal monster levels.
/// </summary>
public class AllianceLogManager
{
    public const int CATEGORY_MEMBER = 0;
    public const int CATEGORY_EVENT = 1;
    public const int CATEGORY_BATTLE = 2;

    private static AllianceLogManager _instance;

    private static readonly string[] MEMBER_TYPES =
    {
        "join_in", "permited_in", "invited_in", "title_up", "title_down", "leader_change",
    };

    private static readonly string[] EVENT_TYPES =
    {
        "research_level_up", "research_speed_up", "research_choose", "research_mark", "shop_item_online",
        "building_destroyed", "building_completed", "destroy_building", "building_move", "building_settle",
        "BOSS_failed", "BOSS_killed", "BOSS_start",
    };

    private static readonly string[] BATTLE_TYPES =
    {
        "building_attack", "building_destroy", "member_attacked", "member_city_attacked", "member_attack",
        "member_attack_city",
    };

    public readonly Dictionary<int, string> CategoryMap = new Dictionary<int, string>
    {
        { CATEGORY_MEMBER, "alliance_log_member_" },
        { CATEGORY_EVENT, "alliance_log_event_" },
        { CATEGORY_BATTLE, "alliance_log_battle_" },
    };

    public readonly Dictionary<string, string> TypeSpriteMap = new Dictionary<string, string>();

    public readonly Dictionary<string, Color> TypeBGMap = new Dictionary<string, Color>();

    /// <summary>
    /// Localization id of each portal monster level.
    /// </summary>
    public readonly Dictionary<int, string> PortalMonsterLevelMap = new Dictionary<int, string>
    {
        { 1, "alliance_portal_level_1_name" },
        { 2, "alliance_portal_level_2_name" },
        { 3, "alliance_portal_level_3_name" },
        { 4, "alliance_portal_level_4_name" },
        { 5, "alliance_portal_level_5_name" },
    };

    public static AllianceLogManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AllianceLogManager();
            }
            return _instance;
        }
    }

    private AllianceLogManager()
    {
        AddTypes(MEMBER_TYPES, "icon_alliance_log_member", new Color(0.25f, 0.45f, 0.75f));
        AddTypes(EVENT_TYPES, "icon_alliance_log_event", new Color(0.3f, 0.65f, 0.3f));
        AddTypes(BATTLE_TYPES, "icon_alliance_log_battle", new Color(0.75f, 0.25f, 0.25f));
        // The news feed puts the alliance's announcement on top as a row of its own type.
        AddTypes(new[] { "announcement" }, "icon_alliance_log_announcement", new Color(0.8f, 0.6f, 0.2f));
    }

    private void AddTypes(string[] types, string sprite, Color background)
    {
        for (int i = 0; i < types.Length; i++)
        {
            TypeSpriteMap[types[i]] = sprite;
            TypeBGMap[types[i]] = background;
        }
    }
}
