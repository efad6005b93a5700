using UnityEngine;

/// <summary>
/// Lays out strings in a single grid row: it clones element once per string and shares totalWidth
/// evenly between the cells. The cell height is the tallest label, and never less than 100.
/// </summary>
public class GridElementComponent : ComponentRenderBase
{
    public GameObject element;
    public UISprite backGround;

    public override void Init()
    {
        base.Init();

        GridElementComponentData _data = data as GridElementComponentData;


        // Minimum row height, raised by any taller label.
        int tempHeight = 100;
        for (int i = 0; i < _data.elements.Length; i++)
        {
            GameObject go = NGUITools.AddChild(this.gameObject, element);

            UILabel label = go.GetComponentInChildren<UILabel>();
            label.text = _data.elements[i];

            tempHeight = Mathf.Max(tempHeight, label.height);
        }

        UIGrid grid = this.GetComponentInChildren<UIGrid>();
        if (grid != null)
        {
            // Integer division; for example, 500 over 3 elements gives 166 per cell.
            grid.cellWidth = _data.totalWidth / _data.elements.Length;
            // Allowing as many cells per line as there are elements keeps them all on one row.
            grid.maxPerLine = _data.elements.Length;


            grid.cellHeight = tempHeight;

            grid.Reposition();
        }
    }
}
