/*
 * Skip button handler: stores the seen flag, removes the first child under the 2D UI camera, where
 * the intro was placed, then ends the cinematic and removes itself.
 */
using UnityEngine;
using UI;

public class OpeningSkip : MonoBehaviour
{
	public void OnClick()
	{
        PlayerPrefsEx.SetInt(OpeningCinematicManager.ockey, 1);
        int canvasChildCount = UIManager.inst.ui2DCamera.transform.childCount;
        if (canvasChildCount > 0)
        {
            Transform t = UIManager.inst.ui2DCamera.transform.GetChild(0);
            t.parent = null;
			
            Destroy(t.gameObject);
        }
		
        OpeningCinematicManager.Instance.Terminate();
		Destroy(gameObject);
	}
}
