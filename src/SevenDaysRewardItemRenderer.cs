/*
 * Shows one reward item's icon and count, and greys or restores the expired object when asked.
 */
using UI;
using UnityEngine;

public class SevenDaysRewardItemRenderer:MonoBehaviour
{
	public ItemIconRenderer itemRender;
	public GameObject expired;
	public UILabel count;
	public void SetData(long itemId,int count)
	{
		itemRender.SetData(itemId, string.Empty, false);
		this.count.text = count.ToString();
	}
	public void Expired()
	{
		GreyUtility.Grey(expired);
	}
	public void Normal()
	{
		GreyUtility.Normal(expired);
	}
}
