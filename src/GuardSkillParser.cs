using System.Collections;
using UnityEngine;

/// <summary>
/// Reads a battle animation script (a text asset holding JSON:
/// {"take": clip name, "events": [{"time", "type", "param", "node", "duration"}]}).
/// Answers null for a missing or empty script, or one without a take.
/// </summary>
public static class GuardSkillParser
{
    public static GuardSkill Parse(GameObject go, TextAsset text)
    {
        if (text == null || string.IsNullOrEmpty(text.text))
            return null;
        Hashtable table = Utils.Json2Object(text.text) as Hashtable;
        if (table == null)
            return null;

        GuardSkill skill = new GuardSkill();
        DB.DatabaseTools.UpdateData(table, "take", ref skill.Take);
        if (string.IsNullOrEmpty(skill.Take))
            return null;

        ArrayList events = table["events"] as ArrayList;
        if (events != null)
        {
            foreach (object entry in events)
            {
                Hashtable e = entry as Hashtable;
                if (e == null)
                    continue;
                GuardEventData data = new GuardEventData();
                DB.DatabaseTools.UpdateData(e, "time", ref data.Time);
                DB.DatabaseTools.UpdateData(e, "type", ref data.Type);
                DB.DatabaseTools.UpdateData(e, "param", ref data.Param);
                DB.DatabaseTools.UpdateData(e, "node", ref data.Node);
                DB.DatabaseTools.UpdateData(e, "duration", ref data.Duration);
                // A node the model does not have falls back to the model itself.
                if (go != null && !string.IsNullOrEmpty(data.Node) && go.transform.Find(data.Node) == null)
                    data.Node = string.Empty;
                skill.EventDataList.Add(data);
            }
        }
        skill.EventDataList.Sort((a, b) => a.Time.CompareTo(b.Time));
        return skill;
    }
}
