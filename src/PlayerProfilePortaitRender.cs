using UnityEngine;

/// <summary>One portrait to choose in the portrait changer: its image (by index), highlighted while centred.</summary>
public class PlayerProfilePortaitRender : MonoBehaviour
{
    public UITexture portrait;
    public GameObject highlight;
    public int index;

    public void Init()
    {
        if (portrait != null)
            Utils.SetPortrait(portrait, DB.UserData.BuildPortraitPath(index));
        Normal();
    }

    public void HighLight()
    {
        Utils.SetActive(highlight, true);
        transform.localScale = Vector3.one * 1.1f;
    }

    public void Normal()
    {
        Utils.SetActive(highlight, false);
        transform.localScale = Vector3.one;
    }
}
