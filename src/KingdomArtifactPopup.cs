/*
 * Shows an artifact's name, description, image and benefits for the id passed in a Parameter.
 * OnOpen stores the id, then Initialize reads the artifact config and fills the widgets. OnClose
 * disposes the benefit content before running the base close.
 */
using UI;
using UnityEngine;

public class KingdomArtifactPopup : Popup
{
    public UILabel artifactName;
    public UILabel artifactDescription;
    public UITexture artifactTexture;
    public EquipmentBenefits benefitContent;

    /// <summary>
    /// Kept between openings; it is only overwritten when a Parameter is supplied.
    /// </summary>
    private long artifactId;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter param = orgParam as Parameter;
        // Without a Parameter, the previously stored id is used, which is 0 on the first open.
        if (param != null)
        {
            artifactId = param.artifactId;
        }

        Initialize();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        Dispose();
        base.OnClose(orgParam);
    }

    private void Initialize()
    {
        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(artifactId);
        // An unknown id leaves every widget as it was, including text from an earlier artifact.
        if (artifactInfo == null)
        {
            return;
        }

        // Benefits are initialized only when present; otherwise the benefit content is left
        // untouched.
        if(artifactInfo.benefits != null)
            benefitContent.Init(artifactInfo.benefits);
        
        artifactName.text = artifactInfo.Name;
        artifactDescription.text = artifactInfo.Description;
        BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null, true, false, string.Empty);
    }


    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnOkayBtnPressed()
    {
        // Okay and close behave the same: both close this popup by its ID.
        OnCloseBtnPressed();
    }

    private void Dispose()
    {
        benefitContent.Dispose();
    }

    public class Parameter : PopupParameter
    {
        public long artifactId;
    }
}
