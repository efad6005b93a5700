/*
 * Draws a fortress zone border under the PVP map's fortress node using up to two meshes built from
 * the same border data: a static mesh that always exists after BuildZoneBorderMesh, and a dynamic
 * mesh that exists only while the player's alliance owns the zone. UpdateZoneBorderColor chooses
 * green for the owner's alliance and red otherwise, and creates or destroys the dynamic mesh to
 * match. BuildZoneBorderMesh must run before UpdateZoneBorderColor, and Dispose clears the data
 * and destroys both meshes.
 */
using UnityEngine;

public class PVPFortressBorder
{
    #region Internal Objects
    private ZoneBorderMesh m_StaticBorderMesh;
    private ZoneBorderMesh m_DynamicBorderMesh;
    private DB.ZoneBorderData m_ZoneBorderData;
    #endregion

    #region External Objects
    public DB.ZoneBorderData ZoneBorderData
    {
        get
        {
            return m_ZoneBorderData;
        }
    }
    #endregion

    
    #region External API
    public void Dispose()
    {
        m_ZoneBorderData = null;
        DestroyStaticZoneBorderMesh();
        DestroyDynamicZoneBorderMesh();
    }

    void DestroyStaticZoneBorderMesh()
    {
        // Unity's object bool test is false for a destroyed mesh as well as a null one.
        if (m_StaticBorderMesh)
        {
            GameObject.Destroy(m_StaticBorderMesh.gameObject);
            m_StaticBorderMesh = null;
        }
    }

    void DestroyDynamicZoneBorderMesh()
    {
        if (m_DynamicBorderMesh)
        {
            GameObject.Destroy(m_DynamicBorderMesh.gameObject);
            m_DynamicBorderMesh = null;
        }
    }

    public void BuildZoneBorderMesh(DB.ZoneBorderData borderData)
    {
        m_ZoneBorderData = borderData;
        InitStaticMeshOnce();
        m_StaticBorderMesh.BuildMesh(m_ZoneBorderData);
        UpdateZoneBorderColor();
    }

    void InitStaticMeshOnce()
    {
        // The static mesh object is created once and reused; later BuildZoneBorderMesh calls only
        // rebuild its geometry.
        if (!m_StaticBorderMesh)
        {
            var loaded = AssetManager.Instance.HandyLoad("Prefab/Kingdom/FORTRESS_BORDER", null) as GameObject;
            var go = Utils.DuplicateGOB(loaded, PVPSystem.Instance.Map.Fortress);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            m_StaticBorderMesh = go.GetComponent<ZoneBorderMesh>();
        }
    }

    /// <summary>
    /// Reads m_ZoneBorderData, so it depends on BuildZoneBorderMesh having stored data after the
    /// last Dispose.
    /// </summary>
    public void UpdateZoneBorderColor()
    {
        Color color = Color.white;

        long allianceID = PlayerData.inst.allianceId;
        // A player with no alliance (id 0) gets the red border without a dynamic mesh, even if the
        // border data's alliance id is also 0.
        if (allianceID == 0)
        {
            DestroyDynamicZoneBorderMesh();
            color = Color.red;
        }
        else if (allianceID == m_ZoneBorderData.AllianceID)
        {
            BuildDynamicMesh(m_ZoneBorderData);
            color = Color.green; 
        }
        else
        {
            DestroyDynamicZoneBorderMesh();
            color = Color.red;
        }

        if (m_StaticBorderMesh)
        {
            m_StaticBorderMesh.SetColor(color);
        }

        if (m_DynamicBorderMesh)
        {
            m_DynamicBorderMesh.SetColor(color);
        }
    }

    /// <summary>
    /// Creates the dynamic mesh object on first use, then rebuilds it from the stored
    /// m_ZoneBorderData.
    /// </summary>
    void BuildDynamicMesh(DB.ZoneBorderData zoneBorderData)
    {
        if ( !m_DynamicBorderMesh){
            var loaded = AssetManager.Instance.HandyLoad("Prefab/Kingdom/FORTRESS_BORDER_DYNAMIC", null) as GameObject;
            var go = Utils.DuplicateGOB(loaded, PVPSystem.Instance.Map.Fortress);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            m_DynamicBorderMesh = go.GetComponent<ZoneBorderMesh>();
        }

        m_DynamicBorderMesh.BuildMesh(m_ZoneBorderData);
	}
    #endregion
}
