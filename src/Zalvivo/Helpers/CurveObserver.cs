namespace Zalvivo.Helpers {
	/// <summary>
	/// Records the last peak and trough of a sampled value as the curve changes direction.
	/// </summary>
	public class CurveObserver {
		private float prevValue;
		private float tempTrough;
		private float currentTrough;
		private float tempPeak;
		private float currentPeak;
		private bool goingUp;

		public float Peak { get { return currentPeak; } }
		public float Trough { get { return currentTrough; } }

		public CurveObserver() {}

		public void Update(float value) {
			// Equal values count as falling, so a plateau after a rise records a peak.
			if (value > prevValue) {
				if (!goingUp) {
					goingUp = true;
					currentTrough = prevValue;
				}
				// tempPeak and tempTrough are updated but not read; Peak and Trough come from
				// the turning points.
				if (value > tempPeak)
					tempPeak = value;
			} else {
				if (goingUp) {
					currentPeak = prevValue;
					goingUp = false;
				}
				if (value < tempTrough)
					tempTrough = value;
			}

			prevValue = value;
		}
	}
}
