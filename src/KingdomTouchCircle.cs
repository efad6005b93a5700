using System.Collections.Generic;
using UnityEngine;
using System;
using I2.Loc;

/// <summary>
/// Ring of action buttons around the selected world-map tile. One instance is loaded lazily and
/// reused; PVPMap fills Para (the tile and the buttons) and opens it over the tile.
/// </summary>
public class KingdomTouchCircle : SceneUI
{
    /// <summary>
    /// What the ring is opened for: the tile, its title and the buttons, in order.
    /// </summary>
    public class Parameter
    {
        public TileData tData;
        public string title;
        public List<CityCircleBtnPara> buttons = new List<CityCircleBtnPara>();
    }

    private static KingdomTouchCircle _instance;

    public UILabel lblTitle;
    public KingdomTouchCircleBtn btnTemplate;
    public GameObject titleGroup;
    public Transform btnGroup;

    public float gapX = 100f;
    public float gapY = 40f;
    public float tarScale = 0.5f;

    private const int MAX_BTN = 7;
    private List<KingdomTouchCircleBtn> btnList = new List<KingdomTouchCircleBtn>();
    private List<Vector3> btnTarPos = new List<Vector3>();
    private Parameter para = new Parameter();
    private bool isOpen;

    /// <summary>
    /// The first access loads and instantiates the prefab and runs Init.
    /// </summary>
    public static KingdomTouchCircle Instance
    {
        get
        {
            if (_instance == null)
            {
                UnityEngine.Object loadedRes = AssetManager.Instance.HandyLoad("Prefab/Kingdom/KingdomTouchCircle", null);
                GameObject clone = loadedRes != null ? GameObject.Instantiate(loadedRes) as GameObject : null;
                _instance = clone != null ? clone.GetComponent<KingdomTouchCircle>() : null;
                if (null == _instance)
                {
                    throw new ArgumentException("lost of KingdomTouchCircle");
                }
                _instance.Init();
            }
            return _instance;
        }
    }

    public static bool IsAvailable
    {
        get { return _instance != null; }
    }

    public Parameter Para
    {
        get { return para; }
        set { para = value ?? new Parameter(); }
    }

    public bool IsOpen
    {
        get { return isOpen; }
    }

    public void Init()
    {
        btnList.Clear();
        if (btnTemplate != null)
        {
            for (int i = 0; i < MAX_BTN; i++)
            {
                KingdomTouchCircleBtn b = GameObject.Instantiate(btnTemplate);
                b.transform.parent = btnTemplate.transform.parent;
                b.gameObject.SetActive(false);
                btnList.Add(b);
            }
            btnTemplate.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Lays the buttons of Para out in a row around the centre and shows them.
    /// </summary>
    public override void Open(Transform parent)
    {
        base.Open(parent);
        isOpen = true;
        if (lblTitle != null)
        {
            lblTitle.text = para.title ?? string.Empty;
        }
        int count = Math.Min(para.buttons.Count, btnList.Count);
        Vector3 origin = btnTemplate != null ? btnTemplate.transform.localPosition : Vector3.zero;
        Utils.ArrangePosition(origin, count, gapX, gapY, ref btnTarPos);
        for (int i = 0; i < btnList.Count; i++)
        {
            KingdomTouchCircleBtn btn = btnList[i];
            if (i < count)
            {
                btn.gameObject.SetActive(true);
                btn.Init(para.buttons[i]);
                btn.transform.localPosition = i < btnTarPos.Count ? btnTarPos[i] : origin;
                btn.transform.localScale = new Vector3(tarScale, tarScale, 1f);
            }
            else
            {
                btn.gameObject.SetActive(false);
            }
        }
        if (titleGroup != null)
        {
            titleGroup.transform.localScale = Vector3.one;
        }
    }

    public override void Close()
    {
        base.Close();
        isOpen = false;
        for (int i = 0; i < btnList.Count; i++)
        {
            btnList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The open button showing the sprite, or null.
    /// </summary>
    public KingdomTouchCircleBtn GetCircleBtn(string spriteName)
    {
        for (int i = 0; i < btnList.Count; i++)
        {
            KingdomTouchCircleBtn btn = btnList[i];
            if (btn.gameObject.activeSelf && btn.mPara != null && btn.mPara.spritename == spriteName)
            {
                return btn;
            }
        }
        return null;
    }

    public void Dispose()
    {
        Close();
        _instance = null;
    }
}
