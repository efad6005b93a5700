/*
 * Highlight overlay for the current day: SetDay stores and writes the day number and makes the
 * overlay visible, and SetColor tints its number and content backgrounds.
 */
using UnityEngine;

public class TodayColumnRender : MonoBehaviour
{
	public UILabel date;
	public UISprite numBg;
	public UISprite contentBg;

	int day;

	public int Day 
	{
		get 
		{
			return day;
		}
	}

	public void Show()
	{
		gameObject.SetActive (true);
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}

	public void SetDay(int day)
	{
		this.day = day;
		date.text = day.ToString ();
		Show ();
	}

	public void SetColor(Color numColor,Color contentColor)
	{
		numBg.color = numColor;
		contentBg.color = contentColor;
	}
}
