/*
 * Legend quest presenter whose only override sets IconType to 0.
 */
using DB;
using UnityEngine;

public class QuestLegendPresent : BasePresent
{
	public override int IconType
	{
		get
		{
			return 0;
		}
	}
}
