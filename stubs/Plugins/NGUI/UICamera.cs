// Replacement for the NGUI widget library: UICamera, the component on a UI camera through which the
// input reaches the widgets. Its statics hold the touch being handled (currentTouch, lastHit,
// selectedObject) and raise the global onClick/onPress/onDrag events; Press, Drag, Release and
// Click deliver a pointer's actions to an object as the input messages (OnPress, OnDragStart,
// OnDrag, OnDragEnd, OnClick) that buttons, listeners, toggles and scroll views answer.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	/// <summary>State of one pointer (a finger or a mouse button).</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		/// <summary>Object under the pointer.</summary>
		public GameObject current;
		/// <summary>Object the pointer went down on.</summary>
		public GameObject pressed;
		/// <summary>Object being dragged, once the pointer has moved while down.</summary>
		public GameObject dragged;
	}

	static readonly List<UICamera> list = new List<UICamera>();
	static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
	static readonly MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static UICamera mCurrent;

	public static VoidDelegate onClick;
	public static BoolDelegate onPress;
	public static VectorDelegate onDrag;

	/// <summary>The pointer being handled (the last one that acted).</summary>
	public static MouseOrTouch currentTouch;

	/// <summary>What the last pointer action hit.</summary>
	public static RaycastHit lastHit;

	/// <summary>Object last pressed or clicked.</summary>
	public static GameObject selectedObject;

	/// <summary>Object under the pointer.</summary>
	public static GameObject hoveredObject;

	/// <summary>The UI camera handling input: the one set while handling, else the first enabled one.</summary>
	public static UICamera current
	{
		get
		{
			if (mCurrent != null) return mCurrent;
			foreach (UICamera c in list)
				if (c != null && c.enabled && c.gameObject.activeInHierarchy) return c;
			return null;
		}
		set { mCurrent = value; }
	}

	Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	void Awake()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDestroy()
	{
		list.Remove(this);
		if (mCurrent == this) mCurrent = null;
	}

	/// <summary>The state of finger id (created on first use).</summary>
	public static MouseOrTouch GetTouch(int id)
	{
		MouseOrTouch t;
		if (!mTouches.TryGetValue(id, out t))
		{
			t = new MouseOrTouch();
			mTouches[id] = t;
		}
		return t;
	}

	/// <summary>The state of mouse button 0-2, null for others.</summary>
	public static MouseOrTouch GetMouse(int button)
	{
		return button >= 0 && button < mMouse.Length ? mMouse[button] : null;
	}

	/// <summary>Whether a pointer is down on the object.</summary>
	public static bool IsPressed(GameObject go)
	{
		if (go == null) return false;
		foreach (MouseOrTouch t in mMouse)
			if (t.pressed == go) return true;
		foreach (MouseOrTouch t in mTouches.Values)
			if (t.pressed == go) return true;
		return false;
	}

	/// <summary>Sends the input message to the object (to every component that has it).</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static void Hit(GameObject go, Vector3 worldPoint)
	{
		RaycastHit hit = new RaycastHit();
		hit.point = worldPoint;
		lastHit = hit;
		if (currentTouch != null) currentTouch.current = go;
		hoveredObject = go;
	}

	/// <summary>Pointer goes down on the object: OnPress(true) and onPress.</summary>
	public static void Press(GameObject go)
	{
		Press(go, go != null ? go.transform.position : Vector3.zero, GetMouse(0));
	}

	public static void Press(GameObject go, Vector3 worldPoint, MouseOrTouch touch)
	{
		currentTouch = touch ?? GetMouse(0);
		Hit(go, worldPoint);
		currentTouch.pressed = go;
		currentTouch.dragged = null;
		currentTouch.delta = Vector2.zero;
		selectedObject = go;
		if (onPress != null) onPress(go, true);
		Notify(go, "OnPress", true);
	}

	/// <summary>The pointer that is down moves by delta: OnDragStart the first time, then OnDrag and onDrag.</summary>
	public static void Drag(Vector2 delta)
	{
		MouseOrTouch touch = currentTouch ?? GetMouse(0);
		currentTouch = touch;
		GameObject go = touch.pressed;
		if (go == null) return;
		touch.pos += delta;
		touch.delta = delta;
		if (touch.dragged == null)
		{
			touch.dragged = go;
			Notify(go, "OnDragStart", null);
		}
		if (onDrag != null) onDrag(go, delta);
		Notify(go, "OnDrag", delta);
	}

	/// <summary>The pointer that is down goes up: OnPress(false) and onPress, then OnDragEnd after a
	/// drag, or OnClick and onClick when it did not move.</summary>
	public static void Release()
	{
		MouseOrTouch touch = currentTouch ?? GetMouse(0);
		currentTouch = touch;
		GameObject go = touch.pressed;
		if (go == null) return;
		bool wasDragged = touch.dragged != null;
		if (onPress != null) onPress(go, false);
		Notify(go, "OnPress", false);
		if (wasDragged)
		{
			Notify(go, "OnDragEnd", null);
		}
		else
		{
			if (onClick != null) onClick(go);
			Notify(go, "OnClick", null);
		}
		touch.pressed = null;
		touch.dragged = null;
	}

	/// <summary>A tap on the object: press and release at its position.</summary>
	public static void Click(GameObject go)
	{
		Click(go, go != null ? go.transform.position : Vector3.zero);
	}

	/// <summary>A tap on the object at the world point (what lastHit.point reports).</summary>
	public static void Click(GameObject go, Vector3 worldPoint)
	{
		Press(go, worldPoint, GetMouse(0));
		Release();
	}
}
