/*
 * Tints every sprite renderer below this object from colours captured at the first Twinkle call.
 * Twinkle sets the mode, restarts the clock and repaints at once. Update repaints each frame, only
 * in LOOP mode. Every repaint starts from the captured colours, and OnDestroy writes them back.
 */
using UnityEngine;

/// <summary>
/// Tints the sprites of a tile asset to show whether a spell can target it: LOOP blinks them
/// (a valid target), DARK greys them (not a valid one), NORMAL leaves them as drawn. The original
/// colours come back when the component goes.
/// </summary>
public class Twinkler : MonoBehaviour
{
    public enum Mode
    {
        NORMAL,
        LOOP,
        DARK
    }

    public float Period = 1f;
    public Color DarkColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    Mode m_Mode = Mode.NORMAL;
    SpriteRenderer[] m_Renderers;
    Color[] m_Colors;
    float m_Time;

    public Mode CurrentMode
    {
        get { return m_Mode; }
    }

    public void Twinkle(Mode mode)
    {
        // Capture runs only once, so a later Twinkle still blends from the first colours, not from
        // a tint already applied; renderers added afterwards are never tinted.
        Capture();
        m_Mode = mode;
        m_Time = 0f;
        Apply();
    }

    void Update()
    {
        if (m_Mode != Mode.LOOP)
        {
            return;
        }
        m_Time += Time.deltaTime;
        Apply();
    }

    void Capture()
    {
        if (m_Renderers != null)
        {
            return;
        }
        m_Renderers = GetComponentsInChildren<SpriteRenderer>(true);
        m_Colors = new Color[m_Renderers.Length];
        for (int i = 0; i < m_Renderers.Length; i++)
        {
            m_Colors[i] = m_Renderers[i].color;
        }
    }

    void Apply()
    {
        if (m_Renderers == null)
        {
            return;
        }
        for (int i = 0; i < m_Renderers.Length; i++)
        {
            if (m_Renderers[i] == null)
            {
                continue;
            }
            Color original = m_Colors[i];
            switch (m_Mode)
            {
                case Mode.NORMAL:
                    m_Renderers[i].color = original;
                    break;
                case Mode.DARK:
                    // Multiplies each channel: with the default grey, (1, 0.5, 0, 1) becomes (0.4,
                    // 0.2, 0, 1), alpha unchanged.
                    m_Renderers[i].color = original * DarkColor;
                    break;
                case Mode.LOOP:
                    // t goes from 1 (white) at the period start to 0 (original colour) at half a
                    // period; with Period 1, t is 0.5 at 0.25 s. A Period of zero or less holds
                    // white.
                    float t = Period > 0f ? 0.5f + 0.5f * Mathf.Cos(2f * Mathf.PI * m_Time / Period) : 1f;
                    m_Renderers[i].color = Color.Lerp(original, Color.white, t);
                    break;
            }
        }
    }

    void OnDestroy()
    {
        if (m_Renderers == null)
        {
            return;
        }
        for (int i = 0; i < m_Renderers.Length; i++)
        {
            if (m_Renderers[i] != null)
            {
                m_Renderers[i].color = m_Colors[i];
            }
        }
    }
}
