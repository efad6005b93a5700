/*
 * Forwards the two animation notifications to whatever Action delegates are assigned, and skips
 * either one while its delegate is null.
 */
using System;
using UnityEngine;

public class CloudAnimationTrigger : MonoBehaviour
{
    void Start()
    {

    }
    public Action OnStartHandler;
    public void OnAnimationStart()
    {
        if (OnStartHandler != null)
        {
            OnStartHandler();
        }
    }
    public Action OnEndHandler;
    public void OnAnimationEnd()
    {
        if (OnEndHandler != null)
        {
            OnEndHandler();
        }
    }
}
