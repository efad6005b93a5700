using System.Collections.Generic;

/// <summary>
/// A battle animation script: the animation take to play and its timed events.
/// </summary>
public class GuardSkill
{
    public string Take = string.Empty;
    public List<GuardEventData> EventDataList = new List<GuardEventData>();
}
