/*
 * Lets a mini map landmark, only while a tutorial is running, set the camera's trigger coordinate
 * and hit point from the landmark's X and Y in the camera's current kingdom, then put the camera
 * into its zooming state.
 */
using UnityEngine;

public class MiniMapTutorialTrigger : MonoBehaviour
{
    public void OnClick()
    {
        if (TutorialManager.Instance.IsRunning)
        {
            MiniMapLandMark landMark = this.gameObject.GetComponent<MiniMapLandMark>();
            if (landMark != null)
            {
                Coordinate coordinate = new Coordinate(MiniMapSystem.Instance.TheCamera.Kingdom.WorldID, landMark.X, landMark.Y);
                Vector3 hitPoint = (Vector3)MiniMapSystem.Instance.TheCamera.Center.ConvertXYToWorldPoint(landMark.X, landMark.Y);

                MiniMapSystem.Instance.TheCamera.TriggerCoordinate = coordinate;
                MiniMapSystem.Instance.TheCamera.TriggerHitPoint = hitPoint;
                MiniMapSystem.Instance.TheCamera.TheCamearState = MiniMapCamera.CameraState.ZOOMING;
            }
        }
    }
}
