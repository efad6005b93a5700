/*
 * Shows the one time-limited artifact slot for a player and refreshes it once per second while
 * subscribed. RefreshForPlayer stores the player id and red-hint flag, hooks the Oscillator second
 * tick and redraws at once. ClearData must be called to unhook the tick. UpdateUI and the click
 * handler both take the first entry of the hero's limited artifacts and resolve it through the
 * city's limited artifact table, which holds the artifact id and end time.
 */
using UnityEngine;

public class ArtifactTimeLimitedSlot : MonoBehaviour
{
    public UILabel artifactFinishedTime;
    public UITexture artifactFrame;
    public UITexture artifactTexture;

    public GameObject artifactEquippedNode;
    public GameObject artifactUnEquippedNode;
    public GameObject artifactCanEquipHintNode;

    private long _userId;
    private bool _showRedNode;

    /// <summary>
    /// Calling this again for another player is fine, because AddEventHandler removes the handler
    /// before adding it.
    /// </summary>
    public void RefreshForPlayer(long userId, bool showRedNode = true)
    {
        _userId = userId;
        _showRedNode = showRedNode;
        AddEventHandler();
        UpdateUI();
    }

    public void ClearData()
    {
        RemoveEventHandler();
    }

    /// <summary>
    /// The player's own slot opens the purchase list. Another player's slot shows the detail of
    /// their equipped limited artifact, if any.
    /// </summary>
    public void OnArtifactBtnPressed()
    {
        //buy artifact
        if (_userId == PlayerData.inst.uid)
        {
            ArtifactSalePayload.Instance.ShowArtifactBuyInventory();
        }
            //show artifact equip detail
        else
        {
            DB.HeroData hero = DB.DBManager.inst.DB_hero.Get(_userId);
            DB.CityData city = DB.DBManager.inst.DB_City.GetByUid(_userId);
            if (hero != null)
            {
                if (hero.IsArtifactLimitedEquiped())
                {
                    // Only the first value is examined because the loop always breaks after one
                    // pass. If the city lacks that key, nothing opens.
                    var artifacts = hero.ArtifactsLimited.Values.GetEnumerator();
                    while (artifacts.MoveNext())
                    {
                        if (city != null && city.ArtifactsLimited.ContainsKey(artifacts.Current))
                        {
                            ArtifactLimitedData data = city.ArtifactsLimited[artifacts.Current];
                            if (data != null)
                            {
                                ArtifactSalePayload.Instance.ShowArtifactDetail(data.ArtifactId);
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the hero has an equipped limited artifact but the city table lacks it, no branch writes
    /// any node, and the previous display stays.
    /// </summary>
    private void UpdateUI()
    {
        DB.HeroData userHero = DB.DBManager.inst.DB_hero.Get(_userId);
        DB.CityData userCityData = DB.DBManager.inst.DB_City.GetByUid(_userId);
        if (userHero != null && userHero.IsArtifactLimitedEquiped())
        {
            var artifacts = userHero.ArtifactsLimited.Values.GetEnumerator();
            while (artifacts.MoveNext())
            {
                if (userCityData != null && userCityData.ArtifactsLimited.ContainsKey(artifacts.Current))
                {
                    ArtifactLimitedData artifactData = userCityData.ArtifactsLimited[artifacts.Current];
                    if (artifactData != null)
                    {
                        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(artifactData.ArtifactId);
                        if (artifactInfo != null)
                        {
                            // The texture names are compared so that the per-second refresh
                            // reloads textures only when they differ from the shown ones.
                            if (artifactFrame.mainTexture == null || artifactFrame.mainTexture.name != "frame_equipment_3")
                            {
                                BuilderFactory.Instance.HandyBuild(artifactFrame, artifactInfo.TimeLimitedArtifactFramePath, null);
                            }
                            if (artifactTexture.mainTexture == null || artifactTexture.mainTexture.name != artifactInfo.icon)
                            {
                                BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null);
                            }
                        }

                        // Remaining seconds are the end time minus server time. For example, an
                        // end time of 5000 against a server timestamp of 4400 formats 600 seconds.
                        artifactFinishedTime.text = Utils.FormatTime(artifactData.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true);
                        NGUITools.SetActive(artifactEquippedNode, true);
                        NGUITools.SetActive(artifactUnEquippedNode, false);
                        NGUITools.SetActive(artifactCanEquipHintNode, false);
                    }
                }
                break;
            }
        }
        else
        {
            artifactFrame.mainTexture = null;
            artifactTexture.mainTexture = null;
            NGUITools.SetActive(artifactEquippedNode, false);
            NGUITools.SetActive(artifactUnEquippedNode, true);
            // The red hint needs the flag from RefreshForPlayer and at least one limited artifact
            // owned by the city.
            NGUITools.SetActive(artifactCanEquipHintNode, (_showRedNode && userCityData != null && userCityData.ArtifactsLimited.Count > 0));
        }
    }

    /// <summary>
    /// Runs on every Oscillator second tick. The tick value is ignored, and the UI is recomputed
    /// from current data.
    /// </summary>
    private void OnSecondEvent(int time)
    {
        UpdateUI();
    }

    private void AddEventHandler()
    {
        // Removing first keeps exactly one subscription even when RefreshForPlayer runs
        // repeatedly.
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    private void RemoveEventHandler()
    {
        // The Oscillator is only touched if it reports itself available, so clearing during
        // teardown skips the unsubscribe.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }
}
