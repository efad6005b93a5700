/*
 * Shows one chest node on the rebate progress bar: opened when its tier is collected, closed
 * otherwise. An uncollected tier whose target the recharged amount has reached gets a
 * normal-coloured closed chest and a playing effect, and any other tier a greyed one with the
 * effect stopped; the node also shows the tier's target amount.
 */
using UnityEngine;

public class CallbackRebateChestInfo : MonoBehaviour
{
    public GameObject openedBox;
    public GameObject closedBox;
    public GameObject canCollectEffect;
    public UISprite borderPrefab;
    public UILabel boxTargetCount;

    public void SetData(RebateByRechargeRewards rebateRewards)
    {
        // A null tier leaves the node as it was created.
        if (rebateRewards != null)
        {
            if (rebateRewards.Rebated)
            {
                NGUITools.SetActive(openedBox, true);
                NGUITools.SetActive(closedBox, false);
            }
            else
            {
                NGUITools.SetActive(openedBox, false);
                NGUITools.SetActive(closedBox, true);
            }

            if (!rebateRewards.Rebated && GloryCallbackActivityPayload.Instance.RechargeCallbackData.RechargedAmount >= rebateRewards.TargetRechargeAmount)
            {
                Utils.PlayParticles(canCollectEffect);
                GreyUtility.Normal(closedBox);
            }
            else
            {
                Utils.StopParticles(canCollectEffect, true);
                GreyUtility.Grey(closedBox);
            }

            boxTargetCount.text = Utils.FormatThousands(rebateRewards.TargetRechargeAmount.ToString());
        }
    }
}
