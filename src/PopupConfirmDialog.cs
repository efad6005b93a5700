/*
 * A dialog with title and description labels and two buttons. Each button handler raises its
 * event, and after a raised event both subscriptions are cleared, so handlers fire at most once
 * per subscription. Either button hides the dialog, and Show reactivates it.
 */
using System;
using UnityEngine;

public class PopupConfirmDialog : MonoBehaviour
{
    #region Variables

    public UILabel LB_Title;
    public UILabel LB_Description;

    #endregion

    #region events

    public event System.Action onCloseButtonClick;
    public event System.Action onOkeyButtonClick;

    #endregion

    #region properties

    public string TEXT_title
    {
        set
        {
            if (LB_Title != null)
            {
                LB_Title.text = value;
            }
        }
    }

    public string TEXT_Description
    {
        set
        {
            if (LB_Description != null)
            {
                LB_Description.text = value;
            }
        }
    }

    #endregion


    #region Public Function

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void OnCloseButtonClick()
    {
        // When nothing is subscribed to this event, the other button's handler stays subscribed.
        if (onCloseButtonClick != null)
        {
            onCloseButtonClick();
            Dispose();
        }

        gameObject.SetActive(false);
    }

    public void OnOkeyButtonClick()
    {

        if (onOkeyButtonClick != null)
        {
            onOkeyButtonClick();
            Dispose();
        }

        gameObject.SetActive(false);
    }

    public void Dispose()
    {
        onCloseButtonClick = null;
        onOkeyButtonClick = null;
    }

    #endregion

}
