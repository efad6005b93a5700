/*
 * Holds one shared lookup table that maps action keys to the settings for the round buttons shown
 * on a selected world-map tile: your own or other players' cities, camps, resources, fortresses
 * and blocked terrain. Most entries bind a method name on PVPSystem.Instance.Controller or
 * PVPSystem.Instance.Map. Some use anonymous delegates that resolve their target only when
 * invoked, and some have no handler and carry a false flag with extra text. The Instance getter
 * only constructs the object, and Create clears and fills the table. Create must run before
 * lookups find any entries.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class KingdomCircleBtnCollection
{
    /// <summary>
    /// Set on the first read of Instance and never cleared here.
    /// </summary>
    private static KingdomCircleBtnCollection _instance;

    /// <summary>
    /// Keyed by case-sensitive action strings. Dictionary.Add throws on a duplicate key, so Init
    /// may only run on an empty table.
    /// </summary>
    private Dictionary<string, CityCircleBtnPara> circleBtnPair = new Dictionary<string, CityCircleBtnPara>();
    public KingdomCircleBtnCollection() {}

    /// <summary>
    /// Unlike the city collection, this getter does not call Init. A freshly returned instance has
    /// an empty table until Create is called.
    /// </summary>
    public static KingdomCircleBtnCollection Instance {
        get {
            if (_instance == null)
            {
                _instance = new KingdomCircleBtnCollection();
                if (_instance == null)
                    throw new System.ArgumentException("lost of CircleBtnCollection");
            }
            return _instance;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy; Create clears and refills this same object, so
    /// references held by callers see the new entries.
    /// </summary>
    public Dictionary<string, CityCircleBtnPara> CircleBtnPair {
        get{ return circleBtnPair; }
    }

    /// <summary>
    /// PVPSystem.Instance.Controller and PVPSystem.Instance.Map are evaluated as each entry is
    /// built, so they must be non-null when Init runs; a throw stops the fill and leaves the
    /// entries added so far. Text passed through ScriptLocalization.Get is resolved here as well,
    /// so it keeps the language active at that moment.
    /// </summary>
    private void Init() {

        //World Buttons.
        circleBtnPair.Add("dig", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy", "kingdom_tile_occupy", new EventDelegate(PVPSystem.Instance.Controller, "DigCurTile"), true));
        // troopdetail and troopspeedup pass true but no handler, so their entries carry no action
        // in this table.
        circleBtnPair.Add("troopdetail", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_profile", "march_troops", null, true));
        circleBtnPair.Add("troopcallback", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_call_back", "march_callback", new EventDelegate(PVPSystem.Instance.Controller, "RecallFromCurTile"), true));
        circleBtnPair.Add("troopspeedup", new CityCircleBtnPara(AtlasType.Gui_2, "icon_city_speedup", "march_speedup", null, true));
        circleBtnPair.Add("teleport", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_teleport", "kingdom_tile_teleport", new EventDelegate(PVPSystem.Instance.Controller, "Teleport2CurTile"), true));
        circleBtnPair.Add("crossteleport", new CityCircleBtnPara(AtlasType.Gui_2, "icon_invade_other_kingdoms", "id_invade", new EventDelegate(PVPSystem.Instance.Controller, "KingdomTeleport"), true));
        circleBtnPair.Add("crossbackteleport", new CityCircleBtnPara(AtlasType.Gui_2, "icon_return_self_kingdom", "id_return_home", new EventDelegate(PVPSystem.Instance.Controller, "KingdomTeleportBack"), true));
        circleBtnPair.Add("relocationTeleport", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_teleport", "id_join_kingdom", new EventDelegate(PVPSystem.Instance.Controller, "RelocationTeleport"), true));
        // The first entry in a group that passes no handler, false and a sixth text argument.
        // noRelocationTeleport and noBeginnerTeleport resolve the same localized key.
        circleBtnPair.Add("noRelocationTeleport", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom", "id_join_kingdom", null, false, ScriptLocalization.Get("toast_kingdom_no_beginner_teleport")));
        circleBtnPair.Add("joinKingdom", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom", "id_join_kingdom", new EventDelegate(PVPSystem.Instance.Controller, "BeginnerTeleport"), true));
        circleBtnPair.Add("occupyTile", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy", "kingdom_tile_occupy", new EventDelegate(PVPSystem.Instance.Controller, "EncampCurTile"), true));
        circleBtnPair.Add("inviteTeleport", new CityCircleBtnPara(AtlasType.Gui_2, "city_info", "id_teleport_invitation", new EventDelegate(PVPSystem.Instance.Controller, "OnInviteTeleport"), true));
        circleBtnPair.Add("gatherresource", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy", "kingdom_tile_occupy", new EventDelegate(PVPSystem.Instance.Controller, "GatherCurTile"), true));
        circleBtnPair.Add("gatherSuperMine", new CityCircleBtnPara(AtlasType.Gui_2, "icon_alliance_mining", "id_gather",new EventDelegate(PVPSystem.Instance.Controller, "GatherCurTile"), true));
        // Formats the localized template with the two literal values 5 and 6 at Init time, filling
        // {0} and {1} if the template uses them.
        circleBtnPair.Add("teleportOtherKingdom", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom", "id_join_kingdom",null, false, string.Format(ScriptLocalization.Get("toast_teleport_change_kingdom_conditions"), 5, 6)));
        circleBtnPair.Add("noBeginnerTeleport", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom", "id_join_kingdom", null, false, ScriptLocalization.Get("toast_kingdom_no_beginner_teleport")));
        // The only false entry whose sixth argument is null rather than text.
        circleBtnPair.Add("occupyOtherKingdom", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy_gray", "kingdom_tile_occupy", null, false, null));
        // This entry and the four below pass literal key strings as the sixth argument, without
        // calling ScriptLocalization.Get as the entries above do.
        circleBtnPair.Add("teleport2Mountain", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_teleport_gray", "kingdom_tile_teleport", null, false, "teleport_no_mountain"));
        circleBtnPair.Add("occupyMountain", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy_gray", "kingdom_tile_occupy", null, false, "occupy_no_mountain"));
        circleBtnPair.Add("teleport2Water", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_teleport_gray", "kingdom_tile_teleport", null, false, "teleport_no_water"));
        circleBtnPair.Add("occupyWater", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy_gray", "kingdom_tile_occupy", null, false, "occupy_no_water"));
        circleBtnPair.Add("occupyWonder", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_occupy_gray", "kingdom_tile_occupy", null, false, "occupy_no_wonder"));
        //My City Operation
        circleBtnPair.Add("ownerProfile", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_profile", "kingdom_city_mycity_profile", new EventDelegate(delegate () { UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg"); }), true));
        circleBtnPair.Add("ownerBoost", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_city_boost", "id_city_buff", new EventDelegate(delegate () { UIManager.inst.OpenDlg("Boost/BoostMenu"); }), true));
        circleBtnPair.Add("enter_city", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_enter_city", "kingdom_city_mycity_enter", new EventDelegate(PVPSystem.Instance.Controller, "ShowCity"), true));
        // Opens the profile of the player who owns the selected tile.
        EventDelegate.Callback openOwnerProfile = delegate () { UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter() { uid = PVPSystem.Instance.Map.SelectedTile.OwnerID }, true, true, true); };
        circleBtnPair.Add("allyProfile", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_profile", "kingdom_city_player_profile", new EventDelegate(openOwnerProfile), true));
        circleBtnPair.Add("allyReinforce", new CityCircleBtnPara(AtlasType.Gui_2, "icon_reinforce", "kingdom_city_player_reinforcement", new EventDelegate(PVPSystem.Instance.Controller, "ReinforceCurTile"), true));
        // The key "zhanlingWonder" uses the reinforce icon with the occupy text key and calls
        // OccupyWonder on the controller.
        circleBtnPair.Add("zhanlingWonder", new CityCircleBtnPara(AtlasType.Gui_2, "icon_reinforce", "kingdom_tile_occupy", new EventDelegate(PVPSystem.Instance.Controller, "OccupyWonder"), true));

        // Bound to PVPSystem.Instance.Map, not the controller, so OnTrade is looked up on the map
        // object.
        circleBtnPair.Add("allyTradeKingdom", new CityCircleBtnPara(AtlasType.Gui_2, "icon_trading", "kingdom_city_player_trade", new EventDelegate(PVPSystem.Instance.Map, "OnTrade"), true));
        circleBtnPair.Add("enemyProfile", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_profile", "kingdom_city_player_profile", new EventDelegate(openOwnerProfile), true));
        circleBtnPair.Add("enemyScout", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_scout", "kingdom_city_player_scout", new EventDelegate(PVPSystem.Instance.Controller, "ScoutCurTile"), true));
        // robEnemyScout and robRallyAllianceWarOre are the only entries in this table that use
        // AtlasType.Scene_UI. The rest use Gui_2, so their sprite names must exist in that other
        // atlas.
        circleBtnPair.Add("robEnemyScout", new CityCircleBtnPara(AtlasType.Scene_UI, "icon_ore_scout", "kingdom_city_player_scout", new EventDelegate(PVPSystem.Instance.Controller, "ScoutCurTile"), true));
        circleBtnPair.Add("enemyRally", new CityCircleBtnPara(AtlasType.Gui_2, "icon_rally", "kingdom_city_player_rally", new EventDelegate(PVPSystem.Instance.Controller, "RallyCurTile"), true));
        // Shares the rally icon and text key with enemyRally but calls RallyToAllianceBoss instead
        // of RallyCurTile.
        circleBtnPair.Add("enemyAllianceBossRally", new CityCircleBtnPara(AtlasType.Gui_2, "icon_rally", "kingdom_city_player_rally", new EventDelegate(PVPSystem.Instance.Controller, "RallyToAllianceBoss"), true));
        circleBtnPair.Add("enemyAttack", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_attack", "kingdom_city_player_attack", new EventDelegate(PVPSystem.Instance.Controller, "AttackCurTile"), true));
        circleBtnPair.Add("robRallyAllianceWarOre", new CityCircleBtnPara(AtlasType.Scene_UI, "icon_ore_rally", "kingdom_city_player_rally", new EventDelegate(PVPSystem.Instance.Controller, "RobRallyAllianceWarOre"), true));
        circleBtnPair.Add("robAllianceWarOre", new CityCircleBtnPara(AtlasType.Gui_2, "icon_grabore", "alliance_warfare_plunder_mineral", new EventDelegate(PVPSystem.Instance.Controller, "RobAllianceWarOre"), true));
        circleBtnPair.Add("guardAllianceWarOre", new CityCircleBtnPara(AtlasType.Gui_2, "icon_guardores", "kingdom_city_player_attack", new EventDelegate(PVPSystem.Instance.Controller, "GuardAllianceWarOre"), true));
        // AttackCurTile is bound by enemyAttack, enemyFortressAttack, enemyEncampAttack and
        // demolishfortress, so changing it affects all four buttons.
        circleBtnPair.Add("enemyFortressAttack", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_attack", "alliance_war_guard_mine_name", new EventDelegate(PVPSystem.Instance.Controller, "AttackCurTile"), true));
        circleBtnPair.Add("encampInfo", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_view_army", "kingdom_encamp_troops", new EventDelegate(PVPSystem.Instance.Controller, "ViewMyEncamp"), true));
        circleBtnPair.Add("encampRecall", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_back_city", "kingdom_encamp_return", new EventDelegate(PVPSystem.Instance.Controller, "RecallMyEncamp"), true));

        circleBtnPair.Add("enemyEncampInfo", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_profile", "kingdom_city_player_profile", new EventDelegate(openOwnerProfile), true));
        circleBtnPair.Add("enemyEncampScout", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_scout", "kingdom_city_player_scout", new EventDelegate(PVPSystem.Instance.Controller, "ScoutCurTile"), true));
        circleBtnPair.Add("enemyEncampAttack", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_attack", "kingdom_city_player_attack", new EventDelegate(PVPSystem.Instance.Controller, "AttackCurTile"), true));
        
        // resTileInfo, digsiteInfo and gveCampInfo share one icon and text key; only their
        // handlers differ, and gveCampInfo's handler is on the map object.
        circleBtnPair.Add("resTileInfo", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_description", "kingdom_resource_info", new EventDelegate(PVPSystem.Instance.Controller, "OnShowTileInfo"), true));
     
        circleBtnPair.Add("digsiteInfo", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_description", "kingdom_resource_info", new EventDelegate(PVPSystem.Instance.Controller, "OnDigsiteInfo"), true));
        circleBtnPair.Add("gveCampInfo", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_description", "kingdom_resource_info", new EventDelegate(PVPSystem.Instance.Map, "OnShowGveInfo"), true));
        // This entry and the next three bind to PVPSystem.Instance.Map rather than the controller.
        circleBtnPair.Add("gveFallenKnight", new CityCircleBtnPara(AtlasType.Gui_2, "icon_fallen_knight", "event_fallen_knight_name", new EventDelegate(PVPSystem.Instance.Map, "OnShowFallenKnight"), true));
        circleBtnPair.Add("gveCampAttack", new CityCircleBtnPara(AtlasType.Gui_2, "icon_dragon_stats", "kingdom_city_player_attack", new EventDelegate(PVPSystem.Instance.Map, "OnGveAttack"), true));

        circleBtnPair.Add("takeBackFortress", new CityCircleBtnPara(AtlasType.Gui_2, "icon_dragon_stats", "id_uppercase_deconstruct", new EventDelegate(PVPSystem.Instance.Map, "OnTakeBackFortress"), true));

        circleBtnPair.Add("buildfortress", new CityCircleBtnPara(AtlasType.Gui_2, "icon_fort_construct", "id_construct", new EventDelegate(PVPSystem.Instance.Controller, "ConstructCurTile"), true));
        circleBtnPair.Add("guardfortress", new CityCircleBtnPara(AtlasType.Gui_2, "icon_fort_guard", "id_garrison", new EventDelegate(PVPSystem.Instance.Controller, "GuardCurTile"), true));
        circleBtnPair.Add("repairfortress", new CityCircleBtnPara(AtlasType.Gui_2, "icon_fort_repair", "id_repair", new EventDelegate(PVPSystem.Instance.Controller, "RepairCurTile"), true));
        circleBtnPair.Add("demolishfortress", new CityCircleBtnPara(AtlasType.Gui_2, "icon_fort_demolish", "id_demolish", new EventDelegate(PVPSystem.Instance.Controller, "AttackCurTile"), true));
        // Unlike troopcallback, which shares its icon and text key, this entry calls
        // RecallFromCurFortress.
        circleBtnPair.Add("fortresstroopcallback", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_call_back", "march_callback", new EventDelegate(PVPSystem.Instance.Controller, "RecallFromCurFortress"), true));

    }

    /// <summary>
    /// Clearing first keeps Init's Add calls from throwing on keys such as "dig" that are already
    /// present. Because Instance never fills the table, this call is also what gives the singleton
    /// its entries.
    /// </summary>
    public void Create() {
        CircleBtnPair.Clear();
        Init();
    }
}
