/*
 * Shows one tracked member row (portrait, power, name and k/x/y) and lets the player jump to that
 * member on the world map. While tracking is inactive the row shows the unknown-location marker.
 * While tracking is active, a kingdom above 0 shows the known-location marker and anything else
 * shows the can't-track marker. Clicking a location in another kingdom only shows a toast. In the
 * player's own kingdom it closes dialogs and popups, switches to PVP mode behind a cloud
 * transition if needed, and moves the map to that location.
 */
using UnityEngine;
using UI;
public class AllianceWarTrackSlot : MonoBehaviour
{
    [SerializeField]
    private UITexture _texturePortrait;
    [SerializeField]
    private UILabel _labelPower;
    [SerializeField]
    private UILabel _labelK;
    [SerializeField]
    private UILabel _labelX;
    [SerializeField]
    private UILabel _labelY;
    [SerializeField]
    private UILabel _labelName;
    [SerializeField]
    private GameObject _objLocationKnown;
    [SerializeField]
    private GameObject _objLocationUnknown;
    [SerializeField]
    private GameObject _objCantTrack;
    private AllianceWarTrackData.TrackMemberData _trackMemberData;

    public void SetData(AllianceWarTrackData.TrackMemberData trackMemberData)
    {
        _trackMemberData = trackMemberData;
        UpdateUI();
    }

    public void RefreshUI()
    {
        UpdateUI();
    }

    public void OnTrackLocationClicked()
    {
        if (_trackMemberData == null)
            return;

        // A kingdom of 0 or below means the location is unknown, so such clicks fall through
        // without doing anything.
        if (_trackMemberData.Location.K > 0 && _trackMemberData.Location.K != PlayerData.inst.userData.current_world_id)
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.GetWithPara("toast_alliance_warfare_tracking_kingdom", new System.Collections.Generic.Dictionary<string, string>{ { "0", _trackMemberData.Location.K.ToString() } }));
            return;
        }

        if (_trackMemberData.Location.K > 0)
        {
            UIManager.inst.CloseDlg();
            UIManager.inst.CloseAllPopup();
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
            {
                UIManager.inst.Cloud.CoverCloud(() =>
                {
                    CitadelSystem.inst.ForceHide();
                    GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                    // The PVP map is built only when no controller exists yet.
                    if (PVPSystem.Instance.Controller == null)
                    {
                        PVPMapData.Initialize();
                        PVPSystem.Instance.Setup(PVPMapData.MapData);
                    }
                    Utils.ExecuteInSecs(0f, () =>
                    {
                        UIManager.inst.Cloud.PokeCloud(() =>
                        {
                            // The location is read again here, after the cloud transition, from
                            // the stored member data.
                            PVPSystem.Instance.Map.GotoLocation(_trackMemberData.Location, false);
                            UIManager.inst.tileCamera.StartAutoZoom();
                        });
                    });
                });
            }
            else
            {
                PVPSystem.Instance.Map.GotoLocation(_trackMemberData.Location, false);
            }
        }
    }

    private void UpdateUI()
    {
        if (_trackMemberData == null)
            return;

        // The portrait texture path ends with the member's portrait number.
        Utils.SetPortrait(_texturePortrait, "Texture/Hero/player_portrait_" + _trackMemberData.Portrait);
        _labelPower.text = Utils.FormatThousands(_trackMemberData.Power.ToString());
        _labelK.text = string.Format("K:{0}", _trackMemberData.Location.K);
        _labelX.text = _trackMemberData.Location.X.ToString();
        _labelY.text = _trackMemberData.Location.Y.ToString();
        _labelName.text = _trackMemberData.Name;
        // All three markers are switched off first, so only the one chosen below stays visible.
        NGUITools.SetActive(_objLocationKnown, false);
        NGUITools.SetActive(_objLocationUnknown, false);
        NGUITools.SetActive(_objCantTrack, false);
        if (!AllianceWarPayload.Instance.TrackData.IsTracking)
        {
            NGUITools.SetActive(_objLocationUnknown, true);
        }
        else
        {
            NGUITools.SetActive(_objLocationKnown, _trackMemberData.Location.K > 0);
            NGUITools.SetActive(_objCantTrack, _trackMemberData.Location.K <= 0);
        }
    }
}
