/*
 * Displays one Merlin Trials history entry as a win or loss line and opens its detailed war report
 * when asked. SetData stores the entry and fills both labels, keeping only the one that matches
 * WinOrLost visible. OnDetailPress fetches the full log by its logId and passes the reply's
 * "detail" table to the war report popup.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class MerlinTrialsHistorySlot : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelWin;

    [SerializeField]
    private UILabel _labelLost;

    private MerlinTrialsPayload.HistoryData _historyData;

    public void SetData(MerlinTrialsPayload.HistoryData historyData)
    {
        _historyData = historyData;
        UpdateUI();
    }

    public void OnDetailPress()
    {
        // Pressing before SetData has run does nothing, since there is no logId to request.
        if(_historyData == null)
        {
            return;
        }

        MerlinTrialsPayload.Instance.GetWarLog(_historyData.logId, delegate (bool ret, object data) {
            if (ret)
            {
                Hashtable hash = data as Hashtable;
                if (hash != null && hash.ContainsKey("detail"))
                {
                    UIManager.inst.OpenPopup("MerlinTrials/MerlinTrialsWarReportPopup", new MerlinTrialsWarReportPopup.Parameter {
                        winWar = _historyData.WinOrLost,
                        mailData = hash["detail"] as Hashtable,
                    });
                }
            }
        });
    }

    private void UpdateUI()
    {
        if (_historyData == null)
        {
            return;
        }
        NGUITools.SetActive(_labelWin.gameObject, _historyData.WinOrLost);
        NGUITools.SetActive(_labelLost.gameObject, !_historyData.WinOrLost);

        MerlinTrialsMainInfo mainInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(_historyData.mainId);
        // Without a main config record the labels keep whatever text they had before.
        if (mainInfo != null)
        {
            // Localization placeholders: "0" is the trial group name, "1" the layer level and "2"
            // the trial index; a missing group or layer record just leaves its key out.
            Dictionary<string, string> paraDict = new Dictionary<string, string>();
            MerlinTrialsGroupInfo groupInfo = ConfigManager.inst.DB_MerlinTrialsGroup.Get(mainInfo.trialId);
            if (groupInfo != null)
            {
                paraDict.Add("0", groupInfo.LocName);
            }

            MerlinTrialsLayerInfo layerInfo = ConfigManager.inst.DB_MerlinTrialsLayer.Get(mainInfo.layerId);
            if (layerInfo != null)
            {
                paraDict.Add("1", layerInfo.level.ToString());
            }
            paraDict.Add("2", mainInfo.TrialIndex.ToString());
            string time = Utils.FormatTimeMMDDHHMMSS(_historyData.time, "-");
            // Both labels get the same time prefix followed by their description, and only one of
            // them is visible.
            _labelWin.text = string.Format("{0} {1}", time, ScriptLocalization.GetWithPara("trial_log_success_description", paraDict, true));
            _labelLost.text = string.Format("{0} {1}", time, ScriptLocalization.GetWithPara("trial_log_fail_description", paraDict, true));
        }
    }
}
