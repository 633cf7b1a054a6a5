// Stand-in for the DOTween library: only its namespace, which the dialogs import and never call.
namespace DG.Tweening
{
    static class DOTween
    {
    }
}
