/*
 * Holds a sprite frame sequence and its playback rate, read through LordTitleEffectCache.
 */
using UnityEngine;

public class LordTitleEffect : MonoBehaviour
{
	[SerializeField] private Sprite[] _spriteCache = null;
	[SerializeField] private int _framePerSecond = 8;

	public Sprite[] SpriteCache { get { return _spriteCache; }}
	public int FramePerSecond { get { return _framePerSecond; }}
}
