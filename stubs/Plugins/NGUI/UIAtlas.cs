// Replacement for the NGUI widget library: UIAtlas, a named set of sprites (their rectangles in one
// texture) that sprites pick from by name.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value ?? new List<UISpriteData>(); }
	}

	/// <summary>The sprite of that name, or null when the atlas has none.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sd in mSprites)
			if (sd != null && sd.name == name) return sd;
		return null;
	}
}
