/*
 * Base for items swapped by DynamicReplaceAnimator. Subclasses provide Init and the motion, since
 * FlyOut here only measures and logs the widget bounds, FlyIn does nothing, and neither calls its
 * action.
 */
using UnityEngine;

public abstract class DynamicReplaceItem : MonoBehaviour
{
    public System.Action onFlyOutFinished;
    public System.Action onFlyInFinished;

    virtual public void FlyOut(System.Action action = null)
    {
        Bounds gameObjBounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform);
        Debug.LogWarning("sts is " + gameObjBounds.size.x + "====" + gameObjBounds.size.y);
    }

    virtual public void FlyIn(System.Action action = null)
    {

    }

    public abstract void Init(object args);
}
