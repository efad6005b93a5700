/*
 * Floating message placed at a given position; it drifts upward every frame and destroys itself
 * three seconds after SetContent.
 */
using UnityEngine;

public class UsedTips : MonoBehaviour
{
	public UILabel labelMsg;

	void Start () {
	
	}
	
	void Update () 
	{
		transform.Translate (Vector3.up * Time.deltaTime * 0.2f);
	}

	public void SetContent(string msg, Vector3 pos)
	{
		labelMsg.text = string.Format("You successfully used a {0}",msg);
		transform.position = pos;
		gameObject.SetActive (true);
		GameObject.Destroy (gameObject, 3.0f);

	}
}
