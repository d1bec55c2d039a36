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
                if (t.complete && t.autoKill)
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
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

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
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active)
            {
                return;
            }
            if (complete && !t.complete && t.loops >= 0)
            {
                t.Goto(t.Full);
            }
            DOTween.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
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
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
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
