/*
 * Publishes the city HUD resource-clicked event with this button's configured resource type when
 * clicked.
 */
using UnityEngine;

public class BuyResourcesButton : MonoBehaviour
{
    public CityManager.ResourceTypes type;
    public void OnResourcesBtnClicked()
    {
        GameEngine.Instance.events.Publish_onCityHUDResourceClicked(type);
    }
}
