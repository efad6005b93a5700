using UnityEngine;

/// <summary>
/// One boost row of a war report: the property's name and its bonus (a percentage or a number).
/// </summary>
public class BoostInfo : MonoBehaviour
{
    public class Data
    {
        public string name;
        public float enhance;
        public int pri;
        public bool ispercent;
    }

    public UILabel boostName;
    public UILabel boostValue;

    public void SeedData(Data d)
    {
        if (d == null)
            return;
        if (boostName != null)
            boostName.text = d.name;
        if (boostValue != null)
        {
            if (d.ispercent)
                boostValue.text = string.Format("{0}{1}%", d.enhance >= 0 ? "+" : string.Empty, System.Math.Round(d.enhance * 100f, 2));
            else
                boostValue.text = string.Format("{0}{1}", d.enhance >= 0 ? "+" : string.Empty, d.enhance);
        }
    }
}
