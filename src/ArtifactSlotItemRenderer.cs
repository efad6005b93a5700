/*
 * Fills one artifact slot card with the artifact's image and name from config, and with either its
 * current holder and optional map coordinates or a hint on how to obtain it. SetData stores the
 * item info and records the name label's starting width and the view icon's starting position.
 * UpdateUI uses these to keep the icon beside the name as the name's width changes. Click handlers
 * open the description or detail popup, or close the dialog and jump to the holder's map tile.
 */
using UnityEngine;
using DG.Tweening;
using UI;

public class ArtifactSlotItemRenderer : MonoBehaviour
{
    public UITexture artifactTexture;
    public UILabel artifactName;

    public UILabel ownerName;
    public UILabel ownerLocation;
    public UILabel getMethodHint;

    public UISprite nameLineSprite;
    public UISprite viewIconSprite;
    public UISprite getMethodLineSprite;

    public UILabel ownerStatus;
    public GameObject noOwnerHintNode;
    public GameObject ownerDetailNode;

    private ArtifactDlg.ArtifactItemInfo _artifactItemInfo;
    private float _originNameWidth = 0f;
    private Vector3 _originViewIconPosition = Vector3.zero;

    public void SetData(ArtifactDlg.ArtifactItemInfo artifactItemInfo)
    {
        _artifactItemInfo = artifactItemInfo;
        // This is captured before UpdateUI sets the new name, so it is the printed width of
        // whatever text the label held before.
        _originNameWidth = artifactName.printedSize.x;
        _originViewIconPosition = viewIconSprite.transform.localPosition;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (_artifactItemInfo == null)
            return;

        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactItemInfo.artifactId);
        if (artifactInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null, true);
            artifactName.text = artifactInfo.Name;
        }

        if (_artifactItemInfo.ownerUid > 0)
        {
            ownerName.text = Utils.XLAT("id_bearer") + _artifactItemInfo.ownerName;
            // Coordinates show only when both are non-negative and the holder is in the home
            // kingdom, which OnOwnerLocationClickHandler relies on when it builds the tile with
            // the player's own world id.
            if (_artifactItemInfo.mapX >= 0 && _artifactItemInfo.mapY >= 0 && _artifactItemInfo.isInHomeKingdom)
            {
                ownerLocation.text = string.Format("X: {0} Y: {1}", _artifactItemInfo.mapX, _artifactItemInfo.mapY);
                NGUITools.SetActive(ownerLocation.transform.parent.gameObject, true);
            }
            else
            {
                NGUITools.SetActive(ownerLocation.transform.parent.gameObject, false);
            }
        }
        else
        {
            getMethodHint.text = Utils.XLAT("artifact_how_to_obtain");
            getMethodLineSprite.width = getMethodHint.width;
        }

        float nameWidthDif = artifactName.width - _originNameWidth;
        nameLineSprite.width = artifactName.width * 2;
        viewIconSprite.transform.localPosition = new Vector3(_originViewIconPosition.x + nameWidthDif, _originViewIconPosition.y, _originViewIconPosition.z);

        NGUITools.SetActive(noOwnerHintNode, _artifactItemInfo.ownerUid <= 0);
        NGUITools.SetActive(ownerDetailNode, _artifactItemInfo.ownerUid > 0);
        // The status label appears only when the holder is outside the home kingdom.
        NGUITools.SetActive(ownerStatus.gameObject, !_artifactItemInfo.isInHomeKingdom);
    }

    public void OnMoreDescriptionClickHandler()
    {
        UIManager.inst.OpenPopup("Artifact/ArtifactDescriptionPopup", new ArtifactDescriptionPopup.Parameter()
        {
            artifactId = _artifactItemInfo.artifactId,
        });
    }

    public void OnOwnerLocationClickHandler()
    {
        UIManager.inst.CloseDlg(null);

        LPTile tile = new LPTile();
        tile.k = PlayerData.inst.userData.world_id;
        tile.x = _artifactItemInfo.mapX;
        tile.y = _artifactItemInfo.mapY;
        LinkerHub.Instance.LHGotoTile(tile);
    }

    public void OnArtifactNameClickHandler()
    {
        UIManager.inst.OpenPopup("Artifact/ArtifactDetailsPopup", new ArtifactDetailsPopup.Parameter()
        {
            artifactId = _artifactItemInfo.artifactId
        });
    }
}
