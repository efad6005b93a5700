/*
 * Handles one talent skill slot on the battle skill bar: it shows the talent's icon, lock state,
 * mana and cooldown feedback, and a toggle the player uses to arm the skill. The HUD assigns data
 * with SetData, locks with Unlock, starts cooldown with Trigger and steps it with DecreaseCDTime.
 * Update works out every frame whether the toggle may be used, from cooldown, the player's mana
 * and the enable flag. Toggle changes reach the HUD through OnChanged.
 */
using UnityEngine;
using UI;

public class DragonKnightTalentSkillSlot : MonoBehaviour
{
    private const string VFX_PATH = "Prefab/DragonKnight/Objects/VFX/fx_cool_down";

    public UITexture m_ItemIcon;
    public UISprite m_Lock;
    public UISprite m_Highlight;
    public UIToggle m_Toggle;
    public UILabel m_CoolDown;
    public SpriteRenderer m_Mask;

    public System.Action OnChanged;

    private DragonKnightTalentInfo m_TalentInfo;
    /// <summary>
    /// Cooldown counter; zero or below means ready.
    /// </summary>
    private int m_CDTime = 0;
    private bool m_Unlock = false;
    private bool m_Active = false;
    private TweenAlpha m_TweenAlpha;
    /// <summary>
    /// Last frame's usability, kept so the ready VFX plays only on the change to usable.
    /// </summary>
    private bool m_LastCanUse = true;

    private bool m_Enable = true;

    // Use this for initialization
    void Start()
    {
        // Reapplies any lock state stored before Start ran, then clears the toggle and the blink.
        Unlock(m_Unlock);
        m_Toggle.Set(false);

        RemoveTweenAlpha();
    }

    public DragonKnightTalentInfo TalentInfo
    {
        get { return m_TalentInfo; }
    }

    public void SetEnable(bool enable)
    {
        m_Enable = enable;
    }

    public void SetData(long talentSkillId)
    {
        m_TalentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(talentSkillId);
        if (m_TalentInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_TalentInfo.imagePath, null);
        }
        else
        {
            BuilderFactory.Instance.Release(m_ItemIcon);
        }
        // Here the toggle only depends on having a talent; Unlock and Update refine it later.
        m_Toggle.enabled = !IsEmpty; // if there's no talent skill, can not toggle
        m_Mask.material.SetFloat("_Percentage", 0.0f);

        m_CDTime = 0;
        m_CoolDown.text = string.Empty;

        // Set to true so freshly assigned data does not play the ready VFX.
        m_LastCanUse = true;
    }

    public void Blink()
    {
        // The highlight's alpha ping-pongs between 0 and 1 over 0.5 s until Unblink or Trigger
        // removes the tween.
        m_TweenAlpha = UITweener.Begin<TweenAlpha>(m_Highlight.gameObject, 0.5f);
        m_TweenAlpha.from = 0f;
        m_TweenAlpha.to = 1f;
        m_TweenAlpha.duration = 0.5f;
        m_TweenAlpha.style = UITweener.Style.PingPong;
    }

    public void Unblink()
    {
        RemoveTweenAlpha();
    }

    public bool IsEmpty
    {
        get { return m_TalentInfo == null; }
    }

    public bool IsActive
    {
        get { return !IsEmpty && m_Toggle.value; }
    }

    public void Unlock(bool unlock)
    {
        m_Unlock = unlock;
        m_Toggle.enabled = !IsEmpty && unlock;
        m_Lock.gameObject.SetActive(!unlock);
    }

    public void Trigger()
    {
        // Needs talent info. Starts the cooldown at the talent's cdTime and disarms the slot.
        m_CDTime = m_TalentInfo.cdTime;
        m_Toggle.Set(false);

        RemoveTweenAlpha();
    }

    public bool IsNotCooling
    {
        get
        {
            // Ready when the counter has run out or the talent has no cooldown; needs talent info.
            bool cooling = m_CDTime <= 0;
            bool noCD = m_TalentInfo.cdTime == 0;
            return cooling || noCD;
        }
    }

    public void OnValueChanged()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }

    public void OnClick()
    {
        Room room = DragonKnightSystem.Instance.RoomManager.CurrentRoom;
        // The detail popup opens only outside combat: there is no current room, or the room has no
        // boss, monsters or player.
        if (room == null || (!room.ContainsBoss() && !room.ContainsMonsters() && !room.ContainsPlayer()))
        {
            if (m_TalentInfo != null)
            {
                DragonKnightTalentSkillDetailPopup.Parameter param = new DragonKnightTalentSkillDetailPopup.Parameter();
                param.talentInfo = m_TalentInfo;
                UIManager.inst.OpenPopup("DragonKnight/DragonKnightTalentSkillDetailPopup", param);
            }
        }
    }

    public void DecreaseCDTime()
    {
        m_CDTime --;
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_Enable)
        {
            // A disabled slot is forced off and stops blinking every frame.
            m_Toggle.enabled = false;
            m_Toggle.Set(false);

            RemoveTweenAlpha();
            return;
        }
        RoundPlayer player = BattleManager.Instance.GetMyPlayer();
        if (player == null)
        {
            return;
        }

        if (m_TalentInfo == null)
        {
            return;
        }

        bool cooling = m_CDTime <= 0;
        bool noCD = m_TalentInfo.cdTime == 0;
        bool enough = player.Mana >= m_TalentInfo.manaCost;

        // Usable means the counter is at or below zero and mana is at least the talent's cost. The
        // toggle also needs the slot unlocked.
        bool canUse = cooling && enough;

        m_Toggle.enabled = canUse && m_Unlock;
        m_CoolDown.gameObject.SetActive(enough);
        // The countdown shows only while cooling with a nonzero cdTime, and the label hides when
        // mana is short.
        m_CoolDown.text = (cooling || noCD) ? string.Empty : m_CDTime.ToString();

        // Mask fill is remaining over total: cdTime 4 with 3 left gives 0.75, and after four steps
        // it reaches 0. The mask is hidden for talents without a cooldown.
        float percent = m_CDTime / ((float)m_TalentInfo.cdTime);
        m_Mask.gameObject.SetActive(!noCD);
        m_Mask.material.SetFloat("_Percentage", Mathf.Clamp01(percent));

        if (!m_LastCanUse && canUse && m_Toggle.enabled)
        {
            VfxManager.Instance.CreateAndPlay(VFX_PATH, m_ItemIcon.transform);
        }
        m_LastCanUse = canUse;
    }

    private void RemoveTweenAlpha()
    {
        // Only when a tween exists is it destroyed and the highlight set back to transparent.
        if (m_TweenAlpha)
        {
            Destroy(m_TweenAlpha);
            m_TweenAlpha = null;
            m_Highlight.alpha = 0f;
        }
    }
}
