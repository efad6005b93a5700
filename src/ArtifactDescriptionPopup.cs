/*
 * Shows an artifact's name and gain-method text in a popup. OnShow takes the artifact id from its
 * Parameter, and UpdateUI reads that id's config entry. When no entry exists, UpdateUI returns
 * early and the labels keep their previous text.
 */
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class ArtifactDescriptionPopup : Popup
{
    #region Popup.PopupParameter
    public class Parameter : Popup.PopupParameter
    {
        public long artifactId;
    }
    #endregion

    public UILabel artifactName;
    public UILabel artifactSpecificDesc;

    private long _artifactId;

    #region override
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter artifactDescParam = orgParam as Parameter;
        // A missing or foreign parameter leaves _artifactId as it was on the previous show.
        if (artifactDescParam != null)
        {
            _artifactId = artifactDescParam.artifactId;
        }
        UpdateUI();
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
        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactId);
        if (artifactInfo == null)
            return;
        artifactName.text = artifactInfo.Name;
        artifactSpecificDesc.text = artifactInfo.GainMethodDescription;
    }
    #endregion
}
