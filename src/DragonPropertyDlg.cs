/*
 * Shows the player's dragon in a dialog: a 3D model view, its name, skill containers and power
 * item, plus buttons that open the rename and stats popups. OnOpen builds the model view once
 * under dragonRoot and OnClose disposes it. OnShow subscribes to dragon data changes and to camera
 * drag and click events before filling the UI, and OnHide unsubscribes them. A dragon data change
 * for the current player re-runs UpdateUI, which reloads the model asynchronously and starts its
 * idle animation once loaded. Dragging on the dragon texture rotates dragonRoot.
 */
using System;
using I2.Loc;
using DB;
using UI;
using UnityEngine;

public class DragonPropertyDlg : Dialog
{
    public UILabel title;
    public UILabel dragonName;
    public DragonSkillContainer[] container;
    public DragonPowerItem powerItem;
    public UITexture renameIcon;
    public UITexture dragonTexture;
    public GameObject dragonRoot;
    /// <summary>
    /// OnDragEvent divides the horizontal drag distance by this value, so larger values turn the
    /// model more slowly; a 10-pixel drag with a factor of 2 turns it by -5 degrees.
    /// </summary>
    public float dragonRotateFactor = 1.0f;

    /// <summary>
    /// Created in OnOpen only when dragonRoot is assigned, and set back to null in OnClose; every
    /// use checks for null, so the dialog still works without a model.
    /// </summary>
    private DragonView _dragonView;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        if (dragonRoot != null)
        {
            _dragonView = new DragonView();
            _dragonView.Mount(dragonRoot.transform);
            _dragonView.SetPosition(Vector3.zero);
            _dragonView.SetRotation(Quaternion.identity);
            _dragonView.SetScale(new Vector3(400f, 400f, 400f));
            // Puts the model's renderers on dragonRoot's layer so they are drawn with the rest of
            // that hierarchy.
            _dragonView.SetRendererLayer(dragonRoot.layer);
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Handlers are added on every show and removed on every hide, so they stay paired when the
        // dialog is shown again.
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        // Nulling the field also makes any pending LoadAsync callback skip its work, because the
        // callback checks _dragonView before touching it.
        if (_dragonView != null)
        {
            _dragonView.Dispose();
            _dragonView = null;
        }

        base.OnClose(orgParam);
    }

    private void UpdateUI()
    {
        title.text = ScriptLocalization.Get("dragon_info_title", true);
        // The dragon's stored name is used as the lookup key for localization.
        dragonName.text = ScriptLocalization.Get(PlayerData.inst.dragonData.Name, true);
        powerItem.Refresh();

        BuilderFactory.Instance.HandyBuild(renameIcon, Utils.GetUITextPath() + "item_dragon_rename", null);

        for (int i = 0; i < container.Length; i++)
            container[i].Refresh();

        powerItem.Refresh();
        if (_dragonView != null)
        {
            DragonViewData dragonViewData = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData);
            // The callback runs after loading finishes, so it rechecks _dragonView in case the
            // dialog closed in the meantime. Only on success does it reapply dragonRoot's layer to
            // the loaded renderers and play the idle animation.
            _dragonView.LoadAsync(dragonViewData, true, (bool ret, UnityEngine.Object asset) =>
            {
                if (_dragonView != null && ret)
                {
                    _dragonView.SetRendererLayer(dragonRoot.layer);
                    _dragonView.PlayAnimation("idle");
                }
            });
        }
    }

    private void Clear()
    {
        RemoveEventHandler();

        for (int i = 0; i < container.Length; i++)
            container[i].Clear();

        powerItem.Clear();

        BuilderFactory.Instance.Release(renameIcon);
    }

    public void ResetSkill()
    { }

    private void AddEventHandler()
    {
        // Removal in RemoveEventHandler uses a new delegate instance and still works, because
        // delegate removal matches by target and method rather than by instance.
        DBManager.inst.DB_Dragon.onDataChanged += new Action<long>(OnDataChanged);

        UICamera.onDrag += OnDragEvent;
        UICamera.onClick += OnClickEvent;
    }

    private void OnDragonDataChange()
    {
        if (_dragonView != null)
        {
            DragonViewData dragonViewData = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData);
            _dragonView.LoadAsync(dragonViewData, true, (bool ret, UnityEngine.Object asset) =>
            {
                if (_dragonView != null && ret)
                {
                    _dragonView.SetRendererLayer(dragonRoot.layer);
                    _dragonView.PlayAnimation("idle");
                }
            });
        }
    }

    private void OnDataChanged(long id)
    {
        // DB_Dragon reports changes by id, and only the player's own uid triggers a refresh.
        if (id == PlayerData.inst.uid)
            UpdateUI();
    }

    private void RemoveEventHandler()
    {
        UICamera.onClick -= OnClickEvent;
        UICamera.onDrag -= OnDragEvent;

        DBManager.inst.DB_Dragon.onDataChanged -= new Action<long>(OnDataChanged);
    }

    private void OnDragEvent(GameObject go, Vector2 delta)
    {
        // UICamera reports drags on every object, so drags that start anywhere other than the
        // dragon texture are ignored.
        if (go != dragonTexture.gameObject)
            return;

        // Turns around the root's up axis against the drag direction: a drag of +20 pixels in x
        // with a factor of 1 rotates by -20 degrees.
        dragonRoot.transform.Rotate((Vector3.up), -delta.x / dragonRotateFactor);
    }

    private void OnClickEvent(GameObject go)
    {
        if (go != dragonTexture.gameObject)
            return;

        if (_dragonView != null)
        {
        }
    }

    public void ChangeDragonName()
    {
        UIManager.inst.OpenPopup("Dragon/DragonRenamePopup");
    }

    public void OnDragonStatsInfoClick()
    {
        // Passes the config entry for the dragon's current level to the stats popup.
        UIManager.inst.OpenPopup(DragonStatsInfoPopup.DRAGON_STATS_INFO_POPUP, new DragonStatsInfoPopup.Parameter() { dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level) });
    }
}
