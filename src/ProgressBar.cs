/*
 * Fills a bar by scaling its X axis to progress clamped to 0..1. For example, 1.4 draws a full bar
 * while the getter still returns 1.4.
 */
using UnityEngine;
using System;

public class ProgressBar : MonoBehaviour
{
	[Serializable]
	protected class Panel
	{
		public GameObject progressBar;
	}

	[SerializeField]
	private Panel panel;

	float _progress = 0F;

	public float progress {
		get { return _progress; } 
		set { 
			_progress = value; 
			panel.progressBar.transform.localScale = new Vector3 (Mathf.Clamp01 (_progress), 1, 1);
		}
	}
}
