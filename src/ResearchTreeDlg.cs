/*
 * Draws one research tree as a scrollable grid. Each tech of the chosen tree gets a slot at its
 * row and tier, and each prerequisite is drawn as a chain of one-cell line segments from the
 * required tech's slot to the dependent one. Segments are keyed by their midpoint, so paths
 * through the same cell share one segment, and a junction circle is placed where segment ends meet
 * at a branch or turn. OnOpen stores the tree and loads its techs, and OnShow rebuilds the grid
 * and subscribes to research changes. Every change rebuilds the whole grid, and OnHide
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using I2.Loc;
using UI;
using DB;

public class ResearchTreeDlg : Dialog
{
    /// <summary>
    /// Name prefixes for grid children; the slot, line and circle names also serve as the keys of
    /// their dictionaries.
    /// </summary>
    private const string Prefix_Line = "line_";
    private const string Prefix_Slot = "slot_";
    private const string Prefix_Circle = "circle_";
    private const int Depth_Line = 14;
    private const int Depth_Circle = 15;

    /// <summary>
    /// Grid spacing in local units: column c and row r sit at (c*ColGap, r*RowGap).
    /// </summary>
    public int RowGap = 200;
    public int ColGap = 200;

    public UIScrollView scrollView;
    public Transform GridParent;
    public UIWidget DragArea;
    public GameObject LinePrefab;
    public GameObject CirclePrefab;
    public GameObject ResearchTreeSlot;
    public UILabel Title;

    private int tree;
    private Dictionary<long, Tech> Techs;
    /// <summary>
    /// Slots are keyed by slot_&lt;row&gt;_&lt;tier&gt;, segments by line_&lt;x&gt;_&lt;y&gt; of
    /// their midpoint, and circles by circle_&lt;row&gt;_&lt;col&gt;; ClearGrid empties all three.
    /// </summary>
    private Dictionary<string, TechSlot> slots = new Dictionary<string, TechSlot>();
    private Dictionary<string, SlotLine> lines = new Dictionary<string, SlotLine>();
    private Dictionary<string, SlotCircle> circles = new Dictionary<string, SlotCircle>();
    private Vector3 scrollViewPosition;
    private bool keepLastPositon;
    /// <summary>
    /// Slot of the tech now being researched, if that tech is in this tree; used to scroll to it
    /// after a rebuild.
    /// </summary>
    private GameObject researchingSlot;

    public class Parameter : Dialog.DialogParameter
    {
        public int tree;
        public bool keepLastPositon;
    }

    /// <summary>
    /// Expects a Parameter; tree is 1-based, since UpdateTechs indexes the title prefixes with
    /// tree-1.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter param = null)
    {
        base.OnOpen(param);
        ResearchTreeDlg.Parameter _param = param as ResearchTreeDlg.Parameter;
        this.gameObject.SetActive(true);
        tree = _param.tree;
        keepLastPositon = _param.keepLastPositon;
        Techs = ResearchManager.inst.TechsOfTree(tree);
    }

    /// <summary>
    /// Subscribes before rebuilding; OnHide removes the same handler, so each show/hide pair leaves
    /// no subscription behind.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        DBManager.inst.DB_Research.onDataChanged += OnDataChange;
        UpdateTechs();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_Research.onDataChanged -= OnDataChange;
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Clears keepLastPositon before going back, so the next rebuild of this instance can scroll to
    /// the researching slot again.
    /// </summary>
    public void OnBackBrnPressed()
    {
        keepLastPositon =  false;
        UIManager.inst.BackToPreDlg(null);
    }

    /// <summary>
    /// Rebuilds the grid from Techs: clears the old children, sets the title, lays out the slots
    /// and widens DragArea to the rightmost slot. Prerequisite lines are drawn only once all slots
    /// exist, because the lines look slots up by name.
    /// </summary>
    [ContextMenu("Update Tree")]
    public void UpdateTechs()
    {
        ClearGrid();
        Title.text = ScriptLocalization.Get(ResearchConst.RESEARCH_TREE_KEY_PREFIXS[tree-1] + "name", true);
        // Reset to zero so that AddSlot can widen it to the rightmost slot plus one column.
        DragArea.width = 0;
        foreach (KeyValuePair<long, Tech> pair in Techs)
        {
            AddSlot(pair.Value);
        }
            
        foreach(var pair in slots)
        {
            ConfigSlotRequire(pair.Value.CurrentTechLevel);    
        }

        // Scrolls from the reset position left by the slot's x minus 1200: a slot at x 2000 moves
        // the view 800 units left. The view is then eased back within bounds.
        if (researchingSlot!= null && !keepLastPositon)
        {
            scrollView.ResetPosition();
            scrollView.MoveRelative(Vector3.left * (researchingSlot.transform.localPosition.x - 1200));
            scrollView.RestrictWithinBounds(instant:false);
        }
    }

    /// <summary>
    /// Completed levels open the read-only info popup; any other state opens the detail dialog
    /// keyed by the level's internal ID.
    /// </summary>
    public void OnTechButtonPressed(TechLevel techLevel)
    {
        if (techLevel.IsCompleted)
        {
            ResearchDetailInfoPopup.UIParam param = new ResearchDetailInfoPopup.UIParam();
            param.techLevel = techLevel;
            UIManager.inst.OpenPopup("ResearchDetailInfoPopup", param);
        }
        else
        {
            ResearchDetailDlg.Parameter param = new ResearchDetailDlg.Parameter();
            param.techLevelInternalID = techLevel.InternalID;
            UIManager.inst.OpenDlg("Research/ResearchDetailDlg", param, true, true, true);
        }
    }

    /// <summary>
    /// Any research record change rebuilds the whole tree; researchingSlot is cleared first, so a
    /// stale slot is not used when the current research is no longer in this tree.
    /// </summary>
    private void OnDataChange(long itemID)
    {
        researchingSlot = null;
        Techs = ResearchManager.inst.TechsOfTree(tree);
        UpdateTechs();
    }

    /// <summary>
    /// Skips a tech whose row and tier are already taken, so the first one enumerated keeps the
    /// cell. Example: row 1, tier 3 with gaps of 200 lands at (600, 200).
    /// </summary>
    private void AddSlot(Tech tech)
    {
        int row = tech.Row;
        int col = tech.Tier;
        string slotName = Prefix_Slot + row + "_" + col;
        if (!slots.ContainsKey(slotName))
        {
            GameObject slot = UnityEngine.Object.Instantiate(ResearchTreeSlot);
            slot.SetActive(true);
            slot.transform.parent = this.GridParent;
            slot.transform.localPosition = new Vector3(col * ColGap, row * RowGap, 0f);
            slot.transform.localScale = Vector3.one;
            slot.name = slotName;
            var t_slot = slot.GetComponent<TechSlot>();
            t_slot.techID = tech.ID;
            t_slot.tech = tech;
            t_slot.UpdateUI();
            slot.GetComponent<UIDragScrollView>().scrollView = this.scrollView;
            slots.Add(slot.name, t_slot);
            // The width becomes the slot's x plus one column, so x 600 gives 800.
            if (slot.transform.localPosition.x > DragArea.width)
                DragArea.width = (int)(slot.transform.localPosition.x + ColGap);
            var progress = ResearchManager.inst.CurrentResearch;
            if (progress != null && progress.Tech.ID == tech.ID)
            {
                this.researchingSlot = slot;
            }
            
        }
    }

    /// <summary>
    /// Prerequisites come from the tech's level 1, so the lines show what unlocks the tech as a
    /// whole, and each required level's line is lit once that level is completed. Every required
    /// tech must have a slot in this grid, because the dictionary lookup throws
    /// KeyNotFoundException otherwise.
    /// </summary>
    private void ConfigSlotRequire(TechLevel techLevel)
    {
        var requireTechLevels = FindRequireTechLevels(ResearchManager.inst.FirstLevelOfSameTechLevel(techLevel));
        requireTechLevels.ForEach(require =>
        {
            TechSlot firstSlot = slots[Prefix_Slot + require.Tech.Row + "_" + require.Tech.Tier];
            TechSlot secondSlot = slots[Prefix_Slot + techLevel.Tech.Row + "_" + techLevel.Tech.Tier];
            AddLinesBetweenSlots(firstSlot, secondSlot, isRequireTechLevelConfirm(require));
        });
    }

    /// <summary>
    /// Same row or column gives a straight run; otherwise one step right from begin, a vertical run
    /// in that column, and a run along end's row into end.
    /// </summary>
    private void AddLinesBetweenSlots(TechSlot begin, TechSlot end, bool hightLight = false)
    {
        // Same-row runs step one column at a time from begin to end, and draw nothing when begin
        // is not left of end.
        if (begin.Row == end.Row)
        {
            for (int i = begin.Col; i < end.Col; i++)
                LineTo(begin.Row, i, end.Row, i + 1, hightLight);
        }
        else if (begin.Col == end.Col)
        {
            // Same-column runs go from the lower row to the higher, whichever slot is begin.
            int min = Mathf.Min(begin.Row, end.Row);
            int distance = Mathf.Abs(begin.Row - end.Row);
            for (int j = min; j < min + distance; j++)
                LineTo(j, begin.Col, j + 1, end.Col, hightLight);
        }
        else
        {
            // Example: begin at row 0 col 1 and end at row 2 col 4 give (0,1)-(0,2) and
            // (2,3)-(2,4), then the vertical (0,2)-(1,2) and (1,2)-(2,2), then (2,2)-(2,3).
            LineTo(begin.Row, begin.Col, begin.Row, begin.Col + 1, hightLight);
            LineTo(end.Row, end.Col - 1, end.Row, end.Col, hightLight);
            int min = Mathf.Min(begin.Row, end.Row);
            int distance = Mathf.Abs(begin.Row - end.Row);
            for (int j = min; j < min + distance; j++)
                LineTo(j, begin.Col + 1, j + 1, begin.Col + 1, hightLight);
            for (int i = begin.Col + 1; i < end.Col - 1; i++)
                LineTo(end.Row, i, end.Row, i + 1, hightLight);
        }
    }

    private void LineTo(int beginRow, int beginCol, int endRow, int endCol, bool hightLight = false)
    {
        // Midpoint of the segment in local units: (0,1)-(0,2) with gaps of 200 gives (300, 0) and
        // the name line_300_0, so any path through the same cell edge reuses it.
        Vector3 center = new Vector3((beginCol + endCol) / 2f * ColGap, (beginRow + endRow) / 2f * RowGap, 0);
        string lineName = Prefix_Line + center.x + "_" + center.y;
        // Acts when the segment is new, or when it is lit and this path is not. A shared segment
        // therefore stays lit only while every prerequisite drawn through it is completed, and a
        // dimmed one is not relit within one rebuild.
        if (!lines.ContainsKey(lineName) || (lines[lineName].HighLighted && !hightLight))
        {
            if (!lines.ContainsKey(lineName))
            {
                GameObject line = UnityEngine.Object.Instantiate(LinePrefab);
                line.name = lineName;
                line.transform.parent = this.GridParent;
                // Horizontal segments keep rotation 0; vertical ones turn 90 degrees about the z
                // axis.
                line.transform.localRotation = Quaternion.AngleAxis(beginRow == endRow ? 0 : 90, Vector3.forward);
                line.transform.localScale = Vector3.one;
                line.transform.localPosition = center;
                SlotLine slotLine = line.GetComponent<SlotLine>();
                slotLine.position = new Vector2(center.x, center.y);
                slotLine.HighLighted = hightLight;
                var sprite = line.GetComponent<UISprite>();
                sprite.width = beginRow == endRow ? ColGap + 10 : RowGap + 10;
                sprite.depth = Depth_Line;
                lines.Add(lineName, slotLine);
            }
            else
            {
                SlotLine slotLine = lines[lineName];
                slotLine.HighLighted = hightLight;
            }
            // Circles are rechecked after each change, so a later segment that turns a straight
            // pass into a junction adds the circle.
            CheckAroundLineToAddCircle(beginRow, beginCol, endRow, endCol);
        }
    }

    private void CheckAroundLineToAddCircle(int beginRow, int beginCol, int endRow, int endCol)
    {
        CheckAroundLineOneEnd(beginRow, beginCol);
        CheckAroundLineOneEnd(endRow, endCol);
    }

    /// <summary>
    /// Counts the segments whose names match this grid point shifted by each
    /// ResearchConst.Direction entry, and how many of them are lit. More than two gives a circle;
    /// exactly two gives one only when their Direction indices do not differ by 2. The circle is
    /// lit only when every counted segment is lit.
    /// </summary>
    private void CheckAroundLineOneEnd(int Row, int Col)
    {
        int count = 0;
        int highlightedCount = 0;
        List<Vector2> existedDirs = new List<Vector2>();
        for (int i = 0; i < ResearchConst.Direction.Count; i++)
        {
            string lineName = Prefix_Line +
                              ((Col + ResearchConst.Direction[i].x) * ColGap) +
                              "_" + 
                              ((Row + ResearchConst.Direction[i].y) * RowGap);
            if (lines.ContainsKey(lineName))
            {
                count++;
                if (lines[lineName].HighLighted)
                    highlightedCount++;
                existedDirs.Add(ResearchConst.Direction[i]);
            }
        }
        if (count > 2)
            AddCircle(Row, Col, highlightedCount == count);
        if (count == 2)
        {
            if (Mathf.Abs(ResearchConst.Direction.IndexOf(existedDirs[0]) - ResearchConst.Direction.IndexOf(existedDirs[1])) != 2)
                AddCircle(Row, Col, highlightedCount == count);
        }
    }

    /// <summary>
    /// Creates at most one circle per grid point; a later call for an existing circle leaves its
    /// lit state as it was.
    /// </summary>
    private void AddCircle(int Row, int Col, bool hightlight)
    {
        Vector3 loc = new Vector3(Col * ColGap, Row * RowGap, 0);
        string circleName = Prefix_Circle + Row + "_" + Col;
        if (!circles.ContainsKey(circleName))
        {
            GameObject circle = UnityEngine.Object.Instantiate(CirclePrefab);
            circle.name = circleName;
            SlotCircle slotCircle = circle.GetComponent<SlotCircle>();
            slotCircle.Enable = hightlight;
            circle.transform.parent = this.GridParent;
            circle.transform.localScale = Vector3.one;
            circle.transform.localPosition = loc;
            circles.Add(circleName, slotCircle);
        }
    }

    /// <summary>
    /// Resolves each required level ID through the manager; an unknown ID adds a null entry.
    /// </summary>
    private List<TechLevel> FindRequireTechLevels(TechLevel techLevel)
    {
        List<TechLevel> requireTechLevels = new List<TechLevel>();
        foreach (int requireTechLevelID in techLevel.RequiredTechs)
            requireTechLevels.Add(ResearchManager.inst.GetTechLevel(requireTechLevelID));
        return requireTechLevels;
    }

    private bool isRequireTechLevelConfirm(TechLevel techLevel)
    {
        return techLevel.IsCompleted;
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so childCount does not shrink during the
    /// loop and every old child is removed. The dictionaries are emptied at once, so the rebuild
    /// starts from scratch.
    /// </summary>
    private void ClearGrid()
    {
        slots.Clear();
        circles.Clear();
        lines.Clear();
        for (int i = 0; i < GridParent.childCount; i++)
        {
            UnityEngine.Object.Destroy(GridParent.GetChild(i).gameObject);
        }
    }
}
