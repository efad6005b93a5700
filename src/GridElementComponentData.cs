using UnityEngine;

/// <summary>
/// elements are the cell texts, and totalWidth is split evenly across them by integer division.
/// </summary>
public class GridElementComponentData : IComponentData
{
    public string[] elements;
    public int totalWidth;

    public GridElementComponentData(string[] elements, int totalWidth)
    {
        this.elements = elements;
        this.totalWidth = totalWidth;
    }
}
