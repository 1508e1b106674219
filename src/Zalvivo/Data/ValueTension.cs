/*
 * Holds a tension kept within 0..1. Difference and GreaterThan set it directly from a scaled gap
 * between values. The OverTime variants instead step it up or down by HyperTime.deltaTime /
 * duration per call, so they must be called once per frame. The object converts implicitly to
 * float.
 */
using UnityEngine;

namespace Zalvivo.Data {
	public class ValueTension {

		private float tension;

		public ValueTension()
		{
			tension = 0;
		}

		public static implicit operator float(ValueTension val) {
			return val.Tension;
		}

		public static implicit operator ValueTension(float val) {
			return new ValueTension();
		} 

		public void Reset()
		{
			tension = 0;
		}

		public void Difference(float valueA, float valueB, float threshold, float range) 
		{
			// Example: A 10, B 4, threshold 2 and range 8 give (6 - 2) / 8 = 0.5.
			tension = (Mathf.Abs(valueA - valueB) - threshold) / range;
			tension = Mathf.Clamp01(tension);
		}

		public void Difference(float valueA, float valueB, float range) 
		{
			tension = Mathf.Abs(valueA - valueB) / range;
			tension = Mathf.Clamp01(tension);
		}

		public void DifferenceOverTime(float valueA, float valueB, float threshold, float duration) 
		{
			float value = Mathf.Abs(valueA - valueB) - threshold;
			int sign = value > 0 ? 1 : (value < 0 ? -1 : 0);
			// Only the sign of the gap matters here. Example: duration 2 and deltaTime 0.5 add
			// 0.25 per call while the gap exceeds the threshold.
			tension += SollaVik.HyperTime.deltaTime / duration * sign;
			tension = Mathf.Clamp01(tension);
		}

		public void GreaterThan(float value, float lower, float upper) 
		{
			// Example: lower 10, upper 30 and value 25 give 0.75.
			tension = (value - lower) / (upper - lower);
			tension = Mathf.Clamp01(tension);
		}

		public void GreaterThanOverTime(float value, float lower, float upper, float duration) 
		{
			float ratio = (value - lower) / (upper - lower);
			int sign = ratio > 0 ? 1 : (ratio < 0 ? -1 : 0);
			tension += SollaVik.HyperTime.deltaTime / duration * sign;
			tension = Mathf.Clamp01(tension);
		}

		public float Tension 
		{
			get { return tension; }
		}
	}
}
