/*
 * Covers the scene with a cloud animation while pushing the city camera out, then removes the
 * cloud on request and restores the camera. CoverCloud caches the camera's smoothing factor and
 * max distance, zooms to ccTarZoom and wires the trigger's end handler to the caller's callback.
 * Update calls that handler itself if no end event arrives within _maxTime seconds. PokeCloud
 * fires the Exit trigger, starts ResetCameraState and wires the trigger's start handler to
 * OnCompleteHandler, which hides the object, writes back the cached camera values and runs the
 * poke callback. Both paths share the trigger's handlers, so CoverCloud, and PokeCloud when
 * GameEngine is available, clear both before setting their own.
 */
using UnityEngine;
using System;
using System.Collections;

public class CloudScreen : MonoBehaviour
{
    public GameObject showCloud;
    public Animator animator;
    //cache old cc camera state
    private float cacheCCZoom = 0;
    /// <summary>
    /// These hold the city camera's smoothing factor and max distance from before a cover, and
    /// OnCompleteHandler writes both back.
    /// </summary>
    private float cacheCCZoomSpeed = 0;
    private float cacheCCMaxZoom = 0;

    //cache old tc camera state
    private float cacheTCZoom = 0;
    private float cacheTCZoomSpeed = 0;
    private float cacheTCMaxZoom = 0;

    /// <summary>
    /// This is the city camera's zoom smoothing factor during a cover, and again after
    /// ResetCameraState's one-frame wait.
    /// </summary>
    public float duration = 1f;
    /// <summary>
    /// This is both the max distance and the target zoom set during a cover, and the target that
    /// ResetCameraState starts from.
    /// </summary>
    public float ccTarZoom = 2000;
    public float tcTarZoom = 20;

    public CloudAnimationTrigger trigger;
    /// <summary>
    /// This is true from CoverCloud until OnCompleteHandler runs.
    /// </summary>
    public bool HadCloud { get; private set; }

    /// <summary>
    /// cover in this scene
    /// </summary>
    public void CoverCloud(Action callBack)
    {
        AudioManager.Instance.PlaySound ("sfx_switch_city_kingdom", false);
        HadCloud = true;
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(showCloud, true);
        SetCameraState(duration);
        // Clearing both handlers drops any OnCompleteHandler that a pending PokeCloud left on
        // OnStartHandler.
        trigger.OnEndHandler = null;
        trigger.OnStartHandler = null;
        // When GameEngine is unavailable no end handler is set, so callBack never runs, not even
        // through Update's timeout.
        if (GameEngine.IsAvailable)
            trigger.OnEndHandler = () =>
            {
                _flag = false;
                trigger.OnEndHandler = null;
                if (callBack != null)
                    callBack();
            };
        //启动Poke的"安全线程",主要处理没有正确的收到Animation的触发的情况下,仍然能够继续执行动画之后的回调.
        _flag = true;
        _time = Time.time;
        animator.Play("CoverCloud");
    }
    private bool _flag = false;
    private float _time = 0;
    /// <summary>
    /// This is the number of seconds, measured with Time.time, after which Update runs the end
    /// handler itself.
    /// </summary>
    private float _maxTime = 5;
    /// <summary>
    /// This is the fallback for a missing end event. For example, a cover started at Time.time 10
    /// has, on the first frame past 15, _flag cleared, OnEndHandler run once and then nulled. If
    /// the real event comes first, the handler clears _flag itself, which stops this check.
    /// </summary>
    void Update()
    {
        if (!_flag)
            return;
        if (_flag && (Time.time - _time) > _maxTime)
        {
            _flag = false;
            if (trigger.OnEndHandler != null)
            {
                trigger.OnEndHandler();
                trigger.OnEndHandler = null;
            }
            _time = 0;
        }
    }

    void OnAimationStart()
    {
    }

    /// <summary>
    /// set camera state for cover
    /// </summary>
    /// <param name="time">Time.</param>
    private void SetCameraState(float time)
    {
        //cache origin state
        cacheCCZoom = UI.UIManager.inst.cityCamera.TargetZoom;
        cacheCCZoomSpeed = UI.UIManager.inst.cityCamera.zoomSmoothFactor;
        cacheCCMaxZoom = UI.UIManager.inst.cityCamera.zoomMaxDis;
        //set state
        UI.UIManager.inst.cityCamera.zoomMaxDis = ccTarZoom;
        UI.UIManager.inst.cityCamera.TargetZoom = ccTarZoom;
        // The smoothing factor takes time, which CoverCloud passes as duration.
        UI.UIManager.inst.cityCamera.zoomSmoothFactor = time;

    }

    
    /// <summary>
    /// PokeCloud sets this, and OnCompleteHandler runs it once and then clears it.
    /// </summary>
    private Action OnPokeCallBack;
    /// <summary>
    /// remove cover in this scene
    /// </summary>
    public void PokeCloud(Action callBack = null)
    {
        // On an inactive screen nothing happens and callBack never runs.
        if (!gameObject.activeSelf)
            return;

        animator.SetTrigger("Exit");
        StartCoroutine(ResetCameraState());
        // Without GameEngine the handlers stay as they are and callBack is dropped, so nothing
        // here hides the screen or resets HadCloud.
        if (GameEngine.IsAvailable)
        {
            trigger.OnEndHandler = null;
            trigger.OnStartHandler = null;
            if (GameEngine.IsAvailable)
            {
                // Completion is tied to the trigger's OnAnimationStart call for the exit, not to
                // OnAnimationEnd.
                trigger.OnStartHandler = OnCompleteHandler;
                OnPokeCallBack = callBack;
            }
        }
    }
    /// <summary>
    /// This sets the target to ccTarZoom with smoothing 0, waits to the end of the frame, then
    /// restores smoothing to duration and targets the camera's zoomStartDis.
    /// </summary>
    public IEnumerator ResetCameraState()
    {
        UI.UIManager.inst.cityCamera.zoomSmoothFactor = 0;
        UI.UIManager.inst.cityCamera.TargetZoom = ccTarZoom;
        yield return new WaitForEndOfFrame();
        UI.UIManager.inst.cityCamera.zoomSmoothFactor = duration;
        UI.UIManager.inst.cityCamera.TargetZoom = UI.UIManager.inst.cityCamera.zoomStartDis;
    }

    /// <summary>
    /// Only the smoothing factor and max distance are restored here, and the target zoom is left to
    /// ResetCameraState.
    /// </summary>
    private void OnCompleteHandler()
    {
        NGUITools.SetActive(gameObject, false);        
        // The review prompt is shown only when the game is in city mode.
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode)
        {
            AccountManager.Instance.ShowRecommendReview();
        }
        //resatore state
        UI.UIManager.inst.cityCamera.zoomSmoothFactor = cacheCCZoomSpeed;
        UI.UIManager.inst.cityCamera.zoomMaxDis = cacheCCMaxZoom;
        HadCloud = false;
        if (OnPokeCallBack != null)
        {
            OnPokeCallBack();
            OnPokeCallBack = null;
        }
    }
}
