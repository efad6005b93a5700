using DB;
using UnityEngine;

/// <summary>
/// A dragon knight's card in the duel comparison: portrait by gender, name, level and arena score
/// (a score below 0 hides it).
/// </summary>
public class DragonKnightPanel : MonoBehaviour
{
    public UITexture portrait;
    public UILabel knightName;
    public UILabel level;
    public UILabel score;
    public GameObject scoreRoot;

    public void SetData(DragonKnightData dkData, bool showLevelUp, long arenaScore)
    {
        if (dkData == null)
            return;
        string path = dkData.Gender == DragonKnightGender.Male ? "dk_portrait_male" : "dk_portrait_female";
        if (portrait != null)
            BuilderFactory.Instance.HandyBuild(portrait, "Texture/DragonKnight/Portrait/" + path, null, false, true, string.Empty);
        if (knightName != null)
            knightName.text = dkData.Name;
        if (level != null)
            level.text = Utils.XLAT("id_lv") + dkData.Level;
        bool hasScore = arenaScore >= 0;
        if (scoreRoot != null)
            scoreRoot.SetActive(hasScore);
        if (score != null)
        {
            score.gameObject.SetActive(hasScore);
            score.text = hasScore ? arenaScore.ToString() : string.Empty;
        }
    }
}
