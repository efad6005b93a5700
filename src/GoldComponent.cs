using UnityEngine;

/// <summary>
/// Shows the host player's gold, refreshing it from DB_User updates while the component is enabled;
/// a click opens the in-app store.
/// </summary>
public class GoldComponent : MonoBehaviour
{
    public UILabel current;

    void OnEnable()
    {
        current.text = Utils.FormatThousands(PlayerData.inst.hostPlayer.Currency.ToString());
        // The handler is added on every enable and removed again in OnDisable.
        DB.DBManager.inst.DB_User.onDataUpdate += OnPlayerStatChanged;
    }

    void OnDisable()
    {
        DB.DBManager.inst.DB_User.onDataUpdate -= OnPlayerStatChanged;
    }

    void OnPlayerStatChanged(long uid)
    {
        // Any exception in the lookup is swallowed, leaving the previous text in place.
        try
        {
            // Updates for other user IDs are ignored.
            if (uid == PlayerData.inst.uid)
            {
                var _player = DB.DBManager.inst.DB_User.Get(PlayerData.inst.uid);
                current.text = Utils.FormatThousands(_player.currency.gold.ToString());
            }
        }
        catch
        {
        }
    }

    public void OnClick()
    {
        OperationTrace.TraceClickGetMoreButton(base.name);
        Utils.ShowIAPStore();
    }
}
