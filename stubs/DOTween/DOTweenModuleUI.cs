// Stand-in for DG.Tweening.DOTweenModuleUI (DOTween's UI module): DOFade on a CanvasGroup.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }
    }
}
