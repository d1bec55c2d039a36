// Replaces DOTween's tweens: Tween, Tweener, TweenerCore and Sequence, advanced by frame time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad }

    public enum RotateMode { Fast }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, started, complete;
        internal float elapsed;
        internal TweenCallback onStart, onUpdate;

        internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal virtual bool TargetGone => false;

        // Moves to total time t, firing what lies between the last position and t.
        internal void Goto(float t)
        {
            float from = started ? elapsed : -1;
            if (!started)
            {
                started = true;
                Startup();
                Call(onStart);
            }
            elapsed = Math.Min(t, Full);
            complete = elapsed >= Full;
            Render(from, elapsed);
            Call(onUpdate);
        }

        internal int LoopAt(float t) => t >= Full ? loops - 1 : (int)(t / duration);

        internal virtual void Startup() { }

        // from < 0: nothing rendered yet.
        internal abstract void Render(float from, float to);

        // As DOTween's safe mode: a throwing callback is logged and the tween goes on.
        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween callback error: " + e);
            }
        }
    }

    public class Tweener : Tween
    {
        internal UnityEngine.Object target;
        internal Action startup;
        internal Action<float> apply;

        internal override bool TargetGone => !ReferenceEquals(target, null) && target == null;

        internal override void Startup() => startup?.Invoke();

        internal override void Render(float from, float to)
        {
            if (TargetGone)
            {
                return;
            }
            float p = (to - LoopAt(to) * duration) / duration;
            apply(ease == Ease.Linear ? p : p * (2 - p));
        }
    }

    public class Sequence : Tween
    {
        internal readonly List<(float time, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();

        /// <summary>
        /// A sequence's own ease is not used here, so its timeline always runs linearly, whereas
        /// DOTween applies SetEase on a sequence to its whole timeline. Nested tweens still use
        /// their own eases.
        /// </summary>
        internal override void Render(float from, float to)
        {
            int first = from < 0 ? 0 : LoopAt(from), last = LoopAt(to);
            for (int l = first; l <= last; l++)
            {
                float a = l == first && from >= 0 ? Math.Max(0, from - l * duration) : -1;
                float b = l == last ? Math.Max(0, to - l * duration) : duration;
                foreach (var item in items.ToArray())
                {
                    if (!active)
                    {
                        return;
                    }
                    if (item.callback != null)
                    {
                        if (a < item.time && item.time <= b)
                        {
                            Call(item.callback);
                        }
                    }
                    else if (b >= item.time && a < item.time + item.tween.Full)
                    {
                        item.tween.Goto(Math.Min(b - item.time, item.tween.Full));
                    }
                }
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct { }
}
