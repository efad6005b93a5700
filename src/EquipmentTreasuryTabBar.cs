/*
 * Wraps a UIButtonBar so the treasury dialog can set or read the selected tab and receive tab
 * clicks through OnSelectedHandler. The bar subscription exists only while this component is
 * enabled, so clicks made while it is disabled are not forwarded.
 */
using System;
using UnityEngine;

public class EquipmentTreasuryTabBar : MonoBehaviour
{
    public Action<int> OnSelectedHandler;
    public UIButtonBar bar;

    private void OnEnable()
    {
        bar.OnSelectedHandler += this.ButtonBarClickHandler;
    }

    private void OnDisable()
    {
        bar.OnSelectedHandler -= this.ButtonBarClickHandler;
    }

    private void ButtonBarClickHandler(int index)
    {
        if (OnSelectedHandler != null)
            OnSelectedHandler(index);
    }

    public int SelectedIndex
    {
        get { return bar.SelectedIndex; }
        set { bar.SelectedIndex = value; }
    }
}
