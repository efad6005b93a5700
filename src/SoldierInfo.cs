/*
 * Displays one soldier row: SeedData copies the name, level and the dead, wounded, survived and
 * kill counts from Data into the labels, then loads the icon texture by its path.
 */
using UnityEngine;

public class SoldierInfo : MonoBehaviour
{
    public UILabel name;
    public UILabel level;
    public UITexture icon;
    public UILabel killed;
    public UILabel wounded;
    public UILabel survived;
    public UILabel kill;

    public class Data
    {
        public string name;
        public string icon;
        public string level;
        public long survived;
        public long wounded;
        public long dead;
        public long kill;
        public int priority = 0;
    }

    public void SeedData(Data d)
    {
        name.text = d.name;
        level.text = d.level;
        // Data.dead is shown in the label named "killed", and Data.kill in the label named "kill".
        killed.text = d.dead.ToString();
        wounded.text = d.wounded.ToString();
        survived.text = d.survived.ToString();
        kill.text = d.kill.ToString();
        BuilderFactory.Instance.HandyBuild(icon, d.icon, null, true, false, string.Empty);
    }
}
