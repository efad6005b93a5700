/*
 * Forwards an animation event on this object to the shared attack-show manager's ShowExploreFx.
 */
using UnityEngine;

public class ExpAnimationEventCallback : MonoBehaviour {

	public void ShowExploreFx()
	{
		MerlinTowerAttachShowManager.Instance.ShowExploreFx();
	}
}
