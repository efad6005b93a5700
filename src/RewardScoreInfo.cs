/*
 * Shows a score label, hidden when the score is zero, and builds the frame texture from a path.
 * Each part is skipped when its reference is not set.
 */
using UnityEngine;

public class RewardScoreInfo : MonoBehaviour {
    public class Data
    {
        public string framePath;
        public long score;
    }
    public UITexture scoreFrameTexture;
    public UILabel scoreLabel;

    public void SeedData(Data d)
    {
        if (scoreLabel != null)
        {
            scoreLabel.text = d.score.ToString();
            scoreLabel.gameObject.SetActive(d.score != 0);
        }

        if(scoreFrameTexture != null)
        {
            BuilderFactory.Instance.HandyBuild(scoreFrameTexture, d.framePath, null, false, true);
        }
    }
}
