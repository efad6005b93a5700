/*
 * Shows the new-item marker. The component subscribes to ItemBag.OnNewItemChange while enabled and
 * unsubscribes when disabled. Refresh toggles the marker from HadNewItems once the engine is
 * ready.
 */
using UnityEngine;

public class ItemCounTip : MonoBehaviour
{
    public GameObject newItem;
    public UILabel count;

    private void Start()
    {
    }

    private void OnEnable()
    {
        AddEventHandler();
    }

    private void AddEventHandler()
    {
        ItemBag.Instance.OnNewItemChange += Refresh;
    }

    private void RemoveEventHandler()
    {
        ItemBag.Instance.OnNewItemChange -= Refresh;
    }

    void Refresh()
    {
        if (GameEngine.IsReady())
        {
            NGUITools.SetActive(newItem, ItemBag.Instance.HadNewItems());
        }
        // The count label is cleared on every refresh, even before the engine is ready.
        count.text = string.Empty;
    }

    private void OnDisable()
    {
        RemoveEventHandler();
    }
}
