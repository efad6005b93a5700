/*
 * A label that shows a spirit value and destroys its own game object when OnFinished is called.
 */
using UnityEngine;

public class SpiritDecrease : MonoBehaviour 
{
	[SerializeField] private UILabel m_SpiritValue;
	
	public string spirit {set{if(m_SpiritValue != null){m_SpiritValue.text = value;}}}

	public void OnFinished()
	{
		Destroy(gameObject);
	}
}
