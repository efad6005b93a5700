/*
 * Draws one side of a rally: a name, a member count, up to six portrait slots and a marker shown
 * when the members do not fit. Setup decides per slot between the owner's portrait, generic
 * attacker or defender icons, a boss icon, an empty placeholder or a hidden slot, based on Params.
 * BuildPortrait reads the shared static param rather than the Setup argument, so callers fill that
 * static object before calling Setup, as the rally row does. A super rally also gets a fire effect
 * attached under the icon, at most once per instance.
 */
using UnityEngine;

public class AllianceWar_MainDlg_RallyList : MonoBehaviour
{
    /// <summary>
    /// Input for Setup; the one static instance below is shared and refilled for each list.
    /// </summary>
    public class Params
    {
        public enum RallyListType
        {
            MEMBER,
            BOSS,
            FORTRESS,
            FALLEN_KNIGHT,
        }

        public RallyListType rallyType;
        public bool isAttack;
        public bool canJoin;
        public string ownerName;
        public long ownerPortrait;
        public string ownerCustomIconUrl;
        /// <summary>
        /// Boss icon path, used only for the BOSS type.
        /// </summary>
        public string bossIcon = string.Empty;
        public long ownerLordTitleId;
        public long memberCount;
        public DB.RallyData.RallySubType rallySubType;
    }

    [System.Serializable]
    protected class Panel
    {
        /// <summary>
        /// Reset creates exactly this many portrait slots, found as Portrait_0 to Portrait_5.
        /// </summary>
        public const int PORTRAIT_COUNT = 6;

        public UILabel targetName;
        public UILabel totalCount;
        public Transform colon;
        public UITexture[] portraits;
        public UISprite icon;
    }

    /// <summary>
    /// Negative sentinels passed to BuildPortrait in place of a portrait number to request the
    /// generic attacker or defender icon.
    /// </summary>
    public const int RALLY_LIST_ATTACKER_PORTRAIT_INDEX = -1;
    public const int RALLY_LIST_DEFENDER_PORTRAIT_INDEX = -2;
    private const string VFX_PATH = "Prefab/VFX/fx_attack_fire";
    /// <summary>
    /// Holds the spawned effect instance and stays null until SetVFX succeeds, so a failed load is
    /// retried on the next super-rally Setup.
    /// </summary>
    private GameObject m_VFX = null;

    [SerializeField]
    private Panel panel;

    public static Params param = new Params();

    public void Setup(Params param)
    {
        panel.targetName.text = param.ownerName;
        panel.totalCount.text = param.memberCount.ToString();
        // Slot 0 shows the owner when there is at least one member, except for bosses, which get
        // their own icon below.
        if (param.memberCount > 0 && param.rallyType != Params.RallyListType.BOSS)
        {
            //set owner portrait
            panel.portraits[0].gameObject.SetActive(true);
            BuildPortrait(panel.portraits[0], (int)param.ownerPortrait);
        }

        if (param.rallyType == Params.RallyListType.BOSS)
        {
            panel.portraits[0].gameObject.SetActive(true);
            BuilderFactory.Instance.HandyBuild(panel.portraits[0], param.bossIcon, null, true);
        }
        //show portrait
        else if (param.rallyType != Params.RallyListType.FALLEN_KNIGHT)
        {
            // Slots 1 onward get generic icons, capped by both memberCount and the slot array;
            // e.g. 3 attacking members give the owner in slot 0 and attacker icons in slots 1 and
            // 2.
            for (int i = 1; i < param.memberCount && i < panel.portraits.Length; i++)
            {
                panel.portraits[i].gameObject.SetActive(true);
                BuildPortrait(panel.portraits[i], param.isAttack ? RALLY_LIST_ATTACKER_PORTRAIT_INDEX : RALLY_LIST_DEFENDER_PORTRAIT_INDEX);
            }            
        }
        else
        {
            // Fallen knight rallies repeat the owner's portrait in every member slot.
            for (int i = 1; i < param.memberCount && i < panel.portraits.Length; i++)
            {
                panel.portraits[i].gameObject.SetActive(true);
                BuildPortrait(panel.portraits[i], (int)param.ownerPortrait);
            }               
        }

        // Below six members, slots from memberCount on become empty placeholders when joining is
        // allowed and are hidden otherwise; e.g. 3 members with canJoin show slots 3 to 5 blank.
        // The marker is hidden in both cases.
        if (param.memberCount < Panel.PORTRAIT_COUNT)
        {
            if (param.canJoin)
            {
                for (int i = (int)param.memberCount; i < panel.portraits.Length; i++)
                {
                    panel.portraits[i].gameObject.SetActive(true);
                    panel.portraits[i].mainTexture = null;
                }
            }
            else
            {
                for (int i = (int)param.memberCount; i < panel.portraits.Length; i++)
                {
                    panel.portraits[i].gameObject.SetActive(false);
                }
            }

            panel.colon.gameObject.SetActive(false);
        }
        else if (param.memberCount == Panel.PORTRAIT_COUNT)
        {
            // With exactly six members, a joinable list blanks the last slot and shows the marker,
            // while a closed list keeps all six portraits and no marker.
            panel.portraits[Panel.PORTRAIT_COUNT - 1].gameObject.SetActive(true);
            if (param.canJoin)
            {
                panel.portraits[Panel.PORTRAIT_COUNT - 1].mainTexture = null;
                panel.colon.gameObject.SetActive(true);
            }
            else
            {
                panel.colon.gameObject.SetActive(false);
            }
        }
        else
        {
            // More than six members: the loops above already stopped at the last slot, and the
            // marker stands for the rest.
            panel.colon.gameObject.SetActive(true);
        }

        // The effect is only added and never removed here; an existing instance is kept when Setup
        // is called again on a super rally.
        if(param.rallySubType == DB.RallyData.RallySubType.TYPE_RALLY_SUPER && m_VFX == null)
        {
            SetVFX();
        }
    }

    /// <summary>
    /// Chooses the texture for one slot. The defender sentinel and the attacker sentinel load fixed
    /// portrait textures. Any other value is treated as the owner's portrait number and loaded with
    /// the owner's custom icon URL and lord title overlay from the static param.
    /// </summary>
    private void BuildPortrait(UIWidget widget, int iconIndex)
    {
        if (iconIndex == RALLY_LIST_DEFENDER_PORTRAIT_INDEX)
        {
            //defender portrait
            BuilderFactory.Instance.HandyBuild(widget,
                string.Format("Texture/Hero/Portrait_Icon/player_portrait_icon_defender"), null, true);
        }
        else if (iconIndex == RALLY_LIST_ATTACKER_PORTRAIT_INDEX)
        {
            if (param.rallySubType == DB.RallyData.RallySubType.TYPE_RALLY)
            {
                //attacker portrait
                BuilderFactory.Instance.HandyBuild(widget,
                        string.Format("Texture/Hero/Portrait_Icon/player_portrait_icon_attacker"), null, true);
            }
            else
            {
                //attacker portrait
                BuilderFactory.Instance.HandyBuild(widget,
                        string.Format("Texture/Hero/Portrait_Icon/player_portrait_icon_attacker"), null, true);
            }
        }
        else
        {
            CustomIconLoader.Instance.requestCustomIcon(widget as UITexture,
                string.Format("Texture/Hero/Portrait_Icon/player_portrait_icon_{0}", iconIndex),
                param.ownerCustomIconUrl, false);
            LordTitlePayload.Instance.ApplyUserAvator(widget as UITexture, param.ownerLordTitleId, 2);
        }
    }

    /// <summary>
    /// Releases what BuilderFactory built into each slot whenever the list is disabled.
    /// </summary>
    public void OnDisable()
    {
        //release all target use custom icon
        for (int i = 0; i < panel.portraits.Length; i++)
        {
            BuilderFactory.Instance.Release(panel.portraits[i]);
        }
    }

    /// <summary>
    /// Binds the name, count, marker and a fresh six-slot array by child path, clearing each
    /// portrait texture; a missing child throws at .gameObject.
    /// </summary>
    public void Reset()
    {
        GameObject go = transform.Find("Name").gameObject;
        panel.targetName = go.GetComponent<UILabel>();

        go = transform.Find("MemberIcon/MemberCount").gameObject;
        panel.totalCount = go.GetComponent<UILabel>();

        go = transform.Find("MoreMember").gameObject;
        panel.colon = go.GetComponent<Transform>();

        panel.portraits = new UITexture[Panel.PORTRAIT_COUNT];
        for (int i = 0; i < Panel.PORTRAIT_COUNT; ++i)
        {
            go = transform.Find("Portrait_" + i).gameObject;
            panel.portraits[i] = go.GetComponent<UITexture>();
            panel.portraits[i].mainTexture = null;
        }
    }

    /// <summary>
    /// Does nothing without an icon sprite. Otherwise it loads the effect prefab, replaces m_VFX
    /// with a clone parented under the icon at zero offset and unit scale, and moves its active
    /// hierarchy onto the SmallViewport layer.
    /// </summary>
    private void SetVFX()
    {
        if (null != panel.icon)
        {
            m_VFX = AssetManager.Instance.HandyLoad(VFX_PATH, typeof(GameObject)) as GameObject;
            if (m_VFX)
            {
                m_VFX = GameObject.Instantiate(m_VFX);
                m_VFX.transform.parent = panel.icon.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localScale = Vector3.one;
                int layer = LayerMask.NameToLayer("SmallViewport");
                Transform[] transforms = m_VFX.GetComponentsInChildren<UnityEngine.Transform>();
                for (int i = 0; transforms != null && i < transforms.Length; ++i)
                    transforms[i].gameObject.layer = layer;
            }
        }
    }
}
