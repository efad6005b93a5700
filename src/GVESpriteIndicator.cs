/*
 * Sprite indicator whose UpdateUI override is empty, so no tile causes any change in it.
 */
using UnityEngine;

public class GVESpriteIndicator : SpriteIndicator
{
	public override void UpdateUI(TileData tile)
	{
	}	
}
