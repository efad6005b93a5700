/*
 * Fills the current-round panel of an alliance activity from RoundActivityData: the progress
 * slider, the current score, one label per target score, and the reward container.
 */
using I2.Loc;
using UnityEngine;
public class AllianceActivityCurrentStepDetail : MonoBehaviour
{
    public UILabel title;
    public UISlider progressSlider;
    public UILabel[] scores;
    public UILabel currentScore;
    bool init;
    public AllianceActivityRewardContainer containter;
    ActivityBaseData data;

    public void Clear()
    {
        containter.Clear();
    }

    public void UpdateUI(ActivityBaseData data)
    {
        // Because of init this fills the panel only once. Each label reads
        // CurrentRoundTargetScores at the same index, so that list needs at least as many entries
        // as there are labels.
        if (init)
            return;
        RoundActivityData castdata = null;
        castdata = data as RoundActivityData;
        progressSlider.value = castdata.ProgressValue;
        currentScore.text = castdata.CurrentRoundScore.ToString();
        for (int i = 0; i < scores.Length; ++i)
        {
            scores[i].text = castdata.CurrentRoundTargetScores[i].ToString();
        }
        containter.Refresh(data);
        init = true;
    }

    public void OnViewPlayerScore()
    {
    }

    public void OnHowToGetPoints()
    {
    }
}
