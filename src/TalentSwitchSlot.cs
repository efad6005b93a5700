/*
 * Greys out a scheme button's normal visual when that scheme is locked.
 */
using UnityEngine;

public class TalentSwitchSlot : MonoBehaviour {
	public GameObject normal;
	public GameObject lockGame;

	public void Lock()
	{
		GreyUtility.Grey (normal);
	}
}
