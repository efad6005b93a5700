/*
 * Refreshes each progress slot in the serialized list every time the dialog is shown. A null list
 * leaves the dialog as it is, and OnHide only defers to the base.
 */
using System.Collections.Generic;
using UI;

public class MerlinTrialsProgressDlg : Dialog
{
    public List<MerlinTrialsProgressSlot> _progressSlotList;
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    void UpdateUI()
    {
        if(_progressSlotList != null)
        {
            for(int i = 0; i< _progressSlotList.Count; i++)
            {
                _progressSlotList[i].UpdateUI();
            }
        }
    }
}
