using UnityEngine;

/// <summary>
/// The city-only buttons of the main HUD; mBurningButton shows while the city wall burns
/// (CityWallFireController).
/// </summary>
public class HUDCityButtons : MonoBehaviour
{
    public GameObject mBurningButton;
}
