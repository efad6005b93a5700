/*
 * Pans and zooms an orthographic camera over the world z = 0 plane from drag and pinch gestures,
 * or makes it follow an object. The gesture handlers write the camera position and a target zoom.
 * LateUpdate then eases orthographicSize toward that target, advances inertia or focus movement,
 * and clamps the camera to the boundary. Input is turned on and off by subscribing and
 * unsubscribing the recognizers, with LockInput and ChatFocus combined. OnEnable unlocks gestures
 * and measures the drag unit together, so _moveUnit and _originZoom are set before any drag update
 * reads them. A stack of saved smoothing factors lets callers override easing temporarily.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class CityCamera : MonoBehaviour
{
	public delegate void OnDragStart();
	/// <summary>
	/// Raised from CameraOnDrag when a drag gesture enters its Started phase.
	/// </summary>
	public event OnDragStart onDragStart;
	/// <summary>
	/// Receives the camera's XY movement since the previous UpdateMove, once per frame.
	/// </summary>
	public System.Action<UnityEngine.Vector2> onCityCameraMove;
	
	/// <summary>
	/// Records the last gesture kind. UpdateMove advances inertia and focus only after Drag, and
	/// AdjustPinchPos anchors the pinch point only after Pinch.
	/// </summary>
	public enum Action
	{
		None,
		Drag,
		Pinch,
		
		_Count
	}
	
	// s prefix - screen space
    // w prefix - world space
	
	[Tooltip("Which object you want to follow")]
	public GameObject followObject;
	[Tooltip("An offset for followObject")]
	public Vector3 followOffset = Vector3.zero;
	
    public float moveSpeed = 20.0f;
    /// <summary>
    /// Passed to Mathf.SmoothDamp as the maximum zoom speed. When it is zero or less, the pinch
    /// recognizer is never enabled or subscribed.
    /// </summary>
    public float zoomSpeed = 1.0f;
	
	/// <summary>
	/// Smooth time for the SmoothDamp applied during a drag. Zero or less turns drag smoothing off.
	/// </summary>
	[Tooltip("The smooth factor for drag, the bigger mean more smooth")]
	public float dragSmoothFactor = 0.05f;
	[Tooltip("The distance for smooth drag, the bigger mean longer")]
	public float dragSmoothDist = 100.0f;
	/// <summary>
	/// Smooth time for focus moves in UpdateMove. Zero or less snaps the camera straight to the
	/// target.
	/// </summary>
	[Tooltip("The smooth factor for drag ease(after your drag), the bigger mean more smooth")]
	public float dragSmoothEaseFactor = 0.3f;

	
	/// <summary>
	/// Smooth time for zoom easing in UpdateZoom. Zero or less sets the size directly.
	/// </summary>
	[Tooltip("The smooth factor for zoom, the bigger mean more smooth")]
	public float zoomSmoothFactor = 0.3f;
	/// <summary>
	/// Used in place of zoomSmoothFactor while the size is outside the min–max range and moving
	/// back toward it.
	/// </summary>
	[Tooltip("The bump factor for zoom, the bigger mean more smooth")]
	public float zoomBumpFactor = 0.6f;
	/// <summary>
	/// All zoom values here are orthographicSize values. Start clamps this one into the min–max
	/// range.
	/// </summary>
	[Tooltip("The start zoom distance")]
	public float zoomStartDis = 0.8f;
	[Tooltip("The minimum zoom distance")]
	public float zoomMinDis = 0.6f;
	[Tooltip("The maximum zoom distance")]
	public float zoomMaxDis = 1.3f;
	/// <summary>
	/// While pinching, the target zoom may overshoot the range by this amount. With 0.6–1.3 and
	/// 0.1, the target can reach 0.5–1.4, and UpdateZoom pulls it back after release.
	/// </summary>
	[Tooltip("The buffer of zoom in & zoom out")]
	public float zoomBufferDist = 0.1f;
	
	private Transform 	_cacheForm;
    private Camera    	_camera;
	/// <summary>
	/// Starts true. OnEnable unlocks input.
	/// </summary>
	private bool 		_lockInput 	= true;	
	private bool 		_draging 	= false;	
	private bool 		_rotating 	= false;
	private bool		_pinching	= false;
	/// <summary>
	/// Tracks whether the gesture handlers are currently subscribed, so LockGesture never adds or
	/// removes them twice.
	/// </summary>
	private bool 		_gestureEvent = false;	
	private bool 		_chatFocus = false;	

    /// <summary>
    /// The plane with normal Vector3.back through the origin, which is the z = 0 plane. Screen rays
    /// are cast onto it to get world points.
    /// </summary>
    private Plane           _xyPlane = default(Plane);
    private DragRecognizer  _fingerDrag;
	private PinchRecognizer _fingerPinch;
    private Action          _lastAction = Action.None;

    /// <summary>
    /// Velocity state that Mathf.SmoothDamp carries between frames for zoom.
    /// </summary>
    private float   _zoomVelocity   = 0.0f;
    private float   _targetZoom     = 0.0f;

    //------------------------------------
    // Camera transition section.
    //------------------------------------
    private Vector3 	_cameraVelocity 		= Vector3.zero;
    private Vector3 	_cameraPreviousDrag 	= Vector3.zero;
    /// <summary>
    /// Range of camera centre positions that keeps the whole view inside _boundary. It is rebuilt
    /// whenever the boundary or the zoom changes.
    /// </summary>
    private Rect 		_outerBound 			= new Rect();
    private Vector3 	_targetPosition 		= Vector3.zero;
	
    private bool 		_useBoundary 			= false;
    private Rect 		_boundary 				= new Rect();
    public float boundBuffer = 50.0f;
    /// <summary>
    /// _outerBound shrunk by boundBuffer on each side. When the camera is idle outside it,
    /// LateUpdate starts a focus move back inside.
    /// </summary>
    private Rect _innerBound 					= new Rect();

    private bool    _inInertiaMove  = false;
    private bool    _inFocusMove    = false;
    /// <summary>
    /// Assigns the value first. Setting true cancels focus movement without raising
    /// OnFocusTranslationChange. Setting false leaves focus untouched.
    /// </summary>
    private bool InInertiaMoving
    {
        get { return _inInertiaMove; }
        set
        {
            // Focus status will effected by this.
            if (_inInertiaMove = value)
            {
                _inFocusMove = false;
            }
        }
    }
    /// <summary>
    /// Raises OnFocusTranslationChange only on an actual change, before storing the value. Setting
    /// true cancels inertia.
    /// </summary>
    private bool InFocusMoving
    {
        get { return _inFocusMove; }
        set 
        {
            if (_inFocusMove != value && OnFocusTranslationChange != null)
            {
                OnFocusTranslationChange(value);
            }
            // Inertia status will effected by this.
            if (_inFocusMove = value)
            {
                _inInertiaMove = false;
            }
        }
    }

	public bool IsInputLocked()
	{
		return this._lockInput;
	}
	
	/// <summary>
	/// Gestures stay locked while either this flag or ChatFocus is set.
	/// </summary>
	public bool LockInput
	{
		set
		{
			this._lockInput = value;
            this.LockGesture(this._lockInput || this._chatFocus);
        }
    }
	
	public bool ChatFocus
	{
		set
		{
			this._chatFocus = value;
            this.LockGesture(this._lockInput || this._chatFocus);

		}
	}
	
    public float TargetZoom
    {
        get
        {
            return _targetZoom;
        }
        // Stored unclamped. UpdateZoom clamps it on the next frame unless a pinch is in progress.
        set
        {
            _targetZoom = value;
        }
    }

    public Vector3 TargetPosition
    {
        get
        {
            return _targetPosition;
        }
    }

    public bool UseBoundary
    {
        get
        {
            return _useBoundary;
        }
        set
        {
            _useBoundary = value;
        }
    }

    public Rect Boundary
    {
        get
        {
            return _boundary;
        }
        // The bounds are rebuilt with the current orthographicSize, so they follow later zoom
        // changes only through UpdateZoom.
        set
        {
            _boundary = value;
			RebuildCameraPositionBoundary();
        }
    }

    /// <summary>
    /// Keeps the camera's z and clamps to _outerBound when the boundary is on. A smooth move sets
    /// _lastAction to Drag so UpdateMove runs the focus branch, and it sets LockInput from the
    /// argument, where false actively unlocks. A non-smooth call clears focus and snaps
    /// immediately.
    /// </summary>
    public void SetTargetPosition(Vector3 inTarget, bool inSmoothTranslation, bool lockInput = true)
    {
        inTarget.z = transform.position.z;
        if (UseBoundary)
        {
            _targetPosition = Mathfx.ClampWithRect(inTarget, _outerBound);
        }
        else
        {
            _targetPosition = inTarget;
        }
        
        InFocusMoving = inSmoothTranslation;

        if (InFocusMoving)
        {
            LockInput = lockInput;
            _lastAction = Action.Drag;
        }
        else
        {
            _cacheForm.position = _targetPosition;
        }
    }

    public bool InAction()
    {
        return _draging || _rotating || _pinching;
    }

    /// <summary>
    /// Expects DragRecognizer, PinchRecognizer and Camera components on the same GameObject.
    /// </summary>
    private void Awake()
    {
        _cacheForm = transform;
        _fingerDrag = GetComponent<DragRecognizer>();
		_fingerPinch = GetComponent<PinchRecognizer>();
        _xyPlane = new Plane(Vector3.back, Vector3.zero);
		_camera = GetComponent<Camera>();
	}

    private void Start()
    {
        _targetZoom = Mathf.Clamp(zoomStartDis, zoomMinDis, zoomMaxDis);

		if (followObject != null)
		{
			_cacheForm.position = followObject.transform.position + followOffset;	
		}
    }

	/// <summary>
	/// Unlocking here subscribes the gesture handlers.
	/// </summary>
	private void OnEnable()
	{
        ClearTransition();
        _chatFocus = false;
        LockInput = false;
        MeasureUnit();
		_lastAction = Action.None;
    }

	/// <summary>
	/// Re-locking unsubscribes the gesture handlers and clears the drag and pinch flags.
	/// </summary>
	private void OnDisable()
	{
		_lastAction = Action.None;
		_chatFocus = false;
		LockInput = true;
	}
	
	private void LockGesture(bool inLock)
	{
		if (inLock)
		{
			if (_gestureEvent)
			{
				_fingerDrag.OnGesture -= CameraOnDrag;
				_fingerDrag.enabled = false;
				if (zoomSpeed > 0.0f)
				{
                    _fingerPinch.enabled = false;
					_fingerPinch.OnGesture -= CameraOnPinch;
				}
				_gestureEvent = false;

				_draging = false;
				_pinching = false;
			}
		}
		else
		{
			if (!_gestureEvent)
			{
				_fingerDrag.enabled = true;
				_fingerDrag.OnGesture += CameraOnDrag;
				if (zoomSpeed > 0.0f)
				{
                    _fingerPinch.enabled = true;
					_fingerPinch.OnGesture += CameraOnPinch;
				}
				_gestureEvent = true;
			}
		}
	}
	
	
	/// <summary>
	/// orthographicSize is half the view height in world units. Example: at 1920×1080 with size 5,
	/// half the width is 8.89. A boundary x-range of 0–200 then gives outer 8.89–191.11, and with
	/// boundBuffer 50 gives inner 58.89–141.11.
	/// </summary>
	private void RebuildCameraPositionBoundary()
	{
		float halfScreenWidth 	= Screen.width / (float)Screen.height * _camera.orthographicSize;
		_outerBound.xMin 		= _boundary.xMin + halfScreenWidth;
		_outerBound.xMax 		= _boundary.xMax - halfScreenWidth;
		
		float halfScreenHeight = _camera.orthographicSize;
		_outerBound.yMin 		= _boundary.yMin + halfScreenHeight;
		_outerBound.yMax 		= _boundary.yMax - halfScreenHeight;		

		_innerBound = _outerBound;
		_innerBound.xMin 	+= boundBuffer;
		_innerBound.xMax	-= boundBuffer;
		_innerBound.yMin	+= boundBuffer;
		_innerBound.yMax	-= boundBuffer;
	}
	
	public enum FocusMode
	{
		/// <summary>
		/// 将物体完全移入可视区域
		/// </summary>
		Edge,
		/// <summary>
		/// 将物体中心点移至屏幕中心
		/// </summary>
		Center
	}
	
	/// <summary>
	/// 将物体移入可视区域
	/// </summary>
	public void FocusTarget(Transform t, FocusMode m)
	{
		// The view rectangle is not vertically centred. It spans from 0.65 half-heights below the
		// camera to 0.95 above (height 1.6 half-heights).
		if (m == FocusMode.Edge)
		{
			Bounds widgetBound = NGUIMath.CalculateAbsoluteWidgetBounds(t);
            var targetRect = new Rect(widgetBound.min.x,widgetBound.min.y,widgetBound.size.x,widgetBound.size.y);

			float halfScreenWidth 	= Screen.width / (float)Screen.height * _camera.orthographicSize;
			float halfScreenHeight 	= _camera.orthographicSize;

			Rect viewRect = new Rect(transform.position.x - halfScreenWidth, 
			                       transform.position.y - halfScreenHeight * 0.65f, 
			                       halfScreenWidth * 2.0f, 
			                       halfScreenHeight * (1.0f + 0.6f));
			if (viewRect.Contains(targetRect.min) && viewRect.Contains(targetRect.max))
			{
				return;
			}
			
			// If the target overflows both sides of an axis, the max-side check runs last and
			// wins.
			Vector2 moveOffset = Vector2.zero;
			if (viewRect.xMin > targetRect.xMin)
			{
				moveOffset.x = targetRect.xMin - viewRect.xMin; 
			}
			
			if (viewRect.xMax < targetRect.xMax)
			{
				moveOffset.x = targetRect.xMax - viewRect.xMax;
			}
			
			if (viewRect.yMin > targetRect.yMin)
			{
				moveOffset.y = targetRect.yMin - viewRect.yMin; 
			}
			
			if (viewRect.yMax < targetRect.yMax)
			{
				moveOffset.y = targetRect.yMax - viewRect.yMax;
			}
			
			// z starts as 0 here, but SetTargetPosition replaces it with the camera's z.
			Vector3 pos = new Vector3(transform.position.x + moveOffset.x, transform.position.y + moveOffset.y);
			
			// Edge locks input until the move arrives. Center passes false, which unlocks input.
			SetTargetPosition(pos, true, true);
		}
		else if (m == FocusMode.Center)
		{
			SetTargetPosition(t.position, true, false);
		}
	}
	
	private bool IsInViewPort(Transform t)
	{
		return true;
	}

	/// <summary>
	/// Zoom runs first so the bounds UpdateMove clamps against match this frame's size. Afterwards,
	/// an idle camera outside _innerBound is sent smoothly to the nearest point inside it.
	/// </summary>
	private void LateUpdate()
    {
		UpdateZoom();
        UpdateMove();

        if (UseBoundary 
            && !_draging 
            && !_pinching
            && !this.InTransition            
            && !Mathfx.IsInRect(_cacheForm.position, _innerBound))
        {
            var clampPos = Mathfx.ClampWithRect(_cacheForm.position, _innerBound);
            SetTargetPosition(clampPos, true, false);
        }
    }

    public bool InTransition
    {
        get { return _inInertiaMove || _inFocusMove; }
    }
	
	/// <summary>
	/// Writes the fields directly, bypassing the setters, so OnFocusTranslationChange is not
	/// raised.
	/// </summary>
	public void ClearTransition()
	{
		_inFocusMove = _inInertiaMove = false;
	}

    /// <summary>
    /// Per-frame multiplier for inertia speed, not scaled by frame time. A speed of 1 falls below
    /// the 0.1 stop threshold after 15 frames (0.85^15 ≈ 0.087).
    /// </summary>
    public float smoothFactor = 0.85f;
    private Vector3 _curDragSpeed  = Vector3.zero;
    /// <summary>
    /// Running average updated at the end of each UpdateMove. It is used when a drag ends with
    /// almost no current speed.
    /// </summary>
    private Vector3 _lastDragSpeed = Vector3.zero;
    /// <summary>
    /// Camera position from the previous frame, used to compute the onCityCameraMove delta.
    /// </summary>
    private Vector3 _cachePos;

    private void UpdateMove()
    {
        // Copied after UpdateZoom, so it reflects this frame's zoom.
        var orgBound = _outerBound;

        // After a pinch, pending transitions do not advance until a focus move sets _lastAction
        // back to Drag.
        if (_lastAction == Action.Drag && InTransition)
        {
            if (_inInertiaMove)
            {
                Vector3 pos = _cacheForm.position;
                pos.x += _curDragSpeed.x;
                pos.y += _curDragSpeed.y;

                _curDragSpeed.x *= smoothFactor;
                _curDragSpeed.y *= smoothFactor;
                _cacheForm.position = pos;

                if (_curDragSpeed.sqrMagnitude < 0.01f)
                {
                    InInertiaMoving = false;
                }       
            }            
            else if (_inFocusMove)
            {
                if (dragSmoothEaseFactor > 0.0f)
                {
                    _cacheForm.position = Vector3.SmoothDamp(_cacheForm.position, _targetPosition,
                        ref _cameraVelocity, dragSmoothEaseFactor);                    
                }
                else
                {
                    _cacheForm.position = _targetPosition;
                }

                // Arrival means within about 0.316 units (squared 0.1). Arrival also unlocks
                // input.
                if ((_targetPosition - _cacheForm.position).sqrMagnitude < 0.1f)
                {
                    InFocusMoving = false;
                    LockInput = false;
                }
            }
        }
        else if (followObject != null)
        {
			_cacheForm.position = followObject.transform.position + followOffset;	
        }
        
        // Eases from last frame's smoothed position toward the raw position CameraOnDrag wrote, so
        // the camera trails the finger.
        if (_draging && dragSmoothFactor > 0.0f)
        {           
            _cacheForm.position = Vector3.SmoothDamp(_cameraPreviousDrag, _cacheForm.position,
                    ref _cameraVelocity, dragSmoothFactor);
            
            _cameraPreviousDrag = _cacheForm.position;         
        }

        if (_useBoundary)
        {
            Vector3 pos = _cacheForm.position;
            pos.x = Mathf.Clamp(pos.x, orgBound.xMin, orgBound.xMax);
            pos.y = Mathf.Clamp(pos.y, orgBound.yMin, orgBound.yMax);            
            _cacheForm.position = pos;
        }
		
		// Skipped whenever the cached position is exactly the origin, including the first frame.
		if( onCityCameraMove != null && Vector3.zero != _cachePos )
		{
			var deltaPos = _cacheForm.position - _cachePos;
			var pos = new Vector2(deltaPos.x,deltaPos.y);
			onCityCameraMove(pos);
		}
		_cachePos = _cacheForm.position;
		
        _lastDragSpeed = (_curDragSpeed + _lastDragSpeed) / 2;
    }

    /// <summary>
    /// Drags are ignored while pinching or while following an object.
    /// </summary>
    private void CameraOnDrag(DragGesture inGesture)
    {
		if ((_rotating) || (_pinching) || followObject)
			return;
		
		if (inGesture.Phase == ContinuousGesturePhase.Started)
		{
			_lastAction = Action.Drag;
            _draging = true;
            // Any inertia or focus move in progress is cancelled when a new drag begins.
            ClearTransition();
			_cameraPreviousDrag = _cacheForm.position;
			_lastDragSpeed = Vector3.zero;
			
			if (onDragStart != null)
			{
				onDragStart();
			}
		}
		else if (inGesture.Phase == ContinuousGesturePhase.Ended)
		{
            _draging = false;
            // Inertia starts if the last frame's speed exceeds about 0.0316 per frame. Otherwise
            // it uses the averaged speed if that exceeds about 0.316.
            if (_curDragSpeed.sqrMagnitude > 0.001f)
            {
                InInertiaMoving = true;                
            }
            else if (_lastDragSpeed.sqrMagnitude > 0.1f)
            {
                _curDragSpeed = _lastDragSpeed;
				InInertiaMoving = true;
            }
		}
        else if (inGesture.Phase == ContinuousGesturePhase.Updated)
        {
            var orgPos   = _cacheForm.position;
            // Pixels × world units per pixel from MeasureUnit (negated) × current size / size at
            // measurement. Example: unit −0.01, size doubled, 10 px gives −0.2 units.
            _curDragSpeed.x = inGesture.DeltaMove.x * _moveUnit.x * _camera.orthographicSize / _originZoom;
            _curDragSpeed.y = inGesture.DeltaMove.y * _moveUnit.y * _camera.orthographicSize / _originZoom;
                        
            orgPos.x += _curDragSpeed.x;
            orgPos.y += _curDragSpeed.y;
            
            _cacheForm.position = orgPos;

            if (_useBoundary)
            {
				var pos = _cacheForm.position;
                pos.x = Mathf.Clamp(pos.x, _outerBound.xMin, _outerBound.xMax);
                pos.y = Mathf.Clamp(pos.y, _outerBound.yMin, _outerBound.yMax);               
				_cacheForm.position = pos;
            }    
        }
    }
	
    private void UpdateZoom()
    {
		// While pinching, the target may sit in the buffer zone. Otherwise it is pulled back into
		// range.
		if (!_pinching)
		{
			_targetZoom = Mathf.Clamp(_targetZoom, zoomMinDis, zoomMaxDis);
		}
        if (_camera != null)
        {
            var orgZoom = _camera.orthographicSize;

            var factor = zoomSmoothFactor;
            if ((orgZoom > zoomMaxDis && orgZoom > _targetZoom) 
                || (orgZoom < zoomMinDis && orgZoom < _targetZoom))
            {
                factor = zoomBumpFactor;
            }

            if (factor > 0.0f)
            {
                _camera.orthographicSize = Mathf.SmoothDamp(orgZoom, _targetZoom,
                        ref _zoomVelocity, factor, zoomSpeed);
            }
            else
            {
                _camera.orthographicSize = _targetZoom;
            }
            
            // The bounds depend on size, so they are rebuilt. The pinch point is kept under the
            // fingers, and a pending focus target is re-clamped to the new bounds.
            if (!Mathf.Approximately(orgZoom, _camera.orthographicSize))
            {
                RebuildCameraPositionBoundary();
                AdjustPinchPos();

                // Due to the camera zoom changed, the target position should be clamped to the new boundary.
                if (InTransition && UseBoundary)
                {
                    this._targetPosition = Mathfx.ClampWithRect(this._targetPosition, this._outerBound);
                }
            }
			else if (!_pinching)
			{
				ClearPinchRecord();
			}
        }
    }

    private float   _originZoom = 0.0f;
    /// <summary>
    /// Delta is subtracted, so a positive delta lowers the size. Ended and Updated are honoured
    /// only after Started.
    /// </summary>
    private void CameraOnPinch(PinchGesture inGesture)
    {
        if (inGesture.Phase == ContinuousGesturePhase.Started)
        {
            _lastAction = Action.Pinch;
			RecordPinchPos(inGesture.Position);
			_pinching = true;
        }
		else if (_pinching && inGesture.Phase == ContinuousGesturePhase.Ended)
		{
			_pinching = false;
		}
        else if (_pinching && inGesture.Phase == ContinuousGesturePhase.Updated)
        {
			var zoomDelta = inGesture.Delta;
			_targetZoom = Mathf.Clamp(_targetZoom - zoomDelta, zoomMinDis - zoomBufferDist, zoomMaxDis + zoomBufferDist);
        }
    }
	
	// measure camera move unit relative to screen
    private Vector3 _moveUnit = Vector3.zero;
    /// <summary>
    /// Projects screen pixels (0,0) and (1,1) onto z = 0 to get world units per pixel, negated. If
    /// either raycast misses, _moveUnit keeps its previous value.
    /// </summary>
    private void MeasureUnit()
    {
        float v1, v2 = 0.0f;
        Camera camera = GetComponent<Camera>();
        Ray r1, r2;

        r1 = camera.ScreenPointToRay(new Vector2(0, 0));
        r2 = camera.ScreenPointToRay(new Vector2(1, 1));

        if (_xyPlane.Raycast(r1, out v1) && _xyPlane.Raycast(r2, out v2))
        {
            Vector3 w1 = r1.origin + r1.direction * v1;
            Vector3 w2 = r2.origin + r2.direction * v2;
            var wDelta = w2 - w1;

            _moveUnit.x = -wDelta.x;
            _moveUnit.y = -wDelta.y;
        }

        _originZoom = _camera.orthographicSize;
    }

    private Vector3 _pinchWPos = Vector3.zero;
    private Vector3 _pinchSPos = Vector3.zero;
    private bool    _hasRecord = false;

    /// <summary>
    /// Stores the screen point and the world point beneath it. A missed raycast leaves the previous
    /// world point.
    /// </summary>
    private void RecordPinchPos(Vector3 screenPos)
    {
        _pinchSPos = screenPos;

        Ray r1 = _camera.ScreenPointToRay(screenPos);
        float v1 = 0f;
        if (_xyPlane.Raycast(r1, out v1))
        {
            _pinchWPos = r1.origin + r1.direction * v1;
        }
        
        _hasRecord = true;
    }

    /// <summary>
    /// After a zoom change, the stored screen point maps to a new world point. Translating by the
    /// difference puts the originally pinched world point back under that screen point.
    /// </summary>
    private void AdjustPinchPos()
    {
        if (!_hasRecord || _lastAction != Action.Pinch) return;

        Ray r1 = _camera.ScreenPointToRay(_pinchSPos);
        float v1 = 0f;
        Vector3 wNow = Vector3.zero;
        if (_xyPlane.Raycast(r1, out v1))
        {
            wNow = r1.origin + r1.direction * v1;
        }

        var delta = _pinchWPos - wNow;
        _cacheForm.Translate(delta);
    }

    private void ClearPinchRecord()
    {
        if (!_hasRecord) return;

		_hasRecord = false;
    }

    /// <summary>
    /// Zooms toward a clamped target while anchoring screenpos, like a pinch. With _pinching false,
    /// UpdateZoom clamps normally and clears the anchor when the zoom settles.
    /// </summary>
    public void SimulatePinch(Vector3 screenpos, float zoomTarget)
    {
        _lastAction = Action.Pinch;
        RecordPinchPos(screenpos);
        _targetZoom = Mathf.Clamp(zoomTarget, zoomMinDis, zoomMaxDis);
        _pinching = false;
    }

    public class CameraArgs
    {
        public float zoomFactor;
        public float dragFactor;
    }

    #region StackControl
    private Stack<CameraArgs> _argStack = new Stack<CameraArgs>();

    /// <summary>
    /// Saves the current factors before applying the new ones. A null argument saves nothing.
    /// </summary>
    public void PushArg(CameraArgs arg)
    {
        if (arg == null) return;

        SaveArg();

        dragSmoothEaseFactor = arg.dragFactor;
        zoomSmoothFactor = arg.zoomFactor;
    }

    /// <summary>
    /// Restores and returns the most recently saved factors. Returns null when nothing is saved.
    /// </summary>
    public CameraArgs  PopArg()
    {
        if (_argStack.Count == 0) return null;

        var arg = _argStack.Pop();
        ApplyArg(arg);        
        return arg;
    }

    public void ApplyArg(CameraArgs arg)
    {
        if (arg == null) return;

		dragSmoothEaseFactor = arg.dragFactor;
		zoomSmoothFactor = arg.zoomFactor;
    }

    public void SaveArg()
    {
        CameraArgs arg = new CameraArgs();
		arg.dragFactor	= this.dragSmoothEaseFactor;
		arg.zoomFactor	= this.zoomSmoothFactor;
        _argStack.Push(arg);
    }

    /// <summary>
    /// Stack.ToArray returns items in pop order, so the last element is the oldest save. This
    /// restores the factors from before the first push, then empties the stack.
    /// </summary>
    public void RevertArgs()
    {
        if (_argStack.Count > 0)
        {
            var args = _argStack.ToArray();
            ApplyArg(args[args.Length - 1]);
        }
        ClearArgs();
    }

    public void ClearArgs()
    {
        _argStack.Clear();
    }
    #endregion

    /// <summary>
    /// Receives the new focus-move state whenever the InFocusMoving setter changes it.
    /// </summary>
    public event System.Action<bool> OnFocusTranslationChange;
}
