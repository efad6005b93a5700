/*
 * Draws a sprite mesh as a bar whose width follows progress: SetProgress stores a clamped value
 * and marks it dirty, and the next Update applies the width once.
 */
using UnityEngine;

public class UISpriteMeshProgressBar : MonoBehaviour
{
	[SerializeField]
	protected UISpriteMesh m_spriteMesh;

	[SerializeField]
	protected int m_maxWidth = 100;

	[SerializeField]
	protected int m_minWidth = 20;

	protected float m_progress = 1f;

	protected bool m_dirty;

	public void SetProgress(float progress)
	{
		progress = Mathf.Clamp(progress, 0f, 1f);
		if (this.m_progress != progress)
		{
			this.m_progress = progress;
			this.m_dirty = true;
		}
	}

	private void Start()
	{
		this.m_dirty = true;
	}

	private void Update()
	{
		if (this.m_dirty)
		{
			this.m_dirty = false;
			if (this.m_spriteMesh)
			{
				// Width is progress times the maximum but never below the minimum; with the
				// defaults, 0.5 gives 50 and 0.1 gives 20.
				this.m_spriteMesh.width = Mathf.Max((int)(this.m_progress * m_maxWidth), this.m_minWidth);
			}
		}
	}
}
