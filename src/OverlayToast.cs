/*
 * Shows queued text toasts one at a time. Show enqueues an item, and Update starts AnimateIn for
 * the next item when no toast is running and the game is not in loading mode. AnimateIn fades and
 * widens the background, fades the text in, waits the item's duration, fades out and calls
 * onclose. m_Coroutine and m_Item mark the toast on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayToast : MonoBehaviour
{
	class ToastItem
	{
		public string content;
		public float duration;
		public Action onclose;
	}

	public UISprite m_Background;
	public UILabel m_Content;
	public int m_BackgroundWidth = 2730;

	Queue<ToastItem> m_Queue = new Queue<ToastItem> ();
	IEnumerator m_Coroutine;
	ToastItem m_Item;

	void Start ()
	{
		m_Background.gameObject.SetActive (false);
	}

	//clear:立刻清除其他显示队列
	public void Show (string content, Action onclose = null, float duration = 3.0f, bool clear = false)
	{
		// Drops queued items and stops the running toast, whose onclose still fires here. The new
		// item waits for the next Update.
		if (clear) 
		{
			m_Queue.Clear ();
			if (m_Coroutine != null) 
			{
				StopCoroutine (m_Coroutine);
				m_Coroutine = null;
			}
			if(m_Item != null && m_Item.onclose != null)
				m_Item.onclose ();
			m_Item = null;
		}
		var item = new ToastItem ();
		item.content = content;
		item.duration = duration;
		item.onclose = onclose;
		m_Queue.Enqueue (item);
	}

	void Update ()
	{
		if (m_Coroutine == null && m_Queue.Count > 0 && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.LoadingMode) {
			m_Item = m_Queue.Dequeue ();
			StartCoroutine (m_Coroutine = AnimateIn ());
		}
	}

	IEnumerator AnimateIn ()
	{
		m_Background.gameObject.SetActive (true);
		m_Content.text = m_Item.content;
		m_Content.alpha = 0f;
		// Each fade lasts about a third of a second, since t grows by three times the frame time
		// per frame.
		for (float t = 0f; t < 1f; t += Time.deltaTime * 3.0f) {
			m_Background.alpha = Mathf.Lerp (0, 1f, t);
			m_Background.width = (int)Mathf.Lerp (0, m_BackgroundWidth, t);
			yield return null;
		}
		m_Background.alpha = 1f;
		m_Background.width = m_BackgroundWidth;
		for (float t = 0f; t < 1f; t += Time.deltaTime * 3.0f) {
			m_Content.alpha = Mathf.Lerp (0, 1f, t);
			yield return null;
		}
		m_Background.alpha = 1f;
		m_Content.alpha = 1f;
		yield return new WaitForSeconds (m_Item.duration);

		for (float t = 0f; t < 1f; t += Time.deltaTime * 3f) {
			m_Background.alpha = Mathf.Lerp (1f, 0, t);
			yield return null;
		}

		m_Background.gameObject.SetActive (false);
		if(m_Item.onclose != null)
			m_Item.onclose ();
		m_Item = null;
		m_Coroutine = null;
	}
}
