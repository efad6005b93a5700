/*
 * Holds inspector references to an entry's icon, text, confirm markers and get-more button; it has
 * no logic.
 */
using UnityEngine;



public class DragonSkillRequire : MonoBehaviour {

    public UITexture iconTexture;
    public UILabel contentLabel;
    public GameObject confirmGameobjcet;
    public GameObject unconfirmGameobject;
    public UIButton getMoreButton;

    public DragonSkillRequire()
    {

    }
}
