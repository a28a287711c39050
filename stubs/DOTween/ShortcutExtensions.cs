// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): DOScale on a Transform and DOKill on any component.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.localScale.x, s => target.localScale = new Vector3(s, s, s), endValue, duration);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
