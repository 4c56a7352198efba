// Stand-in for the DOTween plug-in (DG.Tweening): each tween runs over the frames from a hidden object
// kept across scene loads, in scaled time or, after SetUpdate(true), real time; it honours SetDelay,
// SetLoops (Restart/Yoyo, -1 for ever) and SetEase, ends at the exact end value, then calls OnComplete.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, OutQuad, InCubic, OutCubic, InOutCubic, InOutQuart, OutBack, OutBounce, InOutSine }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    public class Tween
    {
        internal object _target;
        internal float _duration, _delay, _elapsed;
        internal int _loops = 1, _completedLoops;
        internal LoopType _loopType;
        internal Ease _ease = Ease.OutQuad;
        internal bool _realtime, _started, _active = true;
        internal Action _capture;
        internal Action<float> _apply;
        internal TweenCallback _onComplete;

        public bool IsPlaying() => _active;
        public void Kill(bool complete = false) => DOTween.Kill(this, complete);
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t._delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t._loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t._loops = loops; t._loopType = loopType; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t._ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t._realtime = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t._onComplete = action; return t; }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static GameObject _runner;

        internal static Tweener To(object target, float duration, Action capture, Action<float> apply)
        {
            if (_runner == null)
            {
                _tweens.Clear();
                _runner = new GameObject("[DOTween]", typeof(DOTweenComponent));
                UnityEngine.Object.DontDestroyOnLoad(_runner);
            }
            var t = new Tweener { _target = target, _duration = duration, _capture = capture, _apply = apply };
            _tweens.Add(t);
            return t;
        }

        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in _tweens.ToArray())
                if (ReferenceEquals(t._target, target) && t._active) { Kill(t, complete); n++; }
            return n;
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (!t._active) return;
            t._active = false;
            _tweens.Remove(t);
            if (complete)
            {
                if (!t._started) t._capture();
                t._apply(Ease(t._ease, EndPosition(t)));
                t._onComplete?.Invoke();
            }
        }

        static float EndPosition(Tween t) => t._loopType == LoopType.Yoyo && t._loops > 0 && t._loops % 2 == 0 ? 0f : 1f;

        internal static void Update()
        {
            foreach (Tween t in _tweens.ToArray())
            {
                if (!t._active) continue;
                if (t._target is UnityEngine.Object o && o == null) { t._active = false; _tweens.Remove(t); continue; }
                float dt = t._realtime ? Time.unscaledDeltaTime : Time.deltaTime;
                if (t._delay > 0) { t._delay -= dt; if (t._delay > 0) continue; dt = -t._delay; t._delay = 0; }
                if (!t._started) { t._started = true; t._capture(); }
                t._elapsed += dt;
                while (t._elapsed >= t._duration && (t._loops < 0 || t._completedLoops < t._loops))
                {
                    t._completedLoops++;
                    if (t._loops >= 0 && t._completedLoops >= t._loops)
                    {
                        t._active = false;
                        _tweens.Remove(t);
                        t._apply(Ease(t._ease, EndPosition(t)));
                        t._onComplete?.Invoke();
                        break;
                    }
                    t._elapsed -= t._duration;
                    if (t._duration <= 0) break;
                }
                if (!t._active) continue;
                float p = t._duration > 0 ? Mathf.Clamp01(t._elapsed / t._duration) : 1f;
                if (t._loopType == LoopType.Yoyo && t._completedLoops % 2 == 1) p = 1f - p;
                t._apply(Ease(t._ease, p));
            }
        }

        internal static float Ease(Ease ease, float x)
        {
            if (x <= 0) return 0;
            if (x >= 1) return 1;
            switch (ease)
            {
                case Tweening.Ease.Linear: return x;
                case Tweening.Ease.InCubic: return x * x * x;
                case Tweening.Ease.OutCubic: return 1 - (1 - x) * (1 - x) * (1 - x);
                case Tweening.Ease.InOutCubic: return x < 0.5f ? 4 * x * x * x : 1 - (float)Math.Pow(-2 * x + 2, 3) / 2;
                case Tweening.Ease.InOutQuart: return x < 0.5f ? 8 * x * x * x * x : 1 - (float)Math.Pow(-2 * x + 2, 4) / 2;
                case Tweening.Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * x) - 1) / 2;
                case Tweening.Ease.OutBack: { const float c1 = 1.70158f, c3 = c1 + 1; return 1 + c3 * (x - 1) * (x - 1) * (x - 1) + c1 * (x - 1) * (x - 1); }
                case Tweening.Ease.OutBounce:
                    {
                        const float n1 = 7.5625f, d1 = 2.75f;
                        if (x < 1 / d1) return n1 * x * x;
                        if (x < 2 / d1) { x -= 1.5f / d1; return n1 * x * x + 0.75f; }
                        if (x < 2.5 / d1) { x -= 2.25f / d1; return n1 * x * x + 0.9375f; }
                        x -= 2.625f / d1; return n1 * x * x + 0.984375f;
                    }
                default: return 1 - (1 - x) * (1 - x);
            }
        }
    }

    /// <summary>The hidden object's script that steps every tween once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update();
    }

    /// <summary>The DO... shortcuts the game's scripts call.</summary>
    public static class ShortcutExtensions
    {
        static float L(float a, float b, float e) => e == 1f ? b : a + (b - a) * e;
        static Vector3 L(Vector3 a, Vector3 b, float e) => e == 1f ? b : a + (b - a) * e;
        static Color L(Color a, Color b, float e) => e == 1f ? b : new Color(L(a.r, b.r, e), L(a.g, b.g, e), L(a.b, b.b, e), L(a.a, b.a, e));

        static Tweener Axis(Transform t, int axis, float end, float duration, bool local)
        {
            float from = 0;
            return DOTween.To(t, duration, () => from = (local ? t.localPosition : t.position)[axis], e =>
            {
                Vector3 p = local ? t.localPosition : t.position;
                p[axis] = L(from, end, e);
                if (local) t.localPosition = p; else t.position = p;
            });
        }

        /// <summary>
        /// snapping is ignored here. DOTween rounds the tweened values to whole numbers when it is
        /// true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 end, float duration, bool snapping = false)
        {
            Vector3 from = default;
            return DOTween.To(t, duration, () => from = t.position, e => t.position = L(from, end, e));
        }
        /// <summary>
        /// snapping is ignored for the single-axis moves as well.
        /// </summary>
        public static Tweener DOMoveY(this Transform t, float end, float duration, bool snapping = false) => Axis(t, 1, end, duration, false);
        public static Tweener DOMoveZ(this Transform t, float end, float duration, bool snapping = false) => Axis(t, 2, end, duration, false);

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration, bool snapping = false)
        {
            Vector3 from = default;
            return DOTween.To(t, duration, () => from = t.localPosition, e => t.localPosition = L(from, end, e));
        }

        /// <summary>
        /// mode is ignored, and the rotation always slerps the shortest way. In DOTween,
        /// FastBeyond360 turns the full angle past 360 degrees and the AxisAdd modes add the
        /// rotation.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion from = default, to = Quaternion.Euler(end);
            return DOTween.To(t, duration, () => from = t.rotation, e => t.rotation = e == 1f ? to : Quaternion.Slerp(from, to, e));
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion from = default, to = Quaternion.Euler(end);
            return DOTween.To(t, duration, () => from = t.localRotation, e => t.localRotation = e == 1f ? to : Quaternion.Slerp(from, to, e));
        }

        /// <summary>
        /// axisConstraint is ignored, so the turn is never limited to one axis, unlike DOTween.
        /// </summary>
        public static Tweener DOLookAt(this Transform t, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            Quaternion from = default, to = default;
            return DOTween.To(t, duration, () => { from = t.rotation; to = Quaternion.LookRotation(towards - t.position, up ?? Vector3.up); },
                e => t.rotation = e == 1f ? to : Quaternion.Slerp(from, to, e));
        }

        static Tweener Fade(object target, float end, float duration, Func<Color> get, Action<Color> set)
        {
            float from = 0;
            return DOTween.To(target, duration, () => from = get().a, e => { Color c = get(); c.a = L(from, end, e); set(c); });
        }

        public static Tweener DOFade(this TextMeshPro t, float end, float duration) => Fade(t, end, duration, () => t.color, c => t.color = c);
        public static Tweener DOFade(this SpriteRenderer t, float end, float duration) => Fade(t, end, duration, () => t.color, c => t.color = c);
        public static Tweener DOFade(this Graphic t, float end, float duration) => Fade(t, end, duration, () => t.color, c => t.color = c);
        public static Tweener DOFade(this Material t, float end, float duration) => Fade(t, end, duration, () => t.color, c => t.color = c);

        public static Tweener DOColor(this SpriteRenderer t, Color end, float duration)
        {
            Color from = default;
            return DOTween.To(t, duration, () => from = t.color, e => t.color = L(from, end, e));
        }

        public static Tweener DOColor(this Graphic t, Color end, float duration)
        {
            Color from = default;
            return DOTween.To(t, duration, () => from = t.color, e => t.color = L(from, end, e));
        }

        public static Tweener DOIntensity(this Light t, float end, float duration)
        {
            float from = 0;
            return DOTween.To(t, duration, () => from = t.intensity, e => t.intensity = L(from, end, e));
        }

        /// <summary>
        /// snapping is ignored for anchored positions too, while DOTween rounds to whole numbers
        /// when it is set.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform t, float end, float duration, bool snapping = false)
        {
            float from = 0;
            return DOTween.To(t, duration, () => from = t.anchoredPosition.x, e => t.anchoredPosition = new Vector2(L(from, end, e), t.anchoredPosition.y));
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration, bool snapping = false)
        {
            float from = 0;
            return DOTween.To(t, duration, () => from = t.anchoredPosition.y, e => t.anchoredPosition = new Vector2(t.anchoredPosition.x, L(from, end, e)));
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
