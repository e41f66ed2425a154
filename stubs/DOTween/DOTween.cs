// Stand-in for DOTween (DG.Tweening): the shortcut tweens the game calls. Each tween moves its
// target linearly to the end value over its duration, advanced on UnityEngine.EngineHost.FrameStarted
// by Time.deltaTime; a zero duration ends at once. WaitForCompletion waits until the tween ends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode { Fast }

    public class Tween
    {
        internal float duration, elapsed;
        internal Action<float> apply;   // sets the target for progress 0..1
        internal bool done;
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();

        internal static Tweener Start(float duration, Action<float> apply)
        {
            Tweener t = new Tweener { duration = duration, apply = apply };
            if (duration <= 0f) { apply(1f); t.done = true; return t; }
            running.Add(t);
            EngineHost.FrameStarted -= Step;
            EngineHost.FrameStarted += Step;
            return t;
        }

        static void Step()
        {
            foreach (Tween t in running.ToArray())
            {
                t.elapsed += Time.deltaTime;
                // Progress is linear here, while DOTween's default ease is OutQuad, so real tweens
                // slow down near the end.
                float p = Math.Min(1f, t.elapsed / t.duration);
                t.apply(p);
                if (p >= 1f) { t.done = true; running.Remove(t); }
            }
        }

        internal static float Lerp(float a, float b, float p) { return a + (b - a) * p; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return DOTween.Start(duration, p => target.localScale = new Vector3(
                DOTween.Lerp(from.x, endValue.x, p), DOTween.Lerp(from.y, endValue.y, p), DOTween.Lerp(from.z, endValue.z, p)));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = target.localPosition.x;
            // The snapping argument is ignored, while in DOTween true rounds the moved value to
            // whole numbers.
            return DOTween.Start(duration, p =>
            {
                Vector3 v = target.localPosition;
                target.localPosition = new Vector3(DOTween.Lerp(from, endValue, p), v.y, v.z);
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = target.localPosition.y;
            return DOTween.Start(duration, p =>
            {
                Vector3 v = target.localPosition;
                target.localPosition = new Vector3(v.x, DOTween.Lerp(from, endValue, p), v.z);
            });
        }

        // A rotation holds no value here (nothing reads it back): the tween only takes its time.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // No rotation is applied, unlike DOTween, which turns the transform to endValue.
            return DOTween.Start(duration, p => { });
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float from = target.anchoredPosition.y;
            return DOTween.Start(duration, p =>
            {
                Vector2 v = target.anchoredPosition;
                target.anchoredPosition = new Vector2(v.x, DOTween.Lerp(from, endValue, p));
            });
        }
    }

    public static class TweenExtensions
    {
        class WaitForTween : YieldInstruction
        {
            readonly Tween tween;
            public WaitForTween(Tween tween) { this.tween = tween; }
            public override bool keepWaiting => !tween.done;
        }

        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForTween(t);
        }
    }
}
