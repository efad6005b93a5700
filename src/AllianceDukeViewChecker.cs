/*
 * On enable, shows the usurp button only if the alliance creator last logged in more than 604800
 * seconds (7 days) ago, then re-lays out the grid.
 */
using UnityEngine;
using DB;

public class AllianceDukeViewChecker : MonoBehaviour 
{
    public GameObject usurpBtn;
    public UIGrid grid;
    private void OnEnable()
    {
        AllianceData ad = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        UserData ud = DBManager.inst.DB_User.Get(ad.creatorId);        
        usurpBtn.SetActive(NetServerTime.inst.ServerTimestamp - ud.lastLogin > 7 * 24 * 3600);
        grid.Reposition();
    }

}
