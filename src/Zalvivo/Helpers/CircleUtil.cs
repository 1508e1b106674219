using UnityEngine;

namespace Zalvivo.Helpers
{
	public static class CircleUtil
	{
		/// <summary>
		/// The point at distance from the centre, start + angle degrees clockwise from straight up.
		/// </summary>
		public static Vector3 GetCoord(float angle, float start, float distance)
		{
			float rad = (start + angle) * Mathf.Deg2Rad;
			return new Vector3(Mathf.Sin(rad) * distance, Mathf.Cos(rad) * distance, 0f);
		}
	}
}
