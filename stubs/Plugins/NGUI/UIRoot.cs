// Replacement for the NGUI widget library: UIRoot, the top of the UI hierarchy, holding the
// design size the UI is laid out for.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	/// <summary>Design width and height of the UI, in UI units.</summary>
	public int manualWidth = 1920;
	public int manualHeight = 1080;

	/// <summary>Height of the screen in UI units.</summary>
	public int activeHeight
	{
		get { return manualHeight; }
	}

	/// <summary>Width of the screen in UI units, from the screen's aspect.</summary>
	public int activeWidth
	{
		get
		{
			if (Screen.height <= 0) return manualWidth;
			return Mathf.RoundToInt(manualHeight * (float)Screen.width / Screen.height);
		}
	}

	/// <summary>The root above t (or on it), null when there is none.</summary>
	public static UIRoot Find(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIRoot r = t.GetComponent<UIRoot>();
			if (r != null) return r;
		}
		return null;
	}
}
