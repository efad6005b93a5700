/*
 * Forwards a click to the nearest BuildingControllerForge on this object or a parent, and does
 * nothing if there is none.
 */
using UnityEngine;

public class CollectionForgeUI : MonoBehaviour
{
	public void OnClick()
	{
		BuildingControllerForge buildingControllerForge = GetComponentInParent<BuildingControllerForge>();
		if (buildingControllerForge != null)
		{
			buildingControllerForge.OnClick();
		}
	}
}
