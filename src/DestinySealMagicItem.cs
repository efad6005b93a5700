/*
 * Animates one card spinning about its Y axis and landing on a result image. StartRotating moves
 * it from Still to Acceleration, and Update ramps the speed up to MaxVelocity and then holds it.
 * While spinning, the card flips face and picks a random image each time the angle passes 90 or
 * 270. StopRotating only records the result. Deceleration starts at the next wrap past 360, and in
 * End the card shows the result at each flip, stops when it reaches 180 facing front, and calls
 * the completion callback. Init must run first, because every moving state reads config.
 */
using UnityEngine;
using System;

public class DestinySealMagicItem : MonoBehaviour
{
	private enum State
	{
		Still,
		Acceleration,
		Rotation,
		Deceleration,
		End,
	}

	public UITexture TexFront;
	public UITexture TexBack;
	public UITexture TexCard;
	public Transform TransCard;

	private DestinySealMagicConfig config;
	private string[] cardImageList;

	private State state;
	private float velocity = 0.0f;
	private float t = 0.0f;
	private float angle = 0.0f;
	private bool isFront = false;
	private bool isDataReady = false;
	private bool isSameCard = false;
	private string image = string.Empty;
	private string resultImage = string.Empty;
	private Action callbackComplete;
	private GameObject goOpenVFX;
	private GameObject goSameVFX;

	private void Awake()
	{
		GameObject prefab = AssetManager.Instance.HandyLoad("Prefab/Anniversary/fx_fanpai_01", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			goOpenVFX = GameObject.Instantiate(prefab);
			goOpenVFX.transform.parent = this.transform;
			goOpenVFX.transform.localPosition = Vector3.zero;
			goOpenVFX.SetActive(false);
		}

		prefab = AssetManager.Instance.HandyLoad("Prefab/Anniversary/fx_fanpai_chixu", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			goSameVFX = GameObject.Instantiate(prefab);
			goSameVFX.transform.parent = this.transform;
			goSameVFX.transform.localPosition = Vector3.zero;
			goSameVFX.transform.localScale = Vector3.one * 768;
			goSameVFX.SetActive(false);
		}
	}

	private void Update()
	{
		// Still is the enum's default value, so a new item does nothing here until StartRotating,
		// and config is not read while Still.
		if (state == State.Still)
			return;

		switch (state)
		{
			case State.Acceleration:
				// t is progress from 0 to 1. For example, with AccelerateDuration 0.5 and a frame
				// time of 0.1, t grows by 0.2 per frame and reaches full speed after five frames.
				// Mathf.Lerp clamps t, so an overshoot still gives exactly MaxVelocity.
				t = t + Time.deltaTime / config.AccelerateDuration;
				velocity = Mathf.Lerp(0.0f, config.MaxVelocity, t);
				if (t >= 1.0f)
				{
					t = 0.0f;
					state = State.Rotation;
				}
				break;
			// Speed stays at MaxVelocity here, and leaving this state is handled by the 360 wrap
			// below, not by a timer.
			case State.Rotation:
				// nothing

				break;
			case State.Deceleration:
				t = t + Time.deltaTime / config.DecelerateDuration;
				velocity = Mathf.Lerp(config.MaxVelocity, config.EndVelocity, t);
				if (t >= 1.0f)
				{
					t = 0.0f;
					state = State.End;
				}

				break;
			case State.End:
				// end rotation
				velocity = config.EndVelocity;

				break;
		}

		// velocity is in degrees per second, because the angle is applied directly as a Euler
		// angle.
		float newAngle = angle + velocity * Time.deltaTime;
		if (state != State.End)
		{
			// Each flip toggles the visible face and swaps in a new random image, so every half
			// turn shows a different card.
			if (newAngle >= 90.0f && angle <= 90.0f || newAngle >= 270.0f && angle <= 270.0f)
			{
				isFront = !isFront;
				image = GetRandomCardImage();
				TexFront.gameObject.SetActive(isFront);
				TexBack.gameObject.SetActive(!isFront);
				BuilderFactory.Instance.HandyBuild(TexCard, image, null, true, false, string.Empty);
			}

			// Wrapping keeps the angle in 0 to 360. Deceleration can only begin at this wrap, so
			// while no result has arrived the card keeps spinning at full speed.
			if (newAngle >= 360.0f)
			{
				//end rotation
				newAngle -= 360.0f;
				if (isDataReady)
				{
					state = State.Deceleration;
					// Clearing the flag stops later wraps during Deceleration from resetting t and
					// restarting the slowdown.
					isDataReady = false;
					t = 0.0f;
				}
			}
		}
		else
		{
			// end rotation
			if (newAngle >= 90.0f && angle <= 90.0f || newAngle >= 270.0f && angle <= 270.0f)
			{
				isFront = !isFront;
				image = resultImage;
				TexFront.gameObject.SetActive(isFront);
				TexBack.gameObject.SetActive(!isFront);
				BuilderFactory.Instance.HandyBuild(TexCard, resultImage, null, true, false, string.Empty);
				if (newAngle >= 90.0f && angle <= 90.0f)
				{
					goOpenVFX.SetActive(true);
					AudioManager.Instance.PlaySound("sfx_city_jackpot_item", false);
				}
			}
			else if (newAngle >= 180.0f && angle <= 180.0f)
			{
				// Because every full turn has two flips, isFront is false between 0 and 90 after
				// StartRotating, so this normally succeeds on the first 180 crossing after a 90
				// flip in End.
				if (isFront && image == resultImage)
				{
					state = State.Still;
					if (callbackComplete != null)
						callbackComplete();
				}
			}
			else
			{
				if (newAngle >= 360.0f)
				{
					newAngle -= 360.0f;
				}
			}
		}

		TransCard.localEulerAngles = Vector3.up * newAngle;
		angle = newAngle;
	}

	public void Init(DestinySealMagicConfig config)
	{
		this.config = config;
		cardImageList = config.CardImageList;

		Reset();
	}

	/// <summary>
	/// isFront must start false, because the parity of the flips decides which face is up when the
	/// card stops.
	/// </summary>
	public void StartRotating()
	{
		state = State.Acceleration;
		isFront = false;
		isDataReady = false;
		isSameCard = false;
		t = 0.0f;
		velocity = 0.0f;
		angle = 0.0f;
		image = string.Empty;

		goOpenVFX.SetActive(false);
		goSameVFX.SetActive(false);

		TransCard.transform.localEulerAngles = Vector3.zero;
		TexFront.gameObject.SetActive(false);
		TexBack.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only records data here, and Update acts on it at the next wrap. The callback runs once the
	/// card stops, so passing null gives no notification.
	/// </summary>
	public void StopRotating(string result, bool isSame, Action complete)
	{
		isDataReady = true;
		isSameCard = isSame;
		resultImage = result;
		callbackComplete = complete;
	}

	public void InstantStart()
	{
		goSameVFX.SetActive(false);
	}

	/// <summary>
	/// Shows the front with the result at once without touching state, so it fits the non-animated
	/// path where the item stays Still.
	/// </summary>
	public void InstantEnd(string result, bool isSame)
	{
		image = result;
		isSameCard = isSame;
		TransCard.transform.localEulerAngles = Vector3.zero;
		TexFront.gameObject.SetActive(true);
		TexBack.gameObject.SetActive(false);

		BuilderFactory.Instance.HandyBuild(TexCard, result, null, true, false, string.Empty);
	}

	/// <summary>
	/// isSameCard comes from the latest StopRotating or InstantEnd call.
	/// </summary>
	public void ShowEndEffect()
	{
		if (isSameCard)
			goSameVFX.SetActive(true);
	}

	public void Reset()
	{
		state = State.Still;
		image = string.Empty;
		TransCard.transform.localEulerAngles = Vector3.zero;
		TexFront.gameObject.SetActive(false);
		TexBack.gameObject.SetActive(true);

		if (goOpenVFX != null)
			goOpenVFX.SetActive(false);

		if (goSameVFX != null)
			goSameVFX.SetActive(false);
	}

	/// <summary>
	/// Picks from the first min(GetCurrentCardNum, list length) images. For example, with 4 and 6,
	/// Random.Range(0, 4) returns 0 to 3, because its integer maximum is exclusive.
	/// </summary>
	private string GetRandomCardImage()
	{
		int maxNum = DestinySealManager.Instance.GetCurrentCardNum();

		int cardCount = Mathf.Min(maxNum, cardImageList.Length);
		int index = UnityEngine.Random.Range(0, cardCount);
		return cardImageList[index];
	}
}
