using UnityEngine;

/// <summary>
/// The city wall; its crack shows while the burned defense is below the limit
/// (CityWallFireController).
/// </summary>
public class BuildingControllerWall : BuildingControllerNew
{
    public Transform crack;
}
