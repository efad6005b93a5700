using UnityEngine;

/// <summary>
/// Writes values into its labels in order (the first value into the first label, ...).
/// </summary>
public class LabelBinder : MonoBehaviour
{
    public UILabel[] labels;

    public void SetLabels(params object[] values)
    {
        UILabel[] targets = labels != null && labels.Length > 0 ? labels : GetComponentsInChildren<UILabel>(true);
        for (int i = 0; i < targets.Length && i < values.Length; i++)
        {
            targets[i].text = values[i] == null ? string.Empty : values[i].ToString();
        }
    }
}
