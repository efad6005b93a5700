/*
 * Adds the wish entry to the building's action circle and, on init, puts one wish button above the
 * building, which is removed again on dispose.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wishing well: its circle offers the wish, and the wish button (CollectionWishUI) stands over it.
/// </summary>
public class BuildingControllerWishWell : BuildingControllerNew
{
    private const string WISH_WELL_PATH = "Prefab/City/CollectionWishUI";
    GameObject m_WishButton;

    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
        // The base buttons come first and the wish entry last.
        ftl.Add(CCBPair["wish"]);
    }

    public override void InitBuilding()
    {
        base.InitBuilding();

        GameObject template = AssetManager.Instance.HandyLoad(WISH_WELL_PATH) as GameObject;
        // The !m_WishButton check stops a repeated init from making a second button.
        if (template != null && !m_WishButton)
        {
            m_WishButton = GameObject.Instantiate(template);
            m_WishButton.SetActive(true);
            m_WishButton.transform.parent = this.transform;
            // Placed 50 units above the building's origin and scaled 1.6 times on every axis.
            m_WishButton.transform.localPosition = new Vector3(0, 50, 0);
            m_WishButton.transform.localScale = new Vector3(1.6f, 1.6f, 1.6f);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        if (m_WishButton)
        {
            // Unparented before Destroy, which only takes effect at the end of the frame, so the
            // building no longer holds the button in the meantime.
            m_WishButton.transform.parent = null;
            GameObject.Destroy(m_WishButton);
            m_WishButton = null;
        }
    }
}
