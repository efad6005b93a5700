/*
 * Supplies the event centre with the relocation event's key, texts, icon, start state and
 * remaining time. Opening its detail passes IsIn to the relocation popup, so a subclass that
 * overrides IsIn reuses everything else for the other direction.
 */
using System.Collections.Generic;
using UI;

/// <summary>
/// Event-centre entry of the server relocation event for kingdoms players may move into.
/// </summary>
public class InRelocationUIData : ActivityBaseUIData
{
    protected ServerRelocationActivityData RelocationData
    {
        // This is null when Data is not a ServerRelocationActivityData. IsStart then reports false
        // and the time text is empty.
        get { return Data as ServerRelocationActivityData; }
    }

    protected virtual bool IsIn
    {
        get { return true; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.InRelocation; }
    }

    public override string EventKey
    {
        get { return "migrate_in"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_kingdom_relocation_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_kingdom_relocation_in_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_kingdom_relocation"; }
    }

    public override bool IsStart()
    {
        return RelocationData != null && RelocationData.IsStart();
    }

    public string GetTimeDescription()
    {
        if (RelocationData == null)
            return string.Empty;
        // Time left is measured against server time and floored at zero. With EndTime 1000 and
        // server time 1300, it shows 0 instead of a negative span.
        long remain = RelocationData.EndTime - NetServerTime.inst.ServerTimestamp;
        if (remain < 0)
            remain = 0;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("1", Utils.FormatTime(remain, true, true, true));
        return I2.Loc.ScriptLocalization.GetWithPara("event_finishes_num", para, true);
    }

    public override void DisplayActivityDetail()
    {
        ServerRelocationActivityPopup.Parameter param = new ServerRelocationActivityPopup.Parameter();
        param.IsIn = IsIn;
        UIManager.inst.OpenPopup("Activity/Relocation/ServerRelocationActivityPopup", param);
    }
}
