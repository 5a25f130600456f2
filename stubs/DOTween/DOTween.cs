// DOTween stand-in: tweens run over their duration on the frame loop (a hidden driver advances them by Time.deltaTime).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad
    }

    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Duration;
        internal float m_Elapsed;
        internal Ease m_Ease = Ease.OutQuad;
        internal TweenCallback m_OnComplete;
        internal bool m_Killed;
        private readonly Func<Action<float>> m_Startup;
        private Action<float> m_Apply;

        internal Tween(object target, float duration, Func<Action<float>> startup)
        {
            m_Target = target;
            m_Duration = duration;
            m_Startup = startup;
        }

        internal bool TargetGone => m_Target is UnityEngine.Object o && o == null;

        /// <summary>Moves the tween to the given elapsed time, applying the eased value; true when it reached its end.</summary>
        internal bool GoTo(float elapsed)
        {
            // The start value is taken when the tween first runs, as DOTween does.
            if (m_Apply == null) m_Apply = m_Startup();
            m_Elapsed = elapsed;
            // Float sums of the fixed frame step fall a hair short of the exact duration.
            bool done = m_Elapsed >= m_Duration - 1e-5f;
            m_Apply(done ? 1f : EaseFunctions.Evaluate(m_Ease, m_Elapsed / m_Duration));
            return done;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(object target, float duration, Func<Action<float>> startup) : base(target, duration, startup) { }
    }

    internal static class EaseFunctions
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad: return -t * (t - 2f);
                default: return t;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static DOTweenDriver s_Driver;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (s_Driver == null)
            {
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Driver = go.AddComponent<DOTweenDriver>();
            }
            s_Tweens.Add(tween);
            return tween;
        }

        /// <summary>Kills the tweens of the target; with complete, each first jumps to its end and calls OnComplete. Returns how many.</summary>
        public static int Kill(object target, bool complete = false)
        {
            int count = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (t.m_Killed || !ReferenceEquals(t.m_Target, target)) continue;
                count++;
                Finish(t, complete);
            }
            return count;
        }

        private static void Finish(Tween t, bool complete)
        {
            t.m_Killed = true;
            s_Tweens.Remove(t);
            if (!complete) return;
            Run(() => t.GoTo(t.m_Duration));
            Run(() => t.m_OnComplete?.Invoke());
        }

        internal static void Update(float deltaTime)
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (t.m_Killed) continue;
                // A tween whose target was destroyed is killed silently (DOTween's safe mode).
                if (t.TargetGone) { t.m_Killed = true; s_Tweens.Remove(t); continue; }
                bool done = true;
                Run(() => done = t.GoTo(t.m_Elapsed + deltaTime));
                if (done && !t.m_Killed)
                {
                    t.m_Killed = true;
                    s_Tweens.Remove(t);
                    Run(() => t.m_OnComplete?.Invoke());
                }
            }
        }

        // An exception in a tween or its callback is logged and the other tweens go on.
        private static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal sealed class DOTweenDriver : MonoBehaviour
    {
        private void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale, to = new Vector3(endValue, endValue, endValue);
                return t => target.localScale = Vector3.LerpUnclamped(from, to, t);
            }));
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnComplete = action;
            return t;
        }
    }
}
