// Stand-in for DOTween (DG.Tweening): the shortcut tweens on transforms, UI and canvas groups that src uses, and DOKill/DOComplete.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Play(target, duration, () => {
				Vector3 from = target.position;
				return e => target.position = from + (endValue - from) * e;
			});
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Play(target, duration, () => {
				float from = target.localPosition.y;
				return e => {
					Vector3 p = target.localPosition;
					p.y = from + (endValue - from) * e;
					target.localPosition = p;
				};
			});
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Play(target, duration, () => {
				Vector3 from = target.localScale;
				return e => target.localScale = from + (endValue - from) * e;
			});
		}

		/// <summary>
		/// Turns each local Euler angle the short way round to endValue.
		/// </summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return DOTween.Play(target, duration, () => {
				Vector3 from = target.localEulerAngles;
				Vector3 by = new Vector3(Shortest(from.x, endValue.x), Shortest(from.y, endValue.y), Shortest(from.z, endValue.z));
				return e => target.localEulerAngles = from + by * e;
			});
		}

		/// <summary>
		/// Moves in straight lines from the position through the path points, at an even speed.
		/// </summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration)
		{
			return DOTween.Play(target, duration, () => {
				List<Vector3> points = new List<Vector3> { target.position };
				points.AddRange(path);
				float length = 0f;
				for (int i = 1; i < points.Count; i++)
					length += Vector3.Distance(points[i - 1], points[i]);
				return e => {
					float d = e * length;
					for (int i = 1; i < points.Count; i++)
					{
						float seg = Vector3.Distance(points[i - 1], points[i]);
						if (d <= seg || i == points.Count - 1)
						{
							float f = seg > 0f ? d / seg : 1f;
							target.position = points[i - 1] + (points[i] - points[i - 1]) * f;
							return;
						}
						d -= seg;
					}
				};
			});
		}

		/// <summary>
		/// Shakes the scale by punch and back: vibrato half-swings, the ones against punch
		/// scaled by elasticity, fading out to the start scale.
		/// </summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return DOTween.Play(target, duration, () => {
				Vector3 from = target.localScale;
				return e => target.localScale = from + punch * Punch(e, vibrato, elasticity);
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return DOTween.Play(target, duration, () => {
				Vector3 from = target.localPosition;
				return e => target.localPosition = from + punch * Punch(e, vibrato, elasticity);
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Play(target, duration, () => {
				Vector2 from = target.anchoredPosition;
				return e => target.anchoredPosition = from + (endValue - from) * e;
			});
		}

		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Play(target, duration, () => {
				Vector2 from = target.sizeDelta;
				return e => target.sizeDelta = from + (endValue - from) * e;
			});
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.Play(target, duration, () => {
				float from = target.alpha;
				return e => target.alpha = from + (endValue - from) * e;
			});
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.Play(target, duration, () => {
				Color from = target.color;
				return e => target.color = from + (endValue - from) * e;
			});
		}

		/// <summary>
		/// Stops the tweens on this target (with complete, at their end values with OnComplete).
		/// </summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.KillTarget(target, complete);
		}

		/// <summary>
		/// Sends the tweens on this target to their end values, calling OnComplete.
		/// </summary>
		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			return DOTween.KillTarget(target, true);
		}

		private static float Shortest(float from, float to)
		{
			float d = (to - from) % 360f;
			if (d > 180f) d -= 360f;
			if (d < -180f) d += 360f;
			return d;
		}

		private static float Punch(float t, int vibrato, float elasticity)
		{
			float s = Mathf.Sin(t * Mathf.PI * Mathf.Max(1, vibrato));
			if (s < 0f)
				s *= elasticity;
			return s * (1f - t);
		}
	}
}
