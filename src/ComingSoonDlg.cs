/*
 * Close handler that deactivates this dialog's own game object.
 */
using UnityEngine;

public class ComingSoonDlg : MonoBehaviour {

	public void OnCloseBtnPressed(){
		this.gameObject.SetActive (false);
	}
}
