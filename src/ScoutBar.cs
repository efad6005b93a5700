/*
 * Fills one bar with a localized name, an icon texture and a count. When the count string is
 * exactly "0", the count label and the optional decoration are hidden instead.
 */
using UnityEngine;
using I2.Loc;

public class ScoutBar : MonoBehaviour
{
    public class Data
    {
        public string name;
        public string icon;
        public string count;
    }

    public UILabel name;
    public UITexture icon;
    public UILabel count;
    public UISprite decoration;

    public void SeedData(Data d)
    {
        name.text = ScriptLocalization.Get(d.name, true);
        BuilderFactory.Instance.HandyBuild(icon, d.icon, null, true, false);
        count.text = d.count;
        // This is a plain string compare, so "00" or "0.0" still show the count.
        if ("0" == d.count)
        {
            count.gameObject.SetActive(false);

            if (null != decoration)
            {
                decoration.gameObject.SetActive(false);
            }
        }
        else
        {
            count.gameObject.SetActive(true);

            if (null != decoration)
            {
                decoration.gameObject.SetActive(true);
            }
        }
    }
}
