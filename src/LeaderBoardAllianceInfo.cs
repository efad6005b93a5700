/*
 * Popup with an alliance's name, power, member line, rank and announcement, all written to labels
 * once in OnOpen from the alliance id in the parameter object. The message, high-lord and members
 * handlers have empty bodies. Closing asks the UI manager to close the popup by its ID and then
 * destroys the popup's game object.
 */
using UnityEngine;
using UI;

public class LeaderBoardAllianceInfo : Popup
{
    private const string ALLIANCE_FLAG = "Texture/Alliance/Alliance_flag";
    private const string ALLIANCE_SHIELD = "Texture/Alliance/Alliance_shield";
    private const string ALLIANCE_PATTERN = "Texture/Alliance/Alliance_pattern";
    private const string CROWN_PATH = "Texture/LeaderboardIcons/ranking_icon_{0}";
    
    public class LeaderBoardAllianceInfoParameter : Popup.PopupParameter
    {
        public long allianceID;
    }
    
    public UITexture allianceTexture_Flag;
    public UITexture allianceTexture_Shield;
    public UITexture allianceTexture_Pattern;
    public UITexture crown;
    public UILabel allianceName;
    public UILabel alliancePower;
    public UILabel allianceMember;
    public UILabel allianceRank;

    public UIButton messageBtn;
    public UIButton highloardBtn;
    public UIButton membersBtn;

    public UILabel announcement;

    long id;

    void Clear()
    {
    }
    
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        Clear();
        base.OnOpen(orgParam);
        // The cast gives null for any other parameter type, and the next line then throws, so the
        // caller must pass a LeaderBoardAllianceInfoParameter.
        LeaderBoardAllianceInfoParameter param = orgParam as LeaderBoardAllianceInfoParameter;
        
        id = param.allianceID;
        
        // The name, member and announcement labels are built from the id, so id 7 shows "LOL
        // ALLIANCE_7".
        string name = string.Format("LOL ALLIANCE_{0}", id.ToString());
        allianceName.text = name.ToString();
        int _power = 2223456;
        alliancePower.text = _power.ToString();
        string _member = string.Format("Happy Member {0}", id.ToString());
        allianceMember.text = _member;
        int _rank = 18;
        int _totalrank = 50;
        // Rank is shown as position over total: 18 and 50 give "18/50".
        allianceRank.text = string.Format("{0}/{1}", _rank.ToString(), _totalrank.ToString());
        string _announcement = string.Format("Annoucement{0}", id.ToString());
        announcement.text = _announcement;
        
    }
    
    public void OnMessageBtnClicked()
    {
    }
    
    public void OnHighLordBtnClicked()
    {
    }
    
    public void OnMembersBtnClicked()
    {
    }
    
    public void OnCloseBtnClicked()
    {
        Clear();
        UIManager.inst.ClosePopup(ID, null);
        GameObject.Destroy(this.gameObject);
    }
}
