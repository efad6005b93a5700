/*
 * Lets the player name their dragon while a 3D view of the dragon is shown in the popup. On show
 * the input is filled with a localized default name and the dragon model is loaded under
 * dragonroot. Each edit recounts the name's UTF-8 bytes for the "n/15" counter and enables OK only
 * for 3 to 15 bytes. OK just closes the popup; the rename is sent in OnClose, so closing in any
 * way sends a name. After that the dragon-skill tutorial starts unless it is skipped or already
 * finished.
 */
using System.Text;
using I2.Loc;
using UI;
using UnityEngine;

public class DragonNamePopup : UI.Popup
{
    public UILabel mCharsRemainingValue;
    public UIInput mCityNameInput;
    public UILabel mCityNameInputLabel;
    public UIButton mOkBtn;
    public UISprite mStatusSprite;
    public Transform dragonroot;

    private DragonView _dragonView;

    public void SetDetails()
    {
        mCityNameInput.value = Utils.XLAT("dragon_init_name_placeholder");
        byte[] nameBytes = Encoding.UTF8.GetBytes(mCityNameInput.text);
        // The counter is in UTF-8 bytes, not characters.
        mCharsRemainingValue.text = string.Format("{0}/15", nameBytes.Length);
        mStatusSprite.spriteName = "green_tick";
        mOkBtn.isEnabled = true;
        CreateDragon();
    }

    public void OnCloseBtn()
    {
        UIManager.inst.CloseTopPopup();
    }

    public void OnInputChanged()
    {
        // Reads the input's label text rather than its value.
        string nameStr = mCityNameInputLabel.text;
        int byteCount = 0;
        if (nameStr.Length != 0)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(nameStr);
            byteCount = nameBytes.Length;
        }

        // An empty input shows "0/15".
        mCharsRemainingValue.text = string.Format("{0}/15", byteCount);
        if (CheckName())
        {
            mStatusSprite.spriteName = "green_tick";
            mOkBtn.isEnabled = true;
        }
        else
        {
            mStatusSprite.spriteName = "red_cross";
            mOkBtn.isEnabled = false;
        }
    }

    /// <summary>
    /// Counts UTF-8 bytes, so a character taking 3 bytes uses 3 of the 15; for example "ab" (2
    /// bytes) fails and "abc" (3 bytes) passes.
    /// </summary>
    private bool CheckName()
    {
        string nameStr = mCityNameInputLabel.text;
        if (nameStr.Length == 0)
        {
            return false;
        }
        byte[] nameBytes = Encoding.UTF8.GetBytes(nameStr);
        bool res = nameBytes.Length >= 3 && nameBytes.Length <= 15;
        return res;
    }

    public void OnOKBtnPressed()
    {
        // No rename happens here; closing runs OnClose, which sends the name.
        OnCloseBtn();
    }

    private void CreateDragon()
    {
        ReleaseDragon();
        // Builds the view data from the player's dragon with arguments 0 and false, and mounts the
        // view at the root's origin before the asset loads.
        DragonViewData data = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData, 0, false);
        _dragonView = new DragonView();
        _dragonView.Mount(dragonroot, Vector3.zero, Quaternion.Euler(Vector3.one), Vector3.one);
        _dragonView.LoadAsync(data, true, delegate (bool ret, Object asset)
        {
            // Once loading succeeds, the model's renderers are moved to the root's layer so the
            // popup's camera draws them.
            if (ret)
            {
                _dragonView.SetRendererLayer(dragonroot.gameObject.layer);
            }
        });
        _dragonView.OnStateChange += OnDragonViewStateChange;
    }

    private void OnDragonViewStateChange(SpriteView.State previous, SpriteView.State next)
    {
        if (previous == SpriteView.State.Initialized && next == SpriteView.State.Loaded)
        {
        }
    }

    private void ReleaseDragon()
    {
        if (_dragonView != null)
        {
            _dragonView.Dispose();
        }
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        SetDetails();
    }
    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        var name = mCityNameInput.value;
        // An input outside 3 to 15 UTF-8 bytes, empty included, falls back to the placeholder
        // name, so an invalid name is never sent.
        int nameByteCount = Encoding.UTF8.GetBytes(name).Length;
        if (nameByteCount < 3 || nameByteCount > 15) {
            name = Utils.XLAT("dragon_init_name_placeholder");
        }
        // The rename is sent with no callback, before the base close runs and the dragon model is
        // released.
        PlayerData.inst.dragonController.RenameDragon(name, null);
        base.OnClose(orgParam);
        ReleaseDragon();

        if (!NewTutorial.skipTutorial)
        {
            // The tutorial resumes from its saved record point unless that point reads "finished".
            string point = NewTutorial.Instance.GetRecordPoint("Tutorial_dragon_skill");
            if ("finished" != point)
            {
                NewTutorial.Instance.InitTutorial("Tutorial_dragon_skill");
                NewTutorial.Instance.LoadTutorialData(point);
            }
        }
    }
}
