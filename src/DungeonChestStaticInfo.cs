/// <summary>
/// Episode gift.
/// </summary>
public class DungeonChestStaticInfo
{
    public long internalId;
    /// <summary>
    /// The unique identifier.
    /// </summary>
    [Config(Name = "id")]
    public string ID;
    /// <summary>
    /// The level.
    /// </summary>
    [Config(Name = "level")]
    public string Level;
    /// <summary>
    /// The name.
    /// </summary>
    [Config(Name = "name")]
    public string Name;
    /// <summary>
    /// The description.
    /// </summary>
    [Config(Name = "description")]
    public string Description;
    [Config(Name = "image")]
    public string Image;                                    	// 项目		image		备注
    
    public string ImageFullPath
    {
        get
        {
            // Image is loaded from the Prefabs/Chest folder.
            return "Prefabs/Chest/" + this.Image;
        }
    }
};
