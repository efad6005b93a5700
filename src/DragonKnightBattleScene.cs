/*
 * Builds the scene for a dragon knight fight. Startup first tears down earlier models, then gives
 * each moral player the battle HUD's MyHUD, or null when the system is not ready. Each evil
 * player, sorted by PlayerId, is then placed on the next slot with a loaded model, a
 * GuardEventReceiver and a RoundPlayerHud before being started. Shutdown destroys every model
 * Startup created.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a dragon knight fight: each opponent's model (from the NPC folder) stands on one of the
/// scene's slots with its HUD and an event receiver; the player's own knight uses the battle HUD's
/// player panel. Startup prepares every player for playback, Shutdown removes the models.
/// </summary>
public class DragonKnightBattleScene : MonoBehaviour
{
    public Transform[] Slots;
    public RoundPlayerHud HudTemplate;

    /// <summary>
    /// Every model Startup creates; Shutdown destroys these and empties the list.
    /// </summary>
    private List<GameObject> _models = new List<GameObject>();

    public void Startup(Dictionary<long, RoundPlayer> morals, Dictionary<long, RoundPlayer> evils)
    {
        Shutdown();
        gameObject.SetActive(true);

        foreach (RoundPlayer moral in morals.Values)
        {
            // Every moral player gets the same MyHUD, and that HUD is initialized again for each
            // moral player.
            MyPlayerHUD hud = DragonKnightSystem.Instance.IsReady ? DragonKnightSystem.Instance.Controller.BattleHud.MyHUD : null;
            if (hud != null)
                hud.Initialize();
            moral.Startup(null, hud);
        }

        int index = 0;
        List<RoundPlayer> sorted = new List<RoundPlayer>(evils.Values);
        // Sorting fixes the slot order. For example, ids 7, 3 and 9 take slots 0, 1 and 2 in the
        // order 3, 7, 9.
        sorted.Sort((a, b) => a.PlayerId.CompareTo(b.PlayerId));
        foreach (RoundPlayer evil in sorted)
        {
            // Past the last slot, or on a null slot or a null array, the model is parented to the
            // scene's own transform.
            Transform slot = Slots != null && index < Slots.Length && Slots[index] != null ? Slots[index] : transform;
            index++;
            GameObject model = LoadModel(evil.Model, slot);
            _models.Add(model);

            GuardEventReceiver receiver = model.GetComponentInChildren<GuardEventReceiver>();
            // A receiver is added to the model root when none exists in its children, so every
            // evil player gets one, linked both ways.
            if (receiver == null)
                receiver = model.AddComponent<GuardEventReceiver>();
            receiver.Player = evil;
            evil.Receiver = receiver;

            RoundPlayerHud hud = model.GetComponentInChildren<RoundPlayerHud>();
            // The template is cloned only when the model carries no HUD of its own.
            if (hud == null && HudTemplate != null)
            {
                GameObject hudObject = Object.Instantiate(HudTemplate.gameObject);
                hudObject.transform.SetParent(model.transform, false);
                hudObject.SetActive(true);
                hud = hudObject.GetComponent<RoundPlayerHud>();
            }
            if (hud != null)
            {
                hud.Initialize();
                hud.SetLordInfo(evil.UserData);
            }
            evil.Startup(model.GetComponentInChildren<Animation>(), hud);
        }
    }

    private static GameObject LoadModel(string modelName, Transform parent)
    {
        GameObject prefab = string.IsNullOrEmpty(modelName) ? null : AssetManager.Instance.HandyLoad(DragonKnightUtils.NPC_PATH + modelName, null) as GameObject;
        // With no name or a failed load, an empty GameObject is created instead, named after the
        // model or "guard", so the rest of Startup still runs.
        GameObject model = prefab != null ? Object.Instantiate(prefab) : new GameObject(string.IsNullOrEmpty(modelName) ? "guard" : modelName);
        model.transform.SetParent(parent, false);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;
        model.transform.localScale = Vector3.one;
        model.SetActive(true);
        return model;
    }

    public void Shutdown()
    {
        for (int i = 0; i < _models.Count; i++)
        {
            if (_models[i] != null)
                Destroy(_models[i]);
        }
        _models.Clear();
    }
}
