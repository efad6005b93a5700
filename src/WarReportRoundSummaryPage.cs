using UnityEngine;
using System.Collections;
using I2.Loc;

/// <summary>
/// Battle report page that stacks one WarReportRoundEntry per round found in "battle_log".
/// </summary>
public class WarReportRoundSummaryPage : MonoBehaviour, WarReportDetailPage.IReportSubPage
{
    public UITable warReportTable;  // table containing the round summaries
    public WarReportRoundEntry roundTemplate;   // template for next round entry
    public GameObject noBattleReportMessage;    // UI block to display if no battle log
    public UIScrollView scrollView;
    public UIPanel panel;
    public EnvelopContent contentContainer;

    public GameObject layoutBackground;

    Hashtable _data;
    char _currentChar;
    System.Collections.Generic.List<WarReportRoundEntry> _roundEntries = new System.Collections.Generic.List<WarReportRoundEntry>();

    public void SetData(Hashtable data)
    {
        _data = data;

        Clear();

        // get the 'battle_log' block - if none, then no combat occured, and display special dialog
        Hashtable battleLog = _data["battle_log"] as Hashtable;
        // A missing or non-Hashtable "battle_log" means no combat happened, so the placeholder
        // message is shown instead.
        if (battleLog == null)
        {
            layoutBackground.SetActive(false);
            noBattleReportMessage.SetActive(true);
            return;
        }
        else
        {
            layoutBackground.SetActive(true);
            noBattleReportMessage.SetActive(false);
        }

        // each 'battle_log' will be broken into rounds, keyed by Round number.
        // Each round will in turn contain a list of troops - either attackers or defenders
        // for each round

        // foreach battle_log round, we create a new round template
        long playerUid = PlayerData.inst.uid;

        foreach (var roundKey in battleLog.Keys)
        {
            int roundNum = 0;
            // A round key that does not parse leaves the number at 0 in the title.
            DB.DatabaseTools.UpdateData(roundKey.ToString(), ref roundNum);

            GameObject g = NGUITools.AddChild(warReportTable.gameObject, roundTemplate.gameObject);
            WarReportRoundEntry entry = g.GetComponent<WarReportRoundEntry>();
            entry.gameObject.transform.parent = warReportTable.gameObject.transform;
            // Subscribe before SetData, since SetData triggers the entry's reposition that raises
            // OnPosition.
            entry.OnPosition += OnEntryPosition;

            entry.SetData(battleLog[roundKey] as Hashtable, playerUid, roundNum);

            // Names 'a', 'b', 'c'... keep the rounds in insertion order in the name-sorted table,
            // which may differ from round-number order because Hashtable key order is not
            // guaranteed.
            entry.name = this._currentChar.ToString();
            this._currentChar += (char)1;
            entry.gameObject.SetActive(true);

            _roundEntries.Add(entry);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        scrollView.ResetPosition();
        panel.alpha = 1f;
    }

    public void Hide()
    {
        // Hidden by near-zero alpha rather than deactivation, which keeps the page's layout alive.
        panel.alpha = 0.01f;
    }

    private void OnEntryPosition(WarReportRoundEntry entry)
    {
        entry.OnPosition -= OnEntryPosition;

        // check states
        bool allEntriesProcessed = true;
        // Checks every entry, not only the caller, because rounds can finish laying out in any
        // order.
        foreach (var e in this._roundEntries)
            allEntriesProcessed &= e.positioned;

        // Once all entries are positioned, we can start resizing the table and stuff
        if (allEntriesProcessed)
        {
            warReportTable.onReposition += OnReposition;
            warReportTable.repositionNow = true;
        }
    }

    private void OnReposition()
    {
        warReportTable.onReposition -= OnReposition;
        warReportTable.transform.localPosition = new Vector3(0, 0, 0);
        contentContainer.Execute();
        // reset the panel to the top
        scrollView.ResetPosition();
        panel.alpha = 1f;
    }

    private void Clear()
    {
        this._currentChar = 'a';

        foreach (var e in _roundEntries)
            GameObject.Destroy(e.gameObject);

        _roundEntries.Clear();
    }
}
