using UnityEngine;

/// <summary>
/// Selection highlight on a map tile.
/// </summary>
public class PVPTileSelector : MonoBehaviour
{
	public Animator			m_Animator;

	// Use this for initialization
	void Start ()
	{
		// Stopping and then starting playback resets the animator when the selector first appears.
		m_Animator.StopPlayback();
		m_Animator.StartPlayback();
	}
}
