/*
 * Draws the banner for a wonder tile: a state line with a countdown, the owner's or king's name
 * with an alliance symbol and a dagger marker, a name color set by relation to the player, and a
 * mega-defense label. UpdateUI caches the tile and redraws everything. The one-second tick redraws
 * only the countdown and the mega-defense label, so names and colors change only on the next
 * UpdateUI.
 */
using UnityEngine;

public class PVPWonderBanner : SpriteBanner
{
    /// <summary>
    /// Each channel is a byte value divided by 255 to give the 0..1 range Color expects.
    /// </summary>
    static readonly Color playerColor = new Color(1f, 1f, (float)0xaf / 0xff, 1f);
    static readonly Color enemyColor = Color.red;
    static readonly Color allyColor = new Color((float)0x5e / 0xff, (float)0xf9 / 0xff, (float)0xf9 / 0xff, 1f);
    static readonly Color neutralColor = Color.white;

    protected TileData m_tileData;

    [SerializeField] protected GameObject m_root;
    [SerializeField] protected TextMesh m_stateName;
    [SerializeField] protected TextMesh m_remainTime;

    [SerializeField] protected GameObject m_super;
    [SerializeField] protected TextMesh m_superLabel;

    public PVPAllianceSymbol	 m_Symbol;						//联盟符号
    public GameObject            m_RootNode;
    public GameObject m_Knife;

    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += new System.Action<int>(SecondTick);
    }

    public void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= new System.Action<int>(SecondTick);
        }
    }

    protected void SecondTick(int delta)
    {
        UpdateStateUI(m_tileData);
        UpdateSuper(m_tileData);
    }

    public override void UpdateUI(TileData tile)
    {
        m_tileData = tile;
        base.UpdateUI(m_tileData);
        UpdateStateUI(m_tileData);
        UpdateBannerUI(m_tileData);
        UpdateSuper(m_tileData);
    }

    private void UpdateSuper(TileData tile)
    {
        if (tile == null)
            return;

        // Non-wonder tiles leave the label as it was; for a wonder the label shows only while its
        // remaining mega-defense time is positive.
        if (tile.WonderData == null)
            return;

        if (m_super != null)
        {
            m_super.gameObject.SetActive(true);

            int remain = SuperDefendPayload.Instance.GetRemainTime(tile, false);

            if (remain > 0)
                m_superLabel.text = Utils.XLAT("march_mega_defense_in_progress_name");
            else
                m_super.gameObject.SetActive(false);
        }
    }

    protected void UpdateStateUI(TileData tile)
    {
        if (tile == null || tile.WonderData == null)
        {
            m_root.SetActive(false);
            return;
        }

        m_root.SetActive(true);
        m_stateName.text = GetStateString(tile.WonderData);
        m_remainTime.text = GetStateLeftTime(tile.WonderData);
    }

    protected string GetStateString(DB.WonderData wonderData)
    {
        string str = string.Empty;

        // fighting shows the challenge status, protected and unOpen share the protected status,
        // and any other state shows nothing.
        switch (wonderData.State)
        {
            case "fighting":
                str = I2.Loc.ScriptLocalization.Get("throne_challenge_status", true);
                break;
            case "protected":
            case "unOpen":
                str = I2.Loc.ScriptLocalization.Get("throne_protected_status", true);
                break;
        }

        return str;
    }

    protected string GetStateLeftTime(DB.WonderData wonderData)
    {
        string str = string.Empty;

        // A fight with no owning alliance shows no countdown.
        if (wonderData.State == "fighting" && wonderData.OWNER_ALLIANCE_ID == 0)
        {
            str = string.Empty;
        }
        else
        {
            // StateChangeTime is cast to int before subtracting. A change due 90 after now gives
            // 90, formatted; a time already past gives empty.
            int remainTime = (int)wonderData.StateChangeTime - NetServerTime.inst.ServerTimestamp;

            str = remainTime <= 0 ? string.Empty : Utils.FormatTime(remainTime, true, false, true);
        }

        return str;
    }

    public void UpdateBannerUI(TileData tile)
    {
        DB.UserData user = tile.UserData;
        DB.WonderData wonder = tile.WonderData;

        // The name root shows when the tile has an owner, and also for a protected wonder even
        // without one.
        m_RootNode.SetActive(tile.OwnerID != 0);

        if (wonder != null && wonder.State == "protected")
        {
            m_RootNode.SetActive(true);
        }

        string allianceAcronym = string.Empty;

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(tile.AllianceID);

        // An ownerless protected wonder falls back to the recorded king and king alliance for its
        // name and symbol.
        if (user == null && wonder != null && wonder.State == "protected")
        {
            user = DB.DBManager.inst.DB_User.Get(wonder.KING_UID);
            allianceData = DB.DBManager.inst.DB_Alliance.Get(wonder.KING_ALLIANCE_ID);
        }

        if (allianceData != null)
        {
            allianceAcronym = string.Format("({0})", allianceData.allianceAcronym);
            m_Symbol.gameObject.SetActive(true);
            m_Symbol.SetSymbols(allianceData.allianceSymbolCode);
        }
        else
        {
            m_Symbol.gameObject.SetActive(false);
        }

        string userNameKWithK = string.Empty;

        if (user != null)
        {
            userNameKWithK = user.userName;
            // 用户是外国人而且不是自己
            if ((user.IsForeigner && tile.OwnerID != PlayerData.inst.uid) || user.IsPit)
            {
                // Adds a kingdom suffix, so a user in world 12 shows as name.k12; pit users get it
                // even when they are the player.
                userNameKWithK += ".k" + user.world_id;
            }
        }

        this.Name = allianceAcronym + userNameKWithK;

        // 显示匕首
        m_Knife.SetActive(user != null && (user.IsForeigner || user.IsPit));

        UpdateNameColor(tile);

        if (m_NameRenderer)
        {
            // The symbol and dagger are placed from the name's rendered bounds, converted to the
            // label's local space, 50 units outside the left and right edges, so they follow the
            // name's width.
            Bounds bounds = m_NameRenderer.bounds;

            //卷轴左对称
            Vector3 min_l = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z);
            min_l = m_NameLabel.transform.InverseTransformPoint(min_l);
            min_l.x = min_l.x - 50f;
            m_Symbol.transform.localPosition = min_l;


            //右对称
            Vector3 max_r = new Vector3(bounds.max.x, bounds.center.y, bounds.center.z);
            max_r = m_NameLabel.transform.InverseTransformPoint(max_r);
            max_r.x = max_r.x + 50f;
            m_Knife.transform.localPosition = max_r;
        }
    }

    /// <summary>
    /// Color order: the player's own tile first, then same alliance (only when the player has an
    /// alliance), then foreign users as enemies, else neutral. It reads tile.UserData, so the king
    /// fallback used for the name does not affect the color.
    /// </summary>
    private void UpdateNameColor(TileData tile)
    {
        if (tile.OwnerID == PlayerData.inst.uid)
        {
            m_NameLabel.color = playerColor;
        }
        else
        {
            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
            {
                if (tile.AllianceID == PlayerData.inst.allianceId)
                {
                    m_NameLabel.color = allyColor;
                }
                else
                {
                    DB.UserData user = tile.UserData;
                    if (user != null && user.IsForeigner)
                    {
                        m_NameLabel.color = enemyColor;
                    }
                    else
                    {
                        m_NameLabel.color = neutralColor;
                    }
                }
            }
            else
            {
                DB.UserData user = tile.UserData;
                if (user != null && user.IsForeigner)
                {
                    m_NameLabel.color = enemyColor;
                }
                else
                {
                    m_NameLabel.color = neutralColor;
                }
            }
        }
    }
}
