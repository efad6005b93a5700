/*
 * Forwards a press of the coin button to the onCoinClicked callback, and does nothing when none is
 * set.
 */
using UnityEngine;
using System;

public class Treasury : MonoBehaviour
{
    public GameObject coinEffect;
    public GameObject doorEffect;
    public Animator doorAnimator;

    public Action onCoinClicked;

    public void OnCoinBtnPressed()
    {
        if (onCoinClicked != null)
        {
            onCoinClicked();
        }
    }
}
