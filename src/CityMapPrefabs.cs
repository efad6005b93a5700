using UnityEngine;

/// <summary>
/// The city map ("Prefab/City/CityMap"): the roots of the building plots and of the buildings, the
/// troop paths of the city and the parade ground, and the camera timing of building focus.
/// </summary>
public class CityMapPrefabs : MonoBehaviour
{
    /// <summary>
    /// Seconds the camera takes to move onto a building it focuses.
    /// </summary>
    public float focusBuildingTime = 0.5f;

    /// <summary>
    /// Parent of the building plots (CityPlotController).
    /// </summary>
    public Transform plotRoot;

    /// <summary>
    /// Parent of the building objects (BuildingController).
    /// </summary>
    public Transform buildingRoot;

    public CityTroopsAnimManager cityTroopAnimManager;

    public ParadeGroundManager paradeGroundManager;

    /// <summary>
    /// The camera's bounds over the city map.
    /// </summary>
    public Rect cameraBoundary = new Rect(-2000f, -1500f, 4000f, 3000f);

    /// <summary>
    /// Where the camera looks when the city opens.
    /// </summary>
    public Vector3 cameraStartPosition = Vector3.zero;
}
