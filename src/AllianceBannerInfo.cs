//id	type	banner_id	icon	prestige	priority
public class AllianceBannerInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	
	[Config(Name = "type")]
	public int type;
	
	[Config(Name = "banner_id")]
	public int bannerId;
	
	[Config(Name = "icon")]
	public string icon;
	
	/// <summary>
	/// Alliance prestige at or above this value unlocks the banner in ConfigAllianceBanner.
	/// </summary>
	[Config(Name = "prestige")]
	public long prestige;
	
	/// <summary>
	/// Read from the priority column; banner lock-state lists are sorted ascending by it.
	/// </summary>
	[Config(Name = "priority")]
	public int level;
	
}
