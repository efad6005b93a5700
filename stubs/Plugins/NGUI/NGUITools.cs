// Replacement for the NGUI widget library: NGUITools, helpers to add children and widgets, switch
// objects on and off, set layers and pick random numbers.
using UnityEngine;

public static class NGUITools
{
	/// <summary>Whether the object is active in the hierarchy.</summary>
	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>Whether the component is enabled and its object active in the hierarchy.</summary>
	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static void SetActive(GameObject go, bool state)
	{
		SetActive(go, state, true);
	}

	/// <summary>Activates or deactivates the object. Activating also switches on any inactive
	/// children when compatibilityMode is set, as the widget library has always done.</summary>
	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go == null) return;
		if (state)
		{
			go.SetActive(true);
			if (compatibilityMode) ActivateChildren(go.transform);
		}
		else go.SetActive(false);
	}

	static void ActivateChildren(Transform t)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf) return;
		}
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.gameObject.SetActive(true);
			ActivateChildren(child);
		}
	}

	/// <summary>A new empty object under parent, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>A clone of prefab placed under parent at its local origin, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		if (prefab == null) return AddChild(parent);
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>A new object under parent carrying a new T, named after the type.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	/// <summary>Returns the object's T, adding one if it has none.</summary>
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>A new widget of type T under go, drawn above the widgets already there.</summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth;
		return widget;
	}

	/// <summary>One more than the highest widget depth under go.</summary>
	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		if (go != null)
			foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
				depth = Mathf.Max(depth, w.depth);
		return depth + 1;
	}

	public static void AddWidgetCollider(GameObject go)
	{
		AddWidgetCollider(go, false);
	}

	/// <summary>Gives go a BoxCollider covering its widgets (with considerInactive, inactive ones too).</summary>
	public static void AddWidgetCollider(GameObject go, bool considerInactive)
	{
		if (go == null) return;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null)
		{
			box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
		}
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null)
		{
			Vector3[] c = w.localCorners;
			box.center = Vector3.Lerp(c[0], c[2], 0.5f);
			box.size = new Vector3(w.width, w.height, 0f);
		}
		else
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform, considerInactive);
			box.center = b.center;
			box.size = new Vector3(b.size.x, b.size.y, 0f);
		}
	}

	/// <summary>Puts go and everything under it on the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		if (go == null) return;
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
	}

	/// <summary>Detaches and destroys the object (at the end of the frame).</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.SetParent(null, false);
		Object.Destroy(obj);
	}

	/// <summary>Marks the widgets under go as changed so they are redrawn.</summary>
	public static void SetDirty(Object obj)
	{
		GameObject go = obj as GameObject;
		if (go == null)
		{
			Component c = obj as Component;
			if (c != null) go = c.gameObject;
		}
		if (go == null) return;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) w.MarkAsChanged();
	}

	/// <summary>A random whole number from min to max, both included.</summary>
	public static int RandomRange(int min, int max)
	{
		if (min == max) return min;
		return Random.Range(min, max + 1);
	}

	/// <summary>The colour as six hex digits (RRGGBB), as label encoding reads it.</summary>
	public static string EncodeColor(Color c)
	{
		return NGUIText.EncodeColor(c);
	}

	/// <summary>Where the camera's view meets the plane at the distance: bottom-left, top-left,
	/// top-right, bottom-right, in world space.</summary>
	public static Vector3[] GetWorldCorners(Camera cam, float depth)
	{
		return new Vector3[]
		{
			cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth)),
			cam.ViewportToWorldPoint(new Vector3(0f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 0f, depth)),
		};
	}
}
