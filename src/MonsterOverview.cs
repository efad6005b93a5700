/*
 * Fills the summary panel of a monster battle report from a Data object: the name, icon texture,
 * K/X/Y position and the attacker's troop totals.
 */
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class MonsterOverview : MonoBehaviour
{
    public UILabel playername;
    public UITexture icon;
    public UILabel position;
    public UILabel powerlost;
    public UILabel totalTroop;
    public UILabel wounded;
    public UILabel survived;
    public DragonSkillForWarReportComponent dsc;

    public void SeedData(Data d)
    {
        playername.text = d.name;
        BuilderFactory.Instance.HandyBuild(icon, d.icon, null);
        position.text = "K: " + d.k + " X: " + d.x + " Y: " + d.y;
        // A loss of 0 shows as '0'; any other value gets a minus sign, so 1500 shows as '-1500'.
        powerlost.text = d.powerlost == 0 ? d.powerlost.ToString() : "-" + d.powerlost.ToString();
        
        totalTroop.text = d.totalTroop.ToString();
        wounded.text = d.wounded.ToString();
        survived.text = d.survived.ToString();
    }

    /// <summary>
    /// A plain carrier filled by MonsterReportPopup; the position parts are strings and go into the
    /// label as they are.
    /// </summary>
    public class Data
    {
        public string name;
        public string icon;
        public string k;
        public string x;
        public string y;
        public long powerlost;
        public long totalTroop;
        public long wounded;
        public long survived;

        public Hashtable dsht;
    }
}
