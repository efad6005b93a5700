/*
 * Sets up one chest marker on the dialog's progress bar from a reward step; a null step changes
 * nothing. The opened box shows once the step is collected, and the closed box shows otherwise.
 * The closed box plays its particles and is un-greyed only while the recharge total reaches the
 * target and the step is uncollected. The label shows the target.
 */
using UnityEngine;

public class RebateChestInfo : MonoBehaviour
{
    public GameObject openedBox;
    public GameObject closedBox;
    public GameObject canCollectEffect;
    public UISprite borderPrefab;
    public UILabel boxTargetCount;

    public void SetData(RebateByRechargeRewards rebateRewards)
    {
        if (rebateRewards != null)
        {
            // Rewards had been collected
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

            // can be collected
            if (!rebateRewards.Rebated && RebateByRechargePayload.Instance.RechargedAmount >= rebateRewards.TargetRechargeAmount)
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
