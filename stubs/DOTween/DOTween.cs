// Stand-in for DOTween (DG.Tweening): tweens advance with Time.deltaTime from a hidden driver object, set their target values, finish and call back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	/// <summary>
	/// This stub has only these nine eases, while DOTween's Ease has many more, such as InOutQuad
	/// and the elastic ones.
	/// </summary>
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, OutBack, OutBounce }

	public enum RotateMode { Fast }

	public abstract class Tween
	{
		public float timeScale = 1f;

		internal object target;
		internal float duration;
		internal float delay;
		internal float elapsed;
		internal Ease easeType = Ease.OutQuad;
		internal TweenCallback onStart;
		internal TweenCallback onComplete;
		internal bool started;
		internal bool killed;

		internal abstract void Startup();
		internal abstract void Apply(float eased);

		/// <summary>
		/// Stops the tween where it is, or with complete at its end value with OnComplete.
		/// </summary>
		public void Kill(bool complete = false)
		{
			if (killed)
				return;
			if (complete)
				Complete();
			killed = true;
		}

		internal void Complete()
		{
			if (killed)
				return;
			if (!started)
				Begin();
			Apply(1f);
			killed = true;
			if (onComplete != null)
				onComplete();
		}

		private void Begin()
		{
			started = true;
			Startup();
			if (onStart != null)
				onStart();
		}

		// One frame: the delay first, then the start values are taken and the value moves on.
		internal void Step(float dt)
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			if (target != null && o == null)
			{
				killed = true;
				return;
			}
			dt *= timeScale;
			if (!started)
			{
				delay -= dt;
				if (delay > 0f)
					return;
				dt = -delay;
				Begin();
				if (killed)
					return;
			}
			elapsed += dt;
			if (duration <= 0f || elapsed >= duration)
			{
				Complete();
				return;
			}
			Apply(DOTween.Evaluate(easeType, elapsed / duration));
		}
	}

	public class Tweener : Tween
	{
		private readonly Func<Action<float>> setup;
		private Action<float> apply;

		// setup reads the start value when the tween starts and gives the setter for an eased 0..1.
		internal Tweener(object target, float duration, Func<Action<float>> setup)
		{
			this.target = target;
			this.duration = duration;
			this.setup = setup;
		}

		internal override void Startup()
		{
			apply = setup();
		}

		internal override void Apply(float eased)
		{
			apply(eased);
		}
	}

	public static class DOTween
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static DOTweenComponent driver;

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Play(null, duration, () => {
				Vector2 from = getter();
				return e => setter(from + (endValue - from) * e);
			});
		}

		internal static Tweener Play(object target, float duration, Func<Action<float>> setup)
		{
			if (driver == null)
			{
				GameObject go = new GameObject("[DOTween]");
				driver = go.AddComponent<DOTweenComponent>();
				go.hideFlags = HideFlags.HideInHierarchy;
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
			Tweener t = new Tweener(target, duration, setup);
			tweens.Add(t);
			return t;
		}

		internal static void Update(float dt)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.killed)
					t.Step(dt);
			}
			tweens.RemoveAll(t => t.killed);
		}

		// Kills (or completes) the tweens on this target; returns how many.
		internal static int KillTarget(object target, bool complete)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.killed || !ReferenceEquals(t.target, target))
					continue;
				t.Kill(complete);
				n++;
			}
			return n;
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
				case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
				case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
				case Ease.InQuad: return t * t;
				case Ease.OutBack:
					float s = 1.70158f, u = t - 1f;
					return 1f + (s + 1f) * u * u * u + s * u * u;
				case Ease.OutBounce:
					if (t < 1f / 2.75f) return 7.5625f * t * t;
					if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
				default: return 1f - (1f - t) * (1f - t);
			}
		}
	}

	// The hidden driver: advances every tween once a frame.
	internal class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Update(Time.deltaTime);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.easeType = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (!t.started)
				t.delay = delay;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onStart = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}
}
