using UnityEngine;

/// <summary>
/// Plain fields filled by JSON through FeedData, or assigned directly; DefaultPlayerComponent
/// parses k, x, y and portrait from strings.
/// </summary>
public class DefaultPlayerComponentData : IComponentData
{
	public string k;
	public string x;
	public string y;
	public string user_name;
	public string acronym;

    public string portrait;
    public string icon;
    public int lordTitleId;

    public string power;
	public string city_defence;

	public string troopAmount;
	public string level;
    public bool super_defend;
}
