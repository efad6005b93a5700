/*
 * One row of benefit text in the hero book. The detail popup clones it, sets its description, and
 * may hide its separator line.
 */
using UnityEngine;
using DB;

public class HeroBookBenefitItem : MonoBehaviour 
{
    [SerializeField] private UILabel _LabelDesc;
    [SerializeField] private GameObject _RootLine;

    public void SetData(string desc)
    {
        _LabelDesc.spacingY = 10;
        _LabelDesc.text = desc;
    }

    public void SetLineEnabled(bool enable)
    {
        _RootLine.SetActive(enable);
    }

    public void SetTextColor(Color color)
    {
        _LabelDesc.color = color;
    }
}
