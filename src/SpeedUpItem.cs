/*
 * Icon for an item that can be selected. A click marks it selected, which shows its highlight
 * sprite, and reports Item_Id to OnSelectedDelegate. Pressing calls DelayShowTip and releasing
 * calls StopShowItemTip.
 */
using UnityEngine;
using System;

public class SpeedUpItem : Icon
{
    public long Item_Id
    {
        get;
        set;
    }

    public UISprite selectedImage;
    bool selected = false;
    public Action<long> OnSelectedDelegate;
    public void OnClickHandler()
    {
        // A click only sets selection and never clears it.
        Selected = true;
        if (OnSelectedDelegate != null)
        {
            OnSelectedDelegate(Item_Id);
        }
    }

    public void OnIconPress()
    {
        Utils.DelayShowTip(Item_Id, this.mBorder);
    }

    public void OnIconRelease()
    {
        Utils.StopShowItemTip();
    }

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            if (selected != value)
            {
                selected = value;
                NGUITools.SetActive(selectedImage.gameObject, selected);
            }
        }
    }
}
