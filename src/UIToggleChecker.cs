/*
 * Shows the check sprite while the toggle is on and the uncheck sprite while it is off, syncing
 * once at Start and on every change.
 */
using UnityEngine;

public class UIToggleChecker : MonoBehaviour {

	public UIToggle m_Toggle;
	public UISprite m_CheckSprite;
	public UISprite m_UncheckSprite;

	// Use this for initialization
	void Start () {
		EventDelegate.Add(m_Toggle.onChange, OnToggleChanged);
		OnToggleChanged();
	}

	void OnToggleChanged()
	{
		m_CheckSprite.gameObject.SetActive(m_Toggle.value);
		m_UncheckSprite.gameObject.SetActive(!m_Toggle.value);
	}
}
