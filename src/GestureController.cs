/*
 * Turns touch input into pan, tap and pinch events, which other objects receive through public
 * callback fields. A lazily created singleton survives scene loads, and Update does nothing until
 * SetTouchPlane supplies a tracker. Update checks once, with a cached result, whether a
 * CitadelSystem exists: if so it uses the raycast-based city-map mode, otherwise the screen-space
 * mode, and ResetLevelCheck forces the check to run again. One-finger and two-finger gestures
 * exclude each other through the _LMB and _ScaleLMB flags. Ending a one-finger touch that lasted
 * under half a second sets the clicked flag, which stays set until ResetClick or the next press.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class GestureController : MonoBehaviour 
{
    /// <summary>
    /// True during a one-finger gesture. If a second finger arrives, the release branch ends the
    /// gesture, and a pinch can start only on the following frame.
    /// </summary>
    private bool _LMB = false;
    private bool _ScaleLMB = false;
    /// <summary>
    /// Seconds the single finger has stayed down; on release this is compared with 0.5 to decide
    /// whether the touch was a tap.
    /// </summary>
    private float _LMBTimer = 0.0f;
    private bool _clicked = false;

    /// <summary>
    /// Squared distance between the two touches on the previous pinch frame, so pinch deltas are
    /// differences of squared pixel distances.
    /// </summary>
    private float _mouseScaleVector = 0.0f;
    private Vector3 _mouseStartPos = new Vector3(0,0,0);
    private float _currentScale = 1;
    private float _oldScale = 1;

    private float _fixScale = 1;
    /// <summary>
    /// -1 means not checked yet; 1 selects CityMapUpdate and 0 selects the screen-space branch.
    /// </summary>
    private int  _LevelCheck = -1;
    /// <summary>
    /// Makes onMotionFinished fire once per ended city-map gesture and is cleared on each press. It
    /// starts false, so the first idle frame also fires the callback once.
    /// </summary>
    private bool _finishedPan = false;

    private GameObject _tracker;
    private Camera _touchCam;
    
    /// <summary>
    /// HandleGesture consults these handlers in registration order.
    /// </summary>
    List<IGestureHandler> gestureHandlers = new List<IGestureHandler>();

    public Action onFirstPress;
    /// <summary>
    /// The first argument is a movement offset and the second a position; their meaning differs
    /// between the two modes (see Update and CityMapUpdate).
    /// </summary>
    public Action<Vector2, Vector2> onMotion;
    public Action onMotionFinished; 
    public Action<float> onPinchDelta;
    public Action<float> onPinchAbsolute;
    private static GestureController _singleton = null;
    /// <summary>
    /// The first access creates a GameObject that carries the controller and marks it
    /// DontDestroyOnLoad, so later accesses return the same instance across scenes.
    /// </summary>
    public static GestureController inst 
    {
        get
        {
            if (_singleton == null)
            {
                var go = new GameObject();
                _singleton = go.AddComponent<GestureController>();
                go.name = "GestureController";
                DontDestroyOnLoad(go);
            }
            return _singleton;
        }
    }
    public static void Create()
    {
        // Reading inst is enough to force creation.
        GestureController unused = inst;
    }

    void Start()
    {

    }
    public void ResetClick()
    {
        _clicked = false;
    }
    public void ResetLevelCheck()
    {
        _LevelCheck = -1;
    }
    /// <summary>
    /// Update stays idle while tracker is null; touchCam is only used by the city-map mode to
    /// raycast.
    /// </summary>
    public void SetTouchPlane(GameObject tracker, Camera touchCam)
    {
        _tracker = tracker;
        _touchCam = touchCam;
    }
    /// <summary>
    /// Reads the live touch count rather than the _LMB flag.
    /// </summary>
    public bool IsLMB()
    {
        return Input.touchCount == 1;
    }

    public Vector3 GetMouseStartPos()
    {
        return _mouseStartPos;
    }
    public bool WasClicked()
    {
        return _clicked;
    }
    public void ResetLMBTimer()
    {
        _LMBTimer = 0;
    }
    public void SetLMBTimer(float value)
    {
        _LMBTimer = value;
    }

    /// <summary>
    /// Turns the finger into the world point hit by a ray from _touchCam. It then moves
    /// _mouseStartPos to that point each frame, so onMotion receives the world x/y change since the
    /// last frame together with the current hit point.
    /// </summary>
    private void CityMapUpdate()
    {
        if (Input.touchCount == 1 && !_ScaleLMB)
        {
            Ray ray = _touchCam.ScreenPointToRay(Input.GetTouch(0).position);
            RaycastHit hit;
            // If the ray hits nothing, the point falls back to (1,1). For example, a previous hit
            // at (5,3) followed by a miss reports a motion of (-4,-2).
            Vector2 defPos = Vector2.one;
            if (Physics.Raycast(ray, out hit))
            {
                defPos = new Vector2(hit.point.x, hit.point.y);
            }
            if (!_LMB)
            {
                _LMB = true;
                _mouseStartPos.x = defPos.x;
                _mouseStartPos.y = defPos.y;
                if (onFirstPress != null)
                {
                    onFirstPress();
                }
                _LMBTimer = 0;
                _clicked = false;
                _finishedPan = false;
            }

            if(onMotion != null)
            {
                // On the press frame the offset is zero, because the start was just set to the
                // same point.
                onMotion(new Vector2(defPos.x - _mouseStartPos.x, defPos.y - _mouseStartPos.y), defPos);
            }

            _mouseStartPos.x = defPos.x;
            _mouseStartPos.y = defPos.y;
            _LMBTimer += Time.deltaTime;
        }
        else if (Input.touchCount == 2 && !_LMB)
        {
            if (!_ScaleLMB)
            {
                _ScaleLMB = true;
                _mouseScaleVector = (Input.GetTouch(1).position - Input.GetTouch(0).position).sqrMagnitude;
                _oldScale = _currentScale;
            }
            float current = (Input.GetTouch(1).position - Input.GetTouch(0).position).sqrMagnitude;
            // The change is scaled by 1/1000 and negated. Fingers going from 100 to 110 px apart
            // change the value from 10000 to 12100, giving -2.1, so spreading the fingers is
            // negative in this mode.
            float delta = -(current - _mouseScaleVector) / 1000.0f;
            if(onPinchDelta != null)
                onPinchDelta(delta);
            _mouseScaleVector = current;
        }
        else
        {
            if (!_finishedPan)
            {
                if(onMotionFinished != null)
                    onMotionFinished();
                _finishedPan = true;
            }
            // A one-finger touch held for less than 0.5 s counts as a tap.
            if (_LMB && _LMBTimer < 0.5f)
            {
                _clicked = true;
            }

            if (_ScaleLMB)
            {
                _currentScale = _fixScale;
            }

            _LMB = false;
            _ScaleLMB = false;
        }
    }

    void Update()
    {
        if (_tracker != null)
        {
            if (_LevelCheck < 0)
            {
                // FindClass runs only while the check is unset; the result is cached until
                // ResetLevelCheck.
                _LevelCheck = Utils.FindClass<CitadelSystem>() != null ? 1 : 0;
            }

            if(_LevelCheck == 1)
            {
                CityMapUpdate();
                return;
            }

            if (Input.touchCount == 1 && !_ScaleLMB)
            {
                if (!_LMB)
                {
                    _LMB = true;
                    _mouseStartPos = Input.GetTouch(0).position;
                    if(onFirstPress != null)
                    {
                        onFirstPress();
                    }
                    _LMBTimer = 0;
                    _clicked = false;
                }
                if (onMotion != null)
                {
                    // The start is never advanced in this mode, so the first argument is the total
                    // screen offset since the finger went down, and the second argument is that
                    // starting point.
                    onMotion(new Vector2(Input.GetTouch(0).position.x - _mouseStartPos.x,
                                         Input.GetTouch(0).position.y - _mouseStartPos.y), _mouseStartPos);
                }


                _LMBTimer += Time.deltaTime;
            }
            else if (Input.touchCount == 2 && !_LMB)
            {
                if (!_ScaleLMB)
                {
                    _ScaleLMB = true;
                    _mouseScaleVector = (Input.GetTouch(1).position - Input.GetTouch(0).position).sqrMagnitude;
                    _oldScale = _currentScale;
                }
                float current = (Input.GetTouch(1).position - Input.GetTouch(0).position).sqrMagnitude;
                // Spreading the fingers is positive here: going from 100 to 110 px apart gives
                // (12100-10000)/100000 = 0.021.
                float delta = (current - _mouseScaleVector) / 100000.0f;
                if (onPinchDelta != null)
                    onPinchDelta(delta);
                _mouseScaleVector = current;
            }
            else
            {
                if (_LMB && _LMBTimer < 0.5f)
                {
                    _clicked = true;
                }

                if (_ScaleLMB)
                {
                    _currentScale = _fixScale;
                }

                _LMB = false;
                _ScaleLMB = false;
            }
        }
    }

    /// <summary>
    /// Null handlers and handlers already in the list are ignored.
    /// </summary>
    public void RegisterGestureHandler(IGestureHandler handler)
    {
        if(handler != null && !gestureHandlers.Contains(handler))
        {
            gestureHandlers.Add(handler);
        }
    }

    /// <summary>
    /// Also drops every callback, so subscribers must register again afterwards.
    /// </summary>
    public void ClearAllGestureHandler()
    {
        gestureHandlers.Clear();
        onFirstPress = null;
        onMotion = null;
        onPinchDelta = null;
        onPinchAbsolute = null;
        onMotionFinished = null;
    }

    /// <summary>
    /// Offers the pan to each handler in order and stops at the first one that returns true. With
    /// no handlers, or none that accept, the result is false.
    /// </summary>
    public bool HandleGesture(Vector2 param1, Vector2 param2)
    {
        bool handled = false;

        foreach (var handler in gestureHandlers)
        {
            if (handler.HandlePan(param1, param2))
            {
                handled = true;
                break;
            }
        }

        return handled;
    }
}
