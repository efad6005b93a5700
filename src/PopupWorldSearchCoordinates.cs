/*
 * A plain panel, shown and hidden with SetActive, that asks for a kingdom number. OpenDialog may
 * prefill it. Goto validates the number, hides the panel and passes the value to the onGotoK
 * callback.
 */
using System.Collections;
using UI;
using UnityEngine;

public class PopupWorldSearchCoordinates : MonoBehaviour
{
    public UIInput KInput;
	public UIButton GotoButton;

    public System.Action<int> onGotoK;

    void Start()
    {
    }

    void OnDestroy()
    {
    }

    public void OpenDialog(Hashtable param = null)
    {
        // The field is only filled when param contains "curKing".
        if (param != null && param["curKing"] != null)
        {
            KInput.value = param["curKing"].ToString();
        }
        this.gameObject.SetActive(true);
    }

    public void OnCloseButtonPressed()
    {
        Close();
    }

    public void OnBackButtonPressed()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnGotoButtonPressed()
    {
        int K;

        // Input that fails to parse or falls outside 0 to TilesPerKingdom.x keeps the panel open
        // and refocuses the field. For example, "abc" fails to parse.
        if (!int.TryParse(KInput.value, out K) || K < 0 || K > PVPMapData.MapData.TilesPerKingdom.x)
        {
            KInput.isSelected = true;
            return;
        }
        
		Close();

        // The callback is optional, so without a subscriber Goto only closes the panel.
        if (onGotoK != null)
        {
            onGotoK(K);
        }
	}

    void  Close()
    {
        this.gameObject.SetActive(false);
    }
}
