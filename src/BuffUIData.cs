/*
 * Carries display data for one buff entry: icon, name, description, an arbitrary payload, a
 * category and a boost type. Its behaviour is virtual with empty or zero defaults (no remaining
 * time, not running, zero progress) for subclasses to override, while the title and the cooldown
 * are derived from Type.
 */
using System;
using DB;
using Kingdoms;

public class BuffUIData : IBuffUIData
{
    public string Icon { get; set; }
    public string Name { get; set; }
    public string IconPath { get; set; }
    public string Desc { get; set; }

    public object Data { get; set; }

    public BoostCategory _category = BoostCategory.none;

    public virtual string Title
    {
        get
        {
            // Alerts use one fixed key; any other type builds its key from the enum name, so
            // peaceshield looks up "peaceshield_description".
            if (Type == BoostType.alert)
            {
                return Utils.XLAT("boost_type_alert");
            }

            return Utils.XLAT(Type + "_description");
        }
    }

    public BoostCategory Category
    {
        get { return _category; }
        set { _category = value; }
    }

    private BoostType _type = BoostType.none;

    public BoostType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    public BuffUIData()
    {

    }

    /// <returns>
    /// true：if need do other thing
    /// false：nothing need to do
    /// </returns>
    public virtual bool ListenerClick()
    {
        return true;
    }

    public virtual string GetRemainDesc()
    {
        // Formats whatever RemainTime returns, so a subclass that overrides only RemainTime also
        // changes this text.
        return Utils.FormatTime(RemainTime(), true, false, true);
    }

    public virtual void OnMenuItemClick()
    {

    }

    public virtual void Refresh()
    {

    }

    public virtual long RemainTime()
    {
        return 0;
    }

    public virtual bool IsRunning()
    {
        return false;
    }

    public virtual float GetProgressValue()
    {
        return 0;
    }

    public virtual long GetLeftCdTime()
    {
        long leftCdTime = 0;

        // Only peaceshield and alert read a cooldown from the player's city data; any other type
        // gives 0.
        switch (Type)
        {
            case BoostType.peaceshield:
                leftCdTime = PlayerData.inst.playerCityData.LeftPeaceShieldCdTime;
                break;
            case BoostType.alert:
                leftCdTime = PlayerData.inst.playerCityData.LeftPeaceShieldAlertCdTime;
                break;
        }

        return leftCdTime;
    }
}
