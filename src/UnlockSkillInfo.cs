/*
 * Fills an unlocked skill entry. The name is set and then styled by quality, the icon is built
 * from its path, and the background follows the same quality.
 */
using UnityEngine;

public class UnlockSkillInfo : MonoBehaviour
{
    public class Data
    {
        public string name;
        public string icon;
        public int quailty;
    }


    public UILabel name;
    public UITexture icon;
    public UITexture backgroud;

    public void SeedData(Data d)
    {
        name.text = d.name;
        Utils.SetItemNormalName (name, d.quailty);
        BuilderFactory.Instance.HandyBuild(icon, d.icon, null);
        Utils.SetItemNormalBackground (backgroud,d.quailty);
    }
}
