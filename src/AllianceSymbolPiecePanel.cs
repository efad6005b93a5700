/*
 * Builds a scrolling strip of symbol entries from a sprite-name array. Initialize stores the
 * inputs, and the next Update builds the entries, giving each its list index and lock state. After
 * building, the selected entry is centred. Every centred entry, whether from that first centring
 * or from later scrolling, is passed to the caller's callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AllianceSymbolPiecePanel : MonoBehaviour
{
    [SerializeField]
    private UIWrapContent m_WrapContent;

    [SerializeField]
    private UIScrollView m_ScrollView;

    [SerializeField]
    private GameObject m_Renderer;

    [SerializeField]
    private UICenterOnChild m_Center;

    private Action<GameObject> m_Callback;

    /// <summary>
    /// Set by Initialize and cleared by the next Update, so the entries are built once per
    /// Initialize call, after the pool is ready.
    /// </summary>
    private bool m_NeedUpdate;

    private string[] m_Sprites;

    private GameObjectPool m_ItemPool = new GameObjectPool();

    private List<GameObject> m_ItemList = new List<GameObject>();

    private int m_SelectIndex = -1;

    private int m_Type = -1;

    public void Initialize(string[] sprites, int type, int selectedIndex, Action<GameObject> callback)
    {
        m_Callback = callback;
        m_ItemPool.Initialize(m_Renderer, base.gameObject);
        m_NeedUpdate = true;
        m_SelectIndex = selectedIndex;
        m_Type = type;
        m_Sprites = sprites;
    }

    void Update()
    {
        if (m_NeedUpdate)
        {
            m_NeedUpdate = false;
            UpdateData();
        }
    }

    void UpdateData()
    {
        for (int i = 0; i < m_Sprites.Length; i++)
        {
            GameObject item = m_ItemPool.AddChild(m_WrapContent.gameObject);
            item.SetActive(true);

            UISprite itemIcon = item.GetComponent<UISprite>();
            itemIcon.spriteName = m_Sprites[i];

            AllianceSymbolPiece piece = item.GetComponent<AllianceSymbolPiece>();
            piece.Index = i;
            // The list position doubles as the banner id for the lock check, together with the
            // panel's type.
            piece.SetLockStatus(AllianceSymbol.IsBannerLocked(m_Type, i));

            m_ItemList.Add(item);
        }

        m_WrapContent.SortBasedOnScrollMovement();
        m_WrapContent.WrapContent();
        // selectedIndex must be a valid position in m_ItemList.
        SetSelectedIndex(m_SelectIndex);

        // Assigned after the initial centring, which calls OnCenter directly, so the callback
        // fires once for the starting selection.
        m_Center.onCenter = OnCenter;
    }

    void SetSelectedIndex(int selectedIndex)
    {
        GameObject target = m_ItemList[selectedIndex];
        CenterOn(target.transform);
        m_WrapContent.WrapContent();
    }

    void OnCenter(GameObject go)
    {
        if (go != null && m_Callback != null)
        {
            m_Callback(go);
        }
    }

    /// <summary>
    /// Moves the panel by the target's offset from the panel centre in panel-local space, and
    /// shifts clipOffset by the same amount. The content slides while the visible area stays put.
    /// Axes the view cannot scroll are zeroed. A target 120 right of centre moves the panel by -120
    /// and clipOffset.x by +120.
    /// </summary>
    void CenterOn(Transform target, Vector3 panelCenter)
    {
        if ((target != null) && (m_ScrollView != null) && (m_ScrollView.panel != null))
        {
            Transform panelTransform = m_ScrollView.panel.cachedTransform;
            Vector3 targetLocalPos = panelTransform.InverseTransformPoint(target.position);
            Vector3 panelLocalPos = panelTransform.InverseTransformPoint(panelCenter);
            Vector3 offset = targetLocalPos - panelLocalPos;

            if (!m_ScrollView.canMoveHorizontally)
            {
                offset.x = 0;
            }

            if (!m_ScrollView.canMoveVertically)
            {
                offset.y = 0;
            }

            offset.z = 0;

            panelTransform.localPosition -= offset;

            Vector2 clipOffset = m_ScrollView.panel.clipOffset;
            clipOffset.x += offset.x;
            clipOffset.y += offset.y;
            m_ScrollView.panel.clipOffset = clipOffset;

            OnCenter(target.gameObject);
        }
    }

    void CenterOn(Transform target)
    {
        if ((m_ScrollView != null) && (m_ScrollView.panel != null))
        {
            // worldCorners[0] is the bottom-left corner and [2] the top-right, so their midpoint
            // is the panel centre.
            Vector3[] corners = m_ScrollView.panel.worldCorners;
            Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
            CenterOn(target, panelCenter);
        }
    }
}
