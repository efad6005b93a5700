/*
 * Fills one day's progress row. It finds the trial group configured for currentDay, then shows the
 * group name, completed versus maximum count, the player's rank for that day, and a progress bar.
 * When no group matches the day, nothing changes.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class MerlinTrialsProgressSlot : MonoBehaviour
{
    public int currentDay;
    [SerializeField]
    private UILabel _curNum;
    [SerializeField]
    private UILabel _curName;
    [SerializeField]
    private UILabel _curRank;

    [SerializeField]
    private UISprite _curProgressSprite;

    private MerlinTrialsGroupInfo _groupInfo;

    public void UpdateUI()
    {
        _groupInfo = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(currentDay);
        if (_groupInfo != null)
        {
            _curName.text = _groupInfo.LocName;
            int maxNumber = ConfigManager.inst.DB_MerlinTrialsMain.GetMaxNumByGroupId(_groupInfo.internalId);
            long completeNumbers = MerlinTrialsHelper.inst.GetCompleteNumbers(currentDay);
            long completeRank = MerlinTrialsHelper.inst.GetCompleteRank(currentDay);
            _curNum.text = string.Format("{0}/{1}", completeNumbers, maxNumber);
            // A rank of zero or below shows the not-yet-appeared text. A positive rank such as 5
            // goes in as parameter "0" of the ranking template.
            _curRank.text = completeRank > 0 ? ScriptLocalization.GetWithPara("trial_ranking_status", new Dictionary<string, string> { { "0", completeRank.ToString() } }, true) : Utils.XLAT("trial_not_appeared_yet_name");

            if (maxNumber > 0)
            {
                _curProgressSprite.width = (int)(_curProgressSprite.width * (1f * completeNumbers / maxNumber));
            }
        }
    }
}
