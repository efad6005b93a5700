using System;
using UnityEngine;

/// <summary>
/// A face-down hero card that turns over to show one summon result: the back turns away, the
/// front (a HeroCardResult) turns in, then the finished callback runs.
/// </summary>
public class HeroCardRotator : MonoBehaviour
{
    public GameObject m_Back;
    public GameObject m_Front;
    public HeroCardResult m_Result;
    public Transform m_Pivot;
    public float m_Duration = 0.5f;

    private HeroRecruitPayloadData _payload;
    private Action _onFinished;
    private float _elapsed;
    private bool _playing;

    private Transform Pivot
    {
        get { return m_Pivot != null ? m_Pivot : transform; }
    }

    public void Play(HeroRecruitPayloadData payload, Action onFinished)
    {
        _payload = payload;
        _onFinished = onFinished;
        _elapsed = 0f;
        _playing = true;
        if (m_Result != null)
            m_Result.SetData(payload);
        SetFace(false);
        AudioManager.Instance.PlaySound("sfx_city_hero_card_flip");
    }

    public void Reset()
    {
        _playing = false;
        _payload = null;
        _onFinished = null;
        if (m_Result != null)
            m_Result.Reset();
        SetFace(false);
        Pivot.localEulerAngles = Vector3.zero;
    }

    public ParliamentHeroInfo GetHeroInfo()
    {
        if (_payload == null || _payload.hero_id <= 0)
            return null;
        return ConfigManager.inst.DB_ParliamentHero.Get(_payload.hero_id);
    }

    private void SetFace(bool front)
    {
        if (m_Back != null)
            m_Back.SetActive(!front);
        if (m_Front != null)
            m_Front.SetActive(front);
    }

    private void Update()
    {
        if (!_playing)
            return;
        _elapsed += Time.deltaTime;
        float t = m_Duration > 0f ? Mathf.Clamp01(_elapsed / m_Duration) : 1f;
        // First half: the back turns to the edge; second half: the front turns in from the edge.
        float angle = t < 0.5f ? Mathf.Lerp(0f, 90f, t * 2f) : Mathf.Lerp(90f, 0f, (t - 0.5f) * 2f);
        SetFace(t >= 0.5f);
        Pivot.localEulerAngles = new Vector3(0f, angle, 0f);
        if (t >= 1f)
        {
            _playing = false;
            Action callback = _onFinished;
            _onFinished = null;
            if (callback != null)
                callback();
        }
    }
}
