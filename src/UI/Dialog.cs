using System;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Base of the full-screen dialogs opened through UIManager.OpenDlg. Dialogs form a stack: a
    /// new one hides the one below, BackToPreDlg closes the top one and shows the one below again,
    /// CloseDlg closes them all. An instance is made once per prefab path and kept for reuse.
    /// The back button (shown only when a dialog lies below) and the close button of the frame
    /// (uiManagerPanel) go back and close.
    /// </summary>
    public class Dialog : UIControler
    {
        /// <summary>
        /// Base of every dialog's parameter class.
        /// </summary>
        public class DialogParameter : UIParameter
        {
        }

        /// <summary>
        /// The buttons of the dialog frame.
        /// </summary>
        [Serializable]
        public class UIManagerPanel
        {
            public UIButton BT_Back;
            public UIButton BT_Close;
        }

        public UIManagerPanel uiManagerPanel = new UIManagerPanel();

        /// <summary>
        /// Connects the frame buttons; UIManager calls it once when the dialog is made.
        /// </summary>
        internal void WireFrameButtons()
        {
            if (uiManagerPanel.BT_Back != null)
            {
                EventDelegate.Add(uiManagerPanel.BT_Back.onClick, OnBackButtonPress);
            }
            if (uiManagerPanel.BT_Close != null)
            {
                EventDelegate.Add(uiManagerPanel.BT_Close.onClick, OnCloseButtonPress);
            }
        }

        /// <summary>
        /// Goes back to the dialog below.
        /// </summary>
        public void OnBackButtonPress()
        {
            UIManager.inst.BackToPreDlg(null, null);
        }

        /// <summary>
        /// The back key does what the back button does.
        /// </summary>
        public void OnBackKeyPress()
        {
            OnBackButtonPress();
        }

        /// <summary>
        /// Closes every dialog.
        /// </summary>
        public void OnCloseButtonPress()
        {
            UIManager.inst.CloseDlg(null);
        }

        /// <summary>
        /// Shows the back button only when there is a dialog to go back to.
        /// </summary>
        internal void SetBackVisible(bool visible)
        {
            if (uiManagerPanel.BT_Back != null)
            {
                NGUITools.SetActive(uiManagerPanel.BT_Back.gameObject, visible);
            }
        }
    }
}
