/*
 * Shows one reward item row: its localized name, an "assigned to" label, the player it is assigned
 * to, and an icon with a count through itemRender. FeedData stores the data and redraws the row.
 * Select toggles the highlight object. OnClick passes this row to OnClickedHandler, which the
 * owner sets.
 */
using UnityEngine;

public class AllianceRewardItemRender : MonoBehaviour
{
    //-------------Variable-order--------------
    //    - rewardName
    //    - distribute
    //    - playerName
    //    - selected
    //    - itemRender
    //----------------------------------
    const string ASSIGNED_TO = "alliance_warfare_assigned_to";
    const string NO_BODY = "alliance_warfare_nobody";
    const uint NAME_BIRGHT = 16768159;  // FFDC9FFF
    const uint NAME_GREY = 7895160;   // 787878FF
    public UILabel rewardName;
    public UILabel distribute;
    public UILabel playerName;
    public GameObject selected;
    public IAPDailyRewardItemRender itemRender;

    private AllianceRewardItemData data;

    public System.Action<AllianceRewardItemRender> OnClickedHandler;

    public AllianceRewardItemData Data
    {
        get
        {
            return data;
        }
    }

    public void FeedData(AllianceRewardItemData data)
    {
        this.data = data;
        UpdateUI();
    }

    void UpdateUI()
    {
        rewardName.text = data.itemInfo.LocName;
        distribute.text = Utils.XLAT(ASSIGNED_TO);
        // A uid of zero means the reward is unassigned: the nobody text is shown in NAME_GREY. For
        // any other uid the name comes from the local user table. If that lookup returns null, the
        // label keeps the text and colour it had before.
        if (data.uid == 0)
        {
            playerName.text = Utils.XLAT(NO_BODY);
            playerName.color = Utils.GetColorFromHex(NAME_GREY);
        }
        else
        {
            DB.UserData userData = DB.DBManager.inst.DB_User.Get(data.uid);
            if (userData != null)
            {
                playerName.text = userData.userName;
                playerName.color = Utils.GetColorFromHex(NAME_BIRGHT);
            }
        }

        if (data.itemInfo != null)
        {
            // The icon and count are set only when item info is present.
            itemRender.SetData(data.itemInfo,data.count);
        }
    }

    public bool Select
    {
        set
        {
            NGUITools.SetActive(selected, value);
        }
    }

    public void OnClick()
    {
        // Without a handler, a click does nothing.
        if (OnClickedHandler != null)
        {
            OnClickedHandler(this);
        }
    }
}
