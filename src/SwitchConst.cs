/*
 * Key strings for feature switches, in the form SwitchManager stores and GetSwitch looks up. A
 * constant's name can differ from its key, as with SHOW_GREAT_HERO_CARD and is_legend_showoff.
 */
using UnityEngine;

public class SwitchConst
{
    public const string TEST_SWITCH = "test_switch";
    
    public const string SHOW_NEW_HELP_IOS = "show_new_help_ios";

    public const string SHOW_NEW_HELP_ANDROID = "show_new_help_android";
    
    public const string SHOW_OLD_HELP = "show_old_help";

    public const string SHOW_MORE_GAME = "show_more_game";

    public const string SHOW_REVIEW_GAME = "show_review_game";

    public const string SHOW_GREAT_HERO_CARD = "is_legend_showoff";

    public const string SHOW_RESTORE = "show_restore";

    public const string SHOW_LORD_TITLE_EFFECT = "show_lord_title_effect";
}
