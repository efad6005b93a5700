/*
 * Shows one artifact as an icon, a name and an equipped tag. SetArtifactData hides the whole
 * object for null data. Otherwise it stores the data and fills the icon and name from the artifact
 * config entry, if one exists. It shows the tag when the player's hero has this artifact equipped.
 * A click passes the stored data to whatever delegate a caller put in OnClicked.
 */
using UnityEngine;

public class ArtifactItem : MonoBehaviour
{
    [SerializeField] private GameObject _rootTagEquiped;

    [SerializeField] private UITexture _textureIcon;
    [SerializeField] private GameObject _rootTagHighlight;

    [SerializeField] private UILabel _labelName;

    public System.Action<DB.ArtifactData> OnClicked = null;

    protected DB.ArtifactData _artifactData;
    public DB.ArtifactData ArtifactData { get { return _artifactData; } }

    public void SetArtifactData(DB.ArtifactData artifactData)
    {
        if (artifactData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        // The data is stored even when the config lookup below finds nothing, so a click still
        // reports this artifact.
        _artifactData = artifactData;

        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactData.ArtifactId);
        if (artifactInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(_textureIcon, artifactInfo.ImagePath, null);

            if (_labelName)
            {
                _labelName.text = artifactInfo.Name;
            }
        }

        DB.HeroData playerHeroData = PlayerData.inst.heroData;
        _rootTagEquiped.SetActive(playerHeroData != null && playerHeroData.IsArtifactEquiped(_artifactData.ArtifactId));
    }

    public void SetHighlight(bool highLight)
    {
        _rootTagHighlight.SetActive(highLight);
    }

    public void OnButtonClicked()
    {
        if (OnClicked != null)
        {
            OnClicked(_artifactData);
        }
    }
}
