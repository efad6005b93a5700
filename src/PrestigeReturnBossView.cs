/*
 * Tab that shows a 3D red dragon and its background. Each Show destroys the previous models, moves
 * the 3D root to the scene root and loads both prefabs asynchronously under _rootMonster. Hide
 * puts the 3D root back under this view.
 */
using UnityEngine;

public class PrestigeReturnBossView : MonoBehaviour, IContentView
{
    [SerializeField]
    protected GameObject _root3DView;
    [SerializeField]
    protected GameObject _rootMonster;
    protected GameObject _monster;
    protected GameObject _monsterBg;

    public void Show()
    {
        // Clears copies from an earlier Show so that repeated openings do not stack models.
        if(_monster)
        {
            GameObject.Destroy(_monster);
            _monster = null;
        }

        if(_monsterBg)
        {
            GameObject.Destroy(_monsterBg);
            _monsterBg = null;
        }
        // With worldPositionStays false, the root's local position and rotation become world
        // values at the scene root; scale is then reset to one.
        _root3DView.transform.SetParent(null, false);
        _root3DView.transform.localScale = Vector3.one;

        string monsterPath ="Prefab/Monster/red_dragon";
        AssetManager.Instance.LoadAsync(monsterPath, (obj, ret) => 
        {
            _monster = Utils.DuplicateGOB(obj as GameObject, _rootMonster.transform);
            _monster.transform.localRotation = Quaternion.identity;
            Utils.SetLayer(_monster, _rootMonster.layer);
            // Once copied, the loaded asset is unloaded; the copy under _rootMonster stays.
            AssetManager.Instance.UnLoadAsset(monsterPath);
        });

        string monsterBgPath = "Prefabs/Others/RedDragonBg";
        AssetManager.Instance.LoadAsync(monsterBgPath, (obj, ret) => 
        {
            _monsterBg = Utils.DuplicateGOB(obj as GameObject, _rootMonster.transform);
            _monsterBg.transform.localRotation = Quaternion.identity;
            Utils.SetLayer(_monsterBg, _rootMonster.layer);
            AssetManager.Instance.UnLoadAsset(monsterBgPath);
        });
    }

    public void Hide()
    {
        // Reattaches the 3D root that Show detached, so it follows this view again.
        _root3DView.transform.SetParent(transform, false);
    }

    public void Clear()
    {
    }

    public void Dispose()
    {
    }
}
