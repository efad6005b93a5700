// Replacement for the NGUI widget library: UISpriteAnimation, plays the sprites of its UISprite's
// atlas whose names start with namePrefix (in name order) as frames, once or in a loop.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = "";
	public bool loop = true;

	UISprite mSprite;
	readonly List<string> mSpriteNames = new List<string>();
	int mIndex;
	float mDelta;
	bool mActive = true;

	public bool isPlaying
	{
		get { return enabled && mActive; }
	}

	void Start()
	{
		RebuildSpriteList();
	}

	void RebuildSpriteList()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		mSpriteNames.Clear();
		if (mSprite == null || mSprite.atlas == null) return;
		foreach (UISpriteData sd in mSprite.atlas.spriteList)
			if (sd != null && (string.IsNullOrEmpty(namePrefix) || sd.name.StartsWith(namePrefix))) mSpriteNames.Add(sd.name);
		mSpriteNames.Sort(string.CompareOrdinal);
	}

	void Update()
	{
		if (!mActive || framesPerSecond <= 0) return;
		if (mSpriteNames.Count == 0) RebuildSpriteList();
		if (mSpriteNames.Count < 2)
		{
			if (!loop) mActive = false;
			return;
		}
		mDelta += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (mActive && mDelta >= rate)
		{
			mDelta -= rate;
			if (++mIndex >= mSpriteNames.Count)
			{
				if (loop) mIndex = 0;
				else
				{
					mIndex = mSpriteNames.Count - 1;
					mActive = false;
				}
			}
			mSprite.spriteName = mSpriteNames[mIndex];
		}
	}

	public void Play()
	{
		mActive = true;
	}

	public void Pause()
	{
		mActive = false;
	}

	/// <summary>Back to the first frame (shown at once).</summary>
	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		if (mSpriteNames.Count == 0) RebuildSpriteList();
		if (mSprite != null && mSpriteNames.Count > 0) mSprite.spriteName = mSpriteNames[0];
	}
}
