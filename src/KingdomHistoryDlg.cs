/*
 * Lays out the kingdom history entries as a zig-zag timeline on a draggable view. Each show
 * creates one KingdomHistoryItem per entry at GetPosition, a rotated line between each
 * neighbouring pair, and copies of the background extending to the right. OnClose calls Dispose on
 * every tracked item.
 */
using UnityEngine;
using UI;

public class KingdomHistoryDlg : Dialog
{
    public GameObject container;
    public UIScrollView scroll;
    public KingdomHistoryItem itemPrefab;
    public GameObject _linePrefab;
    public UIDraggableCamera m_DraggableCamera;
    public UIDragCamera m_DragCamera;
    public UIViewport m_Viewport;

    public UITexture background;
    /// <summary>
    /// Items created by GetItem, kept so OnClose can dispose them.
    /// </summary>
    System.Collections.Generic.List<KingdomHistoryItem> _totals = new System.Collections.Generic.List<KingdomHistoryItem>();

    public float itemGapW = 452;
    public float itemGapH = -440;
    Vector3 _startPoint = new Vector3(100, 309, 0);

    public void CreateBackgrouds(int count)
    {
        // Copies = ceil(count / 3) + 1. For example, 7 entries give 2 + 1 + 1 = 4 copies, each one
        // background width further right, and 0 entries still give 1.
        int cols = count / 3;
        if(count % 3 > 0)
        {
            cols += 1;
        }
        cols += 1;
        Vector3 pos = background.transform.localPosition;
        int iW = background.width;
        for (int i = 0; i < cols; i++ )
        {
            var item = Utils.DuplicateGOB(background.gameObject, container.transform);
            pos.x += iW;
            item.transform.localPosition = pos;
        }
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Points the viewport at the UI camera before building.
        m_Viewport.sourceCamera = UIManager.inst.ui2DCamera;
        UpdateUI();
    }
    public void OnBackBtPress()
    {
        UIManager.inst.BackToPreDlg();
    }
    void UpdateUI()
    {
        System.Collections.Generic.List<KingdomHistoryPayload.KingdomHistoryData> list = KingdomHistoryPayload.Instance.Data;
        int count = list != null ? list.Count : 0;
        if (list != null && count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                var data = list[i];
                var item = GetItem();
                item.SetData(data);
                item.transform.localPosition = GetPosition(i);

                //line
                if (i < count - 1)
                {
                    // Lines run only between neighbours, so the last entry gets none.
                    var line = GetLine(i);
                    line.transform.localPosition = GetLinePosition(i);
                    var rotation = GetLineRotation(i);
                    line.transform.localRotation = Quaternion.Euler(0,0, rotation.z);
                }
            }
        }
        CreateBackgrouds(count);
        scroll.ResetPosition();
    }
    /// <summary>
    /// Even indexes sit on the top row and odd ones drop by itemGapH; e.g. index 0 is (100, 309), 1
    /// is (552, -131) and 2 is (1004, 309).
    /// </summary>
    Vector3 GetPosition(int index)
    {
        Vector3 position = _startPoint;
        position.x += index * itemGapW;
        if ((index + 1) % 2 == 0)
        {
            position.y += itemGapH;
        }
        return position;
    }
    Vector3 GetLinePosition(int index)
    {
        // Lines start 200 to the right of their item and are lowered by 120 from top-row items;
        // index 0 gives (300, 189).
        Vector3 position = GetPosition(index);
        if ((index + 1) % 2 != 0)
        {
            position.y -= 120;
        }
        position.x += 200;
        return position;
    }
    Vector3 GetLineRotation(int index)
    {
        // A top item's line turns -45 degrees, down to the next entry, and a bottom item's turns
        // +45, up.
        if ((index + 1) % 2 == 0)
        {
            return new Vector3(0, 0, 45);
        }
        return new Vector3(0, 0, -45); 
    }
    GameObject GetLine(int index)
    {
        GameObject line = NGUITools.AddChild(container, _linePrefab.gameObject);
        Utils.SetActive(line, true);
        NGUITools.SetLayer(line, container.layer);
        return line;
    }
    KingdomHistoryItem GetItem()
    {
        KingdomHistoryItem item = null;
        GameObject go = NGUITools.AddChild(container, this.itemPrefab.gameObject);
        item = go.GetComponent<KingdomHistoryItem>();
        Utils.SetActive(go, true);
        _totals.Add(item);
        return item;
    }
    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        for (int i = 0; i < _totals.Count;i++ )
        {
            _totals[i].Dispose();
        }
        _totals.Clear();
    }
}
