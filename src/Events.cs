using System;
using System.Collections;

/// <summary>
/// The client's event hub (GameEngine.Instance.events): mail records received or changed,
/// HUD resource taps, power gains, city renames, resource capacity changes and player stat
/// changes. Publishers call the Publish_ methods; screens and managers subscribe to the events
/// (no code raises the city rename and capacity events).
/// </summary>
public class Events
{
    public enum PlayerStat
    {
        Currency,
    }

    public class PlayerStatChangedArgs : EventArgs
    {
        public PlayerStat Stat { get; private set; }
        public long OldValue { get; private set; }
        public long NewValue { get; private set; }

        public PlayerStatChangedArgs(PlayerStat stat, long oldValue, long newValue)
        {
            Stat = stat;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    /// <summary>A mail record arrived (from a list load when the flag is set, else pushed).</summary>
    public event Action<Hashtable, bool> onReceiveMail;
    /// <summary>A record of the favourites list arrived.</summary>
    public event Action<Hashtable, bool> onReceiveFavMail;
    /// <summary>A mail record changed or was pushed anew.</summary>
    public event Action<Hashtable> onUpdateMail;
    public event Action<CityManager.ResourceTypes> onCityHUDResourceClicked;
    public event Action<long> onPowerIncreased;
    public event Action<string> OnCityRenamed;
    /// <summary>A resource's storage capacity changed: resource type and change.</summary>
    public event Action<string, int> OnResourceCapacityChanged;
    public event Action<PlayerStatChangedArgs> onPlayerStatChanged;

    public void Publish_OnReceiveMail(Hashtable mail, bool fromList)
    {
        if (onReceiveMail != null)
            onReceiveMail(mail, fromList);
    }

    public void Publish_OnReceiveFavMail(Hashtable mail, bool fromList)
    {
        if (onReceiveFavMail != null)
            onReceiveFavMail(mail, fromList);
    }

    public void Publish_OnUpdateMail(Hashtable mail)
    {
        if (onUpdateMail != null)
            onUpdateMail(mail);
    }

    public void Publish_onCityHUDResourceClicked(CityManager.ResourceTypes type)
    {
        if (onCityHUDResourceClicked != null)
            onCityHUDResourceClicked(type);
    }

    public void Publish_onPowerIncreased(long power)
    {
        if (onPowerIncreased != null)
            onPowerIncreased(power);
    }

    public void Publish_onPlayerStatChanged(PlayerStatChangedArgs args)
    {
        if (onPlayerStatChanged != null)
            onPlayerStatChanged(args);
    }
}
