/*
 * Shows a titled list of name and value rows. It reuses PlayerProfileLabelPair children left by
 * earlier calls and creates new ones from a prefab only when more rows are needed than exist. Rows
 * beyond the new count stay hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class PlayerProfileDetailTableElement : MonoBehaviour {
    private const string LABEL_PAIR_PATH = "Prefab/UI/Dialogs/PlayerProfile/LabelPair";
    public UILabel titleLabel;
    private List<NameValuePair> pairs;

    public void UpdateUI(string title, List<NameValuePair> pairs)
    {
        titleLabel.text = title;
        // Inactive children are included, so rows hidden by an earlier call are found and
        // reused.
        PlayerProfileLabelPair[] pairArray = gameObject.GetComponentsInChildren<PlayerProfileLabelPair>(true);
        // The prefab is loaded on every call, even when no new row is needed.
        GameObject LabelPairResource = AssetManager.Instance.HandyLoad(LABEL_PAIR_PATH, null) as GameObject;

        // Every row is hidden first and only the first pairs.Count are shown again; e.g. 5
        // existing rows and 3 pairs leave rows 3 and 4 hidden.
        for (int i = 0; i < pairArray.Length; i++)
        {
            pairArray[i].gameObject.SetActive(false);
        }

        for (int j = 0; j < pairs.Count; j++)
        {
            // Past the existing rows, a new child is instantiated under this object and filled
            // directly.
            if (j >= pairArray.Length)
            {
                GameObject labelPair = NGUITools.AddChild(gameObject, LabelPairResource);
                labelPair.GetComponent<PlayerProfileLabelPair>().UpdateUI(pairs[j].nameKey, pairs[j].value);
            }
            else
            {
                pairArray[j].gameObject.SetActive(true);
                pairArray[j].UpdateUI(pairs[j].nameKey, pairs[j].value);
            }
        }
    }
}
