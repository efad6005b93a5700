/*
 * Shows an artifact's details: image, frame, coloured name, description, benefit list, and either
 * an available-time row for time-limited artifacts or a protection countdown for normal ones.
 * OnShow stores the id, subscribes to Oscillator's second event and renders. Each second,
 * ShowArtifactProtectedTime re-reads the player's artifact data for the current world to refresh
 * the countdown, and OnHide unsubscribes. Static data comes from ConfigManager and per-player data
 * from DBManager.
 */
using DB;
using I2.Loc;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class ArtifactDetailsPopup : Popup
{
    #region Popup.PopupParameter
    public class Parameter : Popup.PopupParameter
    {
        public long artifactId;
    }
    #endregion

    #region public meta info
    public UITexture artifactFrame;
    public UITexture artifactTexture;
    public UILabel artifactName;
    public UILabel artifactSpecificDesc;
    public UILabel artifactTimesLimitedText;
    public UILabel artifactProtectedTime;
    public GameObject artifactProtectedTimeNode;
    public UILabel artifactAvaliableTime;
    public GameObject artifactAvaliableTimeNode;
    public GameObject specialEffectNode;
    public UIScrollView scrollView;
    public UITable table;
    public EquipmentBenefits benefitContent;
    #endregion

    #region private
    private long _artifactId;
    /// <summary>
    /// The name label's starting local position, captured once per instance and restored on every
    /// render, so the 50-unit downward shift never accumulates across shows.
    /// </summary>
    private Vector3 _artifactNameOriginPos;
    private bool _artifactNameOriginSaved;
    #endregion

    #region override
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter artifactDetailsParam = orgParam as Parameter;
        if (artifactDetailsParam != null)
        {
            _artifactId = artifactDetailsParam.artifactId;
        }
        // Each OnShow adds the second handler and OnHide removes it. Shows and hides must pair, or
        // OnSecondHandler would be subscribed more than once.
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
    }
    #endregion

    #region public
    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
    #endregion

    #region private
    private void UpdateUI()
    {
        ShowArtifactDetails();
        ShowArtifactProtectedTime();
    }
    private void ShowArtifactDetails()
    {
        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactId);
        if (artifactInfo == null)
            return;

        // With null benefits, benefitContent is not re-initialised and keeps what it showed
        // before.
        if(artifactInfo.benefits != null)
        {
            benefitContent.Init(artifactInfo.benefits);
        }

        BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null);

        // The uses row is hidden first and only re-enabled in the magic_source_stone branch, so it
        // never carries over from a previous artifact.
        NGUITools.SetActive(artifactTimesLimitedText.gameObject, false);            
        if (artifactInfo.activeEffect == "magic_source_stone")
        {
            artifactSpecificDesc.text = artifactInfo.GetSpecialDescription(new object[] { artifactInfo.deleteTypeParam, (int)artifactInfo.activeEffectValue });
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Both sides of the count come from activeEffectValue2 truncated to an int. For
            // example, 3.0 gives "3/3".
            param.Add("0", string.Format("{0}/{0}", (int)artifactInfo.activeEffectValue2));
            artifactTimesLimitedText.text = I2.Loc.ScriptLocalization.GetWithPara("artifact_temp_peace_shields_remaining", param);
            NGUITools.SetActive(artifactTimesLimitedText.gameObject, true);
        }
        else
        {
            artifactSpecificDesc.text = artifactInfo.Description;
        }

        // Visibility is decided by the description field, not by the Description property written
        // to the label above.
        if (string.IsNullOrEmpty(artifactInfo.description))
            NGUITools.SetActive(specialEffectNode, false);
        else
            NGUITools.SetActive(specialEffectNode, true);

        if (!_artifactNameOriginSaved)
        {
            _artifactNameOriginPos = artifactName.transform.localPosition;
            _artifactNameOriginSaved = true;
        }
        artifactName.transform.localPosition = _artifactNameOriginPos;
        // times limited artifact
        if (artifactInfo.IsTimeLimitArtifact)
        {
            // For time-limited artifacts, the available-time row shows ArtifactLimitTime and the
            // protection row is hidden. ShowArtifactProtectedTime never touches that row for these
            // artifacts.
            artifactName.text = string.Format("[98339E]{0}[-]", artifactInfo.Name);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", Utils.FormatTime(artifactInfo.ArtifactLimitTime, false, false, true));
            artifactAvaliableTime.text = ScriptLocalization.GetWithPara("artifact_temp_time_num", param);
            NGUITools.SetActive(artifactAvaliableTimeNode, true);
            NGUITools.SetActive(artifactProtectedTimeNode, false);
            BuilderFactory.Instance.HandyBuild(artifactFrame, artifactInfo.TimeLimitedArtifactFramePath, null);
        }
        else
        {
            // normal artifact
            artifactName.text = string.Format("[E1A31D]{0}[-]", artifactInfo.Name);

            //hide the time line if the artifact hasn't equiped yet
            ArtifactData artifactData = DBManager.inst.DB_Artifact.GetArtifactData(PlayerData.inst.userData.world_id, _artifactId);
            // With no protection time showing, the name is moved down 50 units to take that row's
            // place. The position is restored to its original value on every OnShow first, so
            // repeated shows of the same popup instance do not shift it further.
            if (artifactData == null || artifactData.ProtectedLeftTime <= 0)
            {
                artifactName.transform.localPosition = new Vector3(artifactName.transform.localPosition.x, artifactName.transform.localPosition.y - 50, 0);
            }

            BuilderFactory.Instance.HandyBuild(artifactFrame, artifactInfo.NormalArtifactFramePath, null);
        }

        // The table and scroll view are repositioned 0.05 seconds later rather than in this call,
        // so the layout runs after the label and benefit changes above.
        Utils.ExecuteInSecs(0.05f, delegate () {
            table.repositionNow = true;
            table.Reposition();
            scrollView.ResetPosition();
        });
    }

    /// <summary>
    /// Called on render and once per second. It only affects normal artifacts, and hides the
    /// protection row when no player data exists or the time left is zero or less.
    /// </summary>
    private void ShowArtifactProtectedTime()
    {
        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactId);
        if (artifactInfo == null)
            return;
        // normal artifact        
        if (!artifactInfo.IsTimeLimitArtifact)        
        {
            ArtifactData artifactData = DBManager.inst.DB_Artifact.GetArtifactData(PlayerData.inst.userData.world_id, _artifactId);
            if (artifactData != null && artifactData.ProtectedLeftTime > 0)
            {
                artifactProtectedTime.text = Utils.FormatTime(artifactData.ProtectedLeftTime, true, false, true);
                NGUITools.SetActive(artifactProtectedTimeNode, true);
            }
            else
            {
                NGUITools.SetActive(artifactProtectedTimeNode, false);
            }
        }
    }

    private void OnSecondHandler(int time)
    {
        ShowArtifactProtectedTime();
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondHandler;
    }

    private void RemoveEventHandler()
    {
        // Unsubscribes only when Oscillator reports it is available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        }
    }
    #endregion
}
