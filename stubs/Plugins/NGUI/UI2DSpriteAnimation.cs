// Replacement for the NGUI widget library: UI2DSpriteAnimation, shows a list of engine Sprites one
// after the other on its UI2DSprite, framesPerSecond a second, once or in a loop.
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public bool ignoreTimeScale = true;
	public bool loop = true;
	public Sprite[] frames;

	int mIndex;
	float mUpdate;

	public bool isPlaying
	{
		get { return enabled; }
	}

	/// <summary>Plays on from the current frame (from the first when a one-shot run had ended).</summary>
	public void Play()
	{
		if (frames == null || frames.Length == 0) return;
		if (!loop && mIndex >= frames.Length - 1) mIndex = 0;
		enabled = true;
		UpdateSprite();
	}

	public void Pause()
	{
		enabled = false;
	}

	public void ResetToBeginning()
	{
		mIndex = 0;
		mUpdate = 0f;
		UpdateSprite();
	}

	void Start()
	{
		Play();
	}

	void Update()
	{
		if (frames == null || frames.Length == 0)
		{
			enabled = false;
			return;
		}
		if (framesPerSecond <= 0) return;
		mUpdate += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (mUpdate >= rate)
		{
			mUpdate -= rate;
			if (mIndex + 1 >= frames.Length)
			{
				if (!loop)
				{
					enabled = false;
					return;
				}
				mIndex = 0;
			}
			else ++mIndex;
			UpdateSprite();
		}
	}

	void UpdateSprite()
	{
		if (frames == null || frames.Length == 0) return;
		mIndex = Mathf.Clamp(mIndex, 0, frames.Length - 1);
		UI2DSprite s = GetComponent<UI2DSprite>();
		if (s != null) s.sprite2D = frames[mIndex];
	}
}
