/*
 * Drives the troop model of one map march. Setup picks the model name for the march data, swaps
 * the loaded model only when the name changed and the view is already set up, and returns the
 * column length for the caller. CreateModelFromResource loads and instantiates the prefab for the
 * current name. Action raises the attack flag and turns the model along the movement delta.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;

/// <summary>
/// The troop model of a march on the map: it loads the walking model of the march's strongest
/// troop class (cavalry, ranged, infantry, siege; a scout without troops), faces it along the
/// route and plays its attack.
/// </summary>
public class ArmyView : MarchView
{
    const string MODEL_PATH = "Prefab/TroopModels/";

    /// <summary>
    /// The scout model is used until Setup picks another.
    /// </summary>
    string m_ModelName = "Scout_Walk";

    public string ModelName
    {
        get { return m_ModelName; }
    }

    public override float Setup(MarchViewControler.Data troopData, bool setImd, Action callback = null)
    {
        this.data = troopData;
        this.ACTION_COMMANDER = "attack";
        string modelName = GetModelName(troopData);
        // A swap happens only for an initialized view that is not already loading. Otherwise only
        // the name is stored, so the next model creation uses it, and the callback runs at once.
        if (modelName != m_ModelName && isInited && !isLoading)
        {
            m_ModelName = modelName;
            ReplaceModel(callback);
        }
        else
        {
            m_ModelName = modelName;
            if (callback != null)
            {
                callback();
            }
        }
        // The returned length lets the caller space the march, whether or not a swap is still
        // loading.
        return GetTroopLength(troopData);
    }

    public override void CreateModelFromResource(Action<GameObject> callback)
    {
        if (callback == null)
        {
            return;
        }
        string path = MODEL_PATH + m_ModelName;
        AssetManager.Instance.LoadAsync(path, (asset, ok) =>
        {
            // A result that arrives after isLoading went false is dropped without instantiating.
            // The asset is unloaded in every case.
            if (ok && this.isLoading && asset is GameObject)
            {
                callback(Instantiate(asset as GameObject));
            }
            AssetManager.Instance.UnLoadAsset(path, null, null);
        }, typeof(GameObject));
    }

    public override void Action(int actionIndex, Vector3 deltaPos, float radius = 1f)
    {
        if (gameObject.activeSelf && animator != null)
        {
            animator.SetBool(ACTION_COMMANDER, true);
        }
        // A zero delta has no direction, so the model keeps its facing.
        if (_trans != null && deltaPos != Vector3.zero)
        {
            Rotate(deltaPos);
        }
    }

    void ReplaceModel(Action callback)
    {
        // Destroys the old model's objects; the loop runs from the end because the children are
        // removed.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        // Stays true until the new model finishes, which blocks Setup from starting a second swap.
        isLoading = true;
        CreateModel(() =>
        {
            isLoading = false;
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Model of the troop class with the most units; "Scout_Walk" when there are none.
    /// </summary>
    static string GetModelName(MarchViewControler.Data troopData)
    {
        Dictionary<string, long> byClass = new Dictionary<string, long>();
        DB.TroopsInfo troops = troopData != null ? troopData.troops : null;
        if (troops != null && troops.troops != null)
        {
            foreach (KeyValuePair<string, Unit> pair in troops.troops)
            {
                // The unit's own Class is preferred, otherwise the id prefix. Units with a null
                // value are skipped right after.
                string troopClass = pair.Value != null && !string.IsNullOrEmpty(pair.Value.Class) ? pair.Value.Class : TroopClass(pair.Key);
                if (pair.Value == null)
                {
                    continue;
                }
                long count;
                // TryGetValue leaves count at 0 for a class seen for the first time.
                byClass.TryGetValue(troopClass, out count);
                byClass[troopClass] = count + pair.Value.Count;
            }
        }
        string best = null;
        long bestCount = 0;
        foreach (KeyValuePair<string, long> pair in byClass)
        {
            // A strict comparison means ties keep the class met first and zero totals are never
            // picked, so an all-zero march walks as a scout.
            if (pair.Value > bestCount)
            {
                best = pair.Key;
                bestCount = pair.Value;
            }
        }
        if (string.IsNullOrEmpty(best))
        {
            return "Scout_Walk";
        }
        // Capitalizes the first letter, so "cavalry" gives "Cavalry_Walk".
        return char.ToUpperInvariant(best[0]) + best.Substring(1) + "_Walk";
    }

    /// <summary>
    /// "cavalry_t10" is of class "cavalry".
    /// </summary>
    static string TroopClass(string troopId)
    {
        int cut = troopId.IndexOf('_');
        // An id without '_', or one starting with it, is returned whole.
        return cut > 0 ? troopId.Substring(0, cut) : troopId;
    }

    /// <summary>
    /// Length of the column on the map: one unit, plus a quarter per further troop class.
    /// </summary>
    static float GetTroopLength(MarchViewControler.Data troopData)
    {
        DB.TroopsInfo troops = troopData != null ? troopData.troops : null;
        if (troops == null || troops.troops == null || troops.troops.Count == 0)
        {
            return 1f;
        }
        HashSet<string> classes = new HashSet<string>();
        foreach (string id in troops.troops.Keys)
        {
            classes.Add(TroopClass(id));
        }
        // Classes are counted by id prefix, including units with zero or null counts. Three
        // classes give 1 + 0.25 * 2 = 1.5.
        return 1f + 0.25f * (classes.Count - 1);
    }
}
