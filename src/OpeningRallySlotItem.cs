/*
 * Shows the slot number as index + 1. Every index except 2 shows the joined-member view with that
 * index's data; index 2 shows the empty slot.
 */
using UnityEngine;

public class OpeningRallySlotItem : MonoBehaviour
{
	public UILabel index;
	public OpeningRallyEmptySlotItem emtpyItem;
	public OpeningRallyJoinedSlotItem joinItem;
	public System.Action OnOpenCallBackDelegate;

	public void SetData(int index)
	{
		this.index.text = (index + 1).ToString();
		if(index != 2)
		{
			NGUITools.SetActive(emtpyItem.gameObject, false);
			NGUITools.SetActive(joinItem.gameObject, true);
			joinItem.SetData(index);
            // Copied at this point, so later changes to this delegate do not reach the joined
            // item.
            joinItem.OnOpenCallBackDelegate = OnOpenCallBackDelegate;
		}
		else
		{
			NGUITools.SetActive(emtpyItem.gameObject, true);
			NGUITools.SetActive(joinItem.gameObject, false);
		}
	}

	public void Clear()
	{
		NGUITools.SetActive(emtpyItem.gameObject, false);
		NGUITools.SetActive(joinItem.gameObject, false);
		joinItem.Clear();
	}
}
