using UnityEngine;

/// <summary>
/// "New skin" page of the anniversary screen: presents the anniversary lord portrait and leads to
/// the store that sells it.
/// </summary>
public class NewLordController : AnniversaryOtherController
{
    const string NEW_LORD_TEXTURE = "Texture/Anniversary/anniversary_new_lord";

    public UITexture lordTexture;

    public override void UpdateUI()
    {
        UpdatePageContent();
        if (lordTexture != null)
            BuilderFactory.Instance.HandyBuild(lordTexture, NEW_LORD_TEXTURE, null, true, false);
    }

    public override void UpdatePageContent()
    {
        base.UpdatePageContent();
        eventDescription.text = Utils.XLAT("event_1_year_celebration_new_lord_description");
        if (buttonLabel != null)
            buttonLabel.text = Utils.XLAT("id_uppercase_go");
    }

    public override void OnBtnClicked()
    {
        Utils.ShowIAPStore(null);
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        UpdateUI();
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
        if (lordTexture != null)
            BuilderFactory.Instance.Release(lordTexture);
    }
}
