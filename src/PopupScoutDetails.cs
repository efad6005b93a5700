/*
 * Turns the "troops" table of a scout report into display lines and draws them into one label.
 * ApplyData rebuilds Lines category by category, in the fixed Categories order, and renders them.
 * Show activates the object and renders again from the kept lines, so data applied while hidden
 * appears when shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The troop list of a scout report: each category of the report's "troops" (defending troops,
/// traps, reinforcements, rallied troops) with its units and counts. The report screen fills it
/// and shows or hides it.
/// </summary>
public class PopupScoutDetails : MonoBehaviour
{
    /// <summary>
    /// The categories read from the report, in the order they are shown; keys outside this list are
    /// not read.
    /// </summary>
    static readonly string[] Categories = { "defending_troops", "traps", "reinforcing_troops", "war_rallied_troops" };

    public UILabel contentLabel;
    public UIScrollView scrollView;

    /// <summary>
    /// Each category adds a header line holding its key and total, followed by its unit lines
    /// sorted by key.
    /// </summary>
    readonly List<KeyValuePair<string, long>> m_Lines = new List<KeyValuePair<string, long>>();

    /// <summary>
    /// The lines shown: a category's name with its total, then each of its units.
    /// </summary>
    public List<KeyValuePair<string, long>> Lines
    {
        get { return m_Lines; }
    }

    public void ApplyData(Hashtable report)
    {
        m_Lines.Clear();
        // A null report, or one without a troops table, gives no lines and an empty label.
        Hashtable troops = report != null ? report["troops"] as Hashtable : null;
        if (troops != null)
        {
            for (int i = 0; i < Categories.Length; i++)
            {
                Hashtable category = troops[Categories[i]] as Hashtable;
                // A category absent from the report adds no header.
                if (category == null)
                {
                    continue;
                }
                long total = 0;
                List<KeyValuePair<string, long>> units = new List<KeyValuePair<string, long>>();
                foreach (DictionaryEntry entry in category)
                {
                    string key = entry.Key.ToString();
                    long count;
                    // Values that are null or not whole numbers are skipped.
                    if (entry.Value == null || !long.TryParse(entry.Value.ToString(), out count))
                    {
                        continue;
                    }
                    // The "amount" entry is the category total, not a unit.
                    if (key == "amount")
                    {
                        total = count;
                        continue;
                    }
                    units.Add(new KeyValuePair<string, long>(key, count));
                }
                // With no amount, or an amount of 0, the total is the sum of the units: units of
                // 100 and 50 give 150.
                if (total == 0)
                {
                    for (int j = 0; j < units.Count; j++)
                    {
                        total += units[j].Value;
                    }
                }
                m_Lines.Add(new KeyValuePair<string, long>(Categories[i], total));
                // Ordinal sorting gives the same unit order on every device.
                units.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
                m_Lines.AddRange(units);
            }
        }
        UpdateUI();
    }

    void UpdateUI()
    {
        if (contentLabel == null)
        {
            return;
        }
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < m_Lines.Count; i++)
        {
            // A line is a header when its key is one of the categories; that choice picks both the
            // lookup key and the format.
            bool category = System.Array.IndexOf(Categories, m_Lines[i].Key) >= 0;
            // Headers look up "scout_report_" plus the category key; units look up their key plus
            // "_name"; both go through XLAT.
            string name = Utils.XLAT(category ? "scout_report_" + m_Lines[i].Key : m_Lines[i].Key + "_name");
            if (category)
            {
                // Headers are bold in NGUI markup; unit lines are indented by two spaces.
                text.AppendFormat("[b]{0}: {1}[/b]\n", name, Utils.FormatThousands(m_Lines[i].Value.ToString()));
            }
            else
            {
                text.AppendFormat("  {0}: {1}\n", name, Utils.FormatThousands(m_Lines[i].Value.ToString()));
            }
        }
        contentLabel.text = text.ToString();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        UpdateUI();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
