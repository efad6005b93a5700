using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// level and tendency are strings parsed to numbers. skill and skill_star are parallel lists
/// matched by index, and artifact is a DB_Artifact key.
/// </summary>
public class DragonSkillForWarReportComponentData : IComponentData
{
    public string level;
    public string tendency;
    public long type;
    public long shadow_end_time;
    public int artifact;
    public List<string> skill;
    public List<string> skill_star;
}
