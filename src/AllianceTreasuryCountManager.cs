using System;
using System.Collections;

/// <summary>
/// How many chests of the alliance's vault the player has not opened: set from the login data and
/// from the "alliance_treasury_vault_count" push, and told to the screens that show the count.
/// </summary>
public class AllianceTreasuryCountManager
{
    private const string PUSH_COUNT = "alliance_treasury_vault_count";

    private static AllianceTreasuryCountManager _instance;

    private int _unopenedChestCount;

    public event Action<int> OnTreasuryCountChanged;

    public static AllianceTreasuryCountManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AllianceTreasuryCountManager();
            }
            return _instance;
        }
    }

    public int UnOpenedChestCount
    {
        get { return _unopenedChestCount; }
    }

    /// <summary>
    /// Listens to the count push and to leaving the alliance; safe to call again after a restart.
    /// </summary>
    public void Init()
    {
        MessageHub.inst.GetPortByAction(PUSH_COUNT).AddEvent(OnCountPush);
        AllianceManager.Instance.onLeave -= OnLeaveAlliance;
        AllianceManager.Instance.onLeave += OnLeaveAlliance;
    }

    public void SetUnopendChestCount(int count)
    {
        if (count < 0)
        {
            count = 0;
        }
        if (count == _unopenedChestCount)
        {
            return;
        }
        _unopenedChestCount = count;
        if (OnTreasuryCountChanged != null)
        {
            OnTreasuryCountChanged(_unopenedChestCount);
        }
    }

    /// <summary>
    /// The push carries the count, alone or as {"count": n}.
    /// </summary>
    private void OnCountPush(object payload)
    {
        Hashtable table = payload as Hashtable;
        object value = table != null ? table["count"] : payload;
        int count;
        if (value != null && int.TryParse(value.ToString(), out count))
        {
            SetUnopendChestCount(count);
        }
    }

    private void OnLeaveAlliance()
    {
        SetUnopendChestCount(0);
    }
}
