/*
 * Shows the player's dragon shadow state: the owning dragon's name, dragon power, and either a
 * summon button or the remaining shadow time with a button to extend it. OnShow builds a large 3D
 * dragon view under the dragon root, reads the player's dragon record, draws the content and
 * subscribes to second ticks, dragon data changes and drags; OnHide undoes all of these and
 * disposes the view. Whether a shadow is active is recomputed from its remaining time on every
 * refresh. When the countdown reaches zero, OnSecond redraws once and stops listening to ticks.
 * Dragging on the dragon texture spins the model.
 */
using System;
using UI;
using UnityEngine;
using DB;

public class DragonPhantomMainDlg : UI.Dialog
{
    public class Parameter : DialogParameter
    {
    }

    [Serializable]
    private class Panel
    {
        /// <summary>
        /// Drag pixels per degree of rotation; larger values turn the model more slowly.
        /// </summary>
        public float DragonRotateFactor = 1f;

        public UIButton ButtonHelp;

        public UILabel LabelPhantomName;
        public UILabel LabelPhantomPower;

        public GameObject GoSummonEffect;

        public UITexture DragonTexture;
        public GameObject DragonRoot;

        public GameObject GoNoPhantomControl;
        public UIButton ButtonSummon;

        public GameObject GoPhantomControl;
        public UITexture TexIcon;
        public UILabel LabelRemainTime;
        public UIButton ButtonAdd;

        public GameObject RootNoPhantomEffect;
    }

    private DragonData dragonData;

    private DragonView dragonView;

    [SerializeField]
    private Panel panel;

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        dragonView = new DragonView();
        dragonView.Mount(panel.DragonRoot.transform);
        dragonView.SetPosition(Vector3.zero);
        dragonView.SetRotation(Quaternion.identity);
        // The model is scaled up 400 times to fit the UI.
        dragonView.SetScale(Vector3.one * 400f);
        dragonView.SetRendererLayer(panel.DragonRoot.layer);

        // The dragon record is looked up by the player's uid.
        dragonData = DBManager.inst.DB_Dragon.Get(PlayerData.inst.uid);

        UpdateContent();

        Oscillator.Instance.secondEvent += OnSecond;
        DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;

        UICamera.onDrag += OnDragEvent;
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;

        UICamera.onDrag -= OnDragEvent;

        // Clears both click handlers, because UpdateContent assigns one or the other depending on
        // the shadow state.
        UIEventListener.Get(panel.ButtonSummon.gameObject).onClick = null;
        UIEventListener.Get(panel.ButtonAdd.gameObject).onClick = null;

        // Removing this handler is harmless if OnSecond already removed it, since removing an
        // absent handler does nothing.
        Oscillator.Instance.secondEvent -= OnSecond;

        if (dragonView != null)
        {
            dragonView.Dispose();
            dragonView = null;
        }
    }

    private void UpdateContent()
    {
        if (dragonData == null)
        {
            return;
        }

        // An empty dragon name is passed through as an empty string rather than translated.
        string dragonName = !string.IsNullOrEmpty(dragonData.Name) ? Utils.XLAT(dragonData.Name) : string.Empty;
        panel.LabelPhantomName.text = Utils.XLAT("dragon_shadow_belonging_status", "0", dragonName);
        panel.LabelPhantomPower.text = PlayerData.inst.userData.dragon_power.ToString();

        // A shadow is active only while its remaining time is above 0; the two control groups and
        // the no-shadow effect switch on this one flag.
        bool noPhantom = DragonPhantomUtils.GetPhantomLeftTime() <= 0L;
        panel.GoNoPhantomControl.SetActive(noPhantom);
        panel.GoPhantomControl.SetActive(!noPhantom);

        panel.RootNoPhantomEffect.SetActive(noPhantom);

        BuilderFactory.Instance.HandyBuild(panel.TexIcon, "Texture/KingdomBuffIcons/kingdom_buff_dragon_phantom_time_percent", null);

        if (noPhantom)
        {
            UpdateNoPhantom();

            // With no shadow active the 3D model is disposed, and the field is set to null so
            // UpdateWithPhantom and OnHide skip it.
            if (dragonView != null)
            {
                dragonView.Dispose();
                dragonView = null;
            }
        }
        else
        {
            UpdateWithPhantom();
        }
    }
    private void UpdateNoPhantom()
    {
        UIEventListener.Get(panel.ButtonSummon.gameObject).onClick = OnSummon;
    }
    private void UpdateWithPhantom()
    {
        if (dragonView != null)
        {
            // Arguments 1 and true select the shadow form; the model plays its "fly" animation
            // once loaded.
            DragonViewData data = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData, 1, true);

            dragonView.LoadAsync(data, true, delegate (bool ret, UnityEngine.Object asset)
            {
                if (ret)
                {
                    dragonView.SetRendererLayer(panel.DragonRoot.layer);
                    dragonView.PlayAnimation("fly");
                }
            });
        }

        UIEventListener.Get(panel.ButtonAdd.gameObject).onClick = OnAdd;
    }

    private void OnDragonDataChanged(long dragonID)
    {
        // Only the player's own dragon record triggers a redraw.
        if (dragonID == PlayerData.inst.uid)
        {
            dragonData = DBManager.inst.DB_Dragon.Get(dragonID);
            UpdateContent();
        }
    }
    private void OnDragEvent(GameObject go, Vector2 delta)
    {
        if (go != panel.DragonTexture.gameObject)
        {
            return;
        }

        // Rotates about the vertical axis opposite to the horizontal drag; with factor 1, a
        // 30-pixel drag to the right turns the model 30 degrees.
        panel.DragonRoot.transform.Rotate(Vector3.up, -delta.x / panel.DragonRotateFactor);
    }

    private void OnSecond(int second)
    {
        long remainTime = DragonPhantomUtils.GetPhantomLeftTime();
        if (remainTime > 0L)
        {
            // Only the label changes while time remains; the full redraw waits until the shadow
            // runs out.
            panel.LabelRemainTime.text = Utils.FormatTime1(remainTime);
        }
        else
        {
            UpdateContent();
            // Stops ticking once the shadow has ended, so the redraw above happens only once.
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    private void OnSummon(GameObject go)
    {
        OperationTrace.TraceClick(ClickArea.SummonDragonPhantom_Lair);
        UIManager.inst.OpenDlg("Dragon/DragonPhantomListDlg", new DialogParameter(), true, true, true);
    }
    private void OnAdd(GameObject go)
    {
        UIManager.inst.OpenDlg("Dragon/DragonPhantomListDlg", new DialogParameter(), true, true, true);
    }
}
