// Replacement for the NGUI widget library: UIViewport, on a camera: restricts the camera's screen
// area to the rectangle between two UI transforms, as seen by the source (UI) camera.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;

	/// <summary>Orthographic size of the camera when the area fills the screen height.</summary>
	public float fullSize = 1f;

	Camera mCam;

	void Start()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate()
	{
		if (topLeft == null || bottomRight == null || sourceCamera == null) return;
		if (mCam == null) mCam = GetComponent<Camera>();
		if (mCam == null || Screen.width <= 0 || Screen.height <= 0) return;
		Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
		Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
		Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
			(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
		float size = fullSize * rect.height;
		if (rect != mCam.rect) mCam.rect = rect;
		if (mCam.orthographicSize != size) mCam.orthographicSize = size;
	}
}
