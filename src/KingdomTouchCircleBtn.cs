/*
 * Sets up one button of the world-map ring. It sets atlas, sprite, title, effect and red dot, and
 * rebuilds the click handlers. An active button runs its own click and then the parameter's
 * handler, and may then close the kingdom ring. An inactive one is greyed and can at most show a
 * warning toast.
 */
using UI;
using I2.Loc;

/// <summary>
/// One button of the world-map touch circle: like the city one, but a click closes the kingdom
/// ring.
/// </summary>
public class KingdomTouchCircleBtn : CityTouchCircleBtn
{
    public override void Init(CityCircleBtnPara para)
    {
        this.mPara = para;
        // The atlas changes only when the parameter's atlas key is mapped in esPair. Otherwise the
        // current atlas stays.
        if (esPair.ContainsKey(para.at))
        {
            AdjustAtlas(esPair[para.at]);
        }
        AdjustSprite(para.spritename);
        if (useUS != null)
        {
            useUS.spriteName = para.spritename;
            useUS.gameObject.name = para.spritename;
        }
        if (title != null)
        {
            title.text = ScriptLocalization.Get(para.titleid, true);
        }
        // Handlers are cleared first, so calling Init again on a reused button replaces its
        // clicks.
        et.onClick.Clear();
        if (para.isActive)
        {
            if (useUS != null)
            {
                GreyUtility.Normal(useUS.gameObject);
            }
            et.onClick.Add(new EventDelegate(OnBtnClicked));
            if (para.ed != null)
            {
                et.onClick.Add(para.ed);
            }
            if (para.closeAfterClick)
            {
                // The close handler is added last, so the ring closes only after the button's own
                // actions have run.
                et.onClick.Add(new EventDelegate(KingdomTouchCircle.Instance, "Close"));
            }
        }
        else
        {
            if (useUS != null)
            {
                GreyUtility.Grey(useUS.gameObject);
            }
            // Without a warnTextId, a disabled button does nothing when clicked.
            if (para.warnTextId != null)
            {
                et.onClick.Add(new EventDelegate(() =>
                {
                    UIManager.inst.toast.Show(ScriptLocalization.Get(para.warnTextId, true), null, 3f, true);
                }));
            }
        }
        if (effect != null)
        {
            effect.SetActive(para.needEffect);
        }
        if (badge)
        {
            NGUITools.SetActive(badge.gameObject, para.showRedPoint);
        }
    }
}
