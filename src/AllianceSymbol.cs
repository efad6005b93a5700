/*
 * Displays an alliance banner made of a flag, a shield and a pattern sprite, plus a particle
 * effect chosen by the pattern. A banner code packs the three indices into the low three bytes of
 * a long. SetSymbols either unpacks a code or takes the indices directly, and maps each one to a
 * name in the static sprite arrays. AppendSymbolSprites extends those arrays once from banner
 * config. The effect is reloaded only when the pattern sprite changes and is scaled for screen
 * aspect, while IsBannerLocked compares alliance prestige with a part's config.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AllianceSymbol : MonoBehaviour
{
    [SerializeField]
    private UISprite m_Flag;

    [SerializeField]
    private UISprite m_Shield;

    [SerializeField]
    private UISprite m_Pattern;

    /// <summary>
    /// Both particle scales are multiplied by AdjustResolution when the effect is created.
    /// </summary>
    [SerializeField]
    private float m_ParticleScale = 0.4f;

    [SerializeField]
    private float m_ParticleRootScale = 0.4f;

    [SerializeField]
    private bool m_ScaleGameObject = true;

    /// <summary>
    /// Copied onto the sorting modifier that is added to each new effect instance.
    /// </summary>
    public string SortingLayerName = "Default";
    public int SortingOrder;

    /// <summary>
    /// The effect instance owned by this component, destroyed and replaced when the pattern
    /// changes. m_VfxName holds the path it was loaded from.
    /// </summary>
    private GameObject m_VFX;
    private string m_VfxName;

    /// <summary>
    /// Static, so the sprite arrays are extended only once for all instances. SetSymbols and the
    /// popup both check it before using the arrays.
    /// </summary>
    public static bool isSymbolAppended = false;

    /// <summary>
    /// The built-in names occupy indices 0 to 9. AppendSymbolSprites only adds entries after them,
    /// so these indices stay stable.
    /// </summary>
    public static string[] FLAG_SPRITES =
    {
        "icon_alliance_flag_01",
        "icon_alliance_flag_02",
        "icon_alliance_flag_03",
        "icon_alliance_flag_04",
        "icon_alliance_flag_05",
        "icon_alliance_flag_06",
        "icon_alliance_flag_07",
        "icon_alliance_flag_08",
        "icon_alliance_flag_09",
        "icon_alliance_flag_10"
    };

    public static string[] SHIELD_SPRITES =
    {
        "icon_alliance_shield_01",
        "icon_alliance_shield_02",
        "icon_alliance_shield_03",
        "icon_alliance_shield_04",
        "icon_alliance_shield_05",
        "icon_alliance_shield_06",
        "icon_alliance_shield_07",
        "icon_alliance_shield_08",
        "icon_alliance_shield_09",
        "icon_alliance_shield_10"
    };

    public static string[] PATTERN_SPRITES =
    {
        "icon_alliance_pattern_01",
        "icon_alliance_pattern_02",
        "icon_alliance_pattern_03",
        "icon_alliance_pattern_04",
        "icon_alliance_pattern_05",
        "icon_alliance_pattern_06",
        "icon_alliance_pattern_07",
        "icon_alliance_pattern_08",
        "icon_alliance_pattern_09",
        "icon_alliance_pattern_10"
    };

    private const float DEFAULT_DESIGN_RATIO = 16f / 9f;

    /// <summary>
    /// Gives a scale factor below 1 for screens narrower than 16:9. For example, 1024×768 gives
    /// 1.333 / 1.778 = 0.75, while 16:9 or wider returns 1.
    /// </summary>
    float AdjustResolution()
    {
        float ratio = Screen.width * 1f / Screen.height;
        float result = ratio / DEFAULT_DESIGN_RATIO;
        if (ratio >= DEFAULT_DESIGN_RATIO)
            result = 1f;
        return result;
    }

    /// <summary>
    /// For each type from Flag to Pattern, appends the config icons not already listed, keeping
    /// config order and skipping duplicates.
    /// </summary>
    public static void AppendSymbolSprites()
    {
        List<string> FLAG_SPRITES_DYNAMIC = new List<string>(FLAG_SPRITES);
        List<string> SHIELD_SPRITES_DYNAMIC = new List<string>(SHIELD_SPRITES);
        List<string> PATTERN_SPRITES_DYNAMIC = new List<string>(PATTERN_SPRITES);

        for (int type = (int)AllianceSymbolType.Flag; type <= (int)AllianceSymbolType.Pattern; type++)
        {
            List<AllianceBannerInfo> configList = ConfigManager.inst.DB_AllianceBanner.GetInfoListByType(type);
            if (configList != null && configList.Count > 0)
            {
                for (int j = 0; j < configList.Count; j++)
                {
                    if (type == (int)AllianceSymbolType.Flag && !FLAG_SPRITES_DYNAMIC.Contains(configList[j].icon))
                    {
                        FLAG_SPRITES_DYNAMIC.Add(configList[j].icon);
                    }
                    else if (type == (int)AllianceSymbolType.Shield && !SHIELD_SPRITES_DYNAMIC.Contains(configList[j].icon))
                    {
                        SHIELD_SPRITES_DYNAMIC.Add(configList[j].icon);
                    }
                    else if (type == (int)AllianceSymbolType.Pattern && !PATTERN_SPRITES_DYNAMIC.Contains(configList[j].icon))
                    {
                        PATTERN_SPRITES_DYNAMIC.Add(configList[j].icon);
                    }
                }
            }
        }

        // The static fields are replaced with new arrays, so anything still holding an old array
        // does not see the additions.
        FLAG_SPRITES = FLAG_SPRITES_DYNAMIC.ToArray();
        SHIELD_SPRITES = SHIELD_SPRITES_DYNAMIC.ToArray();
        PATTERN_SPRITES = PATTERN_SPRITES_DYNAMIC.ToArray();

        isSymbolAppended = true;
    }

    public void SetSymbols(long flag, long shield, long pattern)
    {
        if (!isSymbolAppended)
        {
            AppendSymbolSprites();
        }
        // Out-of-range indices fall back to a fixed entry per part: flag 0, shield 1, pattern 2.
        // For example, shield 200 with twelve shields shows SHIELD_SPRITES[1].
        m_Flag.spriteName = (flag < FLAG_SPRITES.Length) ? FLAG_SPRITES[flag] : FLAG_SPRITES[0];
        m_Shield.spriteName = (shield < SHIELD_SPRITES.Length) ? SHIELD_SPRITES[shield] : SHIELD_SPRITES[1];
        m_Pattern.spriteName = (pattern < PATTERN_SPRITES.Length) ? PATTERN_SPRITES[pattern] : PATTERN_SPRITES[2];

        // The effect path comes from the pattern sprite name, so icon_alliance_pattern_03 loads
        // Prefab/VFX/fx_icon_alliance_pattern_03.
        string vfxName = string.Format("Prefab/VFX/fx_{0}", m_Pattern.spriteName);
        // Changing only the flag or the shield keeps the current effect.
        if (m_VfxName != vfxName)
        {
            m_VfxName = vfxName;
            if (m_VFX)
            {
                // Deactivated and detached first because Destroy is deferred to the end of the
                // frame. This takes the old effect out of this object's hierarchy at once, before
                // the new instance is parented.
                m_VFX.SetActive(false);
                m_VFX.transform.parent = null;
                GameObject.Destroy(m_VFX);
                m_VFX = null;
            }

            GameObject prefab = AssetManager.Instance.HandyLoad(vfxName) as GameObject;
            // If the prefab does not load, no effect is shown. Since m_VfxName is already updated,
            // the load is not retried until the pattern changes.
            if (prefab)
            {
                m_VFX = GameObject.Instantiate(prefab);
                ParticleSortingOrderModifier orderModifier = m_VFX.AddComponent<ParticleSortingOrderModifier>();
                orderModifier.SortingLayerName = SortingLayerName;
                orderModifier.SortingOrder = SortingOrder;
                float adjustRatio = AdjustResolution();
                m_VFX.transform.parent = this.gameObject.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localRotation = Quaternion.identity;
                m_VFX.transform.localScale = new Vector3(adjustRatio * m_ParticleRootScale, adjustRatio * m_ParticleRootScale, adjustRatio * m_ParticleRootScale);
                // The layer is matched to this object so the same camera renders the effect.
                NGUITools.SetLayer(m_VFX, this.gameObject.layer);

                // The prefab is expected to carry a ParticleScaler.
                ParticleScaler particleScaler = m_VFX.GetComponent<ParticleScaler>();
                particleScaler.particleScale = adjustRatio * m_ParticleScale;
                particleScaler.alsoScaleGameobject = m_ScaleGameObject;
            }

        }
    }

    public void SetSymbols(long symbolCode)
    {
        long flag = GetFlag(symbolCode);
        long shield = GetShield(symbolCode);
        long pattern = GetPattern(symbolCode);

        SetSymbols(flag, shield, pattern);
    }

    // 求 符號
    static public long GetFlag(long symbol)
    {
        return (symbol & 0x000000FF);
    }

    static public long GetShield(long symbol)
    {
        return ((symbol >> 8) & 0x000000FF);
    }

    static public long GetPattern(long symbol)
    {
        return ((symbol >> 16) & 0x000000FF);
    }

    /// <summary>
    /// The inverse of GetFlag, GetShield and GetPattern, with each part masked to 8 bits so 256
    /// wraps to 0. Flag 1, shield 2 and pattern 3 give 0x030201 = 197121, and GetShield(197121)
    /// returns 2.
    /// </summary>
    static public long GetSymbol(long flag, long shield, long pattern)
    {
        long result = 0;
        result |= ((flag & 0x000000FF));
        result |= ((shield & 0x000000FF) << 8);
        result |= ((pattern & 0x000000FF) << 16);
        return result;
    }

    /// <summary>
    /// A part is locked only when config has it and the player has an alliance whose current
    /// prestige is below the part's requirement. Otherwise it counts as unlocked.
    /// </summary>
    public static bool IsBannerLocked(int type, int bannerId)
    {
        AllianceBannerInfo info = ConfigManager.inst.DB_AllianceBanner.Get(type, bannerId);
        if (info != null && PlayerData.inst.allianceData != null)
        {
            return PlayerData.inst.allianceData.currentPrestige < info.prestige;
        }
        return false;
    }
}
