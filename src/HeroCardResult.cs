/*
 * Shows the outcome of one hero recruit on a card face. SetData first destroys any previous card,
 * then reads the payload's type and instantiates one prefab under m_CardFront. The types
 * "hero_to_chip", "chip" and "hero" build a hero card, filled with fragment data or with the hero
 * itself, and "item" builds a lucky-draw card from the item table; any other type leaves the face
 * empty. Hero results of quality 3 replay the particle effect, and "hero_to_chip" also raises a
 * three-second toast. GetHeroInfo reads back the hero of the payload stored last.
 */
using System.Collections.Generic; 
using I2.Loc;
using UI;
using UnityEngine; 
  
public class HeroCardResult : MonoBehaviour 
{ 
    /// <summary>
    /// Resource paths passed to AssetManager.Load; each Create method unloads its path right after
    /// instantiating its copy.
    /// </summary>
    public const string LUCKY_DRAW_PATH = "Prefab/UI/Common/HeroLuckyDraw";
    public const string CARD_PATH = "Prefab/UI/Common/ParliamentHeroCard";

    public GameObject m_CardFront; 
    public ParticleSystem m_ParticleSystem;

    private GameObject m_HeroCard;
    /// <summary>
    /// Payload from the latest SetData; GetHeroInfo dereferences it, so SetData has to run before
    /// GetHeroInfo is called.
    /// </summary>
    private HeroRecruitPayloadData m_HeroPayload;
    
    private void PlayVFX()
    {
        // The effect is optional; with no ParticleSystem assigned, nothing plays.
        if (m_ParticleSystem)
        {
            // Clear before Play drops particles left from an earlier reveal, so each result starts
            // the effect from nothing; Play(true) also starts child systems.
            m_ParticleSystem.Clear();
            m_ParticleSystem.Play(true);
        }
    }

    public void SetData(HeroRecruitPayloadData heroPayload)
    {
        // Destroying the old card first keeps a single card under m_CardFront when this component
        // is reused for another result.
        Reset();
        m_HeroPayload = heroPayload;

        if(m_HeroPayload.type == "hero_to_chip")
        {
            m_HeroCard = CreateParliamentHeroCard();
            ParliamentHeroCard heroCard = m_HeroCard.GetComponent<ParliamentHeroCard>();
            ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(m_HeroPayload.hero_id);
            heroCard.SetFragmentData(info, m_HeroPayload.num);
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(info.chipItem);
            // The localized toast text takes the hero name in placeholder "0", the chip item's
            // display name in "1" and the count in "2"; e.g. num 5 puts "5" into "2".
            Dictionary<string,string> para = new Dictionary<string, string>();
            para["0"] = info.Name;
            para["1"] = itemInfo.LocName;
            para["2"] = m_HeroPayload.num.ToString();
            string str = ScriptLocalization.GetWithPara("toast_hero_summon_duplicate_description", para, true);
            UIManager.inst.toast.Show(str, null, 3f, false);

            if (info != null && info.quality == 3)
            {
                PlayVFX();
            }
        }
        else if (m_HeroPayload.type == "chip")
        {
            m_HeroCard = CreateParliamentHeroCard();
            ParliamentHeroCard heroCard = m_HeroCard.GetComponent<ParliamentHeroCard>();
            ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(m_HeroPayload.hero_id);
            heroCard.SetFragmentData(info, m_HeroPayload.num);
            if (info != null && info.quality == 3)
            {
                PlayVFX();
            }
        }
        else if (m_HeroPayload.type == "hero")
        {
            m_HeroCard = CreateParliamentHeroCard();
            ParliamentHeroCard heroCard = m_HeroCard.GetComponent<ParliamentHeroCard>();
            ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(m_HeroPayload.hero_id);
            heroCard.SetData(info);
            if (info != null && info.quality == 3)
            {
                PlayVFX();
            }
        }
        else if (m_HeroPayload.type == "item")
        {
            m_HeroCard = CreateHeroLuckyDraw();
            ParliamentHeroLuckyDraw heroLuckyDraw = m_HeroCard.GetComponent<ParliamentHeroLuckyDraw>();
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(m_HeroPayload.item_id);
            heroLuckyDraw.SetData(itemInfo, m_HeroPayload.num);
        }
    }

    public ParliamentHeroInfo GetHeroInfo()
    {
        return ConfigManager.inst.DB_ParliamentHero.Get(m_HeroPayload.hero_id);
    }

    public void Reset()
    {
        if (m_HeroCard)
        {
            Destroy(m_HeroCard);
            m_HeroCard = null;
        }
    }

    private GameObject CreateHeroLuckyDraw()
    {
        GameObject go = GameObject.Instantiate(AssetManager.Instance.Load(LUCKY_DRAW_PATH)) as GameObject;
        AssetManager.Instance.UnLoadAsset(LUCKY_DRAW_PATH);
        // Parented under the card face with zero local position and unit scale, so the prefab's
        // own layout fills the face wherever it was instantiated.
        go.transform.SetParent(m_CardFront.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.SetActive(true);

        return go;
    }

    private GameObject CreateParliamentHeroCard()
    {
        GameObject go = GameObject.Instantiate(AssetManager.Instance.Load(CARD_PATH)) as GameObject;
        AssetManager.Instance.UnLoadAsset(CARD_PATH);
        go.transform.SetParent(m_CardFront.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.SetActive(true);

        return go;
    }
}
