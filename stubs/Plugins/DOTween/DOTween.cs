// Replacement for the DOTween library (namespace DG.Tweening): the code imports the namespace
// (WonderTileRender, OpeningTalk1, ValhallaStoreDlg, ...) and starts no tween through it, so this type
// only keeps the namespace.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
