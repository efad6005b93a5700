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
        /// <summary>Compared with the other side: higher (green up arrow) or lower (red down).</summary>
        public bool isHigher;
        public bool showArrow;

        public Data()
        {
        }

        /// <summary>A copy of another side's row.</summary>
        public Data(Data other)
        {
            name = other.name;
            enhance = other.enhance;
            pri = other.pri;
            ispercent = other.ispercent;
            isHigher = other.isHigher;
            showArrow = other.showArrow;
        }
    }

    public UILabel boostName;
    public UILabel boostValue;
    public UISprite arrowUp;
    public UISprite arrowDown;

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
        if (arrowUp != null)
            arrowUp.gameObject.SetActive(d.showArrow && d.isHigher);
        if (arrowDown != null)
            arrowDown.gameObject.SetActive(d.showArrow && !d.isHigher);
    }
}
