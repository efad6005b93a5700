/*
 * Shows one text toast with an optional button. Show fills the labels and starts a coroutine that
 * widens and fades in the background, fades in the label, waits, fades the background out, then
 * deactivates the toast and runs the close callback. Hide and the button cut this short through
 * the same cleanup. Setting Enabled to false hides the toast and makes later Show calls return
 * early.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// 
/// A simple toast that pops out, sleeps for the specified time,
/// the pops out when there is a Toast to show.
/// 
/// </summary>
public class Toast : MonoBehaviour
{
	public UISprite background;
	public UILabel label;
	public UILabel buttonLabel;
	public int _backgroundWidth = 2730;

	private bool _enabled = true;
	public bool Enabled
	{
		get
		{
			return _enabled;
		}

		set
		{
			_enabled = value;
			if (!_enabled)
			{
				Hide();
			}
		}
	}

	private Action _onClose;
	private Action _onButtonPressed;
	private IEnumerator _CR;

	public void Show (string toastText, Action onClose = null, float secondsToShow = 4, bool onlyOne = true)
	{
		Show(toastText, onClose, string.Empty, null, secondsToShow, onlyOne);
	}

	public void Show(string toastText, Action onClose, string buttonText, Action onButtonPressed, float secondsToShow = 4, bool onlyOne=true)
	{
		if (!_enabled)
			return;
		// With onlyOne, a call made while the background is still active returns without changing
		// the current toast, so the new text is dropped.
		if (onlyOne && background.gameObject.activeSelf)
			return;
		
		_onClose = onClose;
		_onButtonPressed = onButtonPressed;
		label.text = toastText;
		buttonLabel.text= buttonText;
		label.alpha = 0;
		gameObject.SetActive (true);
		// Any earlier animation is stopped so that only one coroutine drives the fades.
		if (_CR != null)
			StopCoroutine (_CR);
		_CR = null;
		StartCoroutine(_CR = AnimateIn(secondsToShow));
	}

	public void Hide ()
	{
		background.gameObject.SetActive(false);
		gameObject.SetActive (false);
		if (_CR != null)
			StopCoroutine (_CR);
		_CR = null;
		// The callback is cleared before it runs, so a Hide that onClose itself triggers finds
		// nothing left to call.
		Action onClose = _onClose;
		_onClose = null;
		if (onClose != null)
			onClose();
	}

	public void OnButtonPressed ()
	{
		if (_onButtonPressed != null)
			_onButtonPressed();
		Hide ();
	}

	private IEnumerator AnimateIn(float secondsToShow)
	{
		background.gameObject.SetActive (true);
		// Stepping by three times deltaTime makes each fade last about a third of a second.
		for (float t = 0; t < 1; t += Time.deltaTime * 3)
		{
			background.alpha = Mathf.Lerp(0, 1, t);
			background.width = (int)Mathf.Lerp(0, _backgroundWidth, t);
			yield return null;
		}

		background.alpha = 1;
		background.width = _backgroundWidth;

		for (float t = 0; t < 1; t += Time.deltaTime * 3)
		{
			label.alpha = Mathf.Lerp(0, 1, t);
			yield return null;
		}
		
		background.alpha = 1;
		label.alpha = 1;
		// A zero duration waits float.MaxValue seconds, so the toast stays up until Hide or the
		// button closes it.
		yield return new WaitForSeconds(secondsToShow == 0 ? float.MaxValue : secondsToShow);
		
		for (float t = 0; t < 1; t += Time.deltaTime * 3)
		{
			background.alpha = Mathf.Lerp(1, 0, t);
			yield return null;
		}

		background.gameObject.SetActive (false);
		gameObject.SetActive (false);
		_CR = null;
		Action onClose = _onClose;
		_onClose = null;
		if (onClose != null)
			onClose ();		
	}
}

public class LevelUpPara
{
	public string titleId;
}
