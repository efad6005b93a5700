/*
 * Shows a festival shop entry panel by activating itself and filling the title and description
 * from festival config. OpenShop opens the festival shop in ActivityMainDlg for the stored
 * activityId and hides this panel. The back action hides it, re-enables the main dialog's group
 * and resumes its loop. Reset fills the serialized references from fixed child paths.
 */
using I2.Loc;
using UI;
using UnityEngine;

public class ActivityFestivalShopEntrancePopup : MonoBehaviour
{
    [System.Serializable]
    protected class Panel
    {
        public UIScrollView scrollView;
        public UILabel title;
        public UILabel description;
        public UIButton BT_Exchange;
        public UIButton BT_Back;
    }

    public long activityId;
    [SerializeField]
    private Panel panel;

    public void Show(long inActivityId)
    {
        // The panel becomes visible even when the id has no config entry. In that case the labels
        // keep their old text.
        this.gameObject.SetActive(true);
        activityId = inActivityId;
        FestivalInfo data = ConfigManager.inst.DB_FestivalActives.GetData(activityId);
        if (data != null)
        {
            panel.title.text = data.Loc_outTitle;
            panel.description.text = Utils.XLAT(data.innerDescriptionId);
        }
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void OpenShop()
    {
        ActivityMainDlg dlg = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
        if (dlg != null)
        {
            dlg.ShowFestvialShop(activityId);
            Hide();
        }
    }

    public void OnBackClick()
    {
        // Hiding first means the panel closes even when ActivityMainDlg is not found.
        Hide();

        ActivityMainDlg dlg = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
        if (dlg != null)
        {
            dlg.group.gameObject.SetActive(true);
            dlg.loop.Resume();
            Hide();
        }
    }


    public void Reset()
    {
        GameObject go = this.transform.Find("Panel").gameObject;
        panel.scrollView = go.GetComponent<UIScrollView>();

        go = this.transform.Find("Panel/title_bg/title").gameObject;
        panel.title = go.GetComponent<UILabel>();

        go = this.transform.Find("Panel/description").gameObject;
        panel.description = go.GetComponent<UILabel>();

        go = this.transform.Find("bottom/btn_exchange").gameObject;
        panel.BT_Exchange = go.GetComponent<UIButton>();
        
        go = this.transform.Find("Btn_Full_Screen_Back").gameObject;
        panel.BT_Back = go.GetComponent<UIButton>();
    }
}
