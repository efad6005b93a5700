using UnityEngine;

/// <summary>The player profile's info panel: a caption label and a value label per line (PlayerProfileDlg fills them).</summary>
public class PlayerProfileInfo : MonoBehaviour
{
    public UILabel name;
    public UILabel nameValue;
    public UILabel alliance;
    public UILabel allianceValue;
    public UILabel kiongdom;
    public UILabel kingdomValue;
    public UILabel group;
    public UILabel groupValue;
    public UILabel motto;
    public UILabel mottoValue;
    public UILabel power;
    public UILabel powerValue;
    public UILabel kill;
    public UILabel killValue;
}
