/*
 * Describes the dragon knight arena season for the event list: its type, event key, translated
 * name and description, and icon. Choosing it opens the arena main dialog.
 */
using UI;

/// <summary>
/// Event-centre entry of the dragon knight arena season; opens the arena dialog.
/// </summary>
public class DKArenaActivityUIData : ActivityBaseUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.DKArena; }
    }

    public override string EventKey
    {
        get { return "dk_arena"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("dragon_knight_pvp_arena_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("dragon_knight_pvp_arena_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_dk_arena"; }
    }

    public override void DisplayActivityDetail()
    {
        // Only opens the dialog; no activity data is passed, so the dialog must load its own
        // state.
        UIManager.inst.OpenDlg("DKArena/DKArenaMainDlg", null, true, true, true);
    }
}
