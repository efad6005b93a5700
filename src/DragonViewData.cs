/*
 * Dragon view data: extra vfx assets to play on load, plus a tint color.
 */
using UnityEngine;

public class DragonViewData : SpriteViewData
{
	public string[] vfxs;
	public Color color = Color.black;
}
