/*
 * Coordinates exactly three DestinySealMagicItem cards that share one config, read from a
 * component on the same GameObject. StartRotating spins all three. StopRotating builds the result
 * set once, then a coroutine hands the cards their results one at a time, StopWaitPeriod apart.
 * The third card's completion clears IsRotating, shows the same-card effects on all three, and
 * calls the caller's callback. The Instant methods produce the same results without animation, and
 * Init must succeed before any other call.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class DestinySealMagicMachine : MonoBehaviour
{
	public DestinySealMagicItem[] itemList;

	private DestinySealMagicConfig config;

	public DestinySealMagicConfig Config
	{
		get { return config; }
	}

	public bool IsRotating
	{
		get;
		private set;
	}

	public void Init()
	{
		// Every other method indexes items 0 to 2 without checking, so this size check guards all
		// of them.
		if (itemList.Length != 3)
		{
			Debug.LogError("itemlist wrong size");
			return;
		}

		config = gameObject.GetComponent<DestinySealMagicConfig>();

		for (int i = 0; i < 3; i++)
		{
			DestinySealMagicItem item = itemList[i];
			item.Init(config);
		}
	}

	public void Dispose()
	{ }

	public void InstantStartRotating()
	{
		for (int i = 0; i < 3; i++)
		{
			DestinySealMagicItem item = itemList[i];
			item.InstantStart();
		}
	}

	public void InstantEndRotating(long step, int sameCardNum)
	{
		string sameCard;
		string[] imageList = GenerateResult(sameCardNum, out sameCard);

		for (int i = 0; i < 3; i++)
		{
			DestinySealMagicItem item = itemList[i];
			string card = imageList[i];
			// A card is flagged as a match only when it equals the repeated image, and sameCard is
			// null when nothing repeats.
			item.InstantEnd(card, card == sameCard);
			item.ShowEndEffect();
		}

		if (sameCardNum > 1)
		{
			AudioManager.Instance.PlaySound("sfx_city_jackpot_win_special", false);
		}
	}

	public void StartRotating(long step)
	{
		IsRotating = true;
		for (int i = 0; i < 3; i++)
		{
			DestinySealMagicItem item = itemList[i];
			item.StartRotating();
		}
	}

	public void StopRotating(int sameCardNum, Action callbackCompelte)
	{
		StartCoroutine(StopRotatingCor(sameCardNum, callbackCompelte));
	}

	public void Reset()
	{
		for (int i = 0; i < 3; i++)
		{
			DestinySealMagicItem item = itemList[i];
			item.Reset();
		}
	}

	private System.Collections.IEnumerator StopRotatingCor(int sameCardNum, Action callbackCompelte)
	{
		string sameCard;
		string[] imageList = GenerateResult(sameCardNum, out sameCard);

		for (int i = 0; i < 3; ++i)
		{
			// The wait comes before each card, so even the first card keeps spinning for one
			// StopWaitPeriod.
			yield return new WaitForSeconds(config.StopWaitPeriod);
			DestinySealMagicItem item = itemList[i];
			string card = imageList[i];

			// Only the third card carries the completion callback, so the end effects and
			// IsRotating depend on that card stopping.
			if (i == itemList.Length - 1)
			{
				item.StopRotating(card, card == sameCard, () =>
				{
					IsRotating = false;
					for (int j = 0; j < 3; ++j)
					{
						itemList[j].ShowEndEffect();
					}

					if (callbackCompelte != null)
						callbackCompelte();
				});
			}
			else
			{
				item.StopRotating(card, card == sameCard, null);
			}
		}

		// This sound plays as soon as all three results are handed out, before the cards finish
		// spinning.
		if (sameCardNum > 1)
		{
			AudioManager.Instance.PlaySound("sfx_city_jackpot_win_special", false);
		}
	}

	private string[] GenerateResult(int sameCardNum, out string sameCard)
	{
		// This is the number of distinct cards needed. For example, sameCardNum 0 or 1 gives 3 - 1
		// + 1 = 3, 2 gives 2, and 3 gives 1, which always leaves room for the copies added below.
		int normalNum = 3 - Math.Max(sameCardNum, 1) + 1;
		int maxNum = DestinySealManager.Instance.GetCurrentCardNum();

		List<int> indexList = new List<int>();
		for (int i = 0; i < normalNum; ++i)
		{
			int cardIndex = UnityEngine.Random.Range(0, maxNum);
			// A duplicate index undoes the step with i--, so the loop keeps drawing until it has
			// normalNum distinct indexes.
			if (!indexList.Contains(cardIndex))
				indexList.Add(cardIndex);
			else
				i--;
		}

		int sameNum = -1;
		if (sameCardNum > 1)
		{
			// Copies of indexList[0] fill the rest up to three, then random swaps mix the positions.
			for (int i = 0; i < sameCardNum - 1; ++i)
			{
				sameNum = indexList[0];
				indexList.Add(sameNum);
			}

			// Performs as many random pair swaps as the list has entries, so the repeated card can
			// land in any slot. Example: [4,1] plus one copy gives [4,1,4], which may end as
			// [1,4,4].
			for (int i = 0; i < indexList.Count; ++i)
			{
				int a = UnityEngine.Random.Range(0, indexList.Count);
				int b = UnityEngine.Random.Range(0, indexList.Count);
				int temp = indexList[a];
				indexList[a] = indexList[b];
				indexList[b] = temp;
			}
		}

		string[] imageList = new string[3];
		for (int i = 0; i < 3; ++i)
		{
			int index = indexList[i];
			imageList[i] = config.CardImageList[index];
		}

		// Stays null when sameCardNum is 1 or less, because sameNum is then still -1.
		sameCard = null;
		if (sameNum != -1)
		{
			sameCard = config.CardImageList[sameNum];
		}

		return imageList;
	}
}
