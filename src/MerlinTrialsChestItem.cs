/*
 * Renders one trial chest whose look follows its claim state, and opens the chest popup when
 * clicked. Init takes the battle id from MerlinTrialChestItemData and asks MerlinTrialsHelper for
 * the current state. The popup's callback switches the chest to claimed when it reports success.
 */
using UnityEngine;
using UI;

public class MerlinTrialChestItemData : IComponentData
{
    public long battleId;
}

public class MerlinTrialChestItem : ComponentRenderBase
{
    public GameObject _chestCanClaim;
    public GameObject _chestClaimed;
    public GameObject _chestNotReady;
    public GameObject _effectGo;

    private long _battleId;
    private MerlinChestStatus _chestStatus;

    /// <summary>
    /// Write-only: for each of the three handled states, setting it turns on exactly one of the
    /// three chest objects, with the glow effect only when the chest can be claimed. Any other
    /// value stores the status but leaves the objects unchanged.
    /// </summary>
    public MerlinChestStatus ChestStatus
    {
        set
        {
            _chestStatus = value;
            switch (_chestStatus)
            {
                case MerlinChestStatus.can_claim:
                    {
                        _chestCanClaim.SetActive(true);
                        _chestClaimed.SetActive(false);
                        _chestNotReady.SetActive(false);
                        _effectGo.SetActive(true);
                        break;
                    }
                case MerlinChestStatus.claimed:
                    {
                        _chestCanClaim.SetActive(false);
                        _chestClaimed.SetActive(true);
                        _chestNotReady.SetActive(false);
                        _effectGo.SetActive(false);
                        break;
                    }
                case MerlinChestStatus.not_ready:
                    {
                        _chestCanClaim.SetActive(false);
                        _chestClaimed.SetActive(false);
                        _chestNotReady.SetActive(true);
                        _effectGo.SetActive(false);
                        break;
                    }
            }
        }
    }

    public override void Init()
    {
        base.Init();
        MerlinTrialChestItemData itemData = data as MerlinTrialChestItemData;
        // Data of another type leaves the previous battle id and status in place.
        if (null == itemData)
        {
            return;
        }

        _battleId = itemData.battleId;
        ChestStatus = MerlinTrialsHelper.inst.GetChestStatus(_battleId);
    }

    public void OnChestClick()
    {
        // A claimed chest only shows a toast and opens nothing.
        if (_chestStatus == MerlinChestStatus.claimed)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_trial_rewards_collect_success"), null, 3f, true);
            return;
        }

        // The battle id is also the key into the trials main config; with no entry, the click does
        // nothing.
        var mainInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(_battleId);
        if (null != mainInfo)
        {
            UIManager.inst.OpenPopup("MerlinTrials/MerlinTrialsChestPopup", new MerlinTrialsChestPopup.Parameter()
            {
                merlinMainInfo = mainInfo,
                chestStatus = _chestStatus,
                onChestCollected = (ret) =>
                {
                    if (ret)
                    {
                        ChestStatus = MerlinChestStatus.claimed;
                    }
                }
            });
        }
    }
}
