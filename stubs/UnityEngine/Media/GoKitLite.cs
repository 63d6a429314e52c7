// Stand-in for the GoKitLite plugin (Prime31), written for this project: it keeps its state and draws/plays/simulates nothing.
// Its tweens do move their value each frame over Time and call their completion handlers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>Tween runner: one hidden object kept across scenes, stepping every tween in its Update.</summary>
    public class GoKitLite : MonoBehaviour
    {
        static GoKitLite _instance;
        static int _lastId;
        readonly List<Tween> _tweens = new List<Tween>();

        /// <summary>True while the runner exists (not destroyed).</summary>
        public static bool HasInstance { get { return _instance != null; } }

        /// <summary>The runner, created on first use on a GameObject kept with DontDestroyOnLoad.</summary>
        public static GoKitLite instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("GoKitLite");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<GoKitLite>();
                }
                return _instance;
            }
        }

        void Update()
        {
            foreach (var t in _tweens.ToArray())
            {
                if (!_tweens.Contains(t)) continue;
                if ((object)t.transform != null && t.transform == null) { _tweens.Remove(t); continue; }
                if (t.Step(t.timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime)) Finish(t);
            }
        }

        void OnDestroy() { if (_instance == this) _instance = null; }

        void Finish(Tween t)
        {
            _tweens.Remove(t);
            if (t.completionHandler != null) t.completionHandler(t.transform);
            if (t.nextTween != null) Add(t.nextTween);
        }

        Tween Add(Tween t)
        {
            t.id = ++_lastId;
            t.Prepare();
            _tweens.Add(t);
            return t;
        }

        Tween Vector(Transform trans, float duration, Vector3 target, bool isRelative, bool from, Func<Vector3> get, Action<Vector3> set)
        {
            var t = new Tween(trans, duration);
            Vector3 start = Vector3.zero, end = Vector3.zero;
            t.prepare = () =>
            {
                Vector3 cur = get();
                Vector3 other = isRelative ? cur + target : target;
                if (from) { start = other; end = cur; set(start); } else { start = cur; end = other; }
            };
            t.apply = e => { if (trans != null) set(Vector3.LerpUnclamped(start, end, e)); };
            return Add(t);
        }

        public Tween positionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
        {
            return Vector(trans, duration, targetPosition, isRelativeTween, false, () => trans.position, v => trans.position = v);
        }

        public Tween localPositionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
        {
            return Vector(trans, duration, targetPosition, isRelativeTween, false, () => trans.localPosition, v => trans.localPosition = v);
        }

        public Tween scaleTo(Transform trans, float duration, Vector3 targetScale, bool isRelativeTween = false)
        {
            return Vector(trans, duration, targetScale, isRelativeTween, false, () => trans.localScale, v => trans.localScale = v);
        }

        /// <summary>Sets the scale to the given value at once and tweens back to the current scale.</summary>
        public Tween scaleFrom(Transform trans, float duration, Vector3 fromScale, bool isRelativeTween = false)
        {
            return Vector(trans, duration, fromScale, isRelativeTween, true, () => trans.localScale, v => trans.localScale = v);
        }

        /// <summary>Tweens the local Euler angles (so a relative 270 degrees turns the whole way).</summary>
        public Tween localRotationTo(Transform trans, float duration, Vector3 targetEulers, bool isRelativeTween = false)
        {
            return Vector(trans, duration, targetEulers, isRelativeTween, false, () => trans.localEulerAngles, v => trans.localEulerAngles = v);
        }

        /// <summary>Tweens a colour property of the renderer's material on the transform.</summary>
        public Tween colorTo(Transform trans, float duration, Color targetColor, string materialProperty = "_Color", bool isRelativeTween = false, bool useSharedMaterial = false)
        {
            var t = new Tween(trans, duration);
            Color start = Color.white, end = targetColor;
            Material mat = null;
            t.prepare = () =>
            {
                var r = trans.Existing<Renderer>();
                if (r == null) return;
                mat = useSharedMaterial ? r.sharedMaterial : r.material;
                if (mat == null) return;
                start = mat.GetColor(materialProperty);
                if (isRelativeTween) end = start + targetColor;
            };
            t.apply = e => { if (mat != null) mat.SetColor(materialProperty, Color.LerpUnclamped(start, end, e)); };
            return Add(t);
        }

        public Tween propertyTween(IGoKitLiteTweenProperty property, float duration, float delay = 0f, Func<float, float, float> easeFunction = null)
        {
            return propertyTween(null, property, duration, delay, easeFunction);
        }

        /// <summary>Tweens a property; the transform is what the completion handler receives.</summary>
        public Tween propertyTween(Transform trans, IGoKitLiteTweenProperty property, float duration, float delay = 0f, Func<float, float, float> easeFunction = null)
        {
            var t = Tween.ForProperty(trans, property, duration);
            t.delay = delay;
            if (easeFunction != null) t.easeFunction = easeFunction;
            return Add(t);
        }

        public bool isTweenActive(int id)
        {
            return _tweens.Exists(t => t.id == id);
        }

        /// <summary>Stops the tween; with bringToCompletion it jumps to its end and calls its completion handler.</summary>
        public bool stopTween(int id, bool bringToCompletion = false)
        {
            var t = _tweens.Find(x => x.id == id);
            if (t == null) return false;
            if (bringToCompletion) { t.apply(1f); Finish(t); }
            else _tweens.Remove(t);
            return true;
        }

        public void stopAllTweens(bool bringToCompletion = false)
        {
            foreach (var t in _tweens.ToArray()) stopTween(t.id, bringToCompletion);
        }

        /// <summary>One running tween: elapsed time, delay, easing, completion and an optional follow-up.</summary>
        public class Tween
        {
            internal int id;
            internal Transform transform;
            internal float duration, delay, elapsed;
            internal bool timeScaleIndependent;
            internal Func<float, float, float> easeFunction = GoKitLiteEasing.Linear.EaseNone;
            internal Action<Transform> completionHandler;
            internal Action prepare;
            internal Action<float> apply;
            internal Tween nextTween;
            bool prepared;

            internal Tween(Transform trans, float duration) { transform = trans; this.duration = duration; }

            internal static Tween ForProperty(Transform trans, IGoKitLiteTweenProperty property, float duration)
            {
                var t = new Tween(trans, duration);
                t.prepare = property.prepareForUse;
                t.apply = property.tick;
                return t;
            }

            internal void Prepare()
            {
                if (delay <= 0f && !prepared) { prepared = true; if (prepare != null) prepare(); }
            }

            /// <summary>Advances the tween; true when it has reached its end.</summary>
            internal bool Step(float dt)
            {
                if (delay > 0f)
                {
                    delay -= dt;
                    if (delay > 0f) return false;
                    dt = -delay;
                    delay = 0f;
                }
                Prepare();
                elapsed += dt;
                bool done = elapsed >= duration;
                apply(done ? 1f : easeFunction(elapsed, duration));
                return done;
            }

            public int getId() { return id; }
            public Tween setDelay(float delay) { this.delay = delay; return this; }
            public Tween setEaseFunction(Func<float, float, float> easeFunction) { this.easeFunction = easeFunction; return this; }
            public Tween setCompletionHandler(Action<Transform> completionHandler) { this.completionHandler = completionHandler; return this; }
            public Tween setTimeScaleIndependent() { timeScaleIndependent = true; return this; }

            /// <summary>Queues a property tween that starts when this one ends; returns the new tween.</summary>
            public Tween next(float duration, IGoKitLiteTweenProperty property)
            {
                nextTween = ForProperty(transform, property, duration);
                return nextTween;
            }
        }
    }

    /// <summary>A value that a property tween drives: prepared when the tween starts, then ticked with the eased progress.</summary>
    public interface IGoKitLiteTweenProperty
    {
        void prepareForUse();
        void tick(float easedTime);
    }

    /// <summary>Base of the tween properties: reads and writes a named property or field of the target by reflection.</summary>
    public abstract class GoKitLiteTweenProperty<T> : IGoKitLiteTweenProperty
    {
        readonly object _target;
        readonly string _name;
        readonly T _value;
        readonly bool _isRelative;
        protected T start, end;

        protected GoKitLiteTweenProperty(object target, string propertyName, T endValue, bool isRelative)
        {
            _target = target; _name = propertyName; _value = endValue; _isRelative = isRelative;
        }

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        T Get()
        {
            for (var type = _target.GetType(); type != null; type = type.BaseType)
            {
                var p = type.GetProperty(_name, Flags | BindingFlags.DeclaredOnly);
                if (p != null) return (T)p.GetValue(_target);
                var f = type.GetField(_name, Flags | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(_target);
            }
            throw new MissingMemberException(_target.GetType().Name, _name);
        }

        void Set(T value)
        {
            for (var type = _target.GetType(); type != null; type = type.BaseType)
            {
                var p = type.GetProperty(_name, Flags | BindingFlags.DeclaredOnly);
                if (p != null) { p.SetValue(_target, value); return; }
                var f = type.GetField(_name, Flags | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(_target, value); return; }
            }
        }

        protected abstract T Add(T a, T b);
        protected abstract T Lerp(T a, T b, float t);

        public void prepareForUse()
        {
            start = Get();
            end = _isRelative ? Add(start, _value) : _value;
        }

        public void tick(float easedTime)
        {
            var o = _target as UnityEngine.Object;
            if (_target == null || (o is UnityEngine.Object && o == null)) return;
            Set(Lerp(start, end, easedTime));
        }
    }

    public class FloatTweenProperty : GoKitLiteTweenProperty<float>
    {
        public FloatTweenProperty(object target, string propertyName, float endValue, bool isRelative = false) : base(target, propertyName, endValue, isRelative) { }
        protected override float Add(float a, float b) { return a + b; }
        protected override float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    }

    public class Vector2TweenProperty : GoKitLiteTweenProperty<Vector2>
    {
        public Vector2TweenProperty(object target, string propertyName, Vector2 endValue, bool isRelative = false) : base(target, propertyName, endValue, isRelative) { }
        protected override Vector2 Add(Vector2 a, Vector2 b) { return a + b; }
        protected override Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
    }

    public class Vector3TweenProperty : GoKitLiteTweenProperty<Vector3>
    {
        public Vector3TweenProperty(object target, string propertyName, Vector3 endValue, bool isRelative = false) : base(target, propertyName, endValue, isRelative) { }
        protected override Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
        protected override Vector3 Lerp(Vector3 a, Vector3 b, float t) { return Vector3.LerpUnclamped(a, b, t); }
    }

    public class ColorTweenProperty : GoKitLiteTweenProperty<Color>
    {
        public ColorTweenProperty(object target, string propertyName, Color endValue, bool isRelative = false) : base(target, propertyName, endValue, isRelative) { }
        protected override Color Add(Color a, Color b) { return a + b; }
        protected override Color Lerp(Color a, Color b, float t) { return Color.LerpUnclamped(a, b, t); }
    }

    /// <summary>Easing functions: each maps (elapsed time, duration) to the eased progress, 0 at the start and 1 at the end.</summary>
    public static class GoKitLiteEasing
    {
        public static class Linear
        {
            public static float EaseNone(float t, float d) { return t / d; }
        }

        public static class Quadratic
        {
            public static float EaseInOut(float t, float d)
            {
                t /= d / 2f;
                if (t < 1f) return 0.5f * t * t;
                t--;
                return -0.5f * (t * (t - 2f) - 1f);
            }
        }

        public static class Cubic
        {
            public static float EaseIn(float t, float d) { t /= d; return t * t * t; }
            public static float EaseOut(float t, float d) { t = t / d - 1f; return t * t * t + 1f; }
            public static float EaseInOut(float t, float d)
            {
                t /= d / 2f;
                if (t < 1f) return 0.5f * t * t * t;
                t -= 2f;
                return 0.5f * (t * t * t + 2f);
            }
        }

        public static class Exponential
        {
            public static float EaseOut(float t, float d) { return t >= d ? 1f : 1f - (float)Math.Pow(2, -10 * t / d); }
        }

        public static class Back
        {
            const float S = 1.70158f;
            public static float EaseIn(float t, float d) { t /= d; return t * t * ((S + 1f) * t - S); }
            public static float EaseOut(float t, float d) { t = t / d - 1f; return t * t * ((S + 1f) * t + S) + 1f; }
            public static float EaseInOut(float t, float d)
            {
                float s = S * 1.525f;
                t /= d / 2f;
                if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
                t -= 2f;
                return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
            }
        }
    }
}
