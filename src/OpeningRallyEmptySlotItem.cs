/*
 * Component for the rally slot that OpeningRallySlotItem shows as empty.
 */
using UnityEngine;

public class OpeningRallyEmptySlotItem : MonoBehaviour
{
	public void JoinHandler ()
	{
	}

}
