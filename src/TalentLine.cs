/*
 * Draws a line between two talent-tree grid cells, turning grid coordinates into local pixels at
 * 230 per column and 180 per row. It can also show an active overlay stretched along the line.
 */
using UnityEngine;

public class TalentLine : MonoBehaviour {
	public Transform line;
	public UISprite lineSprite;
	public Transform lineActive;
	public bool active;
	public void SetPosition(int startX,int startY,int endX,int endY,bool isActive = false){
		line.gameObject.SetActive(true);
		lineActive.gameObject.SetActive(false);
		var pos = new Vector3();
		// The position is the midpoint: a line from (0,0) to (1,0) is placed at x = 0.5×230+400 =
		// 515, y = -2×180 = -360.
		pos.x = 0.5f*(endX + startX)*230 + 400;
		pos.y = (0.5f*(endY + startY)-2)*180;
		pos.z = 0;
		var len = new Vector3();
		len.x = (endX - startX)*230;
		len.y = (endY - startY)*180;
		transform.localPosition = pos;
		transform.localRotation = Quaternion.Euler(0,0,Mathf.Atan2(len.y,len.x)*Mathf.Rad2Deg);
		var lengh = (int)len.magnitude;
		lineSprite.width = lengh;
		// The overlay's scale.y becomes the length and its x position half of it, so a 230-pixel
		// line puts the overlay at x 115.
		activeLinePosition.x = (activeLineScale.y = lengh) / 2;
		lineActive.gameObject.SetActive(isActive);
		if (isActive) {
			lineActive.localPosition = activeLinePosition;
			lineActive.localScale = activeLineScale;
		}
	}
	/// <summary>
	/// The overlay's x scale stays 50; y is replaced by the line length on each call.
	/// </summary>
	private Vector3 activeLineScale = new Vector3(50, 0, 0);
	private Vector3 activeLinePosition = Vector3.zero;
}
