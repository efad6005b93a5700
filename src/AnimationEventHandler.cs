/*
 * Forwards Unity animation events, which Unity dispatches by the name in FunctionName to
 * AnimationEventCallback, to OnAnimationEvent subscribers while the component is enabled.
 * EndEventId, int.MaxValue, marks an animation's end.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class AnimationEventHandler : MonoBehaviour
{
    public event Action<AnimationEvent> OnAnimationEvent;

    public const int EndEventId = 0x7FFFFFFF;
    public const string FunctionName = "AnimationEventCallback";

    private void AnimationEventCallback(AnimationEvent e)
    {
        if(gameObject && enabled)
        {
            if(OnAnimationEvent != null)
            {
                OnAnimationEvent(e);
            }
        }
    }
}
