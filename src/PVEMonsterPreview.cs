/*
 * Loads and shows the 3D model of a map monster as a child of this object. InitializeCharacter
 * takes the model type from world boss, kingdom boss or world encounter config, depending on the
 * tile type. It then loads the prefab asynchronously. The callback replaces any earlier instance,
 * applies per-type placement and puts the model on the UI3D layer. Clear destroys the current
 * instance and also runs when anything in the callback throws.
 */
using UnityEngine;

public class PVEMonsterPreview : MonoBehaviour
{
    private GameObject m_Instance;

    public void InitializeCharacter(TileData tileData)
    {
        string type = string.Empty;
        switch (tileData.TileType)
        {
            case TileType.WorldBoss:
                DB.WorldBossData worldBossData = DB.DBManager.inst.DB_WorldBossDB.Get(tileData.ResourceId);
                WorldBossStaticInfo worldBossStaticInfo = ConfigManager.inst.DB_WorldBoss.GetData(worldBossData.configId);
                type = worldBossStaticInfo.Type;
                break;
            case TileType.KingdomBoss:
                DB.KingdomBossData kingdomBossData = DB.DBManager.inst.DB_KingdomBossDB.Get(tileData.ResourceId);
                KingdomBossStaticInfo kingdomBossStaticInfo = ConfigManager.inst.DB_KingdomBoss.GetItem(kingdomBossData.configId);

                type = kingdomBossStaticInfo.Type;
                break;

            default:

                WorldEncounterData monster = ConfigManager.inst.DB_WorldEncount.GetData(tileData.ResourceId);
                if (monster != null)
                {
                    type = monster.type;
                }
                break;
        }

        // If no type was found, for example an encounter with no config, a warning is logged and
        // no model is shown.
        if (string.IsNullOrEmpty(type))
        {
            D.warn("prefab monster is empty");
            return;
        }

        AssetManager.Instance.LoadAsync(ConfigWorldEncounter.GetMonsterPrefabPath(type),
        (o, b) =>
        {
            try
            {
                // Clearing inside the callback means repeated calls keep only the most recently
                // loaded model.
                this.Clear();

                GameObject prefab = (o) as GameObject;

                m_Instance = Object.Instantiate(prefab);
                m_Instance.transform.parent = this.transform;
                // Every model except "dragon" is moved to a fixed local offset. "stoneman" is also
                // shown at half scale.
                if (type != "dragon")
                {
                    m_Instance.transform.localPosition = new Vector3(-23, 72, 0);
                }
                if (type == "stoneman")
                {
                    m_Instance.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                }

                NGUITools.SetLayer(m_Instance, LayerMask.NameToLayer("UI3D"));
                // The prefab asset is unloaded right after instantiation; the instantiated copy
                // stays in the scene.
                AssetManager.Instance.UnLoadAsset(ConfigWorldEncounter.GetMonsterPrefabPath(type));
            }
            catch
            {
                this.Clear();
            }
        },
        null);
    }

    private void Clear()
    {
        if (m_Instance)
        {
            Object.Destroy(m_Instance);
            m_Instance = null;
        }
    }
}
