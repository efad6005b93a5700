using UnityEngine;

/// <summary>
/// A kingdom that exists on the world map: its id, its place in the kingdom grid and the pixel
/// position of its top-left corner.
/// </summary>
public class ActiveKingdom
{
    public int WorldID;
    public int KingdomX;
    public int KingdomY;
    public Vector2 pixelOrigin;

    public ActiveKingdom()
    {
    }

    public ActiveKingdom(int worldID, int kingdomX, int kingdomY, Vector2 origin)
    {
        WorldID = worldID;
        KingdomX = kingdomX;
        KingdomY = kingdomY;
        pixelOrigin = origin;
    }
}
