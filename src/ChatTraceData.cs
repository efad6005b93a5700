using System.Collections;
using System.Collections.Generic;

/// <summary>
/// What a chat message links to (a rally, a shared report, coordinates, ...): its type and the
/// parameters the click handler reads back by index (ChatMessageManager.OnChatMessageClick).
/// </summary>
public class ChatTraceData
{
    public enum TraceType
    {
        /// <summary>A plain player message.</summary>
        Empty = 0,
        /// <summary>A link this client version does not know.</summary>
        NoDefined,
        Rally,
        Trade,
        Knight_Start,
        CasinoCard,
        WarReport_Attack,
        WarReport_BeAttack,
        WarReport_Rally,
        WarReport_BeRally,
        WarReport_Scout,
        MagicReport_Attack,
        MagicReport_BeAttack,
        AllianceAdimMessage,
        AllianceSacrifice_Start,
        JoinAlliance,
        AcceptJoinAlliance,
        Bookmark,
        Forge,
        ForgeDK,
        EquimentEnhance,
        EquimentEnhanceDK,
        Chat_Member,
    }

    public TraceType type = TraceType.Empty;
    /// <summary>Sent through the megaphone (shown with the loudspeaker).</summary>
    public bool isSpeaker;

    private readonly List<string> _data = new List<string>();

    public void InsertData(object value)
    {
        _data.Add(value == null ? string.Empty : value.ToString());
    }

    /// <summary>Adds each value in order; null adds nothing.</summary>
    public void InsertData(string[] values)
    {
        if (values == null)
            return;
        foreach (string value in values)
            InsertData(value);
    }

    public string GetString(int index)
    {
        return index >= 0 && index < _data.Count ? _data[index] : string.Empty;
    }

    public int GetInt(int index)
    {
        int value;
        int.TryParse(GetString(index), out value);
        return value;
    }

    public long GetLong(int index)
    {
        long value;
        long.TryParse(GetString(index), out value);
        return value;
    }

    public bool GetBool(int index)
    {
        string text = GetString(index);
        return text == "1" || text.ToLowerInvariant() == "true";
    }

    /// <summary>The trace as the chat service carries it (the form Decode reads).</summary>
    public Hashtable Encode()
    {
        return Utils.Hash("type", (int)type, "speaker", isSpeaker ? 1 : 0, "data", new ArrayList(_data));
    }

    /// <summary>Reads a trace sent by another client; a type this client does not know becomes NoDefined.</summary>
    public void Decode(Hashtable table)
    {
        _data.Clear();
        if (table == null)
            return;
        int t = (int)Utils.TryParseLong(table, "type");
        type = System.Enum.IsDefined(typeof(TraceType), t) ? (TraceType)t : TraceType.NoDefined;
        isSpeaker = Utils.TryParseLong(table, "speaker") != 0;
        ArrayList data = table["data"] as ArrayList;
        if (data != null)
            foreach (object value in data)
                InsertData(value);
    }
}
