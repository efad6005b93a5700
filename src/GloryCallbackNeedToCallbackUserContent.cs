/*
 * Lists the players who can be called back. Show writes the eligibility text from two game config
 * values and fetches the list on its first call only. UpdateUI, the fetch callback, returns old
 * rows to the pool, writes the player's own code and adds one pooled row per list entry. _totals
 * records every row handed out so Clear can give them all back.
 */
using UnityEngine;

using System.Collections.Generic;

public class GloryCallbackNeedToCallbackUserContent : MonoBehaviour, IContentView
{
    bool _isDestroy = false;

    public GloryCallbackUserRenderer itemPrefab;
    public UIGrid grid;
    public UIScrollView scrollView;

    public UIInput input;
    public UIButton searchBt;

    bool _init = false;
    /// <summary>
    /// _initUI makes the server fetch happen once per component lifetime; later Shows keep the rows
    /// already built.
    /// </summary>
    bool _initUI = false;

    /// <summary>
    /// The pool is initialised lazily, on the first GetItem call, with the row prefab.
    /// </summary>
    private GameObjectPool _pool = new GameObjectPool();
    private List<GloryCallbackUserRenderer> _totals = new List<GloryCallbackUserRenderer>();

    public GameObject emptyGo;

    public UILabel normalTip;

    public GameObject normalGo;
    public GameObject overGo;
    public UILabel code;

    public void OnCopyCode()
    {
        var code = GloryCallbackActivityPayload.Instance.OnlineUser.Code;
        Utils.SetClipboardText(code);
        UI.UIManager.inst.toast.Show(Utils.XLAT("toast_player_profile_copy_name_success"), null, 1f);

        GloryCallbackActivityPayload.Instance.PushBi("glory_callback_copy_code");
    }



    public void Show()
    {
        gameObject.SetActive(true);

        var notLogin = ConfigManager.inst.DB_GameConfig.GetData("return_player_not_login_days_min");
        var sh = ConfigManager.inst.DB_GameConfig.GetData("return_player_sh_lvl_min");

        // Arguments are passed as index/value pairs: slot 0 gets the not-logged-in day minimum and
        // slot 1 the level minimum.
        normalTip.text = Utils.XLAT("event_return_eligible_players_description", 0 ,notLogin.ValueInt, 1, sh.ValueInt);

        if(!_initUI)
        {
            _initUI = true;
            GloryCallbackActivityPayload.Instance.FetchNeedToCallbackUserList(UpdateUI);
        }
    }


    public void Hide()
    {
        gameObject.SetActive(false);
    }


    void UpdateUI()
    {
        // The fetch callback can arrive after this component is destroyed; the flag stops it from
        // building rows then.
        if (_isDestroy)
            return;

        // Returning the previous rows first keeps a second UpdateUI from leaving duplicate
        // entries.
        Clear();

        code.text = GloryCallbackActivityPayload.Instance.OnlineUser.Code;


        var list = GloryCallbackActivityPayload.Instance.WaittingForCallbackList;
        for(int i =0;i<list.Count;i++)
        {
            var item = GetItem();
            item.SetData(list[i]);
        }

        if (list.Count >0)
        {
            emptyGo.SetActive(false);
        }
        else
        {
            emptyGo.SetActive(true);
        }


        // Sets repositionNow and also calls Reposition, then resets the scroll view so the new
        // rows start from the top.
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
    }

    public void OnSearchPlayerButtonPress()
    {

    }

    private GloryCallbackUserRenderer GetItem()
    {
        if(!_init)
        {
            _init = true;
            _pool.Initialize(itemPrefab.gameObject, gameObject);
        }

        var item = _pool.AddChild(grid.gameObject);
        // Every pooled row is scaled to 0.8 each time it is handed out.
        item.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

        item.SetActive(true);

        var ui = item.GetComponent<GloryCallbackUserRenderer>();
        _totals.Add(ui);

        return ui;
    }

    void OnDestroy()
    {
        _isDestroy = true;
    }

    public void Dispose()
    {

    }

    /// <summary>
    /// Gives every tracked row back to the pool and empties the list, so _totals only holds rows
    /// that are currently shown.
    /// </summary>
    public void Clear()
    {
        for(int i = 0; i<_totals.Count;i++)
        {
            _pool.Release(_totals[i].gameObject);
        }

        _totals.Clear();
    }




}
