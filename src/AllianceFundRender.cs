/*
 * Stores a fund count and shows it in a label beside the alliance fund texture, which is rebuilt
 * on every update.
 */
using UnityEngine;
public class AllianceFundRender : MonoBehaviour
{
    public UITexture fundImage;
    public UILabel fundCount;
    private int count;

    public void FeedData(int count)
    {
        this.count = count;
        UpdateUI();
    }

    private void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(fundImage,"Texture/Alliance/alliance_fund",null);
        fundCount.text = count.ToString();
    }
}
