/// <summary>Property container of a player (PlayerData.Properties), known by its owner's id.</summary>
public class Properties
{
    public long OwnerId { get; private set; }

    public Properties(long ownerId)
    {
        OwnerId = ownerId;
    }
}
