/*
 * Drives the static HyperTime clock once per frame and mirrors its paused state into an inspector
 * flag. Toggling the flag pauses or restarts the clock, and pauses made elsewhere show up in the
 * flag. Focus and application-pause events become flags that HyperTime.Update reads.
 */
using UnityEngine;

namespace SollaVik {
	[AddComponentMenu("SollaVik/Time/HyperTime")]
	public class HyperTimeBehaviour : MonoBehaviour {
		public bool paused = false;
		/// <summary>
		/// Last paused value acted on, used to tell a change made on this component from one made
		/// on the clock.
		/// </summary>
		private bool t_paused;

		void Awake() {
			HyperTime.OnPaused += OnPaused;

			t_paused = paused;
		}

		private void OnPaused() {
			paused = HyperTime.paused;
			t_paused = paused;
		}

		void Update () {
			// The clock's state is taken unless the flag was set here since the last frame.
			if(t_paused == paused) {
				paused = HyperTime.paused;
			}
			if(t_paused != paused) {
				t_paused = paused;

				if(paused) {
					HyperTime.Pause();
				} else {
					HyperTime.Start();
				}
			}

			HyperTime.Update();
		}

		void OnDestroy() {
			HyperTime.OnPaused -= OnPaused;
		}

		void OnApplicationFocus (bool hasFocus)
		{
			HyperTime.gameHasFocus = hasFocus;
		}

		void OnApplicationPause (bool isPaused)
		{
			HyperTime.gameIsApplicationPaused = isPaused;
		}
	}
}
