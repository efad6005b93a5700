/*
 * String keys for sound effects and background music. The string, not the constant name, is what
 * reaches AudioManager: PlaySound and PlayBGM pass it to DB_Audio.GetData to find the asset, and
 * return silently when no row matches. PlaySound also keys its playing AudioSource by this string,
 * so a second request for a key that is still playing is dropped. That source is removed in Update
 * once it stops, or at once by StopSound. Several constants below share one string, so they load
 * the same clip and count as one sound while it plays.
 */
using UnityEngine;
public class AudioNameConst
{
    /// <summary>
    /// BGM
    /// </summary>

    // participal
    public const string BGM_CITY = "bgm_city2";
    /// <summary>
    /// Music keys go through PlayBGM, which records the name even while music is switched off. When
    /// music is turned back on, OnSettingChangeHandler starts the recorded track if the BGM source
    /// has no clip.
    /// </summary>
    public const string BGM_KINGDOM = "bgm_kingdom2";
    /// <summary>
    /// Once a new track has loaded asynchronously, PlayBGM unloads the previous track's asset.
    /// Switching tracks therefore keeps only one music asset loaded.
    /// </summary>
    public const string BGM_CITY_ON_FIRE = "bgm_city_on_fire";

    // prepartion
    // 开场mp3
    public const string BGM_OPENING = "bgm_opening";
    // loading mp3
    public const string BGM_LOADING = "bgm_loading2";

    // SFX
    public const string SFX_UI_CLICK = "sfx_ui_click";
    /// <summary>
    /// The key keeps the spelling of its constant, and the audio table row must match this exact
    /// string.
    /// </summary>
    public const string SFX_UI_COMFIRM = "sfx_ui_comfirm";
    public const string SFX_UI_CANCEL = "sfx_ui_cancel";
    /// <summary>
    /// UI sounds play as one-shots, because isLoop defaults to false. A repeated click while the
    /// previous sound is still playing is dropped unless the caller uses StopAndPlaySound, which
    /// stops the source and plays the sound again.
    /// </summary>
    public const string SFX_UI_CLAIM = "sfx_ui_claim";

    //SFX
    public const string SFX_MARCH_ATTACK = "sfx_march_attacking";

    /// <summary>
    /// Harvest keys follow the sfx_harvest_ prefix. Each distinct string has its own playing slot,
    /// so different buildings can sound at the same time, but one building's sound cannot overlap
    /// itself.
    /// </summary>
    public const string SFX_HARVEST_BARRACKS = "sfx_harvest_barracks";

    public const string SFX_HARVEST_STABLES = "sfx_harvest_stables";

    public const string SFX_HARVEST_RANGE = "sfx_harvest_range";

    public const string SFX_HARVEST_SANCTUM = "sfx_harvest_sanctum";

    public const string SFX_HARVEST_WORKSHOP = "sfx_harvest_workshop";

    public const string SFX_HARVEST_FORGE = "sfx_harvest_forge";

    public const string SFX_HARVEST_WALL = "sfx_harvest_wall";

    /// <summary>
    /// PlaySound looks up the string, so this constant plays the row keyed by this value whatever
    /// its name says.
    /// </summary>
    public const string SFX_HARVEST_FORTRESS = "sfx_harvest_traps";

    public const string SFX_HARVEST_FARM = "sfx_harvest_farm";

    public const string SFX_HARVEST_SAWMILL = "sfx_harvest_sawmill";

    public const string SFX_HARVEST_MINE = "sfx_harvest_mine";

    /// <summary>
    /// As with the constant above, the table row is chosen by this string value.
    /// </summary>
    public const string SFX_HARVEST_HOUSE = "sfx_harvest_fortress";

    public const string SFX_TROOP_TRAINING_START = "sfx_troop_training_start";

    public const string SFX_TROOP_TRAINING_COMPLETE = "sfx_troop_training_complete";

    public const string SFX_MARCH_BEGIN = "sfx_march_begin";

    public const string SFX_MARCH_ARRIVE = "sfx_march_arrive";

    public const string SFX_MARCH_RETURNED = "sfx_march_returned";

    public const string SFX_MARCH_SPEED_UP = "sfx_march_speed_up";

    /// <summary>
    /// This has the same string as SFX_MARCH_ATTACK above. Both name one clip, and while it is
    /// playing a PlaySound call with either constant is ignored.
    /// </summary>
    public const string SFX_MARCH_ATTACKING = "sfx_march_attacking";

    //30012 kingdom scout begin
    public const string SFX_KINGDOM_SCOUT_BEGIN = "sfx_kingdom_scout_begin";

    //30013 kingdom scout arrive
    public const string SFX_KINGDOM_SCOUT_ARRIVE = "sfx_kingdom_scout_arrive";

    //30014 kingdom scout return
    public const string SFX_KINGDOM_SCOUT_RETRUN = "sfx_kingdom_scout_return";

    /// <summary>
    /// Monster click keys. Only the species suffix differs, and each suffix needs its own row in
    /// the audio table.
    /// </summary>
    public const string SFX_MONSTER_CLICK_GOBLIN = "sfx_monster_click_goblin";

    public const string SFX_MONSTER_CLICK_LIZARD = "sfx_monster_click_lizard";

    public const string SFX_MONSTER_CLICK_CYCLOPS = "sfx_monster_click_cyclops";

    public const string SFX_MONSTER_CLICK_DRAGON = "sfx_monster_click_dragon";

    public const string SFX_MONSTER_CLICK_DOG = "sfx_monster_click_dog";

    public const string SFX_MONSTER_CLICK_WOLF = "sfx_monster_click_wolf";

    //monster vampire audio sound.
    public const string SFX_MONSTER_CLICK_VAMPIRE = "sfx_monster_click_event_vampire";

    //event lony click audio sound.
    public const string SFX_MONSTER_CLICK_NIAN = "sfx_monster_click_event_cny";

    //audio sound For golem monster.
    public const string SFX_MONSTER_CLICK_BOSS_GOLEM = "sfx_monster_click_boss_golem";

    //audio sound for timed chest harvest.
    public const string SFX_HAVEST_TIMED_CHEST = "sfx_harvest_timed_chest";

    /// <summary>
    /// Trading post keys. A buy sound and a refresh sound have separate strings, so they may play
    /// together.
    /// </summary>
    public const string SFX_CITY_CLICK_TRADING_POST = "sfx_city_click_trading_post";

    public const string SFX_CITY_TRADING_POST_BUY = "sfx_city_trading_post_buy";

    public const string SFX_CITY_TRADING_POST_REFRESH = "sfx_city_trading_post_refresh";

    /// <summary>
    /// A looping request for this key would keep its source alive until StopSound is called,
    /// because Update only removes sources that have stopped playing.
    /// </summary>
    public const string SFX_TELEPORT = "sfx_teleport";

    /// <summary>
    /// The map click keys for space, water and rock differ only by suffix. Clicking the same
    /// terrain twice quickly plays the sound once.
    /// </summary>
    public const string SFX_KINGDOM_MAP_CLICK_SPACE = "sfx_kingdom_map_click_space";

    public const string SFX_KINGDOM_MAP_CLICK_WATER = "sfx_kingdom_map_click_water";

    //122001 Select Stone
    public const string SFX_KINGDOM_MAP_CLICK_ROCK = "sfx_kingdom_map_click_rock";

    public const string SFX_SWITCH_CITY_KINGDOM = "sfx_switch_city_kingdom";


    public const string SFX_KINGDOM_MAP_CLICK_CITY = "sfx_kingdom_map_click_city";

    public const string SFX_ALLIANCE_HELP_REQUEST = "sfx_alliance_help_request";

    public const string SFX_MARCH_RESOURCES = "sfx_march_resources";

    // Sign in

    public const string SFX_UI_SIGNIN = "sfx_ui_signin";

    // 212002
    public const string SFX_CITY_CLICK_SIGNIN_REWARDS = "sfx_city_click_signin_rewards";

    #region Vault
    //Vault
    //123001
    public const string SFX_CITY_CLICK_WISHING_WELL = "sfx_city_click_wishing_well";

    //123002
    public const string SFX_CITY_MAKE_WISH = "sfx_city_make_wish";

    //124001
    public const string SFX_CITY_VAULT_OPEN = "sfx_city_vault_open";

    //124002
    public const string SFX_CITY_VAULT_CLOSE = "sfx_city_vault_close";

    //124003
    public const string SFX_CITY_VAULT_IN_USE = "sfx_city_vault_in_use";

    //123003
    public const string SFX_CITY_VAULT_WITHDRAW = "sfx_city_vault_withdraw";
    #endregion
    // 212004
    public const string SFX_CITY_DAILY_ACTIVITY_REWARD = "sfx_city_daily_activity_reward";

    // 42001
    public const string SFX_ITEM_DRAGON_POWER_BUY = "sfx_item_dragon_power_buy";
    // 42002
    public const string SFX_ITEM_BUY = "sfx_item_buy";

    // dragon skill assign
    public const string SFX_CITY_DRAGON_SKILL_ASSIGN = "sfx_city_dragon_skill_assign";

    public const string SFX_CITY_CLICK_EVENT_CENTER = "sfx_city_click_event_center";

    public const string SFX_CITY_CLICK_TAVERN = "sfx_city_click_tavern";

    public const string SFX_GVE_CAMP_CLICK = "sfx_gve_camp_click";

    // 42006
    public const string SFX_ITEM_USE = "sfx_item_use";

    /// <summary>
    /// The value reuses a monster-click key, so this shares a clip and a playing slot with any
    /// other constant holding the same string.
    /// </summary>
    public const string SFX_FESTVIAL_VISIT = "sfx_monster_click_event_white_knight";

    //Temple pray
    public const string SFX_ALLIANCE_ALTAR_CAST_SPELL = "sfx_alliance_altar_cast_spell";
    // kingdom ui alliance temple click.
    public const string SFX_KINGDOM_CLICK_ALLIANCE_TEMPLE = "sfx_kingdom_map_click_alliance_altar";
    // kingdom ui alliance fortress(planataion) click.
    public const string SFX_KINGDOM_CLICK_ALLIANCE_FORTRESS = "sfx_kingdom_map_click_alliance_fort";
    // kingdom ui alliance hospital click.
    public const string SFX_KINGDOM_CLICK_ALLIANCE_HOSPITAL = "sfx_city_click_hospital";
    // kingdom ui alliance storehouse click.
    public const string SFX_KINGDOM_CLICK_ALLIANCE_STOREHOUSE = "sfx_city_click_storehouse";
    // kingkom ui alliance portal click.
    public const string SFX_KINGDOM_CLICK_ALLIANCE_PORTAL = "sfx_kingdom_map_click_alliance_portal";
    
    // portal kingdom ui rural click.
    public const string SFX_RURAL_CLICK_FARM = "sfx_rural_click_farm";
    /// <summary>
    /// Rural click keys. Some of them reuse city or kingdom-map strings rather than their own rural
    /// ones.
    /// </summary>
    public const string SFX_RURAL_CLICK_SAWMILL = "sfx_rural_click_sawmill";
    public const string SFX_RURAL_CLICK_MINE = "sfx_rural_click_mine";
    public const string SFX_RURAL_CLICK_HOUSE = "sfx_rural_click_house";
    /// <summary>
    /// This has the same string as SFX_KINGDOM_CLICK_ALLIANCE_STOREHOUSE, so the two cannot play at
    /// the same time.
    /// </summary>
    public const string SFX_RURAL_CLICK_STORE_HOUSE = "sfx_city_click_storehouse";
    /// <summary>
    /// This and the next constant use kingdom_map_click strings, so they share any table row with
    /// kingdom map sounds of the same key.
    /// </summary>
    public const string SFX_RURAL_CLICK_WONDER = "sfx_kingdom_map_click_wonder";
    public const string SFX_RURAL_CLICK_WONDER_TOWER = "sfx_kingdom_map_click_miniwonder";

    // player character action.
    public const string SFX_RURAL_FIRE_ATTACK = "sfx_kingdom_miniwonder_fire_attack";
    /// <summary>
    /// Attack and receive sounds are separate keys, so an attack and its hit can sound together.
    /// </summary>
    public const string SFX_RURAL_THENDER_ATTACK = "sfx_kingdom_miniwonder_lightning_attack";
    public const string SFX_RURAL_FIRE_BE_ATTACK = "sfx_kingdom_wonder_fire_receive";
    public const string SFX_RURAL_THENDER_BE_ATTACK = "sfx_kingdom_wonder_lightning_receive";

    // jackpot
    public const string SFX_CITY_JACKPOT_START = "sfx_city_jackpot_start";
    public const string SFX_CITY_JACKPOT_ITEM = "sfx_city_jackpot_item";
    /// <summary>
    /// SFX_SEND_ALLIANCE_CHEST below holds this same string, so the two share one clip and one
    /// playing slot.
    /// </summary>
    public const string SFX_CITY_JACKPOT_ITEM_SPECIAL = "sfx_city_jackpot_item_special";
    public const string SFX_CITY_JACKPOT_WIN = "sfx_city_jackpot_win";
    /// <summary>
    /// The plain and special variants of the jackpot sounds are distinct strings and can overlap.
    /// </summary>
    public const string SFX_CITY_JACKPOT_WIN_SPECIAL = "sfx_city_jackpot_win_special";

    //duol archer shotting
    public const string SFX_CITY_LUCKY_ARCHER_SHOT = "sfx_city_lucky_archer_shot";

    //dice roll
    public const string SFX_CITY_DICE_ROLL = "sfx_city_dice_roll";

    /// <summary>
    /// BGM
    /// </summary>

    // Dungeon
    public const string BGM_DUNGEON = "bgm_dungeon";

    // Dungeon Move
    public const string SFX_DRAGON_KNIGHT_MOVE = "sfx_dragon_knight_move";

    // Dungeon Move
    public const string SFX_DRAGON_KNIGHT_FLOOR_EXIT = "sfx_dragon_knight_floor_exit";

    // Dungeon Battle Room
    public const string SFX_DRAGON_KNIGHT_BATTLE_ROOM = "sfx_dragon_knight_battle_room";

    // Dungeon Open Chest
    public const string SFX_DRAGON_KNIGHT_OPEN_CHEST = "sfx_dragon_knight_open_chest";

    // Dungeon Battle Boss
    public const string SFX_DRAGON_KNIGHT_BATTLE_BOSS = "sfx_dragon_knight_battle_boss";

    // Click chamber in DK scene.
    public const string SFX_DRAGON_KNIGHT_CHAMBER = "sfx_city_click_dragon_knight_chamber";

    // Click cave in DK scene.
    public const string SFX_DRAGON_KNIGHT_CAVE = "sfx_city_click_dragon_knight_cave";

    // DK level up.
    public const string SFX_DRAGON_KNIGHT_LEVELUP = "sfx_ui_dragon_levelup";

    #region Trading Post 
    //Trading Post
    // Refine
    public const string SFX_CITY_GEM_REFINE = "sfx_city_gemstone_refine";
    // Embed
    public const string SFX_CITY_GEM_EMBED = "sfx_city_gemstone_embed";
    // Reclaim
    public const string SFX_CITY_GEM_RECLAIM = "sfx_city_gemstone_reclaim";
    // Destroy
    public const string SFX_CITY_GEM_DESTROY = "sfx_city_gemstone_destroy";
    #endregion

    #region Hero Council
    // Hero Council
    // Click council
    public const string SFX_CITY_HERO_COUNCIL = "sfx_city_click_hero_council";
    // Summon hero
    public const string SFX_CITY_HERO_SUMMON = "sfx_city_hero_summon";
    // Appoint hero
    public const string SFX_CITY_HERO_APPOINT = "sfx_city_hero_appoint";
    // Dimiss hero
    public const string SFX_CITY_HERO_DISMISS = "sfx_city_hero_dismiss";
    #endregion
    //Alliance Chest
    public const string SFX_SEND_ALLIANCE_CHEST = "sfx_city_jackpot_item_special";
    // Alliance Chest
    // open chest
    public const string SFX_OPEN_ALLIANCE_CHEST = "sfx_city_vault_withdraw";

    /// <summary>
    /// PVP win and lose use separate keys, each looked up in DB_Audio when it is played.
    /// </summary>
    public const string SFX_DRAGON_KNIGHT_PVP_WIN = "sfx_dragon_knight_pvp_win";

    public const string SFX_DRAGON_KNIGHT_PVP_LOSE = "sfx_dragon_knight_pvp_lose";

    //City Casino Shuffle
    public const string SFX_CITY_CASINO_SHUFFLE = "sfx_city_casino_shuffle";

}
