/*
 * Holds inspector references to a reward's icon, content label and value label.
 */
using UnityEngine;

public class DragonSkillReward : MonoBehaviour {

    public UITexture iconTextrue;
    public UILabel contentLabel;
    public UILabel valueLabel;

    public DragonSkillReward()
    {

    }
}
