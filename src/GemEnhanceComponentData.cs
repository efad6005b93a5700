/*
 * Carries the gem that a GemEnhanceComponent tile displays.
 */
using I2.Loc;
using UI;
using UnityEngine;

public class GemEnhanceComponentData : IComponentData
{
	public DB.GemData gemData;
}
