/*
 * Shows a fixed alliance honor texture with a count; FeedData stores the count and redraws both
 * each time.
 */
using UnityEngine;
using I2.Loc;

public class PersonalHonorRender : MonoBehaviour
{
    public UITexture honorImage;
    public UILabel honorCount;

    private int count;

    public void FeedData(int count)
    {
        this.count = count;

        UpdateUI();
    }

    private void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(honorImage, "Texture/Alliance/alliance_honor", null, true);
        honorCount.text = count.ToString();
    }
}
