using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// skill maps group IDs to level strings, skill_star maps the same IDs to star counts, and a
/// no_dragon of "1" hides the dragon.
/// </summary>
public class DragonWithSkillComponentData : IComponentData
{
	public string level;	
	public string tendency;
    public string no_dragon;
    public int artifact;
	public Dictionary<string,string> skill;
	public Dictionary<string,string> skill_star;
}
