/*
 * Fills the detail pane for one emblem ID. It shows the emblem's enhance card, its benefit list
 * and an essence requirement row, then repositions the table a moment later and resets the nearest
 * parent scroll view. ID 0 hides the pane and shows the empty background instead. Dispose passes
 * the call on to the card and the benefit list.
 */
using UnityEngine;

using System.Collections.Generic;
using UICompnent;

public class DragonEmblemComposeInfo : MonoBehaviour
{
    public DragonEmblemEnhanceComponent emblemEnhanceComponent;
    public DragonEmblemEnhanceBenefits benefitContent;
    public UICompnent.RequireComponent require;
    public UITable table;
    public UIScrollView scrollView;
    public GameObject goEmptyBackground;

    private DragonEmblemInfo emblemInfo;

    public bool showOwn = true;

    public void Init(long emblemID = 0)
    {
        if (emblemID != 0)
        {
            gameObject.SetActive(true);
            goEmptyBackground.SetActive(false);
            emblemInfo = ConfigManager.inst.DB_DragonEmblem.GetInfo(emblemID);
            emblemEnhanceComponent.FeedData(new DragonEmblemComponentData(emblemInfo.internalId));

            benefitContent.Init(emblemInfo);

            var elementList = new List<RequireComponentData.RequireElement>();
            // A cost of 0 or less adds no requirement row, so the list is fed empty.
            if (emblemInfo.essenceReqToNext > 0)
            {
                // Marked owned only when the bag holds at least one of the emblem's item and
                // showOwn is set.
                bool own = ItemBag.Instance.GetItemCount(emblemInfo.itemID) > 0 && showOwn;
                elementList.Add(new RequireComponentData.RequireElement(RequireComponentData.Requirement.ESSENCE, emblemInfo.essenceReqToNext, 0, own));
            }
            require.FeedData(new RequireComponentData(BagType.None, elementList));

            // Repositioning is deferred by 0.01 seconds; the null check covers the table being
            // destroyed in the meantime.
            Utils.ExecuteInSecs(0.01f, () => 
            {
                if (table != null)
                {
                    table.Reposition();
                }
            });
            // Replaces any assigned scrollView with the nearest one found on this object or its
            // parents.
            this.scrollView = gameObject.GetComponentInParent<UIScrollView>();
            if (this.scrollView != null)
            {
                this.scrollView.ResetPosition();
            }
        }
        else
        {
            gameObject.SetActive(false);
            goEmptyBackground.SetActive(true);
        }
    }

    public void Dispose()
    {
        emblemEnhanceComponent.Dispose();
        benefitContent.Dispose();
    }

}
