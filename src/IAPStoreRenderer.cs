/*
 * Base component for store views that redraw themselves through UpdateUI.
 */
using UnityEngine;

public abstract class IAPStoreRenderer : MonoBehaviour
{
    public abstract void UpdateUI();
}
