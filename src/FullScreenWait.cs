/*
 * ShowRetry swaps the normal wait view for the retry sprite, and OnDisable swaps back so the next
 * showing starts in the normal state. Once OnDestroy has set _destroy, OnDisable leaves both views
 * alone.
 */
using UnityEngine;
using UI;

//full screen wait,with request retry feature
public class FullScreenWait : SystemBlocker
{
    public GameObject normalWait;
    public UISprite retryWait;

    private bool _destroy;

    public void ShowRetry()
    {
        NGUITools.SetActive(normalWait, false);
        NGUITools.SetActive(retryWait.gameObject, true);
    }

    void OnDisable()
    {
        if (_destroy)
            return;

        if (retryWait != null)
        {
            NGUITools.SetActive(normalWait, true);
            NGUITools.SetActive(retryWait.gameObject, false);
        }
    }

    void OnDestroy()
    {
        _destroy = true;
    }
}
