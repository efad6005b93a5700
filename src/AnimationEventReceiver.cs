using System;
using UnityEngine;

/// <summary>
/// Sits on an animated object and passes its animation's end event on: the clip's animation
/// event calls OnAnimationEnd, which runs onAnimationEnd.
/// </summary>
public class AnimationEventReceiver : MonoBehaviour
{
    public Action onAnimationEnd;

    public void OnAnimationEnd()
    {
        if (onAnimationEnd != null)
            onAnimationEnd();
    }
}
