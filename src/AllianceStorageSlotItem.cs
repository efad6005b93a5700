/*
 * Shows one member's stored resources in an alliance warehouse list row and lets the row expand or
 * collapse on click. SetData fills the index, name, portrait and five formatted resource amounts,
 * then applies the current open state. OnItemClicked flips that state and asks the parent table to
 * lay out again, so neighbouring rows move to fit the row's new height.
 */
using UnityEngine;
using DB;

public class AllianceStorageSlotItem : MonoBehaviour
{
    public UILabel              m_indexLabel;
    public UITexture            m_playerIconTexture;
    public UILabel              m_playerNameLabel;
    public UILabel              m_resourceWeightLabel;
    public UILabel              m_foodLabel;
    public UILabel              m_woodLabel;
    public UILabel              m_oreLabel;
    public UILabel              m_silverLabel;
    public UIWidget             m_backgroundWidget;
    public Transform            m_arrawTransform;
    /// <summary>
    /// Index 0 holds the collapsed background height and index 1 the expanded one; RefreshOpenState
    /// reads both, so the array needs at least two entries.
    /// </summary>
    public int[]                m_backgroundHeight;
    public GameObject           m_rootOpened;
    protected bool              m_isOpened = false;
    protected UITable           _ParentTable;
    
    public UITable ParentTable { get { return _ParentTable; } set { _ParentTable = value; } }

    public void SetData(int index, long userId, AllianceWareHouseData.ResourceData resourceData)
    {
        m_indexLabel.text = index.ToString();

        var userData = DBManager.inst.DB_User.Get(userId);

        // If the user is not in the local user table, only the index label has been set; name,
        // portrait and amounts keep their old text and RefreshOpenState is skipped.
        if (null == userData)
        {
            return;
        }

        m_playerNameLabel.text = userData.userName;

        string path = UserData.GetPortraitIconPath(userData.portrait);
        CustomIconLoader.Instance.requestCustomIcon(m_playerIconTexture, path, userData.Icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(m_playerIconTexture, userData.LordTitle, 1);

        m_resourceWeightLabel.text = Utils.FormatShortThousandsLong(resourceData.TotalWeight);
        m_foodLabel.text = Utils.FormatShortThousandsLong(resourceData.food);
        m_woodLabel.text = Utils.FormatShortThousandsLong(resourceData.wood);
        m_oreLabel.text = Utils.FormatShortThousandsLong(resourceData.ore);
        m_silverLabel.text = Utils.FormatShortThousandsLong(resourceData.sliver);

        RefreshOpenState();
    }

    public void OnItemClicked()
    {
        m_isOpened = !m_isOpened;

        RefreshOpenState();

        // Unity's object truth test is false when the table is unset or destroyed. Without
        // Reposition, rows below an expanded row would overlap it.
        if (ParentTable)
        {
            ParentTable.Reposition();
        }
    }

    protected void RefreshOpenState()
    {
        m_backgroundWidget.height = m_backgroundHeight[m_isOpened ? 1 : 0];
        // The arrow turns -90 degrees about the z axis when open and back to 0 when closed.
        m_arrawTransform.localRotation = Quaternion.AngleAxis(m_isOpened ? -90 : 0, Vector3.forward);
        m_rootOpened.SetActive(m_isOpened);
    }
}
