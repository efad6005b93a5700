/*
 * A click opens the wish well popup and closes the city touch circle.
 */
using UI;
using UnityEngine;

public class CollectionWishUI : MonoBehaviour
{
	public void OnClick()
	{
		UIManager.inst.OpenPopup("WishWell/WishWellPopup");
		UIManager.inst.CloseCityTouchCircle();
	}
}
