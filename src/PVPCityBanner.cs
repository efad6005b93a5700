/*
 * Builds the world-map banner for a city tile. UpdateUI reads the tile, its alliance, its city and
 * its owner data, then sets the name text and color, the alliance symbol, the scout flag, the
 * knife marker, the lord-title board and the alliance-war flag. Title and artifact icons go into a
 * list that a three-second timer cycles through one entry at a time, and RefreshIcon switches on
 * the matching effect roots and the protection-time row for that entry. Placing the symbol, scout
 * flag and knife depends on the name's rendered bounds, so it waits for the next Update after
 * UpdateUI and is redone on every timer tick.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;

public class PVPCityBanner : SpriteBanner
{
    public UITexture m_BackgroundLordTitle;
    public PVPAllianceSymbol m_Symbol;
    public GameObject m_Knife;
    public SpriteRenderer m_titleIcon;
    public SpriteRenderer m_titleBackground;
    public GameObject m_titleRoot;
    public GameObject m_kingTitleEffetRoot;
    public GameObject m_positiveTitleEffectRoot;
    public GameObject m_negativeTitleEffectRoot;
    public GameObject m_artifactEffectRoot;
    public Transform m_allianceBuffIconRoot;
    public Transform m_buffPosition;
    public GameObject m_leftProtectTimeRoot;
    public TextMesh m_textLeftProtectTime;
    public SpriteRenderer m_artifactBackground;
    public GameObject m_scoutFlagRoot;
    public GameObject m_allianceWarRoot;

    /// <summary>
    /// Holds the sprites made for the title, background and artifact icons, so OnDisable can
    /// destroy them all together.
    /// </summary>
    protected SpriteCreator m_spriteCreator = new SpriteCreator();

    /// <summary>
    /// Tells RefreshIcon which effect root to show for an icon entry; this class never assigns None
    /// to an entry.
    /// </summary>
    protected enum EffectType
    {
        None,
        TitleKing,
        TitleNegative,
        TitlePositive,
        Artifact
    }

    /// <summary>
    /// One entry in the rotating icon list. BGSprite is set only for positive and negative titles,
    /// and ArtifactData only for Artifact entries.
    /// </summary>
    protected class IconRefreshData
    {
        public EffectType EffectType;
        public string SpriteName;
        public string BGSprite;
        public ArtifactData ArtifactData;
    }

    /// <summary>
    /// Index of the entry on show. Each tick raises it, and RefreshIcon sets it back to 0 when it
    /// reaches the count; with 3 entries the ticks show entries 1, 2, then 0.
    /// </summary>
    protected int m_iconExchangeIndex;
    protected List<IconRefreshData> m_allIconRefreshData = new List<IconRefreshData>();

    /// <summary>
    /// True only while the entry on show is an artifact with protection time left;
    /// RefreshLeftProtectTime does nothing unless it is set.
    /// </summary>
    protected bool m_needRefreshLeftProtectTime;

    /// <summary>
    /// One-shot request from UpdateUI for Update to place the symbol and knife once the new name
    /// text has its bounds.
    /// </summary>
    protected bool m_UpdateAnchor;

    protected Renderer _nameRender;
    protected UISpriteMesh _uiSpriteMesh;
    protected TileData m_tileData;

    /// <summary>
    /// playerColor marks the local player's city and allyColor a city of the same alliance;
    /// enemyColor and neutralColor are chosen by the alliance-war and foreigner rules below.
    /// </summary>
    private readonly static Color playerColor = new Color(1f, 1f, 0.6862745f);
    private readonly static Color enemyColor = Color.red;
    private readonly static Color allyColor = new Color(0.36862746f, 0.9764706f, 0.9764706f);
    private readonly static Color neutralColor = Color.white;

    public void OnEnable()
    {
        // Each enable adds the handler once, and OnDisable removes the same handler, so repeated
        // enable and disable cycles do not stack subscriptions.
        Oscillator.Instance.threeSecondEvent += OnTimerExchangeIcon;
    }

    public void OnDisable()
    {
        // Instance is read only when IsAvailable reports true.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.threeSecondEvent -= OnTimerExchangeIcon;
        }

        // Frees every sprite made for this banner; RefreshIcon makes them again the next time it
        // runs.
        m_spriteCreator.DestroyAllCreated();
    }

    /// <summary>
    /// Timer handler. It moves to the next icon, with RefreshIcon taking care of the wrap, then
    /// checks the scout flag again and redoes the layout.
    /// </summary>
    protected void OnTimerExchangeIcon()
    {
        ++m_iconExchangeIndex;

        RefreshIcon();

        RefreshScoutStatus();
    }

    /// <summary>
    /// Shows the remaining protection as formatted time for the artifact on show. Once that time is
    /// no longer positive it hides the row instead.
    /// </summary>
    protected void RefreshLeftProtectTime(int delta)
    {
        if (!m_needRefreshLeftProtectTime)
        {
            return;
        }

        // The index is only wrapped inside RefreshIcon, so the read is guarded against running
        // past the list.
        if (m_iconExchangeIndex < m_allIconRefreshData.Count)
        {
            var data = m_allIconRefreshData[m_iconExchangeIndex];

            if (data.EffectType == EffectType.Artifact)
            {
                if (data.ArtifactData.ProtectedLeftTime > 0)
                {
                    m_textLeftProtectTime.text = Utils.FormatTime(data.ArtifactData.ProtectedLeftTime, false, false, true);
                }
                else
                {
                    m_leftProtectTimeRoot.SetActive(false);
                }
            }

        }
    }

    protected void RefreshIcon()
    {
        // Cleared first, so a flag left by a previous artifact entry cannot drive the countdown
        // for a title entry or for an empty list.
        m_needRefreshLeftProtectTime = false;

        // With an empty list the icon and effect roots keep their last state; UpdateUI then hides
        // m_titleRoot, since neither the title flag nor the artifact flag is set.
        if (m_allIconRefreshData.Count <= 0)
        {
            return;
        }

        // Wraps a stale or advanced index: with 2 entries, an index of 2 becomes 0.
        if (m_iconExchangeIndex >= m_allIconRefreshData.Count)
        {
            m_iconExchangeIndex = 0;
        }

        IconRefreshData data = m_allIconRefreshData[m_iconExchangeIndex];

        m_titleIcon.sprite = m_spriteCreator.CreateSprite(data.SpriteName);

        // For each entry type exactly one effect flag becomes true. The background is also shown
        // for positive and negative titles, because those entries carry a BGSprite.
        bool kingTitleEffectActived = false;
        bool positiveTitleEffectActived = false;
        bool negativeTitleEffectActived = false;
        bool titleBackgroundActived = false;
        bool artifactEffectActived = false;

        if(data.EffectType == EffectType.TitleKing)
        {
            kingTitleEffectActived = true;
        }
        
        if(data.EffectType == EffectType.TitlePositive)
        {
            positiveTitleEffectActived = true;
            titleBackgroundActived = true;
        }
        
        if(data.EffectType == EffectType.TitleNegative)
        {
            negativeTitleEffectActived = true;
            titleBackgroundActived = true;
        }
        
        if(data.EffectType == EffectType.Artifact)
        {
            artifactEffectActived = true;
        }

        m_kingTitleEffetRoot.SetActive(kingTitleEffectActived);
        m_titleBackground.gameObject.SetActive(titleBackgroundActived);
        m_negativeTitleEffectRoot.SetActive(negativeTitleEffectActived);
        m_positiveTitleEffectRoot.SetActive(positiveTitleEffectActived);

        // The artifact root is optional. When it is present, its frame sprite is set on every
        // refresh, whatever the entry type.
        if (m_artifactEffectRoot)
        {
            m_artifactEffectRoot.SetActive(artifactEffectActived);
            m_artifactBackground.sprite = m_spriteCreator.CreateSprite("Texture/Equipment/frame_equipment_5");
        }

        if (titleBackgroundActived)
        {
            m_titleBackground.sprite = m_spriteCreator.CreateSprite(data.BGSprite);
        }

        // The row first shows the translated "id_protected" text, and RefreshLeftProtectTime later
        // replaces it with the countdown.
        if (data.EffectType == EffectType.Artifact && data.ArtifactData != null && data.ArtifactData.ProtectedLeftTime > 0)
        {
            m_needRefreshLeftProtectTime = true;
            m_leftProtectTimeRoot.SetActive(true);

            m_textLeftProtectTime.text = Utils.XLAT("id_protected");
        }
        else
        {
            m_leftProtectTimeRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds all banner state from the tile. The icon list is cleared before the City check, so
    /// a tile that is not a city ends with an empty list and nothing else beyond the base update.
    /// </summary>
    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        m_tileData = tile;

        m_allIconRefreshData.Clear();

        if (tile.TileType == TileType.City)
        {
            string symbolCode = string.Empty;
            string ownerName = tile.OwnerName;

            AllianceData alliance = DBManager.inst.DB_Alliance.Get(tile.AllianceID);

            if (alliance != null)
            {
                // The acronym in parentheses goes in front of the owner's name, e.g. acronym "ABC"
                // and owner "Bob" give "(ABC)Bob".
                symbolCode = $"({alliance.allianceAcronym})";
                m_Symbol.gameObject.SetActive(true);
                m_Symbol.SetSymbols(alliance.allianceSymbolCode);
            }
            else
            {
                m_Symbol.gameObject.SetActive(false);
            }

            if (tile.ScoutData != null && tile.ScoutData.HasAvailableScoutReport)
            {
                NGUITools.SetActive(m_scoutFlagRoot, true);
            }else
            {
                NGUITools.SetActive(m_scoutFlagRoot, false);
            }

            // The stronghold level becomes the Level text. With no city record, Level keeps its
            // previous value.
            CityData cityData = DBManager.inst.DB_City.Get(tile.CityID);

            if(cityData != null)
            {
                long level = cityData.buildings.level_stronghold;
                Level = level.ToString();
            }
                

            string name = string.Empty;
            // For the player's own city, the translated label replaces the acronym and name.
            if (tile.OwnerID == PlayerData.inst.uid)
            {
                name = Utils.XLAT("id_my_city");
            }
            else
            {
                name = symbolCode + ownerName;
            }

            // The layout waits for Update because it reads the name renderer's bounds.
            m_UpdateAnchor = true;

            // 头衔相关
            bool titleIconIsActived = false;
            bool artifactActived = false;

            UserData userData = tile.UserData;

            if (userData != null)
            {
                // A title of 0 means no title. King is checked first, so it wins over the other
                // kinds. A title missing from config counts as negative, since a positive title
                // needs titleType 0.
                if (userData.Title != 0)
                {
                    var titleData = ConfigManager.inst.DB_WonderTitle.Get(userData.Title.ToString());
                    bool isPostiveTitle = titleData != null && titleData.titleType == 0;

                    if (userData.Title == WonderTitleInfo.KING_ID)
                    {
                        m_allIconRefreshData.Add(new IconRefreshData()
                        {
                            SpriteName = userData.TitleIconPath,
                            EffectType = EffectType.TitleKing
                        });
                    }
                    else if (isPostiveTitle)
                    {
                        m_allIconRefreshData.Add(new IconRefreshData()
                        {
                            SpriteName = userData.TitleIconPath,
                            EffectType = EffectType.TitlePositive,
                            BGSprite = userData.TitleBgPath
                        });
                    }
                    else
                    {
                        m_allIconRefreshData.Add(new IconRefreshData()
                        {
                            SpriteName = userData.TitleIconPath,
                            EffectType = EffectType.TitleNegative,
                            BGSprite = userData.TitleBgPath
                        });
                    }

                    titleIconIsActived = true;
                }

                // Adds the owner's world id, e.g. world 12 turns "Bob" into "Bob.k12". This
                // happens for foreigners when the city is not the viewer's own, for pit users,
                // and, while the local player has joined the alliance war, for members of another
                // alliance in the same war group.
                if ((userData.IsForeigner && tile.OwnerID != PlayerData.inst.uid) || userData.IsPit ||
                    (AllianceWarPayload.Instance.IsPlayerCurrentJoined(0) &&
                     PlayerData.inst.userData.AcGroupId == userData.AcGroupId && PlayerData.inst.userData.AcAllianceId != userData.AcAllianceId))
                {
                    name += ".k" + userData.world_id;
                }
            }
            Name = name;

            // The knife marks foreign or pit owners, but UpdateNameColor and UpdateAllianceWarFlag
            // may hide it again later in this call.
            m_Knife.SetActive(userData != null && (userData.IsForeigner || userData.IsPit));

            // Both backgrounds are hidden first; when there is no user data, neither one is shown
            // again.
            NGUITools.SetActive(m_Background.gameObject, false);
            NGUITools.SetActive(m_BackgroundLordTitle.gameObject, false);
            if (userData != null)
            {
                string icon = string.Empty;
                bool icon_founded = false;

                LordTitleMainInfo lordtitleinfo = ConfigManager.inst.DB_LordTitleMain.Get(userData.LordTitle);

                if (lordtitleinfo != null)
                {
                    icon_founded = BundleManager.Instance.IsFileCached("Texture/LordTitle/" + lordtitleinfo.NameBoardIcon);
                    icon = lordtitleinfo.BoardIconPath;
                }

                // The lord-title board is used only when the owner has a title and its texture is
                // already cached; in every other case the plain background is shown.
                if (userData.LordTitle > 0 && icon_founded)
                {
                    NGUITools.SetActive(m_BackgroundLordTitle.gameObject, true);
                    MarksmanPayload.Instance.FeedMarksmanTexture(m_BackgroundLordTitle, icon);
                }
                else
                {
                    NGUITools.SetActive(m_Background.gameObject, true);
                }
            }
            // 神器相关
            if (cityData != null)
            {
                if (userData != null)
                {
                    // Each artifact id on the city is looked up in the owner's world. Entries with
                    // missing dynamic or static data, or with position 1, are skipped. Every
                    // remaining artifact adds an Artifact entry after any title entry.
                    for (int i = 0; i < cityData.Artifacts.Count; ++i)
                    {
                        int artifactId = cityData.Artifacts[i];

                        var artifactData = DBManager.inst.DB_Artifact.Get(userData.world_id, artifactId);

                        if (artifactData != null)
                        {
                            var staticData = ConfigManager.inst.DB_Artifact.Get(artifactData.ArtifactId);

                            // 城徽不处理
                            if (staticData != null && staticData.position != 1)
                            {
                                artifactActived = true;
                                m_allIconRefreshData.Add(new IconRefreshData()
                                {
                                    SpriteName = staticData.ImagePath,
                                    EffectType = EffectType.Artifact,
                                    ArtifactData = artifactData
                                });
                            }
                        }
                    }
                }
            }

            // Shows the current entry. The index is not reset, so after a rebuild the rotation
            // carries on from the old index and wraps if the list has shrunk.
            RefreshIcon();

            // When the title root is visible, the buff icons move to m_buffPosition; otherwise
            // they take the title icon's place.
            m_titleRoot.SetActive(titleIconIsActived || artifactActived);

            if (titleIconIsActived || artifactActived)
            {
                m_allianceBuffIconRoot.position = m_buffPosition.position;
            }
            else
            {
                m_allianceBuffIconRoot.position = m_titleIcon.transform.position;
            }

            // Called after the knife is set, because both methods can hide it again.
            UpdateNameColor(tile);
            UpdateAllianceWarFlag(tile);
        }
    }

    /// <summary>
    /// Uses up the one-shot anchor flag, so the layout runs once per UpdateUI and not on every
    /// frame.
    /// </summary>
    private void Update()
    {
        if (m_UpdateAnchor)
        {
            m_UpdateAnchor = false;
            UpdateSymbolAndKnifePosition();
        }
    }

    /// <summary>
    /// Reads the scout report again from the stored tile, so the flag can change between UpdateUI
    /// calls. The layout is redone even when no tile has been stored yet.
    /// </summary>
    private void RefreshScoutStatus()
    {
        if(m_tileData != null)
        {
            if (m_tileData.ScoutData != null && m_tileData.ScoutData.HasAvailableScoutReport)
            {
                NGUITools.SetActive(m_scoutFlagRoot, true);
            }
            else
            {
                NGUITools.SetActive(m_scoutFlagRoot, false);
            }
        }

        UpdateSymbolAndKnifePosition();
    }

    /// <summary>
    /// Works in the name label's local space, placing the symbol left of the name and the knife
    /// right of it. If the left edge is at x -100, the base point is -130. With the scout flag
    /// active, the flag goes to -130 and the symbol to -195. With the flag inactive, the symbol
    /// goes to -150, and with no flag object it stays at -130. A right edge at 100 puts the knife
    /// at 150.
    /// </summary>
    private void UpdateSymbolAndKnifePosition()
    {
        if (m_NameRenderer)
        {
            Bounds box = m_NameRenderer.bounds;
            Vector3 pos = new Vector3(box.min.x, box.center.y, box.center.z);
            pos = m_NameLabel.transform.InverseTransformPoint(pos);
            pos.x = pos.x - 30;
            if (m_scoutFlagRoot)
            {
                if (m_scoutFlagRoot.activeInHierarchy)
                {
                    m_scoutFlagRoot.transform.localPosition = pos;
                    pos.x = pos.x - 65;
                }else
                {
                    pos.x = pos.x - 20;
                }
            }

            m_Symbol.transform.localPosition = pos;

            Vector3 pos1 = new Vector3(box.max.x, box.center.y, box.center.z);
            pos1 = m_NameLabel.transform.InverseTransformPoint(pos1);
            pos1.x = pos1.x + 50;
            m_Knife.transform.localPosition = pos1;
        }
    }

    /// <summary>
    /// Colors the names of cities outside the player's alliance. A foreigner in a different
    /// alliance-war group, with both groups above zero, is neutral, and any other foreigner is
    /// enemy. Other owners are enemy when the alliance-war rules allow attacking the tile, and
    /// neutral otherwise.
    /// </summary>
    void CheckOtherAllianceNameColor(TileData tile)
    {
        UserData user = tile.UserData;
        if (user != null && user.IsForeigner)
        {
            if (PlayerData.inst.userData.AcGroupId > 0 && user.AcGroupId > 0 && PlayerData.inst.userData.AcGroupId != user.AcGroupId)
            {
                m_NameLabel.color = neutralColor;
            }
            else
            {
                m_NameLabel.color = enemyColor;
            }
        }
        else if (AllianceWarPayload.Instance.CanAttackTargetTile(tile))
        {
            m_NameLabel.color = enemyColor;
        }
        else
        {
            m_NameLabel.color = neutralColor;
        }
    }

    /// <summary>
    /// Order of choice: the player's own city, then the same alliance (only if the player has
    /// alliance data), then the rules for other alliances.
    /// </summary>
    void UpdateNameColor(TileData tile)
    {
        if (tile.OwnerID == PlayerData.inst.uid)
        {
            m_NameLabel.color = playerColor;
        }
        else
        {
            var alliance = PlayerData.inst.allianceData;
            if (alliance != null)
            {
                if (tile.AllianceID == PlayerData.inst.allianceId)
                {
                    m_NameLabel.color = allyColor;
                }
                else
                {
                    CheckOtherAllianceNameColor(tile);
                }
            }
            else
            {
                CheckOtherAllianceNameColor(tile);
            }
            //hack pvp mode
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && tile.UserData != null
            && tile.UserData.IsForeigner && tile.Location.K == PlayerData.inst.userData.world_id
            && tile.UserData.AcGroupId > 0 && tile.UserData.AcGroupId != PlayerData.inst.userData.AcGroupId)
            {
                // In PVP mode, a foreign owner whose tile lies in the local player's world and who
                // belongs to a different war group above zero is shown neutral without the knife,
                // overriding the color picked above.
                m_NameLabel.color = neutralColor;
                NGUITools.SetActive(m_Knife, false);
            }
        }
    }

    /// <summary>
    /// Shows the war flag only for owners in the same war group as the local player, with a group
    /// above zero. It hides the knife and places the flag 25 units right of the name's right edge,
    /// keeping the flag's own y and z.
    /// </summary>
    void UpdateAllianceWarFlag(TileData tile)
    {
        NGUITools.SetActive(m_allianceWarRoot, false);
        if (tile.UserData != null && tile.UserData.AcGroupId > 0 && tile.UserData.AcGroupId == PlayerData.inst.userData.AcGroupId)
        {
            NGUITools.SetActive(m_allianceWarRoot, true);
            NGUITools.SetActive(m_Knife, false);
            // The name renderer is looked up once and then reused from _nameRender.
            if (_nameRender == null && m_NameLabel != null)
            {
                _nameRender = m_NameLabel.GetComponent<Renderer>();
            }
            if (_nameRender)
            {
                Bounds box = _nameRender.bounds;
                Vector3 pos = new Vector3(box.max.x, box.center.y, box.center.z);
                pos = m_NameLabel.transform.InverseTransformPoint(pos);
                pos.x = pos.x + 25;
                pos.y = m_allianceWarRoot.transform.localPosition.y;
                pos.z = m_allianceWarRoot.transform.localPosition.z;
                m_allianceWarRoot.transform.localPosition = pos;
            }
            if (_uiSpriteMesh == null && m_allianceWarRoot != null)
            {
                _uiSpriteMesh = m_allianceWarRoot.GetComponentInChildren<UISpriteMesh>();
            }
            // The sprite is switched only while PeakednessBattle is open; otherwise it keeps its
            // current name.
            if (_uiSpriteMesh && ActivityManager.Intance.PeakednessBattle.IsOpend)
            {
                _uiSpriteMesh.spriteName = "icon_ann_alliance_wars";
            }
        }
    }
}
