/*
 * Renders an alliance emblem from three sprite layers (flag, shield, pattern) plus a particle
 * effect named after the pattern sprite. The static sprite name tables start with ten built-in
 * names each and, on the first SetSymbols call from any instance, are extended once with icons
 * from the alliance banner config. A packed symbol code stores the three indices in its low three
 * bytes; GetSymbol packs them and GetFlag, GetShield and GetPattern unpack them. The effect is
 * rebuilt only when the pattern sprite changes and is scaled down on screens narrower than the
 * design ratio.
 */
using UnityEngine;
using System.Collections.Generic;

public class PVPAllianceSymbol : MonoBehaviour 
{
    private const float DEFAULT_DESIGN_RATIO = 1.7777778f;
    [SerializeField]
    private UISpriteMesh m_Flag;
    [SerializeField]
    private UISpriteMesh m_Shield;
    [SerializeField]
    private UISpriteMesh m_Pattern;
    [SerializeField]
    private float m_ParticleScale = 0.4f;
    [SerializeField]
    private float m_ParticleRootScale = 0.4f;
    public int SortingOrder;
    public string SortingLayerName = "Default";
    private GameObject m_VFX;
    private string m_VfxName;

    /// <summary>
    /// Returns 1 for screens at or wider than the design ratio and the proportional shrink
    /// otherwise; for example a 1024x768 screen has ratio 1.333, giving 1.333 / 1.7777778 = 0.75.
    /// </summary>
    private float AdjustResolution()
    {
        float screenRatio = (float)(Screen.width * 1.0f / Screen.height);
        float scaleRatio = screenRatio / DEFAULT_DESIGN_RATIO;
        if ( screenRatio >= DEFAULT_DESIGN_RATIO)
            scaleRatio = 1.0f;
        return scaleRatio;
    }

    //Get All symbols spirtes from config table
    public static bool isSymbolAppended = false;
    public static string[] FLAG_SPRITES = new string[] { "icon_alliance_flag_01", "icon_alliance_flag_02", "icon_alliance_flag_03", "icon_alliance_flag_04", "icon_alliance_flag_05", "icon_alliance_flag_06", "icon_alliance_flag_07", "icon_alliance_flag_08", "icon_alliance_flag_09", "icon_alliance_flag_10", };
    public static string[] SHIELD_SPRITES = new string[] { "icon_alliance_shield_01", "icon_alliance_shield_02", "icon_alliance_shield_03", "icon_alliance_shield_04", "icon_alliance_shield_05", "icon_alliance_shield_06", "icon_alliance_shield_07", "icon_alliance_shield_08", "icon_alliance_shield_09", "icon_alliance_shield_10", };
    public static string[] PATTERN_SPRITES = new string[] { "icon_alliance_pattern_01", "icon_alliance_pattern_02", "icon_alliance_pattern_03", "icon_alliance_pattern_04", "icon_alliance_pattern_05", "icon_alliance_pattern_06", "icon_alliance_pattern_07", "icon_alliance_pattern_08", "icon_alliance_pattern_09", "icon_alliance_pattern_10"};
    /// <summary>
    /// Each table keeps its built-in names first and appends config icons of its own type in config
    /// order, skipping names already present; config types other than flag, shield and pattern
    /// within the scanned range are ignored.
    /// </summary>
    public static void AppendSymbolSprites() 
    {
        List<string> flags = new List<string>(FLAG_SPRITES);
        List<string> shields = new List<string>(SHIELD_SPRITES);
        List<string> patterns = new List<string>(PATTERN_SPRITES);
         
        for (int type  = (int)AllianceSymbolType.None + 1; type <= (int)AllianceSymbolType.Pattern; type++)
        {
            List<AllianceBannerInfo> infos = ConfigManager.inst.DB_AllianceBanner.GetInfoListByType(type);
            if (infos != null && infos.Count > 0)
            {
                for (int j = 0; j < infos.Count; j++)
                {
                    if (type == (int)AllianceSymbolType.Flag && !flags.Contains(infos[j].icon))
                        flags.Add(infos[j].icon);
                    else if (type == (int)AllianceSymbolType.Shield && !shields.Contains(infos[j].icon))
                        shields.Add(infos[j].icon);
                    else if (type == (int)AllianceSymbolType.Pattern && !patterns.Contains(infos[j].icon))
                        patterns.Add(infos[j].icon);
                }
            }
        }

        FLAG_SPRITES = flags.ToArray();
        SHIELD_SPRITES = shields.ToArray();
        PATTERN_SPRITES = patterns.ToArray();
        isSymbolAppended = true;
    }

    public void SetSymbols(long flag, long shield, long pattern)
    {
        if (!isSymbolAppended)
        {
            AppendSymbolSprites();
        }

        // Indices at or past the table length fall back to a fixed entry per layer: flag 0, shield
        // 1, pattern 2.
        m_Flag.spriteName   = flag < FLAG_SPRITES.Length ? FLAG_SPRITES[flag] : FLAG_SPRITES[0];
        m_Shield.spriteName = shield < SHIELD_SPRITES.Length ? SHIELD_SPRITES[shield] : SHIELD_SPRITES[1];
        m_Pattern.spriteName = pattern < PATTERN_SPRITES.Length ? PATTERN_SPRITES[pattern] : PATTERN_SPRITES[2];

        // The effect path comes from the chosen pattern sprite, so sprites without a matching
        // prefab yield no effect.
        string vfxName = string.Format("Prefab/VFX/fx_{0}", m_Pattern.spriteName);
        // Reloading only on a name change keeps the existing effect when just the flag or shield
        // changes.
        if (m_VfxName != vfxName)
        {
            m_VfxName = vfxName;
            if (m_VFX != null)
            {
                GameObject.Destroy(m_VFX);
                m_VFX = null;
            }

            // When the prefab is not found, the old effect has already been destroyed and none
            // replaces it.
            var loaded = AssetManager.Instance.Load(vfxName, null) as GameObject;
            if (loaded)
            {
                m_VFX = GameObject.Instantiate(loaded);

                // Sorting layer and order are copied once here; changing SortingOrder or
                // SortingLayerName afterwards does not reach an effect that is already built.
                var orderModifier = m_VFX.AddComponent<ParticleSortingOrderModifier>();
                orderModifier.SortingLayerName = this.SortingLayerName;
                orderModifier.SortingOrder = this.SortingOrder;

                float ratio = AdjustResolution();
                m_VFX.transform.parent = this.gameObject.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localRotation = Quaternion.identity;
                m_VFX.transform.localScale = new Vector3(ratio * m_ParticleRootScale, ratio * m_ParticleRootScale, ratio * m_ParticleRootScale);
                // The effect is moved to this object's layer so the same cameras render it as the
                // emblem.
                NGUITools.SetLayer(m_VFX, this.gameObject.layer);

                var particleScaler = m_VFX.GetComponent<ParticleScaler>();
                particleScaler.particleScale = ratio * m_ParticleScale;
                particleScaler.alsoScaleGameobject = false;
            }

            // The asset is unloaded after instantiation whether or not the load succeeded.
            AssetManager.Instance.UnLoadAsset(vfxName);
        }
    }

    public void SetSymbols(long symbolCode)
    {
        long flag   = GetFlag(symbolCode);
        long shield = GetShield(symbolCode);
        long pattern = GetPattern(symbolCode);
        SetSymbols(flag, shield, pattern);
    }

    public static long GetFlag(long symbol)
    {
        return (symbol & 0x000000FF);
    }

    public static long GetShield(long symbol)
    {
        return (symbol >> 8) & 0x000000FF;
    }

    public static long GetPattern(long symbol)
    {
        return (symbol >> 16) & 0x000000FF;
    }

    /// <summary>
    /// Each index is cut to 8 bits; for example flag 3, shield 5, pattern 7 gives 3 | 5 &lt;&lt; 8
    /// | 7 &lt;&lt; 16 = 460035, and GetFlag, GetShield and GetPattern return 3, 5 and 7 from it.
    /// </summary>
    public static int GetSymbol(int flag, int shield, int pattern)
    {
        int symbol = 0;
        symbol |= flag & 0xFF;
        symbol |= (shield & 0xFF) << 8;
        symbol |= (pattern & 0xFF) << 16;

        return symbol;
    }
}
