// Stand-in for DOTween's core (DG.Tweening: DOTween, Tween, Tweener, TweenExtensions): tweens that advance by the frame's
// scaled delta time, with DOTween's default OutQuad ease; a tween whose target was destroyed is dropped.
// The frame loop drives them through DOTween.Tick(deltaTime).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> Active = new List<Tween>();

        public static void Tick(float deltaTime)
        {
            foreach (Tween tween in Active.ToArray())
            {
                tween.Advance(deltaTime);
            }
            Active.RemoveAll(t => !t.active);
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (Tween tween in Active.ToArray())
            {
                // This matches only the tween's target. DOTween's own Kill also matches tweens
                // whose id equals the argument.
                if (tween.active && Equals(tween.target, targetOrId))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }
            return killed;
        }

        internal static void Add(Tween tween)
        {
            Active.Add(tween);
        }
    }

    public abstract class Tween
    {
        public object target { get; internal set; }
        public bool active { get; internal set; } = true;
        public float duration { get; internal set; }
        internal float Elapsed;

        internal abstract void Advance(float deltaTime);

        internal abstract void Complete();
    }

    public class Tweener : Tween
    {
        private readonly Func<float> _getter;
        private readonly Action<float> _setter;
        private readonly float _end;
        private bool _started;
        private float _start;

        internal Tweener(UnityEngine.Object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter;
            _setter = setter;
            _end = endValue;
            DOTween.Add(this);
        }

        internal override void Advance(float deltaTime)
        {
            if (!active)
            {
                return;
            }
            if (!(UnityEngine.Object)target)
            {
                active = false;
                return;
            }
            if (!_started)
            {
                _start = _getter();
                _started = true;
            }
            Elapsed += deltaTime;
            float t = duration <= 0f ? 1f : Math.Min(1f, Elapsed / duration);
            float eased = t * (2f - t);
            _setter(_start + (_end - _start) * eased);
            if (t >= 1f)
            {
                active = false;
            }
        }

        internal override void Complete()
        {
            if ((UnityEngine.Object)target)
            {
                _setter(_end);
            }
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete)
            {
                t.Complete();
            }
            t.active = false;
        }
    }
}
