/*
 * Wraps a UIButtonBar. It forwards the bar's selections to OnSelectedHandler only while this
 * component is enabled, and it exposes the bar's selected index for reading and writing.
 */
using System;
using UnityEngine;


public class DragonEmblemComposeTabBar : MonoBehaviour
{
    public Action<int> OnSelectedHandler;
    public UIButtonBar bar;

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable avoids duplicate subscriptions and stops
        // forwarding while disabled.
        bar.OnSelectedHandler += ButtonBarClickHandler;
    }

    private void OnDisable()
    {
        bar.OnSelectedHandler -= ButtonBarClickHandler;
    }

    private void ButtonBarClickHandler(int index)
    {
        // With no handler set, a selection is ignored.
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler(index);
        }
    }

    public int SelectedIndex
    {
        get
        {
            return bar.SelectedIndex;
        }

        set
        {
            bar.SelectedIndex = value;
        }
    }
}
