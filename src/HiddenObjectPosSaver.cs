/*
 * Hides and restores HUD elements on request by sliding them vertically, fading their alpha, or
 * both. A single UIHideHelperManager keeps each UIHideHelper that registers in Awake and sends
 * ShowHudUI, HideHudUI, BackToOriginal and QuickHide on to each one. A plain UIHideHelper forwards
 * to its list of HideContext entries, each driving one other GameObject, while UIHideHelperEX
 * hides its own GameObject. Animated calls use NGUI TweenPosition and TweenAlpha over 0.2 seconds,
 * and the quick variants apply values at once. HiddenObjectPosSaver delays position capture for a
 * controlled object that is inactive until Unity runs its Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 对于没有激活状态的物件。无法执行UIHideHelper，是通过在Start中获得其初始位置
/// 修改其原来位置的方式来实现的,在未激活时请勿修改原来位置
/// </summary>
public class HiddenObjectPosSaver : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Unity runs Start once, the first time this component's object is active. The callback
    /// therefore fires when an object that was hidden while inactive first becomes active.
    /// </summary>
    private void Start()
    {
        if (startCallback != null)
            startCallback();
    }
    /// <summary>
    /// Set by HideContext so it can capture the original position once the object is live; when it
    /// is null, Start does nothing.
    /// </summary>
    public Action startCallback;
    public float moveY;
}
/// <summary>
/// Fades each SpriteRenderer under this object, inactive ones included, by rewriting only the alpha
/// channel; the RGB values are carried over unchanged.
/// </summary>
public class SpriteRenderColorTweener : MonoBehaviour
{
    private SpriteRenderer[] allRenders;

    public void Hide()
    {
        // Each frame, iTween calls SetAlpha by name on this GameObject with a value running
        // linearly from 1 to 0 over 0.2 seconds, which is how the private method gets reached.
        Hashtable param = iTween.Hash("from", 1f, "to", 0f,
                "time", 0.2f, "easetype", "Linear", "onupdate", "SetAlpha"  );
        iTween.ValueTo(gameObject, param );
    }

    private void SetAlpha( float alpha )
    {
        // Fetched again on every call, so renderers added after the fade started are still
        // covered; the true argument includes inactive children.
        allRenders = this.GetComponentsInChildren<SpriteRenderer>( true );

        for ( int i = 0; i < allRenders.Length; ++i )
        {
            Color color = new Color( allRenders[i].color.r, allRenders[i].color.g,
                allRenders[i].color.b, alpha );
            allRenders[i].color = color;
        }
    }

    public void Show()
    {
        Hashtable param = iTween.Hash("from", 0f, "to", 1f,
                "time", 0.2f, "easetype", "Linear", "onupdate", "SetAlpha"  );
        iTween.ValueTo(gameObject, param );
    }

    /// <summary>
    /// Instant counterpart of Show: sets full opacity with no tween.
    /// </summary>
    public void Back()
    {
        SetAlpha( 1f );
    }

    /// <summary>
    /// Instant counterpart of Hide: sets alpha straight to zero.
    /// </summary>
    public void QuickHide()
    {
        SetAlpha( 0f );
    }
}
/// <summary>
/// One controlled object in a UIHideHelper list, serializable so its mode, offset and target can be
/// set per entry; the private fields hold the captured originals and the hide state for that entry.
/// </summary>
[System.Serializable]
public class HideContext
{
    /// <summary>
    /// move offsets the position by moveY; alpha fades to zero and disables buttons, animators and
    /// meshes; all does both the offset and the fade without toggling those components.
    /// </summary>
    public HideMode hideMode = HideMode.move;
    /// <summary>
    /// Vertical offset added to the local y when hidden; for example, a y of 10 with a moveY of 200
    /// targets a y of 210.
    /// </summary>
    public float moveY;
    /// <summary>
    /// With spriteRender, SpriteRenderers are also faded through a SpriteRenderColorTweener that is
    /// added to the object on demand.
    /// </summary>
    public CtrlType ctrlType = CtrlType.gameObject;
    public GameObject ctrlGameObject;
    //alpha 值不归0
    private float originalAlpha = 1f;
    /// <summary>
    /// Set once the first hide captures the position; until then Show, QuickShow and QuickHide
    /// leave the position alone.
    /// </summary>
    private bool originalPosInited;
    private bool originalAlphaInited;
    private Vector3 originalPosition = Vector3.zero;
    /// <summary>
    /// Latest requested state. OnCtrlObjectStart reads it so that a delayed capture applies the
    /// offset only if no show happened in between.
    /// </summary>
    private bool hidden;
    /// <summary>
    /// Becomes true after the first Hide; Show, QuickShow and QuickHide return early without it.
    /// </summary>
    private bool hideOnce;

    /// <summary>
    /// Showing reactivates and plays each particle system. Hiding stops it, clears its existing
    /// particles and deactivates its GameObject.
    /// </summary>
    private void ShowParticleEffect(GameObject obj, bool show)
    {
        ParticleSystem[] allParticleSystems = obj.GetComponentsInChildren<ParticleSystem>( true );

        for (int i = 0; i < allParticleSystems.Length; ++i)
        {
            if (show)
            {
                allParticleSystems[i].gameObject.SetActive(true);
                allParticleSystems[i].Play();
            }
            else
            {
                allParticleSystems[i].Stop();
                allParticleSystems[i].Clear();
                allParticleSystems[i].gameObject.SetActive( false );
            }
        }
    }

    /// <summary>
    /// Toggles UIButton components under obj, inactive ones included, so faded controls stop
    /// responding while hidden.
    /// </summary>
    protected void EnableWidgets( GameObject obj, bool enable )
    {
        UIButton[] buttons = obj.GetComponentsInChildren<UIButton>( true );
        for ( int i = 0; i < buttons.Length; ++i )
        {
            buttons[i].enabled = enable;
        }
    }

    protected void EnableAnimator( GameObject obj, bool enable )
    {
        Animator[] animators = obj.GetComponentsInChildren<Animator>( true );
        for ( int i = 0; i < animators.Length; ++i )
        {
            animators[i].enabled = enable;
        }
    }

    /// <summary>
    /// Both MeshRenderer and SkinnedMeshRenderer are toggled, so plain and skinned meshes appear
    /// and disappear together.
    /// </summary>
    protected void EnableMesh( GameObject obj, bool enable )
    {
        MeshRenderer[] meshRenderes = obj.GetComponentsInChildren<MeshRenderer>( true );
        for ( int i = 0; i < meshRenderes.Length; ++i )
        {
            meshRenderes[i].enabled = enable;
        }

        SkinnedMeshRenderer[] meshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>( true );

        for ( int i = 0; i < meshRenderers.Length; ++i )
        {
            meshRenderers[i].enabled = enable;
        }
    }

    /// <summary>
    /// Called from HiddenObjectPosSaver.Start once the controlled object activates. It records the
    /// position as the original if none is set, then, if a Hide is still in force, snaps the object
    /// to the original plus moveY.
    /// </summary>
    private void OnCtrlObjectStart()
    {
        if (!originalPosInited)
        {
            originalPosition = ctrlGameObject.transform.localPosition;
            originalPosInited = true;
        }
        if (hidden)
        {
            Vector3 pos = originalPosition + new Vector3(0, moveY, 0);
            ctrlGameObject.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Moves ctrlGameObject toward targetPos and captures the original position on the first call.
    /// </summary>
    private void TweenGameObjectPos(Vector3 targetPos, float deltaTime )
    {
        // An inactive object is not tweened. Before capture, a HiddenObjectPosSaver delays both
        // capture and offset until activation; after capture, the object is placed at the target
        // directly.
        if (!ctrlGameObject.activeInHierarchy)
        {
            //修改位置程序
            if (!originalPosInited)
            {
                HiddenObjectPosSaver temp = ctrlGameObject.AddComponent<HiddenObjectPosSaver>();
                temp.startCallback += OnCtrlObjectStart;//在对象激活时修改位置
            }
            else
            {
                ctrlGameObject.transform.localPosition = targetPos;
            }
            return;
        }

        if (!originalPosInited)
        {
            // TweenPosition.Begin returns the tween before it has moved the object, so its value
            // is still the starting position, and that is stored as the original.
            originalPosition = TweenPosition.Begin( ctrlGameObject, deltaTime, targetPos ).value;
            originalPosInited = true;
        }
        else
        {
            TweenPosition.Begin( ctrlGameObject, deltaTime, targetPos );
        }
    }

    private void SetGameObjectPos( Vector3 targetPos )
    {
        ctrlGameObject.transform.localPosition = targetPos;
    }

    public void Hide()
    {
        if ( !ctrlGameObject )
        {
            return;
        }
        // Both flags are set before any work, so OnCtrlObjectStart and later show calls see this
        // hide even if the steps below return early.
        hidden = true;
        hideOnce = true;
        ShowParticleEffect( ctrlGameObject, false );

        if (ctrlType == CtrlType.spriteRender)
        {
            SpriteRenderColorTweener tweener = ctrlGameObject.GetComponent<SpriteRenderColorTweener>();
            if (tweener == null)
            {
                tweener = ctrlGameObject.AddComponent<SpriteRenderColorTweener>();
            }
            tweener.Hide();
        }

        if ( hideMode == HideMode.move )
        {
            // The offset is added to the current position, not to originalPosition.
            Vector3 localPos = ctrlGameObject.transform.localPosition;
            Vector3 pos = localPos + new Vector3(0, moveY, 0);
            TweenGameObjectPos(pos, 0.2f);
        }
        else if ( hideMode == HideMode.alpha )
        {
            // The first fade records the alpha at tween start as originalAlpha, the value Show
            // later returns to.
            if ( !originalAlphaInited )
            {
                originalAlpha = TweenAlphaGameObject( ctrlGameObject, 0 );
                originalAlphaInited = true;
            }
            else
            {
                TweenAlphaGameObject( ctrlGameObject, 0 );
            }
            EnableWidgets( ctrlGameObject, false );
            EnableAnimator( ctrlGameObject, false );
            EnableMesh( ctrlGameObject, false );
        }
        else if ( hideMode == HideMode.all )
        {
            Vector3 localPos = ctrlGameObject.transform.localPosition;
            Vector3 pos = localPos + new Vector3(0, moveY, 0);
            TweenGameObjectPos(pos, 0.2f);

            if ( !originalAlphaInited )
            {
                originalAlpha = TweenAlphaGameObject( ctrlGameObject, 0 );
                originalAlphaInited = true;
            }
            else
            {
                TweenAlphaGameObject( ctrlGameObject, 0 );
            }
        }
    }

    public void Show()
    {
        // Cleared even when the method returns early, so a delayed OnCtrlObjectStart will not
        // apply the hidden offset.
        hidden = false;
        // Before the first Hide nothing was captured, so there is nothing to restore.
        if ( !ctrlGameObject || !hideOnce )
        {
            return;
        }

        ShowParticleEffect( ctrlGameObject, true );

        if (ctrlType == CtrlType.spriteRender)
        {
            SpriteRenderColorTweener tweener = ctrlGameObject.GetComponent<SpriteRenderColorTweener>();
            if (tweener == null)
            {
                tweener = ctrlGameObject.AddComponent<SpriteRenderColorTweener>();
            }
            tweener.Show();
        }
        if ( hideMode == HideMode.move )
        {
            // If the object was inactive at Hide and has not started since, no original exists and
            // the position stays as it is.
            if ( originalPosInited )
            {
                TweenGameObjectPos( originalPosition, 0.2f );
            }

        }
        else if ( hideMode == HideMode.alpha )
        {
            if ( originalAlphaInited )
            {
                TweenAlphaGameObject( ctrlGameObject, originalAlpha );
                EnableWidgets( ctrlGameObject, true );
                EnableAnimator( ctrlGameObject, true );
                EnableMesh( ctrlGameObject, true );

            }
        }
        else if ( hideMode == HideMode.all )
        {
            if ( originalPosInited )
            {
                TweenGameObjectPos( originalPosition, 0.2f );
            }

            if ( originalAlphaInited )
            {
                TweenAlphaGameObject( ctrlGameObject, originalAlpha );
            }
        }
    }

    /// <summary>
    /// Same restoration as Show, applied at once through direct position setting and zero-duration
    /// alpha tweens, with sprite alpha set straight to 1.
    /// </summary>
    public void QuickShow()
    {
        hidden = false;
        if ( !ctrlGameObject || !hideOnce )
        {
            return;
        }

        ShowParticleEffect( ctrlGameObject, true );

        if (ctrlType == CtrlType.spriteRender)
        {
            SpriteRenderColorTweener tweener = ctrlGameObject.GetComponent<SpriteRenderColorTweener>();
            if (tweener == null)
            {
                tweener = ctrlGameObject.AddComponent<SpriteRenderColorTweener>();
            }
            tweener.Back();
        }

        if ( hideMode == HideMode.move )
        {
            if ( originalPosInited )
            {
                SetGameObjectPos( originalPosition );
            }
        }
        else if ( hideMode == HideMode.alpha )
        {
            if ( originalAlphaInited )
            {
                SetGameObjectAlpha( ctrlGameObject, originalAlpha );
                EnableWidgets( ctrlGameObject, true );
                EnableAnimator( ctrlGameObject, true );
                EnableMesh( ctrlGameObject, true );
            }
        }
        else if ( hideMode == HideMode.all )
        {
            if ( originalPosInited )
            {
                SetGameObjectPos( originalPosition );
            }

            if ( originalAlphaInited )
            {
                SetGameObjectAlpha( ctrlGameObject, originalAlpha );
            }
        }
    }

    /// <summary>
    /// Instant hide that only acts after a Hide has run. It offsets from the stored original, so
    /// repeated calls land on the same spot.
    /// </summary>
    public void QuickHide()
    {
        hidden = true;
        if (!ctrlGameObject || !hideOnce)
        {
            return;
        }

        ShowParticleEffect( ctrlGameObject, false );

        if (ctrlType == CtrlType.spriteRender)
        {
            SpriteRenderColorTweener tweener = ctrlGameObject.GetComponent<SpriteRenderColorTweener>();
            if (tweener == null)
            {
                tweener = ctrlGameObject.AddComponent<SpriteRenderColorTweener>();
            }
            tweener.QuickHide();
        }
        
        if ( hideMode == HideMode.move )
        {
            if ( originalPosInited )
            {
                Vector3 pos = originalPosition + new Vector3( 0, moveY, 0 );
                SetGameObjectPos( pos );
            }
        }
        else if ( hideMode == HideMode.alpha )
        {
            if ( originalAlphaInited )
            {
                SetGameObjectAlpha( ctrlGameObject, 0 );
                EnableWidgets( ctrlGameObject, false );
                EnableAnimator( ctrlGameObject, false );
                EnableMesh( ctrlGameObject, false );
            }
        }
        else if ( hideMode == HideMode.all )
        {
            if ( originalPosInited )
            {
                Vector3 pos = originalPosition + new Vector3( 0, moveY, 0 );
                SetGameObjectPos( pos );
            }

            if ( originalAlphaInited )
            {
                SetGameObjectAlpha( ctrlGameObject, 0 );
            }
        }
    }

    /// <summary>
    /// A zero-duration TweenAlpha on ctrlGameObject and on each direct child applies alpha at once;
    /// grandchildren are not visited here.
    /// </summary>
    private void SetGameObjectAlpha( GameObject obj, float alpha )
    {
        TweenAlpha.Begin( ctrlGameObject, 0f, alpha );
        int childCount = ctrlGameObject.transform.childCount;
        for ( int i = 0; i != childCount; ++i )
        {
            TweenAlpha.Begin( ctrlGameObject.transform.GetChild( i ).gameObject, 0, alpha );
        }
    }

    /// <summary>
    /// Starts 0.2-second fades on ctrlGameObject and its direct children. It returns the root's
    /// alpha as it was when the fade began, which Hide stores as the original.
    /// </summary>
    private float TweenAlphaGameObject( GameObject obj, float alpha )
    {
        float tempAlpha = TweenAlpha.Begin( ctrlGameObject, 0.2f, alpha ).value;
        int childCount = ctrlGameObject.transform.childCount;
        for ( int i = 0; i != childCount; ++i )
        {
            TweenAlpha.Begin( ctrlGameObject.transform.GetChild( i ).gameObject, 0.2f, alpha );
        }
        return tempAlpha;
    }
}
/// <summary>
/// Registers with UIHideHelperManager for its lifetime and forwards each hide or show request, in
/// list order, to every HideContext in allControlUIs.
/// </summary>
public class UIHideHelper : MonoBehaviour
{
    public List<HideContext> allControlUIs;
    public const float TweenDelta = 0.2f;
    /// <summary>
    /// Set by the manager while the helper is queued for removal; while it is set, every hide and
    /// show request is ignored.
    /// </summary>
    private bool needRemove;
    public bool NeedRemove
    {
        get { return needRemove; }
        set { needRemove = value; }
    }
    void Awake()
    {
        // AddHelper also clears NeedRemove, so a freshly registered helper responds at once.
        UIHideHelperManager.Instance.AddHelper(this);
    }

    void OnDestroy()
    {
        // Only flags and queues the helper; the manager drops it from its list at the start of its
        // next broadcast.
        UIHideHelperManager.Instance.RemoveHelper(this);
    }
    virtual public void Hide()
    {
        if ( NeedRemove )
        {
            return;
        }

        foreach ( var hideContext in allControlUIs )
        {
            hideContext.Hide();                   
        }
    }

    virtual public void Show()
    {
        if ( needRemove )
        {
            return;
        }
        foreach ( var hideContext in allControlUIs )
        {
            hideContext.Show();
        }
    }
    virtual public void QuickShow()
    {
        if ( needRemove )
        {
            return;
        }
        foreach (var hideContext in allControlUIs)
        {
            hideContext.QuickShow();
        }
    }
    virtual public void QuickHide()
    {
        if ( needRemove )
        {
            return;
        }

        foreach ( var hideContext in allControlUIs )
        {
            hideContext.QuickHide();
        }
    }
}
/// <summary>
/// Variant that hides its own GameObject instead of HideContext entries. needPos selects the
/// vertical offset and needAlpha selects the fade.
/// </summary>
public class UIHideHelperEX : UIHideHelper
{
    public bool needPos = true;
    public bool needAlpha;
    public float deltaY = 200;
    public const float TweenDelta = 0.2f;
    public bool hasSpriteRender;
    private bool hideOnce;
    private bool isHidden;
    private bool originalPosInited;
    private bool originalAlphaInited;
    /// <summary>
    /// Holds a default until Start reads the real position; originalPosInited guards every use.
    /// </summary>
    private Vector3 originalPos = Vector3.one;
    private float originalAlpha = 1f;
    private SpriteRenderColorTweener tweener;
    void Awake()
    {
        UIHideHelperManager.Instance.AddHelper( this );
    }
    void OnDestroy()
    {
        UIHideHelperManager.Instance.RemoveHelper( this );
    }
    void Start()
    {
        // The position is captured here, at Start, rather than on the first hide.
        originalPos = this.gameObject.transform.localPosition;
        // An x above 80000 is reduced by 100000 before being stored; for example, 100050 becomes
        // 50.
        if (originalPos.x>80000f)
        {
            originalPos.x -= 100000f;
        }
        originalPosInited = true;
        if (hasSpriteRender)
        {
            tweener = this.gameObject.AddComponent<SpriteRenderColorTweener>();
        }
        // A Hide that arrived before Start could not move the object because originalPos was not
        // yet known, so the hidden state is applied here instantly.
        if ( isHidden )
        {

            if ( needPos )
            {
                Vector3 pos = originalPos + new Vector3( 0, deltaY, 0 );
                SetGameObjectPos( pos );
            }
            if ( needAlpha )
            {
                ShowParticleEffect( false );
                EnableButtons(false);
                EnableAnimator(false);
                EnableMesh(false);
                if (tweener)
                {
                    tweener.QuickHide();
                }
            }
        }
    }
    /// <summary>
    /// The offset is always taken from originalPos, so repeated hides target the same point.
    /// </summary>
    public override void Hide()
    {
        hideOnce = true;
        isHidden = true;
        if ( needPos )
        {
            if ( originalPosInited )
            {
                Vector3 pos = originalPos + new Vector3( 0, deltaY, 0 );
                TweenGameObjectPos( pos );
            }
        }
        if ( needAlpha )
        {
            // The first fade records the alpha at tween start as the value Show and QuickShow
            // return to.
            if ( originalAlphaInited )
            {
                TweenAlphaGameObject( 0 );
            }
            else
            {
                originalAlphaInited = true;
                originalAlpha = TweenAlphaGameObject( 0 );
            }
            EnableButtons( false );
            EnableAnimator( false );
            EnableMesh( false );
            ShowParticleEffect( false );
            if (hasSpriteRender)
            {
                if (tweener)
                {
                    tweener.Hide();
                }
                
            }
        }
    }
    public override void Show()
    {
        isHidden = false;
        // Nothing to restore until a Hide has run.
        if (!hideOnce)
        {
            return;
        }

        if ( needPos )
        {
            if ( originalPosInited )
            {
                TweenGameObjectPos( originalPos );
            }
        }

        if ( needAlpha )
        {
            if ( originalAlphaInited )
            {
                TweenAlphaGameObject( originalAlpha );
            }
            // Components are re-enabled even when no alpha was captured.
            EnableButtons( true );
            EnableMesh( true );
            EnableAnimator( true );
            ShowParticleEffect( true );
            if (hasSpriteRender)
            {
                if (tweener)
                {
                    tweener.Show();
                }
            }
        }
    }

    public override void QuickShow()
    {
        isHidden = false;

        if (!hideOnce)
        {
            return;
        }
        if (needPos)
        {
            if ( originalPosInited )
            {
                SetGameObjectPos( originalPos );
            }
        }

        if ( needAlpha )
        {
            if ( originalAlphaInited )
            {
                SetGameObjectAlpha( originalAlpha );
            }
            EnableButtons( true );
            EnableMesh( true );
            EnableAnimator( true );
            ShowParticleEffect( true );
            if ( hasSpriteRender )
            {
                if (tweener)
                {
                    tweener.Back();
                }

            }
        }

    }
    public override void QuickHide()
    {
        isHidden = true;
        if ( !hideOnce )
        {
            return;
        }

        if ( needPos )
        {
            if ( originalPosInited )
            {
                Vector3 pos = originalPos + new Vector3( 0, deltaY, 0 );
                SetGameObjectPos( pos );
            }
        }
        if ( needAlpha )
        {
            if ( originalAlphaInited )
            {
                SetGameObjectAlpha( 0 );
            }
            EnableButtons( false );
            EnableMesh( false );
            EnableAnimator( false );
            ShowParticleEffect( false );
            if ( hasSpriteRender )
            {
                if (tweener)
                {
                    tweener.QuickHide();
                }
            }
        }
    }

    /// <summary>
    /// Active objects tween over TweenDelta; inactive ones are placed directly.
    /// </summary>
    private void TweenGameObjectPos( Vector3 targetPos )
    {
        if ( this.gameObject.activeInHierarchy )
        {
            TweenPosition.Begin( this.gameObject, TweenDelta, targetPos );
        }
        else
        {
            // This local hides the deltaY field and holds the distance actually moved. For
            // example, moving from y 0 to y 200 gives 200, so both anchor offsets shift by 200,
            // truncated to int, before UpdateAnchors recomputes the widget.
            float deltaY = targetPos.y - this.transform.localPosition.y;
            SetGameObjectPos( targetPos );
            UIWidget widget = this.gameObject.GetComponent<UIWidget>();
            if ( widget )
            {
                widget.bottomAnchor.absolute += (int)deltaY;
                widget.topAnchor.absolute += (int)deltaY;
                widget.UpdateAnchors();
            }
        }
    }

    private void SetGameObjectPos( Vector3 targetPos )
    {
        this.transform.localPosition = targetPos;
    }

    /// <summary>
    /// Zero-duration tweens on this object and its direct children set alpha at once.
    /// </summary>
    private void SetGameObjectAlpha( float alpha )
    {
        TweenAlpha.Begin( this.gameObject, 0, alpha );
        int childCount = this.transform.childCount;
        for ( int i = 0; i != childCount; ++i )
        {
            TweenAlpha.Begin( this.transform.GetChild( i ).gameObject, 0, alpha );
        }
    }

    /// <summary>
    /// Returns the root alpha as it was when the fade began, which Hide keeps as originalAlpha.
    /// </summary>
    private float TweenAlphaGameObject( float alpha )
    {
        float tempAlpha = TweenAlpha.Begin( this.gameObject, TweenDelta, alpha ).value;
        int childCount = this.transform.childCount;
        for ( int i = 0; i != childCount; ++i )
        {
            TweenAlpha.Begin( this.transform.GetChild( i ).gameObject, TweenDelta, alpha );
        }
        return tempAlpha;
    }

    private void ShowParticleEffect( bool show )
    {
        ParticleSystem[] allParticleSystems = this.GetComponentsInChildren<ParticleSystem>( true );

        for ( int i = 0; i < allParticleSystems.Length; ++i )
        {
            if ( show )
            {
                allParticleSystems[i].gameObject.SetActive(true);
                allParticleSystems[i].Play();
            }
            else
            {
                allParticleSystems[i].Stop();
                allParticleSystems[i].Clear();
                allParticleSystems[i].gameObject.SetActive( false );
            }
        }
    }

    private void EnableButtons( bool enable )
    {
        UIButton[] buttons = this.GetComponentsInChildren<UIButton>( true );
        for ( int i = 0; i < buttons.Length; ++i )
        {
            buttons[i].enabled = enable;
        }
    }

    protected void EnableAnimator( bool enable )
    {
        Animator[] animators = this.GetComponentsInChildren<Animator>( true );
        for ( int i = 0; i < animators.Length; ++i )
        {
            animators[i].enabled = enable;
        }
    }

    protected void EnableMesh( bool enable )
    {
        MeshRenderer[] meshRenderes = this.GetComponentsInChildren<MeshRenderer>( true );
        for ( int i = 0; i < meshRenderes.Length; ++i )
        {
            meshRenderes[i].enabled = enable;
        }

        SkinnedMeshRenderer[] meshRenderers = this.GetComponentsInChildren<SkinnedMeshRenderer>( true );

        for ( int i = 0; i < meshRenderers.Length; ++i )
        {
            meshRenderers[i].enabled = enable;
        }
    }

}
/// <summary>
/// Lazily created single instance holding every registered helper. Each broadcast first prunes
/// helpers flagged for removal, then calls the same method on each remaining helper in registration
/// order.
/// </summary>
public class UIHideHelperManager
{
    private static UIHideHelperManager m_Inst = null;
    public static UIHideHelperManager Instance
    {
        get 
        {
            if ( m_Inst == null )
            {
                m_Inst = new UIHideHelperManager();
            }

            return m_Inst; 
        }
    }

    private List<UIHideHelper>  allUIHelpers = new List<UIHideHelper>();
    /// <summary>
    /// Only its count is read, as the trigger for pruning in UpdateList.
    /// </summary>
    private List<UIHideHelper> allDeleting = new List<UIHideHelper>();

    public void ShowHudUI()
    {
        this.UpdateList();

        foreach ( var helper in allUIHelpers )
        {
            helper.Show();
        }
    }

    public void HideHudUI()
    {
        this.UpdateList();

        foreach ( var helper in allUIHelpers )
        {
            helper.Hide();
        }
    }

    /// <summary>
    /// RemoveHelper sets NeedRemove and the flag is reset right after. The helper therefore ends up
    /// listed, and the next UpdateList keeps it.
    /// </summary>
    public void AddHelper( UIHideHelper helper )
    {
        RemoveHelper( helper );
        allUIHelpers.Add( helper );
        helper.NeedRemove = false;
    }

    public void RemoveHelper( UIHideHelper helper )
    {
        this.allDeleting.Add( helper );
        helper.NeedRemove = true;
    }

    /// <summary>
    /// Restores every helper instantly through QuickShow.
    /// </summary>
    public void BackToOriginal()
    {
        this.UpdateList();

        foreach ( var helper in allUIHelpers )
        {
            helper.QuickShow();
        }
    }

    public void QuickHide()
    {
        this.UpdateList();

        foreach ( var helper in allUIHelpers )
        {
            helper.QuickHide();
        }
    }

    /// <summary>
    /// Removal happens here, before a broadcast starts, rather than in RemoveHelper. Entries still
    /// flagged NeedRemove are dropped, while a helper re-added through AddHelper has its flag
    /// cleared and survives.
    /// </summary>
    private void UpdateList()
    {
        if ( allDeleting.Count > 0 )
        {
            this.allUIHelpers.RemoveAll( ( cur )=>{
                return cur.NeedRemove;
            } );
        }
    }
}
