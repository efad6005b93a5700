/*
 * Shows a help board in the city with a reminder marker and a scrolling title, and opens the FAQ
 * when tapped; each entry point returns at once when CustomDefine.IsTorlaZoPackage is true. Update
 * mirrors AccountManager.HelpShift every frame: while it is set, the marker shows and the title is
 * stopped, and tapping clears it.
 */
using UnityEngine;
using UI;
using I2.Loc;

/// <summary>
/// Building controller help shift.
/// </summary>
public class BuildingControllerHelpShift : BuildingControllerNew
{
    private const string path = "Prefab/City/InfoBoard";

    public Transform boardRoot;
    /// <summary>
    /// Reminder marker, toggled from AccountManager.HelpShift.
    /// </summary>
    public GameObject isHadRevice; //提醒
    private InfoBoard infoTitle;

    public override void InitBuilding()
    {
        base.InitBuilding();
        if (CustomDefine.IsTorlaZoPackage())
        {
            return;
        }

        NGUITools.SetActive(isHadRevice, AccountManager.Instance.HelpShift);
        onBuildingSelected += this.OnBuildingSelected;

        // The title board loads asynchronously; until the callback runs, infoTitle is null and
        // Update skips it.
        if (null == infoTitle)
        {
            AssetManager.Instance.LoadAsync(path, (obj, ret) =>
            {
                GameObject go = Utils.DuplicateGOB(obj as GameObject, boardRoot);
                infoTitle = go.GetComponent<InfoBoard>();
                infoTitle.Init("help_board_scrolling_title");
                AssetManager.Instance.UnLoadAsset(path);
            });
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= this.OnBuildingSelected;

        if (null != infoTitle)
        {
            GameObject.Destroy(infoTitle.gameObject);
            infoTitle = null;
        }
    }

    public void OnClickHandler()
    {
        if (CustomDefine.IsTorlaZoPackage())
        {
            return;
        }

        // Clearing the flag hides the marker and resumes the title on the next Update.
        AccountManager.Instance.HelpShift = false;
        AccountManager.Instance.ShowFASQs();
    }

    private void Update()
    {
        if (CustomDefine.IsTorlaZoPackage())
        {
            return;
        }

        NGUITools.SetActive(isHadRevice, AccountManager.Instance.HelpShift);

        if (infoTitle != null)
        {
            if (AccountManager.Instance.HelpShift)
            {
                infoTitle.Stop();
            }
            else
            {
                infoTitle.Resume();
            }
        }
    }

    private void OnBuildingSelected()
    {
        OnClickHandler();
    }
}
