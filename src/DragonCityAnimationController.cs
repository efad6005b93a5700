using DB;
using UnityEngine;

/// <summary>
/// The player's dragon flying in the city above the dragon lair: the dragon model (DragonView)
/// mounted on the motion path, rebuilt when the dragon's tendency or age changes its model.
/// </summary>
public class DragonCityAnimationController : MonoBehaviour
{
    public Transform dragonRoot;

    private DragonView _dragonView;
    private Transform _root;
    private string _loadedAsset;

    public DragonView DragonView
    {
        get { return _dragonView; }
    }

    public void Init(Transform root)
    {
        _root = dragonRoot != null ? dragonRoot : root;
        Refresh();
    }

    /// <summary>
    /// Loads the model of the player's dragon again when it differs from the one shown.
    /// </summary>
    public void Refresh()
    {
        if (_root == null)
        {
            return;
        }
        DragonViewData data = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData, 0, false);
        if (data == null || (_dragonView != null && data.mainAsset == _loadedAsset))
        {
            return;
        }
        DisposeView();
        _dragonView = new DragonView();
        _dragonView.Mount(_root);
        _dragonView.SetPosition(Vector3.zero);
        _dragonView.SetRotation(Quaternion.identity);
        _dragonView.SetScale(Vector3.one);
        _loadedAsset = data.mainAsset;
        DragonView view = _dragonView;
        _dragonView.LoadAsync(data, true, (ret, asset) =>
        {
            if (ret && view == _dragonView)
            {
                _dragonView.SetRendererLayer(gameObject.layer);
                _dragonView.Show();
                _dragonView.SetAnimationStateTrigger("EnterCity");
            }
        });
    }

    public void Dispose()
    {
        DisposeView();
    }

    void DisposeView()
    {
        if (_dragonView != null)
        {
            _dragonView.Dispose();
            _dragonView = null;
        }
        _loadedAsset = null;
    }
}
