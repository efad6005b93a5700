/*
 * Shows one VIP level cell: the dialog sets its level, highlight and active state, and a click
 * passes the stored level back to parentDlg.OnClickLevelEntry.
 */
using UnityEngine;

public class VIPLevelUIEntry : MonoBehaviour {
    public UISprite lockSprite;
    public UISprite highlightBackground;
    public UILabel levelLabel;
    public UILabel bigLevelLabel;
    public GameObject largeTextContainer;
    public GameObject smallTextContainer;
    public VIPDlg parentDlg;

    int vipLevel;

    public void SetHighlighted (bool selected)
    {
        highlightBackground.gameObject.SetActive(selected);
    }

    public void SetActiveState (bool active)
    {
        // An active cell shows the large number, and an inactive one shows the lock with the small
        // number.
        lockSprite.gameObject.SetActive(!active);
        largeTextContainer.SetActive(active);
        smallTextContainer.SetActive(!active);
    }

    public void SetLevel (int level)
    {
        vipLevel = level;
        string str = level.ToString();
        levelLabel.text = bigLevelLabel.text = str;
    }

    public void OnClick ()
    {
        parentDlg.OnClickLevelEntry(vipLevel);
    }
}
