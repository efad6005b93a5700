/*
 * Forwards an animation event's integer parameter to the onFinished callback, when one is set.
 */
using UnityEngine;
using System;

public class OpeningCinematic : MonoBehaviour
{
    private void OnClipFinished(AnimationEvent obj)
    {
        if(onFinished != null)
        {
            onFinished(obj.intParameter);
        }
    }
    
    public Action<int> onFinished;
}
