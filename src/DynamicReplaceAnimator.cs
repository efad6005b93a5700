/*
 * Swaps an item with animation: a duplicate of it plays FlyOut, while the original is shifted left
 * by its own widget width, re-initialized with args, and plays FlyIn.
 */
using UnityEngine;

public class DynamicReplaceAnimator
{
    virtual public void PlayReplaceAnimation(DynamicReplaceItem ori, object args)
    {
        GameObject copyed = Utils.DuplicateGOB(ori.gameObject);

        Bounds oriBgBounds = NGUIMath.CalculateRelativeWidgetBounds(ori.transform);
        Vector3 oriPos = ori.transform.localPosition;
        oriPos.x -= oriBgBounds.size.x;
        ori.transform.localPosition = oriPos;
        var dynamicCopyed = copyed.GetComponent<DynamicReplaceItem>();
        dynamicCopyed.FlyOut();
        ori.Init(args);
        ori.FlyIn(()=>{ });
    }

    private static System.Action dkt;
}
