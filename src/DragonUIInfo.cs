/*
 * Shows a dragon's icon and skills, its owner's name, level and troop count taken from a march,
 * and a countdown while the dragon is in phantom form. When an end timestamp above 0 is given,
 * OnSecond is subscribed to the Oscillator's second event. It redraws the remaining time against
 * server time and hides the whole object once that time has passed. Clear unsubscribes and
 * releases the icon and the skill group, and it is the only member here that stops the ticks.
 */
using UnityEngine;
using DB;

public class DragonUIInfo : MonoBehaviour
{
    public UILabel dragonOwnerName;
    public UILabel dragonOwnerLevel;
    public UILabel dragonOwnerTroopsCount;
    public UILabel labelPhantomLeftTime;

    public Icon dragonIcon;
    public IconGroup skillGroup;

    /// <summary>
    /// Server timestamp at which the phantom form ends; OnSecond subtracts the server time from it.
    /// </summary>
    private long phantomEndTime;

    /// <summary>
    /// Hides the object when the dragon is not in the local database. The icon uses the given
    /// tendency and level, not the stored record, and takes the phantom variant whenever
    /// phantomEndTime is positive.
    /// </summary>
    public void SetDragon(long dragonId, string skillType, int tendency, long level, long phantomEndTime)
    {
        DragonData data = DBManager.inst.DB_Dragon.Get(dragonId);
        if (data == null)
        {
            NGUITools.SetActive(this.gameObject, false);
            return;
        }

        NGUITools.SetActive(this.gameObject, true);
        this.phantomEndTime = phantomEndTime;
        if (phantomEndTime > 0)
        {
            Oscillator.Instance.secondEvent += OnSecond;
        }

        string iconPath = DragonUtils.GetDragonIconPath(tendency, level, phantomEndTime > 0);
        dragonIcon.SetSingleData(level.ToString(), iconPath);

        var dragonSkill = DragonUtils.GetSkillIconData(skillType, dragonId, true);
        skillGroup.CreateIcon(dragonSkill);
    }

    /// <summary>
    /// Shows the stored dragon record only: a plain icon, with no skills and no countdown.
    /// </summary>
    public void JustShow(long dragonId)
    {
        DragonData data = DBManager.inst.DB_Dragon.Get(dragonId);
        if (data == null)
        {
            NGUITools.SetActive(this.gameObject, false);
            return;
        }

        NGUITools.SetActive(this.gameObject, true);

        string iconPath = DragonUtils.GetDragonIconPath((int)data.tendency, data.Level, false);
        dragonIcon.SetSingleData(data.Level.ToString(), iconPath);
    }

    /// <summary>
    /// Each label is optional and is skipped when not assigned. When the march is not in the local
    /// database, nothing changes, including the countdown.
    /// </summary>
    public void SetDragonOwnerData(long marchId, long endTime)
    {
        MarchData march = DBManager.inst.DB_March.Get(marchId);
        if (march != null)
        {
            if (dragonOwnerName != null)
            {
                UserData user = DBManager.inst.DB_User.Get(march.ownerUid);
                dragonOwnerName.text = user != null ? user.userName : string.Empty;
            }
            if (dragonOwnerLevel != null)
            {
                HeroData hero = DBManager.inst.DB_hero.Get(march.ownerUid);
                dragonOwnerLevel.text = hero != null ? Utils.XLAT("id_lv") + hero.level.ToString() : string.Empty;
            }
            if (dragonOwnerTroopsCount != null)
            {
                dragonOwnerTroopsCount.text = Utils.XLAT("alliance_fort_troops") + Utils.FormatThousands(march.troopsInfo.totalCount.ToString());
            }

            // OnSecond treats this value as an end timestamp, not a
            // duration.
            phantomEndTime = endTime;
            if (endTime > 0)
            {
                Oscillator.Instance.secondEvent += OnSecond;
            }
        }
    }

    public void Clear()
    {
        Oscillator.Instance.secondEvent -= OnSecond;
        if (dragonIcon != null)
        {
            dragonIcon.Dispose();
        }
        if (skillGroup != null)
        {
            skillGroup.Clear();
        }
    }

    /// <summary>
    /// With phantomEndTime 1000 and server time 940, 60 seconds remain and FormatTime1 shows them;
    /// 0 still shows because the test is &gt;= 0, and at 1001 the result is -1 and the object is
    /// hidden.
    /// </summary>
    void OnSecond(int second)
    {
        long leftTime = phantomEndTime - NetServerTime.inst.ServerTimestamp;
        if (leftTime >= 0)
        {
            if (labelPhantomLeftTime != null)
            {
                Utils.SetActive(labelPhantomLeftTime.gameObject, true);
                labelPhantomLeftTime.text = Utils.FormatTime1(leftTime);
            }
        }
        else
        {
            if (labelPhantomLeftTime != null)
                Utils.SetActive(gameObject, false);
        }
    }
}
