// Replaces DOTween's entry points, its updater and the shortcut/settings extensions that the game calls.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent updater;

        public static Sequence Sequence() => Add(new Sequence());

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            var t = new TweenerCore<float, float, FloatOptions> { duration = duration };
            t.startup = () => start = getter();
            t.apply = e => setter(start + (endValue - start) * e);
            return Add(t);
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (updater == null)
            {
                var go = new GameObject("[DOTween]");
                updater = go.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            tween.active = false;
            tweens.Remove(tween);
        }

        // Tweens made during this pass start on the next one.
        internal static void Update(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active)
                {
                    continue;
                }
                if (t.TargetGone)
                {
                    Remove(t);
                    continue;
                }
                if (!t.complete)
                {
                    t.Goto(t.elapsed + deltaTime);
                }
                if (t.complete)
                {
                    Remove(t);
                }
            }
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        static T Set<T>(T t, Action<Tween> set) where T : Tween
        {
            set(t);
            return t;
        }

        // Auto-kill is the default and nothing turns it off.
        public static T SetAutoKill<T>(this T t) where T : Tween => t;

        public static T SetLoops<T>(this T t, int loops) where T : Tween => Set(t, x => x.loops = loops);

        public static T SetEase<T>(this T t, Ease ease) where T : Tween => Set(t, x => x.ease = ease);

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onStart = action);

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onUpdate = action);

        // The appended tween now runs inside the sequence only.
        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.Remove(t);
            t.active = true;
            s.items.Add((s.duration, t, null));
            s.duration += t.Full;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.items.Add((s.duration, null, callback));
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.duration += interval;
            return s;
        }
    }

    public static class TweenExtensions
    {
        // Nothing kills with complete: true.
        public static void Kill(this Tween t, bool complete = false)
        {
            // The complete argument is ignored here. DOTween, given complete: true, first sends
            // the tween to its end state before killing it.
            DOTween.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            Vector3 start = Vector3.zero;
            float swings = Math.Max(2, (int)(vibrato * duration));
            var t = new Tweener { target = target, duration = duration };
            t.startup = () => start = target.localScale;
            t.apply = e =>
            {
                float s = (float)Math.Sin(e * Math.PI * swings) * (1 - e);
                target.localScale = start + punch * (s < 0 ? s * elasticity : s);
            };
            return DOTween.Add(t);
        }

        // RotateMode.Fast: each axis takes the shortest way to the end angle.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            Vector3 start = Vector3.zero, change = Vector3.zero;
            var t = new Tweener { target = target, duration = duration };
            t.startup = () =>
            {
                start = target.localEulerAngles;
                change = new Vector3(Shortest(endValue.x - start.x), Shortest(endValue.y - start.y), Shortest(endValue.z - start.z));
            };
            t.apply = e => target.localRotation = Quaternion.Euler(start + change * e);
            return DOTween.Add(t);
        }

        static float Shortest(float angle)
        {
            angle %= 360;
            return angle > 180 ? angle - 360 : angle < -180 ? angle + 360 : angle;
        }
    }
}
